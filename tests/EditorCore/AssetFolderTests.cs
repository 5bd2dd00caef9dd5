/*
 * Exercises the editor's asset folder, naming, configuration and serialization services against
 * real folders under the temporary root that EditorEnvironment creates. Each async test opens a
 * new project through EditorEnvironment.NewProject and then acts only through the static
 * WaveEditorServices. After each test, Dispose closes the project and resets the game's info and
 * serializer type. The name tests expect a taken name to get a two-digit counter before its
 * extension, for example MyMaterial01.wmat or wall01.png.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Model;
using WaveEditor.Core.Services;
using WaveEngine.Framework.Models;
using WaveEngine.Materials;
using Xunit;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// The asset browser's folder and material operations, and the editor's settings.
    /// </summary>
    public class AssetFolderTests : IDisposable
    {
        /// <summary>
        /// xUnit calls this after each test; Close returns at once when no test in the process has
        /// started the environment yet.
        /// </summary>
        public void Dispose()
        {
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task AFolderAnImageAssetAndANewMaterialAreCreatedDuplicatedAndDeleted()
        {
            await EditorEnvironment.NewProject("Assets");
            var folder = await WaveEditorServices.ProjectService.AssetFolder.AddNewFolder("Materials");
            Assert.True(Directory.Exists(folder.FullPath));

            // The material editor writes the new material under the name the folder has free.
            string name = WaveEditorServices.NameService.NewAssetName("MyMaterial.wmat", folder);
            // The folder is new and empty, so the requested name comes back unchanged; once the
            // file exists, the same request yields MyMaterial01.wmat.
            Assert.Equal("MyMaterial.wmat", name);
            // Writing the file adds no view model by itself; RefreshAssetsMaterialsPrefabs rescans
            // the folder, so MaterialsVM then holds exactly this material.
            WaveEditorServices.SerializationService.Serialize(Path.Combine(folder.FullPath, name), new MaterialModel { Material = new StandardMaterial() });
            await folder.RefreshAssetsMaterialsPrefabs();
            var material = folder.MaterialsVM.Single();
            Assert.IsType<StandardMaterial>(material.Model.Material);
            Assert.Equal("MyMaterial01.wmat", WaveEditorServices.NameService.NewAssetName("MyMaterial.wmat", folder));

            // The copy takes the next free counter name, gets its own file and a new Id, so it is
            // a separate material and not a second view of the first.
            var copy = folder.AddCopyMaterialVM(material);
            Assert.Equal("MyMaterial01.wmat", copy.Name);
            Assert.True(File.Exists(copy.FullPath));
            Assert.NotEqual(material.Id, copy.Id);

            // Deleting the copy removes both its file and its view model, which leaves the
            // original as the only entry.
            copy.Delete();
            Assert.False(File.Exists(copy.FullPath));
            Assert.Equal(new[] { material }, folder.MaterialsVM);

            // An image copied in from outside becomes an asset beside its description, and is
            // duplicated and deleted with it.
            string source = Path.Combine(EditorEnvironment.NewFolder(), "wall.png");
            // The bytes go into a fresh folder outside the project, so AddNewAsset has to copy
            // them into the content folder.
            File.WriteAllBytes(source, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            var asset = await folder.AddNewAsset(source);
            Assert.True(File.Exists(asset.InfoPath));

            var assetCopy = await folder.AddCopyAssetVM(asset);
            // The counter is inserted before the extension: wall.png is taken, so the copy becomes
            // wall01.png.
            Assert.Equal("wall01.png", assetCopy.Name);
            Assert.True(File.Exists(assetCopy.FullPath) && File.Exists(assetCopy.InfoPath));

            // A rename onto a name the folder holds already is refused, and the copy keeps its name.
            Assert.Throws<ArgumentException>(() => assetCopy.NameWithoutExtension = "wall");
            Assert.Equal("wall01.png", assetCopy.Name);
            Assert.True(File.Exists(assetCopy.FullPath));

            assetCopy.Delete();
            Assert.False(File.Exists(assetCopy.FullPath) || File.Exists(assetCopy.InfoPath));
            Assert.Equal(new[] { asset }, folder.AssetsVM);

            // The folder was the root's only subfolder, so deleting it leaves FoldersVM empty.
            folder.Delete();
            Assert.False(Directory.Exists(folder.FullPath));
            Assert.Empty(WaveEditorServices.ProjectService.AssetFolder.FoldersVM);
        }

        [Fact]
        public async Task AnAssetSavesItsDescriptionBesideIt()
        {
            await EditorEnvironment.NewProject("Saved");
            string source = Path.Combine(EditorEnvironment.NewFolder(), "wall.png");
            File.WriteAllBytes(source, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            var asset = await WaveEditorServices.ProjectService.AssetFolder.AddNewAsset(source);

            // Save reports success with true and writes the description file at InfoPath.
            Assert.True(asset.Save());
            Assert.True(File.Exists(asset.InfoPath));
        }

        [Fact]
        public void APreferenceWrittenToTheUserDataFileIsReadBack()
        {
            EditorEnvironment.Start();
            var general = (GeneralDataModel)WaveEditorServices.ConfigurationService.Preferences["General"];
            general.DefaultWorkSpace = "/home/user/games";
            WaveEditorServices.ConfigurationService.WriteUserDataFile();

            // A new service reads the file that was just written, so the checks below test the
            // round trip through disk rather than the in-memory Preferences.
            var reread = new ConfigurationService();

            Assert.Equal("/home/user/games", reread.GetPreferenceProperty("DefaultWorkSpace"));
            Assert.Equal(general.UndoRedoCapacity, reread.GetPreferenceProperty<int>("UndoRedoCapacity"));
            // An unknown key gives null instead of throwing.
            Assert.Null(reread.GetPreferenceProperty("NoSuchPreference"));
        }

        [Fact]
        public void ANameTakenInAListGetsTheFirstFreeCounter()
        {
            // "Layer" and "Layer01" are both taken, so the counter moves on to 02; a name that is
            // absent from the list is returned as it is.
            Assert.Equal("Layer02", new NameService().NewName("Layer", new[] { "Layer", "Layer01" }.ToList()));
            Assert.Equal("Other", new NameService().NewName("Other", new[] { "Layer" }.ToList()));
        }
    }
}
