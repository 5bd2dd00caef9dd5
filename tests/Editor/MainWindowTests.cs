/*
 * Tests the editor's main window through one shared fixture: GTK is started, the editor services
 * are set up, a project holding an entity "Box" is made, saved and closed, and the window is
 * opened on it. The collection fixture is built once and shared by every test, so the window,
 * project and scene carry over between tests, and tests that change the scene put it back. Tests
 * reach the window by menu paths through Activate, by messages sent to MessengerService, and by
 * dialog handlers registered with WhenShown. Since the editor answers on the GTK main loop, checks
 * wait through RunUntil, which pumps that loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using WaveEditor;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Dialogs;
using WaveEditor.DockPanels;
using WaveEditor.GTKUtils;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Tests.EditorCore;
using WaveEngine.Tests.GtkControls;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// One main window, opened on a project made with New Project that holds an entity, as the
    /// editor opens it after sign-in; its panels, menus and the project messages it answers.
    /// </summary>
    public class MainWindowFixture : IDisposable
    {
        /// <summary>
        /// The order matters: GTK and the editor services must exist before the project is made,
        /// and the project is closed before the window opens it from disk.
        /// </summary>
        public MainWindowFixture()
        {
            Application.Init();
            EditorWindow.Start();

            // NewProject is awaited synchronously; its result is the project's folder.
            var project = EditorEnvironment.NewProject("Window").Result;
            var box = new Entity("Box").AddComponent(new Transform3D());
            WaveEditorServices.ProjectService.CurrentScene.AddEntity(box.EntityPath, new EntityModel(box));
            // Saved and then closed so the window loads the entity from the file rather than from
            // memory.
            WaveEditorServices.ProjectService.SaveProject();
            WaveEditorServices.ProjectService.CloseProject();

            // The window's viewport game serves the engine's services, as in the editor: the
            // environments' stand-ins, registered first, would answer in its place (the platform's
            // screen size, the graphics device's render targets).
            foreach (var service in WaveEngine.Framework.Services.WaveServices.RegisteredServices.ToList())
            {
                WaveEngine.Framework.Services.WaveServices.UnregisterService(service);
            }

            this.ProjectFile = Path.Combine(project, "Window.weproj");
            // The window opens the project file as if it came from the sign-in window.
            this.Window = Open(this.ProjectFile);
            // Runs after Open, since the viewport game's graphics device exists only once the
            // window is shown.
            BuildMaterialTechniquesOnTheViewportsDevice();
            // Waits until the project is loaded and Box appears in the hierarchy.
            RunUntil(() => WaveEditorServices.ProjectService.CurrentProject != null && this.Panel<EntitiesHierarchy>().Names().Contains("Box"));
        }

        public string ProjectFile { get; }

        public MainWindow Window { get; }

        /// <summary>
        /// Single throws if the window holds no panel of that type or more than one.
        /// </summary>
        public T Panel<T>()
            where T : Widget
        {
            return Descendants(this.Window).OfType<T>().Single();
        }

        /// <summary>
        /// The sprite batch's and the materials' techniques are built once a domain, on the
        /// graphics device there is then (the engine's and the components' tests in this domain
        /// make theirs on the environment's stand-in): they are built again, and made on the
        /// viewport's device in its game's update, where its GL context is current. The cameras
        /// read the screen's size from the platform there was when the first camera of the
        /// domain was made (likewise a stand-in): they read the viewport game's, and the view's
        /// cameras take its size.
        /// </summary>
        private static void BuildMaterialTechniquesOnTheViewportsDevice()
        {
            // The device is registered by the viewport game once the loop has run far enough.
            RunUntil(() => WaveEngine.Framework.Services.WaveServices.GraphicsDevice != null);
            // Set for the length of the task and reset in the finally, even if the task or the
            // wait throws.
            EditorEnvironment.LeaveForegroundTasks = true;
            try
            {
                System.Threading.Thread.Sleep(50);
                var built = WaveEngine.Framework.Threading.WaveForegroundTask.Run(() =>
                {
                    // The sprite batch material's type is internal to the framework, so it is
                    // reached by name.
                    var sprites = typeof(Game).Assembly.GetType("WaveEngine.Framework.Graphics.SpriteBatchMaterial");
                    // Running the static initializer again rebuilds the sprite batch's techniques
                    // on the current device.
                    sprites.TypeInitializer.Invoke(null, null);
                    Activator.CreateInstance(sprites, new object[] { null });
                    foreach (var material in new[] { typeof(WaveEngine.Materials.StandardMaterial), typeof(WaveEngine.Materials.EnvironmentMaterial) })
                    {
                        // Clearing each material's static techniques makes the constructor on the
                        // next line build them again.
                        material.GetField("techniques", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                        Activator.CreateInstance(material);
                    }

                    // The cameras' static platform service is pointed at the platform the viewport
                    // game registered.
                    typeof(Camera).GetField("platformService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, WaveEngine.Framework.Services.WaveServices.Platform);
                    // With no context or scene yet, the camera list is empty and nothing is
                    // resized.
                    var scene = WaveEngine.Framework.Services.WaveServices.ScreenContextManager?.CurrentContext?.FindScene<WaveEditor.Viewport.EditorScene>();
                    foreach (Camera camera in scene == null ? new Camera[0] : new Camera[] { scene.ViewportCamera3D.Entity.FindComponent<Camera3D>(), scene.ViewportCamera2D.Entity.FindComponent<Camera2D>() })
                    {
                        // The self-assignment goes through the setter, which is what makes each
                        // camera take the size again.
                        camera.Viewport = camera.Viewport;
                    }
                });
                // The task runs in the game's update, which only comes while the GTK loop is
                // pumped.
                RunUntil(() => built.IsCompleted);
                // Wait rethrows any exception the task raised.
                built.Wait();
            }
            finally
            {
                EditorEnvironment.LeaveForegroundTasks = false;
            }
        }

        /// <summary>
        /// Runs once, after the last test of the collection.
        /// </summary>
        public void Dispose()
        {
            this.Window.Destroy();
            EditorEnvironment.Close();
        }
    }

    /// <summary>
    /// Ties the fixture to the collection: xUnit creates it before the collection's first test and
    /// disposes it after the last.
    /// </summary>
    [CollectionDefinition("EditorWindow")]
    public class EditorWindowCollection : ICollectionFixture<MainWindowFixture>
    {
    }

    [Collection("EditorWindow")]
    public class MainWindowTests
    {
        private readonly MainWindowFixture fixture;

        public MainWindowTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheWindowShowsItsPanelsAndTheEntityHierarchyListsTheScenesEntities()
        {
            var window = this.fixture.Window;
            Assert.Equal("WaveEditor.MainWindow", window.Name);

            // Tab labels of every notebook in the window, so panels docked anywhere are found.
            var tabs = Descendants(window).OfType<Notebook>().SelectMany(n => n.Children.Select(c => n.GetTabLabelText(c))).ToList();
            // Subset only needs these panels to be present; the window may show others too.
            Assert.Subset(new[] { "Entities Hierarchy", "Assets Hierarchy", "Scene", "Asset Details", "Console", "Entity Details" }.ToHashSet(), tabs.ToHashSet());
            Assert.Single(Descendants(window).OfType<WaveEditor.Widgets.Login>());

            var hierarchy = this.fixture.Panel<EntitiesHierarchy>();
            Assert.Contains("Box", hierarchy.Names());
            // The count label reads "1 Entities" since Box is the scene's only entity.
            Assert.Contains(Descendants(hierarchy).OfType<Label>(), l => l.Text == "1 Entities");
        }

        [Fact]
        public void TheConsoleShowsTheEditorsLogLines()
        {
            WaveEditorServices.LogService.WriteInfo("Test", "a line for the console");

            var console = Descendants(this.fixture.Panel<WaveEditor.DockPanels.Console>()).OfType<TextView>().Single();
            // The line is written to the console later, on the main loop, so the check waits.
            RunUntil(() => console.Buffer.Text.Contains("a line for the console"));
        }

        [Fact]
        public void AboutAndTheSettingsOpenFromTheMenu()
        {
            // The handler answers the dialog while it is shown; Close lets the menu action return.
            WhenShown<About>(d => d.Respond(ResponseType.Close));
            Activate(this.fixture.Window, "_Help", "_About");
            Rethrow();

            string title = null;
            WhenShown<SettingsDialog>(d =>
            {
                title = d.Title;
                // OK rather than Cancel, so the settings dialog closes along its accepting path.
                DialogButton(d, "gtk-ok").Click();
            });
            Activate(this.fixture.Window, "_Project", "_Scene Settings...");
            Rethrow();
            Assert.Equal("Scene Settings", title);
        }

        [Fact]
        public void ANewProjectWithAnEmptyNameCannotBeCreated()
        {
            // The flags are set inside the handler, which runs while the dialog is shown, and read
            // once it has closed.
            bool emptyRefused = false, namedAccepted = false, answered = false;
            WhenShown<NewProjectDialog>(d =>
            {
                var name = Descendants(d).OfType<Entry>().Single(e => e.Name == "nameEntry");
                var folder = Descendants(d).OfType<Entry>().Single(e => e.Name == "folderEntry");
                var ok = DialogButton(d, "gtk-ok");
                // Waits until the combo box has chosen its first entry, so the OK state depends
                // only on the fields set below.
                RunUntil(() => Descendants(d).OfType<ComboBox>().Single().Active == 0);
                // A folder that exists, so only the name decides whether OK is enabled.
                folder.Text = Path.GetTempPath();
                name.Text = string.Empty;
                emptyRefused = !ok.Sensitive;
                name.Text = "Named";
                namedAccepted = ok.Sensitive;
                // Cancelled, so no project is made and the fixture's project stays open, as the
                // last assert checks with slashes normalized.
                d.Respond(ResponseType.Cancel);
                answered = true;
            });

            Activate(this.fixture.Window, "_File", "_New Project...");
            RunUntil(() => answered);
            Rethrow();
            Assert.True(emptyRefused);
            Assert.True(namedAccepted);
            Assert.Equal(this.fixture.ProjectFile.Replace('\\', '/'), WaveEditorServices.ProjectService.CurrentProject.FullPath.Replace('\\', '/'));
        }

        [Fact]
        public void AComponentAddedToTheSelectedEntityThroughItsDialogIsSavedInTheScene()
        {
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string> { "Box" }));
            var details = this.fixture.Panel<EntityDetails>();
            // Waits until the details panel shows the selected entity's name.
            RunUntil(() => Descendants(details).OfType<Entry>().Any(e => e.Text == "Box"));

            WhenShown<AddComponentDialog>(d =>
            {
                var tree = Descendants(d).OfType<TreeView>().Single();
                tree.ExpandAll();
                TreePath cube = null;
                tree.Model.Foreach((model, path, iter) =>
                {
                    // Column 0 holds the component names; the path is copied because the one
                    // passed in lives only for the callback, and returning true stops the walk at
                    // the match.
                    cube = (string)model.GetValue(iter, 0) == "CubeMesh" ? path.Copy() : cube;
                    return cube != null;
                });
                tree.SetCursor(cube, null, false);
                d.Respond(ResponseType.Ok);
            });
            // The details panel's button is found by its tooltip, as it may have no label.
            Descendants(details).OfType<Button>().Single(b => b.TooltipMarkup == "Create component").Click();
            Rethrow();

            Activate(this.fixture.Window, "_File", "_Save Project");
            // Saving runs through the menu, and the scene file is read straight from disk.
            string scene = File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath);
            Assert.Contains("CubeMesh", scene);
        }

        [Fact]
        public void AnEntityRenamedInItsDetailsIsUndoneRedoneAndSavedInTheScene()
        {
            var window = this.fixture.Window;
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string> { "Box" }));
            var name = Descendants(this.fixture.Panel<EntityDetails>()).OfType<Entry>().Single(e => e.Name == "eName");
            RunUntil(() => name.Text == "Box");

            // Activating the entry commits the rename, as pressing Enter does.
            name.Text = "Crate";
            name.Activate();
            // Undo restores Box and redo brings Crate back, each seen through the hierarchy.
            Activate(window, "_Edit", "_Undo");
            RunUntil(() => this.fixture.Panel<EntitiesHierarchy>().Names().Contains("Box"));
            Activate(window, "_Edit", "_Redo");
            RunUntil(() => this.fixture.Panel<EntitiesHierarchy>().Names().Contains("Crate"));

            Activate(window, "_File", "_Save Project");
            string scenePath = WaveEditorServices.ProjectService.CurrentScene.FullPath;
            Assert.Contains("Crate", File.ReadAllText(scenePath));

            // Undoing again leaves the saved scene with Box, the name the other tests look for.
            Activate(window, "_Edit", "_Undo");
            Activate(window, "_File", "_Save Project");
            Assert.DoesNotContain("Crate", File.ReadAllText(scenePath));
        }

        [Fact]
        public void AChildEntityShownInItsDetailsClearsThemWhenItsCreationIsUndone()
        {
            var box = WaveEditorServices.ProjectService.CurrentScene.FindEntity("Box");
            // Creates an empty 3D entity as a child of Box.
            WaveEditorServices.MessengerService.Send(new CreateEmptyEntityMessage(CreateEmptyEntityMessage.Types.Empty3D, box));
            var name = Descendants(this.fixture.Panel<EntityDetails>()).OfType<Entry>().Single(e => e.Name == "eName");
            // Waits for the child to exist and for the details panel to show it, the new entity
            // being selected.
            RunUntil(() => box.ChildrenVM.Count == 1 && name.Text == box.ChildrenVM[0].Name);

            Activate(this.fixture.Window, "_Edit", "_Undo");
            RunUntil(() => box.ChildrenVM.Count == 0);
            // Undoing the creation must clear the details within five seconds.
            RunUntil(() => name.Text == string.Empty, 5);
        }

        [Fact]
        public void OnceItsRowIsUnselectedTheHierarchysContextMenuNoLongerOffersToDeleteTheEntity()
        {
            // An empty list deselects everything, whatever an earlier test selected.
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string>()));
            var tree = Descendants(this.fixture.Panel<EntitiesHierarchy>()).OfType<TreeView>().Single();
            RunUntil(() => tree.Selection.CountSelectedRows() == 0);
            TreePath box = null;
            tree.Model.Foreach((model, path, iter) =>
            {
                // Column 1 holds the entity names, as in Names below.
                box = (string)model.GetValue(iter, 1) == "Box" ? path.Copy() : box;
                return box != null;
            });

            // Selected and then unselected, so the row was selected once before the menu is asked
            // for.
            tree.Selection.SelectPath(box);
            tree.Selection.UnselectAll();

            // A right click released on the tree pops up its context menu.
            var release = Gdk.EventHelper.New(Gdk.EventType.ButtonRelease);
            // Fills the new event's memory: button 3 is the right button, and the window is the
            // tree's bin window, where its rows are drawn.
            System.Runtime.InteropServices.Marshal.StructureToPtr(
                new CurvesEditorTests.PointerEvent { Type = (int)Gdk.EventType.ButtonRelease, Window = tree.BinWindow.Handle, Button = 3 },
                release.Handle,
                false);
            tree.ProcessEvent(release);
            // The popped-up menu is a toplevel of its own, so it is found among all toplevels as
            // the only visible Menu.
            var menu = Window.ListToplevels().SelectMany(Descendants).OfType<Menu>().Single(m => m.Visible);
            var labels = menu.Children.OfType<MenuItem>().Select(i => (i.Child as Label)?.LabelProp).ToArray();
            // Closed so it stays open for no later test.
            menu.Popdown();

            // Only Paste is offered once no row is selected.
            Assert.Equal(new[] { "Paste" }, labels);
        }
    }

    internal static class PanelExtensions
    {
        /// <summary>
        /// Every name in the hierarchy tree, children included, in the order the model walks them.
        /// </summary>
        public static string[] Names(this EntitiesHierarchy hierarchy)
        {
            var tree = Descendants(hierarchy).OfType<TreeView>().Single();
            var names = new System.Collections.Generic.List<string>();
            tree.Model.Foreach((model, path, iter) =>
            {
                names.Add((string)model.GetValue(iter, 1));
                // Returning false keeps the walk going over every row.
                return false;
            });
            return names.ToArray();
        }
    }
}
