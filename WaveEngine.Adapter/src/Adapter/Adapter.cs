using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using FileMode = System.IO.FileMode;
using System.Linq;
using System.Reflection;
using System.Globalization;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using WaveEngine.Common;

using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.IO;
using WaveEngine.Common.Media;
using WaveEngine.Common.System;
using WaveEngine.Common.Input;
using WaveEngine.OpenGL;
using WaveEngine.Common.Features;
using WaveEngine.Common.Guide;

namespace WaveEngine.Adapter
{
    /// <summary>
    /// Adapter class.
    /// </summary>
    /// <seealso cref="IDisposable" />
    /// <seealso cref="IAdapter" />
    public class Adapter : IDisposable, IAdapter
    {
        /// <summary>
        /// Name of the isolated storage file that holds the device id between runs.
        /// </summary>
        const string UniqueIdKeyName = "UniqueID";

        private ErrorCode lastError;

        /// <summary>
        /// Only stored here; nothing in this class resizes the window when it changes.
        /// </summary>
        private bool fullScreen;

#pragma warning disable 67
        /// <summary>
        /// These events are only raised from the setters and methods below, so warning 67 is
        /// silenced for any that stay unraised.
        /// </summary>
        public event EventHandler<BoolEventArgs> NativeAdVisibilityChanged;

        public event EventHandler<SizeEventArgs> OnScreenSizeChanged;
        public event EventHandler<DisplayOrientation> OnDisplayOrientationChanged;
#pragma warning restore 67


        /// <summary>
        /// Size passed to the constructor; unlike Width and Height, it is never changed by later
        /// resizes.
        /// </summary>
        private int originalWidth;
        private int originalHeight;


        private bool disposed = false;
        
        /// <summary>
        /// Gets the platform type.
        /// </summary>
        /// <value>A <see cref="PlatformType"/> value.</value>
        public PlatformType Platform { get; private set; }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        /// <value>The operating system.</value>
        public string OperatingSystem { get; private set; }

        /// <summary>
        /// Gets a unique identifier for this device.
        /// </summary>
        /// <value>The device unique identifier.</value>
        public string DeviceUniqueID { get; private set; }

        /// <summary>
        /// Gets a user agent.
        /// </summary>
        /// <value>The user agent.</value>
        public string UserAgent { get; private set; }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        /// <value>The application version.</value>
        public string AppVersion { get; private set; }

        /// <summary>
        /// Gets the operating system version.
        /// </summary>
        /// <value>The operating system version.</value>
        public string OSVersion { get; private set; }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        /// <value>The device model.</value>
        public string DeviceModel { get; private set; }

        /// <summary>
        /// Gets the device make.
        /// </summary>
        /// <value>The device make.</value>
        public string DeviceMake { get; private set; }

        /// <summary>
        /// Gets the locale language.
        /// </summary>
        /// <value>The locale language.</value>
        public string LocaleLanguage { get; private set; }

        /// <summary>
        /// Gets the graphic adapters.
        /// </summary>
        /// <value>A collection of <see cref="IGraphics"/></value>
        public IGraphics Graphics { get; private set; }

        /// <summary>
        /// Task hooks live here; SetTaskContext binds BgContext to the game window for work off the
        /// render thread.
        /// </summary>
        public Common.System.ISystem System { get; private set; }        

        /// <summary>
        /// Gets the I/O manager.
        /// </summary>
        /// <value>A <see cref="IIOManager"/> value.</value>
        public IIOManager IOManager { get; private set; }

        /// <summary>
        /// Gets the music player.
        /// </summary>
        /// <value>A <see cref="IMusicPlayer"/> value.</value>
        public IMusicPlayer MusicPlayer { get; private set; }

        /// <summary>
        /// Gets the sound manager.
        /// </summary>
        /// <value>A <see cref="ISoundManager"/> value.</value>
        public ISoundManager SoundManager { get; private set; }

        /// <summary>
        /// Gets the microphone.
        /// </summary>
        /// <value>The microphone.</value>
        public IMicrophone Microphone { get; private set; }

        /// <summary>
        /// Gets the video player.
        /// </summary>
        /// <value>A <see cref="IVideoPlayer"/> value.</value>
        public IVideoPlayer VideoPlayer { get; private set; }

        /// <summary>
        /// Gets the input manager.
        /// </summary>
        /// <value>A <see cref="IInput"/> value.</value>
        public IInput InputManager { get; private set; }

        /// <summary>
        /// Gets the guide.
        /// </summary>
        /// <value>The guide.</value>
        public IGuide Guide { get; private set; }

        /// <summary>
        /// Gets the features.
        /// </summary>
        /// <value>The features.</value>
        public IFeatures Features { get; private set; }

        /// <summary>
        /// Gets the in app purchase.
        /// </summary>
        /// <value>In app purchase.</value>
        public IInAppPurchase InAppPurchase { get; private set; }

        /// <summary>
        /// Gets the camera capture.
        /// </summary>
        /// <value>
        /// The camera capture.
        /// </value>
        public ICameraCapture CameraCapture { get; private set; }

        /// <summary>
        /// Gets or sets the width of the screen.
        /// </summary>
        /// <value>The width of the screen.</value>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the screen.
        /// </summary>
        /// <value>The height of the screen.</value>
        public int Height { get; set; }
        /// <summary>
        /// Internal access to the real screen width.
        /// </summary>
        /// <value>The width of the original screen.</value>
        internal int OriginalWidth
        {
            get
            {
                return originalWidth;
            }
        }

        /// <summary>
        /// Internal access to the real screen height.
        /// </summary>
        /// <value>The height of the original screen.</value>
        internal int OriginalHeight
        {
            get
            {
                return originalHeight;
            }
        }
        internal GameWindow GameView { get; private set; }



        /// <summary>
        /// Gets or sets a value indicating whether the screen is set to full screen.
        /// </summary>
        /// <value><c>true</c> if full screen; otherwise, <c>false</c>.</value>
        public bool FullScreen
        {
            get
            {
                return this.fullScreen;
            }

            set
            {
                if (value != this.fullScreen)
                {
                    this.fullScreen = value;
                }
            }
        }

        /// <summary>
        /// Gets the adapter type.
        /// </summary>
        /// <value>The type of the adapter.</value>
        public AdapterType AdapterType
        {
            get
            {
                return AdapterType.OpenTK;
            }
        }

        /// <summary>
        /// Gets the display orientation.
        /// </summary>
        /// <value>The display orientation.</value>
        public DisplayOrientation DisplayOrientation { get; private set; }

        /// <summary>
        /// Sets a value indicating whether advertisment visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if advertisment visible; otherwise, <c>false</c>.
        /// </value>
        public bool AdvertismentVisible
        {
            set
            {
                this.NativeAdVisibilityChanged?.Invoke(this, new BoolEventArgs(value));
            }
        }

        /// <summary>
        /// Gets or sets the listeners factory.
        /// </summary>
        /// <value>The listeners factory.</value>
        public ListenerFactory ListenersFactory { get; internal set; }




        /// <summary>
        /// Gets the platform family.
        /// </summary>
        /// <value>The platform family.</value>
        public Common.PlatformFamily PlatformFamily
        {
            get
            {
                return PlatformFamily.Desktop;
            }
        }

        /// <summary>
        /// Second OpenGL context built from the game window's mode and window info, left unbound
        /// after creation so a worker thread can make it current.
        /// </summary>
        public OpenTK.Graphics.IGraphicsContext BgContext { get; private set; }        

        /// <summary>
        /// Initializes a new instance of the <see cref="Adapter"/> class.
        /// </summary>
        /// <param name="screenWidth">Width of the screen.</param>
        /// <param name="screenHeight">Height of the screen.</param>
        /// <param name="view">The view.</param>
        /// <param name="framebufferId">The framebuffer that stands for the screen; 0 is the view's own.</param>
        public Adapter(int screenWidth, int screenHeight, GameWindow view, uint framebufferId = 0)
        {
            this.Platform = Environment.OSVersion.Platform == PlatformID.Unix ? PlatformType.Linux : PlatformType.Windows;
            this.OperatingSystem = Environment.OSVersion.ToString();
            this.OSVersion = Environment.OSVersion.Version.ToString();
            this.DeviceModel = string.Empty;
            this.DeviceMake = string.Empty;
            this.LocaleLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            if (view != null)
            {
                this.AppVersion = view.GetType().Assembly.FullName.Split('=')[1].Split(',')[0];
            }

            // Runs before GameView is set; it only touches isolated storage, not the window.
            this.CreateDeviceId();

            this.GameView = view;
            this.Width = screenWidth;
            this.Height = screenHeight;
            this.originalWidth = screenWidth;
            this.originalHeight = screenHeight;

            // Set after the size fields; the setter only stores the flag and does not change the
            // window.
            this.FullScreen = true;

            this.Graphics = new WaveEngine.OpenGL.Graphics(3, screenWidth, screenHeight, framebufferId);
            this.System = new WaveEngine.Adapter.System.System(this);
            this.IOManager = new WaveEngine.Adapter.IO.IOManager(this);
            this.MusicPlayer = new WaveEngine.Adapter.Media.MusicPlayer();
            this.SoundManager = new WaveEngine.OpenGL.SoundManager();
            this.Microphone = new WaveEngine.Adapter.Media.Microphone(this);
            this.InputManager = new WaveEngine.Adapter.Input.InputManager(this);
            this.Guide = new WaveEngine.Adapter.Guide.Guide(this);
            this.Features = new WaveEngine.Adapter.Features.Features();
            this.ListenersFactory = new Input.ListenerFactoryLinux();
            this.GameView = view;

            // Dereferences view, so a null view fails here even though AppVersion allowed it. The
            // shared context must be created while the window's context exists.
            this.BgContext = new OpenTK.Graphics.GraphicsContext(view.Context.GraphicsMode, view.WindowInfo);
            // Creating a context makes it current on this thread; releasing it keeps it free for
            // the worker thread.
            this.BgContext.MakeCurrent(null);

            // Puts the game window's context back as current on this thread so rendering after
            // construction targets it.
            this.GameView.MakeCurrent();

            this.DisplayOrientation = DisplayOrientation.Default;
        }


        /// <summary>
        /// Reads and clears one pending GL error; any error other than NoError becomes an
        /// InvalidOperationException named after the code.
        /// </summary>
        public void CheckError()
        {
            lastError = GL.GetError();

            if (lastError != ErrorCode.NoError)
            {
                throw new InvalidOperationException(lastError.ToString());
            }
        }

        /// <summary>
        /// Releases unused resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called from the window's resize handler; updates the reported size, then tells
        /// listeners.
        /// </summary>
        internal void SizeChanged(int width, int height)
        {
            Width = width;
            Height = height;

            // The default viewport and scissor of the graphics follow the new size.
            this.Graphics.Width = width;
            this.Graphics.Height = height;
            this.Graphics.InvalidateState();

            if (OnScreenSizeChanged != null)
            {
                OnScreenSizeChanged(this, new SizeEventArgs(Width, Height));
            }
        }

        /// <summary>
        /// Reuses the id stored in the user's domain store, or creates a new GUID and saves it, so
        /// the id stays the same across launches for that user. If the file exists but is empty,
        /// ReadLine gives null.
        /// </summary>
        private void CreateDeviceId()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForDomain();

            if (store.FileExists(UniqueIdKeyName))
            {
                using (IsolatedStorageFileStream streamIDFile = store.OpenFile(UniqueIdKeyName, FileMode.Open))
                {
                    StreamReader streamReader = new StreamReader(streamIDFile);
                    this.DeviceUniqueID = streamReader.ReadLine();
                }
            }
            else
            {
                using (IsolatedStorageFileStream streamIDFile = store.CreateFile(UniqueIdKeyName))
                {
                    StreamWriter idWriter = new StreamWriter(streamIDFile);
                    this.DeviceUniqueID = Guid.NewGuid().ToString();
                    idWriter.WriteLine(this.DeviceUniqueID);
                    idWriter.Flush();
                    idWriter.Close();
                }
            }
        }

        /// <summary>
        /// Releases unused resources.
        /// </summary>
        /// <param name="disposing">Indicate if this method is called from Dispose().</param>
        private void Dispose(bool disposing)
        {
            // Guards against a second Dispose; the flag is set only on the disposing path.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free other state (managed objects).
                    this.Graphics.Dispose();
                    // Features, BgContext and the listener factory are not disposed here.
                    this.Guide.Dispose();
                    this.InputManager.Dispose();
                    this.IOManager.Dispose();
                    this.Microphone.Dispose();
                    this.MusicPlayer.Dispose();
                    this.SoundManager.Dispose();
                    this.System.Dispose();

                    this.disposed = true;
                }
            }
        }
    }
}
