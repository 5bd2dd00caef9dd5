/*
 * Edits a table of named sprite-sheet animation clips held in a dictionary supplied by the caller.
 * The constructor builds a four-column tree view over a list store, and a hidden fifth column
 * carries each dictionary entry. RefreshUI rebuilds the store and the list of used names from the
 * dictionary after every add. Cell edit handlers parse and clamp the typed value and write it onto
 * the animation object. They then broadcast a shared Animation2DMessage through the editor
 * messenger and raise ValueChanged. Deleting and renaming act on the row last recorded by the
 * cursor handler.
 */
namespace WaveEditor.GTKUtils
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using WaveEditor.Core;
    using Gdk;
    using Gtk;
    using WaveEditor.GTKUtils.Messages;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models.Assets;

    /// <summary>
    /// Clips list widget.
    /// </summary>
    [ToolboxItem(true)]
    public partial class AnimationList2D : Gtk.Bin
    {
        /// <summary>
        /// list store
        /// </summary>
        private Gtk.ListStore store;
        /// <summary>
        /// Used names.
        /// </summary>
        private List<string> names;
        /// <summary>
        /// A single message object reused by every handler; Animation and Name are overwritten just
        /// before each Send.
        /// </summary>
        private Animation2DMessage animationMessage;
        /// <summary>
        /// animation name template
        /// </summary>
        private const string NameTemplate = "Anim{0}";
        /// <summary>
        /// next name index
        /// </summary>
        private int nameIndex;
        /// <summary>
        /// the animation model.
        /// </summary>
        public Dictionary<string, SpriteSheetAnimation> Model;
        /// <summary>
        /// the selected iter on treeview
        /// </summary>
        private TreeIter iterSelected;
        /// <summary>
        /// Sprite sheet whose Resources count sets the frame range; it is read only in the
        /// constructor.
        /// </summary>
        private SpriteSheetModel modelProfile;
        /// <summary>
        /// Number of frames in the sheet, or 0 when Resources is null or empty; it is the upper
        /// bound for start and end edits and the length given to new clips.
        /// </summary>
        private int numFrames;

        /// <summary>
        /// value changed event handler
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationList2D"/> class.  
        /// </summary>
        /// <param name="model">the animation model.</param>
        /// <param name="instance">the sprite sheet model.</param>
        public AnimationList2D(Dictionary<string, SpriteSheetAnimation> model, SpriteSheetModel instance)
        {
            // Build must run first, because it creates clipsTreeView and the add and delete
            // buttons that the rest of the constructor wires up.
            this.Build();

            this.modelProfile = instance;
            this.names = new List<string>();
            this.numFrames = modelProfile.Resources != null && modelProfile.Resources.Count > 0 ? modelProfile.Resources.Count : 0;

            // With no frames to pick from, the whole widget is disabled, so no clip can be added
            // or edited through it.
            if (numFrames == 0)
            {
                this.Sensitive = false;
            }

            Model = model;
            // A null model is replaced by an empty dictionary, so Model is never null after
            // construction; edits then land only in this new dictionary, reachable through the
            // public Model field.
            if (Model == null)
            {
                Model = new Dictionary<string, SpriteSheetAnimation>();
            }

            this.animationMessage = new Animation2DMessage();

            // Columns 0 to 3 hold the display text for name, start, end and fps; column 4 holds
            // the whole dictionary entry so edit handlers can reach both the key and the animation
            // from a row.
            store = new Gtk.ListStore(typeof(string), typeof(string), typeof(string), typeof(string), typeof(KeyValuePair<string, SpriteSheetAnimation>));
            clipsTreeView.Model = store;

            //columns
            var renderer = new CellRendererText();
            // Each column gets its own editable renderer bound to its own edit handler; the
            // trailing index in the column constructor names the store column shown as text.
            renderer.Editable = true;
            renderer.Edited += OnNameEdited;
            var clipsColumn = new TreeViewColumn("Clips", renderer, "text", 0);
            clipsColumn.Sizing = TreeViewColumnSizing.Fixed;
            clipsColumn.FixedWidth = 100;
            clipsTreeView.AppendColumn(clipsColumn);

            renderer = new CellRendererText();
            renderer.Editable = true;
            renderer.Edited += OnStartEdited;
            var startColumn = new TreeViewColumn("Start", renderer, "text", 1);
            startColumn.Sizing = TreeViewColumnSizing.Fixed;
            startColumn.FixedWidth = 100;
            clipsTreeView.AppendColumn(startColumn);

            renderer = new CellRendererText();
            renderer.Editable = true;
            renderer.Edited += OnEndEdited;
            var endColumn = new TreeViewColumn("End", renderer, "text", 2);
            endColumn.Sizing = TreeViewColumnSizing.Fixed;
            endColumn.FixedWidth = 100;
            clipsTreeView.AppendColumn(endColumn);

            renderer = new CellRendererText();
            renderer.Editable = true;
            renderer.Edited += OnFPSEdited;
            var fpsColumn = new TreeViewColumn("FPS", renderer, "text", 3);
            fpsColumn.Sizing = TreeViewColumnSizing.Fixed;
            fpsColumn.FixedWidth = 100;
            clipsTreeView.AppendColumn(fpsColumn);

            // The cursor handler records the selected row, which DeleteSelectedClip and the rename
            // path later act on.
            clipsTreeView.CursorChanged += OnTreeViewCursorChanged;
            this.addButton.Clicked += OnAddClip;
            this.deleteButton.Clicked += OnDeleteClip;
            // Fills the store from the initial model.
            this.RefreshUI();
            this.clipsTreeView.FocusOutEvent += this.OnFocusOut;
        }

        /// <summary>
        /// Called when [focus out].
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="args">The <see cref="FocusOutEventArgs" /> instance containing the event data.</param>
        private void OnFocusOut(object o, FocusOutEventArgs args)
        {
        }

        /// <summary>
        /// Called when [delete clip].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDeleteClip(object sender, EventArgs e)
        {
            this.DeleteSelectedClip();

            // Subscribers are notified only after both the dictionary and the store have been
            // updated.
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }
    
        /// <summary>
        /// Deselect all rows.
        /// </summary>
        private void DeselectAll()
        {
            this.clipsTreeView.Selection.UnselectAll();
        }

        /// <summary>
        /// Removes the row recorded by OnTreeViewCursorChanged from the dictionary, using the key
        /// taken from column 4, and from the store. Nothing is removed when that row carries no
        /// entry.
        /// </summary>
        private void DeleteSelectedClip()
        {
            var data = store.GetValue(iterSelected, 4);
            if (data != null)
            {
                var clipData = (KeyValuePair<string, SpriteSheetAnimation>)data;
                Model.Remove(clipData.Key);

                // Remove takes the iterator by reference; it is then cleared to the default
                // iterator.
                store.Remove(ref iterSelected);
                iterSelected = default(TreeIter);
            }
        }

        private void OnAddClip(object sender, EventArgs e)
        {
            // A new clip spans the whole sheet: with 12 frames it starts at 0 with Length 12.
            var newClip = new SpriteSheetAnimation()
                {
                    First = 0,
                    Length = numFrames,
                };

            // The name is checked against the names list that RefreshUI fills from Model.
            var nextName = this.ChoseNextName();
            this.AddClip(newClip, nextName);

            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Adds the entry to Model, where Dictionary.Add throws on an existing key, then rebuilds
        /// every store row. The argument expression also sets this widget's Name to the same string
        /// before it is used as the key.
        /// </summary>
        private void AddClip(SpriteSheetAnimation newClip, string name)
        {
            this.Model.Add(Name = name, newClip);

            this.RefreshUI();
        }

        /// <summary>
        /// Refreshs all UI data.
        /// </summary>
        private void RefreshUI()
        {
            // Rebuilds from scratch: store rows and names follow Model's enumeration order, and
            // each row's column 4 holds the current key and value pair.
            this.store.Clear();
            this.names.Clear();
            if (this.Model != null)
            {
                foreach (var pair in this.Model)
                {
                    this.names.Add(pair.Key);
                    // Start, end and fps are stored as strings for display; End is read from the
                    // animation, not computed here.
                    this.store.AppendValues(pair.Key, pair.Value.First.ToString(), pair.Value.End.ToString(), pair.Value.FramesPerSecond.ToString(), pair);
                }
            }
        }

        /// <summary>
        /// Called when [tree view cursor changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnTreeViewCursorChanged(object sender, EventArgs e)
        {
            // This handler is attached only to clipsTreeView, so sender is that view.
            TreeView source = sender as TreeView;
            Gtk.TreeIter treeIter;
            // Only when a row is selected: its iterator is remembered for later deletion, and its
            // animation and name are broadcast through the messenger service.
            if (source.Selection.GetSelected(out treeIter))
            {
                iterSelected = treeIter;
                var data = (KeyValuePair<string, SpriteSheetAnimation>)store.GetValue(treeIter, 4);
                animationMessage.Animation = data.Value;
                animationMessage.Name = data.Key;
                WaveEditorServices.MessengerService.Send(animationMessage);
            }
        }

        /// <summary>
        /// Called when the clip end has been edited.
        /// </summary>
        /// <param name="o">The event sender.</param>
        /// <param name="args">The event args.</param>
        private void OnEndEdited(object o, EditedArgs args)
        {
            Gtk.TreeIter iter;
            // The edited row is found from the path string in the event args, not from the
            // selection.
            this.store.GetIter(out iter, new TreePath(args.Path));
            var data = (KeyValuePair<string, SpriteSheetAnimation>)store.GetValue(iter, 4);

            int end;
            // Text that does not parse as an integer is ignored: nothing changes, and no message
            // or event is raised.
            if (int.TryParse(args.NewText, out end))
            {
                // Clamping happens in order: first End is kept at or above First, then it is put
                // into 0..numFrames. With First 3 and 10 frames, input 1 becomes 3 and input 15
                // becomes 10.
                if (end < data.Value.First)
                {
                    end = data.Value.First;
                }

                if (end < 0)
                {
                    end = 0;
                }
                else if (end > this.numFrames)
                {
                    end = this.numFrames;
                }

                // The animation is the same object held in Model, so the dictionary sees the
                // change without a refresh; only the End cell, column 2, is rewritten.
                data.Value.End = end;
                this.store.SetValue(iter, 2, end.ToString());

                // The updated clip is broadcast first and ValueChanged is raised after it, the
                // same order every edit handler uses.
                this.animationMessage.Animation = data.Value;
                this.animationMessage.Name = data.Key;
                WaveEditorServices.MessengerService.Send(this.animationMessage);

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Called when the fps has been edited.
        /// </summary>
        /// <param name="o">The event sender.</param>
        /// <param name="args">The event args.</param>
        private void OnFPSEdited(object o, EditedArgs args)
        {
            Gtk.TreeIter iter;
            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));
            var data = (KeyValuePair<string, SpriteSheetAnimation>)store.GetValue(iter, 4);

            int fps;
            if (int.TryParse(args.NewText, out fps))
            {
                // Negative rates become 0, and there is no upper bound: input -5 is stored as 0.
                if (fps < 0)
                {
                    fps = 0;
                }

                data.Value.FramesPerSecond = fps;
                this.store.SetValue(iter, 3, fps.ToString());

                this.animationMessage.Animation = data.Value;
                this.animationMessage.Name = data.Key;
                WaveEditorServices.MessengerService.Send(this.animationMessage);

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Called when start value grid cell has been edited.
        /// </summary>
        /// <param name="o">event source object.</param>
        /// <param name="args">event arguments.</param>
        private void OnStartEdited(object o, EditedArgs args)
        {
            Gtk.TreeIter iter;
            this.store.GetIter(out iter, new Gtk.TreePath(args.Path));
            var data = (KeyValuePair<string, SpriteSheetAnimation>)store.GetValue(iter, 4);

            int start;
            if (int.TryParse(args.NewText, out start))
            {
                // Start is kept at or below the current End, then clamped into 0..numFrames. With
                // End 8 and 10 frames, 9 becomes 8 and -2 becomes 0.
                int end = data.Value.End;
                if (start > end)
                {
                    start = end;
                }

                if (start < 0)
                {
                    start = 0;
                }
                else if (start > this.numFrames)
                {
                    start = this.numFrames;
                }

                data.Value.First = start;
                data.Value.End = end;
                // Only the Start cell is rewritten, since End keeps its value.
                this.store.SetValue(iter, 1, start.ToString());

                this.animationMessage.Animation = data.Value;
                this.animationMessage.Name = data.Key;
                WaveEditorServices.MessengerService.Send(this.animationMessage);

                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Called when the name cell has been edited.
        /// </summary>
        /// <param name="o">the event sender.</param>
        /// <param name="args">the event object.</param>
        private void OnNameEdited(object o, EditedArgs args)
        {            
            Gtk.TreeIter iter;
            this.store.GetIter(out iter, new TreePath(args.Path));
            var data = (KeyValuePair<string, SpriteSheetAnimation>)store.GetValue(iter, 4);

            // Renaming to the same text does nothing.
            if (args.NewText != data.Key)
            {
                // A free name is applied by removing the selected clip and adding its animation
                // back under the new key; AddClip then rebuilds every row from Model.
                if (!this.Model.ContainsKey(args.NewText))
                {
                    this.DeleteSelectedClip();
                    this.AddClip(data.Value, args.NewText);

                    this.animationMessage.Animation = data.Value;
                    this.animationMessage.Name = args.NewText;
                    WaveEditorServices.MessengerService.Send(this.animationMessage);

                    if (this.ValueChanged != null)
                    {
                        this.ValueChanged(this, new EventArgs());
                    }
                }
                else
                {
                    // A taken name leaves everything unchanged and sends an error
                    // UserPromptMessage instead.
                    WaveEditorServices.MessengerService.Send(new WaveEditor.Core.Messages.UserPromptMessage("Invalid name", "There is another animation with the same name.", WaveEditor.Core.Messages.UserPromptMessage.MessageType.Error));
                }
            }
        }

        /// <summary>
        /// Chose an available name.
        /// </summary>
        /// <returns>An available name.</returns>
        private string ChoseNextName()
        {
            // Tries Anim{nameIndex} with increasing indices until a name is not in names.
            // nameIndex keeps counting across calls: with Anim0 and Anim1 present and nameIndex 0,
            // the loop tries Anim0 and Anim1, returns Anim2 and leaves nameIndex at 3.
            string name = null;
            bool nameFound = false;
            while (!nameFound)
            {
                name = string.Format(NameTemplate, this.nameIndex);
                this.nameIndex++;
                nameFound = !this.names.Contains(name);
            }

            return name;
        }
    }
}
