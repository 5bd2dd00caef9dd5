/*
 * Hosts a WaveEngine Game inside the editor's form application and passes the host's lifecycle
 * calls on to it. Initialize must run first: it creates and initializes the Game, then raises
 * Initialized with it. Until then, Update, Draw and the activation handlers leave the game alone.
 * Update and Draw skip a game that has exited, and they log any exception instead of letting it
 * leave the frame loop. ExecutionMode reports whether the current screen context is a playable
 * scene or editor content.
 */
namespace WaveEditor.WaveIntegration
{
    using System;
    using Gdk;
    using Gtk;
    using WaveEditor.Core;
    using WaveEditor.Core.Services;
    using WaveEditor.GTK.Controls;
    using WaveEditor.Viewport;
    using WaveEngine.Adapter;
    using WaveEngine.Common;
    using WaveEngine.Framework.Exceptions;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;
    using Event = Gdk.Event;
    using Rectangle = WaveEngine.Common.Math.Rectangle;
    using Timer = System.Timers.Timer;
    using WindowState = Gdk.WindowState;
    using WaveInput = WaveEngine.Adapter.Input;
    using Key = Gdk.Key;
    using Control = Gtk.Widget;

    public class GameApp : FormApplication
    {
        public Game Game;
        private ScreenContextManager screenContextManager;
        /// <summary>
        /// Raised once from Initialize, carrying the newly initialized game; a handler attached
        /// afterwards is not called for it.
        /// </summary>
        public event EventHandler<Game> Initialized;

        public override bool IsEditor
        {
            get
            {
                return true;
            }
        }

        public override WaveEngine.Common.ExecutionMode ExecutionMode
        {
            get
            {
                var screenContext = WaveServices.ScreenContextManager.CurrentContext;

                // Play only when a current context exists, holds at least one scene, and FindScene
                // locates no EditorScene. A missing or empty context yields Editor.
                if (screenContext != null && screenContext.Count > 0 && screenContext.FindScene<EditorScene>(true) == null)
                {
                    return WaveEngine.Common.ExecutionMode.Play;
                }

                return WaveEngine.Common.ExecutionMode.Editor;
            }
        }

        public GameApp(int width, int height)
            : base(width, height)
        {
        }

        /// <summary>
        /// The screen context manager is read from WaveServices before the game exists.
        /// </summary>
        public override void Initialize()
        {
            this.screenContextManager = WaveServices.ScreenContextManager;

            this.Game = new Game();
            this.Game.Initialize(this);

            // Handlers run only after Game.Initialize has returned, so they receive a game that is
            // already initialized.
            if (this.Initialized != null)
            {
                this.Initialized(this, this.Game);
            }
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Exceptions are logged with their full text and swallowed, so one failing frame does
            // not stop later Update calls.
            try
            {
                if (this.Game != null && !this.Game.HasExited)
                {
                    this.Game.UpdateFrame(elapsedTime);
                }
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.TraceError("Game Update Method", ex.ToString());
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            // Uses the same guard as Update, with its own log label so that draw failures can be
            // told apart from update failures.
            try
            {
                if (this.Game != null && !this.Game.HasExited)
                {
                    this.Game.DrawFrame(elapsedTime);
                }
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.TraceError("Game Draw Method", ex.ToString());
            }
        }

        public override void OnActivated()
        {
            // The base handler always runs first; the game is notified only once Initialize has
            // created it.
            base.OnActivated();

            if (this.Game != null)
            {
                this.Game.OnActivated();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (this.Game != null)
            {
                this.Game.OnDeactivated();
            }
        }

        protected override void Render()
        {
            base.Render();
        }
    }
}
