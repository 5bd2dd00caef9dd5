namespace WaveEngine.Framework.Models.Assets
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.IO;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Animation;
    using WaveEngine.Framework.Models.Profiles;

    /// <summary>
    /// Asset element model
    /// </summary>
    [System.Xml.Serialization.XmlType("AssetElement")]
    [DataContract(Name = "AssetElement", Namespace = "WaveEngine.Framework.Models.Assets")]
    public class AssetElement : SerializableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetElement"/> class.
        /// </summary>
        public AssetElement()
        {
            // Both lists start empty so that newly created assets never expose null collections.
            this.Profiles = new List<ExportProfileModel>();
            this.AssociatedFiles = new List<string>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [ZIP compress].
        /// </summary>
        [DataMember]
        [RenderProperty(RenderPosition = RenderPosition.Bottom)]
        public bool ZipCompress { get; set; }

        /// <summary>
        /// The export profiles of this asset
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public List<ExportProfileModel> Profiles;

        /// <summary>
        /// Gets or sets the associated files with this asset
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public List<string> AssociatedFiles { get; set; }
    }

    /// <summary>
    /// Cubemap model
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "CubeMap")]
    public class CubeMapModel : AssetElement
    {
        /// <summary>
        /// Gets or sets the antialias type.
        /// </summary>
        [DataMember]
        public TextureModel.TextureAntialiasType AntialiasType { get; set; }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            // Cubemaps default to smooth antialiasing when default values are applied.
            this.AntialiasType = TextureModel.TextureAntialiasType.Smooth;
        }
    }

    /// <summary>
    /// font model
    /// </summary>
    [DataContract(Name = "Font", Namespace = "WaveEngine.Framework.Models.Assets")]
    public class FontModel : AssetElement
    {
        /// <summary>
        /// Gets or sets the font family
        /// </summary>
        [DataMember]
        public string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the font size
        /// </summary>
        [DataMember]
        [RenderPropertyAsFInput(0, float.MaxValue)]
        public float FontSize { get; set; }

        /// <summary>
        /// Gets or sets the extra space between characters
        /// </summary>
        [DataMember]
        [RenderPropertyAsInput(0, int.MaxValue)]
        public int Spacing { get; set; }

        /// <summary>
        /// Gets or sets the space size of the words
        /// </summary>
        [DataMember]
        [RenderPropertyAsInput(0, int.MaxValue)]
        public int InnerSpacing { get; set; }

        /// <summary>
        /// Gets or sets the default character
        /// </summary>
        [DataMember]
        public char DefaultCharacter { get; set; }

        /// <summary>
        /// Gets or sets the character sets
        /// </summary>
        [DataMember]
        public FontSet CharacterSet { get; set; }

        /// <summary>
        /// Gets or sets the custom character set
        /// </summary>
        [DataMember]
        public string CustomSet { get; set; }

        /// <summary>
        /// Font sets
        /// </summary>
        public enum FontSet
        {
            /// <summary>
            /// ASCII character set
            /// </summary>
            ASCII,

            /// <summary>
            /// Custom character set
            /// </summary>
            Custom,
        }
    }

    /// <summary>
    /// material element model
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Material")]
    public class ModelMaterialModel
    {
        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ambient color
        /// </summary>
        [DataMember]
        public Color AmbientColor { get; set; }

        /// <summary>
        /// Gets or sets the diffuse color
        /// </summary>
        [DataMember]
        public Color DiffuseColor { get; set; }

        /// <summary>
        /// Gets or sets the emissive color
        /// </summary>
        [DataMember]
        public Color EmissiveColor { get; set; }

        /// <summary>
        /// Gets or sets the specular color
        /// </summary>
        [DataMember]
        public Color SpecularColor { get; set; }

        /// <summary>
        /// Gets or sets the opacity
        /// </summary>
        [DataMember]
        public float Opacity { get; set; }

        /// <summary>
        /// Gets or sets the ambient texture file
        /// </summary>
        [DataMember]
        public string AmbientTextureFile { get; set; }

        /// <summary>
        /// Gets or sets the diffuse texture file
        /// </summary>
        [DataMember]
        public string DiffuseTextureFile { get; set; }

        /// <summary>
        /// Gets or sets the normal texture file
        /// </summary>
        [DataMember]
        public string NormalTextureFile { get; set; }

        /// <summary>
        /// Gets or sets the emissive texture file
        /// </summary>
        [DataMember]
        public string EmissiveTextureFile { get; set; }

        /// <summary>
        /// Gets or sets the specular texture file
        /// </summary>
        [DataMember]
        public string SpecularTextureFile { get; set; }
    }

    /// <summary>
    /// mesh element model
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Mesh")]
    public class MeshModel
    {
        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the vertices count
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public int NumVertices { get; set; }

        /// <summary>
        /// Gets or sets the faces count
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public int NumFaces { get; set; }

        /// <summary>
        /// Gets or sets the material index
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public int MaterialIndex { get; set; }
    }

    /// <summary>
    /// model element model
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Model")]
    public class ModelAssetModel : AssetElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelAssetModel"/> class.
        /// </summary>
        public ModelAssetModel()
        {
            // Nodes, Materials and EmbeddedResources are not created here and may be null until
            // filled by import or deserialization.
            this.Meshes = new List<MeshModel>();
            this.Clips = new List<AnimationClipModel>();
            this.SourceAnimationTracks = new List<AnimationTrackModel>();
        }

        /// <summary>
        /// Event raised when the element is deserialized
        /// </summary>
        /// <param name="streamingContext">the serialization context</param>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(StreamingContext streamingContext)
        {
            // Each clip's back-reference to its model is not serialized, so it is restored after
            // loading.
            this.Clips?.ForEach(c => c.ModelAsset = this);
        }

        /// <summary>
        /// Gets or sets the node information
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<string> Nodes { get; set; }

        /// <summary>
        /// Gets or sets the list of materials
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<ModelMaterialModel> Materials { get; set; }

        /// <summary>
        /// Gets or sets the list of meshes
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<MeshModel> Meshes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the need swap the face orientation.
        /// </summary>
        [DataMember]
        public bool SwapWindingOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the need to generate the tangent space.
        /// </summary>
        [DataMember]
        public bool GenerateTangentSpace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the animation will be exported.
        /// </summary>
        [RenderProperty(Tag = 1, CustomPropertyName = "Export Animations", RenderPosition = RenderPosition.Middle, Tooltip = "Export animations in the final asset")]
        [DataMember]
        public bool ExportAnimations { get; set; } = true;

        /// <summary>
        /// Gets or sets the list of embedded resources
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<string> EmbeddedResources { get; set; }

        /// <summary>
        /// Gets or sets the list of source animations tracks
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<AnimationTrackModel> SourceAnimationTracks { get; set; }

        /// <summary>
        /// Gets or sets the animation clips.
        /// </summary>
        [DataMember]
        [RenderPropertyAsList(true, true, true, true, null, null, null, null, null, null, null, null,
            RenderPosition = RenderPosition.Middle,
            AttatchToTag = 1,
            AttachToValue = true,
            AddItemAction = nameof(AddClip),
            SelectionChangedItemAction = nameof(SelectedClipChanged))]
        public List<AnimationClipModel> Clips { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current instance has animations..
        /// </summary>
        public bool HasAnimations
        {
            // This is false when Clips is null or empty.
            get { return this.Clips?.Count > 0; }
        }

        /// <summary>
        /// Event raised when the selected animation changed
        /// </summary>
        public event EventHandler<AnimationClipModel> SelectedAnimationChanged;

        /// <summary>
        /// Add a new animation clip
        /// </summary>
        /// <param name="clip">The animation to add</param>
        public void AddClip(AnimationClipModel clip)
        {
            // A new clip is linked to this model and seeded from the first source track. With no
            // tracks it gets only a 30 fps framerate.
            clip.ModelAsset = this;
            var firstTrack = this.SourceAnimationTracks.FirstOrDefault();
            if (firstTrack != null)
            {
                clip.Name = firstTrack.Name;
                clip.SourceTrack = firstTrack.Name;
                clip.Framerate = firstTrack.Framerate;
                clip.EndTime = firstTrack.Duration;
                // The first node becomes the root motion node. This requires Nodes to be non-null
                // when tracks exist.
                clip.RootMotionNode = this.Nodes.FirstOrDefault();
                clip.InPlaceMode = AnimationInPlaceMode.Center;
            }
            else
            {
                clip.Framerate = 30;
            }
        }

        /// <summary>
        /// Event raised when selected item map change
        /// </summary>
        /// <param name="clip">The new selected clip</param>
        public void SelectedClipChanged(AnimationClipModel clip)
        {
            this.SelectedAnimationChanged?.Invoke(this, clip);
        }

        /// <summary>
        /// Find a track by name
        /// </summary>
        /// <param name="name">the track name</param>
        /// <returns>the track</returns>
        public AnimationTrackModel FindTrack(string name)
        {
            // The first track with that name is returned, or null when there is none.
            return this.SourceAnimationTracks.Where(t => t.Name == name).FirstOrDefault();
        }
    }

    /// <summary>
    /// Node model
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Node")]
    public class NodeModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeModel"/> class.
        /// </summary>
        public NodeModel()
        {
            // The constructor only creates the meshes and children lists. Parent stays null for a
            // root node.
            this.Meshes = new List<MeshModel>();
            this.Children = new List<NodeModel>();
        }

        /// <summary>
        /// Gets or sets the node name
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the node meshes
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<MeshModel> Meshes { get; set; }

        /// <summary>
        /// Gets or sets the node parent
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public NodeModel Parent { get; set; }

        /// <summary>
        /// Gets or sets the node children
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public List<NodeModel> Children { get; set; }

        /// <summary>
        /// Gets or sets the world position
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the world orientation
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public Quaternion Orientation { get; set; }

        /// <summary>
        /// Gets or sets the world scale
        /// </summary>
        [DataMember]
        [DontRenderPropertyAttribute]
        public Vector3 Scale { get; set; }
    }
}
