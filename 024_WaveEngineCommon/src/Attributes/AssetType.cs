namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Asset type.
    /// </summary>
    public enum AssetType
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown = 0x0000,

        /// <summary>
        /// Model type.
        /// </summary>
        Model = 0x0001,

        /// <summary>
        /// Skinned animation Model type.
        /// </summary>
        SkinnedModel = 0x0002,

        /// <summary>
        /// Material type.
        /// </summary>
        Material = 0x0004,

        /// <summary>
        /// Sound type.
        /// </summary>
        Sound = 0x0008,

        /// <summary>
        /// Texture type.
        /// </summary>
        Texture = 0x0010,

        /// <summary>
        /// Cubemap or Sphere type.
        /// </summary>
        Cubemap = 0x0020,

        /// <summary>
        /// Spritesheet type.
        /// </summary>
        Spritesheet = 0x0040,

        /// <summary>
        /// Entity type.
        /// </summary>
        Entity = 0x0080,

        /// <summary>
        /// Font type.
        /// </summary>
        Font = 0x0100,

        /// <summary>
        /// Prefab type.
        /// </summary>
        Prefab = 0x0200,
    }
}
