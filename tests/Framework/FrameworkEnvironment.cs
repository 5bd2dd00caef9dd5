using System;
using System.Collections.Generic;
using System.Reflection;
using WaveEngine.Common;
using WaveEngine.Common.Features;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Guide;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Input;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Common.Media;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// The services a scene needs, registered once, without a platform adapter: a platform over
    /// an application of fixed size, the assets service over the content files the tests put in
    /// <see cref="ContentFiles"/>, and a graphics device over a graphics layer that draws nothing
    /// and keeps the pixels of the textures it is given. The tests share the static
    /// <see cref="WaveServices"/>, so they run one at a time. The graphics layer records the
    /// techniques created from the shader sources, the effects applied (with their world matrix)
    /// and the draw calls, and, as the platform's OpenGL adapter, asks for GLSL.
    /// </summary>
    public static class FrameworkEnvironment
    {
        public const string CollectionName = "WaveServices";

        private static readonly object Gate = new object();

        private static GraphicsDevice graphicsDevice;

        /// <summary>
        /// Gets the content files (exported assets) by path.
        /// </summary>
        public static Dictionary<string, byte[]> ContentFiles { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// Gets the techniques created, by effect type and technique name, with their vertex
        /// shader source.
        /// </summary>
        public static Dictionary<string, string> CreatedTechniques { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the geometry shader sources and symbols that techniques were created with.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, string[]>> CreatedGeometryShaders { get; } = new Dictionary<string, KeyValuePair<string, string[]>>();

        /// <summary>
        /// Gets the effects applied, each with the world matrix it was applied with, in order.
        /// </summary>
        public static List<KeyValuePair<Effect, Matrix>> AppliedEffects { get; } = new List<KeyValuePair<Effect, Matrix>>();

        /// <summary>
        /// Gets the sampler states the textures were set with, in order.
        /// </summary>
        public static List<SamplerStateDescription> TextureSamplers { get; } = new List<SamplerStateDescription>();

        /// <summary>
        /// Gets the number of draw calls.
        /// </summary>
        public static int DrawCalls { get; set; }

        /// <summary>
        /// Creates a scene and initializes it as the screen context manager does.
        /// </summary>
        /// <returns>The initialized scene.</returns>
        public static TestScene CreateInitializedScene()
        {
            lock (Gate)
            {
                if (graphicsDevice == null)
                {
                    if (Game.Current == null)
                    {
                        new Game();
                    }

                    var application = new FakeApplication();
                    WaveServices.RegisterService(new Platform(application));

                    // Camera keeps the platform in a static taken on first touch; a serializer test
                    // that compiled a model over the camera types may have touched it before.
                    typeof(WaveEngine.Framework.Graphics.Camera).GetField("platformService", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, WaveServices.Platform);
                    WaveServices.RegisterService(new Assets(application.Adapter.IOManager));
                    WaveServices.RegisterService((Storage)Activator.CreateInstance(
                        typeof(Storage), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { application.Adapter.IOManager }, null));

                    // Game.Initialize builds the device from the adapter's graphics the same way.
                    graphicsDevice = (GraphicsDevice)Activator.CreateInstance(
                        typeof(GraphicsDevice),
                        BindingFlags.Instance | BindingFlags.NonPublic,
                        null,
                        new object[] { new FakeGraphics() },
                        null);
                    WaveServices.RegisterService(graphicsDevice);
                }
            }

            // The scene names its assets container by its hash code, which Mono derives from the
            // object's address: a new scene may take the code of an earlier one that was never disposed.
            var scene = new TestScene();
            WaveServices.Assets.RemoveContainer(scene.GetType().Name + scene.GetHashCode());
            scene.Initialize(graphicsDevice);
            return scene;
        }

        /// <summary>
        /// An application of fixed size over an adapter of the given platform.
        /// </summary>
        internal class FakeApplication : IApplication
        {
            public FakeApplication(PlatformType platform = default(PlatformType))
            {
                this.Adapter = new FakeAdapter(platform);
            }

            public IAdapter Adapter { get; private set; }

            public bool FullScreen { get; set; }

            public int Width => 800;

            public int Height => 600;

            public double FrameRate => 60;

            public bool IsEditor => false;

            public ExecutionMode ExecutionMode => ExecutionMode.Game;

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

        private class FakeAdapter : IAdapter
        {
            public FakeAdapter(PlatformType platform)
            {
                this.Platform = platform;
            }

            public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

            public event EventHandler<DisplayOrientation> OnDisplayOrientationChanged;

            public event EventHandler<BoolEventArgs> NativeAdVisibilityChanged;

            public PlatformType Platform { get; }

            public PlatformFamily PlatformFamily => default(PlatformFamily);

            public AdapterType AdapterType => AdapterType.OpenTK;

            public string OperatingSystem => "test";

            public string OSVersion => "test";

            public string DeviceUniqueID => "test";

            public string UserAgent => "test";

            public string AppVersion => "test";

            public string DeviceModel => "test";

            public string DeviceMake => "test";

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

            public IIOManager IOManager { get; } = new FakeIOManager();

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

        private class FakeIOManager : IIOManager
        {
            public string Location { get; set; }

            public global::System.IO.Stream OpenContentFile(string path) => ContentFiles.TryGetValue(path, out byte[] content) ? new global::System.IO.MemoryStream(content) : throw new global::System.IO.FileNotFoundException(path);

            public bool ExistsContentFile(string path) => ContentFiles.ContainsKey(path);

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

        private class FakeGraphics : IGraphics
        {
            public int Width { get; set; } = 800;

            public int Height { get; set; } = 600;

            public ITextureManager TextureManager { get; } = new FakeTextureManager();

            public IShaderManager ShaderManager { get; } = new FakeShaderManager();

            public IRenderTargetManager RenderTargetManager { get; } = new FakeRenderTargetManager();

            public Dictionary<uint, object> VertexBufferHandles { get; } = new Dictionary<uint, object>();

            public Dictionary<uint, object> IndexBufferHandles { get; } = new Dictionary<uint, object>();

            public IRenderState RenderState => null;

            public void Clear(ref Color color, ClearFlags flags, float depth, byte stencil)
            {
            }

            public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
            {
                DrawCalls++;
            }

            public void DrawVertexBuffer(int numVertices, int primitiveCount, PrimitiveType primitiveType, VertexBuffer vertexBuffer, int vertexOffset, IndexBuffer indexBuffer, int indexOffset)
            {
                DrawCalls++;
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

            public void ToPlatformViewMatrix(ref Matrix source, out Matrix target)
            {
                target = source;
            }

            public void ToShaderMatrix(ref Matrix source, out Matrix target)
            {
                target = source;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Draws into the screen only: no render target is ever bound.
        /// </summary>
        private class FakeRenderTargetManager : IRenderTargetManager
        {
            public DepthTexture DefaultDepthTexture => null;

            public Dictionary<uint, object> RenderTargetHandles { get; } = new Dictionary<uint, object>();

            public Dictionary<uint, object> DepthTextureHandles { get; } = new Dictionary<uint, object>();

            public bool RenderTargetActive => false;

            public bool IsMRTsupported => false;

            public bool IsDepthAsTextureSupported => false;

            public bool PixelFormatSupported(PixelFormat pixelFormat) => false;

            public RenderTarget CreateRenderTarget(int width, int height, PixelFormat pixelFormat) => throw new NotSupportedException();

            public DepthTexture CreateDepthTexture(int width, int height) => throw new NotSupportedException();

            public void DestroyRenderTarget(RenderTarget renderTarget)
            {
            }

            public void DestroyDepthTexture(DepthTexture depthTexture)
            {
            }

            public void SetRenderTarget(DepthTexture depthTexture, params RenderTarget[] renderTargets)
            {
            }

            public T TargetFromHandle<T>(uint handle) => default(T);

            public T DepthFromHandle<T>(uint handle) => default(T);

            public Color[] GetData(RenderTarget renderTarget) => throw new NotSupportedException();
        }

        /// <summary>
        /// Records the techniques and the applied effects. A technique never created (its shader
        /// source is not shipped) answers with an empty format, so its draws still go through.
        /// </summary>
        private class FakeShaderManager : IShaderManager
        {
            private readonly Dictionary<string, VertexBufferFormat> formats = new Dictionary<string, VertexBufferFormat>();

            public void CreateTechnique(Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols)
            {
                this.Record(parentEffect, techniqueName, global::System.Text.Encoding.UTF8.GetString(vsSource), vbLayout);
            }

            public void CreateTechnique(Effect parentEffect, string techniqueName, byte[] vsSource, byte[] psSource, byte[] gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
            {
                this.Record(parentEffect, techniqueName, global::System.Text.Encoding.UTF8.GetString(vsSource), vbLayout);
            }

            public void CreateTechnique(Effect parentEffect, string techniqueName, string vsSource, string psSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols)
            {
                this.Record(parentEffect, techniqueName, vsSource, vbLayout);
            }

            public void CreateTechnique(Effect parentEffect, string techniqueName, string vsSource, string psSource, string gsSource, VertexBufferFormat vbLayout, string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
            {
                this.Record(parentEffect, techniqueName, vsSource, vbLayout);
                CreatedGeometryShaders[Key(parentEffect, techniqueName)] = new KeyValuePair<string, string[]>(gsSource, geometryShaderSymbols);
            }

            public bool TechniqueExists(Effect effect, string techniqueName) => this.formats.ContainsKey(Key(effect, techniqueName));

            public VertexBufferFormat GetShaderTechniqueFormat(Effect effect, string techniqueName) =>
                this.formats.TryGetValue(Key(effect, techniqueName), out VertexBufferFormat format) ? format : new VertexBufferFormat(new VertexElementProperties[0]);

            public void ApplyEffect(Effect effect)
            {
                effect.SetParameters(false);
                AppliedEffects.Add(new KeyValuePair<Effect, Matrix>(effect, effect.Matrices.World));
            }

            public void SetTexture(Texture texture, int slot, SamplerStateDescription samplerState, TextureSlotUsage textureUsage)
            {
                TextureSamplers.Add(samplerState);
            }

            private static string Key(Effect effect, string techniqueName) => effect.GetType().Name + "." + techniqueName;

            private void Record(Effect effect, string techniqueName, string vsSource, VertexBufferFormat format)
            {
                this.formats[Key(effect, techniqueName)] = format;
                CreatedTechniques[Key(effect, techniqueName)] = vsSource;
            }
        }

        /// <summary>
        /// Keeps the pixels of the textures; gives back the first level of an RGBA8 texture.
        /// </summary>
        private class FakeTextureManager : ITextureManager
        {
            public Dictionary<uint, object> TextureHandles { get; } = new Dictionary<uint, object>();

            public void UploadTexture(Texture texture)
            {
                texture.IsUploaded = true;
            }

            public T TextureFromHandle<T>(uint handle) => default(T);

            public void DestroyTexture(Texture texture)
            {
                texture.IsUploaded = false;
            }

            public void SetData(Texture texture, byte[] data)
            {
                throw new NotSupportedException();
            }

            public void SetData(Texture texture, IntPtr dataPointer, int sizeInBytes)
            {
                throw new NotSupportedException();
            }

            public Color[] GetData(Texture texture)
            {
                byte[] rgba = texture.Data[0][0];
                var colors = new Color[texture.Width * texture.Height];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = new Color(rgba[4 * i], rgba[(4 * i) + 1], rgba[(4 * i) + 2], rgba[(4 * i) + 3]);
                }

                return colors;
            }
        }
    }

    /// <summary>
    /// The tests that use <see cref="WaveServices"/> run one after another.
    /// </summary>
    [CollectionDefinition(FrameworkEnvironment.CollectionName, DisableParallelization = true)]
    public class WaveServicesCollection
    {
    }

    /// <summary>
    /// A scene whose content the tests add after initialization.
    /// </summary>
    public class TestScene : Scene
    {
        protected override void CreateScene()
        {
        }
    }
}
