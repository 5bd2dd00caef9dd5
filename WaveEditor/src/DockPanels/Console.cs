/*
 * Shows the editor's console output in a dockable GTK panel. Text from a ConsoleRedirectWriter is
 * passed to the GTK main loop and appended to a read-only TextView. Each chunk is coloured by a
 * tag picked from the ERROR/WARN/DEBUG keywords it contains, and the view follows the end of the
 * log. A toolbar lets the user set the log service's console level, clear the buffer, and turn
 * error-pause on or off; the error-pause toggle is sent out as a messenger message.
 */
using System;
using System.ComponentModel;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;
using WaveEditor.Core.Services;
using WaveEditor.Core.Shared.Services;
using WaveEngine.Common.Helpers;
using Docking;

namespace WaveEditor.DockPanels
{
    /// <summary>
    /// Output log panel
    /// </summary>
    [ToolboxItem(true)]
    public class Console : Gtk.Bin, IDockableWidget
    {
        /// <summary>
        /// Named "end-mark" and created with right gravity, so text inserted at the end lands
        /// before it; it is the target for auto-scrolling.
        /// </summary>
        private TextMark endMark;
        private TextBuffer buffer;

        private VBox vbox1;
        private HBox hbox1;
        private ComboBox OutputLogLevelCombo;
        private Button button1;
        private ToggleButton errorPauseBtn;
        private ScrolledWindow GtkScrolledWindow;
        private TextView logTextView;

        public string Title { get; set; }

        #region IDockableWidget

        /// <summary>
        /// Dockable Location
        /// </summary>
        public DockingLocation DockableLocation { get; set; }

        /// <summary>
        /// Default Docking Location
        /// </summary>
        public DockingLocation DefaultDockingLocation { get; set; }

        /// <summary>
        /// Docking Capability
        /// </summary>
        public DockingCapability DockingCapability { get; set; }

        /// <summary>
        /// DockPanel
        /// </summary>
        public DockPanel DockPanel { get; set; }

        /// <summary>
        /// Docking Location of this instance
        /// </summary>
        public DockingLocation DockingLocation { get; set; }

        /// <summary>
        /// Docking State of this instance
        /// </summary>
        public DockingState DockingState { get; set; }
        #endregion

        /// <summary>
        /// Parameter
        /// </summary>
        public string Parameter { get; set; }

        /// <summary>
        /// Widget constructor
        /// </summary>
        public Console()
        {
            // Build must run first because it creates every widget field used below.
            this.Build();
            this.Title = "Console";

            // Only the event subscription holds the writer; each string it reports goes through
            // WriteOnOutputPane.
            new ConsoleRedirectWriter().OnWrite += new Action<string>(this.WriteOnOutputPane);

            this.buffer = this.logTextView.Buffer;
            this.endMark = this.buffer.CreateMark("end-mark", this.buffer.EndIter, false);
            this.CreateTags(this.logTextView.Buffer);

            // Names are added in declaration order, so a combo index is later cast straight back
            // to a LogLevel. For example, the third name, at index 2, becomes (LogLevel)2.
            foreach (var item in Enum.GetNames(typeof(LogService.LogLevel)))
            {
                this.OutputLogLevelCombo.AppendText(item);
            }

            this.OutputLogLevelCombo.Active = (int)WaveEditorServices.LogService.ConsoleLogLevel;
            // Subscribed after Active is set, so the startup selection is not written back to the
            // log service.
            this.OutputLogLevelCombo.Changed += this.HandleLevelChanged;

            WaveEditorServices.UserPreferencesService.OnLoaded += (s, e) =>
            {
                // Changing Active raises Toggled, which sends an ErrorPauseMessage carrying the
                // loaded preference.
                this.errorPauseBtn.Active = WaveEditorServices.UserPreferencesService.ErrorPauseEnabled;
            };
        }

        private void HandleLevelChanged(object sender, EventArgs e)
        {
            // Relies on the index-to-enum mapping set up in the constructor.
            WaveEditorServices.LogService.ConsoleLogLevel = (LogService.LogLevel)((ComboBox)sender).Active;
        }

        private void WriteOnOutputPane(string value)
        {
            // Queues the append on the GTK main loop so the buffer is only changed there, whatever
            // thread raised the write.
            Gtk.Application.Invoke(this, new StringEventArgs(value), this.AppendText);
        }

        /// <summary>
        /// Replaces the whole buffer with the given text; the Clear button uses it with an empty
        /// string.
        /// </summary>
        private void SetText(object sender, EventArgs args)
        {
            var strargs = args as StringEventArgs;
            if (args != null)
            {
                string value = strargs.Value;

                var fontTag = this.GetTag(value);

                this.SetWithTagsByName(this.logTextView.Buffer, strargs.Value, new string[] { fontTag });

                this.buffer.MoveMark(this.endMark, this.buffer.EndIter);
                // Keeps the view on the end of the log after the buffer has been reset.
                this.logTextView.ScrollToMark(this.endMark, 0.0, false, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Appends one chunk at the end, tags it for its level and scrolls to it.
        /// </summary>
        private void AppendText(object sender, EventArgs args)
        {
            var strargs = args as StringEventArgs;
            if (args != null)
            {
                string value = strargs.Value;

                var fontTag = this.GetTag(value);

                this.InsertWithTagsByName(this.logTextView.Buffer, strargs.Value, new string[] { fontTag });

                this.buffer.MoveMark(this.endMark, this.buffer.EndIter);

                // Auto-scroll is skipped while the user has text selected, so the view does not
                // jump away from the selection.
                if (!this.buffer.HasSelection)
                {
                    this.logTextView.ScrollToMark(this.endMark, 0.0, false, 0.0, 0.0);
                }
            }
        }

        /// <summary>
        /// The checks are case-sensitive and run in order, so the first match wins. A line with
        /// both "ERROR" and "WARN" gets "error", and a line with only lowercase "error" falls back
        /// to "info".
        /// </summary>
        private string GetTag(string text)
        {
            string label = "info";

            if (text.Contains("ERROR"))
            {
                label = "error";
            }
            else if (text.Contains("WARN"))
            {
                label = "warning";
            }
            else if (text.Contains("DEBUG"))
            {
                label = "debug";
            }

            return label;
        }

        /// <summary>
        /// Works with character offsets, not iterators, to find the inserted range. With 10
        /// characters already present, inserting "abc" tags offsets 10 to 13.
        /// </summary>
        private void InsertWithTagsByName(TextBuffer buffer, string insertText, string[] tagNames)
        {
            TextIter insertIter;
            TextIter tagStartIter;
            TextIter tagEndIter;
            int startOffset = buffer.CharCount;

            insertIter = buffer.EndIter;
            // Insert moves insertIter past the new text; the range is rebuilt from offsets below.
            buffer.Insert(ref insertIter, insertText);

            int endOffset = buffer.CharCount;

            foreach (string tag in tagNames)
            {
                // Each tag gets fresh iterators built from the saved offsets.
                tagEndIter = buffer.GetIterAtOffset(endOffset);
                tagStartIter = buffer.GetIterAtOffset(startOffset);

                buffer.ApplyTag(tag, tagStartIter, tagEndIter);
            }
        }

        private void SetWithTagsByName(TextBuffer buffer, string insertText, string[] tagNames)
        {
            TextIter tagStartIter;
            TextIter tagEndIter;
            int startOffset = buffer.CharCount;

            // Setting Text drops all existing content and its tags.
            buffer.Text = insertText;

            int endOffset = buffer.CharCount;

            foreach (string tag in tagNames)
            {
                tagEndIter = buffer.GetIterAtOffset(endOffset);
                tagStartIter = buffer.GetIterAtOffset(startOffset);

                buffer.ApplyTag(tag, tagStartIter, tagEndIter);
            }
        }

        protected void OnClearConsoleClicked(object sender, EventArgs e)
        {
            // Runs through the main loop like appends, so clearing is queued in order with pending
            // writes.
            Gtk.Application.Invoke(this, new StringEventArgs(String.Empty), this.SetText);
        }

        protected void OnErrorPauseBtnToggled(object sender, EventArgs e)
        {
            // Broadcasts the toggle's new state; what listeners do with it is up to them.
            WaveEditorServices.MessengerService.Send<ErrorPauseMessage>(new ErrorPauseMessage(this.errorPauseBtn.Active));
        }

        /// <summary>
        /// Registers the named tags that the append path applies. GetTag can return "error",
        /// "warning", "debug" or "info", and those four are only added here for the Dark and Light
        /// themes.
        /// </summary>
        private void CreateTags(TextBuffer buffer)
        {
            TextTag tag;

            // Create the "italic" tag
            tag = new TextTag("italic");
            tag.Style = Pango.Style.Italic;
            buffer.TagTable.Add(tag);

            // Create the "bold" tag
            tag = new TextTag("bold");
            tag.Weight = Pango.Weight.Bold;
            buffer.TagTable.Add(tag);

            // Create the "big" tag
            tag = new TextTag("big");
            // TextTag.Size is in Pango units, so multiplying by PangoScale gives 20 points.
            tag.Size = (int)Pango.Scale.PangoScale * 20;
            buffer.TagTable.Add(tag);

            // Create the "monospace" tag
            tag = new TextTag("monospace");
            tag.Family = "monospace";
            buffer.TagTable.Add(tag);

            // The theme is read once, when the panel is built, so later theme changes do not
            // recolour tags that already exist.
            GeneralDataModel.Themes theme = (GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme");
            switch (theme)
            {
                // The dark theme uses lighter colours that show up on a dark background.
                case GeneralDataModel.Themes.Dark:
                    tag = new TextTag("error");
                    tag.Foreground = "lightcoral";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("debug");
                    tag.Foreground = "white";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("warning");
                    tag.Foreground = "orange";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("info");
                    tag.Foreground = "lightblue";
                    buffer.TagTable.Add(tag);

                    break;
                case GeneralDataModel.Themes.Light:
                    tag = new TextTag("error");
                    tag.Foreground = "red";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("debug");
                    tag.Foreground = "black";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("warning");
                    tag.Foreground = "orange";
                    buffer.TagTable.Add(tag);

                    tag = new TextTag("info");
                    tag.Foreground = "blue";
                    buffer.TagTable.Add(tag);

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the widget tree in code. A toolbar row with the level combo, Clear and Error
        /// Pause sits above a scrolled, read-only log view.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.DockPanels.Console";

            this.vbox1 = new VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.BorderWidth = 5;

            this.hbox1 = new HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.OutputLogLevelCombo = ComboBox.NewText();
            this.OutputLogLevelCombo.WidthRequest = 150;
            this.OutputLogLevelCombo.Name = "OutputLogLevelCombo";
            this.hbox1.Add(this.OutputLogLevelCombo);
            // The Box.BoxChild lookups set packing after Add: toolbar widgets keep their natural
            // size and stay in order.
            var comboChild = (Box.BoxChild)this.hbox1[this.OutputLogLevelCombo];
            comboChild.Position = 0;
            comboChild.Expand = false;
            comboChild.Fill = false;

            this.button1 = new Button();
            this.button1.CanFocus = true;
            this.button1.Name = "button1";
            this.button1.UseUnderline = true;
            this.button1.Label = Mono.Unix.Catalog.GetString("Clear");
            this.hbox1.Add(this.button1);
            var clearChild = (Box.BoxChild)this.hbox1[this.button1];
            clearChild.Position = 1;
            clearChild.Expand = false;
            clearChild.Fill = false;

            this.errorPauseBtn = new ToggleButton();
            this.errorPauseBtn.CanFocus = true;
            this.errorPauseBtn.Name = "errorPauseBtn";
            this.errorPauseBtn.UseUnderline = true;
            // Set before Toggled is connected, so the default does not send a message.
            this.errorPauseBtn.Active = true;
            this.errorPauseBtn.Label = Mono.Unix.Catalog.GetString("Error Pause");
            this.hbox1.Add(this.errorPauseBtn);
            var pauseChild = (Box.BoxChild)this.hbox1[this.errorPauseBtn];
            pauseChild.Position = 2;
            pauseChild.Expand = false;
            pauseChild.Fill = false;

            this.vbox1.Add(this.hbox1);
            var toolbarChild = (Box.BoxChild)this.vbox1[this.hbox1];
            toolbarChild.Position = 0;
            toolbarChild.Expand = false;
            toolbarChild.Fill = false;
            // The toolbar row does not expand, so the log view gets all remaining vertical space.
            toolbarChild.Padding = 5;

            this.GtkScrolledWindow = new ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = ShadowType.In;

            this.logTextView = new TextView();
            this.logTextView.Name = "logTextView";
            // Not editable and without a cursor, so only this class changes the buffer.
            this.logTextView.Editable = false;
            this.logTextView.CursorVisible = false;
            this.logTextView.PixelsAboveLines = 2;
            this.logTextView.PixelsBelowLines = 2;
            this.logTextView.LeftMargin = 10;
            this.logTextView.RightMargin = 10;
            this.GtkScrolledWindow.Add(this.logTextView);

            this.vbox1.Add(this.GtkScrolledWindow);
            var scrollChild = (Box.BoxChild)this.vbox1[this.GtkScrolledWindow];
            scrollChild.Position = 1;

            this.Add(this.vbox1);
            // ShowAll makes the children visible, while the panel itself stays hidden below until
            // it is shown.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();

            // Handlers are connected last, after every widget they touch exists.
            this.button1.Clicked += new EventHandler(this.OnClearConsoleClicked);
            this.errorPauseBtn.Toggled += new EventHandler(this.OnErrorPauseBtnToggled);
        }
    }
}
