/*
 * Edits a list of profiles shown as a two-level tree. There is one top row per platform with its
 * icon, and under it one row per profile holding the ProfileModel itself. After construction the
 * tree store is the only copy of the data: Profiles, name-collision checks and deletion all walk
 * it, with platformsMap pointing at each platform's row. Selecting a profile row puts its model
 * into the property panel below, and edits made there are forwarded as profileChanged. The add and
 * delete buttons change the tree and raise profileAdded or profileRemoved.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using static WaveEditor.Core.WaveEditorServices;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common;
using WaveEngine.Framework.Models;
using Helper = WaveEditor.Core.Helpers.FileUtils;
namespace WaveEditor.GTKUtils
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class ProfileListWidget : Gtk.Bin
    {
        private TreeStore store;
        /// <summary>
        /// Path of the last selected row, which may be a platform row. Delete acts on it only when
        /// it lies below the top level.
        /// </summary>
        private TreePath selectedTreePath;
        /// <summary>
        /// Set while the tree is rebuilt, so selection changes caused by clearing the store are
        /// ignored.
        /// </summary>
        private bool refreshing;
        /// <summary>
        /// Reused as the result of Profiles. It is cleared and refilled on every read, so a list
        /// obtained earlier changes too.
        /// </summary>
        private List<ProfileModel> profiles;
        /// <summary>
        /// Maps each platform that has at least one profile to its top-level row. A platform row is
        /// created on first use and removed together with its last profile.
        /// </summary>
        private Dictionary<PlatformType, TreeIter> platformsMap;

        public List<ProfileModel> Profiles { get => GetProfiles(); }

        public event EventHandler profileChanged;
        public event EventHandler<ProfileModel> profileAdded;
        public event EventHandler<ProfileModel> profileRemoved;

        /// <summary>
        /// Shared by all instances. Every platform a profile can use needs an entry here, because
        /// icons are looked up by indexing.
        /// </summary>
        static Dictionary<PlatformType, Pixbuf> platformsIcons = new Dictionary<PlatformType, Pixbuf>();
        #region Constructor and static methods

        static ProfileListWidget()
        {
            platformsIcons.Add(PlatformType.Android, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconAndroid.png"))));
            platformsIcons.Add(PlatformType.iOS, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconIOS.png"))));
            platformsIcons.Add(PlatformType.Linux, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconLinux.png"))));
            platformsIcons.Add(PlatformType.Mac, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconMac.png"))));
            platformsIcons.Add(PlatformType.UWP, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconUniversalApp.png"))));
            platformsIcons.Add(PlatformType.Windows, PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Helper.GetResourcePath("Icons/iconWindows.png"))));
        }

        public ProfileListWidget(List<ProfileModel> profiles)
        {
            this.Build();

            this.vpaned1.SizeAllocated += (e, a) =>
            {
                // On every size allocation the divider is set 140 pixels above the widget's
                // bottom, leaving that height for the property panel.
                this.vpaned1.Position = this.Allocation.Height - 140;
            };
            var treeText = new Gtk.CellRendererText();
            var treeImage = new Gtk.CellRendererPixbuf();

            var cTextIcon = new Gtk.TreeViewColumn();
            cTextIcon.Title = "IconText";
            cTextIcon.PackStart(treeImage, false);
            cTextIcon.AddAttribute(treeImage, "pixbuf", 0);
            cTextIcon.PackStart(treeText, false);
            cTextIcon.AddAttribute(treeText, "text", 1);

            this.profilesTree.AppendColumn(cTextIcon);

            // Model Column: Pixbuf0 - Text1 - Type2
            this.store = new Gtk.TreeStore(typeof(Gdk.Pixbuf), typeof(string), typeof(ProfileModel));

            this.profilesTree.Model = this.store;

            profilesTree.Selection.Changed += Selection_Changed;

            this.profileProperties.PropertyChanged += ProfileProperties_PropertyChanged;

            this.profiles = new List<ProfileModel>();

            // The passed list only seeds the tree. this.profiles starts empty and is filled from
            // the tree when Profiles is read.
            this.RefreshProfilesTree(profiles);
        }
        #endregion

        #region Private Methods
        private void RefreshProfilesTree(List<ProfileModel> profiles)
        {
            this.refreshing = true;

            if (this.platformsMap == null)
            {
                this.platformsMap = new Dictionary<PlatformType, TreeIter>();
            }

            this.store.Clear();
            this.platformsMap.Clear();

            // profiles must not be null, since its Count is read.
            if (this.profilesTree != null && profiles.Count > 0)
            {
                // Fill Profile Tree with profiles
                foreach (ProfileModel profile in profiles)
                {
                    TreeIter parent;

                    // Profiles are grouped by platform in the order each platform first appears.
                    // For example, Android, Windows, Android gives an Android row with two
                    // children followed by a Windows row.
                    if (!this.platformsMap.ContainsKey(profile.Platform))
                    {
                        var type = profile.Platform;

                        var image = platformsIcons[type];

                        parent = this.store.AppendValues(image, type.ToString());
                        this.platformsMap.Add(type, parent);
                    }

                    parent = this.platformsMap[profile.Platform];

                    // Profile rows leave the pixbuf column null and store the model in column 2.
                    // Platform rows have nothing in column 2, which is how the rest of the class
                    // tells the two apart.
                    this.store.AppendValues(parent, null, profile.Name, profile);
                }
            }

            this.profilesTree.ExpandAll();

            this.refreshing = false;
        }

        private List<ProfileModel> GetProfiles()
        {
            this.profiles.Clear();

            // Only platforms in platformsMap are visited, in the order the dictionary yields them.
            // Within a platform, row order is kept.
            foreach (TreeIter root in this.platformsMap.Values)
            {
                if (this.store.IterChildren(out TreeIter child, root))
                {
                    do
                    {
                        string profilename = this.store.GetValue(child, 1) as string;
                        ProfileModel model = this.store.GetValue(child, 2) as ProfileModel;

                        // Child rows that lack a name or a model are skipped.
                        if (!string.IsNullOrEmpty(profilename) && model != null)
                        {
                            this.profiles.Add(model);
                        }
                    }
                    while (this.store.IterNext(ref child));
                }
            }

            return this.profiles;
        }
        private void Selection_Changed(object sender, EventArgs e)
        {
            if (this.refreshing) return;

            var selected = this.profilesTree.Selection.GetSelectedRows();
            if (selected.Length > 0)
            {
                this.selectedTreePath = selected[0];

                this.profilesTree.Model.GetIter(out TreeIter iter, this.selectedTreePath);

                // A platform row has no model in column 2, so selecting one empties the property
                // panel.
                var model = this.profilesTree.Model.GetValue(iter, 2) as ProfileModel;

                if (model != null)
                {
                    this.profileProperties.CurrentInstance = new SimpleObjectVM(model, null);
                }
                else
                {
                    this.profileProperties.CurrentInstance = null;
                }
            }
        }

        private void ProfileProperties_PropertyChanged(object sender, PropertyChangedHandler e)
        {
            // Any property edit on the selected profile is reported with null event args, so
            // listeners are not told which profile or property changed.
            if (this.profileChanged != null)
            {
                this.profileChanged(this, null);
            }
        }

        protected void OnAddButtonClicked(object sender, EventArgs e)
        {
            // Run blocks until the dialog is answered. The dialog is destroyed afterwards on every
            // path.
            var addDialog = new ProfileDialog(this);
            var res = addDialog.Run();

            if (res == (int)ResponseType.Ok && !string.IsNullOrWhiteSpace(addDialog.ProfileName))
            {
                var name = addDialog.ProfileName;
                var type = addDialog.platform;
                var launcher = addDialog.LauncherType;

                // The dialog suggests a free name, but the user may have typed one already used on
                // the same platform, so it is checked here.
                if (!this.CollisionName(type, name))
                {
                    TreeIter parent;

                    if (!this.platformsMap.ContainsKey(type))
                    {
                        var image = platformsIcons[type];

                        parent = this.store.AppendValues(image, type.ToString());
                        this.platformsMap.Add(type, parent);
                    }

                    parent = this.platformsMap[type];

                    // A fresh model comes from DefaultPlatformProfile for the chosen platform and
                    // launcher, and then takes the entered name.
                    var profile = DefaultPlatformProfile.GetPlatformProfile(type, launcher);
                    profile.Name = name;

                    var iter = this.store.AppendValues(parent, null, profile.Name, profile);

                    var newpath = this.store.GetPath(iter);

                    // Selecting the new row fires Selection_Changed, which shows the new profile
                    // in the property panel.
                    this.profilesTree.Selection.SelectPath(newpath);

                    profilesTree.ExpandAll();

                    if (this.profileAdded != null)
                    {
                        this.profileAdded(this, profile);
                    }
                }
                else
                {
                    MessengerService.Send(new UserPromptMessage("Profile error", "Profile name already exists. Try to create a profile with a different name. ", UserPromptMessage.MessageType.Error));
                }
            }

            addDialog.Destroy();
        }

        /// <summary>
        /// Returns the platform name followed by "Profile" if that is free. Otherwise it appends 1,
        /// 2 and so on until a name is free: for "Android" with AndroidProfile and AndroidProfile1
        /// taken, it returns AndroidProfile2. platform must be a PlatformType name, or Enum.Parse
        /// throws.
        /// </summary>
        public string GetValidProfileName(string platform)
        {
            var name = string.Format("{0}Profile", platform);
            var type = (PlatformType)Enum.Parse(typeof(PlatformType), platform);
            var i = 1;
            while (this.CollisionName(type, name))
            {
                name = string.Format("{0}Profile{1}", platform.ToString(), i);
                i++;
            }

            return name;
        }

        /// <summary>
        /// Compares exact, case-sensitive text against the names under that platform only, so the
        /// same name on two platforms is not a collision. A platform without a row never collides.
        /// </summary>
        private bool CollisionName(PlatformType platform, string proposalProfileName)
        {
            bool result = false;

            if (this.platformsMap.ContainsKey(platform))
            {
                TreeIter root = this.platformsMap[platform];

                if (this.store.IterChildren(out TreeIter child, root))
                {
                    do
                    {
                        if ((this.store.GetValue(child, 1) as string).Equals(proposalProfileName))
                        {
                            result = true;
                            break;
                        }
                    }
                    while (this.store.IterNext(ref child));
                }
            }

            return result;
        }

        protected void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            // Depth 1 rows are platforms, so only a selected profile row can be deleted.
            if (this.selectedTreePath != null && this.selectedTreePath.Depth > 1)
            {
                this.profilesTree.Model.GetIter(out TreeIter iter, this.selectedTreePath);

                var model = this.store.GetValue(iter, 2) as ProfileModel;

                if (this.CheckRemoveProfile(model.Platform))
                {
                    MessengerService.Send(new UserPromptMessage("Profile Manager error", string.Format("You cannot remove the {0} profile", model.Name), UserPromptMessage.MessageType.Error));
                    return;
                }

                var msg = string.Format("Are you sure that you want to delete {0} profile?", model.Name);

                var md = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, Gtk.MessageType.Question, ButtonsType.YesNo, msg);

                md.Title = "Remove profile";
                md.Modal = false;

                // Run blocks until the user answers Yes or No.
                var result = md.Run();

                if (result == (int)ResponseType.Yes)
                {
                    this.store.Remove(ref iter);

                    this.profileProperties.CurrentInstance = null;
                    // Prev moves the stored path to the previous sibling: deleting 0:1 under a
                    // platform at 0 leaves 0:0 selected. If there is no previous sibling, the path
                    // goes up to the platform row. That row and its platformsMap entry are removed
                    // only when no children are left; if later siblings remain, nothing is
                    // selected.
                    if (!this.selectedTreePath.Prev())
                    {
                        this.selectedTreePath.Up();

                        this.store.GetIter(out TreeIter platformIter, this.selectedTreePath);

                        if (this.store.IterNChildren(platformIter) == 0)
                        {
                            // The platform's enum value is recovered by parsing the row's text,
                            // which was written as type.ToString().
                            var platform = this.store.GetValue(platformIter, 1) as string;
                            var platformType = (PlatformType)Enum.Parse(typeof(PlatformType), platform);
                            this.store.Remove(ref platformIter);
                            this.platformsMap.Remove(platformType);
                        }
                    }
                    else
                    {
                        this.profilesTree.Selection.SelectPath(this.selectedTreePath);
                    }

                    // profileRemoved carries the removed model, which was read before its row was
                    // deleted.
                    if (this.profileRemoved != null)
                    {
                        this.profileRemoved(this, model);
                    }
                }

                md.Destroy();
            }
        }

        /// <summary>
        /// Returns false for every platform, so every profile reaches the confirmation dialog.
        /// </summary>
        private bool CheckRemoveProfile(PlatformType platformProfile)
        {
            return false;
        }
        #endregion
    }
}
