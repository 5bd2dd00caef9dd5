namespace WaveEngine.Framework.Models
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Material model.
    /// </summary>
    [DataContract(Name = "Material", Namespace = "WaveEngine.Framework.Models")]
    public class MaterialModel : FileModel
    {
        /// <summary>
        /// Version.
        /// </summary>
        [DataMember()]
        public Version Version;

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        /// <value>The material.</value>
        [DataMember()]
        public Material Material { get; set; }

        /// <summary>
        /// Gets or sets the thumbnail.
        /// </summary>
        /// <value>
        /// The thumbnail.
        /// </value>
        [DataMember()]
        public byte[] Thumbnail { get; set; }

        /// <summary>
        /// Creates a new object containing the copy of this instance
        /// </summary>
        /// <returns>This instance's copy</returns>
        public override object Clone()
        {
            // The base clone is expected to be a MaterialModel; if it is not, the cast yields null
            // and the next line throws.
            var copy = (base.Clone() as MaterialModel);

            // The material is cloned so the copy does not share it with this instance. A null
            // Material throws here.
            copy.Material = this.Material.Clone();

            return copy;
        }
    }
}
