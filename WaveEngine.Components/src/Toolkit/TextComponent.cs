namespace WaveEngine.Components.Toolkit
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;

    /// <summary>
    /// The text of a 2D entity; the editor frames it by its origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Toolkit")]
    public class TextComponent : Component
    {
        /// <summary>
        /// Gets or sets the origin of the text, as a fraction of its rectangle.
        /// </summary>
        [DataMember]
        public Vector2 Origin { get; set; }
    }
}
