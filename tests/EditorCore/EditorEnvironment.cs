using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using WaveEditor.Core;
using WaveEngine.Common;
using WaveEngine.Common.Features;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Guide;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Input;
using WaveEngine.Common.IO;
using WaveEngine.Common.Media;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;

namespace WaveEngine.Tests.EditorCore
{
    /// <summary>
    /// What the editor has running when its jobs start, without its window: the user's settings
    /// folder in a temporary folder, the serializer the game picks without a protobuf schema, a
    /// game, the Linux platform, and a thread that runs the engine's foreground tasks each frame as
    /// the viewport's game loop does. The editor's services are the static WaveEditorServices, so
    /// the tests run one after another.
    /// </summary>
    public static class EditorEnvironment
    {
        private static readonly object Gate = new object();

        private static string root;

        /// <summary>
        /// Gets a new empty folder for a test.
        /// </summary>
        /// <returns>The folder.</returns>
        public static string NewFolder()
        {
            Start();
            return Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Starts the environment once.
        /// </summary>
        public static void Start()
        {
            lock (Gate)
            {
                if (root != null)
                {
                    return;
                }

                root = Path.Combine(Path.GetTempPath(), "EditorCoreTests", Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));

                SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
                if (Game.Current == null)
                {
                    new Game();
                }

                foreach (var platform in WaveServices.RegisteredServices.OfType<Platform>().ToList())
                {
                    WaveServices.UnregisterService(platform);
                }

                WaveServices.RegisterService(new Platform(new LinuxApplication()));

                // The game's task scheduler service, which the game creates and updates each frame.
                var frameworkAssembly = typeof(Game).Assembly;
                var scheduler = (UpdatableService)Activator.CreateInstance(frameworkAssembly.GetType("WaveEngine.Framework.Services.InternalTaskSchedulerService"), true);
                typeof(ForegroundTaskScheduler).GetMethod("Configure", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ForegroundTaskScheduler.Foreground, new object[] { scheduler });
                new Thread(() =>
                {
                    while (true)
                    {
                        scheduler.Update(TimeSpan.FromMilliseconds(16));
                        Thread.Sleep(5);
                    }
                })
                { IsBackground = true }.Start();
            }
        }

        private class LinuxApplication : IApplication
        {
            public IAdapter Adapter { get; } = new LinuxAdapter();

            public bool FullScreen { get; set; }

            public int Width => 800;

            public int Height => 600;

            public double FrameRate => 60;

            public bool IsEditor => true;

            public ExecutionMode ExecutionMode => ExecutionMode.Editor;

            public void Run()
            {
            }

            public void Exit()
            {
            }

            public void OnActivated()
            {
            }

            public void OnDeactivate()
            {
            }

            public void Initialize()
            {
            }

            public void Update(TimeSpan elapsedTime)
            {
            }

            public void Draw(TimeSpan elapsedTime)
            {
            }

            public void ResizeScreen(int width, int height)
            {
            }

            public void Dispose()
            {
            }
        }

        private class LinuxAdapter : IAdapter
        {
            public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

            public event EventHandler<DisplayOrientation> OnDisplayOrientationChanged;

            public event EventHandler<BoolEventArgs> NativeAdVisibilityChanged;

            public PlatformType Platform => PlatformType.Linux;

            public PlatformFamily PlatformFamily => PlatformFamily.Desktop;

            public AdapterType AdapterType => AdapterType.OpenTK;

            public string OperatingSystem => "Linux";

            public string OSVersion => Environment.OSVersion.VersionString;

            public string DeviceUniqueID => string.Empty;

            public string UserAgent => string.Empty;

            public string AppVersion => string.Empty;

            public string DeviceModel => string.Empty;

            public string DeviceMake => string.Empty;

            public string LocaleLanguage => "en";

            public int Width => 800;

            public int Height => 600;

            public bool FullScreen { get; set; }

            public DisplayOrientation DisplayOrientation => default(DisplayOrientation);

            public bool AdvertismentVisible
            {
                set { }
            }

            public IGraphics Graphics => null;

            public WaveEngine.Common.System.ISystem System => null;

            public IIOManager IOManager => null;

            public IMusicPlayer MusicPlayer => null;

            public ISoundManager SoundManager => null;

            public IMicrophone Microphone => null;

            public IVideoPlayer VideoPlayer => null;

            public IInput InputManager => null;

            public IGuide Guide => null;

            public IFeatures Features => null;

            public IInAppPurchase InAppPurchase => null;

            public ICameraCapture CameraCapture => null;

            public ListenerFactory ListenersFactory => null;

            public void Dispose()
            {
            }
        }
    }
}
