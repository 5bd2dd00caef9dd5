using System;
using WaveEngine.Common.Features;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Guide;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Input;
using WaveEngine.Common.IO;
using WaveEngine.Common.Media;

namespace WaveEngine.Common
{
    /// <summary>
    /// Platform adapter: gives the engine the graphics device, input, sound, storage and the
    /// other platform services, and tells it about the screen.
    /// </summary>
    public interface IAdapter : IDisposable
    {
        /// <summary>
        /// Raised when the screen size changes.
        /// </summary>
        event EventHandler<SizeEventArgs> OnScreenSizeChanged;

        /// <summary>
        /// Raised when the display orientation changes.
        /// </summary>
        event EventHandler<DisplayOrientation> OnDisplayOrientationChanged;

        /// <summary>
        /// Raised when the visibility of the native advertisement changes.
        /// </summary>
        event EventHandler<BoolEventArgs> NativeAdVisibilityChanged;

        /// <summary>
        /// Gets the platform type.
        /// </summary>
        PlatformType Platform { get; }

        /// <summary>
        /// Gets the platform family.
        /// </summary>
        PlatformFamily PlatformFamily { get; }

        /// <summary>
        /// Gets the adapter type.
        /// </summary>
        AdapterType AdapterType { get; }

        /// <summary>
        /// Gets the operating system.
        /// </summary>
        string OperatingSystem { get; }

        /// <summary>
        /// Gets the operating system version.
        /// </summary>
        string OSVersion { get; }

        /// <summary>
        /// Gets a unique identifier for this device.
        /// </summary>
        string DeviceUniqueID { get; }

        /// <summary>
        /// Gets the user agent.
        /// </summary>
        string UserAgent { get; }

        /// <summary>
        /// Gets the application version.
        /// </summary>
        string AppVersion { get; }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        string DeviceModel { get; }

        /// <summary>
        /// Gets the device make.
        /// </summary>
        string DeviceMake { get; }

        /// <summary>
        /// Gets the locale language.
        /// </summary>
        string LocaleLanguage { get; }

        /// <summary>
        /// Gets the width of the screen.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the screen.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the screen is set to full screen.
        /// </summary>
        bool FullScreen { get; set; }

        /// <summary>
        /// Gets the display orientation.
        /// </summary>
        DisplayOrientation DisplayOrientation { get; }

        /// <summary>
        /// Sets a value indicating whether the native advertisement is visible.
        /// </summary>
        bool AdvertismentVisible { set; }

        /// <summary>
        /// Gets the graphics device.
        /// </summary>
        IGraphics Graphics { get; }

        /// <summary>
        /// Gets the system services: stopwatches and the context of background tasks.
        /// </summary>
        WaveEngine.Common.System.ISystem System { get; }

        /// <summary>
        /// Gets the I/O manager.
        /// </summary>
        IIOManager IOManager { get; }

        /// <summary>
        /// Gets the music player.
        /// </summary>
        IMusicPlayer MusicPlayer { get; }

        /// <summary>
        /// Gets the sound manager.
        /// </summary>
        ISoundManager SoundManager { get; }

        /// <summary>
        /// Gets the microphone.
        /// </summary>
        IMicrophone Microphone { get; }

        /// <summary>
        /// Gets the video player.
        /// </summary>
        IVideoPlayer VideoPlayer { get; }

        /// <summary>
        /// Gets the input manager.
        /// </summary>
        IInput InputManager { get; }

        /// <summary>
        /// Gets the guide.
        /// </summary>
        IGuide Guide { get; }

        /// <summary>
        /// Gets the device features.
        /// </summary>
        IFeatures Features { get; }

        /// <summary>
        /// Gets the in-app purchase store.
        /// </summary>
        IInAppPurchase InAppPurchase { get; }

        /// <summary>
        /// Gets the camera capture.
        /// </summary>
        ICameraCapture CameraCapture { get; }

        /// <summary>
        /// Gets the factory of the sensor listeners.
        /// </summary>
        ListenerFactory ListenersFactory { get; }
    }
}
