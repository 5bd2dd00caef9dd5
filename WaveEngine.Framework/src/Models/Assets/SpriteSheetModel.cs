using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Graphics;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Model for SpriteSheet Assets.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "SpriteSheet")]
    public class SpriteSheetModel : TextureModel
    {
        /// <summary>
        /// The resources of the SpriteSheet
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public Dictionary<string, SpriteSheetResource> Resources;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteSheetModel" /> class.
        /// </summary>
        public SpriteSheetModel()
        {
            // Both dictionaries start empty so a freshly created sheet never holds null
            // collections before data is added.
            this.Resources = new Dictionary<string, SpriteSheetResource>();
            this.Animations = new Dictionary<string, SpriteSheetAnimation>();
        }

        /// <summary>
        /// Gets or sets the animations definition for the model
        /// </summary>
        /// <value>The animations.</value>
        [DataMember]
        [RenderPropertyAsAnimationList]
        public Dictionary<string, SpriteSheetAnimation> Animations { get; set; }

        /// <summary>
        /// Gets a value indicating the status of the Cooked SpriteSheet
        /// </summary>
        /// <value>The status.</value>
        [DataMember]
        [DontRenderProperty]
        public int Status { get; set; }

        /// <summary>
        /// Gets a value indicating whether spriteSheet is static
        /// </summary>
        /// <value>Whether the SpriteSheet is static.</value>
        [DataMember]
        [DontRenderProperty]
        public bool Static { get; set; }

        /// <summary>
        /// Texture max width
        /// </summary>
        [DataMember]
        [RenderPropertyAsSquare(Mask = 1)]
        public int MaxWidth { get; set; }

        /// <summary>
        /// Texture max height
        /// </summary>
        [DataMember]
        [RenderPropertyAsSquare(Mask = 1)]
        public int MaxHeight { get; set; }

        /// <summary>
        /// Texture padding
        /// </summary>
        [DataMember]
        [RenderProperty(Mask = 1)]
        public int Padding { get; set; }

        /// <summary>
        /// Texture spacing
        /// </summary>
        [DataMember]
        [RenderProperty(Mask = 1)]
        public int Spacing { get; set; }

        /// <summary>
        /// Gets or sets if the SpriteSheet keeps the order of the files or not.
        /// </summary>
        /// <value>Whether the order of the files is kept.</value>
        [DataMember]
        [RenderProperty(Mask = 1)]
        public bool KeepOrder { get; set; }
    }
}
