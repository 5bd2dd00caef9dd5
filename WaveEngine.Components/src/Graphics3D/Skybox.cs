namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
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
        /// Initializes a new instance of the <see cref="Skybox"/> class.
        /// </summary>
        /// <param name="cubemapPath">The path of the cube map.</param>
        public Skybox(string cubemapPath)
            : base("Skybox")
        {
            this.CubemapPath = cubemapPath;
        }

        /// <summary>
        /// Gets or sets the path of the cube map.
        /// </summary>
        [DataMember]
        public string CubemapPath { get; set; }

        /// <summary>
        /// Draws the cube, centred on the camera and scaled inside its far plane.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            if (this.material.CubeMap == null || this.RenderManager.CurrentDrawingCamera3D != this.camera)
            {
                return;
            }

            Matrix world = Matrix.CreateScale(new Vector3(this.camera.FarPlane * 0.5f)) * Matrix.CreateTranslation(this.camera.Position);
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
            if (!string.IsNullOrEmpty(this.CubemapPath))
            {
                this.material.CubeMap = this.Assets.LoadAsset<TextureCube>(this.CubemapPath);
            }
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
