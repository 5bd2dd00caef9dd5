using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    /// <summary>
    /// Message without fields; the type itself is all it conveys.
    /// </summary>
    public class ExploreSelectedFolderMessage : IMessage
    {
    }
}
