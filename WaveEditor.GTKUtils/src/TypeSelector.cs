/*
 * Offers a combo box listing the types that RoslynService.GetTypes returns for an optional filter,
 * exposes the chosen one as SelectedType and raises TypeChanged when the combo's selection
 * changes. The types list and the combo entries are filled in the same order, so the combo's
 * active index is also an index into types.
 */
using System;
using System.Collections.Generic;

using WaveEditor.Core;

namespace WaveEditor.GTKUtils
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class TypeSelector : Gtk.Bin
    {
        /// <summary>
        /// Mirrors the active combo entry; it is null when the active index lies outside types.
        /// </summary>
        Type selectedType;
        Type filter;
        List<Type> types;

        public event EventHandler TypeChanged;

        public Type SelectedType
        {
            get { return this.selectedType; }
            // Setting this moves the combo through RefreshIndex, which raises the combo's Changed,
            // and so TypeChanged, when the active entry changes.
            set
            {
                this.selectedType = value;
                this.RefreshIndex();
            }
        }

        public TypeSelector(Type filter = null)
        {
            this.Build();

            this.types = new List<Type>();

            this.RefreshValues(filter);

            this.typeCombo.Changed += this.OnChanged;
        }

        /// <summary>
        /// Counts entries up to the first one equal to selectedType; if none matches, index ends
        /// equal to types.Count, past the last entry.
        /// </summary>
        void RefreshIndex()
        {
            int index = 0;
            bool found = false;
            foreach (var t in this.types)
            {
                if (!found)
                {
                    if (this.selectedType != t)
                    {
                        index++;
                    }
                    else
                    {
                        found = true;
                    }
                }
            }

            this.typeCombo.Active = index;
        }

        /// <summary>
        /// Reads the type at the combo's active index into selectedType; a value of -1 or any index
        /// outside types gives null.
        /// </summary>
        void OnChanged(object sender, EventArgs e)
        {
            if (this.typeCombo.Active >= 0 && this.typeCombo.Active < this.types.Count)
            {
                this.selectedType = this.types[this.typeCombo.Active];
            }
            else
            {
                this.selectedType = null;
            }

            if (this.TypeChanged != null)
            {
                this.TypeChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Loads types from RoslynService.GetTypes and appends each full name to the combo in the
        /// same order.
        /// </summary>
        void RefreshValues(Type filter)
        {
            this.types.Clear();

            var foundTypes = WaveEditorServices.RoslynService.GetTypes(filter);

            this.types.AddRange(foundTypes);
            foreach (var value in this.types)
            {
                this.typeCombo.AppendText(value.FullName);
            }

            // Runs before the Changed handler is attached, so this first pick raises no
            // TypeChanged; selectedType is set here to match the shown entry.
            this.typeCombo.Active = 0;
            this.selectedType = this.types.Count > 0 ? this.types[0] : null;
        }
    }
}
