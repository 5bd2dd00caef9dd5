/*
 * Enumerates video capture devices through Media Foundation and, in the constructor, activates the
 * first device's media source and selects a format on its first stream. The ICameraCapture members
 * do nothing here: Start, Stop, recording and Update are empty, StopRecording returns null and
 * PreviewTexture is always null, so only IsConnected and State reflect anything. A private group
 * of helpers walks every media type of a source and reads each attribute key by index.
 */
using SharpDX.Mathematics.Interop;
using SharpDX.MediaFoundation;
using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    public class LazyCameraCapture : ICameraCapture
    {
        /// <summary>
        /// GUID passed to ActivateObject when a device is activated as a MediaSource.
        /// </summary>
        private readonly Guid mediaSourceGuid = Guid.Parse("279a808d-aec7-40c8-9c6b-a6b492c78a66");

        private Adapter adapter;

        // Media capture
        private Activate[] devices;
        /// <summary>
        /// Filled by SetDeviceFormat, and stays null if no source could be activated.
        /// </summary>
        private PresentationDescriptor presentationDesc;

        private CameraCaptureState state;
        public CameraCaptureState State => state;

        public VideoTexture PreviewTexture => null;

        public bool IsConnected => this.devices != null && this.devices.Length > 0;

        public LazyCameraCapture(Adapter adapter)
        {
            this.state = CameraCaptureState.NotInitialized;
            this.adapter = adapter;
            this.ListDevices();

            // Both steps tolerate failure: a missing or failing device yields a null source, and
            // SetDeviceFormat returns at once on null.
            var mediaSource = this.GetMediaSource(0);
            this.SetDeviceFormat(mediaSource, 0);
        }

        public void Start(CameraCaptureType cameraType)
        {
        }

        public void Stop()
        {
        }

        public void StartRecording(string videoFilePath)
        {
        }

        public string StopRecording()
        {
            return null;
        }

        public void Update(TimeSpan gameTime)
        {
        }

        void IDisposable.Dispose()
        {
        }

        private void ListDevices()
        {
            try
            {
                MediaAttributes attributes = new MediaAttributes(1);
                attributes.Set(CaptureDeviceAttributeKeys.SourceType, CaptureDeviceAttributeKeys.SourceTypeVideoCapture.Guid);

                this.devices = MediaFactory.EnumDeviceSources(attributes);
            }
            catch (Exception)
            {
                // When the call is not implemented
            }
        }

        /// <summary>
        /// Returns null when there are no devices or when activation throws; the exception is
        /// swallowed.
        /// </summary>
        private MediaSource GetMediaSource(int index)
        {
            MediaSource source = null;
            if (this.devices != null && this.devices.Length >= index)
            {
                try
                {
                    source = this.devices[index].ActivateObject<MediaSource>(this.mediaSourceGuid);
                }
                catch (Exception)
                {
                }
            }

            return source;
        }

        private void SetDeviceFormat(MediaSource source, int formatIndex)
        {
            if (source == null)
            {
                return;
            }

            source.CreatePresentationDescriptor(out this.presentationDesc);
            if (this.presentationDesc == null)
            {
                return;
            }

            RawBool selected;
            StreamDescriptor streamDescriptor;
            // Only the first stream of the presentation is examined.
            this.presentationDesc.GetStreamDescriptorByIndex(0, out selected, out streamDescriptor);

            MediaTypeHandler handler = streamDescriptor.MediaTypeHandler;
            // A format index outside 0 to MediaTypeCount - 1 leaves the current type unchanged;
            // with 4 types, for example, index 4 returns here.
            if (formatIndex < 0 || formatIndex >= handler.MediaTypeCount)
            {
                return;
            }

            MediaType mt;
            handler.GetMediaTypeByIndex(0, out mt);
            handler.CurrentMediaType = mt;
        }

        private void EnumerateCaptureFormats(MediaSource source)
        {
            PresentationDescriptor presDescriptor;
            source.CreatePresentationDescriptor(out presDescriptor);

            if (presDescriptor == null)
            {
                return;
            }

            RawBool fSelected;
            StreamDescriptor streamDescriptor;
            presDescriptor.GetStreamDescriptorByIndex(0, out fSelected, out streamDescriptor);

            MediaTypeHandler handler = streamDescriptor.MediaTypeHandler;

            int typeCount = handler.MediaTypeCount;
            // Each available media type of the first stream is passed on in index order.
            for (int typeIdx = 0; typeIdx < typeCount; typeIdx++)
            {
                MediaType mediaType;
                handler.GetMediaTypeByIndex(typeIdx, out mediaType);

                this.LogMediaType(mediaType);
            }
        }

        private void LogMediaType(MediaType type)
        {
            var nItems = type.Count;

            // Visits each attribute of the media type by index; because MediaType is accepted as
            // MediaAttributes, it can be passed straight to LogAttributeValueByIndex.
            for (int i = 0; i < type.Count; i++)
            {
                this.LogAttributeValueByIndex(type, i);
            }
        }

        private void LogAttributeValueByIndex(MediaAttributes attributes, int index)
        {
            Guid key;
            // Only the key at this index is read; the value is not fetched.
            attributes.GetByIndex(index, out key);
        }
    }
}
