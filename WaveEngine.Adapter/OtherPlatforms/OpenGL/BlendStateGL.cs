/*
 * Mirrors OpenGL blend and color-mask state in a cached description and issues GL calls only for
 * fields that differ from the last applied value. Apply compares each group of fields in the
 * incoming description with Current, updates Current, then calls OpenTK's GL so the cache and the
 * context stay in step. Equation and factor changes are skipped while blending is off, and the
 * color mask is checked whether or not blending is on.
 */
namespace WaveEngine.OpenGL
{
    using OpenTK.Graphics.OpenGL;
    using WaveEngine.Common.Graphics;

    /// <summary>
    /// Blend state class.
    /// </summary>
    public class BlendStateGL
    {
        /// <summary>
        /// Current blend state description.
        /// </summary>
        public BlendStateDescriptionGL Current;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.OpenGL.BlendStateGL"/> class.
        /// </summary>
        public BlendStateGL()
        {
            // Starting from default means any requested field equal to its default value produces
            // no GL call on the first Apply, so the context is assumed to start in the matching
            // state.
            this.Current = default(BlendStateDescriptionGL);
        }

        /// <summary>
        /// Applies the specified blend state.
        /// </summary>
        /// <param name="descriptionGL">State to apply.</param>
        public void Apply(ref BlendStateDescriptionGL descriptionGL)
        {
            // Set blend enabled or disabled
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

            // This reads Current rather than the argument, but the block above has just made them
            // equal. While blending is off, Current keeps the last equation and factors sent, so
            // re-enabling reissues only those that differ.
            if (this.Current.BlendEnable)
            {
                // Set blend equation
                if (this.Current.BlendOperationColor != descriptionGL.BlendOperationColor || this.Current.BlendOperationAlpha != descriptionGL.BlendOperationAlpha)
                {
                    this.Current.BlendOperationColor = descriptionGL.BlendOperationColor;
                    this.Current.BlendOperationAlpha = descriptionGL.BlendOperationAlpha;
                    GL.BlendEquationSeparate(descriptionGL.BlendOperationColor, descriptionGL.BlendOperationAlpha);
                }

                // Set blend function
                if (this.Current.SourceBlendColor != descriptionGL.SourceBlendColor ||
                    this.Current.DestintantionBlendColor != descriptionGL.DestintantionBlendColor ||
                    this.Current.SourceBlendAlpha != descriptionGL.SourceBlendAlpha ||
                    this.Current.DestinationBlendAlpha != descriptionGL.DestinationBlendAlpha)
                {
                    // All four factors are stored and sent together because BlendFuncSeparate sets
                    // the color and alpha source and destination factors in one call.
                    this.Current.SourceBlendColor = descriptionGL.SourceBlendColor;
                    this.Current.DestintantionBlendColor = descriptionGL.DestintantionBlendColor;
                    this.Current.SourceBlendAlpha = descriptionGL.SourceBlendAlpha;
                    this.Current.DestinationBlendAlpha = descriptionGL.DestinationBlendAlpha;
                    GL.BlendFuncSeparate(descriptionGL.SourceBlendColor, descriptionGL.DestintantionBlendColor, descriptionGL.SourceBlendAlpha, descriptionGL.DestinationBlendAlpha);
                }
            }

            // Set color write flags
            if (this.Current.ColorWriteChannels != descriptionGL.ColorWriteChannels)
            {
                this.Current.ColorWriteChannels = descriptionGL.ColorWriteChannels;
                // Each channel flag becomes one boolean. For example, Red|Green|Blue without Alpha
                // gives ColorMask(true, true, true, false), and no flags turns off writes to every
                // channel.
                GL.ColorMask(
                    (descriptionGL.ColorWriteChannels & ColorWriteChannels.Red) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannels.Green) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannels.Blue) != 0,
                    (descriptionGL.ColorWriteChannels & ColorWriteChannels.Alpha) != 0);
            }
        }
    }
}
