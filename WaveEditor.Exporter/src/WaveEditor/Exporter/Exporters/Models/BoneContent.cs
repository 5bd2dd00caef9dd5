namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// <see cref="NodeContent"/> that represents a bone.
    /// </summary>
    internal class BoneContent : NodeContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoneContent"/> class.
        /// </summary>
        public BoneContent()
        { }
    }
}
