/*
 * Shows and edits the selected entity of the open scene: its name, tag, visible/static/active
 * flags, prefab actions and one collapsible property panel per component. Editor messages and
 * project events drive it, and each handler posts its UI work to the GTK main loop.
 * RefreshUIEntity rebuilds the whole component list, while add and delete update it in place. Two
 * fields hold the shared state: currentEntity/currentFilter, and componentToFrame, which maps each
 * shown ComponentVM to its frame so single components can be removed or expanded. Name edits and
 * property edits are pushed to the undo service as commands.
 */
using Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.Widgets;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Threading;
using Gdk;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Dialogs;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.Viewport.EditorHelpers.Entities.Behaviors;
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using static WaveEditor.Core.WaveEditorServices;
using Color = Gdk.Color;
using Image = Gtk.Image;

namespace WaveEditor.DockPanels
{
    [ToolboxItem(true)]
    public class EntityDetails : Gtk.Bin, IDockableWidget
    {
        /// <summary>
        /// Placeholder shown in the filter entry while it is empty and unfocused; handlers compare
        /// against it so the placeholder is treated as an empty filter.
        /// </summary>
        private const string defaultFilterText = "Filter Properties...";
        private const int defaultWidgetValueWidth = 150;
        private const int defaultWidgetHeight = 23;
        /// <summary>
        /// Shared lock-button images, swapped in by OnTBloqToggled to match the toggle state.
        /// </summary>
        private static Image bloqIcon, unBloqIcon;
        public string Title { get; set; }
        public DockingLocation DockableLocation { get; set; }
        public DockingLocation DefaultDockingLocation { get; set; }
        public DockingCapability DockingCapability { get; set; }
        public DockPanel DockPanel { get; set; }
        public DockingLocation DockingLocation { get; set; }
        public DockingState DockingState { get; set; }
        public string Parameter { get; set; }
        /// <summary>
        /// Entity currently shown; null means the panel is cleared and the toggle, check and entry
        /// handlers do nothing.
        /// </summary>
        private EntityVM currentEntity;
        /// <summary>
        /// Lowercased filter of the last rebuild, compared with the requested filter to skip
        /// redundant rebuilds.
        /// </summary>
        private string currentFilter;
        /// <summary>
        /// Maps each shown component to its frame in vBoxComponents; cleared whenever the component
        /// panel is emptied so it only holds live frames.
        /// </summary>
        private Dictionary<ComponentVM, Gtk.Widget> componentToFrame;
        private static Pixbuf modelIcon, soundIcon;
        private static Color white, gray, black, red, green, blue;
        private static Pango.FontDescription italicFont, normalFont;

        private Gtk.VBox vbox5;
        private Gtk.VBox vBox1;
        private Gtk.VBox vbox6;
        private Gtk.HBox hbox11;
        private Gtk.VBox vbox8;
        private Gtk.ToggleButton tBloq;
        private Gtk.VBox vbox7;
        private Gtk.HBox hbox12;
        private Gtk.Label lName;
        private Gtk.Entry eName;
        private Gtk.Label lTag;
        private Gtk.Entry eTag;
        private Gtk.HBox hbox14;
        private Gtk.Label label1;
        private Gtk.CheckButton cVisible;
        private Gtk.CheckButton cStatic;
        private Gtk.CheckButton cActive;
        private Gtk.HBox prefabTools;
        private Gtk.Label label2;
        private Gtk.Button button1;
        private Gtk.Button button2;
        private Gtk.HBox hbox6;
        private Gtk.Button MenuButton;
        private Gtk.Entry filterEntry;
        private Gtk.ScrolledWindow scrollPanel;
        private Gtk.VBox vBoxComponents;
        private Gtk.Label NumComponents;

        /// <summary>
        /// Builds the shared colours, fonts and icons once per process, before any panel is
        /// created.
        /// </summary>
        static EntityDetails()
        {
            EntityDetails.white = new Color(255, 255, 255);
            EntityDetails.gray = new Color(100, 100, 100);
            // Text colour comes from the theme rather than a fixed value, so typed filter text
            // stays readable in dark or light themes.
            EntityDetails.black = ThemeHelper.TextColorTheme();
            EntityDetails.red = new Color(255, 0, 0);
            EntityDetails.green = new Color(0, 180, 0);
            EntityDetails.blue = new Color(0, 0, 255);
            EntityDetails.white = new Color(255, 255, 255);
            EntityDetails.italicFont = new Pango.FontDescription
                                       {
                                           Style = Pango.Style.Italic
                                       };
            EntityDetails.normalFont = new Pango.FontDescription
                                       {
                                           Style = Pango.Style.Normal
                                       };

            // Icon paths are resolved under the application base directory through the resource
            // helper.
            EntityDetails.bloqIcon = new Image(PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/bloq.png"))));
            EntityDetails.unBloqIcon = new Image(PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/unbloq.png"))));
            // Model and sound previews are scaled to 50x50 pixels with bilinear filtering.
            EntityDetails.modelIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/model3d.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
            EntityDetails.soundIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/sound.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        }

        /// <summary>
        /// Build must run first because every later step uses the widgets it creates.
        /// </summary>
        public EntityDetails()
        {
            this.Build();

            // Replaces the fixed-path images Build assigned with images found through the resource
            // path helper.
            this.SetThemeIcons();

            this.Title = "Entity Details";
            // Starts the filter in placeholder style, matching what ResetFilter produces.
            this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);
            this.currentFilter = null;
            this.currentEntity = null;
            // The add-component and lock buttons stay disabled until a single entity is selected.
            this.MenuButton.Sensitive = false;
            this.tBloq.Sensitive = false;
            this.componentToFrame = new Dictionary<ComponentVM, Gtk.Widget>();

            // Message handlers are registered here and unregistered in OnDestroyed.
            this.RegisterMessages();

            // Removing each handler before adding it leaves exactly one subscription per event.
            this.eName.Changed -= this.eName_Changed;
            this.eName.Changed += this.eName_Changed;
            this.eName.FocusOutEvent -= this.eName_FocusOutEvent;
            this.eName.FocusOutEvent += this.eName_FocusOutEvent;
            this.eName.Activated -= this.eName_Activated;
            this.eName.Activated += this.eName_Activated;
            this.eTag.Changed -= this.eTag_Changed;
            this.eTag.Changed += this.eTag_Changed;
            this.cVisible.Toggled -= this.cVisible_Toggled;
            this.cVisible.Toggled += this.cVisible_Toggled;
            this.cStatic.Toggled -= this.cStatic_Toggled;
            this.cStatic.Toggled += this.cStatic_Toggled;
            this.cActive.Toggled -= this.cActive_Toggled;
            this.cActive.Toggled += this.cActive_Toggled;
            WaveEditorServices.ProjectService.OnSceneChanged -= this.OnSceneChanged;
            WaveEditorServices.ProjectService.OnSceneChanged += this.OnSceneChanged;

            WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;
            WaveEditorServices.ProjectService.OnProjectClosed += this.OnProjectClosed;
        }

        /// <summary>
        /// Sets the lock button to the unlocked image regardless of its current state, and the add
        /// button to the plus image.
        /// </summary>
        public void SetThemeIcons()
        {
            tBloq.Image = new Image(new Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/unbloq.png"))));
            MenuButton.Image = new Image(new Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/plus.png"))));
        }

        /// <summary>
        /// Subscribes the panel to selection, removal, property, rename, refresh, lock and
        /// prefab-mode messages.
        /// </summary>
        private void RegisterMessages()
        {
            MessengerService.Register<SelectEntityMessage>(
                this,
                p =>
                {
                    this.SelectEntityEvent(p);
                },
                true);

            MessengerService.Register<RemoveSelectedEntityMessage>(
                this,
                p =>
                {
                    this.RemoveSelectedEntityEvent(p);
                },
                true);

            MessengerService.Register<RemoveEntityMessage>(
                this,
                p =>
                {
                    this.RemoveEntityEvent(p);
                },
                true);

            MessengerService.Register<PropertyValueMessage>(
                this,
                p =>
                {
                    this.UpdatePropertyValueEvent(p);
                },
                true);

            MessengerService.Register<RenameEntityMessage>(
                this,
                p =>
                {
                    this.EntityNameChangedEvent(p);
                },
                true);

            MessengerService.Register<RefreshEntityDetailsPanelMessage>(
                this,
                p =>
                {
                    // Forces a rebuild with the stored entity and filter; if no entity is shown,
                    // RefreshUIEntity only hides the prefab tools.
                    this.RefreshUIEntity(this.currentEntity, this.currentFilter, true);
                },
                true);

            MessengerService.Register<LockSelectedEntityMessage>(
                this,
                p =>
                {
                    this.LockSelectedEntityEvent(p);
                },
                true);

            MessengerService.Register<PrefabModeMessage>(
                this,
                p =>
                {
                    // Entering prefab mode empties the panel, since the shown entity belongs to
                    // the previous context.
                    this.ClearAll();
                },
                true);
        }

        /// <summary>
        /// Shows the selected entity only when exactly one path is selected; any other selection
        /// count clears the panel.
        /// </summary>
        private void SelectEntityEvent(SelectEntityMessage message)
        {
            // The update is posted to the GTK main loop because widgets are touched here.
            Gtk.Application.Invoke(
                (a, b) =>
                {
                    // No project or no open scene means there is nothing to look up.
                    if (WaveEditorServices.ProjectService == null || WaveEditorServices.ProjectService.CurrentScene == null)
                    {
                        return;
                    }

                    if (message.EntityPaths.Count == 1)
                    {
                        var entity = WaveEditorServices.ProjectService.FindEntity(message.LastEntityPath);
                        if (entity != null)
                        {
                            // Rebuilds with an empty filter; ResetFilter then writes the
                            // placeholder, whose Changed event maps back to an empty filter and
                            // returns early in RefreshUIEntity because entity and filter match.
                            this.RefreshUIEntity(entity, string.Empty);
                            this.MenuButton.Sensitive = true;
                            this.tBloq.Sensitive = true;
                            this.ResetFilter();
                        }
                        else
                        {
                            // A path that no longer resolves only logs and leaves the panel as it
                            // was.
                            LogService.WriteDebug(this.GetType().Name, $"Entity (Path:{message.LastEntityPath}) not found");
                        }
                    }
                    else
                    {
                        this.ClearAll();
                    }
                });
        }

        private void RemoveEntityEvent(RemoveEntityMessage message)
        {
            // The path is read as the message arrives: once the entity leaves its parent, its
            // path is its name alone.
            string currentPath = this.currentEntity?.EntityPath;
            Gtk.Application.Invoke(
                (a, b) =>
                {
                    // Clears only when the removed paths include the shown entity's path.
                    if (this.currentEntity != null && message.EntityPaths.Contains(currentPath))
                    {
                        this.ClearAll();
                    }
                });
        }

        private void RemoveSelectedEntityEvent(RemoveSelectedEntityMessage message)
        {
            // Clears unconditionally on the main loop, whatever is being shown.
            Gtk.Application.Invoke(
                (a, b) =>
                {
                    this.ClearAll();
                });
        }

        /// <summary>
        /// The new value is written through WaveForegroundTask.Run, then the panel is rebuilt with
        /// force so an unchanged entity and filter are not skipped.
        /// </summary>
        private void UpdatePropertyValueEvent(PropertyValueMessage message)
        {
            WaveForegroundTask.Run(() =>
            {
                message.Property.Value = message.NewValue;
            });

            if (this.currentEntity != null)
            {
                this.RefreshUIEntity(this.currentEntity, this.currentFilter, true);
            }
        }

        /// <summary>
        /// Setting the text raises eName_Changed, which sends another rename only while the
        /// entity's name still differs from the entry text.
        /// </summary>
        private void EntityNameChangedEvent(RenameEntityMessage message)
        {
            this.eName.Text = message.NewName;
        }

        /// <summary>
        /// GTK raises Toggled only when Active actually changes, and OnTBloqToggled then updates
        /// the icon and broadcasts the state.
        /// </summary>
        private void LockSelectedEntityEvent(LockSelectedEntityMessage message)
        {
            Gtk.Application.Invoke((a, b) =>
            {
                this.tBloq.Active = message.IsLocked;
            });
        }

        /// <summary>
        /// A scene switch invalidates the shown entity, so the panel is emptied on the main loop.
        /// </summary>
        private void OnSceneChanged(object sender, EventArgs e)
        {
            Gtk.Application.Invoke((a, b) => { this.ClearAll(); });
        }

        private void OnProjectClosed(object sender, EventArgs e)
        {
            Gtk.Application.Invoke((a, b) => { this.ClearAll(); });
        }

        /// <summary>
        /// Swaps the lock icon to match the new state and broadcasts it so other views can lock or
        /// unlock the selection.
        /// </summary>
        protected void OnTBloqToggled(object sender, EventArgs e)
        {
            var toogle = sender as Gtk.ToggleButton;

            if (toogle.Active)
            {
                toogle.Image = bloqIcon;
            }
            else
            {
                toogle.Image = unBloqIcon;
            }

            MessengerService.Send(new LockSelectedEntityMessage(toogle.Active));
        }

        /// <summary>
        /// Records the collapsed state on each component view model, then opens or closes the
        /// expander inside that component's frame.
        /// </summary>
        private void CollapseOrExpandAllComponents(bool expand)
        {
            if (this.currentEntity != null)
            {
                foreach (var entity in this.currentEntity.ComponentsVM)
                {
                    entity.Collapsed = !expand;
                    Gtk.Widget widget;
                    // Components with no frame, such as the hidden editor helpers, leave widget
                    // null and are skipped by the cast below.
                    this.componentToFrame.TryGetValue(entity, out widget);
                    var frame = widget as Gtk.Frame;
                    if (frame != null)
                    {
                        if (frame.Child != null)
                        {
                            if (frame.Child is Gtk.Expander)
                            {
                                (frame.Child as Gtk.Expander).Expanded = expand;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the add-component dialog modally and adds the chosen type plus any missing
        /// dependencies to the current entity.
        /// </summary>
        protected void OnPlusMenuClicked(object sender, EventArgs e)
        {
            var dlg = new WaveEditor.Dialogs.AddComponentDialog();
            var response = dlg.Run();
            // Run returns the response as an int, so Ok is cast for the comparison.
            if ((int)Gtk.ResponseType.Ok == response)
            {
                var selectedComponent = dlg.selectedComponent;
                if (this.currentEntity != null && selectedComponent != null)
                {
                    // A type without AllowMultipleInstances, searched through inheritance, may
                    // appear only once on an entity.
                    var multipleInstancesAttrib = selectedComponent.GetTypeInfo().GetCustomAttribute<AllowMultipleInstances>(true);
                    if (multipleInstancesAttrib == null)
                    {
                        var multipleInstancesComponents = this.currentEntity.FindComponent(selectedComponent, true);
                        if (multipleInstancesComponents != null)
                        {
                            // The dialog is destroyed here because returning early skips the
                            // Destroy at the end.
                            MessengerService.Send(new UserPromptMessage("Duplicated component", string.Format("The current entity already has a {0} component: \n\n", selectedComponent.Name), UserPromptMessage.MessageType.Warning));
                            dlg.Destroy();
                            return;
                        }
                    }

                    try
                    {
                        /// Try to add a component with all dependencies.
                        var dependencyTypes = DependencyService.GetRecursiveDependencyTypes(selectedComponent);

                        // Collects only dependencies the entity does not already have; each one is
                        // also listed in the error text.
                        var dependenciesToAdd = new List<Type>();

                        var errorMessage = string.Format("You need to add the following components before adding {0} component: \n\n", selectedComponent.Name);
                        var containsAbstractTypes = false;
                        foreach (var dependencyType in dependencyTypes)
                        {
                            var currentComponent = this.currentEntity.FindComponent(dependencyType, false);
                            if (currentComponent == null)
                            {
                                // An abstract dependency cannot be created automatically, so one
                                // abstract entry blocks the whole add. Example: missing A and
                                // abstract B gives a warning listing both, and nothing is added.
                                if (dependencyType.IsAbstract)
                                {
                                    containsAbstractTypes = true;
                                }

                                dependenciesToAdd.Add(dependencyType);
                                errorMessage += string.Format("Unresolved: {0}\n", dependencyType.Name);
                            }
                        }

                        if (containsAbstractTypes)
                        {
                            MessengerService.Send(new UserPromptMessage("Unresolved dependencies", errorMessage, UserPromptMessage.MessageType.Warning));
                        }
                        else
                        {
                            /// Add component.
                            ComponentVM componentVMAdded = null;
                            foreach (var dependencyType in dependenciesToAdd)
                            {
                                // Array dependency types are skipped; only plain types get a
                                // component instance.
                                if (!dependencyType.IsArray)
                                {
                                    componentVMAdded = new ComponentVM(dependencyType);
                                    this.currentEntity.AddComponent(componentVMAdded);
                                    // Dependencies are added and shown before the chosen
                                    // component, so the new frames follow that order at the end of
                                    // the list.
                                    this.AddUIComponent(componentVMAdded, this.currentFilter);
                                }
                            }

                            componentVMAdded = new ComponentVM(selectedComponent);
                            this.currentEntity.AddComponent(componentVMAdded);
                            this.AddUIComponent(componentVMAdded, this.currentFilter);

                            // ShowAll is needed because the new frames and their children start
                            // hidden.
                            this.vBoxComponents.ShowAll();
                            // New frames are packed at the end, so the view scrolls to the bottom
                            // to bring them into sight.
                            this.scrollPanel.Vadjustment.Value = this.scrollPanel.Vadjustment.Upper;

                            // Types marked RefreshEntityRequired (not inherited) make the entity
                            // rebuild its model and view, and other views are told to refresh.
                            if (selectedComponent.IsDefined(typeof(RefreshEntityRequired), false))
                            {
                                this.currentEntity.RefreshModelAndView();
                                MessengerService.Send(new RefreshEntityMessage(this.currentEntity));
                            }

                            // Records the added component's name with the analytics service.
                            Dictionary<string, string> paramsMessage = new Dictionary<string, string>();
                            paramsMessage.Add("Component Name", componentVMAdded.Name);
                            AnalyticsService.TagEvent("Add Component", paramsMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while resolving or adding are logged as warnings; components
                        // added before the failure stay.
                        LogService.WriteWarning(this.GetType().Name, ex.Message);
                    }
                }
            }

            dlg.Destroy();
        }

        /// <summary>
        /// Rebuilds the component list on each edit; the placeholder text counts as an empty
        /// filter.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            if (this.currentEntity != null)
            {
                var txtFilter = this.filterEntry.Text;
                if (txtFilter != defaultFilterText)
                {
                    this.RefreshUIEntity(this.currentEntity, txtFilter);
                }
                else
                {
                    this.RefreshUIEntity(this.currentEntity, string.Empty);
                }
            }
        }

        /// <summary>
        /// An empty entry that loses focus shows the placeholder again.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.ResetFilter();
            }
        }

        /// <summary>
        /// Writing the placeholder raises Changed, which maps it to an empty filter.
        /// </summary>
        private void ResetFilter()
        {
            this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);
            this.filterEntry.Text = defaultFilterText;
        }

        /// <summary>
        /// Switches to normal typing style and removes the placeholder so the user starts from an
        /// empty entry.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, Gtk.FocusInEventArgs args)
        {
            this.filterEntry.ModifyText(Gtk.StateType.Normal, black);
            this.filterEntry.ModifyFont(normalFont);
            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// The check handlers write straight to the entity view model; with no entity shown they do
        /// nothing.
        /// </summary>
        private void cActive_Toggled(object sender, EventArgs e)
        {
            if (this.currentEntity != null)
            {
                this.currentEntity.IsActive = this.cActive.Active;
            }
        }

        private void cStatic_Toggled(object sender, EventArgs e)
        {
            if (this.currentEntity != null)
            {
                this.currentEntity.IsStatic = this.cStatic.Active;
            }
        }

        private void cVisible_Toggled(object sender, EventArgs e)
        {
            if (this.currentEntity != null)
            {
                this.currentEntity.IsVisible = this.cVisible.Active;
            }
        }

        /// <summary>
        /// Runs on every keystroke but only broadcasts a rename preview; the name itself is
        /// committed by SetEntityName on Enter or focus loss. Empty text is never broadcast.
        /// </summary>
        private void eName_Changed(object sender, EventArgs e)
        {
            var txtName = this.eName.Text;
            if (this.currentEntity != null && this.currentEntity.Name != this.eName.Text && !string.IsNullOrEmpty(this.eName.Text))
            {
                var previousName = this.currentEntity.Name;
                MessengerService.Send(new RenameEntityMessage(previousName, txtName, this.currentEntity));
            }
        }

        private void eName_Activated(object sender, EventArgs e)
        {
            this.SetEntityName();
        }

        private void eName_FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            this.SetEntityName();
        }

        /// <summary>
        /// Commits the entry text as the entity name and pushes an undo command with the old and
        /// new names.
        /// </summary>
        private void SetEntityName()
        {
            if (this.currentEntity != null && this.currentEntity.Name != this.eName.Text)
            {
                var previousName = this.currentEntity.Name;
                try
                {
                    this.currentEntity.Name = this.eName.Text;
                    // The command is pushed only after the setter succeeds, so a rejected name
                    // leaves no undo entry.
                    UndoRedoService.Push(new RenameEntityCommand(this.currentEntity, previousName, this.currentEntity.Name));
                }
                catch (Exception exception)
                {
                    // If the setter throws, entry and model go back to the previous name and the
                    // exception text is shown to the user.
                    this.eName.Text = previousName;
                    this.currentEntity.Name = previousName;
                    MessengerService.Send(new UserPromptMessage("Entity name error", exception.Message, UserPromptMessage.MessageType.Error));
                }
            }
        }

        /// <summary>
        /// The tag is written on every keystroke, with no undo command.
        /// </summary>
        private void eTag_Changed(object sender, EventArgs e)
        {
            if (this.currentEntity != null && this.currentEntity.Tag != this.eTag.Text)
            {
                this.currentEntity.Tag = this.eTag.Text;
            }
        }

        /// <summary>
        /// Fills the header widgets from the entity and rebuilds one frame per component, passing
        /// the filter to each property panel. Unless force is set, it returns early when entity and
        /// filter are unchanged.
        /// </summary>
        public void RefreshUIEntity(EntityVM entity, string propertyFilter, bool force = false)
        {
            // A skipped refresh leaves the prefab tools as they are; a null refresh hides them.
            if (!force)
            {
                // currentFilter holds the lowercased text, so "pos" after "pos" returns early
                // while "Pos" still rebuilds.
                if (this.currentFilter == propertyFilter && this.currentEntity == entity)
                {
                    return;
                }
            }

            // A null entity hides the prefab tools and leaves every other field and currentEntity
            // as they were.
            if (entity == null)
            {
                this.prefabTools.Visible = false;
                return;
            }

            this.currentEntity = entity;
            // The filter is stored lowercased, so a null filter would throw here; callers pass
            // string.Empty instead.
            this.currentFilter = propertyFilter.ToLowerInvariant();
            this.eName.Text = string.IsNullOrEmpty(entity.Name) ? string.Empty : entity.Name;
            this.eTag.Text = string.IsNullOrEmpty(entity.Tag) ? string.Empty : entity.Tag;

            this.cVisible.Active = entity.IsVisible;
            this.cActive.Active = entity.IsActive;
            this.cStatic.Active = entity.IsStatic;
            // The Edit and Revert buttons appear only for prefab instances.
            this.prefabTools.Visible = entity.IsPrefabInstance;

            // The old frames and the frame map are dropped before new ones are added, which keeps
            // componentToFrame from holding a key twice.
            this.ClearComponentPanel();
            // The components are copied to a list first, and the loop runs over that copy.
            var entityComponentsVM = entity.ComponentsVM.ToList();
            var numComponentsShow = 0;
            foreach (var component in entityComponentsVM)
            {
                if (this.AddUIComponent(component, this.currentFilter))
                {
                    numComponentsShow++;
                }
            }

            this.vBoxComponents.ShowAll();
            // The count covers only frames actually added, so hidden editor helper components are
            // not counted.
            this.NumComponents.Text = string.Format("{0} Components", numComponentsShow);
        }

        /// <summary>
        /// Creates the frame, expander and property panel for one component and registers the frame
        /// in componentToFrame. It returns false, adding nothing, for the editor's selection,
        /// collider and following helpers.
        /// </summary>
        private bool AddUIComponent(ComponentVM component, string propertyFilter)
        {
            var componentModel = component.Model;
            if (componentModel is SelectedDrawable || componentModel is EditorBoxCollider3D || componentModel is FollowingBehavior || componentModel is EditorRectangleCollider2D)
            {
                return false;
            }

            var frame = new Gtk.Frame
            {
                BorderWidth = 0,
                Shadow = Gtk.ShadowType.Out
            };

            this.vBoxComponents.PackStart(frame, false, false, 0);
            // Dictionary.Add throws if this component is already mapped.
            this.componentToFrame.Add(component, frame);

            var expander = new ComponentExpander(component);
            // Any expander can expand or collapse every component through the shared handler.
            expander.ExpandAllEvent += (s, o) =>
            {
                this.CollapseOrExpandAllComponents(true);
            };
            expander.CollapseAllEvent += (s, o) =>
            {
                this.CollapseOrExpandAllComponents(false);
            };

            expander.DeleteComponentEvent += this.DeleteComponentEvent;
            frame.Add(expander);

            /// Refresh ui panel
            var propertyPanel = new PropertyPanel(propertyFilter);
            propertyPanel.CurrentInstance = component;
            expander.Add(propertyPanel);
            propertyPanel.BorderWidth = 5;
            // Edits in the panel reach the undo stack through OnPropertyChanged.
            propertyPanel.PropertyChanged += this.OnPropertyChanged;

            return true;
        }

        /// <summary>
        /// Pushes an undo command only when the old and new values differ.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedHandler e)
        {
            if (e.OldValue != e.NewValue)
            {
                UndoRedoService.Push(new PropertyValueCommand(e.Property, e.OldValue, e.NewValue));
            }
        }

        /// <summary>
        /// Removes a component's frame from the list and from the map; components with no frame are
        /// ignored.
        /// </summary>
        private void RemoveUIComponent(ComponentVM component)
        {
            if (this.componentToFrame != null)
            {
                Gtk.Widget frame;
                if (this.componentToFrame.TryGetValue(component, out frame))
                {
                    this.vBoxComponents.Remove(frame);
                    this.componentToFrame.Remove(component);
                }
            }
        }

        /// <summary>
        /// Deletes the component whose expander raised the event, together with the components that
        /// depend on it. The user is asked first when any of those dependents is outside the
        /// editor's own namespaces.
        /// </summary>
        private void DeleteComponentEvent(object s, EventArgs e)
        {
            var selectedComponentExpander = s as ComponentExpander;
            var selectedComponent = selectedComponentExpander.component;

            if (selectedComponent != null)
            {
                var type = selectedComponent.Type;
                // The dependency service looks through the entity's components for types that
                // depend on the one being deleted.
                var dependencies = DependencyService.FindDependencies(type, this.currentEntity.ComponentsVM);

                if (dependencies.Count > 0)
                {
                    var warningMessage = string.Format("Also the following components will be automatically deleted: \n\n");
                    var numberOfDepedencies = 0;
                    foreach (var item in dependencies)
                    {
                        // Only types outside WaveEditor namespaces are listed and counted; editor
                        // types are deleted without being shown.
                        if (!item.Namespace.StartsWith("WaveEditor"))
                        {
                            warningMessage += $"{item.Name} component\n";
                            numberOfDepedencies++;
                        }
                    }

                    if (numberOfDepedencies > 0)
                    {
                        ///Dependencies Warning Edition
                        var dlg = new Gtk.MessageDialog(
                            this.Toplevel as Gtk.Window,
                            Gtk.DialogFlags.Modal,
                            Gtk.MessageType.Question,
                            Gtk.ButtonsType.YesNo,
                            true,
                            warningMessage)
                                  {
                                        Title = "Dependencies warning",
                                        Modal = false
                                  };

                        var result = dlg.Run();

                        // Yes removes every dependent type together with each returned component's
                        // frame; No cancels the whole deletion, including the selected component.
                        if (result == (int)Gtk.ResponseType.Yes)
                        {
                            foreach (var dependencyType in dependencies)
                            {
                                var componentsToDelete = this.currentEntity.RemoveComponents(dependencyType);
                                foreach (var componentToDelete in componentsToDelete)
                                {
                                    this.RemoveUIComponent(componentToDelete);
                                }
                            }

                            dlg.Destroy();
                        }
                        else
                        {
                            dlg.Destroy();
                            return;
                        }
                    }
                    else
                    {
                        // All dependents here are editor types, so they are removed without
                        // asking.
                        foreach (var dependencyType in dependencies)
                        {
                            var dependencyComponent = this.currentEntity.FindComponent(dependencyType, true);
                            if (dependencyComponent != null)
                            {
                                this.currentEntity.RemoveComponents(dependencyType);
                                this.RemoveUIComponent(dependencyComponent);
                            }
                        }
                    }
                }

                // The selected component is removed last, after its dependents.
                this.currentEntity.RemoveComponent(selectedComponent);
                this.RemoveUIComponent(selectedComponent);
                // ShowAll repaints the list after frames were removed.
                this.vBoxComponents.ShowAll();
            }
        }

        /// <summary>
        /// Returns the panel to its empty state. ResetFilter runs last, and its Changed event does
        /// nothing because currentEntity is already null.
        /// </summary>
        private void ClearAll()
        {
            this.currentEntity = null;
            this.eName.Text = string.Empty;
            this.eTag.Text = string.Empty;

            this.cVisible.Active = false;
            this.cActive.Active = false;
            this.cStatic.Active = false;
            this.prefabTools.Visible = false;

            this.ClearComponentPanel();

            this.NumComponents.Text = "0 Components";

            this.MenuButton.Sensitive = false;
            this.tBloq.Sensitive = false;

            this.ResetFilter();
        }

        /// <summary>
        /// Detaches and destroys every frame in the component list, then empties the frame map.
        /// </summary>
        private void ClearComponentPanel()
        {
            // The children are taken once before the loop, so removing them inside it does not
            // disturb the iteration.
            var children = this.vBoxComponents.Children;
            foreach (var child in children)
            {
                this.vBoxComponents.Remove(child);
                this.RecursiveRemoveWidget(child);
            }

            this.componentToFrame.Clear();
        }

        /// <summary>
        /// Detaches children depth-first before destroying each widget, so a whole component frame
        /// tree is destroyed.
        /// </summary>
        private void RecursiveRemoveWidget(Gtk.Widget widget)
        {
            if (widget is Gtk.Container)
            {
                Gtk.Container container = widget as Gtk.Container;
                foreach (var child in container.Children)
                {
                    container.Remove(child);
                    this.RecursiveRemoveWidget(child);
                }
            }

            widget.Destroy();
        }

        /// <summary>
        /// Drops every message registration made in RegisterMessages and the project-closed
        /// subscription.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            MessengerService.Unregister<SelectEntityMessage>(this);
            MessengerService.Unregister<RemoveSelectedEntityMessage>(this);
            MessengerService.Unregister<RemoveEntityMessage>(this);
            MessengerService.Unregister<PropertyValueMessage>(this);
            MessengerService.Unregister<RenameEntityMessage>(this);
            MessengerService.Unregister<RefreshEntityDetailsPanelMessage>(this);
            MessengerService.Unregister<LockSelectedEntityMessage>(this);
            MessengerService.Unregister<PrefabModeMessage>(this);
            WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;
        }

        /// <summary>
        /// Resolves the prefab asset behind the selected instance and makes it the project's
        /// current prefab; an unresolved path does nothing.
        /// </summary>
        protected void OnEditPrefabClicked(object sender, EventArgs e)
        {
            if (this.currentEntity != null && this.currentEntity.IsPrefabInstance)
            {
                PrefabInstanceModel prefabInstanceModel = this.currentEntity.Model as PrefabInstanceModel;
                PrefabVM prefabVM = WaveEditorServices.ProjectService.GetPrefabByPath(prefabInstanceModel.PrefabPath, false);

                if (prefabVM != null)
                {
                    WaveEditorServices.ProjectService.CurrentPrefab = prefabVM;
                }
            }
        }

        /// <summary>
        /// Reverts the instance to its prefab, then asks for a forced refresh so the panel shows
        /// the reset values.
        /// </summary>
        protected void OnResetPrefabClicked(object sender, EventArgs e)
        {
            if (this.currentEntity != null && this.currentEntity.IsPrefabInstance)
            {
                this.currentEntity.Reset();

                MessengerService.Send(new RefreshEntityDetailsPanelMessage());
            }
        }

        /// <summary>
        /// Builds the widget tree: a header with the lock button beside the name/tag row, the flag
        /// checks and the prefab tools; below it a row with the add button and filter entry, the
        /// scrollable component list and the component count label.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.DockPanels.EntityDetails";
            this.vbox5 = new Gtk.VBox();
            this.vbox5.Name = "vbox5";
            this.vbox5.Spacing = 6;
            this.vbox5.BorderWidth = 12;
            this.vBox1 = new Gtk.VBox();
            this.vBox1.Name = "vBox1";
            this.vBox1.Spacing = 6;
            this.vbox6 = new Gtk.VBox();
            this.vbox6.Name = "vbox6";
            this.vbox6.Spacing = 6;
            this.hbox11 = new Gtk.HBox();
            this.hbox11.Name = "hbox11";
            this.hbox11.Spacing = 6;
            this.vbox8 = new Gtk.VBox();
            this.vbox8.Name = "vbox8";
            this.vbox8.Spacing = 6;

            this.tBloq = new Gtk.ToggleButton();
            this.tBloq.TooltipMarkup = "Lock";
            this.tBloq.CanFocus = true;
            this.tBloq.Name = "tBloq";
            this.tBloq.UseUnderline = true;
            var tBloqImage = new Image();
            // Starts from a fixed dark-theme icon path; SetThemeIcons replaces it after Build.
            tBloqImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/unbloq.png"));
            this.tBloq.Image = tBloqImage;
            this.vbox8.Add(this.tBloq);
            var tBloqChild = (Gtk.Box.BoxChild)this.vbox8[this.tBloq];
            tBloqChild.Position = 0;
            tBloqChild.Expand = false;
            tBloqChild.Fill = false;
            this.hbox11.Add(this.vbox8);
            var vbox8Child = (Gtk.Box.BoxChild)this.hbox11[this.vbox8];
            vbox8Child.Position = 0;
            vbox8Child.Expand = false;
            vbox8Child.Fill = false;

            this.vbox7 = new Gtk.VBox();
            this.vbox7.Name = "vbox7";
            this.vbox7.Spacing = 6;
            this.hbox12 = new Gtk.HBox();
            this.hbox12.Name = "hbox12";
            this.hbox12.Spacing = 6;

            this.lName = new Gtk.Label();
            this.lName.WidthRequest = 40;
            this.lName.HeightRequest = defaultWidgetHeight;
            this.lName.Name = "lName";
            this.lName.Xalign = 1f;
            this.lName.LabelProp = Mono.Unix.Catalog.GetString("Name");
            this.hbox12.Add(this.lName);
            var lNameChild = (Gtk.Box.BoxChild)this.hbox12[this.lName];
            lNameChild.Position = 0;
            lNameChild.Expand = false;
            lNameChild.Fill = false;

            this.eName = new Gtk.Entry();
            this.eName.WidthRequest = 100;
            this.eName.HeightRequest = defaultWidgetHeight;
            this.eName.CanFocus = true;
            this.eName.Name = "eName";
            this.eName.IsEditable = true;
            this.eName.InvisibleChar = '●';
            this.hbox12.Add(this.eName);
            var eNameChild = (Gtk.Box.BoxChild)this.hbox12[this.eName];
            eNameChild.Position = 1;

            this.lTag = new Gtk.Label();
            this.lTag.WidthRequest = 30;
            this.lTag.Name = "lTag";
            this.lTag.Xalign = 1f;
            this.lTag.LabelProp = Mono.Unix.Catalog.GetString("Tag");
            this.hbox12.Add(this.lTag);
            var lTagChild = (Gtk.Box.BoxChild)this.hbox12[this.lTag];
            lTagChild.Position = 2;
            lTagChild.Expand = false;
            lTagChild.Fill = false;

            this.eTag = new Gtk.Entry();
            this.eTag.WidthRequest = 100;
            this.eTag.HeightRequest = defaultWidgetHeight;
            this.eTag.CanFocus = true;
            this.eTag.Name = "eTag";
            this.eTag.IsEditable = true;
            this.eTag.InvisibleChar = '●';
            this.hbox12.Add(this.eTag);
            var eTagChild = (Gtk.Box.BoxChild)this.hbox12[this.eTag];
            eTagChild.Position = 3;
            this.vbox7.Add(this.hbox12);
            var hbox12Child = (Gtk.Box.BoxChild)this.vbox7[this.hbox12];
            hbox12Child.Position = 0;
            hbox12Child.Expand = false;
            hbox12Child.Fill = false;

            this.hbox14 = new Gtk.HBox();
            this.hbox14.Name = "hbox14";
            this.hbox14.Spacing = 6;
            this.label1 = new Gtk.Label();
            this.label1.WidthRequest = 40;
            this.label1.Name = "label1";
            this.hbox14.Add(this.label1);
            var label1Child = (Gtk.Box.BoxChild)this.hbox14[this.label1];
            label1Child.Position = 0;
            label1Child.Expand = false;
            label1Child.Fill = false;

            this.cVisible = new Gtk.CheckButton();
            this.cVisible.CanFocus = true;
            this.cVisible.Name = "cVisible";
            this.cVisible.Label = Mono.Unix.Catalog.GetString("Visible");
            this.cVisible.DrawIndicator = true;
            this.cVisible.UseUnderline = true;
            this.hbox14.Add(this.cVisible);
            var cVisibleChild = (Gtk.Box.BoxChild)this.hbox14[this.cVisible];
            cVisibleChild.Position = 1;

            this.cStatic = new Gtk.CheckButton();
            this.cStatic.CanFocus = true;
            this.cStatic.Name = "cStatic";
            this.cStatic.Label = Mono.Unix.Catalog.GetString("Static");
            this.cStatic.DrawIndicator = true;
            this.cStatic.UseUnderline = true;
            this.hbox14.Add(this.cStatic);
            var cStaticChild = (Gtk.Box.BoxChild)this.hbox14[this.cStatic];
            cStaticChild.Position = 2;

            this.cActive = new Gtk.CheckButton();
            this.cActive.CanFocus = true;
            this.cActive.Name = "cActive";
            this.cActive.Label = Mono.Unix.Catalog.GetString("Active");
            this.cActive.DrawIndicator = true;
            this.cActive.UseUnderline = true;
            this.hbox14.Add(this.cActive);
            var cActiveChild = (Gtk.Box.BoxChild)this.hbox14[this.cActive];
            cActiveChild.Position = 3;
            this.vbox7.Add(this.hbox14);
            var hbox14Child = (Gtk.Box.BoxChild)this.vbox7[this.hbox14];
            hbox14Child.Position = 1;
            hbox14Child.Expand = false;
            hbox14Child.Fill = false;

            this.prefabTools = new Gtk.HBox();
            this.prefabTools.Name = "prefabTools";
            this.prefabTools.Spacing = 6;
            this.label2 = new Gtk.Label();
            this.label2.WidthRequest = 40;
            this.label2.Name = "label2";
            this.label2.Xalign = 1f;
            this.label2.LabelProp = Mono.Unix.Catalog.GetString("Prefab");
            this.label2.Justify = Gtk.Justification.Right;
            this.prefabTools.Add(this.label2);
            var label2Child = (Gtk.Box.BoxChild)this.prefabTools[this.label2];
            label2Child.Position = 0;
            label2Child.Expand = false;
            label2Child.Fill = false;

            this.button1 = new Gtk.Button();
            this.button1.CanFocus = true;
            this.button1.Name = "button1";
            this.button1.UseUnderline = true;
            this.button1.Label = Mono.Unix.Catalog.GetString("Edit");
            this.prefabTools.Add(this.button1);
            var button1Child = (Gtk.Box.BoxChild)this.prefabTools[this.button1];
            button1Child.Position = 1;

            this.button2 = new Gtk.Button();
            this.button2.CanFocus = true;
            this.button2.Name = "button2";
            this.button2.UseUnderline = true;
            this.button2.Label = Mono.Unix.Catalog.GetString("Revert");
            this.prefabTools.Add(this.button2);
            var button2Child = (Gtk.Box.BoxChild)this.prefabTools[this.button2];
            button2Child.Position = 2;
            this.vbox7.Add(this.prefabTools);
            var prefabToolsChild = (Gtk.Box.BoxChild)this.vbox7[this.prefabTools];
            // Packed from the end so the prefab row sits below the name and flag rows.
            prefabToolsChild.PackType = Gtk.PackType.End;
            prefabToolsChild.Position = 2;
            prefabToolsChild.Expand = false;
            prefabToolsChild.Fill = false;
            this.hbox11.Add(this.vbox7);
            var vbox7Child = (Gtk.Box.BoxChild)this.hbox11[this.vbox7];
            vbox7Child.Position = 1;
            this.vbox6.Add(this.hbox11);
            var hbox11Child = (Gtk.Box.BoxChild)this.vbox6[this.hbox11];
            hbox11Child.Position = 0;
            hbox11Child.Expand = false;
            hbox11Child.Fill = false;
            this.vBox1.Add(this.vbox6);
            var vbox6Child = (Gtk.Box.BoxChild)this.vBox1[this.vbox6];
            vbox6Child.Position = 0;
            vbox6Child.Expand = false;
            vbox6Child.Fill = false;

            this.hbox6 = new Gtk.HBox();
            this.hbox6.HeightRequest = 33;
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;
            this.MenuButton = new Gtk.Button();
            this.MenuButton.TooltipMarkup = "Create component";
            this.MenuButton.HeightRequest = 0;
            this.MenuButton.CanFocus = true;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.UseUnderline = true;
            var menuButtonImage = new Image();
            menuButtonImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.MenuButton.Image = menuButtonImage;
            this.hbox6.Add(this.MenuButton);
            var menuButtonChild = (Gtk.Box.BoxChild)this.hbox6[this.MenuButton];
            menuButtonChild.Position = 0;
            menuButtonChild.Expand = false;
            menuButtonChild.Fill = false;

            this.filterEntry = new Gtk.Entry();
            this.filterEntry.HeightRequest = defaultWidgetHeight;
            this.filterEntry.CanFocus = true;
            this.filterEntry.Name = "filterEntry";
            this.filterEntry.Text = Mono.Unix.Catalog.GetString(defaultFilterText);
            this.filterEntry.IsEditable = true;
            this.filterEntry.InvisibleChar = '●';
            this.hbox6.Add(this.filterEntry);
            var filterEntryChild = (Gtk.Box.BoxChild)this.hbox6[this.filterEntry];
            filterEntryChild.Position = 1;
            this.vBox1.Add(this.hbox6);
            var hbox6Child = (Gtk.Box.BoxChild)this.vBox1[this.hbox6];
            hbox6Child.Position = 1;
            hbox6Child.Expand = false;
            hbox6Child.Fill = false;

            this.scrollPanel = new Gtk.ScrolledWindow();
            this.scrollPanel.CanFocus = true;
            this.scrollPanel.Name = "scrollPanel";
            this.scrollPanel.ShadowType = Gtk.ShadowType.In;
            var componentsViewport = new Gtk.Viewport();
            componentsViewport.ShadowType = Gtk.ShadowType.None;
            this.vBoxComponents = new Gtk.VBox();
            this.vBoxComponents.Name = "vBoxComponents";
            this.vBoxComponents.Spacing = 6;
            // A viewport is needed because a plain VBox cannot scroll inside a ScrolledWindow.
            componentsViewport.Add(this.vBoxComponents);
            this.scrollPanel.Add(componentsViewport);
            this.vBox1.Add(this.scrollPanel);
            var scrollPanelChild = (Gtk.Box.BoxChild)this.vBox1[this.scrollPanel];
            scrollPanelChild.Position = 2;

            this.NumComponents = new Gtk.Label();
            this.NumComponents.Name = "NumComponents";
            this.NumComponents.Xalign = 0f;
            this.NumComponents.LabelProp = Mono.Unix.Catalog.GetString("0 Components");
            this.vBox1.Add(this.NumComponents);
            var numComponentsChild = (Gtk.Box.BoxChild)this.vBox1[this.NumComponents];
            // The count label is packed from the end, so it stays at the bottom under the
            // scrolling list.
            numComponentsChild.PackType = Gtk.PackType.End;
            numComponentsChild.Position = 3;
            numComponentsChild.Expand = false;
            numComponentsChild.Fill = false;
            this.vbox5.Add(this.vBox1);
            var vBox1Child = (Gtk.Box.BoxChild)this.vbox5[this.vBox1];
            vBox1Child.Position = 0;
            this.Add(this.vbox5);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // ShowAll above made the prefab row visible; it is hidden again until a prefab
            // instance is shown.
            this.prefabTools.Hide();
            this.Hide();
            // The lock, prefab, add and filter handlers are wired here; the name, tag and check
            // handlers are wired in the constructor.
            this.tBloq.Toggled += this.OnTBloqToggled;
            this.button1.Clicked += this.OnEditPrefabClicked;
            this.button2.Clicked += this.OnResetPrefabClicked;
            this.MenuButton.Clicked += this.OnPlusMenuClicked;
            this.filterEntry.FocusInEvent += this.OnFilterEntryFocusInEvent;
            this.filterEntry.FocusOutEvent += this.OnFilterEntryFocusOutEvent;
            this.filterEntry.Changed += this.OnFilterEntryChanged;
        }
    }
}
