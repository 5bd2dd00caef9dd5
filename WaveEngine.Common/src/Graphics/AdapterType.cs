namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Graphics back end of a platform adapter.
    /// </summary>
    public enum AdapterType
    {
        /// <summary>
        /// DirectX, with HLSL shaders.
        /// </summary>
        DirectX = 0,

        /// <summary>
        /// XNA over DirectX.
        /// </summary>
        XNA_DirectX = 1,

        /// <summary>
        /// OpenGL through OpenTK, with GLSL shaders.
        /// </summary>
        OpenTK = 2,
    }
}
