/*
 * Captures camera video through Media Foundation device enumeration and a helper library that is
 * extracted from embedded resources and driven through a dynamic object. The constructor
 * enumerates video devices and loads the helper, swallowing any exception. Start chooses a device
 * and builds the preview texture, whose Direct3D pointers go to the helper; StartRecording and
 * StopRecording then switch recording to a file. State goes from NotInitialized to Initialized on
 * Start, to Recording on StartRecording, and back to Initialized on StopRecording.
 */
using SharpDX.MediaFoundation;
using System;
using System.IO;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Media;
using WaveEngine.DirectX;

namespace WaveEngine.Adapter.Media
{
    public class CameraCapture : ICameraCapture
    {
        /// <summary>
        /// Created by reflection in LoadNativeCapture; as a dynamic value its members are bound
        /// only at run time, so a missing member fails when it is called.
        /// </summary>
        private dynamic nativeCameraCapture;
        private Adapter adapter;

        private string currentPath;
        /// <summary>
        /// Stays null if enumeration throws, which makes IsConnected false.
        /// </summary>
        private Activate[] devices;

        public VideoTexture PreviewTexture { get; private set; }
        public bool IsConnected => this.devices != null && this.devices.Length > 0;

        public CameraCaptureState State { get; private set; }

        public CameraCapture(Adapter adapter)
        {
            this.adapter = adapter;
            this.State = CameraCaptureState.NotInitialized;
            this.currentPath = null;
            // Starts with zero width and height, which CreateTexture treats as not yet built.
            this.PreviewTexture = new VideoTexture()
            {
                 Levels = 0,
            };

            this.InitializeCapture();
        }

        public void Start(CameraCaptureType cameraType)
        {
            if (!this.IsConnected)
            {
                throw new InvalidOperationException("There are no camera devices");
            }

            if (this.State != CameraCaptureState.NotInitialized)
            {
                this.Stop();
            }

            // The enum's numeric value is used as a device index, and SetDevice clamps it to the
            // last device.
            this.SetDevice((int)cameraType);

            this.State = CameraCaptureState.Initialized;
        }

        public void Stop()
        {
        }

        public void StartRecording(string videoFilePath)
        {
            if (this.State == CameraCaptureState.Recording)
            {
                return;
            }

            if (this.State == CameraCaptureState.NotInitialized)
            {
                throw new InvalidOperationException("CameraCapture is not started. Call Start(...) method before StartRecording(...)");
            }

            // The path is kept so that StopRecording can return it; any file already there is
            // removed first, and File.Delete does not throw when the file is missing.
            this.currentPath = videoFilePath;
            File.Delete(this.currentPath);

            this.nativeCameraCapture.StartRecording(this.currentPath);

            this.State = CameraCaptureState.Recording;
        }

        public string StopRecording()
        {
            if (this.State != CameraCaptureState.Recording)
            {
                return null;
            }

            this.nativeCameraCapture.StopRecording();
            this.State = CameraCaptureState.Initialized;

            return this.currentPath;
        }

        public void Update(TimeSpan gameTime)
        {
        }

        private void InitializeCapture()
        {
            try
            {
                MediaAttributes attributes = new MediaAttributes(1);
                attributes.Set(CaptureDeviceAttributeKeys.SourceType, CaptureDeviceAttributeKeys.SourceTypeVideoCapture.Guid);

                this.devices = MediaFactory.EnumDeviceSources(attributes);
                // Runs only after enumeration succeeds; an exception from either call is caught
                // below, so devices may be set while nativeCameraCapture stays null, a case that
                // SetDevice's own catch absorbs.
                this.LoadNativeCapture();
            }
            catch (Exception)
            {
                // When the call is not implemented
            }
        }

        private void LoadNativeCapture()
        {
            string currentAssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            string libraryName;
            if (Environment.Is64BitProcess)
            {
                libraryName = "WaveEngine.Adapter.Video.amd64.dll";
            }
            else
            {
                libraryName = "WaveEngine.Adapter.Video.x86.dll";
            }

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(this.GetType());
            string libraryResource = assembly.GetName().Name + "." + libraryName;

            // The temp folder name follows the pattern _<library>.<assembly version>, so each
            // assembly version extracts into its own folder and a library already extracted there
            // is reused instead of copied again.
            string libraryVersion = string.Format("_{0}.{1}", libraryName, assembly.GetName().Version);
            string tempPath = Path.Combine(Path.GetTempPath(), libraryVersion);
            if(!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            string libraryDllPath = Path.Combine(tempPath, libraryName);

            if(!File.Exists(libraryDllPath))
            {
                using (Stream stream = assembly.GetManifestResourceStream(libraryResource))
                {
                    using (var fileStream = new FileStream(libraryDllPath, FileMode.Create))
                    {
                        // Copies the resource one byte at a time, Stream.Length bytes in all.
                        for (int i = 0; i < stream.Length; i++)
                        {
                            fileStream.WriteByte((byte)stream.ReadByte());
                        }

                        fileStream.Close();
                    }
                }
            }

            System.Reflection.Assembly loadedAssembly = System.Reflection.Assembly.LoadFrom(libraryDllPath);
            var nativeType = loadedAssembly.GetType("SolreNix.NativeCameraCapture");
            this.nativeCameraCapture = Activator.CreateInstance(nativeType);
        }

        private void SetDevice(int index)
        {
            if (this.devices != null)
            {
                // An index past the end falls to the last device: with 2 devices, index 5 becomes
                // 1.
                index = Math.Min(index, this.devices.Length - 1);

                try
                {
                    // The helper reports Width and Height after capture starts, and those values
                    // size the preview texture; a failing dynamic call is swallowed.
                    this.nativeCameraCapture.StartCapture(this.devices[index].NativePointer);
                    this.CreateTexture(this.nativeCameraCapture.Width, this.nativeCameraCapture.Height);
                }
                catch (Exception)
                {
                    // When the call is not implemented
                }
            }
        }

        private void CreateTexture(int width, int height)
        {
            // The texture is rebuilt on first use, or when either width or height differs from
            // the current size.
            if((this.PreviewTexture.Width == 0 && this.PreviewTexture.Height == 0) ||
               (this.PreviewTexture.Width != width || this.PreviewTexture.Height != height))
            {
                // A handle of zero means nothing has been uploaded yet, so only an existing
                // texture is destroyed.
                if (this.PreviewTexture.TextureHandle != 0)
                {
                    this.adapter.Graphics.TextureManager.DestroyTexture(this.PreviewTexture);
                }

                this.PreviewTexture.Width = width;
                this.PreviewTexture.Height = height;
                // Faces is 1 only while UploadTexture runs and is set back to 0 afterwards.
                this.PreviewTexture.Faces = 1;
                this.adapter.Graphics.TextureManager.UploadTexture(this.PreviewTexture);
                this.PreviewTexture.Faces = 0;

                // The uploaded texture is fetched as a Direct3D texture so that its native
                // pointer, together with the device context pointer, can be handed to the helper.
                var nativeTexture = this.adapter.Graphics.TextureManager.TextureFromHandle<DXTexture>(this.PreviewTexture.TextureHandle);
                this.nativeCameraCapture.SetD3DTexture(this.adapter.GraphicsDevice.ContextDirect3D.NativePointer, nativeTexture.Texture.NativePointer);
            }
        }

        public void Dispose()
        {
            if (this.State != CameraCaptureState.NotInitialized)
            {
                this.Stop();
            }
        }
    }
}
