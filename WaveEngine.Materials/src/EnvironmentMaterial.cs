namespace WaveEngine.Materials
{
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// A reflective material: the surface shows the cube map seen in the reflection of the view
    /// ray, mixed over white by <see cref="EnvironmentAmount"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Materials")]
    public class EnvironmentMaterial : Material
    {
        /// <summary>
        /// The techniques, built once the graphics device exists.
        /// </summary>
        private static ShaderTechnique[] techniques;

        /// <summary>
        /// The shader parameters.
        /// </summary>
        private EnvironmentParameters shaderParameters;

        /// <summary>
        /// The cube map path.
        /// </summary>
        [DataMember(Name = "EnvironmentPath")]
        private string environmentPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentMaterial"/> class, drawn in the
        /// opaque layer.
        /// </summary>
        public EnvironmentMaterial()
            : base(DefaultLayers.Opaque)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scene's light shades the surface.
        /// </summary>
        [DataMember]
        public bool LightingEnabled { get; set; }

        /// <summary>
        /// Gets or sets how much of the reflection shows, from 0 (white) to 1 (all reflection).
        /// </summary>
        [DataMember]
        public float EnvironmentAmount { get; set; }

        /// <summary>
        /// Gets or sets the path of the exported cube map, loaded when the material is
        /// initialized. Setting another path drops the cube map loaded from the old one.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.CubeMap)]
        public string EnvironmentPath
        {
            get
            {
                return this.environmentPath;
            }

            set
            {
                if (this.environmentPath != value)
                {
                    this.environmentPath = value;
                    this.Environment = null;
                    this.LoadEnvironment();
                }
            }
        }

        /// <summary>
        /// Gets or sets the cube map, bound to the shader's sampler of the same name.
        /// </summary>
        [DontRenderProperty]
        public TextureCube Environment { get; set; }

        /// <summary>
        /// Gets the current technique, from the lighting flag.
        /// </summary>
        public override string CurrentTechnique
        {
            get
            {
                return this.LightingEnabled ? "LitEnvironment" : "Environment";
            }
        }

        /// <summary>
        /// Initializes the material: loads its cube map from its path.
        /// </summary>
        /// <param name="assets">The assets container.</param>
        public override void Initialize(AssetsContainer assets)
        {
            base.Initialize(assets);
            this.LoadEnvironment();
        }

        /// <summary>
        /// Sets the shader parameters: the camera position, the amount and the scene's lights.
        /// </summary>
        /// <param name="cached">Whether the parameters are already set.</param>
        public override void SetParameters(bool cached)
        {
            base.SetParameters(cached);

            if (!cached)
            {
                Camera camera = this.renderManager?.CurrentDrawingCamera;
                Vector3 cameraPosition = camera != null ? camera.Position : Vector3.Zero;
                this.shaderParameters.CameraPosition = new Vector4(cameraPosition.X, cameraPosition.Y, cameraPosition.Z, 1);
                this.shaderParameters.EnvironmentAmount = this.EnvironmentAmount;

                SceneLight.Get(this.renderManager, out this.shaderParameters.Light0, out this.shaderParameters.Light1, out this.shaderParameters.Light2, out this.shaderParameters.Light3, out this.shaderParameters.Light4, out this.shaderParameters.Light5, out this.shaderParameters.Light6, out this.shaderParameters.Light7);
                this.Parameters = this.shaderParameters;

                if (this.Environment != null)
                {
                    this.graphicsDevice.SetTexture(this.Environment, 0);
                }
            }
        }

        /// <summary>
        /// Sets the default values: unlit, all reflection.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.LightingEnabled = false;
            this.EnvironmentAmount = 1;
            this.shaderParameters = new EnvironmentParameters();
            this.Parameters = this.shaderParameters;

            if (EnvironmentMaterial.techniques == null && WaveServices.GraphicsDevice != null)
            {
                var positionNormal = new VertexBufferFormat(new[]
                {
                    new VertexElementProperties(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElementProperties(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
                });

                EnvironmentMaterial.techniques = new[]
                {
                    new ShaderTechnique("Environment", "vsEnvironment", "psEnvironment", positionNormal),
                    new ShaderTechnique("LitEnvironment", "vsEnvironment", "psEnvironment", positionNormal, null, new[] { "LIT" }),
                };
            }

            if (EnvironmentMaterial.techniques != null)
            {
                this.InitializeTechniques(EnvironmentMaterial.techniques);
            }
        }

        /// <summary>
        /// Loads the cube map from its path, once the material has an assets container.
        /// </summary>
        private void LoadEnvironment()
        {
            if (this.assetsContainer != null && this.Environment == null && !string.IsNullOrEmpty(this.environmentPath))
            {
                this.Environment = this.assetsContainer.LoadAsset<TextureCube>(this.environmentPath);
            }
        }

        /// <summary>
        /// The shader parameters, one uniform per field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct EnvironmentParameters
        {
            public Vector4 CameraPosition;
            public SceneLight.Light Light0;
            public SceneLight.Light Light1;
            public SceneLight.Light Light2;
            public SceneLight.Light Light3;
            public SceneLight.Light Light4;
            public SceneLight.Light Light5;
            public SceneLight.Light Light6;
            public SceneLight.Light Light7;
            public float EnvironmentAmount;
        }
    }
}
