/*
 * Tests the Materials row of a PropertyPanel over a MaterialsMap component. The row's button opens
 * a map dialog; a row button in that dialog opens a floating explorer where a .wmat is picked, and
 * the map is checked after OK. Each test starts the environment, creates a project and imports a
 * hand-made glTF, then copies the files the import wrote from the project's temporary WPK
 * directory into FrameworkEnvironment.ContentFiles so the scene can load them. The map is placed
 * on an entity in an initialized scene, wrapped in a ComponentVM and shown in a panel inside the
 * window. Nested WhenShown calls act first on the map dialog and then on the explorer it opens;
 * the explorer action clicks the map dialog's OK, which ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Dialogs;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Materials;
using WaveEngine.Tests.EditorCore;
using WaveEngine.Tests.EditorViewport;
using WaveEngine.Tests.Framework;
using Xunit;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.GtkUtils
{
    /// <summary>
    /// The materials-map row of the property panel over the map of an entity that draws an
    /// imported model, as Entity Details shows it: its dialog keys the rows by the model's
    /// material names, and a material picked for a row is written into the map on OK; over an
    /// entity that draws no model the rows keep the map's own keys.
    /// </summary>
    [Collection("Gtk")]
    public class MaterialsMapRowTests : IDisposable
    {
        /// <summary>
        /// There is one window per test instance; the panel is added to it in each test, and
        /// Dispose destroys it.
        /// </summary>
        private readonly Window window = new Window("details");

        public void Dispose()
        {
            this.window.Destroy();
            // xUnit calls Dispose after each test, so the project each test creates is closed
            // before the next test starts.
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task TheDialogOfTheMapRowMapsAMaterialOfTheModelToAnotherWmat()
        {
            // NewProject and Import are awaited so that the import's output files exist before
            // they are read below.
            Start();
            await EditorEnvironment.NewProject("Map");
            await HandMadeGltf.Import("tiles.gltf");

            // The entity draws the exported model, its materials mapped to the files the import
            // wrote, in a scene whose content is those files.
            string[] files = { "tiles.gltf.wpk", "Content/tiles_Textures/tiles_0.png.wpk", "Content/Materials/Red.wmat", "Content/Materials/Green.wmat", "Content/Materials/Pattern.wmat" };
            foreach (string file in files)
            {
                // Each file is registered under the same relative path it has in the temporary
                // directory, which is the path the model and the map refer to.
                FrameworkEnvironment.ContentFiles[file] = File.ReadAllBytes(Path.Combine(WaveEditorServices.ProjectService.TempWPKDirectory, file));
            }

            var map = new MaterialsMap();
            foreach (string name in new[] { "Red", "Green", "Pattern" })
            {
                // Before the edit, each material name maps to its own file, for example Red to
                // Content/Materials/Red.wmat.
                map.Materials[name] = $"Content/Materials/{name}.wmat";
            }

            // The MeshComponent's ModelPath is files[0], the exported model, from which the dialog
            // takes its row keys.
            FrameworkEnvironment.CreateInitializedScene().EntityManager.Add(new Entity("tiles")
                .AddComponent(new Transform3D())
                .AddComponent(new MaterialComponent { Material = new StandardMaterial() })
                .AddComponent(map)
                .AddComponent(new MeshComponent { ModelPath = files[0] })
                .AddComponent(new MeshRenderer()));

            var component = new ComponentVM(map);
            // InitializeProperties builds the properties the panel reads when CurrentInstance is
            // set.
            component.InitializeProperties();
            var panel = new PropertyPanel { CurrentInstance = component };
            this.window.Add(panel);
            this.window.ShowAll();

            string[] keys = null;
            // This is registered before the row button is clicked, because the click runs the
            // dialog modally.
            WhenShown<MaterialsMapDialog>(dialog =>
            {
                // A map row is an HBox whose first child is the key ComboBox. The keys are
                // recorded before any change is made.
                var rows = Descendants(dialog).OfType<HBox>().Where(r => r.Children.FirstOrDefault() is ComboBox).ToList();
                keys = rows.Select(r => ((ComboBox)r.Children[0]).ActiveText).ToArray();
                // The explorer is opened by the click below inside this same action, so its
                // handler is registered first. That handler picks Green.wmat and then closes the
                // map dialog with OK.
                WhenShown<FloatingExplorerDialog>(explorer =>
                {
                    AssetRowsTests.Pick(explorer, "Green.wmat");
                    DialogButton(dialog, "gtk-ok").Click();
                });
                ((IconTextButton)rows.Single(r => ((ComboBox)r.Children[0]).ActiveText == "Red").Children[1]).Click();
            });
            Row(panel, "Materials").OfType<Button>().Single().Click();
            Rethrow();

            // The keys follow the model's material names, in the order Red, Green, Pattern.
            Assert.Equal(new[] { "Red", "Green", "Pattern" }, keys);
            // Only Red now points to the Green file; Green and Pattern keep their own files.
            Assert.Equal(
                new Dictionary<string, string> { ["Red"] = "Content/Materials/Green.wmat", ["Green"] = "Content/Materials/Green.wmat", ["Pattern"] = "Content/Materials/Pattern.wmat" },
                map.Materials);
        }

        [Fact]
        public async Task WithoutAModelTheDialogKeepsTheKeysOfTheMapOnOk()
        {
            Start();
            await EditorEnvironment.NewProject("Map");
            await HandMadeGltf.Import("tiles.gltf");

            // The model file is not copied here, because this entity draws no model.
            foreach (string file in new[] { "Content/tiles_Textures/tiles_0.png.wpk", "Content/Materials/Red.wmat", "Content/Materials/Green.wmat", "Content/Materials/Pattern.wmat" })
            {
                FrameworkEnvironment.ContentFiles[file] = File.ReadAllBytes(Path.Combine(WaveEditorServices.ProjectService.TempWPKDirectory, file));
            }

            // The map's entity draws no model, so its dialog has no names to key the rows by.
            var map = new MaterialsMap();
            map.Materials["Red"] = "Content/Materials/Red.wmat";
            map.Materials["Pattern"] = "Content/Materials/Pattern.wmat";
            // The entity carries only a transform and the map, with no MeshComponent or renderer.
            FrameworkEnvironment.CreateInitializedScene().EntityManager.Add(new Entity("plain").AddComponent(new Transform3D()).AddComponent(map));

            var component = new ComponentVM(map);
            component.InitializeProperties();
            var panel = new PropertyPanel { CurrentInstance = component };
            this.window.Add(panel);
            this.window.ShowAll();

            WhenShown<MaterialsMapDialog>(dialog =>
            {
                WhenShown<FloatingExplorerDialog>(explorer =>
                {
                    AssetRowsTests.Pick(explorer, "Green.wmat");
                    DialogButton(dialog, "gtk-ok").Click();
                });
                // With no model, the row is found by its button, which shows the current file name
                // Red.wmat.
                Descendants(dialog).OfType<IconTextButton>().First(b => b.Text == "Red.wmat").Click();
            });
            Row(panel, "Materials").OfType<Button>().Single().Click();
            Rethrow();

            // Red now maps to Green's file, Pattern is unchanged, and no Green key is added.
            Assert.Equal(new Dictionary<string, string> { ["Red"] = "Content/Materials/Green.wmat", ["Pattern"] = "Content/Materials/Pattern.wmat" }, map.Materials);
        }
    }
}
