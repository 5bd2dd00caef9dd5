/*
 * Shows an editable list of animation clips, each a name with a start and end frame, and keeps it
 * in step with a list of AnimationModel objects that the caller passes in and that is edited in
 * place. RefreshUI rebuilds the Gtk list store from that list. The add button appends a clip and
 * then rebuilds, while delete and the cell edit handlers change the model and the matching store
 * row directly. Every accepted change raises ValueChanged, and selections and edits also send one
 * reused AnimationMessage through the editor's messenger service. Frame values are kept between
 * zero and the profile's NumFrames.
 */
namespace WaveEditor.GTKUtils
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using WaveEditor.Core;
    using WaveEditor.Core.Messages;
    using WaveEditor.GTKUtils.Messages;
    using WaveEngine.Framework.Models.Profiles;
    using WaveEngine.Framework.Models.Assets;
    [ToolboxItem(true)]
    public partial class AnimationList : Gtk.Bin
    {
        /// <summary>
        /// Rows hold name, start and end as text in columns 0 to 2 and the clip object itself in
        /// column 3, which the handlers read back to find the clip behind a row.
        /// </summary>
        Gtk.ListStore store;
        /// <summary>
        /// Names seen by the last RefreshUI; ChoseNextName checks candidates against this list.
        /// </summary>
        List<string> names;
        /// <summary>
        /// A single message instance reused for every send; each send first overwrites its
        /// Animation.
        /// </summary>
        AnimationMessage animationMessage;

        // This const and int control the creation of automatic animation names.
        const string NameTemplate = "Anim{0}";
        /// <summary>
        /// Only grows, so each automatic name is tried at most once per widget instance; see
        /// ChoseNextName.
        /// </summary>
        int nameIndex = 0;

        /// <summary>
        /// Public, and the same list object the caller passed in unless that was null, so the
        /// caller sees every add, delete and edit.
        /// </summary>
        public List<AnimationModel> Model;

        Gtk.TreeIter iterSelected;

        /// <summary>
        /// Source of NumFrames, the upper bound for every frame edit and the end frame of new
        /// clips.
        /// </summary>
        IAnimationContainer modelProfile;

        /// <summary>
        /// Raised with empty event arguments after a clip is added, deleted or edited.
        /// </summary>
        public event EventHandler ValueChanged;

        public AnimationList(List<AnimationModel> model, IAnimationContainer instance)
        {
            this.Build();

            modelProfile = instance;

            this.names = new List<string>();
            // A profile with no frames makes the whole widget insensitive, so no clip can be added
            // or edited.
            if (modelProfile.NumFrames == 0)
            {
                this.Sensitive = false;
            }

            this.Model = model;
            if (this.Model == null)
            {
                this.Model = new List<AnimationModel>();
            }

            animationMessage = new AnimationMessage();

            this.store = new Gtk.ListStore(typeof(string), typeof(string), typeof(string), typeof(List<AnimationModel>));
            this.clipsTreeView.Model = this.store;

            Gtk.CellRendererText cellNameRenderer = new Gtk.CellRendererText();
            cellNameRenderer.Editable = true;
            cellNameRenderer.Edited += OnNameEdited;

            // Each column binds its renderer's text attribute to one store column: 0 for name, 1
            // for start, 2 for end.
            Gtk.TreeViewColumn columnName = new Gtk.TreeViewColumn("Clips", cellNameRenderer, "text", 0);
            columnName.Sizing = Gtk.TreeViewColumnSizing.Fixed;
            columnName.FixedWidth = 100;
            this.clipsTreeView.AppendColumn(columnName);


            Gtk.CellRendererText startCell = new Gtk.CellRendererText();
            startCell.Editable = true;
            startCell.Edited += OnStartEdited;
            Gtk.TreeViewColumn startColumn = new Gtk.TreeViewColumn("Start", startCell, "text", 1);
            startColumn.Sizing = Gtk.TreeViewColumnSizing.Fixed;
            startColumn.FixedWidth = 100;
            this.clipsTreeView.AppendColumn(startColumn);

            Gtk.CellRendererText endCell = new Gtk.CellRendererText();
            endCell.Editable = true;
            endCell.Edited += OnEndEdited;
            Gtk.TreeViewColumn endColumn = new Gtk.TreeViewColumn("End", endCell, "text", 2);
            endColumn.Sizing = Gtk.TreeViewColumnSizing.Fixed;
            endColumn.FixedWidth = 100;
            this.clipsTreeView.AppendColumn(endColumn);

            this.clipsTreeView.CursorChanged += OnTreeViewCursorChanged;

            this.addButton.Clicked += OnAddClip;
            this.deleteButton.Clicked += OnDeleteClip;

            // Fills the store from the incoming list before any handler can fire.
            this.RefreshUI();
        }

        private void OnDeleteClip(object sender, EventArgs e)
        {
            // At least one clip must remain; with a single clip left the user gets a warning
            // prompt and nothing is removed.
            if (this.Model.Count > 1)
            {
                // Reads the iterator of the current selection, so only a live row is removed.
                if (!this.clipsTreeView.Selection.GetSelected(out this.iterSelected))
                {
                    return;
                }

                AnimationModel selected = this.store.GetValue(this.iterSelected, 3) as AnimationModel;
                // The clip leaves the model and its row leaves the store without a rebuild, so the
                // other rows keep their order.
                this.Model.Remove(selected);
                this.store.Remove(ref this.iterSelected);
                this.iterSelected = new Gtk.TreeIter();

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
            else
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Can't remove animation", "An animated model must have at least one animation", UserPromptMessage.MessageType.Warning));
            }
        }

        private void OnAddClip(object sender, EventArgs e)
        {
            // A new clip spans the whole range, from frame 0 to NumFrames, for example 0 to 120
            // for a 120-frame profile.
            AnimationModel animation = new AnimationModel
            {
                Name = this.ChoseNextName(),
                StartFrame = 0,
                EndFrame = modelProfile.NumFrames,
            };

            this.Model.Add(animation);

            // Rebuilding the store also refreshes names, so the next ChoseNextName call sees this
            // clip's name.
            this.RefreshUI();

            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new EventArgs());
            }
        }

        private void RefreshUI()
        {
            // Clears both store and names before refilling, so neither keeps entries for clips no
            // longer in the model.
            this.store.Clear();
            this.names.Clear();

            if (this.Model != null)
            {
                foreach (AnimationModel anim in this.Model)
                {
                    this.names.Add(anim.Name);
                    // Frames are stored as text for the cell renderers, with the clip object in
                    // column 3.
                    this.store.AppendValues(anim.Name, anim.StartFrame.ToString(), anim.EndFrame.ToString(), anim);
                }
            }
        }

        private void OnTreeViewCursorChanged(object sender, EventArgs e)
        {
            Gtk.TreeView tree = sender as Gtk.TreeView;
            Gtk.TreeSelection sel = tree.Selection;

            Gtk.TreeIter iter;
            bool selected = sel.GetSelected(out iter);

            // Only a real selection updates iterSelected and sends a message; with nothing
            // selected both stay as they were.
            if (selected)
            {
                this.iterSelected = iter;

                // Get animation
                var anim = this.store.GetValue(iter, 3) as AnimationModel;

                // notify current selected animation
                this.animationMessage.Animation = anim;
                WaveEditorServices.MessengerService.Send<AnimationMessage>(this.animationMessage);
            }
        }

        private void OnEndEdited(object o, Gtk.EditedArgs args)
        {
            Gtk.TreeIter iter;
            // args.Path is the string form of the edited row's path, turned back into an iterator
            // on the store.
            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));
            float numberParse;
            AnimationModel animation = this.store.GetValue(iter, 3) as AnimationModel;

            // Text that does not parse as a float leaves the clip, the cell and all listeners
            // untouched.
            bool parse = float.TryParse(args.NewText, out numberParse);
            if (parse)
            {
                // End is first raised to at least the start frame, then held within 0 to
                // NumFrames; with start 10 and 100 frames, 5 becomes 10 and 150 becomes 100.
                if (numberParse < animation.StartFrame)
                {
                    numberParse = animation.StartFrame;
                }

                if (numberParse < 0)
                {
                    numberParse = 0;
                }
                else if (numberParse > this.modelProfile.NumFrames)
                {
                    numberParse = this.modelProfile.NumFrames;
                }

                animation.EndFrame = numberParse;
                // The cell shows the clamped value rather than the typed text.
                this.store.SetValue(iter, 2, numberParse.ToString());

                // notify current selected animation
                this.animationMessage.Animation = animation;
                WaveEditorServices.MessengerService.Send<AnimationMessage>(this.animationMessage);

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
        }
        
        private void OnStartEdited(object o, Gtk.EditedArgs args)
        {
            Gtk.TreeIter iter;
            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));

            AnimationModel animation = this.store.GetValue(iter, 3) as AnimationModel;

            float numberParse;
            bool parse = float.TryParse(args.NewText, out numberParse);
            if (parse)
            {
                // Start is first lowered to at most the end frame, then held within 0 to
                // NumFrames; with end 50, typing 80 gives 50 and typing -3 gives 0.
                if (numberParse > animation.EndFrame)
                {
                    numberParse = animation.EndFrame;
                }

                if (numberParse < 0)
                {
                    numberParse = 0;
                }
                else if (numberParse > this.modelProfile.NumFrames)
                {
                    numberParse = this.modelProfile.NumFrames;
                }

                animation.StartFrame = numberParse;
                this.store.SetValue(iter, 1, numberParse.ToString());

                // notify current selected animation
                this.animationMessage.Animation = animation;
                WaveEditorServices.MessengerService.Send<AnimationMessage>(this.animationMessage);

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
        }

        private void OnNameEdited(object o, Gtk.EditedArgs args)
        {
            Gtk.TreeIter iter;
            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));
            AnimationModel animation = this.store.GetValue(iter, 3) as AnimationModel;

            // Any text is taken as the new name and written to both the clip and column 0.
            animation.Name = args.NewText;
            this.store.SetValue(iter, 0, args.NewText);

            // notify current selected animation
            this.animationMessage.Animation = animation;
            WaveEditorServices.MessengerService.Send<AnimationMessage>(this.animationMessage);

            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds Anim0, Anim1 and so on from nameIndex, skipping entries in names; with Anim0 and
        /// Anim1 taken and nameIndex at 0, it tries both, returns Anim2 and leaves nameIndex at 3.
        /// </summary>
        private string ChoseNextName()
        {
            string animationName = null;
            bool nameExist = true;

            while (nameExist)
            {
                animationName = string.Format(NameTemplate, this.nameIndex);
                ++this.nameIndex;
                nameExist = names.Contains(animationName);
            }

            return animationName;
        }
    }
}
