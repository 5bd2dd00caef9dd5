/*
 * Wraps one shader uniform location and remembers the last value sent for each kind of value, so a
 * GL.Uniform call is issued only when the new value differs. The calls act on whichever program is
 * current, so values must be set while the owning program is in use; ShaderManager calls
 * UseProgram first and skips uniforms whose Location is -1.
 */
using Common = WaveEngine.Common.Graphics;
using OTK = OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Math;
using WaveEngine.OpenGL;

namespace WaveEngine.OpenGL
{
    public class ShaderUniform
    {
        public int Location;

        /// <summary>
        /// Cached values start at zero, so setting zero first issues no GL call; GL also starts
        /// linked uniforms at zero.
        /// </summary>
        private Matrix matrixValue;

        private Vector2 vec2Value;

        private Vector3 vec3Value;

        private Vector4 vec4Value;

        private int intValue;

        private float floatValue;

        public ShaderUniform()
        {
        }

        #region SetValues
        /// <summary>
        /// Shares intValue with the by-value overload, so either overload skips a value the other
        /// has already sent.
        /// </summary>
        public unsafe void SetValue(int* newValue)
        {
            if (intValue != *newValue)
            {
                this.intValue = *newValue;
                OTK.GL.Uniform1(this.Location, this.intValue);
            }
        }

        /// <summary>
        /// ShaderManager.SetTexture uses this overload to point a sampler uniform at texture unit
        /// slot.
        /// </summary>
        public void SetValue(int newValue)
        {
            if (this.intValue != newValue)
            {
                this.intValue = newValue;
                OTK.GL.Uniform1(this.Location, this.intValue);
            }
        }

        public unsafe void SetValue(float* newValue)
        {
            if (this.floatValue != *newValue)
            {
                this.floatValue = *newValue;
                OTK.GL.Uniform1(this.Location, this.floatValue);
            }
        }

        public unsafe void SetValue(Vector2* newValue)
        {
            if (this.vec2Value != *newValue)
            {
                this.vec2Value = *newValue;
                // The pointer is read as two consecutive floats, so it must stay valid during the
                // call; ShaderManager keeps the parameter object pinned while it sets values.
                OTK.GL.Uniform2(this.Location, 1, (float*)newValue);
            }
        }

        public unsafe void SetValue(Vector3* newValue)
        {
            if (this.vec3Value != *newValue)
            {
                this.vec3Value = *newValue;
                OTK.GL.Uniform3(this.Location, 1, (float*)newValue);
            }
        }

        public unsafe void SetValue(Vector4* newValue)
        {
            if (!this.vec4Value.Equals(*newValue))
            {
                this.vec4Value = *newValue;
                OTK.GL.Uniform4(this.Location, 1, (float*)newValue);
            }
        }

        /// <summary>
        /// The sixteen floats are sent in the engine's memory order, untransposed.
        /// </summary>
        public unsafe void SetValue(Matrix* newValue)
        {
            if (this.matrixValue != *newValue)
            {
                this.matrixValue = *newValue;
                OTK.GL.UniformMatrix4(this.Location, 1, false, (float*)newValue);
            }
        }
        #endregion
    }
}
