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

        /// <summary>
        /// Render texture type.
        /// </summary>
        RenderTexture = 0x0400,

        /// <summary>
        /// Scene type.
        /// </summary>
        Scene = 0x0800,

        /// <summary>
        /// Entity container type.
        /// </summary>
        EntityContainer = 0x1000,

        /// <summary>
        /// Managed asset type.
        /// </summary>
        Managed = 0x2000,

        /// <summary>
        /// Native asset type.
        /// </summary>
        Native = 0x4000,

        /// <summary>
        /// Generic (custom) asset type.
        /// </summary>
        Generic = 0x8000,

        /// <summary>
        /// Dependency asset type.
        /// </summary>
        Dependency = 0x10000,

        /// <summary>
        /// No type, the same as Unknown.
        /// </summary>
        None = Unknown,

        /// <summary>
        /// Texture type, by its Texture2D name.
        /// </summary>
        Texture2D = Texture,

        /// <summary>
        /// Cubemap type, by its CubeMap name.
        /// </summary>
        CubeMap = Cubemap,

        /// <summary>
        /// Cubemap type, by its CubeTexture name.
        /// </summary>
        CubeTexture = Cubemap,

        /// <summary>
        /// Cubemap type, by its CubicTexture name.
        /// </summary>
        CubicTexture = Cubemap,

        /// <summary>
        /// Spritesheet type, by its SpriteSheet name.
        /// </summary>
        SpriteSheet = Spritesheet,

        /// <summary>
        /// Prefab type, by its Prefabs name.
        /// </summary>
        Prefabs = Prefab,
    }
}
