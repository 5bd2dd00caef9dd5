namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Graphics.VertexFormats;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Shared.Graphics3D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Draws a cube map around the camera of its entity, in the skybox layer, behind everything
    /// else.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class Skybox : Drawable3D
    {
        /// <summary>
        /// The cube drawn around the camera.
        /// </summary>
        private static Mesh cube;

        /// <summary>
        /// The camera the sky is drawn around.
        /// </summary>
        [RequiredComponent(false)]
        private Camera3D camera;

        /// <summary>
        /// The material that samples the cube map.
        /// </summary>
        private SkyboxMaterial material;

        /// <summary>
        /// The path of the cube map.
        /// </summary>
        [DataMember(Name = "CubemapPath")]
        private string cubemapPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="Skybox"/> class, without a cube map.
        /// </summary>
        public Skybox()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Skybox"/> class.
        /// </summary>
        /// <param name="cubemapPath">The path of the cube map.</param>
        public Skybox(string cubemapPath)
            : base("Skybox")
        {
            this.cubemapPath = cubemapPath;
        }

        /// <summary>
        /// Gets or sets the path of the exported cube map. Setting another path once the
        /// component has started loads that cube map.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.CubeMap)]
        public string CubemapPath
        {
            get
            {
                return this.cubemapPath;
            }

            set
            {
                this.cubemapPath = value;
                if (this.material != null)
                {
                    this.LoadCubeMap();
                }
            }
        }

        /// <summary>
        /// Draws the cube, centred on the 3D camera that draws and scaled inside its far plane (in
        /// the editor, its viewport camera shows the sky as the entity's camera does).
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            Camera3D drawing = this.RenderManager.CurrentDrawingCamera3D;
            if (this.material.CubeMap == null || drawing == null)
            {
                return;
            }

            Matrix world = Matrix.CreateScale(new Vector3(drawing.FarPlane * 0.5f)) * Matrix.CreateTranslation(drawing.Position);
            this.RenderManager.DrawMesh(Skybox.cube, this.material, ref world);
        }

        /// <summary>
        /// Loads the cube map.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (Skybox.cube == null)
            {
                Skybox.cube = GeometricPrimitive.Cube(2).CreateMesh();
            }

            this.material = new SkyboxMaterial();
            this.LoadCubeMap();
        }

        /// <summary>
        /// Loads the cube map of the path, or none without a path.
        /// </summary>
        private void LoadCubeMap()
        {
            this.material.CubeMap = string.IsNullOrEmpty(this.cubemapPath) ? null : this.Assets.LoadAsset<TextureCube>(this.cubemapPath);
        }

        /// <summary>
        /// Releases nothing: the cube map belongs to the assets container.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The material of the sky: the cube map looked up by the direction of each pixel.
        /// </summary>
        private class SkyboxMaterial : Material
        {
            private static ShaderTechnique[] techniques;

            public SkyboxMaterial()
                : base(DefaultLayers.Skybox)
            {
            }

            public TextureCube CubeMap { get; set; }

            public override string CurrentTechnique
            {
                get { return "Skybox"; }
            }

            public override void SetParameters(bool cached)
            {
                base.SetParameters(cached);

                if (!cached && this.CubeMap != null)
                {
                    this.graphicsDevice.SetTexture(this.CubeMap, 0);
                }
            }

            protected override void DefaultValues()
            {
                base.DefaultValues();

                if (SkyboxMaterial.techniques == null && WaveServices.GraphicsDevice != null)
                {
                    SkyboxMaterial.techniques = new[] { new ShaderTechnique("Skybox", "vsSkybox", "psSkybox", VertexPosition.VertexFormat) };
                }

                if (SkyboxMaterial.techniques != null)
                {
                    this.InitializeTechniques(SkyboxMaterial.techniques);
                }
            }
        }
    }
}
