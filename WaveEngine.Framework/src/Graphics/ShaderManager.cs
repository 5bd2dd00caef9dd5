namespace WaveEngine.Framework.Graphics
{
    using Common.Graphics;

    /// <summary>
    /// Shader manager is a object that can be used to apply shaders to the graphics device.
    /// </summary>
    public sealed class ShaderManager
    {
        private IShaderManager manager;

        /// <summary>
        /// Initializes a new instance of the ShaderManager class.
        /// </summary>
        /// <param name="manager">The IShaderManager generic object</param>
        internal ShaderManager(IShaderManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Sets the Shader object as the current shader in the graphics device.
        /// </summary>
        /// <param name="shader">Shader object to be used</param>
        public void ApplyEffect(Effect shader)
        {
            this.manager.ApplyEffect(shader);
        }
    }
}
