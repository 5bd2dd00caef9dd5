/*
 * Hosts the game engine's rendering surface as a GTK widget inside the editor and feeds GTK input
 * into the engine's input service. Pointer buttons, motion, wheel and keys are written by hand
 * into the engine's mouse, touch and keyboard state once the engine's own input is switched off,
 * with pointer coordinates multiplied by scaleFactor. Text dropped on the widget is treated as the
 * name of a project asset, material or prefab and becomes a load message carrying the drop point.
 * Project service events are passed on to the hosted game through WaveForegroundTask or the GTK
 * main loop. Cursor change messages pick one of the cursors built in the constructor. Every
 * subscription made in the constructor is removed again in OnDestroyed.
 */
#region 'Using' Directives

using Gdk;
using Gtk;
using System;
using System.ServiceModel;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.WaveIntegration;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using Window = Gtk.Window;
using Key = Gdk.Key;
using Action = System.Action;
using Drag = Gtk.Drag;

#endregion

namespace WaveEditor.DockPanels
{
    /// <summary>
    /// The System.ComponentModel attribute lets designer toolboxes offer this widget.
    /// </summary>
    [global::System.ComponentModel.ToolboxItem(true)]
    public class Viewport : DirectXWidget
	{
		#region Fields

		/// <summary>
		/// Cached engine input service, null until the first pointer or key event fetches it from
		/// WaveServices.Input. Once it is fetched, IsEnabled is set to false, and every mouse,
		/// touch and keyboard value the engine reads from this widget is written through this
		/// field.
		/// </summary>
		private global::WaveEngine.Framework.Services.Input input;
		/// <summary>
		/// Cursors are built once in the constructor and reused by CursorChangedEvent and
		/// OnButtonReleaseEvent, so no cursor is created for each message.
		/// </summary>
		private Cursor moveCursor;
		private Cursor rotateCursor;
		private Cursor scaleCursor;
		private Cursor scaleLCursor;
		private Cursor scaleRCursor;
		private Cursor scaleUCursor;
		private Cursor scaleDCursor;
		/// <summary>
		/// Corner cursors, paired in CursorChangedEvent with the ScaleLUC, ScaleLDC, ScaleRUC and
		/// ScaleRDC message values.
		/// </summary>
		private Cursor scaleLUC;
		private Cursor scaleLDC;
		private Cursor scaleRUC;
		private Cursor scaleRDC;
		/// <summary>
		/// Pan, target and arrow cursors; the arrow is also the fallback for unknown message values
		/// and the cursor restored on every button release.
		/// </summary>
		private Cursor panCursor;
		private Cursor targetCursor;
		private Cursor arrowCursor;

		/// <summary>
		/// Values passed as the info number of each drag target; Viewport_DragDataReceived does not
		/// branch on them and checks only the data format and text.
		/// </summary>
		private enum TargetType
		{
			String,
			RootWindow
		};

        /// <summary>
        /// Accepted drag targets: two plain text targets tagged String and a root-window target
        /// tagged RootWindow. Because DestSet uses DestDefaults.All, GTK matches offered targets
        /// against this table, highlights the widget and asks for the data on drop without extra
        /// code here.
        /// </summary>
        private static TargetEntry[] target_table = new TargetEntry[] 
        {
            new TargetEntry ("STRING", 0, (uint) TargetType.String),
            new TargetEntry ("text/plain", 0, (uint) TargetType.String),
            new TargetEntry ("application/x-rootwindow-drop", 0, (uint) TargetType.RootWindow)
        };
        #endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		public Viewport()
        {
            // Size request of 524 by 393 pixels, which GTK treats as the smallest size the widget
            // asks for.
            this.WidthRequest = 524;
            this.HeightRequest = 393;
            // Focusable so that GrabFocus in OnButtonPressEvent can succeed; both key handlers
            // swallow keys while HasFocus is false.
            this.CanFocus = true;

            // Asks for every GDK event type, including motion with no button pressed, which
            // OnMotionNotifyEvent needs to keep the engine's mouse position current.
            this.AddEvents((int)Gdk.EventMask.AllEventsMask);

            // Registers the widget as a drop target for the table above, accepting copy or move
            // actions; the received data arrives in Viewport_DragDataReceived.
            Drag.DestSet(this, DestDefaults.All, target_table, DragAction.Copy | DragAction.Move);
            this.DragDataReceived += this.Viewport_DragDataReceived;

			// Each message-selectable cursor is made here once from a stock GDK cursor type.
			this.moveCursor = new Cursor(CursorType.Fleur);
			this.rotateCursor = new Cursor(CursorType.Exchange);
			this.scaleCursor = new Cursor(CursorType.DiamondCross);
			this.scaleLCursor = new Cursor(CursorType.LeftSide);
			this.scaleRCursor = new Cursor(CursorType.RightSide);
			this.scaleUCursor = new Cursor(CursorType.TopSide);
			this.scaleDCursor = new Cursor(CursorType.BottomSide);
			this.scaleLUC = new Cursor(CursorType.TopLeftCorner);
			this.scaleLDC = new Cursor(CursorType.BottomLeftCorner);
			this.scaleRUC = new Cursor(CursorType.TopRightCorner);
			this.scaleRDC = new Cursor(CursorType.BottomRightCorner);
			this.panCursor = new Cursor(CursorType.Hand1);
			this.targetCursor = new Cursor(CursorType.Target);
			this.arrowCursor = new Cursor(CursorType.Arrow);

            // Project Events
            WaveEditorServices.ProjectService.OnProjectLoading -= this.OnProjectLoading;
            // Removing the handler before adding it keeps at most one subscription of this
            // instance's delegate on each shared ProjectService event.
            WaveEditorServices.ProjectService.OnProjectLoading += this.OnProjectLoading;

            WaveEditorServices.ProjectService.OnProjectLoaded -= this.OnProjectLoaded;
            // Same remove-then-add pattern for load completion, whose handler runs LoadProject and
            // recovers from failures.
            WaveEditorServices.ProjectService.OnProjectLoaded += this.OnProjectLoaded;

            WaveEditorServices.ProjectService.OnSceneChanged -= this.OnSceneChanged;
            // Same pattern for scene changes, handled on the GTK main loop.
            WaveEditorServices.ProjectService.OnSceneChanged += this.OnSceneChanged;

            WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;
            // Same pattern for closing, whose handler clears the IO location set while loading.
            WaveEditorServices.ProjectService.OnProjectClosed += this.OnProjectClosed;

            // Messengers
            WaveEditorServices.MessengerService.Register<CursorChangedMessage>(this, (p) =>
            {
                // CursorChangedEvent marshals the cursor change onto the GTK main loop itself, so
                // this callback only forwards the message.
                this.CursorChangedEvent(p);
            }, true);

            // The handler is attached to FocusInEvent, so each time the widget gains focus the
            // keys listed in ClearKeys are reset to released.
            this.FocusInEvent += new FocusInEventHandler(this.OnFocusOut);
        }

        /// <summary>
        /// Runs on focus-in and calls ClearKeys; the event arguments are not read.
        /// </summary>
        private void OnFocusOut(object o, FocusInEventArgs args)
        {
            this.ClearKeys();
        }

		/// <summary>
		/// Raised when project closed.
		/// </summary>
		private void OnProjectClosed(object sender, EventArgs e)
		{
			// Queued through WaveForegroundTask rather than run inline; inside the queued action
			// the game closes its project first and the IO location is cleared after.
			WaveForegroundTask.Run(new Action(() =>
			{
				this.gameApp.Game.CloseProject();
				// Clearing Location undoes the temporary directory set by OnProjectLoading.
				this.gameApp.Adapter.IOManager.Location = null;
			}));
		}

		/// <summary>
		/// Raised when scene changed.
		/// </summary>
		private void OnSceneChanged(object sender, EventArgs e)
		{
			// Posted to the GTK main loop with Gtk.Application.Invoke, so ChangeScene runs later
			// on that loop and not in the code that raised the event.
			Gtk.Application.Invoke(delegate
			{
                this.gameApp.Game.ChangeScene();
			});
		}

		/// <summary>
		/// Raised when loading a project.
		/// </summary>
		private void OnProjectLoading(object sender, EventArgs e)
		{
			// Queued through WaveForegroundTask like the close handler, so the location change
			// runs as a queued action.
			WaveForegroundTask.Run(new Action(() =>
			{
				// Points the game's IO manager at the project's temporary WPK directory;
				// OnProjectClosed sets it back to null.
				this.gameApp.Adapter.IOManager.Location = WaveEditorServices.ProjectService.TempWPKDirectory;
			}));
		}

		/// <summary>
		/// Raised when a project is loaded.
		/// </summary>
		private void OnProjectLoaded(object sender, EventArgs e)
		{
            // LoadProject runs inline on the thread that raised the event. Unlike the other
            // project handlers it is neither queued nor posted.
            try
            {
			    this.gameApp.Game.LoadProject();
			}
            catch (Exception ex)
            {
                // A failed load is logged first, then reported to the user as an error prompt
                // showing the exception message.
                WaveEditorServices.LogService.PublishException(ex);
                WaveEditorServices.MessengerService.Send<UserPromptMessage>(new UserPromptMessage("Load Project error", ex.Message, UserPromptMessage.MessageType.Error));
                // Closing the project after a failure means the editor does not keep a project
                // whose game-side load threw.
                WaveEditorServices.ProjectService.CloseProject();
            }
		}

		/// <summary>
		/// Sets the cursor.
		/// </summary>
		private void CursorChangedEvent(CursorChangedMessage message)
		{
			// Setting GdkWindow.Cursor touches GDK, so the change is posted to the GTK main loop
			// instead of run in the messenger callback.
			Gtk.Application.Invoke(delegate
			{
				// Each message value selects one cached cursor. For example ScaleLUC gives the
				// top-left corner cursor and Pan gives the hand cursor.
				switch (message.NewCursor)
				{
					case CursorChangedMessage.Cursors.Move:
						this.GdkWindow.Cursor = this.moveCursor;
						break;
					case CursorChangedMessage.Cursors.Rotate:
						this.GdkWindow.Cursor = this.rotateCursor;
						break;
					case CursorChangedMessage.Cursors.Scale:
						this.GdkWindow.Cursor = this.scaleCursor;
						break;
					case CursorChangedMessage.Cursors.ScaleU:
						this.GdkWindow.Cursor = this.scaleUCursor;
						break;
					case CursorChangedMessage.Cursors.ScaleD:
						this.GdkWindow.Cursor = this.scaleDCursor;
						break;
					case CursorChangedMessage.Cursors.ScaleL:
						this.GdkWindow.Cursor = this.scaleLCursor;
						break;
					case CursorChangedMessage.Cursors.ScaleR:
						this.GdkWindow.Cursor = this.scaleRCursor;
						break;
					case CursorChangedMessage.Cursors.ScaleLUC:
						this.GdkWindow.Cursor = this.scaleLUC;
						break;
					case CursorChangedMessage.Cursors.ScaleLDC:
						this.GdkWindow.Cursor = this.scaleLDC;
						break;
					case CursorChangedMessage.Cursors.ScaleRUC:
						this.GdkWindow.Cursor = this.scaleRUC;
						break;
					case CursorChangedMessage.Cursors.ScaleRDC:
						this.GdkWindow.Cursor = this.scaleRDC;
						break;
					case CursorChangedMessage.Cursors.Pan:
						this.GdkWindow.Cursor = this.panCursor;
						break;
					case CursorChangedMessage.Cursors.Target:
						this.GdkWindow.Cursor = this.targetCursor;
						break;
					case CursorChangedMessage.Cursors.Arrow:
						this.GdkWindow.Cursor = this.arrowCursor;
						break;
					// Any value without its own case falls back to the arrow, the same as Arrow.
					default:
						this.GdkWindow.Cursor = this.arrowCursor;
						break;
				}
			});
		}

        /// <summary>
        /// Drag data received
        /// </summary>
        private void Viewport_DragDataReceived(object o, DragDataReceivedArgs e)
        {
            // Format 8 means the data comes in 8-bit units, as text does, and a negative Length is
            // how GTK reports that no data arrived. Anything else skips to the unsuccessful
            // Drag.Finish at the end.
            if (e.SelectionData.Length >= 0 && e.SelectionData.Format == 8)
            {
                // The dropped text is used as a key and looked up in assets, then materials, then
                // prefabs. The first collection containing it decides, so a key found among the
                // assets never reaches the material or prefab lookups, even if the asset turns out
                // not to be loadable.
                string response = e.SelectionData.Text;
                if (WaveEditorServices.ProjectService.CurrentProject.Assets.ContainsKey(response))
                {
                    AssetVM asset = WaveEditorServices.ProjectService.CurrentProject.Assets[response];
                    // A key can map to a null entry; such a drop loads nothing but still finishes
                    // as a success below.
                    if (asset != null)
                    {
                        // Model, sound, texture and sprite sheet assets load directly; other typed
                        // assets are skipped without any message.
                        if (asset.Model.Asset is ModelAssetModel || asset.Model.Asset is SoundModel || asset.Model.Asset is TextureModel
                            || asset.Model.Asset is SpriteSheetModel)
                        {
                            // The message is sent through UIThreadService on the UI thread. The
                            // drop point is the raw widget position from e.X and e.Y, read inside
                            // the lambda and not multiplied by scaleFactor as pointer events are.
                            WaveEditorServices.UIThreadService.Invoke(new Action(() =>
                            {
                                WaveEditorServices.MessengerService.Send<LoadAssetMessage>(new LoadAssetMessage(asset, new Vector2((float)e.X, (float)e.Y)));
                            }));
                        }
                        else if (asset.AssetType == AssetType.Generic)
                        {
                            // Custom assets
                            var assetExtension = asset.Extension.ToLowerInvariant();
                            // Generic assets load only when their extension, lowercased, is .tmx
                            // or .skel. For example ".TMX" matches after ToLowerInvariant, while
                            // ".json" loads nothing.
                            if (assetExtension == ".tmx" || assetExtension == ".skel")
                            {
                                WaveEditorServices.UIThreadService.Invoke(new Action(() =>
                                {
                                    // Same LoadAssetMessage as typed assets, carrying the asset
                                    // and the unscaled drop point.
                                    WaveEditorServices.MessengerService.Send<LoadAssetMessage>(new LoadAssetMessage(asset, new Vector2((float)e.X, (float)e.Y)));
                                }));
                            }
                        }
                    }
                }
                else if (WaveEditorServices.ProjectService.CurrentProject.Materials.ContainsKey(response))
                {
                    // Reached only when the key is not an asset; the material is sent as a
                    // LoadMaterialMessage with the drop point.
                    MaterialVM material = WaveEditorServices.ProjectService.CurrentProject.Materials[response];
                    if (material != null)
                    {
                        WaveEditorServices.UIThreadService.Invoke(new Action(() =>
                        {
                            WaveEditorServices.MessengerService.Send<LoadMaterialMessage>(new LoadMaterialMessage(material, new Vector2((float)e.X, (float)e.Y)));
                        }));
                    }
                }
                else if (WaveEditorServices.ProjectService.CurrentProject.Prefabs.ContainsKey(response))
                {
                    // Reached only when the key is neither an asset nor a material.
                    PrefabVM prefab = WaveEditorServices.ProjectService.CurrentProject.Prefabs[response];
                    if (prefab != null)
                    {
                        WaveEditorServices.UIThreadService.Invoke(new Action(() =>
                        {
                            WaveEditorServices.MessengerService.Send<LoadPrefabMessage>(new LoadPrefabMessage(prefab, new Vector2((float)e.X, (float)e.Y)));
                        }));
                    }
                }

                // Any text drop finishes as a success with delete set to false, even when the key
                // matched nothing or the asset type was not loadable.
                Drag.Finish(e.Context, true, false, e.Time);
                return;
            }

            // Non-text or empty data finishes as a failure.
            Drag.Finish(e.Context, false, false, e.Time);
        }

        /// <summary>
        /// Updates the ms and touch location.
        /// </summary>
        private void UpdateMouseAndTouchLocation(int x, int y)
		{
			// The engine input service is fetched lazily on the first pointer or key event, because it
			// may not exist yet when the widget is built. Until it is cached, button and key state
			// cannot be recorded through this field.
			if (this.input != null)
			{
				// The pointer handlers pass coordinates already multiplied by scaleFactor.
				this.input.MouseState.X = x;
			    this.input.MouseState.Y = y;

				// The pointer also acts as touch id 0, so engine code reading the touch panel sees
				// one touch while the left button is down.
				this.input.TouchPanelState.IsConnected = true;

				// While the left button is pressed, each call adds touch 0 at the current point. A
				// drag therefore reports touch 0 at each new motion position.
				if (this.input.MouseState.LeftButton == WaveEngine.Common.Input.ButtonState.Pressed)
				{
                    this.input.TouchPanelState.AddTouchLocation(0, x, y);
				}
				else if (this.input.TouchPanelState.Count > 0)
				{
					// With the left button up, the removal is attempted only when Count is above
					// zero, so motion with no button held does nothing to the touch panel.
					this.input.TouchPanelState.RemoveTouchLocation(0);
				}
			}
			else
			{
				// This branch only caches the service; the position of the event that triggered
				// the fetch is not written.
				this.input = WaveServices.Input;

				if (this.input != null)
				{
					// Once this is disabled, the engine's mouse and keyboard state comes only from
					// the values this widget writes.
					this.input.IsEnabled = false;   // Disable WaveEngine input
				}
			}
		}

		/// <summary>
		/// Button press event.
		/// </summary>
		protected override bool OnButtonPressEvent(global::Gdk.EventButton evnt)
		{
			// Button state is recorded only after input is cached. On the very first press the
			// field is still null, so that press only triggers the fetch in
			// UpdateMouseAndTouchLocation and its button is not marked pressed.
			if (this.input != null)
			{
				// GDK numbers buttons 1, 2 and 3 as left, middle and right; any other button
				// leaves the engine state unchanged.
				if (evnt.Button == 1)
				{
					this.input.MouseState.LeftButton = WaveEngine.Common.Input.ButtonState.Pressed;
				}
				else if (evnt.Button == 2)
				{
					this.input.MouseState.MiddleButton = WaveEngine.Common.Input.ButtonState.Pressed;
				}
				else if (evnt.Button == 3)
				{
					this.input.MouseState.RightButton = WaveEngine.Common.Input.ButtonState.Pressed;
				}
			}

            // The button state is set first so this call sees LeftButton pressed and adds touch 0
            // on the same event. With a scaleFactor of 2, a click at X 10.6 gives 21.2, and the
            // int cast truncates it to 21.
            this.UpdateMouseAndTouchLocation((int)(evnt.X * this.scaleFactor), (int)(evnt.Y * this.scaleFactor));
			// Clicking takes keyboard focus, which both key handlers require through HasFocus.
			GrabFocus();

			// Returns whatever the base widget returns, so the base handler still sees the press.
			return base.OnButtonPressEvent(evnt);
		}

		/// <summary>
		/// Button Release Event function.
		/// </summary>
		protected override bool OnButtonReleaseEvent(EventButton evnt)
		{
			if (this.input != null)
			{
				if (evnt.Button == 1)
				{
					// Marks the left button released, the state UpdateMouseAndTouchLocation checks
					// before removing touch 0.
					this.input.MouseState.LeftButton = WaveEngine.Common.Input.ButtonState.Release;
				}
				else if (evnt.Button == 2)
				{
					this.input.MouseState.MiddleButton = WaveEngine.Common.Input.ButtonState.Release;
				}
				else if (evnt.Button == 3)
				{
					this.input.MouseState.RightButton = WaveEngine.Common.Input.ButtonState.Release;
				}
			}

            // Updated after the release is recorded, so UpdateMouseAndTouchLocation sees the left
            // button up and removes touch 0.
            this.UpdateMouseAndTouchLocation((int)(evnt.X * this.scaleFactor), (int)(evnt.Y * this.scaleFactor));

			// Every release restores the arrow cursor, whatever cursor a message set during the
			// drag.
			this.GdkWindow.Cursor = this.arrowCursor;
			return base.OnButtonReleaseEvent(evnt);
		}

		/// <summary>
		/// Motion Notify Event function.
		/// </summary>
		protected override bool OnMotionNotifyEvent(EventMotion evnt)
		{
			// Motion only moves the mouse and, while the left button is held, touch 0; it reads no
			// button state from the event.
			UpdateMouseAndTouchLocation((int)(evnt.X * this.scaleFactor), (int)(evnt.Y * this.scaleFactor));

			return base.OnMotionNotifyEvent(evnt);
		}

		/// <summary>
		/// OnScrollEvent event function.
		/// </summary>
		protected override bool OnScrollEvent(EventScroll evnt)
		{
			// The wheel is written through WaveServices.Input directly, not the cached field, and
			// is a running count. Each notch up adds one and each notch down subtracts one, so
			// three notches up then one down leave it two higher. Left and right scrolls change
			// nothing.
			if (evnt.Direction == ScrollDirection.Up)
			{
                WaveServices.Input.MouseState.Wheel++;
			}
			else if (evnt.Direction == ScrollDirection.Down)
			{
                WaveServices.Input.MouseState.Wheel--;
			}

			// The base widget still receives the scroll after the wheel count changes.
			return base.OnScrollEvent(evnt);
		}

		/// <summary>
		/// KeyPress event function.
		/// </summary>
		protected override bool OnKeyPressEvent(EventKey evnt)
		{
            // Without focus the key is reported as handled and nothing is recorded.
            if (!this.HasFocus)
            {
                return true;
            }

            // Same lazy fetch as in UpdateMouseAndTouchLocation. If the service is still missing,
            // the key is swallowed without being recorded.
            if (this.input == null)
            {
                this.input = WaveServices.Input;
                if (this.input == null)
                {
                    return true;
                }

                // Disabled here as well, because a key event can be the first event to cache the
                // service.
                this.input.IsEnabled = false;   // Disable WaveEngine input
            }

            // eventHandled is true for every key, mapped or not, so the handler reports the key as
            // handled and GTK does not pass it on.
            bool eventHandled = true;
			switch (evnt.Key)
			{
				// GDK reports lowercase and uppercase letters as different keysyms depending on
				// Shift or Caps Lock. Both cases set the same engine key, so pressing with Shift
				// and releasing without it still releases that key.
				case Key.a:
					this.input.KeyboardState.A = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.A:
					this.input.KeyboardState.A = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.b:
					this.input.KeyboardState.B = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.B:
					this.input.KeyboardState.B = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// BackSpace maps to the engine's Back key.
				case Key.BackSpace:
					this.input.KeyboardState.Back = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.c:
					this.input.KeyboardState.C = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.C:
					this.input.KeyboardState.C = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Shift_Lock, the Caps Lock keysym, maps to CapitalLock.
				case Key.Shift_Lock:
					this.input.KeyboardState.CapitalLock = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Cancel:
					this.input.KeyboardState.Cancel = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.d:
					this.input.KeyboardState.D = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.D:
					this.input.KeyboardState.D = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Key_0 to Key_9 are the main-row digits; keypad digits use other keysyms and are
				// not in this switch.
				case Key.Key_0:
					this.input.KeyboardState.Number0 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_1:
					this.input.KeyboardState.Number1 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_2:
					this.input.KeyboardState.Number2 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_3:
					this.input.KeyboardState.Number3 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_4:
					this.input.KeyboardState.Number4 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_5:
					this.input.KeyboardState.Number5 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_6:
					this.input.KeyboardState.Number6 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_7:
					this.input.KeyboardState.Number7 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_8:
					this.input.KeyboardState.Number8 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Key_9:
					this.input.KeyboardState.Number9 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Delete:
					this.input.KeyboardState.Delete = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Arrow keys map one to one to the engine's direction keys.
				case Key.Down:
					this.input.KeyboardState.Down = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.e:
					this.input.KeyboardState.E = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.E:
					this.input.KeyboardState.E = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Return maps to the engine's Enter; the keypad Enter has its own keysym and is
				// not listed.
				case Key.Return:
					this.input.KeyboardState.Enter = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Escape:
					this.input.KeyboardState.Escape = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Execute:
					this.input.KeyboardState.Execute = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.f:
					this.input.KeyboardState.F = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F:
					this.input.KeyboardState.F = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// The F keys each set their own engine key, F1 through F12.
				case Key.F1:
					this.input.KeyboardState.F1 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F10:
					this.input.KeyboardState.F10 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F11:
					this.input.KeyboardState.F11 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F12:
					this.input.KeyboardState.F12 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F2:
					this.input.KeyboardState.F2 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F3:
					this.input.KeyboardState.F3 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F4:
					this.input.KeyboardState.F4 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F5:
					this.input.KeyboardState.F5 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F6:
					this.input.KeyboardState.F6 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F7:
					this.input.KeyboardState.F7 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F8:
					this.input.KeyboardState.F8 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.F9:
					this.input.KeyboardState.F9 = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.g:
					this.input.KeyboardState.G = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.G:
					this.input.KeyboardState.G = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.h:
					this.input.KeyboardState.H = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.H:
					this.input.KeyboardState.H = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.i:
					this.input.KeyboardState.I = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.I:
					this.input.KeyboardState.I = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.j:
					this.input.KeyboardState.J = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.J:
					this.input.KeyboardState.J = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.k:
					this.input.KeyboardState.K = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.K:
					this.input.KeyboardState.K = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.l:
					this.input.KeyboardState.L = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.L:
					this.input.KeyboardState.L = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Left:
					this.input.KeyboardState.Left = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Left and right Alt, Control and Shift are tracked as separate engine keys, so
				// code wanting either side must check both.
				case Key.Alt_L:
					this.input.KeyboardState.LeftAlt = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Control_L:
					this.input.KeyboardState.LeftControl = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Shift_L:
					this.input.KeyboardState.LeftShift = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.m:
					this.input.KeyboardState.M = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.M:
					this.input.KeyboardState.M = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.n:
					this.input.KeyboardState.N = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.N:
					this.input.KeyboardState.N = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.o:
					this.input.KeyboardState.O = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.O:
					this.input.KeyboardState.O = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.p:
					this.input.KeyboardState.P = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.P:
					this.input.KeyboardState.P = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.q:
					this.input.KeyboardState.Q = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Q:
					this.input.KeyboardState.Q = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.r:
					this.input.KeyboardState.R = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.R:
					this.input.KeyboardState.R = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Right:
					this.input.KeyboardState.Right = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Alt_R:
					this.input.KeyboardState.RightAlt = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Control_R:
					this.input.KeyboardState.RightControl = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Shift_R:
					this.input.KeyboardState.RightShift = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.s:
					this.input.KeyboardState.S = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.S:
					this.input.KeyboardState.S = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// GDK names the space bar keysym in lowercase; it maps to Space.
				case Key.space:
					this.input.KeyboardState.Space = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				// Only the keypad minus sets Subtract; the main-row minus key is not listed and
				// changes nothing.
				case Key.KP_Subtract:
					this.input.KeyboardState.Subtract = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.t:
					this.input.KeyboardState.T = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.T:
					this.input.KeyboardState.T = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Tab:
					this.input.KeyboardState.Tab = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.u:
					this.input.KeyboardState.U = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.U:
					this.input.KeyboardState.U = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Up:
					input.KeyboardState.Up = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.v:
					this.input.KeyboardState.V = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.V:
					this.input.KeyboardState.V = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.w:
					this.input.KeyboardState.W = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.W:
					this.input.KeyboardState.W = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.x:
					this.input.KeyboardState.X = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.X:
					this.input.KeyboardState.X = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.y:
					this.input.KeyboardState.Y = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Y:
					this.input.KeyboardState.Y = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.z:
					this.input.KeyboardState.Z = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
				case Key.Z:
					this.input.KeyboardState.Z = WaveEngine.Common.Input.ButtonState.Pressed;
					break;
			}

            // Always true here, so the event is handled in this class.
            if (eventHandled)
            {
                return true;
            }

			return base.OnKeyPressEvent(evnt);
		}

        /// <summary>
        /// Clear all input keys state
        /// </summary>
        private void ClearKeys()
        {
            // Reads WaveServices.Input directly rather than the cached field. It sets each key
            // listed below to Release, so a key pressed before focus moved elsewhere, whose
            // release went to another widget, no longer reads as held.
            var state = WaveEngine.Framework.Services.WaveServices.Input;
            // Each letter has a single engine key, so one assignment clears both cases mapped by
            // the key handlers.
            state.KeyboardState.A = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.B = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Back = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.C = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.CapitalLock = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Cancel = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.D = WaveEngine.Common.Input.ButtonState.Release;
            // The main-row digits are cleared together.
            state.KeyboardState.Number0 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number1 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number2 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number3 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number4 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number5 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number6 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number7 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number8 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Number9 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Delete = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Down = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.E = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Enter = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Escape = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Execute = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F = WaveEngine.Common.Input.ButtonState.Release;
            // The function keys listed here are released the same way as the letters.
            state.KeyboardState.F10 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F11 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F12 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F2 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F3 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F4 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F5 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F6 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F7 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F8 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.F9 = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.G = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.H = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.I = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.J = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.K = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.L = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Left = WaveEngine.Common.Input.ButtonState.Release;
            // Both sides of each modifier are cleared, since the key handlers track them
            // separately.
            state.KeyboardState.LeftAlt = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.RightAlt = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.LeftControl = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.LeftShift = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.M = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.N = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.O = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.P = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Q = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.R = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Right = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.RightControl = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.RightShift = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.S = WaveEngine.Common.Input.ButtonState.Release;
            // Space and the keypad Subtract key are cleared along with the letters around them.
            state.KeyboardState.Space = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Subtract = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.T = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Tab = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.U = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Up = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.V = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.W = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.X = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Y = WaveEngine.Common.Input.ButtonState.Release;
            state.KeyboardState.Z = WaveEngine.Common.Input.ButtonState.Release;
        }

		/// <summary>
		/// KeyRelease event function.
		/// </summary>
		protected override bool OnKeyReleaseEvent(EventKey evnt)
		{
            // Mirrors OnKeyPressEvent: without focus the release is swallowed and nothing changes.
            if (!this.HasFocus)
            {
                return true;
            }

            // Same lazy fetch as the press handler, since a release can arrive before any other
            // event has cached the service.
            if (this.input == null)
            {
                this.input = WaveServices.Input;
                if (this.input == null)
                {
                    return true;
                }

                // Disabled here for the same reason as in the press handler.
                this.input.IsEnabled = false;   // Disable WaveEngine input
            }

            // True for every key, so releases are never passed on either.
            bool eventHandled = true;
			switch (evnt.Key)
			{
				// Each case mirrors the press switch, setting the same engine key to Release
				// instead of Pressed.
				case Key.a:
					this.input.KeyboardState.A = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.A:
					this.input.KeyboardState.A = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.b:
					this.input.KeyboardState.B = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.B:
					this.input.KeyboardState.B = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.BackSpace:
					this.input.KeyboardState.Back = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.c:
					this.input.KeyboardState.C = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.C:
					this.input.KeyboardState.C = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// Releasing Caps Lock clears CapitalLock, so the engine sees the key held only
				// between press and release and not the lock state.
				case Key.Shift_Lock:
					this.input.KeyboardState.CapitalLock = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Cancel:
					this.input.KeyboardState.Cancel = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.d:
					this.input.KeyboardState.D = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.D:
					this.input.KeyboardState.D = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// Main-row digits only, matching the press switch.
				case Key.Key_0:
					this.input.KeyboardState.Number0 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_1:
					this.input.KeyboardState.Number1 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_2:
					this.input.KeyboardState.Number2 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_3:
					this.input.KeyboardState.Number3 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_4:
					this.input.KeyboardState.Number4 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_5:
					this.input.KeyboardState.Number5 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_6:
					this.input.KeyboardState.Number6 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_7:
					this.input.KeyboardState.Number7 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_8:
					this.input.KeyboardState.Number8 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Key_9:
					this.input.KeyboardState.Number9 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Delete:
					this.input.KeyboardState.Delete = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Down:
					this.input.KeyboardState.Down = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.e:
					this.input.KeyboardState.E = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.E:
					this.input.KeyboardState.E = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// Return releases the engine's Enter, matching the press mapping.
				case Key.Return:
					this.input.KeyboardState.Enter = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Escape:
					this.input.KeyboardState.Escape = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Execute:
					this.input.KeyboardState.Execute = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.f:
					this.input.KeyboardState.F = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F:
					this.input.KeyboardState.F = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F1:
					this.input.KeyboardState.F1 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F10:
					this.input.KeyboardState.F10 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F11:
					this.input.KeyboardState.F11 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F12:
					this.input.KeyboardState.F12 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F2:
					this.input.KeyboardState.F2 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F3:
					this.input.KeyboardState.F3 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F4:
					this.input.KeyboardState.F4 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F5:
					this.input.KeyboardState.F5 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F6:
					this.input.KeyboardState.F6 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F7:
					this.input.KeyboardState.F7 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F8:
					this.input.KeyboardState.F8 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.F9:
					this.input.KeyboardState.F9 = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.g:
					this.input.KeyboardState.G = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.G:
					this.input.KeyboardState.G = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.h:
					this.input.KeyboardState.H = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.H:
					this.input.KeyboardState.H = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.i:
					this.input.KeyboardState.I = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.I:
					this.input.KeyboardState.I = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.j:
					this.input.KeyboardState.J = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.J:
					this.input.KeyboardState.J = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.k:
					this.input.KeyboardState.K = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.K:
					this.input.KeyboardState.K = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.l:
					this.input.KeyboardState.L = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.L:
					this.input.KeyboardState.L = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Left:
					this.input.KeyboardState.Left = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// Releasing one side's modifier leaves the other side's state untouched.
				case Key.Alt_L:
					this.input.KeyboardState.LeftAlt = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Control_L:
					this.input.KeyboardState.LeftControl = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Shift_L:
					this.input.KeyboardState.LeftShift = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.m:
					this.input.KeyboardState.M = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.M:
					this.input.KeyboardState.M = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.n:
					this.input.KeyboardState.N = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.N:
					this.input.KeyboardState.N = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.o:
					this.input.KeyboardState.O = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.O:
					this.input.KeyboardState.O = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.p:
					this.input.KeyboardState.P = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.P:
					this.input.KeyboardState.P = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.q:
					this.input.KeyboardState.Q = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Q:
					this.input.KeyboardState.Q = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// The uppercase case comes before the lowercase one here; the order of cases does
				// not affect which branch runs.
				case Key.R:
					this.input.KeyboardState.R = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.r:
					this.input.KeyboardState.R = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Right:
					this.input.KeyboardState.Right = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Alt_R:
					this.input.KeyboardState.RightAlt = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Control_R:
					this.input.KeyboardState.RightControl = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Shift_R:
					this.input.KeyboardState.RightShift = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.s:
					this.input.KeyboardState.S = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.S:
					this.input.KeyboardState.S = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.space:
					this.input.KeyboardState.Space = WaveEngine.Common.Input.ButtonState.Release;
					break;
				// Keypad minus only, matching the press mapping.
				case Key.KP_Subtract:
					this.input.KeyboardState.Subtract = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.t:
					this.input.KeyboardState.T = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.T:
					this.input.KeyboardState.T = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Tab:
					this.input.KeyboardState.Tab = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.u:
					this.input.KeyboardState.U = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.U:
					this.input.KeyboardState.U = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Up:
					this.input.KeyboardState.Up = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.v:
					this.input.KeyboardState.V = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.V:
					this.input.KeyboardState.V = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.w:
					this.input.KeyboardState.W = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.W:
					this.input.KeyboardState.W = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.x:
					this.input.KeyboardState.X = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.X:
					this.input.KeyboardState.X = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.y:
					this.input.KeyboardState.Y = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Y:
					this.input.KeyboardState.Y = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.z:
					this.input.KeyboardState.Z = WaveEngine.Common.Input.ButtonState.Release;
					break;
				case Key.Z:
					this.input.KeyboardState.Z = WaveEngine.Common.Input.ButtonState.Release;
					break;
			}

            // Always true, so the release ends here like the press.
            if (eventHandled)
            {
                return true;
            }

			return base.OnKeyReleaseEvent(evnt);
		}

		#region IDisposable Implementation

		/// <summary>
		/// On Destroy.
		/// </summary>
		protected override void OnDestroyed()
		{
			// Unsubscribing drops the references that the shared services hold to this widget
			// through its handlers, so they stop calling into a destroyed widget.
			base.OnDestroyed();

			// Project Events
            WaveEditorServices.ProjectService.OnProjectLoading -= this.OnProjectLoading;
            // Each event subscribed in the constructor is removed here one by one.
            WaveEditorServices.ProjectService.OnProjectLoaded -= this.OnProjectLoaded;
			WaveEditorServices.ProjectService.OnSceneChanged -= this.OnSceneChanged;
			// The close handler is removed last among the project events.
			WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;

			// Messengers
			WaveEditorServices.MessengerService.Unregister<CursorChangedMessage>(this);
        }

		#endregion
    }
}
