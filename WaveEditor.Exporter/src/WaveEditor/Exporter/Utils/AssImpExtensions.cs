namespace WaveEditor.Exporter.Utils
{
    using Assimp;
    using WaveEngine.Common.Math;

    internal static class AssImpExtensions
    {
        /// <summary>
        /// Converts AssImp.Matrix to WaveEngine.Matrix
        /// </summary>
        /// <param name="m">AssImp Matrix</param>
        /// <returns>WaveEngine Matrix</returns>
        public static WaveEngine.Common.Math.Matrix ToWaveMatrix(this Assimp.Matrix4x4 m)
        {
            return new WaveEngine.Common.Math.Matrix
            {
                M11 = m.A1,
                M12 = m.B1,
                M13 = m.C1,
                M14 = m.D1,

                M21 = m.A2,
                M22 = m.B2,
                M23 = m.C2,
                M24 = m.D2,

                M31 = m.A3,
                M32 = m.B3,
                M33 = m.C3,
                M34 = m.D3,

                M41 = m.A4,
                M42 = m.B4,
                M43 = m.C4,
                M44 = m.D4,
            };
        }

        /// <summary>
        /// Converts AssImp.Vector2D to WaveEngine.Vector2
        /// </summary>
        /// <param name="v">AssImp Vector2D</param>
        /// <returns>WaveEngine Vector2</returns>
        public static WaveEngine.Common.Math.Vector2 ToWaveVector2(this Assimp.Vector2D v)
        {
            return new WaveEngine.Common.Math.Vector2 { X = v.X, Y = v.Y };
        }

        /// <summary>
        /// Converts AssImp.Vector3D to WaveEngine.Vector2
        /// </summary>
        /// <param name="v">AssImp Vector3D</param>
        /// <returns>WaveEngine Vector2</returns>
        public static WaveEngine.Common.Math.Vector2 ToWaveVector2(this Assimp.Vector3D v)
        {
            return new WaveEngine.Common.Math.Vector2 { X = v.X, Y = v.Y };
        }

        /// <summary>
        /// Converts AssImp.Vector3D to WaveEngine.Vector3
        /// </summary>
        /// <param name="v">AssImp Vector3D</param>
        /// <returns>WaveEngine Vector3</returns>
        public static WaveEngine.Common.Math.Vector3 ToWaveVector3(this Assimp.Vector3D v)
        {
            return new WaveEngine.Common.Math.Vector3 { X = v.X, Y = v.Y, Z = v.Z };
        }

        /// <summary>
        /// Converts AssImp.Color4D to WaveEngine.Vector4
        /// </summary>
        /// <param name="c">AssImp Color4D</param>
        /// <returns>WaveEngine Vector4</returns>
        public static WaveEngine.Common.Math.Vector4 ToWaveVector4(this Assimp.Color4D c)
        {
            return new WaveEngine.Common.Math.Vector4(c.R, c.G, c.B, c.A);
        }
    }
}
