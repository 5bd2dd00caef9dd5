/*
 * Shows an integer as a grid of toggle buttons, one per low bit, and keeps the number and the
 * buttons in step both ways. Setting FlagValue stores the number, raises ValueChanged and repaints
 * the buttons. Toggling a button rebuilds the number from every button and sends it back through
 * the same setter. While RefreshButtons is setting buttons, changingValue is raised, so the
 * Toggled events this causes are ignored instead of feeding back into the setter.
 */
using System;
using Gtk;

namespace WaveEditor.GTKUtils
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class BitWiseWidget : Gtk.Bin
    {
        private int nBits;
        /// <summary>
        /// True only inside RefreshButtons, so that OnBitToggled ignores the Toggled events fired
        /// by its own updates.
        /// </summary>
        private bool changingValue;

        public event EventHandler<int> ValueChanged;

        private int flagValue;
        public int FlagValue
        {
            get
            {
                return this.flagValue;
            }

            set
            {
                // Every accepted set raises ValueChanged, even when the value is the same as
                // before.
                if (!this.changingValue)
                {
                    this.flagValue = value;
                    if (this.ValueChanged != null)
                    {
                        this.ValueChanged(this, value);
                    }
                }

                this.RefreshButtons();
            }
        }

        private ToggleButton[] toggleButtons;

        public BitWiseWidget(int initialValue, int nBits = 16)
        {
            this.Build();
            this.nBits = nBits;

            // For the default 16 bits the grid is 4 by 4: Math.Sqrt(16) gives 4 columns and 16 / 4
            // gives 4 rows, and bit 5 lands at row 1, column 1.
            var nColumns = ((uint)Math.Sqrt(this.nBits));
            var nRows = (uint)this.nBits / nColumns;

            Table table = new Table(nColumns, nRows, true);
            table.ColumnSpacing = 0;
            table.RowSpacing = 0;

            toggleButtons = new ToggleButton[this.nBits];

            for (uint i = 0; i < this.nBits; i++)
            {
                var row = i / nColumns;
                var col = i % nColumns;

                var button = new ToggleButton();
                // Name keeps the zero-based bit index while Label shows it one-based, so bit 0
                // reads "1".
                button.Name = i.ToString();
                button.Label = (i + 1).ToString();

                this.toggleButtons[i] = button;
                button.Toggled += this.OnBitToggled;
                table.Attach(button, col, col + 1, row, row + 1);
            }

            this.Container.PackStart(table, true, true, 0);

            this.FlagValue = initialValue;
        }

        private void OnBitToggled(object sender, EventArgs args)
        {
            if (this.changingValue)
            {
                return;
            }

            this.RefreshValue();
        }

        private void RefreshButtons()
        {
            this.changingValue = true;
            for (int i = 0; i < this.nBits; i++)
            {
                var flag = 1 << i;
                var result = this.FlagValue & flag;
                this.toggleButtons[i].Active = result != 0;
            }

            this.changingValue = false;
        }

        private void RefreshValue()
        {
            int flags = 0;
            for (int i = 0; i < this.nBits; i++)
            {
                // Bits at or above nBits in a value set from outside have no button, so the first
                // toggle drops them.
                if (this.toggleButtons[i].Active)
                {
                    flags |= (1 << i);
                }
            }

            this.FlagValue = flags;
        }

        protected void OnMarkAllBtnClicked(object sender, EventArgs e)
        {
            // With 16 bits this sets 1 << 16 minus 1, which is 65535, and every button turns on.
            this.FlagValue = (1 << this.nBits) - 1;
        }

        protected void OnClearAllBtnClicked(object sender, EventArgs e)
        {
            this.FlagValue = 0;
        }
    }
}
