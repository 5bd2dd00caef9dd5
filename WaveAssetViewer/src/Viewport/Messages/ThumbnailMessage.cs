using WaveEditor.Core.Services.Interfaces;

namespace WaveAssetViewer.Viewport.Messages
{
    /// <summary>
    /// Thumbnail message returned to Service.
    /// </summary>
    public class ThumbnailMessage : IMessage
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }
        
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size { get; set; }
    }
}
