/*
 * Lists every concrete engine component type that has a parameterless constructor in a tree of
 * three groups and lets the user pick one. The constructor fills a TreeStore (name, namespace,
 * Type) through CreateComponentList, then wraps it in a TreeModelFilter whose visibility test is
 * FilterTree, so the view always reads through the filter. Typing in the filter entry expands or
 * collapses the tree and re-runs the filter. While empty and unfocused, the entry shows a gray
 * italic placeholder, which FilterTree treats as no filter. Selecting a row stores its Type in
 * selectedComponent, and Return or a double click answers Ok.
 */
using System;
using Gtk;
using Pango;
using GLib;
using Timeout = GLib.Timeout;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common.Serialization;

namespace WaveEditor.Dialogs
{
    public partial class AddComponentDialog : Dialog
    {
        /// <summary>
        /// Placeholder shown in the filter entry while it is empty and unfocused; the filter and
        /// the expand logic compare against it so it never acts as a search term.
        /// </summary>
        private const string defaultFilterText = "Filter Components...";

        /// <summary>
        /// Type of the row under the cursor; becomes null when a group row is selected, since group
        /// rows hold no Type.
        /// </summary>
        public Type selectedComponent;

        private TreeStore store;
        private TreeModelFilter filter;
        /// <summary>
        /// Set by the first button release and cleared 500 ms later; a second release while it is
        /// set counts as a double click.
        /// </summary>
        private bool firstClick;

        private static Gdk.Color gray = new Gdk.Color(100, 100, 100);

        private static Gdk.Color black = GTKUtils.Helpers.ThemeHelper.TextColorTheme();

        private static FontDescription italicFont = new FontDescription() { Style = Pango.Style.Italic };
        private static FontDescription normalFont = new FontDescription() { Style = Pango.Style.Normal };

        private VBox vbox2;
        private Entry filterEntry;
        private ScrolledWindow scrolledwindow1;
        private TreeView treeComponents;
        private Button buttonCancel;
        private Button buttonOk;

        public AddComponentDialog()
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
            this.treeComponents.AppendColumn("Component Name", new Gtk.CellRendererText(), "text", 0);
            this.treeComponents.AppendColumn("Namespace", new Gtk.CellRendererText(), "text", 1);

            // Columns: 0 is the display name and also the filter key, 1 is the namespace, 2 is the
            // Type that selection reads back.
            this.store = new TreeStore(typeof(string), typeof(string), typeof(Type));

            // The store is filled before the filter is built on top of it.
            this.CreateComponentList();

            this.filter = new TreeModelFilter(this.store, null);
            this.filter.VisibleFunc = new TreeModelFilterVisibleFunc(this.FilterTree);

            // The view reads through the filter, so the iterators it hands out belong to the
            // filter, not the store.
            this.treeComponents.Model = this.filter;
            this.treeComponents.CursorChanged += this.treeComponents_CursorChanged;

            // Initial placeholder styling; the focus handlers switch between this style and the
            // normal one.
            this.filterEntry.ModifyText(StateType.Normal, AddComponentDialog.gray);
            this.filterEntry.ModifyFont(AddComponentDialog.italicFont);
            this.filterEntry.GrabFocus();
        }

        private void CreateComponentList()
        {
            List<Type> components = new List<Type>();
            List<Type> behaviors = new List<Type>();
            List<Type> drawables = new List<Type>();

            Type ComponentType = typeof(WaveEngine.Framework.Component);
            Type BehaviorType = typeof(WaveEngine.Framework.Behavior);
            Type DrawableType = typeof(WaveEngine.Framework.Drawable);

            // Loads this assembly before the scan so its types can appear among the engine types
            // listed below; like the other optional engine modules of the scan, it may be absent.
            try
            {
                System.Reflection.Assembly.Load("WaveEngine.ImageEffects");
            }
            catch (System.IO.FileNotFoundException)
            {
            }

            //Get all Components
            foreach (Type type in SerializationUtils.WaveEngineTypes)
            {
                // Keeps only non-abstract subclasses with a public parameterless constructor,
                // since those are the ones that can be created from a bare Type.
                if (type.IsSubclassOf(ComponentType) &&
                    !type.IsAbstract &&
                    type.GetConstructor(System.Type.EmptyTypes) != null)
                {
                    // The base types are checked in this order and the first match wins; a type
                    // matching neither goes to Components.
                    if (type.IsSubclassOf(BehaviorType))
                    {
                        behaviors.Add(type);
                    }
                    else if (type.IsSubclassOf(DrawableType))
                    {
                        drawables.Add(type);
                    }
                    else
                    {
                        components.Add(type);
                    }
                }
            }

            // Sorted by simple name only, so same-named types from different namespaces sit side
            // by side, told apart by the namespace column.
            components = components.OrderBy(delegate(Type c) { return c.Name; }).ToList<Type>();
            behaviors = behaviors.OrderBy(delegate(Type b) { return b.Name; }).ToList<Type>();
            drawables = drawables.OrderBy(delegate(Type c) { return c.Name; }).ToList<Type>();

            // Group rows set only column 0; their namespace and Type cells stay empty.
            TreeIter iterComponents = this.store.AppendValues("Components");
            TreeIter iterBehaviors = this.store.AppendValues("Behaviors");
            TreeIter iterDrawables = this.store.AppendValues("Drawables");

            foreach (Type componentType in components)
            {
                this.store.AppendValues(iterComponents, componentType.Name, componentType.Namespace, componentType);
            }

            foreach (Type behaviorType in behaviors)
            {
                this.store.AppendValues(iterBehaviors, behaviorType.Name, behaviorType.Namespace, behaviorType);
            }
            
            foreach (Type drawableType in drawables)
            {
                this.store.AppendValues(iterDrawables, drawableType.Name, drawableType.Namespace, drawableType);
            }
        }

        private bool FilterTree(TreeModel model, TreeIter iter)
        {
            string text = this.filterEntry.Text;
            // An empty entry or the placeholder shows every row.
            if (string.IsNullOrEmpty(text) || text == defaultFilterText)
            {
                return true;
            }

            // Don't filter the root nodes
            if (model.GetPath(iter).Depth <= 1)
            {
                // Top-level rows have depth 1, so the three groups stay visible even when none of
                // their children match.
                return true;
            }

            string nodeString = model.GetValue(iter, 0) as string;
            if (string.IsNullOrEmpty(nodeString))
            {
                return true;
            }

            // Case-insensitive substring test: typing "light" keeps a row named
            // "DirectionalLight".
            if (nodeString.ToLowerInvariant().Contains(text.ToLowerInvariant()))
            {
                return true;
            }

            // A non-matching row stays visible only if it has children and FilterChild finds a
            // name containing the text below it.
            return (model.IterHasChild(iter) && this.FilterChild(model, iter, text));
        }

        /// <summary>
        /// Walks the children of iter in order and stops at the first whose name contains the text,
        /// descending into grandchildren along the way; both sides are lowercased here.
        /// </summary>
        private bool FilterChild(TreeModel model, TreeIter iter, string text)
        {
            bool retVal = false;
            TreeIter childIter;
            model.IterChildren(out childIter, iter);
            do
            {
                string childNodeString = model.GetValue(childIter, 0) as string;
                if (childNodeString.ToLowerInvariant().Contains(text.ToLowerInvariant()))
                {
                    retVal = true;
                    break;
                }

                if (model.IterHasChild(childIter))
                {
                    retVal = this.FilterChild(model, childIter, text);
                }
            }
            while (model.IterNext(ref childIter));

            return retVal;
        }

        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            var text = this.filterEntry.Text;
            if (string.IsNullOrEmpty(text) || text == defaultFilterText)
            {
                // Collapsing when there is no filter restores the plain grouped view; expanding
                // while filtering shows the matching rows inside their groups.
                this.treeComponents.CollapseAll();
            }
            else
            {
                this.treeComponents.ExpandAll();
            }

            // Refilter re-runs FilterTree on every row against the new text.
            this.filter.Refilter();
        }

        protected void OnFilterEntryFocusOutEvent(object o, FocusOutEventArgs args)
        {
            // Restores the placeholder only when nothing was typed, so a real filter survives the
            // loss of focus.
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.filterEntry.ModifyText(StateType.Normal, AddComponentDialog.gray);
                this.filterEntry.ModifyFont(AddComponentDialog.italicFont);
                this.filterEntry.Text = defaultFilterText;
            }
        }

        protected void OnFilterEntryFocusInEvent(object o, FocusInEventArgs args)
        {
            this.filterEntry.ModifyText(StateType.Normal, AddComponentDialog.black);
            this.filterEntry.ModifyFont(AddComponentDialog.normalFont);

            // Clears the placeholder on focus so the user types into an empty entry; typed text is
            // kept.
            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        private void treeComponents_CursorChanged(object sender, EventArgs e)
        {
            // Get the selected iterator
            TreeIter iter;
            TreeView tv = (TreeView)sender;
            if (tv.Selection.GetSelected(out iter))
            {
                // Reads from the filter, not the store, because the iterator comes from the view's
                // model.
                this.selectedComponent = this.filter.GetValue(iter, 2) as Type;
            }
        }

        protected override bool OnKeyReleaseEvent(Gdk.EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Return)
            {
                // Return answers Ok with whatever selectedComponent holds at that moment; the base
                // handler still runs afterwards.
                this.Respond(ResponseType.Ok);
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        protected void OnTreeComponentsButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            if (!this.firstClick)
            {
                this.firstClick = true;

                // One-shot timer: DoubleClickTimer returns false, so it fires once, 500 ms after
                // the first release.
                Timeout.Add(500, new TimeoutHandler(this.DoubleClickTimer));
            }
            else
            {
                // A second release within 500 ms of the first counts as a double click.
                this.Respond(ResponseType.Ok);
            }
        }

        private bool DoubleClickTimer()
        {
            this.firstClick = false;

            // Returning false removes the timeout source so it does not fire again.
            return false;
        }
    }
}
