using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages.AssetViewer
{
    /// <summary>
    /// Message to change the text in the Asset Viewer
    /// </summary>
    public class TextMessage : IMessage
    {
        /// <summary>
        /// The text
        /// </summary>
        public string Text { get; set; }
    }
}
