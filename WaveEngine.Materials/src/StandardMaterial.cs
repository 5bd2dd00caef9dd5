namespace WaveEngine.Materials
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Graphics.VertexFormats;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// The standard material: a diffuse colour, optionally times a diffuse texture, lit by the
    /// scene's directional, point and spot lights over an ambient colour, plus an emissive
    /// colour. It is saved into .wmat files through the material model, with its textures by
    /// path.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Materials")]
    public class StandardMaterial : Material
    {
        /// <summary>
        /// The techniques, built once the graphics device exists: with and without lighting, with
        /// and without the diffuse texture.
        /// </summary>
        private static ShaderTechnique[] techniques;

        /// <summary>
        /// The shader parameters.
        /// </summary>
        private StandardParameters shaderParameters;

        /// <summary>
        /// The diffuse texture path.
        /// </summary>
        [DataMember(Name = "Diffuse1Path")]
        private string diffuse1Path;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardMaterial"/> class, drawn in the
        /// opaque layer.
        /// </summary>
        public StandardMaterial()
            : this(DefaultLayers.Opaque)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardMaterial"/> class.
        /// </summary>
        /// <param name="layerId">The id of the render layer.</param>
        public StandardMaterial(int layerId)
            : base(layerId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardMaterial"/> class.
        /// </summary>
        /// <param name="diffuseColor">The diffuse colour.</param>
        /// <param name="layerId">The id of the render layer.</param>
        public StandardMaterial(Color diffuseColor, int layerId)
            : base(layerId)
        {
            this.DiffuseColor = diffuseColor;
        }

        /// <summary>
        /// Gets or sets the diffuse colour.
        /// </summary>
        [DataMember]
        public Color DiffuseColor { get; set; }

        /// <summary>
        /// Gets or sets the ambient colour, the light a lit surface has where no light reaches.
        /// </summary>
        [DataMember]
        public Color AmbientColor { get; set; }

        /// <summary>
        /// Gets or sets the emissive colour, added whatever the light.
        /// </summary>
        [DataMember]
        public Color EmissiveColor { get; set; }

        /// <summary>
        /// Gets or sets the opacity, from 0 (transparent) to 1.
        /// </summary>
        [DataMember]
        public float Alpha { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the scene's light is applied.
        /// </summary>
        [DataMember]
        public bool LightingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the path of the diffuse texture, loaded when the material is initialized.
        /// Setting another path drops the texture loaded from the old one.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string Diffuse1Path
        {
            get
            {
                return this.diffuse1Path;
            }

            set
            {
                if (this.diffuse1Path != value)
                {
                    this.diffuse1Path = value;
                    this.Diffuse1 = null;
                    this.LoadTextures();
                }
            }
        }

        /// <summary>
        /// Gets or sets the path of the normal map (kept in the file; the plain shaders use no
        /// normal map).
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string NormalPath { get; set; }

        /// <summary>
        /// Gets or sets the path of the emissive map (kept in the file; the plain shaders use no
        /// emissive map).
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string EmissivePath { get; set; }

        /// <summary>
        /// Gets or sets the diffuse texture, bound to the shader's sampler of the same name.
        /// </summary>
        [DontRenderProperty]
        public Texture2D Diffuse1 { get; set; }

        /// <summary>
        /// Gets the current technique, from the lighting flag and the diffuse texture.
        /// </summary>
        public override string CurrentTechnique
        {
            get
            {
                return (this.LightingEnabled ? "Lit" : "Unlit") + (this.Diffuse1 != null ? "Diffuse" : "Color");
            }
        }

        /// <summary>
        /// Initializes the material: loads its textures from their paths.
        /// </summary>
        /// <param name="assets">The assets container.</param>
        public override void Initialize(AssetsContainer assets)
        {
            base.Initialize(assets);
            this.LoadTextures();
        }

        /// <summary>
        /// Sets the shader parameters: the colours, the alpha and the scene's lights.
        /// </summary>
        /// <param name="cached">Whether the parameters are already set.</param>
        public override void SetParameters(bool cached)
        {
            base.SetParameters(cached);

            if (!cached)
            {
                this.shaderParameters.DiffuseColor = this.DiffuseColor.ToVector4();
                this.shaderParameters.DiffuseColor.W *= this.Alpha;
                this.shaderParameters.AmbientColor = this.AmbientColor.ToVector4();
                this.shaderParameters.EmissiveColor = this.EmissiveColor.ToVector4();

                SceneLight.Get(this.renderManager, out this.shaderParameters.Light0, out this.shaderParameters.Light1, out this.shaderParameters.Light2, out this.shaderParameters.Light3, out this.shaderParameters.Light4, out this.shaderParameters.Light5, out this.shaderParameters.Light6, out this.shaderParameters.Light7);
                this.Parameters = this.shaderParameters;

                if (this.Diffuse1 != null)
                {
                    this.graphicsDevice.SetTexture(this.Diffuse1, 0);
                }
            }
        }

        /// <summary>
        /// Sets the default values: white, opaque, lit, no texture.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.DiffuseColor = Color.White;
            this.AmbientColor = Color.Black;
            this.EmissiveColor = Color.Black;
            this.Alpha = 1;
            this.LightingEnabled = true;
            this.shaderParameters = new StandardParameters();
            this.Parameters = this.shaderParameters;

            ShaderTechnique[] materialTechniques = StandardMaterial.GetTechniques();
            if (materialTechniques != null)
            {
                this.InitializeTechniques(materialTechniques);
            }
        }

        /// <summary>
        /// Gets the techniques, built on the first call once the graphics device exists.
        /// </summary>
        /// <returns>The techniques, or null without a graphics device.</returns>
        private static ShaderTechnique[] GetTechniques()
        {
            if (StandardMaterial.techniques == null && WaveServices.GraphicsDevice != null)
            {
                var positionNormal = new VertexBufferFormat(new[]
                {
                    new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElementProperties(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                });
                var positionNormalTexture = new VertexBufferFormat(new[]
                {
                    new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElementProperties(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                    new VertexElementProperties(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                });

                StandardMaterial.techniques = new[]
                {
                    new ShaderTechnique("UnlitColor", "vsStandard", "psStandard", VertexPosition.VertexFormat),
                    new ShaderTechnique("UnlitDiffuse", "vsStandard", "psStandard", VertexPositionTexture.VertexFormat, new[] { "DIFFUSE" }, new[] { "DIFFUSE" }),
                    new ShaderTechnique("LitColor", "vsStandard", "psStandard", positionNormal, new[] { "LIT" }, new[] { "LIT" }),
                    new ShaderTechnique("LitDiffuse", "vsStandard", "psStandard", positionNormalTexture, new[] { "LIT", "DIFFUSE" }, new[] { "LIT", "DIFFUSE" }),
                };
            }

            return StandardMaterial.techniques;
        }

        /// <summary>
        /// Loads the diffuse texture from its path, once the material has an assets container.
        /// </summary>
        private void LoadTextures()
        {
            if (this.assetsContainer != null && this.Diffuse1 == null && !string.IsNullOrEmpty(this.diffuse1Path))
            {
                this.Diffuse1 = this.assetsContainer.LoadAsset<Texture2D>(this.diffuse1Path);
            }
        }

        /// <summary>
        /// The shader parameters, one uniform per field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct StandardParameters
        {
            public Vector4 DiffuseColor;
            public Vector4 AmbientColor;
            public Vector4 EmissiveColor;
            public SceneLight.Light Light0;
            public SceneLight.Light Light1;
            public SceneLight.Light Light2;
            public SceneLight.Light Light3;
            public SceneLight.Light Light4;
            public SceneLight.Light Light5;
            public SceneLight.Light Light6;
            public SceneLight.Light Light7;
        }
    }
}
