/*
 * Builds the editor window's widget tree (a menu bar with the login widget, a toolbar, and a dock
 * panel of editor panels) and wires each menu item and tool button to a messenger send, a service
 * call or a dialog. The constructor registers handlers for project, prompt, busy, mode and grid
 * messages. Each handler is queued onto the GTK main loop through OnUIThread, and OnDestroyed
 * unregisters the same set. OnShown either loads the command-line project, which may then
 * simulate, build and run, or open the solution, or shows the start page. Project loading,
 * reloading and building go through the project service as fire-and-forget async calls.
 */
using System;
using System.IO;
using Docking;
using Gtk;
using Mono.Unix;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Dialogs;
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.DockPanels;
using WaveEditor.GTKUtils;

namespace WaveEditor
{
    /// <summary>
    /// The editor's main window: a menu, a toolbar with the signed-in user's bar, and the dock
    /// panel that shows the scene viewport, the asset and entity panels and the console. It opens
    /// the project given on the command line (or the start page) and answers the project
    /// messages the panels and services send.
    /// </summary>
    public partial class MainWindow : Gtk.Window
    {
        private VBox mainBox;
        private MenuBar menuBar;
        private HBox menuBox;
        private Toolbar toolbar;
        /// <summary>
        /// The login widget sits at the right end of the menu row, beside the menu bar.
        /// </summary>
        private Widgets.Login login;
        private DockPanel dockPanel;
        private EntitiesHierarchy entitiesHierarchy;
        private AssetsHierarchy assetsHierarchy;
        private AssetDetails assetDetails;
        private EntityDetails entityDetails;
        private DockPanels.Console console;
        /// <summary>
        /// The play button is kept as a field so LoadProject can start a simulation by toggling it.
        /// Pause and step are fields because the play handler enables and resets them.
        /// </summary>
        private ToggleToolButton playButton;
        private ToggleToolButton pauseButton;
        private ToolButton stepButton;
        private SpinButton unitsSpin;
        /// <summary>
        /// The mode and grid buttons are fields because the ModeChanged and ShowHideGrid handlers
        /// in the constructor set their Active state from the preferences.
        /// </summary>
        private ToggleToolButton modeButton;
        private ToggleToolButton gridButton;
        /// <summary>
        /// The helper that the snapping spin button reports its value for. It is updated when a
        /// helper radio button becomes active, and it holds the enum's default value until then.
        /// </summary>
        private UnitsChangedMessage.HelperType currentHelper;

        /// <summary>
        /// Gets or sets the project (.weproj or .sln) opened when the window is shown.
        /// </summary>
        public string InitProject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scene is simulated once the project loads.
        /// </summary>
        public bool AfterLoadSimulate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the game is built and run once the project
        /// loads.
        /// </summary>
        public bool AfterLoadBuildRun { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the game's solution is opened once the project
        /// loads.
        /// </summary>
        public bool AfterLoadOpenSolution { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
            : base(WindowType.Toplevel)
        {
            // Build must run before the handlers are registered, because the mode and grid
            // handlers write to modeButton and gridButton, which Build creates.
            this.Build();
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/AppIcon.ico"));

            var messenger = WaveEditorServices.MessengerService;
            // Handlers only queue work on the UI thread, so a sender on another thread returns
            // before the dialog or load runs.
            messenger.Register<NewProjectMessage>(this, (p) => this.OnUIThread(this.NewProject), true);
            messenger.Register<OpenProjectMessage>(this, (p) => this.OnUIThread(this.OpenProject), true);
            // The path is read from the message when the handler fires and is captured into the
            // queued action.
            messenger.Register<LoadProjectMessage>(this, (p) => this.OnUIThread(() => this.LoadProject(p.ProjectPath)), true);
            messenger.Register<UserPromptMessage>(this, (p) => this.OnUIThread(() => this.ShowPrompt(p)), true);
            messenger.Register<BusyMessage>(this, (p) => this.OnUIThread(() => this.SetBusy(p)), true);
            messenger.Register<ReloadProjectMessage>(this, (p) => this.OnUIThread(this.ReloadProject), true);
            messenger.Register<SceneChangedOutsiteMessage>(this, (p) => this.OnUIThread(() => this.AskReload(p)), true);
            messenger.Register<ModeChangedMessage>(this, (p) => this.OnUIThread(() => this.modeButton.Active = WaveEditorServices.UserPreferencesService.SceneMode == ModeChangedMessage.Modes.mode2D), true);
            messenger.Register<ShowHideGridMessage>(this, (p) => this.OnUIThread(() => this.gridButton.Active = WaveEditorServices.UserPreferencesService.GridEnabled), true);

            // The new project dialog waits for this list of engine versions.
            WaveEditorServices.ProjectService.GetWaveVersions();
        }

        /// <summary>
        /// Opens the project given on the command line, or else the start page when the
        /// preferences ask for it.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();

            // Both null and empty mean no project was given on the command line.
            if (string.IsNullOrEmpty(this.InitProject))
            {
                // With no project and the StartPageAtStartup preference off, the window opens
                // empty.
                if (WaveEditorServices.ConfigurationService.GetPreferenceProperty<bool>("StartPageAtStartup"))
                {
                    this.ShowStartPage();
                }
            }
            else
            {
                // Only this call passes afterLoad, so the AfterLoad flags apply only to the
                // command-line project.
                this.LoadProject(this.InitProject, true);
            }
        }

        /// <summary>
        /// Unregisters the messages, as the panels do.
        /// </summary>
        protected override void OnDestroyed()
        {
            // This list must match the registrations in the constructor, or the messenger keeps
            // handlers for a destroyed window.
            var messenger = WaveEditorServices.MessengerService;
            messenger.Unregister<NewProjectMessage>(this);
            messenger.Unregister<OpenProjectMessage>(this);
            messenger.Unregister<LoadProjectMessage>(this);
            messenger.Unregister<UserPromptMessage>(this);
            messenger.Unregister<BusyMessage>(this);
            messenger.Unregister<ReloadProjectMessage>(this);
            messenger.Unregister<SceneChangedOutsiteMessage>(this);
            messenger.Unregister<ModeChangedMessage>(this);
            messenger.Unregister<ShowHideGridMessage>(this);
            base.OnDestroyed();
        }

        protected override bool OnDeleteEvent(Gdk.Event evnt)
        {
            // Closing the main window ends the GTK main loop and the application.
            Application.Quit();
            return base.OnDeleteEvent(evnt);
        }

        private void OnUIThread(System.Action action)
        {
            // Application.Invoke queues the delegate on the GTK main loop and returns at once, so
            // the action runs later on the UI thread.
            Application.Invoke(delegate { action(); });
        }

        private void NewProject()
        {
            var dialog = new NewProjectDialog() { TransientFor = this };
            // Run blocks in a modal loop until the dialog responds. The dialog is then destroyed
            // explicitly.
            dialog.Run();
            dialog.Destroy();
        }

        private void OpenProject()
        {
            var dialog = new FileChooserDialog("Open Project", this, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            var filter = new FileFilter() { Name = "Wave projects" };
            filter.AddPattern("*.weproj");
            filter.AddPattern("*.sln");
            dialog.AddFilter(filter);

            // The file name is read before Destroy. Cancel or closing the dialog gives null, and
            // nothing is loaded.
            string fileName = dialog.Run() == (int)ResponseType.Accept ? dialog.Filename : null;
            dialog.Destroy();

            if (fileName != null)
            {
                this.LoadProject(fileName);
            }
        }

        /// <summary>
        /// Closes the open project, loads the given one and, for the project of the command line,
        /// takes the after-load action.
        /// </summary>
        private async void LoadProject(string fileName, bool afterLoad = false)
        {
            var projectService = WaveEditorServices.ProjectService;
            if (projectService.CurrentProject != null)
            {
                // The open project is closed before the new one loads, so only one project is
                // current at a time.
                projectService.CloseProject();
            }

            // The method is async void, so callers such as OnShown return before loading finishes.
            await projectService.LoadProject(fileName);

            // If the load leaves no current project, no after-load action runs.
            if (!afterLoad || projectService.CurrentProject == null)
            {
                return;
            }

            // Only the first set flag acts, in the order simulate, build-and-run, open solution.
            // With both AfterLoadSimulate and AfterLoadBuildRun set, only the simulation starts.
            if (this.AfterLoadSimulate)
            {
                // Setting Active raises the play button's Toggled handler, which enables pause and
                // step and sends a Play SimulateMessage.
                this.OnUIThread(() => this.playButton.Active = true);
            }
            else if (this.AfterLoadBuildRun)
            {
                this.BuildProject(true);
            }
            else if (this.AfterLoadOpenSolution)
            {
                WaveEditorServices.ProcessService.StartSolution();
            }
        }

        private async void ReloadProject()
        {
            await WaveEditorServices.ProjectService.ReloadProject();
        }

        private async void BuildProject(bool run)
        {
            await WaveEditorServices.ProjectService.BuildProject();
            // The run starts only after the build task has completed.
            if (run)
            {
                await WaveEditorServices.ProjectService.RunProject();
            }
        }

        private void ShowPrompt(UserPromptMessage message)
        {
            // The message type is mapped to the GTK MessageType by enum name. A name with no GTK
            // counterpart makes Enum.Parse throw an ArgumentException.
            var type = (MessageType)Enum.Parse(typeof(MessageType), message.Type.ToString());
            // The text goes in as a format argument, so braces in the message are not read as
            // format items. Markup is off, so tags are shown as plain text.
            var dialog = new MessageDialog(this, DialogFlags.DestroyWithParent, type, ButtonsType.Ok, false, "{0}", message.Message) { Title = message.Title };
            dialog.Run();
            dialog.Destroy();
        }

        private void AskReload(SceneChangedOutsiteMessage message)
        {
            var question = new MessageDialog(this, DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, false, "The scene {0} was changed outside the editor. Do you want to reload the project?", message.SceneName);
            // Only Yes reloads. No or closing the dialog leaves the project as it is.
            bool reload = question.Run() == (int)ResponseType.Yes;
            question.Destroy();

            if (reload)
            {
                this.ReloadProject();
            }
        }

        /// <summary>
        /// Shows the busy cursor; a blocking job also makes the window insensitive.
        /// </summary>
        private void SetBusy(BusyMessage message)
        {
            // GdkWindow is null until the window is realized, so an early busy message changes no
            // cursor.
            if (this.GdkWindow != null)
            {
                // A null cursor returns the window to the cursor it inherits.
                this.GdkWindow.Cursor = message.IsBusy ? new Gdk.Cursor(Gdk.CursorType.Watch) : null;
            }

            // A non-blocking job only changes the cursor. A blocking job also disables mainBox,
            // which holds the menus, the toolbar and every docked panel.
            if (message.IsBlocker)
            {
                this.mainBox.Sensitive = !message.IsBusy;
            }
        }

        private void ShowStartPage()
        {
            var startPage = new StartPageDialog() { TransientFor = this };
            // The start page is not run modally. Its Response handler destroys it, so this method
            // returns at once.
            startPage.Response += (o, args) => startPage.Destroy();
        }

        private void ShowAbout()
        {
            var about = new About() { TransientFor = this };
            about.Run();
            about.Destroy();
        }

        /// <summary>
        /// Opens the settings dialog on the given settings and, once it closes, runs what applies
        /// them.
        /// </summary>
        private void ShowSettings(string title, WaveEngine.Framework.Models.Settings.ASettings settings, System.Action apply)
        {
            // Callers pass null through ?. when no project or scene is open. In that case no
            // dialog opens and apply does not run.
            if (settings == null)
            {
                return;
            }

            var dialog = new SettingsDialog(title, settings) { TransientFor = this };
            dialog.Run();
            dialog.Destroy();
            // apply runs once the dialog closes, whatever the response was.
            apply();
        }

        private void Send<T>(T message) where T : IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
        }

        /// <summary>
        /// Places the scene viewport in the dock panel; written beside the engine side of the
        /// editor.
        /// </summary>
        partial void AddViewport();

        private void Build()
        {
            this.Name = "WaveEditor.MainWindow";
            this.Title = Catalog.GetString("Wave Visual Editor");
            this.WindowPosition = WindowPosition.Center;
            this.DefaultWidth = 1280;
            this.DefaultHeight = 800;

            this.mainBox = new VBox();
            this.menuBox = new HBox();
            this.menuBar = new MenuBar();
            // BuildMenu fills the menu bar before it is packed into the menu row.
            this.BuildMenu();
            this.menuBox.PackStart(this.menuBar, true, true, 0);
            this.login = new Widgets.Login();
            // PackEnd with no expand places the login widget at the right of the menu bar, with 6
            // pixels of padding.
            this.menuBox.PackEnd(this.login, false, false, 6);
            this.mainBox.PackStart(this.menuBox, false, false, 0);

            this.toolbar = new Toolbar() { ToolbarStyle = ToolbarStyle.Text };
            this.BuildToolbar();
            this.mainBox.PackStart(this.toolbar, false, false, 0);

            this.dockPanel = new DockPanel();
            this.entitiesHierarchy = new EntitiesHierarchy() { DefaultDockingLocation = DockingLocation.Left };
            this.assetsHierarchy = new AssetsHierarchy() { DefaultDockingLocation = DockingLocation.Left };
            this.assetDetails = new AssetDetails() { DefaultDockingLocation = DockingLocation.Bottom };
            this.console = new DockPanels.Console() { DefaultDockingLocation = DockingLocation.Bottom };
            this.entityDetails = new EntityDetails() { DefaultDockingLocation = DockingLocation.Right };
            // AddViewport is a partial method. Its implementing part adds the viewport container
            // docked in the center, before the side and bottom panels are added.
            this.AddViewport();
            this.dockPanel.AddItem(this.entitiesHierarchy);
            this.dockPanel.AddItem(this.assetsHierarchy);
            this.dockPanel.AddItem(this.assetDetails);
            this.dockPanel.AddItem(this.console);
            this.dockPanel.AddItem(this.entityDetails);
            this.mainBox.PackStart(this.dockPanel, true, true, 0);

            this.Add(this.mainBox);
            // ShowAll on mainBox makes every child widget built here visible.
            this.mainBox.ShowAll();
        }

        private void BuildMenu()
        {
            // The service is captured once here, but CurrentProject and CurrentScene are read each
            // time an item is clicked.
            var projectService = WaveEditorServices.ProjectService;

            var file = this.AddMenu(this.menuBar, "_File");
            this.AddItem(file, "_New Project...", () => this.Send(new NewProjectMessage()));
            this.AddItem(file, "_Open Project...", () => this.Send(new OpenProjectMessage()));
            // The method group is bound to this service instance when the menu is built.
            this.AddItem(file, "_Save Project", projectService.SaveProject);
            file.Append(new SeparatorMenuItem());
            this.AddItem(file, "Start _Page", this.ShowStartPage);
            this.AddItem(file, "P_references...", () =>
            {
                var configurationService = WaveEditorServices.ConfigurationService;
                var preferences = new Core.Model.InformationModel() { Categories = configurationService.Preferences };
                this.ShowSettings("Preferences", preferences, configurationService.WriteUserDataFile);
            });
            file.Append(new SeparatorMenuItem());
            this.AddItem(file, "E_xit", Application.Quit);

            var edit = this.AddMenu(this.menuBar, "_Edit");
            this.AddItem(edit, "_Undo", WaveEditorServices.UndoRedoService.Undo);
            this.AddItem(edit, "_Redo", WaveEditorServices.UndoRedoService.Redo);
            edit.Append(new SeparatorMenuItem());
            this.AddItem(edit, "Cu_t Entity", () => this.Send(new CutEntityToClipboardMessage()));
            this.AddItem(edit, "_Delete Entity", () => this.Send(new RemoveSelectedEntityMessage()));

            var assets = this.AddMenu(this.menuBar, "_Assets");
            this.AddItem(assets, "_Import Asset...", () => this.Send(new ImportAssetMessage()));
            var create = this.AddMenu(assets, "_Create");
            // One Create item is added per AssetTypes value, labelled with the enum name. Each
            // iteration's lambda captures its own assetType, because C# scopes a foreach variable
            // per iteration.
            foreach (CreateAssetMessage.AssetTypes assetType in Enum.GetValues(typeof(CreateAssetMessage.AssetTypes)))
            {
                this.AddItem(create, assetType.ToString(), () => this.Send(new CreateAssetMessage(assetType)));
            }

            this.AddItem(assets, "_Explore Folder", () => this.Send(new ExploreSelectedFolderMessage()));

            var project = this.AddMenu(this.menuBar, "_Project");
            this.AddItem(project, "_Build", () => this.BuildProject(false));
            this.AddItem(project, "Build and _Run", () => this.BuildProject(true));
            project.Append(new SeparatorMenuItem());
            // With no project open, the null settings make ShowSettings do nothing. Otherwise,
            // closing the dialog marks the project as changed.
            this.AddItem(project, "_Project Settings...", () => this.ShowSettings("Project Settings", projectService.CurrentProject?.Settings, () => projectService.MadeChanges = true));
            this.AddItem(project, "_Game Settings...", () =>
            {
                var gameSettings = projectService.CurrentProject?.GameInfo.Settings;
                this.ShowSettings("Game Settings", gameSettings, () =>
                {
                    projectService.MadeChanges = true;
                    // Both refresh messages carry the render layers and services of the same
                    // settings object that was handed to the dialog.
                    this.Send(new RefreshRenderLayersMessage(gameSettings.RenderLayers));
                    this.Send(new RefreshServicesMessage(gameSettings.Services));
                });
            });
            this.AddItem(project, "_Scene Settings...", () =>
            {
                var sceneSettings = projectService.CurrentScene?.Settings;
                this.ShowSettings("Scene Settings", sceneSettings, () =>
                {
                    projectService.MadeChanges = true;
                    // The viewport gets the scene settings object that was shown in the dialog.
                    this.Send(new Core.Shared.Messages.Viewport.RefreshSceneSettingsMessage(sceneSettings));
                });
            });

            var help = this.AddMenu(this.menuBar, "_Help");
            this.AddItem(help, "_About", this.ShowAbout);
        }

        /// <summary>
        /// Project, history, helper, transform space, fill mode, snapping units, scene view (2D/3D
        /// mode, grid, camera options, layers), simulation and build buttons.
        /// </summary>
        private void BuildToolbar()
        {
            this.AddTool(new ToolButton(Stock.New), "New project", () => this.Send(new NewProjectMessage()));
            this.AddTool(new ToolButton(Stock.Open), "Open project", () => this.Send(new OpenProjectMessage()));
            this.AddTool(new ToolButton(Stock.Save), "Save project", WaveEditorServices.ProjectService.SaveProject);
            this.toolbar.Insert(new SeparatorToolItem(), -1);
            this.AddTool(new ToolButton(Stock.Undo), "Undo", WaveEditorServices.UndoRedoService.Undo);
            this.AddTool(new ToolButton(Stock.Redo), "Redo", WaveEditorServices.UndoRedoService.Redo);
            this.toolbar.Insert(new SeparatorToolItem(), -1);

            // The first helper button starts a new radio group, and each later button joins the
            // group through the button made before it.
            RadioToolButton group = null;
            foreach (HelperChangedMessage.HelperType helper in Enum.GetValues(typeof(HelperChangedMessage.HelperType)))
            {
                var button = group == null ? new RadioToolButton(new GLib.SList(typeof(RadioToolButton))) : new RadioToolButton(group);
                button.Label = helper.ToString();
                group = button;
                this.AddTool(button, helper.ToString(), () =>
                {
                    // Toggled fires on the button turning off as well as on, so only the button
                    // that became active updates the helper and sends the message.
                    if (button.Active)
                    {
                        // The helper is converted between the two HelperType enums by name, so
                        // both enums must have the same names or Enum.Parse throws.
                        this.currentHelper = (UnitsChangedMessage.HelperType)Enum.Parse(typeof(UnitsChangedMessage.HelperType), helper.ToString());
                        this.Send(new HelperChangedMessage(helper));
                    }
                });
            }

            var local = new ToggleToolButton() { Label = "Local" };
            // Active means local space, so the message carries true for local and false for world.
            this.AddTool(local, "Transform in local space (else world space)", () => this.Send(new WorldLocalMessage(local.Active)));
            var pivot = new ToggleToolButton() { Label = "Pivot" };
            this.AddTool(pivot, "Transform around the pivot (else the center)", () => this.Send(new CenterPivotMessage(pivot.Active)));
            var wireframe = new ToggleToolButton() { Label = "Wireframe" };
            this.AddTool(wireframe, "Wireframe fill mode (else solid)", () => this.Send(new FillModeChangedMessage(wireframe.Active ? FillModeChangedMessage.FillMode.Wireframe : FillModeChangedMessage.FillMode.Solid)));

            // Snapping units range from 0 to 1000 in steps of 0.1, shown to two decimals.
            this.unitsSpin = new SpinButton(0, 1000, 0.1) { Digits = 2 };
            // The value is sent with the current helper. Changing the helper alone does not resend
            // the units.
            this.unitsSpin.ValueChanged += (s, e) => this.Send(new UnitsChangedMessage(this.currentHelper, (float)this.unitsSpin.Value));
            var unitsItem = new ToolItem() { TooltipText = "Snapping units of the current helper" };
            unitsItem.Add(this.unitsSpin);
            this.toolbar.Insert(unitsItem, -1);
            this.toolbar.Insert(new SeparatorToolItem(), -1);

            // The mode and the grid are the open project's preferences, which show the mode its
            // scene sets when it loads; the two messages above set the buttons from them (not from
            // the message, which may be older than the preference by the time the UI runs it).
            var preferences = WaveEditorServices.UserPreferencesService;
            this.modeButton = new ToggleToolButton() { Label = "2D" };
            // The preference is written only once preferences are loaded and only when it differs.
            // When the ModeChanged handler sets Active from the preference, the values already
            // match, so no write follows.
            this.AddTool(this.modeButton, "2D mode (else 3D)", () =>
            {
                var mode = this.modeButton.Active ? ModeChangedMessage.Modes.mode2D : ModeChangedMessage.Modes.mode3D;
                if (preferences.Loaded && preferences.SceneMode != mode)
                {
                    preferences.SceneMode = mode;
                }
            });
            // Active is set in the initializer before AddTool attaches the handler, so no Toggled
            // handler runs at construction.
            this.gridButton = new ToggleToolButton() { Label = "Grid", Active = true };
            this.AddTool(this.gridButton, "Show the grid", () =>
            {
                // As with the mode, the grid preference is written only when loaded and different,
                // which keeps the ShowHideGrid round trip from writing again.
                if (preferences.Loaded && preferences.GridEnabled != this.gridButton.Active)
                {
                    preferences.GridEnabled = this.gridButton.Active;
                }
            });
            // Each click creates a new camera options window. The object is not kept.
            this.AddTool(new ToolButton(null, "Camera"), "Camera options", () => new FloatingCameraOptions());
            this.AddTool(new ToolButton(null, "Layers"), "Show or hide the render layers", () =>
            {
                // The layers window opens only while a project is open, because the layers belong
                // to the project.
                if (WaveEditorServices.ProjectService.CurrentProject != null)
                {
                    new FloatingShowOptions();
                }
            });
            this.toolbar.Insert(new SeparatorToolItem(), -1);

            this.playButton = new ToggleToolButton(Stock.MediaPlay);
            // Pause and step stay disabled until play is active.
            this.pauseButton = new ToggleToolButton(Stock.MediaPause) { Sensitive = false };
            this.stepButton = new ToolButton(Stock.MediaNext) { Sensitive = false };
            this.AddTool(this.playButton, "Simulate the scene", () =>
            {
                // Pause and step follow the play state, and pause is reset each time. If the
                // simulation was paused and play is switched off, pause's handler sees play
                // inactive and sends nothing, then Stop is sent.
                this.pauseButton.Sensitive = this.stepButton.Sensitive = this.playButton.Active;
                this.pauseButton.Active = false;
                this.Send(new SimulateMessage(this.playButton.Active ? SimulateMessage.ActionType.Play : SimulateMessage.ActionType.Stop));
            });
            this.AddTool(this.pauseButton, "Pause the simulation", () =>
            {
                // A pause toggle while not simulating, such as the reset above, sends nothing.
                if (this.playButton.Active)
                {
                    this.Send(new SimulateMessage(this.pauseButton.Active ? SimulateMessage.ActionType.Pause : SimulateMessage.ActionType.Resume));
                }
            });
            this.AddTool(this.stepButton, "Step the simulation", () => this.Send(new SimulateMessage(SimulateMessage.ActionType.Step)));
            this.toolbar.Insert(new SeparatorToolItem(), -1);

            this.AddTool(new ToolButton(Stock.Execute) { Label = "Build and Run" }, "Build and run the game", () => this.BuildProject(true));
        }

        private Menu AddMenu(MenuShell parent, string label)
        {
            var menu = new Menu();
            // The parent can be the menu bar or another menu, which is how the Create submenu
            // nests under Assets.
            parent.Append(new MenuItem(label) { Submenu = menu });
            return menu;
        }

        private void AddItem(Menu menu, string label, System.Action action)
        {
            var item = new MenuItem(label);
            item.Activated += (s, e) => action();
            menu.Append(item);
        }

        private void AddTool(ToolItem item, string tooltip, System.Action action)
        {
            item.TooltipText = tooltip;
            // Toggle buttons, radio buttons included, report through Toggled. Every other item
            // must be a ToolButton and report through Clicked, or the cast throws
            // InvalidCastException.
            var toggle = item as ToggleToolButton;
            if (toggle != null)
            {
                toggle.Toggled += (s, e) => action();
            }
            else
            {
                ((ToolButton)item).Clicked += (s, e) => action();
            }

            // With Homogeneous off, each item takes its own width instead of the width of the
            // widest item.
            item.Homogeneous = false;
            // Position -1 appends, so items appear in the order this code adds them.
            this.toolbar.Insert(item, -1);
        }
    }
}
