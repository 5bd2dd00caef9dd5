/*
 * Mirrors the GL blending state in Current and, on each Apply, issues only the GL calls whose
 * inputs differ from what was last sent, recording each new value before the call. RenderState
 * calls Apply with a cached BlendStateDescriptionGL whenever its blend description changes or is
 * invalidated. Current must be changed only through Apply, or it stops matching the driver and
 * later calls get skipped.
 */
using OpenTK.Graphics.OpenGL;
using ColorWriteChannelsGL = WaveEngine.Common.Graphics.ColorWriteChannels;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Holds information about the current state of the blending pipeline.
    /// </summary>
    public class BlendStateGL
    {
        /// <summary>
        /// The current blend state description.
        /// </summary>
        public BlendStateDescriptionGL Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="BlendStateGL"/> class.
        /// </summary>
        public BlendStateGL()
        {
            // Starting from the default struct means the first Apply sends calls only for fields
            // that differ from their zero or false default.
            this.Current = default(BlendStateDescriptionGL);
        }

        /// <summary>
        /// Applies this blend param.
        /// </summary>
        /// <param name="descriptionGL">The description.</param>
        public void Apply(ref BlendStateDescriptionGL descriptionGL)
        {
            if (this.Current.BlendEnable != descriptionGL.BlendEnable)
            {
                this.Current.BlendEnable = descriptionGL.BlendEnable;
                if (descriptionGL.BlendEnable)
                {
                    GL.Enable(EnableCap.Blend);
                }
                else
                {
                    GL.Disable(EnableCap.Blend);
                }
            }

            // The equation and the factors are compared and sent only while blending is on. GL
            // keeps these values while blending is off, so Current still matches the driver when
            // blending is turned back on.
            if (this.Current.BlendEnable)
            {
                if (this.Current.BlendOperationColor != descriptionGL.BlendOperationColor ||
                    this.Current.BlendOperationAlpha != descriptionGL.BlendOperationAlpha)
                {
                    this.Current.BlendOperationColor = descriptionGL.BlendOperationColor;
                    this.Current.BlendOperationAlpha = descriptionGL.BlendOperationAlpha;
                    GL.BlendEquationSeparate(
                        descriptionGL.BlendOperationColor,
                        descriptionGL.BlendOperationAlpha);
                }

                // All four factors go out in one BlendFuncSeparate call, so a change to any one of
                // them resends the whole set.
                if (this.Current.SourceBlendColor != descriptionGL.SourceBlendColor ||
                    this.Current.DestintantionBlendColor != descriptionGL.DestintantionBlendColor ||
                    this.Current.SourceBlendAlpha != descriptionGL.SourceBlendAlpha ||
                    this.Current.DestinationBlendAlpha != descriptionGL.DestinationBlendAlpha)
                {
                    this.Current.SourceBlendColor = descriptionGL.SourceBlendColor;
                    this.Current.DestintantionBlendColor = descriptionGL.DestintantionBlendColor;
                    this.Current.SourceBlendAlpha = descriptionGL.SourceBlendAlpha;
                    this.Current.DestinationBlendAlpha = descriptionGL.DestinationBlendAlpha;
                    GL.BlendFuncSeparate(
                        descriptionGL.SourceBlendColor,
                        descriptionGL.DestintantionBlendColor,
                        descriptionGL.SourceBlendAlpha,
                        descriptionGL.DestinationBlendAlpha);
                }
            }

            // The write mask is applied whether or not blending is enabled, because it also limits
            // writes that are not blended.
            if (this.Current.ColorWriteChannels != descriptionGL.ColorWriteChannels)
            {
                this.Current.ColorWriteChannels = descriptionGL.ColorWriteChannels;
                // Each channel flag becomes one boolean. For example, Red|Green|Blue without Alpha
                // gives (true, true, true, false), which leaves alpha in the target unchanged.
                GL.ColorMask(
                    (descriptionGL.ColorWriteChannels & ColorWriteChannelsGL.Red) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannelsGL.Green) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannelsGL.Blue) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannelsGL.Alpha) != 0);
            }
        }
    }
}
