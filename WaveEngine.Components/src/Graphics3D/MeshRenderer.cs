namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the meshes of the entity's mesh component with its material (a mesh of a model with
    /// the material that the entity's <see cref="MaterialsMap"/> maps its material name to), at
    /// the entity's world transform, and keeps the world bounding box for culling and framing.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class MeshRenderer : Drawable3D
    {
        /// <summary>
        /// The instances counter, for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent]
        protected Transform3D transform;

        /// <summary>
        /// The meshes to draw.
        /// </summary>
        [RequiredComponent(false)]
        protected MeshComponent model;

        /// <summary>
        /// The material.
        /// </summary>
        [RequiredComponent]
        protected MaterialComponent materialComponent;

        /// <summary>
        /// The materials of the model by name, when the entity has them.
        /// </summary>
        protected MaterialsMap materialsMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshRenderer"/> class.
        /// </summary>
        public MeshRenderer()
            : base("MeshRenderer" + instances++)
        {
        }

        /// <summary>
        /// Draws each mesh through the render manager, which queues it in its material's layer.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            if (this.model.Meshes == null)
            {
                return;
            }

            this.materialComponent.Refresh();
            string[] names = this.model.InternalModel?.Materials;
            Matrix world = this.transform.WorldTransform;
            for (int i = 0; i < this.model.Meshes.Count; i++)
            {
                Mesh mesh = this.model.Meshes[i];
                string name = names != null && mesh.MaterialIndex >= 0 && mesh.MaterialIndex < names.Length ? names[mesh.MaterialIndex] : null;
                Material material = this.materialsMap?.GetMaterial(name) ?? this.materialComponent.Material;
                this.RenderManager.DrawMesh(mesh, material, ref world, this.Owner.IsStatic);
            }
        }

        /// <summary>
        /// Follows the changes of the transform and of the meshes, which move the bounding box.
        /// </summary>
        protected override void ResolveDependencies()
        {
            this.StopFollowing();
            base.ResolveDependencies();
            this.materialsMap = this.Owner.FindComponent<MaterialsMap>();
            this.transform.TransformChanged += this.OnBoundsChanged;
            this.model.Refreshed += this.OnBoundsChanged;
            this.RefreshBoundingBox();
        }

        /// <summary>
        /// Stops following the transform and the meshes.
        /// </summary>
        protected override void DeleteDependencies()
        {
            this.StopFollowing();
            base.DeleteDependencies();
        }

        /// <summary>
        /// Takes the bounding box of the started meshes.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.RefreshBoundingBox();
        }

        /// <summary>
        /// Releases nothing: the meshes belong to their component.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Unsubscribes from the transform and the meshes.
        /// </summary>
        private void StopFollowing()
        {
            if (this.transform != null)
            {
                this.transform.TransformChanged -= this.OnBoundsChanged;
            }

            if (this.model != null)
            {
                this.model.Refreshed -= this.OnBoundsChanged;
            }
        }

        /// <summary>
        /// Refreshes the bounding box after a change of the transform or the meshes.
        /// </summary>
        private void OnBoundsChanged(object sender, EventArgs e)
        {
            this.RefreshBoundingBox();
        }

        /// <summary>
        /// Sets the bounding box to the model's box at the world transform.
        /// </summary>
        protected void RefreshBoundingBox()
        {
            BoundingBox? box = this.model?.BoundingBox;
            this.BoundingBox = box.HasValue && this.transform != null ? WaveEngine.Common.Math.BoundingBox.Transform(box.Value, this.transform.WorldTransform) : box;
        }
    }
}
