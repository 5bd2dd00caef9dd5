/*
 * Draws a frame-based timeline on a canvas: second ticks, a shaded selection between two draggable
 * selectors, a red current-frame line and green keyframe lines with draggable bullets. Frames map
 * to pixels by frame * ticksArea.Width / numberOfFrames + Padding, and GetFrameFromPositionX
 * reverses this. Both rely on ticksArea, which is recomputed at the start of each expose.
 * Selection changes coming from the property, selector drags or the spin buttons all go through
 * UpdateSelectionRange, which syncs the entries and the length label and raises
 * SelectionRangeChanged. Keyframes are kept as event-to-bullet pairs, and right-click menus add,
 * rename or remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Gtk;
using WaveEditor.GTK.Controls.Drawables;
using WaveEditor.GTK.Controls.Extensions;
using WaveEditor.GTK.Controls.Models;
using Rectangle = Cairo.Rectangle;

namespace WaveEditor.GTK.Controls
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class TimeLineControl : Gtk.Bin
    {
        /// <summary>
        /// Raised by UpdateSelectionRange on every selection update, including ones that come from
        /// the entries and from dragging.
        /// </summary>
        public event EventHandler<Range<float>> SelectionRangeChanged;

        private readonly SelectorDrawable leftRangeDrawable;
        private readonly SelectorDrawable rightRangeDrawable;

        /// <summary>
        /// Pixel x of frame 0. GetTicksPaintArea trims 60 (twice this) from the width so both sides
        /// get equal margins.
        /// </summary>
        private const int Padding = 30;
        /// <summary>
        /// Each labelled slot is split by 4 short ticks (i = 1..4).
        /// </summary>
        private const int NumberOfLevel2Slots = 5;

        private const double Level1LineWidth = 1.5;
        private const double Level2LineWidth = 1.0;
        private const double CurrentFrameLineWidth = 5.0;
        private const double KeyFrameLineWidth = 2.0;

        /// <summary>
        /// Height of the top strip kept for the pickers; the ticks band starts below it.
        /// </summary>
        private const double PickerHeight = 12;
        private const double PickerWidth = 8;

        /// <summary>
        /// Smallest pixel width of a labelled slot. The slot count is min(width / 32, seconds).
        /// </summary>
        private const double MinSlotSize = 32.0;

        /// <summary>
        /// Gates the right-click "Add keyframe" menu; the constructor sets it to true.
        /// </summary>
        public bool KeyframeEnabled;
        /// <summary>
        /// When true, positions map to frames truncated to whole numbers.
        /// </summary>
        public bool SnapFrames;

        /// <summary>
        /// True while UpdateSelectionRange runs, so the Changed events it causes by writing the
        /// entries are ignored by EntryRangeChanged.
        /// </summary>
        private bool isUpdating;

        private float numberOfFrames;

        private readonly Dictionary<KeyFrameEvent, BulletPickerDrawable> keyFramesDictionary;

        private float? currentFrame;

        private float fps;

        private Range<float> selectionRange;

        /// <summary>
        /// Frame/pixel conversions use this rectangle's width, so they follow the size of the last
        /// paint.
        /// </summary>
        private Rectangle ticksArea;

        /// <summary>
        /// Build runs first because the selectors are added to timelineCanvas, which Build creates.
        /// </summary>
        public TimeLineControl()
        {
            keyFramesDictionary = new Dictionary<KeyFrameEvent, BulletPickerDrawable>();
            Build();

            leftRangeDrawable = new SelectorDrawable();
            rightRangeDrawable = new SelectorDrawable { SelectorSide = SelectorDrawable.SelectorPosition.Right };

            timelineCanvas.AddObject(leftRangeDrawable);
            timelineCanvas.AddObject(rightRangeDrawable);

            timelineCanvas.ExposeEvent += OnTimeLineCanvasExposeEvent;

            entry1.Changed += EntryRangeChanged;
            entry2.Changed += EntryRangeChanged;

            leftRangeDrawable.OnButtonReleased += OnSelectorDrawableRelease;
            leftRangeDrawable.OnDragging += OnSelectorDrawableDragging;

            rightRangeDrawable.OnDragging += OnSelectorDrawableDragging;
            rightRangeDrawable.OnButtonReleased += OnSelectorDrawableRelease;

            KeyframeEnabled = true;
        }

        private void OnSelectorDrawableRelease(object sender, Gdk.EventButton e)
        {
        }

        /// <summary>
        /// The setter also resets both spin-button ranges to 0..value.
        /// </summary>
        public float NumberOfFrames
        {
            get { return numberOfFrames; }
            set
            {
                numberOfFrames = value;

                NumberOfFramesUpdated();
            }
        }

        /// <summary>
        /// Live view of the dictionary keys, in dictionary enumeration order.
        /// </summary>
        public IEnumerable<KeyFrameEvent> KeyFrames => keyFramesDictionary.Keys;

        public float? CurrentFrame
        {
            get { return currentFrame; }
            set
            {
                currentFrame = value;

                CurrentFrameUpdated();
            }
        }

        public float Fps
        {
            get { return fps; }
            set
            {
                fps = value;

                FpsUpdated();
            }
        }

        /// <summary>
        /// Range is a reference type. The drag handler mutates the instance this getter returns and
        /// then passes it back through UpdateSelectionRange.
        /// </summary>
        public Range<float> SelectionRange
        {
            get { return selectionRange; }
            set { UpdateSelectionRange(value); }
        }

        public override void Dispose()
        {
            timelineCanvas.ExposeEvent -= OnTimeLineCanvasExposeEvent;

            entry1.Changed -= EntryRangeChanged;
            entry2.Changed -= EntryRangeChanged;

            base.Dispose();
        }

        /// <summary>
        /// Dictionary.Add throws if an equal keyframe is already present. The bullet's position is
        /// set only at draw time by DrawKeyFrames.
        /// </summary>
        public void AddKeyFrame(KeyFrameEvent keyFrame)
        {
            var bulletPicker = new BulletPickerDrawable();
            timelineCanvas.AddObject(bulletPicker);
            keyFramesDictionary.Add(keyFrame, bulletPicker);

            bulletPicker.OnDragging += OnKeyFrameDrawableDragging;
            bulletPicker.OnButtonPress += OnKeyFrameDrawableButtonPress;
            bulletPicker.OnHovered += OnKeyFrameHovered;
            bulletPicker.OnMouseLeave += OnKeyFrameMouseLeave;

            QueueDraw();
        }

        /// <summary>
        /// Does nothing for a keyframe that was never added.
        /// </summary>
        public void RemoveKeyFrame(KeyFrameEvent keyFrame)
        {
            if (keyFramesDictionary.ContainsKey(keyFrame))
            {
                var bulletPicker = keyFramesDictionary[keyFrame];
                bulletPicker.OnDragging -= OnKeyFrameDrawableDragging;
                bulletPicker.OnButtonPress -= OnKeyFrameDrawableButtonPress;
                bulletPicker.OnHovered -= OnKeyFrameHovered;
                bulletPicker.OnMouseLeave -= OnKeyFrameMouseLeave;

                keyFramesDictionary.Remove(keyFrame);
                timelineCanvas.RemoveObject(bulletPicker);
                QueueDraw();
            }
        }

        /// <summary>
        /// The base handler still runs after the menu is requested.
        /// </summary>
        protected override bool OnButtonPressEvent(Gdk.EventButton evnt)
        {
            if (KeyframeEnabled && evnt.IsRightButton())
            {
                DrawContextMenu(evnt.X);
            }

            return base.OnButtonPressEvent(evnt);
        }

        /// <summary>
        /// ticksArea is recomputed first because every drawing helper converts frames with it.
        /// Selector positions are set before painting, and the selection, current-frame and
        /// keyframe lines are painted after the ticks so they sit on top.
        /// </summary>
        private void OnTimeLineCanvasExposeEvent(object o, ExposeEventArgs args)
        {
            using (var context = Gdk.CairoHelper.Create(timelineCanvas.GdkWindow))
            {
                ticksArea = GetTicksPaintArea(new Gdk.Rectangle(0, 0, timelineCanvas.Allocation.Width, timelineCanvas.Allocation.Height));

                DrawSelectionMarks();
                DrawTicks(args.Event.Area, context);
                DrawSelection(args.Event.Area, context);

                DrawCurrentFrame(args.Event.Area, context);

                DrawKeyFrames(context);
            }
        }

        /// <summary>
        /// The dragged selector's x is turned into a frame. The left selector is clamped to [0,
        /// End] and the right one to [Start, NumberOfFrames], so they cannot cross. Example: width
        /// 240, 100 frames, x 90 gives (90 - 30) * 100 / 240 = 25.
        /// </summary>
        private void OnSelectorDrawableDragging(object sender, Gdk.EventMotion e)
        {
            var frame = GetFrameFromPositionX((sender as DrawableObject).Position.X);
            if (sender == leftRangeDrawable)
            {
                SelectionRange.Start = (float)frame.Clamp(0, selectionRange.End);
            }
            else
            {
                SelectionRange.End = (float)frame.Clamp(selectionRange.Start, NumberOfFrames);
            }

            UpdateSelectionRange(SelectionRange);
        }

        /// <summary>
        /// Right-click only. The keyframe is found by scanning for the bullet, and a default pair
        /// means no match.
        /// </summary>
        private void OnKeyFrameDrawableButtonPress(object sender, Gdk.EventButton e)
        {
            if (!e.IsRightButton())
                return;

            var drawable = sender as BulletPickerDrawable;
            if (drawable == null)
                return;

            var kvp = keyFramesDictionary.FirstOrDefault(pair => pair.Value == drawable);
            if (!kvp.Equals(default(KeyValuePair<KeyFrameEvent, BulletPickerDrawable>)))
            {
                var keyframe = kvp.Key;
                var menu = new Menu();

                var renameMenuItem = new MenuItem("Rename");
                renameMenuItem.ButtonPressEvent += (_, args) =>
                {
                    // The current label is pre-filled, and whatever the dialog returns replaces
                    // it.
                    keyframe.Label = OpenKeyframeLabelDialog("Change keyframe label", keyframe.Label);
                };

                menu.Add(renameMenuItem);

                var removeMenuItem = new MenuItem("Remove");
                removeMenuItem.ButtonPressEvent += (_, args) =>
                {
                    RemoveKeyFrame(keyframe);
                    QueueDraw();
                };

                menu.Add(removeMenuItem);
                menu.ShowAll();
                menu.Popup();

            }
        }

        /// <summary>
        /// Updates the keyframe's Frame, clamped to [0, NumberOfFrames] and truncated when
        /// SnapFrames is set. The bullet is re-placed from that frame on the next draw.
        /// </summary>
        private void OnKeyFrameDrawableDragging(object sender, Gdk.EventMotion e)
        {
            var drawable = sender as BulletPickerDrawable;
            if (drawable == null)
                return;

            var kvp = keyFramesDictionary.FirstOrDefault(pair => pair.Value == drawable);
            if (!kvp.Equals(default(KeyValuePair<KeyFrameEvent, BulletPickerDrawable>)))
            {
                var keyframe = kvp.Key;
                var frame = (float)this.GetFrameFromPositionX((sender as DrawableObject).Position.X);
                keyframe.Frame = frame.Clamp(0, NumberOfFrames);
            }
        }

        private void OnKeyFrameHovered(object sender, Gdk.EventMotion e)
        {
            var drawable = sender as BulletPickerDrawable;
            if (drawable == null)
                return;

            // Same reverse lookup as the press handler; the match's label becomes the canvas
            // tooltip.
            var kvp = keyFramesDictionary.FirstOrDefault(pair => pair.Value == drawable);
            if (!kvp.Equals(default(KeyValuePair<KeyFrameEvent, BulletPickerDrawable>)))
            {
                var keyframe = kvp.Key;

                timelineCanvas.TooltipText = keyframe.Label;
            }
        }

        private void OnKeyFrameMouseLeave(object sender, Gdk.EventMotion e)
        {
            timelineCanvas.TooltipText = null;
        }

        /// <summary>
        /// If the edited value makes start exceed end, the other value is pulled to meet it.
        /// Example: with 10–20 selected, typing start 25 gives 25–25, while typing end 5 gives 5–5.
        /// The range is then clamped to [0, numberOfFrames] and applied without rewriting the
        /// entries.
        /// </summary>
        private void EntryRangeChanged(object sender, EventArgs e)
        {
            if (isUpdating)
                return;

            var min = (float)entry1.Value;
            var max = (float)entry2.Value;

            if (min != selectionRange.Start && min > max)
            {
                max = min;
            }

            if (max != selectionRange.End && min > max)
            {
                min = max;
            }

            min = Math.Max(0, min);
            max = Math.Min(numberOfFrames, max);

            UpdateSelectionRange(new Range<float>(min, max), false);

            QueueDraw();
        }

        /// <summary>
        /// The menu is offered only when every canvas object reports DrawableState.None. The frame
        /// is computed from the click x when the item is pressed, and a frame outside
        /// 0..numberOfFrames adds nothing even though the label dialog was shown.
        /// </summary>
        private void DrawContextMenu(double pointX)
        {
            var menu = new Menu();

            if (timelineCanvas.Objects.All(o => o.State == DrawableState.None))
            {
                var addKeyFrame = new MenuItem("Add keyframe");
                addKeyFrame.ButtonPressEvent += (sender, args) =>
                {
                    var label = OpenKeyframeLabelDialog("Enter keyframe label");
                    var frame = (float)GetFrameFromPositionX(pointX);
                    if (frame >= 0 && frame <= numberOfFrames)
                    {
                        AddKeyFrame(new KeyFrameEvent { Frame = frame, Label = label });
                        QueueDraw();
                    }
                };

                menu.Add(addKeyFrame);
                menu.ShowAll();
                menu.Popup();
            }
        }

        /// <summary>
        /// Run blocks until the modal dialog closes. The entry text is read before Destroy.
        /// </summary>
        private string OpenKeyframeLabelDialog(string message, string label = null)
        {
            var dialog = new MessageDialog(Toplevel as Window, DialogFlags.Modal | DialogFlags.DestroyWithParent, MessageType.Other, ButtonsType.Ok, message);
            var vbox = dialog.VBox;
            var labelEntry = new Gtk.Entry { Text = label };

            vbox.PackEnd(labelEntry, false, true, 2);
            dialog.ShowAll();
            dialog.Run();

            var result = labelEntry.Text;

            dialog.Destroy();
            return result;
        }

        /// <summary>
        /// Also redraws when currentFrame is null, since a null comparison is false.
        /// </summary>
        private void CurrentFrameUpdated()
        {
            if (currentFrame > numberOfFrames)
                return;

            QueueDraw();
        }

        private void NumberOfFramesUpdated()
        {
            entry1.SetRange(0, numberOfFrames);
            entry2.SetRange(0, numberOfFrames);

            QueueDraw();
        }

        private void FpsUpdated()
        {
            fpsLabel.Text = $"{Fps} FPS";
            QueueDraw();
        }

        /// <summary>
        /// Bullets are re-positioned from their frames on every paint. The container area spans
        /// frame 0 to NumberOfFrames horizontally.
        /// </summary>
        private void DrawKeyFrames(Context context)
        {
            foreach (var kvp in this.keyFramesDictionary)
            {
                var keyframe = kvp.Key;
                var keyframeDrawable = kvp.Value;
                keyframeDrawable.Position = new PointD(GetFrameX(keyframe.Frame), 0);
                keyframeDrawable.ContainerArea = new Rectangle(GetFrameX(0), 0, GetFrameX(numberOfFrames) - Padding, keyframeDrawable.Size.Height);

                context.SetSourceRGBA(0.0, 1.0, 0.0, 0.5);
                DrawLineOnFrame(context, keyframe.Frame, KeyFrameLineWidth);
            }
        }

        /// <summary>
        /// Each selector's container limits how far it can be dragged. Because GetFrameX(f) -
        /// Padding = f * width / frames, the left selector's area covers frame 0 to End and the
        /// right one's covers Start to NumberOfFrames.
        /// </summary>
        private void DrawSelectionMarks()
        {
            leftRangeDrawable.Position = new PointD(GetFrameX(selectionRange.Start), (int)ticksArea.Y);
            rightRangeDrawable.Position = new PointD(GetFrameX(selectionRange.End), (int)ticksArea.Y);

            leftRangeDrawable.ContainerArea = new Rectangle(GetFrameX(0), ticksArea.Y, GetFrameX(selectionRange.End) - Padding, ticksArea.Height);
            rightRangeDrawable.ContainerArea = new Rectangle(GetFrameX(selectionRange.Start), ticksArea.Y, GetFrameX(NumberOfFrames - selectionRange.Start) - Padding, ticksArea.Height);
        }

        /// <summary>
        /// Example: width 240, 300 frames at 30 fps gives 10 s and slots = min(7.5, 10) = 7.5. Long
        /// ticks are then 32 px apart at 1.333 s steps. Index 8 lands at 286, past the end x of
        /// 270, so its short ticks are drawn up to 270 before the loop breaks. With zero frames the
        /// time is NaN and nothing is drawn.
        /// </summary>
        private void DrawTicks(Gdk.Rectangle area, Context context)
        {
            context.SetSourceColor(Colors.BasicColor.ToCairoColor());
            var seconds = GetTotalTimeSeconds(numberOfFrames);
            var slots = Math.Min(ticksArea.Width / MinSlotSize, seconds);
            double posX;
            double relPosX = 0;
            var frameX = GetFrameX(NumberOfFrames);
            for (var index = 0; index <= Math.Ceiling(slots); index++)
            {
                posX = (ticksArea.Width * (index / slots)) + Padding;
                var time = (double)seconds * index / slots;

                if (double.IsNaN(time))
                    continue;

                if (index > 0)
                {
                    var secondArea = new Rectangle((int)relPosX, ticksArea.Y, (int)(posX - relPosX), ticksArea.Height);
                    for (int i = 1; i < NumberOfLevel2Slots; i++)
                    {
                        var shortTick = (secondArea.Width * (i / (double)NumberOfLevel2Slots)) + relPosX;

                        if (shortTick > frameX)
                            break;

                        DrawTickWithLabel(context, ticksArea, shortTick, Level2LineWidth, ticksArea.Height / 1.5, -1, null);
                    }
                }

                if (posX > frameX)
                    break;

                var span = TimeSpan.FromSeconds(time);
                // Whole seconds followed by ":" and hundredths, so 1.333 s reads "1:33".
                var label = $"{(int)span.TotalSeconds}{span.ToString(@"\:ff")}";
                DrawTickWithLabel(context, ticksArea, posX, Level1LineWidth, ticksArea.Height / 2, ticksArea.Height / 2.5, label);

                relPosX = posX;
            }

            context.Stroke();
        }

        /// <summary>
        /// Uses the same mapping as GetFrameX, filled at half alpha.
        /// </summary>
        private void DrawSelection(Gdk.Rectangle area, Context context)
        {
            context.SetSourceColor(Colors.BasicColor.ToCairoColor().WithAlpha(0.5));
            var startPoint = selectionRange.Start * ticksArea.Width / numberOfFrames + Padding;
            var endPoint = selectionRange.End * ticksArea.Width / numberOfFrames + Padding;

            var selectionArea = new Rectangle(startPoint, ticksArea.Y, endPoint - startPoint, ticksArea.Height);
            context.Rectangle(selectionArea);
            context.Fill();
        }

        private void DrawCurrentFrame(Gdk.Rectangle area, Context context)
        {
            if (!currentFrame.HasValue)
                return;

            context.SetSourceRGBA(1.0, 0.0, 0.0, 0.5);
            DrawLineOnFrame(context, CurrentFrame, CurrentFrameLineWidth);
        }

        /// <summary>
        /// Fills a band of lineWidth centred on the frame's x. frame must have a value, and
        /// DrawCurrentFrame checks HasValue before calling.
        /// </summary>
        private void DrawLineOnFrame(Context context, float? frame, double lineWidth)
        {
            var pos = frame.Value * ticksArea.Width / numberOfFrames + Padding;

            var currentFrameArea = new Rectangle(pos - lineWidth / 2, ticksArea.Y, lineWidth, ticksArea.Height);
            context.Rectangle(currentFrameArea);
            context.Fill();
        }

        /// <summary>
        /// Example: width 240, 100 frames, frame 25 gives 25 * 240 / 100 + 30 = 90.
        /// </summary>
        private double GetFrameX(float frame)
        {
            return (frame) * ticksArea.Width / numberOfFrames + Padding;
        }


        /// <summary>
        /// Adds a vertical line from the band's bottom up to lineHeight below its top, plus
        /// optional text, to the path only. DrawTicks strokes everything at the end.
        /// </summary>
        private static void DrawTickWithLabel(Context context, Rectangle area, double xPosition, double lineWidth, double lineHeight, double labelYPosition, string text)
        {
            context.LineWidth = lineWidth;

            context.MoveTo(xPosition, area.Height + area.Y);
            context.LineTo(xPosition, lineHeight + area.Y);

            if (!string.IsNullOrEmpty(text))
            {
                context.MoveTo(xPosition, labelYPosition + area.Y);
                context.ShowText(text);
            }
        }

        /// <summary>
        /// Example: an allocation of 300 x 42 gives (30, 12, 240, 30).
        /// </summary>
        private static Rectangle GetTicksPaintArea(Gdk.Rectangle area)
        {
            return new Rectangle(area.X + Padding, area.Y + PickerHeight, area.Width - 60, area.Height - PickerHeight);
        }

        private float GetTotalTimeSeconds(float frames)
        {
            return frames / fps;
        }

        /// <summary>
        /// The flag is raised before the entries are written, so their Changed handlers return
        /// early. It stays set while subscribers handle the event.
        /// </summary>
        private void UpdateSelectionRange(Range<float> value, bool updateEntryValues = true)
        {
            isUpdating = true;

            selectionRange = value;
            QueueDraw();

            if (updateEntryValues)
            {
                entry1.Value = (double)SelectionRange?.Start;
                entry2.Value = (double)SelectionRange?.End;
            }

            lengthValueLabel.Text = selectionRange.Length().ToString("N2");

            SelectionRangeChanged?.Invoke(this, selectionRange);

            isUpdating = false;
        }

        /// <summary>
        /// Inverse of GetFrameX, so 90 gives 25. Snapping truncates toward zero, so 25.7 becomes
        /// 25.
        /// </summary>
        private double GetFrameFromPositionX(double currentPointX)
        {
            double value = (currentPointX - Padding) * numberOfFrames / ticksArea.Width;

            if (SnapFrames)
            {
                return (int)value;
            }

            return value; ;
        }
    }
}
