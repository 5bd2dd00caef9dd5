/*
 * Hosts an IGame in a fixed-size desktop window and drives it from a render loop. RunAsync builds
 * the app on a background task whose scheduler follows the caller's synchronization context, and
 * Run then creates the form, passes its handle to Configure and blocks inside the loop. The task
 * that RunAsync returns completes at the first Draw, so callers get the instance once rendering
 * has begun, not when the window closes. Update and Draw forward every frame to the game until it
 * reports HasExited.
 */
namespace WaveEngine.Adapter.Basics
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using IO;
    using Microsoft.Win32;
    using SharpDX.Windows;
    using WaveEngine.Common;

    public class SimpleApp : WaveEngine.Adapter.Application
    {
        private event Action Started;

        private IGame game;
        private bool firstFrame;

        public static Task<SimpleApp> RunAsync(IGame game, int width = 800, int height = 600)
        {
            // The working directory and IOManager's default location both point at the folder
            // holding this assembly, so relative paths resolve from there whatever directory the
            // process was started in.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(SimpleApp).Assembly.Location);
            IOManager.DefaultLocation = Environment.CurrentDirectory;

            var taskSource = new TaskCompletionSource<SimpleApp>();

            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        var app = new SimpleApp(game, width, height);

                        app.Started += () =>
                        {
                            taskSource.TrySetResult(app);
                        };

                        app.Run();
                    }
                    catch (Exception ex)
                    {
                        // TrySetException fails once Started has already set the result; the
                        // exception can then no longer reach the caller's task, so it is rethrown
                        // and faults the background task instead.
                        if (!taskSource.TrySetException(ex))
                        {
                            throw;
                        }
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                SynchronizationContext.Current == null ? TaskScheduler.Default : TaskScheduler.FromCurrentSynchronizationContext());

            return taskSource.Task;
        }

        public SimpleApp(IGame game, int width, int height)
        {
            this.firstFrame = true;
            this.game = game;
            this.Width = width;
            this.Height = height;
            this.FullScreen = false;
            this.WindowTitle = "SimpleApp";
        }

        public override void Initialize()
        {
            this.game.Initialize(this);
        }

        public override void Run()
        {
            this.renderForm = new RenderForm(this.windowsTitle);
            this.renderForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.graphicsDevice.Form = this.renderForm;
            this.renderForm.FormClosing += this.RenderForm_FormClosing;
            this.renderForm.SizeChanged += this.OnFormSizeChanged;
            this.renderForm.GotFocus += this.OnFormGotFocus;
            this.renderForm.LostFocus += this.OnFormLostFocus;

            // ClientSize rather than Size, so Width and Height measure the drawable area without
            // the tool-window border.
            this.renderForm.ClientSize = new Size(this.Width, this.Height);

            this.Configure(this.renderForm.Handle);

            RenderLoop.Run(this.renderForm, () =>
            {
                this.BaseRender();
            }, false);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Frames stop reaching the game once it reports HasExited; this check alone does not
            // end the loop.
            if (this.game != null && !this.game.HasExited)
            {
                this.game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            // Runs once: the first Draw raises Started, which completes the RunAsync task before
            // the game draws its first frame.
            if (this.firstFrame)
            {
                this.Started?.Invoke();
                this.firstFrame = false;
            }

            if (this.game != null && !this.game.HasExited)
            {
                this.game.DrawFrame(elapsedTime);
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (this.game != null)
            {
                this.game.OnActivated();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            if (this.game != null)
            {
                this.game.OnDeactivated();
            }
        }
    }
}
