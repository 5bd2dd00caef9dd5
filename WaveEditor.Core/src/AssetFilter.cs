using System;

namespace WaveEditor.Core
{
    /// <summary>
    /// What a refresh of the asset folders reads. A folder is read in four parts: the described
    /// assets (<see cref="Asset"/>), materials and prefabs (<see cref="Material"/>), scenes
    /// (<see cref="Scene"/>) and the files not described yet, which become new assets
    /// (<see cref="Unknow"/>). A kind of asset names the parts that hold it and refer to it: a
    /// texture or a cube map is an asset that materials, prefabs and scenes refer to, so asking for
    /// one reads the four parts. The game's code (<see cref="Language"/>) is read by the Roslyn
    /// service, not by a folder refresh; a load for it (the material editor's) also reads the
    /// described assets, which its asset rows pick.
    /// </summary>
    [Flags]
    public enum AssetFilter
    {
        Asset = 1,
        Material = 2,
        Scene = 4,
        Unknow = 8,
        Language = Asset | 16,

        Assets = Asset,
        Materials = Material,
        Prefabs = Material,
        Scenes = Scene,

        All = Asset | Material | Scene | Unknow,
        Texture = All | 32,
        Texture3D = All | 64,
        AllExtended = All | Texture | Texture3D | Language,
    }
}
