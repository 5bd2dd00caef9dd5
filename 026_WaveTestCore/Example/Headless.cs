using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common;
using WaveEngine.Common.Features;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Guide;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Input;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Common.Media;

namespace WaveTestCoreExample
{
    /// <summary>
    /// A window-less adapter for the example: graphics that keep the colour each target was
    /// cleared to (so a capture shows the camera's background), a keyboard that plays a fixed
    /// script, no sound, sensors or content files.
    /// </summary>
    public class HeadlessAdapter : IAdapter
    {
        private readonly NoSound sound = new NoSound();

        public HeadlessAdapter(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.Graphics = new HeadlessGraphics(width, height);
        }

        public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

        public event EventHandler<DisplayOrientation> OnDisplayOrientationChanged;

        public event EventHandler<BoolEventArgs> NativeAdVisibilityChanged;

        public PlatformType Platform => PlatformType.Linux;

        public PlatformFamily PlatformFamily => PlatformFamily.Desktop;

        public AdapterType AdapterType => AdapterType.OpenTK;

        public string OperatingSystem => Environment.OSVersion.Platform.ToString();

        public string OSVersion => Environment.OSVersion.VersionString;

        public string DeviceUniqueID => Environment.MachineName;

        public string UserAgent => string.Empty;

        public string AppVersion => string.Empty;

        public string DeviceModel => string.Empty;

        public string DeviceMake => string.Empty;

        public string LocaleLanguage => global::System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        public int Width { get; }

        public int Height { get; }

        public bool FullScreen { get; set; }

        public DisplayOrientation DisplayOrientation => DisplayOrientation.Default;

        public bool AdvertismentVisible
        {
            set { }
        }

        public IGraphics Graphics { get; }

        public WaveEngine.Common.System.ISystem System => null;

        public IIOManager IOManager { get; } = new NoContent();

        public IMusicPlayer MusicPlayer => null;

        public ISoundManager SoundManager => this.sound;

        public IMicrophone Microphone => this.sound;

        public IVideoPlayer VideoPlayer => null;

        public IInput InputManager { get; } = new ScriptedKeyboard();

        public IGuide Guide => null;

        public IFeatures Features => null;

        public IInAppPurchase InAppPurchase => null;

        public ICameraCapture CameraCapture => null;

        public ListenerFactory ListenersFactory { get; } = new NoSensors();

        public void Dispose()
        {
        }

        private class NoSensors : ListenerFactory
        {
        }
    }

    /// <summary>
    /// Keys held on each frame of a headless run: A held on frames 1 to 4, B pressed on frame 2
    /// and released on 3 (a capture), Escape pressed on 6 and released on 7 (the end of a
    /// recording); the run ends after the last frame.
    /// </summary>
    public class ScriptedKeyboard : IInput
    {
        private static readonly Keys[][] Script =
        {
            new Keys[0], new[] { Keys.A }, new[] { Keys.A, Keys.B }, new[] { Keys.A }, new[] { Keys.A },
            new Keys[0], new[] { Keys.Escape }, new Keys[0], new Keys[0],
        };

        private int frame;

        public event Action OnInputChanged;

        public bool Finished => this.frame >= Script.Length;

        public KeyboardState KeyboardGetState()
        {
            object state = new KeyboardState { IsConnected = true };
            foreach (Keys key in Script[Math.Min(this.frame++, Script.Length - 1)])
            {
                typeof(KeyboardState).GetField(key.ToString()).SetValue(state, ButtonState.Pressed);
            }

            return (KeyboardState)state;
        }

        public MouseState MouseGetState() => new MouseState { IsConnected = true };

        public GamePadState GamePadGetState(PlayerIndex playerIndex) => new GamePadState();

        public bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger) => false;

        public void TouchPanelGetState(ref TouchPanelState state)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Graphics that draw nothing; a clear fills the bound render target (or the screen) with
    /// its colour, which is what <see cref="IRenderTargetManager.GetData"/> gives back.
    /// </summary>
    public class HeadlessGraphics : IGraphics, ITextureManager, IRenderTargetManager
    {
        private readonly Dictionary<Texture, Color> cleared = new Dictionary<Texture, Color>();
        private readonly Texture screen = new RenderTarget(0, 0);
        private Texture bound;

        public HeadlessGraphics(int width, int height)
        {
            this.Width = width;
            this.Height = height;
            this.bound = this.screen;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public ITextureManager TextureManager => this;

        public IShaderManager ShaderManager => null;

        public IRenderTargetManager RenderTargetManager => this;

        public Dictionary<uint, object> VertexBufferHandles { get; } = new Dictionary<uint, object>();

        public Dictionary<uint, object> IndexBufferHandles { get; } = new Dictionary<uint, object>();

        public IRenderState RenderState => null;

        public Dictionary<uint, object> TextureHandles { get; } = new Dictionary<uint, object>();

        public DepthTexture DefaultDepthTexture => null;

        public Dictionary<uint, object> RenderTargetHandles { get; } = new Dictionary<uint, object>();

        public Dictionary<uint, object> DepthTextureHandles { get; } = new Dictionary<uint, object>();

        public bool RenderTargetActive => this.bound != this.screen;

        public bool IsMRTsupported => false;

        public bool IsDepthAsTextureSupported => false;

        public void Clear(ref Color color, ClearFlags flags, float depth, byte stencil)
        {
            this.cleared[this.bound] = color;
        }

        public void SetRenderTarget(DepthTexture depthTexture, params RenderTarget[] renderTargets)
        {
            this.bound = renderTargets != null && renderTargets.Length > 0 && renderTargets[0] != null ? renderTargets[0] : this.screen;
        }

        public Color[] GetData(RenderTarget renderTarget)
        {
            this.cleared.TryGetValue(renderTarget, out Color color);
            return Enumerable.Repeat(color, renderTarget.Width * renderTarget.Height).ToArray();
        }

        public RenderTarget CreateRenderTarget(int width, int height, PixelFormat pixelFormat) => new RenderTarget(width, height);

        public bool PixelFormatSupported(PixelFormat pixelFormat) => pixelFormat == PixelFormat.R8G8B8A8;

        public DepthTexture CreateDepthTexture(int width, int height) => new DepthTexture();

        public void DestroyRenderTarget(RenderTarget renderTarget) => this.cleared.Remove(renderTarget);

        public void DestroyDepthTexture(DepthTexture depthTexture)
        {
        }

        public T TargetFromHandle<T>(uint handle) => default(T);

        public T DepthFromHandle<T>(uint handle) => default(T);

        public void UploadTexture(Texture texture)
        {
        }

        public T TextureFromHandle<T>(uint handle) => default(T);

        public void DestroyTexture(Texture texture)
        {
        }

        public void SetData(Texture texture, byte[] data)
        {
        }

        public void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes)
        {
        }

        public Color[] GetData(Texture texture) => new Color[0];

        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
        }

        public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset)
        {
        }

        public void BindVertexBuffer(VertexBuffer vertexBuffer)
        {
        }

        public void BindIndexBuffer(IndexBuffer indexBuffer)
        {
        }

        public void ApplyRenderState(RenderStateDescription description, ref Viewport viewport, ref DepthRange depthRange)
        {
        }

        public void InvalidateState()
        {
        }

        public void UnsetBuffers()
        {
        }

        public void DestroyVertexBuffer(VertexBuffer vertexBuffer)
        {
        }

        public void DestroyIndexBuffer(IndexBuffer indexBuffer)
        {
        }

        public void ToPlatformViewMatrix(ref Matrix source, out Matrix target) => target = source;

        public void ToShaderMatrix(ref Matrix source, out Matrix target) => target = source;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// No sound device and no microphone.
    /// </summary>
    public class NoSound : ISoundManager, IMicrophone
    {
        public event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        public Dictionary<uint, int> SoundHandles { get; } = new Dictionary<uint, int>();

        public Dictionary<uint, int> InstanceHandles { get; } = new Dictionary<uint, int>();

        public bool IsRecording => false;

        public bool IsConnected => false;

        public uint CurrentSoundHandle => 0;

        public string RecordSoundPath => null;

        public void UploadSound(SoundBase sound)
        {
        }

        public void UploadSound(SoundBase sound, global::System.IO.Stream stream, int sampleRate, out uint soundHandle) => soundHandle = 0;

        public void DestroySound(SoundBase sound)
        {
        }

        public SoundInstance CreateInstance(SoundBase sound) => null;

        public void PlayInstance(SoundInstance instance)
        {
        }

        public void PauseInstance(SoundInstance instance)
        {
        }

        public void StopInstance(SoundInstance instance)
        {
        }

        public void Apply3D(SoundInstance instance, SoundEmitter emitter, SoundListener listener)
        {
        }

        public SoundState InstanceState(SoundInstance instance) => SoundState.Stopped;

        public void DestroyInstance(SoundInstance instance)
        {
        }

        public void UpdateInstanceSettings(SoundInstance instance)
        {
        }

        public void Start()
        {
        }

        public void Start(string recordSoundPath)
        {
        }

        public void Stop()
        {
        }

        public SoundBase GetRecordedSound() => null;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// No content and no storage files.
    /// </summary>
    public class NoContent : IIOManager
    {
        public string Location { get; set; }

        public global::System.IO.Stream OpenContentFile(string path) => throw new global::System.IO.FileNotFoundException(path);

        public bool ExistsContentFile(string path) => false;

        public bool ExistsStorageFile(string path) => false;

        public global::System.IO.Stream CreateStorageFile(string path) => throw new NotSupportedException();

        public global::System.IO.Stream OpenStorageFile(string path, FileMode mode) => throw new NotSupportedException();

        public global::System.IO.Stream OpenStorageFile(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();

        public void DeleteStorageFile(string path)
        {
        }

        public void MoveStorageFile(string oldPath, string newPath)
        {
        }

        public DateTimeOffset GetCreationTime(string path) => DateTimeOffset.MinValue;

        public string[] GetContentFileNames(string path) => new string[0];

        public string[] GetContentDirectories(string path) => new string[0];

        public string[] GetFileNames(string searchPattern) => new string[0];

        public void CreateDirectory(string directoryName)
        {
        }

        public void DeleteDirectory(string directoryName)
        {
        }

        public bool DirectoryExists(string directoryName) => false;

        public string[] GetDirectoryNames(string searchPattern) => new string[0];

        public byte[] GetRGBABytes(global::System.IO.Stream imageStream, out int imageWidth, out int imageHeight) => throw new NotSupportedException();

        public void SavePictureToLibrary(string path)
        {
        }

        public void SavePictureToLibrary(string fileName, global::System.IO.Stream fileStream)
        {
        }

        public void Dispose()
        {
        }
    }
}
