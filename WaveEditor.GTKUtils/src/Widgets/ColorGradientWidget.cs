namespace WaveEditor.GTKUtils.Widgets
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Cairo;
    using WaveEditor.Core;
    using WaveEditor.Core.Model;
    using WaveEngine.Common.Curves;

    /// <summary>
    /// Color gradient widget.
    /// </summary>
    [ToolboxItem(true)]
    public class ColorGradientWidget : Gtk.DrawingArea
    {
        #region Fields
        /// <summary>
        /// The margin.
        /// </summary>
        private int margin = 10;

        /// <summary>
        /// The width of the gradient.
        /// </summary>
        private int gradientWidth = 300;

        /// <summary>
        /// The height of the gradient.
        /// </summary>
        private int gradientHeight = 25;

        /// <summary>
        /// The height of the bullets.
        /// </summary>
        private int bulletHeight = 10;

        /// <summary>
        /// The width of the bullets.
        /// </summary>
        private int bulletWidth = 10;

        /// <summary>
        /// The context.
        /// </summary>
        private Context context;

        /// <summary>
        /// The selected node.
        /// </summary>
        private GradientNode selectedNode;

        /// <summary>
        /// The width of the bullet divided by two.
        /// </summary>
        private float bulletWidthOverTwo;

        /// <summary>
        /// The plus node menu.
        /// </summary>
        private Gtk.Menu plusMenu;

        /// <summary>
        /// The selected node menu.
        /// </summary>
        private Gtk.Menu contextMenu;

        /// <summary>
        /// The background color.
        /// </summary>
        private Color bgColor;
        #endregion

        /// <summary>
        /// The changed event handler.
        /// </summary>
        public event EventHandler Changed;
        #region Properties
        /// <summary>
        /// Gets or sets the nodes list.
        /// </summary>
        private List<GradientNode> nodes { get; set; }

        /// <summary>
        /// Gets the color list.
        /// </summary>
        /// <value>The color list.</value>
        public List<WaveEngine.Common.Graphics.Color> ColorList
        {
            get
            {
                List<WaveEngine.Common.Graphics.Color> colors = new List<WaveEngine.Common.Graphics.Color>();
                // Nodes are kept in insertion order, so they are sorted by position here; the
                // returned list holds colors only and drops the stop positions.
                foreach (GradientNode node in this.nodes.OrderBy(o => o.Lerp).ToList())
                {
                    var color = ConvertFromCairoToWave(node.Color);
                    colors.Add(color);
                }

                // Every read of this property writes the colors to the console.
                PrintColors(colors);
                return colors;
            }
        }

        /// <summary>
        /// Gets the colors.
        /// </summary>
        /// <value>The colors.</value>
        public ColorCurve Colors
        {
            get
            {
                // The curve gets one key per node, in ascending position, so dragged or added
                // stops come out in gradient order.
                var colors = new ColorCurve();
                foreach (GradientNode node in this.nodes.OrderBy(o => o.Lerp).ToList())
                {
                    var color = ConvertFromCairoToWave(node.Color);
                    colors.AddKey(node.Lerp, color);
                }

                return colors;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.ColorGradientWidget"/> class.
        /// </summary>
        /// <param name="initialColors">Initial colors.</param>
        public ColorGradientWidget(List<WaveEngine.Common.Graphics.Color> initialColors)
        {
            this.WidthRequest = 150;
            this.HeightRequest = 50;
            this.bulletWidthOverTwo = (float)this.bulletWidth / 2;
            this.CanFocus = true;
            this.AddEvents((int)Gdk.EventMask.AllEventsMask);

            this.nodes = new List<GradientNode>();

            if (initialColors != null && initialColors.Count > 0)
            {
                // Stops are spread evenly: with 3 colors the positions are 0, 0.5 and 1; a single
                // color gets position 0.
                float index = 0.0f;
                // Held as a float so index / count is a float division rather than an integer one.
                float count = initialColors.Count - 1;

                PrintColors(initialColors);

                foreach (WaveEngine.Common.Graphics.Color waveColor in initialColors)
                {
                    var color = ConvertFromWaveToCairo(waveColor);

                    this.nodes.Add(new GradientNode()
                    {
                        Lerp = count > 0 ? index / count : 0,
                        Color = color
                    });
                    index++;
                }
            }
            else
            {
                this.nodes.Add(new GradientNode()
                {
                    Lerp = 0,
                    Color = new Color(1, 1, 1)
                });

                this.nodes.Add(new GradientNode()
                {
                    Lerp = 1,
                    Color = new Color(0, 0, 0)
                });
            }

            // Only the Dark and White themes set a background; any other theme value leaves
            // bgColor at its default.
            switch ((GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty<int>("ColorTheme"))
            {
                case GeneralDataModel.Themes.Dark:
                    this.bgColor = new Color(0.20f, 0.20f, 0.20f);
                    break;

                case GeneralDataModel.Themes.Light:
                    this.bgColor = new Color(245f / 255f, 245f / 255f, 245f / 255f);
                    break;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.ColorGradientWidget"/> class.
        /// </summary>
        /// <param name="initialColors">Initial colors.</param>
        public ColorGradientWidget(ColorCurve initialColors)
        {
            this.margin = 10;
            this.gradientWidth = 300;
            this.gradientHeight = 25;
            this.bulletHeight = 10;
            this.bulletWidth = 10;
            this.WidthRequest = 150;
            this.HeightRequest = 50;
            this.bulletWidthOverTwo = (float)this.bulletWidth / 2;
            this.CanFocus = true;
            this.AddEvents((int)Gdk.EventMask.AllEventsMask);

            this.nodes = new List<GradientNode>();

            // Keyframe positions are copied unchanged, so the nodes keep whatever order the curve
            // holds.
            if (initialColors != null && initialColors.Keyframes.Count > 0)
            {
                foreach (CurveKeyframe<WaveEngine.Common.Graphics.Color> keyframe in initialColors.Keyframes)
                {
                    var color = ConvertFromWaveToCairo(keyframe.Value);

                    this.nodes.Add(new GradientNode()
                    {
                        Lerp = keyframe.Lerp,
                        Color = color
                    });
                }
            }
            else
            {
                this.nodes.Add(new GradientNode()
                {
                    Lerp = 0,
                    Color = new Color(1, 1, 1)
                });

                this.nodes.Add(new GradientNode()
                {
                    Lerp = 1,
                    Color = new Color(0, 0, 0)
                });
            }

            switch ((GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty<int>("ColorTheme"))
            {
                case GeneralDataModel.Themes.Dark:
                    this.bgColor = new Color(0.20f, 0.20f, 0.20f);
                    break;

                case GeneralDataModel.Themes.Light:
                    this.bgColor = new Color(245f / 255f, 245f / 255f, 245f / 255f);
                    break;
            }
        }

        /// <summary>
        /// Handles the expose event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The event triggered.</param>
        protected override bool OnExposeEvent(Gdk.EventExpose evnt)
        {
            this.UpdateAndDraw();
            return base.OnExposeEvent(evnt);
        }

        /// <summary>
        /// Updates and draws the center the gradient representation.
        /// </summary>
        private void UpdateAndDraw()
        {
            // The gradient width follows the allocated width, so hit tests and drag positions use
            // the size from the latest draw.
            this.gradientWidth = this.Allocation.Width - (this.margin * 2);

            // A new Cairo context is made on every draw and disposed together with its target at
            // the end.
            this.context = Gdk.CairoHelper.Create(this.GdkWindow);
            float yGradient = this.gradientHeight;
            this.context.SetSourceRGB(this.bgColor.R, this.bgColor.G, this.bgColor.B);
            // This clears only the band under the bar where the stop markers sit, so markers at
            // old positions do not remain while dragging.
            this.context.Rectangle(0, yGradient, this.gradientWidth + (this.margin * 2), this.bulletHeight + 14);
            this.context.Fill();

            // The gradient runs horizontally from the left margin to the right margin, so a stop
            // at position 0 sits at x = margin.
            LinearGradient gr = new LinearGradient(this.margin, 0, this.gradientWidth + this.margin, 0);

            foreach (GradientNode node in this.nodes)
            {
                gr.AddColorStop(node.Lerp, node.Color);
                // The marker is centred on its stop: with margin 10 and width 300, a stop at 0.5
                // starts at 10 - 5 + 150 = 155.
                float xBullet = (this.margin - this.bulletWidthOverTwo) + (node.Lerp * this.gradientWidth);
                this.context.SetSourceRGBA(node.Color.R, node.Color.G, node.Color.B, node.Color.A);
                this.context.Rectangle(xBullet, yGradient + 10, this.bulletWidth, this.bulletHeight);

                this.context.FillPreserve();
                this.context.SetSourceRGB(0, 0, 0);
                this.context.Stroke();

                // Arrow
                this.context.SetSourceRGB(0, 0, 0);
                this.context.MoveTo(xBullet, yGradient + 8);
                this.context.LineTo(xBullet + (this.bulletWidth / 2), yGradient);
                this.context.LineTo(xBullet + this.bulletWidth, yGradient + 8);
                this.context.Fill();
            }

            // The bar is filled after the marker loop, once every node has been added as a color
            // stop.
            this.context.Rectangle(this.margin, 0, this.gradientWidth, this.gradientHeight);
            this.context.SetSource(gr);
            this.context.Fill();

            this.context.GetTarget().Dispose();
            this.context.Dispose();
        }

        /// <summary>
        /// Handles the button press event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The event triggered.</param>
        protected override bool OnButtonPressEvent(Gdk.EventButton evnt)
        {
            foreach (GradientNode node in this.nodes)
            {
                // This hit box matches the marker rectangle drawn in UpdateAndDraw; if the drawing
                // changes, this must change with it.
                if (this.RectangleContains(new Rectangle(this.margin + (this.gradientWidth * node.Lerp) - this.bulletWidthOverTwo, this.gradientHeight + 10, this.bulletWidth, this.bulletHeight), new Point((int)evnt.X, (int)evnt.Y)))
                {
                    // A first click on a marker selects it for dragging; a second click on the
                    // already selected marker opens the color dialog.
                    if (this.selectedNode == node)
                    {
                        this.ChangeColorPanel();
                    }
                    else
                    {
                        this.selectedNode = node;
                    }

                    break;
                }
            }

            return base.OnButtonPressEvent(evnt);
        }

        /// <summary>
        /// Handles the button release event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The event triggered.</param>
        protected override bool OnButtonReleaseEvent(Gdk.EventButton evnt)
        {
            // Right button: with a stop selected it shows the Color/Delete menu, otherwise a menu
            // to add a stop where the click happened.
            if (evnt.Button == 3)
            {
                if (this.selectedNode != null)
                {
                    // The stop menu is built only once and reused; its handlers act on whatever
                    // node is selected when an item is picked.
                    if (this.contextMenu == null)
                    {
                        this.contextMenu = new Gtk.Menu();
                        Gtk.MenuItem changeColor = new Gtk.MenuItem("Color");
                        changeColor.Activated += (s, e) =>
                        {
                            this.ChangeColorPanel();
                        };

                        Gtk.MenuItem deleteNode = new Gtk.MenuItem("Delete");
                        deleteNode.Activated += (s, e) =>
                        {
                            this.DeleteSelectBullet();
                        };

                        this.contextMenu.Add(changeColor);
                        this.contextMenu.Add(deleteNode);
                        this.contextMenu.ShowAll();
                    }

                    this.contextMenu.Popup();
                }
                else
                {
                    // The add menu is rebuilt on each click, because its handler keeps the x of
                    // this click.
                    this.plusMenu = new Gtk.Menu();
                    Gtk.MenuItem addNode = new Gtk.MenuItem("Add");

                    // The click x is clamped to the bar and scaled to 0..1: with margin 10 and
                    // width 300, x = 160 gives 0.5.
                    float xOffset = Clamp((float)evnt.X - this.margin, 0, this.gradientWidth) / this.gradientWidth;
                    addNode.Activated += (s, e) =>
                    {
                        Cairo.Color color = new Color(0, 0, 0);
                        color = this.GetRelativeColor(xOffset);
                        this.AddNewBullet(color, xOffset);
                    };

                    this.plusMenu.Add(addNode);
                    this.plusMenu.ShowAll();
                    this.plusMenu.Popup();
                }
            }
            else
            {
                // Any other button release ends a drag, clearing the selection and reporting the
                // new stop position.
                this.selectedNode = null;
                if (this.Changed != null)
                {
                    this.Changed(this, null);
                }
            }

            // Returning true stops the release from going on to other handlers.
            return true;
        }

        /// <summary>
        /// Handles the motion notify event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The event triggered.</param>
        protected override bool OnMotionNotifyEvent(Gdk.EventMotion evnt)
        {
            if (this.selectedNode != null)
            {
                // While a node is selected, the pointer drags it; its position is clamped to 0..1
                // and nodes are not reordered.
                this.selectedNode.Lerp = Clamp((float)evnt.X - this.margin, 0, this.gradientWidth) / this.gradientWidth;
                this.UpdateAndDraw();
            }

            return base.OnMotionNotifyEvent(evnt);
        }

        /// <summary>
        /// Changes the color panel.
        /// </summary>
        private void ChangeColorPanel()
        {
            Gtk.ColorSelectionDialog colorChooser = new Gtk.ColorSelectionDialog("Select color");
            colorChooser.ColorSelection.HasOpacityControl = true;
            // GDK colors use 16-bit channels, so 1.0 maps to 65535.
            colorChooser.ColorSelection.CurrentColor = ConvertFromCairoToGdk(this.selectedNode.Color);
            colorChooser.ColorSelection.CurrentAlpha = (ushort)(this.selectedNode.Color.A * ushort.MaxValue);
            colorChooser.WindowPosition = Gtk.WindowPosition.CenterAlways;
            colorChooser.Response += (s, o) =>
            {
                if (o.ResponseId == Gtk.ResponseType.Ok)
                {
                    this.selectedNode.Color = ConvertFromGdkToCairo(colorChooser.ColorSelection.CurrentColor, colorChooser.ColorSelection.CurrentAlpha);
                }
            };

            // Run blocks until the dialog closes; the Response handler has already stored the
            // color on OK before Destroy runs.
            colorChooser.Run();
            colorChooser.Destroy();

            // The selection is cleared whether the dialog was accepted or cancelled.
            this.selectedNode = null;

            this.UpdateAndDraw();

            if (this.Changed != null)
            {
                this.Changed(this, null);
            }
        }

        /// <summary>
        /// Adds the new bullet.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="XOffset">X offset.</param>
        private void AddNewBullet(Color color, float XOffset)
        {
            this.nodes.Add(new GradientNode()
            {
                Color = color,
                Lerp = XOffset
            });

            this.UpdateAndDraw();

            if (this.Changed != null)
            {
                this.Changed(this, null);
            }
        }

        /// <summary>
        /// Deletes the select bullet.
        /// </summary>
        private void DeleteSelectBullet()
        {
            // At least one stop is kept: when only one is left the delete does nothing except
            // clear the selection.
            if (this.nodes.Count < 2)
            {
                this.selectedNode = null;
                return;
            }

            if (this.selectedNode != null)
            {
                this.nodes.Remove(this.selectedNode);
                this.selectedNode = null;
                this.UpdateAndDraw();

                if (this.Changed != null)
                {
                    this.Changed(this, null);
                }
            }
        }

        /// <summary>
        /// Rectangles the contains.
        /// </summary>
        /// <returns><c>true</c>, if contains was rectangled, <c>false</c> otherwise.</returns>
        /// <param name="rectangle">Rectangle.</param>
        /// <param name="point">Point.</param>
        private bool RectangleContains(Rectangle rectangle, Point point)
        {
            // Edges count as inside, so a point on the border is a hit.
            if (rectangle.X <= point.X && rectangle.X + rectangle.Width >= point.X && rectangle.Y <= point.Y && rectangle.Y + rectangle.Height >= point.Y)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Restricts a value to be within a specified range.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimium value.</param>
        /// <param name="max">The maximium value.</param>
        /// <returns>The clamped value.</returns>
        public static float Clamp(float value, float min, float max)
        {
            // If min is greater than max, min wins because it is applied last.
            value = (value > max) ? max : value;
            value = (value < min) ? min : value;
            return value;
        }

        /// <summary>
        /// Converts from gdk to cairo.
        /// </summary>
        /// <returns>The Cairo colour.</returns>
        /// <param name="color">Color.</param>
        /// <param name="alpha">Alpha.</param>
        public static Color ConvertFromGdkToCairo(Gdk.Color color, double alpha)
        {
            // Alpha is expected in the dialog's 0..65535 range, the same as the color channels.
            return new Color(color.Red / (double)ushort.MaxValue, color.Green / (double)ushort.MaxValue, color.Blue / (double)ushort.MaxValue, alpha / ushort.MaxValue);
        }

        /// <summary>
        /// Converts from cairo to gdk.
        /// </summary>
        /// <returns>The GDK colour.</returns>
        /// <param name="cairoColor">Cairo color.</param>
        public static Gdk.Color ConvertFromCairoToGdk(Color cairoColor)
        {
            return new Gdk.Color()
            {
                Blue = (ushort)(cairoColor.B * ushort.MaxValue),
                Red = (ushort)(cairoColor.R * ushort.MaxValue),
                Green = (ushort)(cairoColor.G * ushort.MaxValue)
            };
        }

        /// <summary>
        /// Converts from cairo to wave.
        /// </summary>
        /// <returns>The engine colour.</returns>
        /// <param name="cairoColor">Cairo color.</param>
        private static WaveEngine.Common.Graphics.Color ConvertFromCairoToWave(Color cairoColor)
        {
            // Cairo channels lie in 0..1; the float constructor of the engine color is used for
            // them.
            return new WaveEngine.Common.Graphics.Color((float)cairoColor.R, (float)cairoColor.G, (float)cairoColor.B, (float)cairoColor.A);
        }

        /// <summary>
        /// Converts from wave to cairo.
        /// </summary>
        /// <returns>The Cairo colour.</returns>
        /// <param name="waveColor">Wave color.</param>
        private static Color ConvertFromWaveToCairo(WaveEngine.Common.Graphics.Color waveColor)
        {
            // Engine channels are divided by 255 to reach Cairo's 0..1 range.
            return new Color(waveColor.R / 255f, waveColor.G / 255f, waveColor.B / 255f, waveColor.A / 255f);
        }

        /// <summary>
        /// Gets the color relative to the gradient.
        /// </summary>
        /// <returns>The relative color.</returns>
        /// <param name="xoffset">Xoffset.</param>
        private Color GetRelativeColor(float xoffset)
        {
            var orderedNodes = this.nodes.OrderBy(o => o.Lerp).ToList();
            // The search starts at the two end stops and narrows to the closest stop on each side
            // of xoffset.
            var prevNode = orderedNodes[0];
            var nextNode = orderedNodes[orderedNodes.Count - 1];

            foreach (var node in orderedNodes)
            {
                if (node.Lerp < xoffset && node.Lerp > prevNode.Lerp)
                {
                    prevNode = node;
                }

                if (node.Lerp > xoffset && node.Lerp < nextNode.Lerp)
                {
                    nextNode = node;
                }
            }

            // Linear interpolation: between black at 0 and white at 1, xoffset 0.25 gives 0.25 on
            // each channel. When both neighbours share a position, that neighbour's color is used.
            if (nextNode.Lerp == prevNode.Lerp)
            {
                return prevNode.Color;
            }

            return new Color
            {
                R = (float)(((xoffset - prevNode.Lerp) * (nextNode.Color.R - prevNode.Color.R) / (nextNode.Lerp - prevNode.Lerp)) + prevNode.Color.R),
                G = (float)(((xoffset - prevNode.Lerp) * (nextNode.Color.G - prevNode.Color.G) / (nextNode.Lerp - prevNode.Lerp)) + prevNode.Color.G),
                B = (float)(((xoffset - prevNode.Lerp) * (nextNode.Color.B - prevNode.Color.B) / (nextNode.Lerp - prevNode.Lerp)) + prevNode.Color.B),
                A = (float)(((xoffset - prevNode.Lerp) * (nextNode.Color.A - prevNode.Color.A) / (nextNode.Lerp - prevNode.Lerp)) + prevNode.Color.A),
            };
        }

        /// <summary>
        /// Prints the colors.
        /// </summary>
        /// <param name="colors">Colors.</param>
        private static void PrintColors(List<WaveEngine.Common.Graphics.Color> colors)
        {
            // All colors are joined with no separator into a single console line.
            string colorstring = string.Empty;
            foreach (WaveEngine.Common.Graphics.Color color in colors)
            {
                colorstring += string.Format("Color: R{0} G{1} B{2} A{3}", color.R, color.G, color.B, color.A);
            }

            Console.WriteLine(colorstring);
        }
        #endregion

        /// <summary>
        /// Gradient node.
        /// </summary>
        private class GradientNode
        {
            /// <summary>
            /// The lerp.
            /// </summary>
            public float Lerp;

            /// <summary>
            /// The color.
            /// </summary>
            public Color Color;
        }
    }
}
