namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws a skinned mesh of a model: before each draw the vertices are moved by the joints of
    /// its skin (the node entities of the model) and blended by the morph target weights.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class SkinnedMeshRenderer : MeshRenderer
    {
        /// <summary>
        /// The joint matrices, reused each draw.
        /// </summary>
        private Matrix[] bones;

        /// <summary>
        /// Gets or sets the weights of the morph targets; the animation channels set them.
        /// </summary>
        [DataMember]
        public float[] MorphTargetWeights { get; set; }

        /// <summary>
        /// Gets or sets the skin, or null for a mesh that is only morphed.
        /// </summary>
        internal SkinContent Skin { get; set; }

        /// <summary>
        /// Gets or sets the entities of the model's nodes, by node index.
        /// </summary>
        internal Entity[] NodeEntities { get; set; }

        /// <summary>
        /// Skins the meshes, then draws them.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            if (this.model.Meshes == null)
            {
                return;
            }

            Matrix[] jointMatrices = this.ComputeBones();
            foreach (Mesh mesh in this.model.Meshes)
            {
                var skinnedMesh = mesh as SkinnedMesh;
                if (skinnedMesh != null)
                {
                    skinnedMesh.SetBones(jointMatrices, SkinQuality._4Joints, this.MorphTargetWeights, true, false);
                    mesh.VertexBuffer.Bound = false;
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Computes the matrix of each joint, from the mesh's space to the joint's current place
        /// and back to the mesh's space: inverse bind pose × joint world × inverse mesh world.
        /// </summary>
        /// <returns>The joint matrices, or null without a skin.</returns>
        private Matrix[] ComputeBones()
        {
            if (this.Skin == null || this.NodeEntities == null)
            {
                return null;
            }

            int count = this.Skin.Joints.Length;
            if (this.bones == null || this.bones.Length != count)
            {
                this.bones = new Matrix[count];
            }

            Matrix meshInverse = this.transform.WorldInverseTransform;
            for (int i = 0; i < count; i++)
            {
                Matrix jointWorld = this.NodeEntities[this.Skin.Joints[i].NodeId].FindComponent<Transform3D>().WorldTransform;
                this.bones[i] = this.Skin.Joints[i].InverseBindPose * jointWorld * meshInverse;
            }

            return this.bones;
        }
    }
}
