namespace WaveEngine.Framework.Models.Settings.Categories
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.IO;

    /// <summary>
    /// Resources data.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Settings.Categories", Name = "OptimizationsData")]
    public class OptimizationsData : SerializableObject, ISettingCategory
    {
        /// <summary>
        /// Gets or sets a value indicating whether binarize resources.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Use Binary resources", Tooltip = "This option will binarize all project text resources to optimize size and obfuscate their content.")]
        [DataMember]
        public bool UseBinaryResources { get; set; }

        /// <summary>
        /// Overwrite to check explicit values.
        /// </summary>
        protected override void DefaultValues()
        {
            // Defaults to binary resources on when no serialized value overrides it.
            this.UseBinaryResources = true;
        }

        /// <summary>
        /// Fix potentials errors.
        /// This calss is not mandatory and values are restored by using serialization defaults
        /// </summary>
        /// <returns>True if model was fixed</returns>
        public bool CheckConsistency()
        {
            // Always reports a change, so any settings holding this category are always flagged as
            // modified.
            return true;
        }
    }
}
