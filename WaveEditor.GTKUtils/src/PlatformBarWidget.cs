/*
 * Shows a row of six toggle buttons, one per platform, mirroring a map from PlatformType to bool.
 * Assigning Platforms replaces the map and pushes each entry into its button. User toggles go
 * through UpdatePlatform, which can ask for confirmation, writes the map and raises PlatformAdded
 * or PlatformRemoved. A refused change puts the button back. Build must run before the
 * constructor, because the constructor attaches handlers to the buttons Build creates.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Gtk;

using WaveEngine.Common;

namespace WaveEditor.GTKUtils
{
    [System.ComponentModel.ToolboxItem(true)]
    public class PlatformBarWidget : Gtk.Bin
    {
        /// <summary>
        /// The default map holds all six keys set to false. A map assigned through Platforms needs
        /// every one of these six keys, or RefreshPlatforms throws KeyNotFoundException.
        /// </summary>
        private Dictionary<PlatformType, bool> platformDictionary;

        private Gtk.VBox vbox2;
        private Gtk.HBox hbox2;
        private Gtk.ToggleButton windowsButton;
        private Gtk.ToggleButton macButton;
        private Gtk.ToggleButton linuxButton;
        private Gtk.ToggleButton androidButton;
        private Gtk.ToggleButton iosButton;
        private Gtk.ToggleButton uwpButton;

        public event EventHandler<PlatformType> PlatformAdded;

        public event EventHandler<PlatformType> PlatformRemoved;

        /// <summary>
        /// While this is false, which is its default, toggles are applied with no dialog.
        /// </summary>
        public bool PromptEnabled { get; set; }

        /// <summary>
        /// The setter stores the given reference without copying it, so later UpdatePlatform writes
        /// show up in the caller's dictionary.
        /// </summary>
        public Dictionary<PlatformType, bool> Platforms
        {
            get
            {
                return this.platformDictionary;
            }

            set
            {
                this.platformDictionary = value;
                RefreshPlatforms();
            }
        }

        /// <summary>
        /// Setting Active fires Toggled whenever the state changes. That reaches UpdatePlatform,
        /// which finds the map already equal and returns true with no prompt and no event.
        /// </summary>
        private void RefreshPlatforms()
        {
            this.windowsButton.Active = this.platformDictionary[PlatformType.Windows];
            this.linuxButton.Active = this.platformDictionary[PlatformType.Linux];
            this.androidButton.Active = this.platformDictionary[PlatformType.Android];
            this.macButton.Active = this.platformDictionary[PlatformType.Mac];
            this.iosButton.Active = this.platformDictionary[PlatformType.iOS];
            this.uwpButton.Active = this.platformDictionary[PlatformType.UWP];
        }

        public PlatformBarWidget()
        {
            this.Build();

            this.platformDictionary = new Dictionary<PlatformType, bool>();
            this.platformDictionary.Add(PlatformType.Windows, false);
            this.platformDictionary.Add(PlatformType.Linux, false);
            this.platformDictionary.Add(PlatformType.Mac, false);
            this.platformDictionary.Add(PlatformType.iOS, false);
            this.platformDictionary.Add(PlatformType.Android, false);
            this.platformDictionary.Add(PlatformType.UWP, false);

            // If UpdatePlatform refuses, the button is flipped back. For example, with Windows
            // false in the map, the user activates the button and answers No, and Active is set to
            // false. That flip fires Toggled again, and the nested UpdatePlatform(false) matches
            // the map and returns true quietly.
            this.windowsButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.Windows))
                {
                    button.Active = !active;
                }
            };

            this.linuxButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.Linux))
                {
                    button.Active = !active;
                }
            };

            this.androidButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.Android))
                {
                    button.Active = !active;
                }
            };

            this.macButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.Mac))
                {
                    button.Active = !active;
                }
            };

            this.iosButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.iOS))
                {
                    button.Active = !active;
                }
            };

            this.uwpButton.Toggled += (e, a) =>
            {
                var button = e as Gtk.ToggleButton;
                var active = button.Active;
                if (!this.UpdatePlatform(button.Active, PlatformType.UWP))
                {
                    button.Active = !active;
                }
            };
        }

        /// <summary>
        /// This returns false only when the prompt is shown and the answer is not Yes, which
        /// includes closing the dialog. An unchanged state returns true with no events.
        /// </summary>
        private bool UpdatePlatform(bool active, PlatformType platform)
        {
            if (this.platformDictionary[platform] != active)
            {
                if (this.PromptEnabled)
                {
                    string message, title;

                    if (active)
                    {
                        message = $"Do you want to add {platform} platform?";
                        title = "Add Platform?";
                    }
                    else
                    {
                        message = $"Do you want to delete {platform} platform?";
                        title = "Delete Platform?";
                    }

                    MessageDialog mda = new MessageDialog(
                        this.Toplevel as Gtk.Window,
                        DialogFlags.Modal,
                        MessageType.Info,
                        ButtonsType.YesNo,
                        true,
                        message)
                    {
                        Title = title,
                        Modal = true,
                    };

                    // The modal Run blocks until the user answers, and the dialog is destroyed
                    // before its answer is acted on.
                    ResponseType response = (ResponseType)mda.Run();
                    mda.Destroy();

                    if (response != ResponseType.Yes)
                    {
                        return false;
                    }
                }

                // The map is updated before the event is raised, so handlers that read Platforms
                // see the new state.
                this.platformDictionary[platform] = active;
                if (active)
                {
                    this.PlatformAdded?.Invoke(this, platform);
                }
                else
                {
                    this.PlatformRemoved?.Invoke(this, platform);
                }
            }

            return true;
        }

        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.PlatformBarWidget";

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;

            // The last argument sets the visual order in hbox2. This order differs from the map's
            // insertion order, which has no effect on lookups.
            this.windowsButton = this.CreatePlatformButton("windowsButton", "Windows", "iconWindows.png", 0);
            this.macButton = this.CreatePlatformButton("macButton", "Mac OS X", "iconMac.png", 1);
            this.linuxButton = this.CreatePlatformButton("linuxButton", "Linux", "iconLinux.png", 2);
            this.androidButton = this.CreatePlatformButton("androidButton", "Android", "iconAndroid.png", 3);
            this.iosButton = this.CreatePlatformButton("iosButton", "iOS", "iconIOS.png", 4);
            this.uwpButton = this.CreatePlatformButton("uwpButton", "Universal Windows Platform", "iconUniversalApp.png", 5);

            this.vbox2.Add(this.hbox2);
            var hboxChild = (Gtk.Box.BoxChild)this.vbox2[this.hbox2];
            hboxChild.Position = 0;
            hboxChild.Expand = false;
            hboxChild.Fill = false;

            this.Add(this.vbox2);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();
        }

        /// <summary>
        /// The icon path is resolved against the application base directory. If the image file is
        /// missing, the Pixbuf constructor throws and Build stops partway through.
        /// </summary>
        private Gtk.ToggleButton CreatePlatformButton(string name, string tooltip, string iconFile, int position)
        {
            var button = new Gtk.ToggleButton();
            button.TooltipMarkup = tooltip;
            button.CanFocus = true;
            button.Name = name;
            button.UseUnderline = true;
            button.Relief = ReliefStyle.None;

            var image = new Gtk.Image();
            image.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Platforms/" + iconFile));
            button.Image = image;

            this.hbox2.Add(button);
            var child = (Gtk.Box.BoxChild)this.hbox2[button];
            child.Position = position;
            child.Expand = false;
            child.Fill = false;

            return button;
        }
    }
}
