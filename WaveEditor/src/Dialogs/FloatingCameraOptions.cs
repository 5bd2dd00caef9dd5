/*
 * Shows a borderless popup that fades in with the editor's 3D camera settings and keeps it in step
 * with the user preferences service in both directions. Widget changes write near plane, far
 * plane, field of view and speed into the preferences, while camera messages from the messenger
 * service update the widgets. The refreshing flag is raised around every programmatic update so
 * the ValueChanged handlers skip writing the value straight back. The diagnostic and debug-lines
 * toggles send messages instead and keep their state in static fields, so a new instance shows the
 * last choice. The window closes itself when it loses focus, and its Destroyed handler unregisters
 * the message handlers.
 */
using System;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEngine.Common.Math;

namespace WaveEditor.Dialogs
{
    public class FloatingCameraOptions : Window
    {
        /// <summary>
        /// Remaining fade-in ticks: 20 ticks of 0.05 opacity each take the window from 0 to 1.
        /// </summary>
        int frames = 20;
        /// <summary>
        /// Window position used for the slide-in; positionY grows by one pixel per timer tick.
        /// </summary>
        int positionX;
        int positionY;
        /// <summary>
        /// Static, so the checkbox state outlives each short-lived instance and is restored by the
        /// next one.
        /// </summary>
        private static bool isDiagnostic;
        private static bool isDebugLines;
        /// <summary>
        /// True while code, not the user, sets widget values; the value handlers return early while
        /// it is set, so the preferences are not rewritten with the values they just supplied.
        /// </summary>
        private bool refreshing;

        private VBox vbox2;
        private Frame frame1;
        private Alignment GtkAlignment;
        private VBox vbox3;
        private HBox hbox5;
        private Label lDiagnostic;
        private CheckButton cDiagnostic;
        private HBox hbox6;
        private Label lDebugLines;
        private CheckButton cDebugLines;
        private HBox hbox1;
        private Label label1;
        private SpinButton sNear;
        private HBox hbox2;
        private Label label2;
        private SpinButton sFar;
        private HBox hbox7;
        private Label lFOV;
        private HScale hFOV;
        private HBox hbox8;
        private Label lSpeed;
        private HScale hSpeed;
        private Label GtkLabel2;

        public FloatingCameraOptions() : base(WindowType.Toplevel)
        {
            // Build creates the widgets and attaches their handlers, so it must run before any
            // widget is touched.
            this.Build();
            this.SetIconFromFile(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources/AppIcon.ico"));
            this.hSpeed.GrabFocus();
            // Drops the frame title label that Build created.
            this.frame1.LabelWidget = null;

            // Build has already hooked Toggled, so if the stored state differs from the unchecked
            // default the handlers fire and send the stored state again.
            this.cDiagnostic.Active = isDiagnostic;
            this.cDebugLines.Active = isDebugLines;
            this.refreshing = false;

            // About 60 ticks per second; OnTimer stops itself after 20 ticks, about 320 ms.
            GLib.Timeout.Add(16, new GLib.TimeoutHandler(OnTimer));
            // Build asks for placement at the mouse; the offset moves the window 60 px right and
            // 70 px down from there before the slide-in starts.
            this.GetPosition(out positionX, out positionY);
            positionX += 60;
            positionY += 70;
            this.Move(positionX, positionY);
            // Starts fully transparent; OnTimer fades it in.
            this.Opacity = 0;

            if (WaveEditorServices.UserPreferencesService.Loaded)
            {
                // Refresh raises refreshing, so loading the stored values does not write them
                // back.
                this.Refresh();
            }
            else
            {
                // Without loaded preferences the value handlers never write, so these defaults
                // only fill the widgets; the 45 here is degrees.
                this.sNear.Value = 0.1f;
                this.sFar.Value = 12000f;
                this.hFOV.Value = 45f;
                this.hSpeed.Value = 10f;
            }

            // Later camera changes made elsewhere arrive as these messages and update the widgets.
            WaveEditorServices.MessengerService.Register<CameraNearPlaneMessage>(this, this.OnCameraNearPlaneEvent, true);
            WaveEditorServices.MessengerService.Register<CameraFarPlaneMessage>(this, this.OnCameraFarPlaneEvent, true);
            WaveEditorServices.MessengerService.Register<CameraFOVMessage>(this, this.OnCameraFOVEvent, true);
            WaveEditorServices.MessengerService.Register<CameraSpeedMessage>(this, this.OnCameraSpeedEvent, true);
            // Unregistering on Destroyed stops the messenger from calling into widgets that no
            // longer exist.
            this.Destroyed += this.OnDestroyed;
        }

        private void OnDestroyed(object sender, EventArgs e)
        {
            WaveEditorServices.MessengerService.Unregister<CameraNearPlaneMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraFarPlaneMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraFOVMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CameraSpeedMessage>(this);
        }

        private void Refresh()
        {
            this.refreshing = true;
            this.sNear.Value = WaveEditorServices.UserPreferencesService.Camera3dNearPlane;
            this.sFar.Value = WaveEditorServices.UserPreferencesService.Camera3dFarPlane;
            // The preferences keep the FOV in radians and the slider shows degrees: 0.7854 rad
            // appears as 45.
            this.hFOV.Value = MathHelper.ToDegrees(WaveEditorServices.UserPreferencesService.Camera3dFOV);
            this.hSpeed.Value = WaveEditorServices.UserPreferencesService.Camera3dSpeed;
            this.refreshing = false;
        }

        private void OnCameraNearPlaneEvent(CameraNearPlaneMessage message)
        {
            // Runs the widget update on the GTK main loop, where widget changes belong, with
            // refreshing set so OnSNearValueChanged does not write the value back.
            Application.Invoke((a, b) =>
            {
                this.refreshing = true;
                this.sNear.Value = message.NearPlane;
                this.refreshing = false;
            });
        }

        private void OnCameraFarPlaneEvent(CameraFarPlaneMessage message)
        {
            // Same pattern for the far plane, guarding OnSFarValueChanged.
            Application.Invoke((a, b) =>
            {
                this.refreshing = true;
                this.sFar.Value = message.FarPlane;
                this.refreshing = false;
            });
        }

        private void OnCameraFOVEvent(CameraFOVMessage message)
        {
            Application.Invoke((a, b) =>
            {
                this.refreshing = true;
                // Converted to degrees for the slider; refreshing keeps OnHFOVValueChanged from
                // converting it back and storing it again.
                float fov = MathHelper.ToDegrees(message.FieldOfView);
                this.hFOV.Value = fov;
                this.refreshing = false;
            });
        }

        private void OnCameraSpeedEvent(CameraSpeedMessage message)
        {
            Application.Invoke((a, b) =>
            {
                this.refreshing = true;
                // Same pattern for the speed slider, guarding OnHSpeedValueChanged.
                this.hSpeed.Value = message.Speed;
                this.refreshing = false;
            });
        }

        private bool OnTimer()
        {
            // On each tick while frames remain, opacity rises by 0.05 and the window moves one
            // pixel down.
            if (frames > 0)
            {
                this.Opacity += 0.05f;
                frames--;
                // Post-increment: the window moves to the current Y, then Y advances, so over 20
                // ticks it goes from 70 to 89 px below its start.
                this.Move(positionX, positionY++);

                // Returning true keeps the timeout; after the last tick, false removes it.
                return true;
            }

            return false;
        }

        protected void OnFocusOutEvent(object o, EventArgs e)
        {
            // Losing focus closes the popup for good; Destroy raises Destroyed, which runs
            // OnDestroyed.
            this.Hide();
            this.Destroy();
        }

        protected void OnCDiagnosticToggled(object sender, EventArgs e)
        {
            // Skipped during programmatic updates so no message goes out for them.
            if (this.refreshing)
            {
                return;
            }

            CheckButton checkButton = sender as CheckButton;

            // Stored in the static field first so the next instance opens with this state, then
            // announced to listeners.
            isDiagnostic = checkButton.Active;
            WaveEditorServices.MessengerService.Send(new DiagnosticMessage(checkButton.Active));
        }

        protected void OnCDebugLinesToggled(object sender, EventArgs e)
        {
            CheckButton checkButton = sender as CheckButton;

            // Stores the new state for later instances and tells listeners through the messenger.
            isDebugLines = checkButton.Active;
            WaveEditorServices.MessengerService.Send(new DebugLinesMessage(checkButton.Active));
        }

        protected void OnSNearValueChanged(object sender, EventArgs e)
        {
            if (this.refreshing)
            {
                return;
            }
            
            // Without loaded preferences the change stays in the widget only.
            if (WaveEditorServices.UserPreferencesService.Loaded)
            {
                // SpinButton values are doubles; the preferences hold floats.
                WaveEditorServices.UserPreferencesService.Camera3dNearPlane = (float)this.sNear.Value;
            }
        }

        protected void OnSFarValueChanged(object sender, EventArgs e)
        {
            if (this.refreshing)
            {
                return;
            }
            
            if (WaveEditorServices.UserPreferencesService.Loaded)
            {
                WaveEditorServices.UserPreferencesService.Camera3dFarPlane = (float)this.sFar.Value;
            }
        }

        protected void OnHFOVValueChanged(object sender, EventArgs e)
        {
            if (this.refreshing)
            {
                return;
            }

            // Converts the slider's degrees into radians, the unit the preferences store.
            float delta = MathHelper.ToRadians((float)(sender as HScale).Value);
            // Writes only when the new value differs from the stored one by more than 0.0001 rad,
            // so a slider value that converts back to the stored radians (45 to 0.7854) is not
            // written again.
            if (WaveEditorServices.UserPreferencesService.Loaded && Math.Abs(delta - WaveEditorServices.UserPreferencesService.Camera3dFOV) > 0.0001f)
            {
                WaveEditorServices.UserPreferencesService.Camera3dFOV = delta;
            }
        }

        protected void OnHSpeedValueChanged(object sender, EventArgs e)
        {
            if (this.refreshing)
            {
                return;
            }

            float delta = (float)(sender as HScale).Value;
            // Same 0.0001 threshold as the FOV handler, here in speed units and with no
            // conversion.
            if (WaveEditorServices.UserPreferencesService.Loaded && Math.Abs(delta - WaveEditorServices.UserPreferencesService.Camera3dSpeed) > 0.0001f)
            {
                WaveEditorServices.UserPreferencesService.Camera3dSpeed = delta;
            }
        }

        protected virtual void Build()
        {
            this.WidthRequest = 350;
            this.Name = "WaveEditor.Dialogs.FloatingCameraOptions";
            this.Title = Mono.Unix.Catalog.GetString("FloatingCameraOptions");
            // Placed at the mouse pointer; the constructor then offsets it.
            this.WindowPosition = WindowPosition.Mouse;
            this.Resizable = false;
            this.AllowGrow = false;
            // No title bar or border; the window is closed by losing focus rather than by a close
            // button.
            this.Decorated = false;

            this.vbox2 = new VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.frame1 = new Frame();
            this.frame1.Name = "frame1";
            this.frame1.ShadowType = ShadowType.Out;

            // The alignment fills the frame and indents its content by 12 px.
            this.GtkAlignment = new Alignment(0f, 0f, 1f, 1f);
            this.GtkAlignment.Name = "GtkAlignment";
            this.GtkAlignment.LeftPadding = 12;

            this.vbox3 = new VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            this.vbox3.BorderWidth = 6;

            // Diagnostic row
            this.hbox5 = new HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;

            this.lDiagnostic = new Label();
            // Each row label is 80 px wide and right-aligned, so the controls in the second column
            // line up.
            this.lDiagnostic.WidthRequest = 80;
            this.lDiagnostic.Name = "lDiagnostic";
            this.lDiagnostic.Xalign = 1f;
            this.lDiagnostic.LabelProp = Mono.Unix.Catalog.GetString("Diagnostic");
            this.hbox5.Add(this.lDiagnostic);
            Box.BoxChild diagnosticLabelChild = (Box.BoxChild)this.hbox5[this.lDiagnostic];
            // The Position values fix the order inside each box: label 0 and control 1 within a
            // row, rows 0 to 5 within vbox3.
            diagnosticLabelChild.Position = 0;
            diagnosticLabelChild.Expand = false;
            diagnosticLabelChild.Fill = false;

            this.cDiagnostic = new CheckButton();
            this.cDiagnostic.CanFocus = true;
            this.cDiagnostic.Name = "cDiagnostic";
            this.cDiagnostic.Label = string.Empty;
            this.cDiagnostic.DrawIndicator = true;
            this.cDiagnostic.UseUnderline = true;
            this.hbox5.Add(this.cDiagnostic);
            ((Box.BoxChild)this.hbox5[this.cDiagnostic]).Position = 1;

            this.vbox3.Add(this.hbox5);
            Box.BoxChild diagnosticRowChild = (Box.BoxChild)this.vbox3[this.hbox5];
            diagnosticRowChild.Position = 0;
            diagnosticRowChild.Expand = false;
            diagnosticRowChild.Fill = false;

            // Debug lines row
            this.hbox6 = new HBox();
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;

            this.lDebugLines = new Label();
            this.lDebugLines.WidthRequest = 80;
            this.lDebugLines.Name = "lDebugLines";
            this.lDebugLines.Xalign = 1f;
            this.lDebugLines.LabelProp = Mono.Unix.Catalog.GetString("DebugLines");
            this.hbox6.Add(this.lDebugLines);
            Box.BoxChild debugLinesLabelChild = (Box.BoxChild)this.hbox6[this.lDebugLines];
            debugLinesLabelChild.Position = 0;
            debugLinesLabelChild.Expand = false;
            debugLinesLabelChild.Fill = false;

            this.cDebugLines = new CheckButton();
            this.cDebugLines.CanFocus = true;
            this.cDebugLines.Name = "cDebugLines";
            this.cDebugLines.Label = string.Empty;
            this.cDebugLines.DrawIndicator = true;
            this.cDebugLines.UseUnderline = true;
            this.hbox6.Add(this.cDebugLines);
            ((Box.BoxChild)this.hbox6[this.cDebugLines]).Position = 1;

            this.vbox3.Add(this.hbox6);
            Box.BoxChild debugLinesRowChild = (Box.BoxChild)this.vbox3[this.hbox6];
            debugLinesRowChild.Position = 1;
            debugLinesRowChild.Expand = false;
            debugLinesRowChild.Fill = false;

            // Near plane row
            this.hbox1 = new HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.label1 = new Label();
            this.label1.WidthRequest = 80;
            this.label1.Name = "label1";
            this.label1.Xalign = 1f;
            this.label1.LabelProp = Mono.Unix.Catalog.GetString("NearPlane");
            this.hbox1.Add(this.label1);
            Box.BoxChild nearLabelChild = (Box.BoxChild)this.hbox1[this.label1];
            nearLabelChild.Position = 0;
            nearLabelChild.Expand = false;
            nearLabelChild.Fill = false;

            // Near plane: 0.01 to 100000 in steps of 0.1, shown with two decimals; the constructor
            // overwrites the 0.01 start value.
            this.sNear = new SpinButton(0.01, 100000, 0.1);
            this.sNear.CanFocus = true;
            this.sNear.Name = "sNear";
            this.sNear.Adjustment.PageIncrement = 10;
            this.sNear.ClimbRate = 1;
            this.sNear.Digits = 2;
            this.sNear.Numeric = true;
            this.sNear.Value = 0.01;
            this.hbox1.Add(this.sNear);
            Box.BoxChild nearSpinChild = (Box.BoxChild)this.hbox1[this.sNear];
            nearSpinChild.Position = 1;
            nearSpinChild.Expand = false;
            nearSpinChild.Fill = false;

            this.vbox3.Add(this.hbox1);
            Box.BoxChild nearRowChild = (Box.BoxChild)this.vbox3[this.hbox1];
            nearRowChild.Position = 2;
            nearRowChild.Expand = false;
            nearRowChild.Fill = false;

            // Far plane row
            this.hbox2 = new HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;

            this.label2 = new Label();
            this.label2.WidthRequest = 80;
            this.label2.Name = "label2";
            this.label2.Xalign = 1f;
            this.label2.LabelProp = Mono.Unix.Catalog.GetString("FarPlane");
            this.hbox2.Add(this.label2);
            Box.BoxChild farLabelChild = (Box.BoxChild)this.hbox2[this.label2];
            farLabelChild.Position = 0;
            farLabelChild.Expand = false;
            farLabelChild.Fill = false;

            // Far plane: 0.2 to 100000 in steps of 1, two decimals; its 0.2 start value is also
            // overwritten by the constructor.
            this.sFar = new SpinButton(0.2, 100000, 1);
            this.sFar.CanFocus = true;
            this.sFar.Name = "sFar";
            this.sFar.Adjustment.PageIncrement = 10;
            this.sFar.ClimbRate = 1;
            this.sFar.Digits = 2;
            this.sFar.Numeric = true;
            this.sFar.Value = 0.2;
            this.hbox2.Add(this.sFar);
            Box.BoxChild farSpinChild = (Box.BoxChild)this.hbox2[this.sFar];
            farSpinChild.Position = 1;
            farSpinChild.Expand = false;
            farSpinChild.Fill = false;

            this.vbox3.Add(this.hbox2);
            Box.BoxChild farRowChild = (Box.BoxChild)this.vbox3[this.hbox2];
            farRowChild.Position = 3;
            farRowChild.Expand = false;
            farRowChild.Fill = false;

            // Field of view row
            this.hbox7 = new HBox();
            this.hbox7.Name = "hbox7";
            this.hbox7.Spacing = 6;

            this.lFOV = new Label();
            this.lFOV.WidthRequest = 80;
            this.lFOV.Name = "lFOV";
            this.lFOV.Xalign = 1f;
            this.lFOV.LabelProp = Mono.Unix.Catalog.GetString("FOV");
            this.hbox7.Add(this.lFOV);
            Box.BoxChild fovLabelChild = (Box.BoxChild)this.hbox7[this.lFOV];
            fovLabelChild.Position = 0;
            fovLabelChild.Expand = false;
            fovLabelChild.Fill = false;

            // A null adjustment lets GTK create one, whose bounds are then set: 1 to 179 degrees,
            // shown as whole numbers.
            this.hFOV = new HScale((Adjustment)null);
            this.hFOV.CanFocus = true;
            this.hFOV.Name = "hFOV";
            this.hFOV.Adjustment.Lower = 1;
            this.hFOV.Adjustment.Upper = 179;
            this.hFOV.Adjustment.PageIncrement = 10;
            this.hFOV.Adjustment.StepIncrement = 1;
            this.hFOV.DrawValue = true;
            this.hFOV.Digits = 0;
            this.hFOV.ValuePos = PositionType.Left;
            this.hbox7.Add(this.hFOV);
            ((Box.BoxChild)this.hbox7[this.hFOV]).Position = 1;

            this.vbox3.Add(this.hbox7);
            Box.BoxChild fovRowChild = (Box.BoxChild)this.vbox3[this.hbox7];
            fovRowChild.Position = 4;
            fovRowChild.Expand = false;
            fovRowChild.Fill = false;

            // Speed row
            this.hbox8 = new HBox();
            this.hbox8.Name = "hbox8";
            this.hbox8.Spacing = 6;

            this.lSpeed = new Label();
            this.lSpeed.WidthRequest = 80;
            this.lSpeed.Name = "lSpeed";
            this.lSpeed.Xalign = 1f;
            this.lSpeed.LabelProp = Mono.Unix.Catalog.GetString("Speed");
            this.hbox8.Add(this.lSpeed);
            Box.BoxChild speedLabelChild = (Box.BoxChild)this.hbox8[this.lSpeed];
            speedLabelChild.Position = 0;
            speedLabelChild.Expand = false;
            speedLabelChild.Fill = false;

            // Speed slider: 0.1 to 100 with two decimals, step 1 and page 10.
            this.hSpeed = new HScale((Adjustment)null);
            this.hSpeed.CanFocus = true;
            this.hSpeed.Name = "hSpeed";
            this.hSpeed.Adjustment.Lower = 0.1;
            this.hSpeed.Adjustment.Upper = 100;
            this.hSpeed.Adjustment.PageIncrement = 10;
            this.hSpeed.Adjustment.StepIncrement = 1;
            this.hSpeed.DrawValue = true;
            this.hSpeed.Digits = 2;
            this.hSpeed.ValuePos = PositionType.Left;
            this.hbox8.Add(this.hSpeed);
            ((Box.BoxChild)this.hbox8[this.hSpeed]).Position = 1;

            this.vbox3.Add(this.hbox8);
            Box.BoxChild speedRowChild = (Box.BoxChild)this.vbox3[this.hbox8];
            speedRowChild.Position = 5;
            speedRowChild.Expand = false;
            speedRowChild.Fill = false;

            this.GtkAlignment.Add(this.vbox3);
            this.frame1.Add(this.GtkAlignment);

            // Frame title label; the constructor removes it again by clearing LabelWidget.
            this.GtkLabel2 = new Label();
            this.GtkLabel2.Name = "GtkLabel2";
            this.GtkLabel2.LabelProp = Mono.Unix.Catalog.GetString("<b>GtkFrame</b>");
            this.GtkLabel2.UseMarkup = true;
            this.frame1.LabelWidget = this.GtkLabel2;

            this.vbox2.Add(this.frame1);
            Box.BoxChild frameChild = (Box.BoxChild)this.vbox2[this.frame1];
            frameChild.Position = 0;
            frameChild.Expand = false;
            frameChild.Fill = false;

            this.Add(this.vbox2);
            // ShowAll makes every nested widget visible; Show below shows only the window itself.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.DefaultWidth = 353;
            this.DefaultHeight = 230;
            this.Show();

            // Handlers are attached last, so the start values assigned above fire none of them,
            // while values the constructor sets after Build do.
            this.FocusOutEvent += new FocusOutEventHandler(this.OnFocusOutEvent);
            this.cDiagnostic.Toggled += new EventHandler(this.OnCDiagnosticToggled);
            this.cDebugLines.Toggled += new EventHandler(this.OnCDebugLinesToggled);
            this.sNear.ValueChanged += new EventHandler(this.OnSNearValueChanged);
            this.sFar.ValueChanged += new EventHandler(this.OnSFarValueChanged);
            this.hFOV.ValueChanged += new EventHandler(this.OnHFOVValueChanged);
            this.hSpeed.ValueChanged += new EventHandler(this.OnHSpeedValueChanged);
        }
    }
}
