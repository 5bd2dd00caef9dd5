namespace WaveEngine.Framework.Graphics
{
    using System;
    using Common.Attributes;
    using Common.Graphics;
    using Common.Graphics.VertexFormats;
    using Managers;
    using Services;
    using System.Runtime.Serialization;

    /// <summary>
    /// Define a material, with a layer and an optional texture support
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Material : Common.Graphics.Effect, IEquatable<Material>
    {
        /// <summary>
        /// The render manager.
        /// </summary>
        protected RenderManager renderManager;

        /// <summary>
        /// The graphics device.
        /// </summary>
        protected GraphicsDevice graphicsDevice;

        /// <summary>
        /// Max textures allowed.
        /// </summary>
        private const int MaxTextures = 8;

        /// <summary>
        /// The Internal Layer Index.
        /// </summary>
        internal int LayerIndex;

        /// <summary>
        /// The Layer Id.
        /// </summary>
        [DataMember]
        private int layerId;

        /// <summary>
        /// The last success vertex format
        /// </summary>
        private VertexBufferFormat lastSuccessFormat;

        /// <summary>
        /// The last success technique
        /// </summary>
        private string lastSuccessTechnique;

        /// <summary>
        /// Gets or sets Layer.
        /// </summary>
        /// <value>
        /// The layer id.
        /// </value>
        [RenderPropertyAsLayer]
        public int LayerId
        {
            get
            {
                return this.layerId;
            }

            set
            {
                if (this.layerId != value)
                {
                    // Setting a different layer id resets LayerIndex to -1, so the cached index is
                    // looked up again; assigning the same value keeps it.
                    this.LayerIndex = -1;
                }

                this.layerId = value;
            }
        }

        [DataMember]
        [DontRenderProperty]
        public string AssetPath { get; set; }

        /// <summary>
        /// The assets
        /// </summary>
        protected AssetsContainer assetsContainer;

        /// <summary>
        /// Initializes a new instance of the Material class.
        /// </summary>
        /// <param name="layerId">The layer id</param>
        public Material(int layerId)
        {
            // Goes through the property, so LayerIndex is set to -1 whenever the new id differs
            // from the field's current value.
            this.LayerId = layerId;
        }

        /// <summary>
        /// Initializes each instance of the material with default values.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();

            // -1 means the layer index has not been resolved yet; Initialize and the LayerId
            // setter reset it to this too.
            this.LayerIndex = -1;
            this.graphicsDevice = WaveServices.GraphicsDevice;
        }

        /// <summary>
        /// Initializes this material.
        /// </summary>
        /// <param name="assets">Assets</param>
        public virtual void Initialize(AssetsContainer assets)
        {
            this.LayerIndex = -1;
            this.assetsContainer = assets;
        }

        /// <summary>
        /// Checks the format compatibility.
        /// </summary>
        /// <param name="vertexBufferFormat">The vertex buffer format.</param>
        /// <returns>If the buffer format and current technique are compatibles</returns>
        public bool CheckFormatCompatibility(VertexBufferFormat vertexBufferFormat)
        {
            string currTechnique = this.CurrentTechnique;

            // The result is cached on the last successful pair of format and technique, so the
            // element search runs only when either one changes; a failed check caches nothing and
            // throws again next time.
            if (vertexBufferFormat != this.lastSuccessFormat || this.lastSuccessTechnique != currTechnique)
            {
                VertexBufferFormat techniqueFormat = this.graphicsDevice.GetShaderTechniqueFormat(this, currTechnique);
                bool isSameFormat = true;
                string errorFormat = string.Empty;

                if (techniqueFormat == null)
                {
                    // A null format means the device has no technique of this name registered for
                    // this material.
                    throw new InvalidOperationException(string.Format("Technique [{0}] not found in material [{1}]", currTechnique, this.GetType().Name));
                }

                // Every element the technique needs must be found in the mesh format by usage and
                // usage index; extra mesh elements are allowed.
                for (int i = 0; i < techniqueFormat.VertexElements.Length; i++)
                {
                    if (vertexBufferFormat.FindVertexElementIndexByUsage(techniqueFormat.VertexElements[i].Usage, techniqueFormat.VertexElements[i].UsageIndex) < 0)
                    {
                        isSameFormat = false;
                        // The missing usages are collected so that one exception lists all of
                        // them, for example "Color0 TextureCoordinate0 ".
                        errorFormat += techniqueFormat.VertexElements[i].Usage;
                        errorFormat += techniqueFormat.VertexElements[i].UsageIndex;
                        errorFormat += " ";
                    }
                }

                if (isSameFormat)
                {
                    this.lastSuccessFormat = vertexBufferFormat;
                    this.lastSuccessTechnique = currTechnique;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("{0} material requires the mesh to have the following vertex properties: {1}", this.GetType().Name, errorFormat));
                }

                // Only true can reach this return, because a mismatch has already thrown.
                return isSameFormat;
            }

            return true;
        }

        /// <summary>
        /// The set parameters.
        /// </summary>
        /// <param name="cached">The cached parameter.</param>
        public override void SetParameters(bool cached)
        {
            // renderManager is set only by Apply, so before the first Apply no matrices are
            // computed here.
            if (this.renderManager != null)
            {
                Camera currentCamera = this.renderManager.CurrentDrawingCamera;

                if (currentCamera != null)
                {
                    Common.Math.Matrix viewProjection = currentCamera.ViewProjection;

                    // The world matrix is multiplied by the camera's view-projection, giving
                    // WorldViewProj.
                    Common.Math.Matrix.Multiply(ref this.Matrices.World, ref viewProjection, out this.Matrices.WorldViewProj);

                    // The inverse-transpose of the world matrix is stored in
                    // WorldInverseTranspose.
                    Common.Math.Matrix worldInverse = new Common.Math.Matrix();
                    Common.Math.Matrix.Invert(ref this.Matrices.World, out worldInverse);
                    Common.Math.Matrix.Transpose(ref worldInverse, ref this.Matrices.WorldInverseTranspose);
                }
            }
        }

        /// <summary>
        /// Applies the material
        /// </summary>
        /// <param name="renderManager">Render manager</param>
        public virtual void Apply(RenderManager renderManager)
        {
            // The manager is stored before ApplyEffect, so SetParameters can read the current
            // camera from it.
            this.renderManager = renderManager;

            // Apply current technique
            this.graphicsDevice.ApplyEffect(this);
        }

        /// <summary>
        /// Indicates if the material is equals to other.
        /// </summary>
        /// <param name="other">Material to compare</param>
        /// <returns>If the materials are the same.</returns>
        public bool Equals(Material other)
        {            
            // Uses reference equality, because the == operator is not overloaded for Material.
            return this == other;
        }

        /// <summary>
        /// Indicates if the object is equals to this material.
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>If the materials are the same.</returns>
        public override bool Equals(object obj)
        {
           return base.Equals(obj);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Initializes the techniques of this material.
        /// </summary>
        /// <param name="techniques">Techniques to initialize.</param>
        protected virtual void InitializeTechniques(ShaderTechnique[] techniques)
        {
            for (int i = 0; i < techniques.Length; i++)
            {
                techniques[i].Initialize(this);
            }
        }

        /// <summary>
        /// Clones the material
        /// </summary>
        /// <returns> A clone of material object</returns>
        public virtual Material Clone()
        {
            // The clone is shallow: it shares renderManager, graphicsDevice, assetsContainer and
            // the cached format with the original.
            return this.MemberwiseClone() as Material;
        }
    }
}
