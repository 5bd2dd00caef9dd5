using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Contains the current render state information.
    /// </summary>
    public sealed class RenderState
    {
        /// <summary>
        /// Internal render state object.
        /// </summary>
        private IRenderState state;

        /// <summary>
        /// The CullMode of this state
        /// </summary>
        public CullMode CullMode
        {
            get
            {
                return this.state.CullMode;
            }

            set
            {
                this.state.CullMode = value;
            }
        }

        /// <summary>
        /// The DepthMode of this state
        /// </summary>
        public DepthMode DepthMode
        {
            get
            {
                return this.state.DepthMode;
            }

            set
            {
                this.state.DepthMode = value;
            }
        }

        /// <summary>
        /// The DepthBias of this state
        /// </summary>
        public DepthBias DepthBias
        {
            get
            {
                return this.state.DepthBias;
            }

            set
            {
                this.state.DepthBias = value;
            }
        }

        /// <summary>
        /// The BlendMode of this state
        /// </summary>
        public BlendMode BlendMode
        {
            get
            {
                return this.state.BlendMode;
            }

            set
            {
                this.state.BlendMode = value;
            }
        }

        /// <summary>
        /// The FillMode of this state
        /// </summary>
        public FillMode FillMode
        {
            get
            {
                return this.state.FillMode;
            }

            set
            {
                this.state.FillMode = value;
            }
        }

        /// <summary>
        /// The Viewport of this state
        /// </summary>
        public Viewport Viewport
        {
            get
            {
                return this.state.Viewport;
            }

            set
            {
                this.state.Viewport = value;
            }
        }

        /// <summary>
        /// The MaxAnisotropy of this state
        /// </summary>
        public AnisotropyLevel MaxAnisotropy
        {
            get
            {
                return this.state.MaxAnisotropy;
            }

            set
            {
                this.state.MaxAnisotropy = value;
            }
        }

        /// <summary>
        /// The TextureAddressMode of this state
        /// </summary>
        public AddressMode SamplerMode
        {
            get
            {
                return this.state.SamplerMode;
            }

            set
            {
                this.state.SamplerMode = value;
            }
        }

        /// <summary>
        /// The ScissorRectangle of this state
        /// </summary>
        public Rectangle? ScissorRectangle
        {
            get
            {
                return this.state.ScissorRectangle;
            }

            set
            {
                this.state.ScissorRectangle = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderState"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        internal RenderState(IRenderState state)
        {
            // Only code inside this assembly can create an instance, wrapping the state object the
            // graphics device provides.
            this.state = state;
        }
    }
}
