/*
 * Runs an IGame in a macOS window. Run and RunAsync create a titled window and a SimpleApp.
 * Run(window, game) then places a GLView over the window's content area, hooks its frame events
 * and activates it. From then on the view drives Initialize, Update and Draw, which forward to the
 * game until it reports it has exited. The first Draw raises Started, which RunAsync uses to
 * complete its task with the running app.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using WaveEngine.Adapter.Input;
using WaveEngine.Adapter.IO;
using WaveEngine.Common;
using WaveEngine.Common.Input;
using WaveEngine.Framework;
using WaveEngine.Framework.Physics2D;

namespace WaveEngine.Adapter
{
    public class SimpleApp : Application
    {
        private IGame game;

        /// <summary>
        /// True when the first frame is executed.
        /// </summary>
        private bool firstFrame;

        /// <summary>
        /// Raised once, on the first Draw. RunAsync uses it to complete its task.
        /// </summary>
        private event Action Started;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleApp"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="width">The screen width.</param>
        /// <param name="height">The screen height.</param>
        public SimpleApp(nint handle, IGame game, int width, int height) : base(handle)
        {
            this.firstFrame = true;
            this.game = game;

            this.FullScreen = false;
            this.WindowTitle = "SimpleApp";

            // Width and height are passed in order.
            this.ResizeScreen(width, height);

            // Sets the default serialization type on the shared SerializerFactory, which affects
            // every later user of that factory in the process.
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            // firstFrame makes sure Started fires only on the first Draw, however many frames
            // follow.
            if (this.firstFrame)
            {
                if (this.Started != null)
                {
                    this.Started();
                }

                this.firstFrame = false;
            }

            // Once the game reports it has exited, Draw calls no longer reach it.
            if (this.game != null && !this.game.HasExited)
            {
                this.game.DrawFrame(elapsedTime);
            }
        }

        /// <summary>
        /// Gets the current directory.
        /// The current directory is established by executable binary path.
        /// </summary>
        /// <returns>The current directory.</returns>
        public static string GetCurrentDirectory()
        {
            // Changes the process-wide current directory to the folder of this assembly as a side
            // effect, then returns it.
            Environment.CurrentDirectory = Path.GetDirectoryName(
                                           typeof(SimpleApp).Assembly.Location);

            return Environment.CurrentDirectory;
        }

        public override void Initialize()
        {
            this.game.Initialize((IApplication)this);
        }

        public static void Run(IGame game, int width = 800, int height = 600)
        {
            // The rectangle is given width then height, so the defaults produce an 800 wide by 600
            // tall window.
            var window = new NSWindow
                 (
                     new CGRect(0, 0, width, height),
                     NSWindowStyle.Titled,
                     NSBackingStore.Buffered, false)
                 {
                     Title = "SimpleApp"
                 };
            window.CascadeTopLeftFromPoint(new CGPoint(0, 0));
            window.MakeKeyAndOrderFront(null);
            window.Display();

            // The window's native handle is passed to the base Application constructor.
            var simpleApp = new SimpleApp(window.Handle, game, width, height);
            simpleApp.Run(window, game);
        }

        public void Run(NSWindow window, IGame game)
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(
                typeof(SimpleApp).Assembly.Location);
            // Points the IO manager's default location at the assembly folder as well. This
            // happens before the game is set and the view starts, so it is in place before any
            // game code runs.
            IOManager.DefaultLocation = Environment.CurrentDirectory;

            this.game = game;

            // The GLView constructor already stores itself in OGLView; the view is sized to the
            // window's content frame.
            this.OGLView = new GLView(this, window.ContentView.Frame)
                           {
                           };
            // These handlers pass a zero TimeSpan. GLView also calls Draw and Update itself with
            // the real elapsed time after raising the events, so each active frame reaches these
            // methods through both routes.
            this.OGLView.RenderFrame += (sender, e) =>
            {
                this.Draw(new TimeSpan());
            };

            this.OGLView.UpdateFrame += (sender, e) =>
            {
                this.Update(new TimeSpan());
            };

            // The loop is started before the view is added to the window's content view.
            this.OGLView.Activate();
            window.ContentView.AddSubview(this.OGLView);
        }

        public static Task<SimpleApp> RunAsync(IGame game, int width = 800, int height = 600)
        {
            // Completed with the app when Started fires, or faulted if setting up the window, app
            // or view throws.
            var tsource = new TaskCompletionSource<SimpleApp>();

            // Runs the setup on the caller's synchronization context when there is one, otherwise
            // on the default scheduler.
            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                    var window = new NSWindow
                                                     (
                                                         new CGRect(0, 0, width, height),
                                                         NSWindowStyle.Titled,
                                                         NSBackingStore.Buffered, false)
                    {
                        Title = "SimpleApp"
                    };
                    window.CascadeTopLeftFromPoint(new CGPoint(0, 0));
                    window.MakeKeyAndOrderFront(null);
                    window.Display();

                    var simpleApp = new SimpleApp(window.Handle, game, width, height);
                    // The task's result is set at the first Draw, not when Run returns;
                    // TrySetResult keeps a later completion attempt from throwing.
                    simpleApp.Started += () => tsource.TrySetResult(simpleApp);
                    simpleApp.Run(window, game);
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions thrown while setting up are caught here; errors raised
                        // later by the frame loop do not reach the task.
                        tsource.TrySetException(ex);
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);

            // Because of Started, the returned task completes only after the first frame has been
            // drawn.
            return tsource.Task;
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Skips the update when no game is set or the game has exited.
            if (this.game != null && !this.game.HasExited)
            {
                this.game.UpdateFrame(elapsedTime);
            }
        }
    }
}
