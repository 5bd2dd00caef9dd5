/*
 * Describes an asset folder as a tree node: subfolders plus typed lists of assets, scenes, prefabs
 * and materials.
 */
using System.Collections.Generic;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;

namespace WaveEngine.Framework.Models
{
    /// <summary>
    /// Asset folder Model
    /// </summary>
    public class AssetFolderModel : FileModel
    {
        /// <summary>
        /// None of these lists is created here; each stays null until assigned.
        /// </summary>
        public List<AssetFolderModel> Folders;

        public List<AssetModel> Assets;

        public List<SceneModel> Scenes;

        public List<PrefabModel> Prefabs;

        public List<MaterialModel> Materials;
    }
}
