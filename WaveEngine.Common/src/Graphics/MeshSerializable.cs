namespace WaveEngine.Common.Graphics
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Runtime.Serialization;
    using global::System.Text;
    using Math;

    /// <summary>
    /// Defines a mesh structure to be serialized.
    /// </summary>
    [DataContract]
    public class MeshContent
    {
        /// <summary>
        /// The parts of the mesh.
        /// </summary>
        public List<Mesh> MeshParts;

        /// <summary>
        /// Gets or sets the name of the mesh.
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the index for this mesh skin.
        /// </summary>
        [DataMember]
        public int Skin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of morph targets in this mesh.
        /// </summary>
        [DataMember]
        public int MorphTargetCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the morph target weight array content associated with this mesh.
        /// </summary>
        [DataMember]
        public float[] MorphTargetWeights
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the bounding box of the mesh.
        /// </summary>
        [DataMember]
        public BoundingBox? BoundingBox
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the MeshContent class.
        /// </summary>
        public MeshContent()
        {
            this.Name = String.Empty;
            // -1 is the value kept when no skin index is assigned. MorphTargetWeights stays null
            // until set.
            this.Skin = -1;
            this.MorphTargetCount = 0;
            // MeshParts carries no DataMember attribute, so data-contract serialization leaves it
            // out and only Write and Read carry the parts. The list always starts non-null, so
            // Write and RefreshBoundingBox can iterate it.
            this.MeshParts = new List<Mesh>();
        }

        /// <summary>
        /// Serializes the mesh content into a <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The binary writer to use.</param>
        public void Write(BinaryWriter writer)
        {
            // The layout is Name, Skin, MorphTargetCount, a bounding-box flag with optional Min
            // and Max, the weight count and weights, then the part count and parts. Read consumes
            // them in exactly this order, so both must change together.
            writer.Write(this.Name);
            writer.Write(this.Skin);
            writer.Write(this.MorphTargetCount);

            // Write bounding box if set
            writer.Write(this.BoundingBox.HasValue);
            if (this.BoundingBox.HasValue)
            {
                writer.Write(this.BoundingBox.Value.Min);
                writer.Write(this.BoundingBox.Value.Max);
            }

            // Write morph target weights if set
            if (this.MorphTargetWeights != null)
            {
                // A null weight array and an empty one both write a count of 0, and Read turns 0
                // back into null.
                writer.Write(this.MorphTargetWeights.Length);
                for (int i = 0; i < this.MorphTargetWeights.Length; i++)
                {
                    writer.Write(this.MorphTargetWeights[i]);
                }
            }
            else
            {
                writer.Write(0);
            }

            // Write mesh parts
            writer.Write(this.MeshParts.Count);
            for (int i = 0; i < this.MeshParts.Count; i++)
            {
                Mesh.WriteMesh(this.MeshParts[i], writer);
            }
        }

        /// <summary>
        /// Deserializes a new mesh content from a <see cref="BinaryReader"/>
        /// </summary>
        /// <param name="reader">Binary reader to use.</param>
        /// <returns>The deserialized mesh content.</returns>
        public static MeshContent Read(BinaryReader reader)
        {
            var mesh = new MeshContent();
            mesh.Name = reader.ReadString();
            mesh.Skin = reader.ReadInt32();
            mesh.MorphTargetCount = reader.ReadInt32();

            // Read bouding box if set
            var hasBoundingBox = reader.ReadBoolean();
            // The flag keeps an absent box distinct from a box at the origin. Min and Max are
            // present in the stream only when it is true.
            if (hasBoundingBox)
            {
                BoundingBox bb = default(BoundingBox);
                bb.Min = reader.ReadVector3();
                bb.Max = reader.ReadVector3();

                mesh.BoundingBox = bb;
            }

            // Read morph weights
            var weightCount = reader.ReadInt32();
            // A count of 0, or a negative one, leaves MorphTargetWeights null.
            if (weightCount > 0)
            {
                mesh.MorphTargetWeights = new float[weightCount];
                for (int i = 0; i < weightCount; i++)
                {
                    mesh.MorphTargetWeights[i] = reader.ReadSingle();
                }
            }

            // Read mesh parts
            var meshCount = reader.ReadInt32();
            // Parts are appended to the list the constructor created, so a count of 0 or below
            // leaves it empty.
            for (int i = 0; i < meshCount; i++)
            {
                mesh.MeshParts.Add(Mesh.ReadMesh(reader));
            }

            return mesh;
        }

        /// <summary>
        /// Updates the bounding box from the mesh parts.
        /// </summary>
        public void RefreshBoundingBox()
        {
            // Starting from null means a mesh whose parts have no boxes ends with no box rather
            // than a stale one. Parts without a box are skipped.
            this.BoundingBox = null;
            for (int i = 0; i < this.MeshParts.Count; i++)
            {
                var meshPart = this.MeshParts[i];
                if (meshPart.BoundingBox.HasValue)
                {
                    if (!this.BoundingBox.HasValue)
                    {
                        this.BoundingBox = meshPart.BoundingBox;
                    }
                    else
                    {
                        // Merging grows the box to cover both. (0,0,0)-(1,1,1) merged with
                        // (-1,0.5,0)-(0.5,2,1) gives (-1,0,0)-(1,2,1).
                        this.BoundingBox = WaveEngine.Common.Math.BoundingBox.CreateMerged(this.BoundingBox.Value, meshPart.BoundingBox.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Clones the mesh.
        /// </summary>
        /// <returns>Gets the mesh cloned.</returns>
        public MeshContent Clone()
        {
            var res = new MeshContent();
            res.BoundingBox = this.BoundingBox;
            res.Name = this.Name;
            res.Skin = this.Skin;
            res.MorphTargetCount = this.MorphTargetCount;
            res.MorphTargetWeights = this.MorphTargetWeights != null ? (float[])this.MorphTargetWeights.Clone() : null;
            res.MeshParts = new List<Mesh>();

            foreach (var mp in this.MeshParts)
            {
                // Skinned parts are replaced by the object their own Clone returns. Every other
                // part is the same instance in both meshes, so changes to it show through both.
                if (mp is SkinnedMesh)
                {
                    res.MeshParts.Add((mp as SkinnedMesh).Clone());
                }
                else
                {
                    res.MeshParts.Add(mp);
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Defines a skin structure to be serialized.
    /// </summary>
    [DataContract]
    public class SkinContent
    {
        /// <summary>
        /// The list of the joints.
        /// </summary>
        [DataMember]
        public SkeletonJointContent[] Joints;

        /// <summary>
        /// The root join id .
        /// </summary>
        [DataMember]
        public int RootJoint;

        /// <summary>
        /// Gets or sets the skin name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the SkinContent class.
        /// </summary>
        public SkinContent()
        {
            this.Name = String.Empty;
        }

        /// <summary>
        /// Serializes this instance using the specified binary writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            // The layout is RootJoint, the joint count, then NodeId and InverseBindPose for each
            // joint, and Read mirrors it. A null Joints array is written as a count of 0.
            writer.Write(this.RootJoint);
            var numJoints = this.Joints != null ? this.Joints.Length : 0;
            writer.Write(numJoints);
            for (int i = 0; i < numJoints; i++)
            {
                writer.Write(this.Joints[i].NodeId);
                writer.Write(this.Joints[i].InverseBindPose);
            }
        }

        /// <summary>
        /// Deserializes a new skin content from a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">Binary reader to use.</param>
        /// <returns>The deserialized skin content.</returns>
        public static SkinContent Read(BinaryReader reader)
        {
            var skin = new SkinContent();
            skin.RootJoint = reader.ReadInt32();
            var joints = reader.ReadInt32();
            // Joints is always allocated here, so a count of 0 yields an empty array rather than
            // the null a new SkinContent holds. A negative count makes the allocation throw.
            skin.Joints = new SkeletonJointContent[joints];
            for (int i = 0; i < joints; i++)
            {
                skin.Joints[i].NodeId = reader.ReadInt32();
                skin.Joints[i].InverseBindPose = reader.ReadMatrix();
            }

            return skin;
        }
    }

    /// <summary>
    /// Defines a node structure to be serialized.
    /// </summary>
    [DataContract]
    public class NodeContent
    {
        /// <summary>
        /// Name of the node.
        /// </summary>
        [DataMember]
        public string Name;

        /// <summary>
        /// The node path.
        /// </summary>
        private string nodePath;

        /// <summary>
        /// The children index array.
        /// </summary>
        [DataMember]
        public int[] ChildIndices;

        /// <summary>
        /// The parent.
        /// </summary>
        public NodeContent Parent;

        /// <summary>
        /// The children array.
        /// </summary>
        public NodeContent[] Children;

        /// <summary>
        /// The translation vector.
        /// </summary>
        [DataMember]
        public Vector3 Translation;

        /// <summary>
        /// The quaternion orientation.
        /// </summary>
        [DataMember]
        public Quaternion Orientation;

        /// <summary>
        /// The scale vector.
        /// </summary>
        [DataMember]
        public Vector3 Scale;

        /// <summary>
        /// The mesh index.
        /// </summary>
        [DataMember]
        public int Mesh;

        /// <summary>
        /// The skin index.
        /// </summary>
        [DataMember]
        public int Skin;

        /// <summary>
        /// Gets or sets the weights of morph targets from this node, it is null if the node is not animable.
        /// </summary>
        [DataMember]
        public float[] MorphTargetWeights
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the node path.
        /// </summary>
        public string NodePath
        {
            get
            {
                // The path is built on first use and cached, so later changes to Name or Parent do
                // not update it. An empty result, such as an unnamed root, is rebuilt on every
                // access.
                if (string.IsNullOrEmpty(this.nodePath))
                {
                    this.nodePath = this.GetNodePath();
                }

                return this.nodePath;
            }
        }

        /// <summary>
        /// Gets transform for the bone. This matrix is relative to the 
        /// parent bone and not the root of the skeleton. 
        /// </summary>
        public Matrix Transform
        {
            get
            {
                // Built from the TRS fields on every access, so it always reflects their current
                // values. With the constructor defaults and zero translation it is the identity.
                return Matrix.CreateFromTRS(this.Translation, this.Orientation, this.Scale);
            }
        }

        /// <summary>
        /// Gets transform matrix that will transform the 
        /// bone relatively to the skeleton root. 
        /// </summary>
        public Matrix AbsoluteTransform
        {
            get
            {
                if (this.Parent != null)
                {
                    // Recomputed on every access by walking the whole parent chain, multiplying
                    // the local matrix by the parent's absolute one (row vectors: child on the
                    // left). A cycle in Parent links would recurse without end.
                    return this.Transform * this.Parent.AbsoluteTransform;
                }
                else
                {
                    return this.Transform;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the NodeContent class.
        /// </summary>
        public NodeContent()
        {
            this.Name = string.Empty;
            // Identity orientation and unit scale give a new node a neutral local transform. -1 is
            // the value Mesh and Skin keep when no index is assigned.
            this.Orientation = Quaternion.Identity;
            this.Scale = Vector3.One;
            this.Skin = -1;
            this.Mesh = -1;
            this.ChildIndices = null;
            this.Children = null;
            this.Parent = null;
        }

        /// <summary>
        /// Formats the name of this instance.
        /// </summary>
        /// <returns>A <see cref="String"/> representing this instance.</returns>
        public override string ToString()
        {
            // Uses the runtime type name, so a derived class shows its own name, as in
            // "NodeContent: Hip".
            return string.Format("{0}: {1}", this.GetType().Name, this.Name);
        }

        /// <summary>
        /// Serializes this instance using the specified <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            // The layout is Name, Translation, Orientation, Scale, Mesh, Skin, the weight count
            // and weights, then the child count and child indices. Read mirrors it field for
            // field.
            writer.Write(this.Name);
            writer.Write(this.Translation);
            writer.Write(this.Orientation);
            writer.Write(this.Scale);
            writer.Write(this.Mesh);
            writer.Write(this.Skin);

            // Null and empty weights both write 0, and Read turns 0 back into null, which the
            // property describes as a node that is not animable.
            if (this.MorphTargetWeights != null)
            {
                writer.Write(this.MorphTargetWeights.Length);
                for (int i = 0; i < MorphTargetWeights.Length; i++)
                {
                    writer.Write(this.MorphTargetWeights[i]);
                }
            }
            else
            {
                writer.Write(0);
            }

            var childCount = this.ChildIndices != null ? this.ChildIndices.Length : 0;
            writer.Write(childCount);
            for (int i = 0; i < childCount; i++)
            {
                writer.Write(this.ChildIndices[i]);
            }
        }

        /// <summary>
        /// Deserializes a new node from a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">Binary reader to use.</param>
        /// <returns>The deserialized node.</returns>
        public static NodeContent Read(BinaryReader reader)
        {
            var node = new NodeContent();
            node.Name = reader.ReadString();
            node.Translation = reader.ReadVector3();
            node.Orientation = reader.ReadQuaternion();
            node.Scale = reader.ReadVector3();
            node.Mesh = reader.ReadInt32();
            node.Skin = reader.ReadInt32();

            var rwCount = reader.ReadInt32();
            if (rwCount > 0)
            {
                node.MorphTargetWeights = new float[rwCount];
                for (int i = 0; i < rwCount; i++)
                {
                    node.MorphTargetWeights[i] = reader.ReadSingle();
                }
            }

            var childCount = reader.ReadInt32();
            // ChildIndices is always non-null after reading, and empty for a count of 0. Parent
            // and Children stay null as the constructor left them, since only indices are stored.
            node.ChildIndices = new int[childCount];
            for (int i = 0; i < childCount; i++)
            {
                node.ChildIndices[i] = reader.ReadInt32();
            }

            return node;
        }

        /// <summary>
        /// Returns the node path.
        /// </summary>
        /// <returns>The node path.</returns>
        private string GetNodePath()
        {
            var builder = new StringBuilder();
            this.GetNodePath(builder);
            return builder.ToString();
        }

        /// <summary>
        /// Gets the node path.
        /// </summary>
        /// <param name="sb">The StringBuilder used to build the path.</param>
        private void GetNodePath(StringBuilder sb)
        {
            if (this.Parent != null)
            {
                this.Parent.GetNodePath(sb);
                // Ancestors are appended first and joined by '.', so a node "Hip" under "Armature"
                // under "Scene" gives "Scene.Armature.Hip".
                sb.Append('.');
            }

            sb.Append(this.Name);
        }
    }
}
