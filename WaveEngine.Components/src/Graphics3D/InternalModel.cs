namespace WaveEngine.Components.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using WaveEngine.Common;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Animation;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Animation;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;
    using WaveEngine.Materials;

    /// <summary>
    /// An exported model file: its bounding box, material names, meshes, skins, node tree and
    /// animation clips, in the order the exporter writes them. The assets container loads it; a
    /// scene shows it through <see cref="InstantiateModelHierarchy"/>.
    /// </summary>
    public sealed class InternalModel : ILoadable<GraphicsDevice>, ILoadable
    {
        /// <summary>
        /// Gets the bounding box of the whole model.
        /// </summary>
        public BoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// Gets the material names, by the material index of the mesh parts.
        /// </summary>
        public string[] Materials { get; private set; }

        /// <summary>
        /// Gets the meshes.
        /// </summary>
        public MeshContent[] Meshes { get; private set; }

        /// <summary>
        /// Gets the skins.
        /// </summary>
        public SkinContent[] Skins { get; private set; }

        /// <summary>
        /// Gets the nodes, with their parents and children linked.
        /// </summary>
        public NodeContent[] Nodes { get; private set; }

        /// <summary>
        /// Gets the indices of the root nodes.
        /// </summary>
        public int[] RootNodes { get; private set; }

        /// <summary>
        /// Gets the animation clips.
        /// </summary>
        public AnimationClip[] Animations { get; private set; }

        /// <summary>
        /// Gets or sets the content path.
        /// </summary>
        public string AssetPath { get; set; }

        /// <summary>
        /// Gets the version of the file format read.
        /// </summary>
        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Reads the model file.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <param name="stream">The stream of the file.</param>
        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (var reader = new BinaryReader(stream))
            {
                var box = default(BoundingBox);
                box.Min = reader.ReadVector3();
                box.Max = reader.ReadVector3();
                this.BoundingBox = box;

                this.Materials = new string[reader.ReadInt32()];
                for (int i = 0; i < this.Materials.Length; i++)
                {
                    this.Materials[i] = reader.ReadString();
                }

                this.Meshes = new MeshContent[reader.ReadInt32()];
                for (int i = 0; i < this.Meshes.Length; i++)
                {
                    this.Meshes[i] = MeshContent.Read(reader);
                }

                this.Skins = new SkinContent[reader.ReadInt32()];
                for (int i = 0; i < this.Skins.Length; i++)
                {
                    this.Skins[i] = SkinContent.Read(reader);
                }

                this.Nodes = new NodeContent[reader.ReadInt32()];
                for (int i = 0; i < this.Nodes.Length; i++)
                {
                    this.Nodes[i] = NodeContent.Read(reader);
                }

                this.RootNodes = new int[reader.ReadInt32()];
                for (int i = 0; i < this.RootNodes.Length; i++)
                {
                    this.RootNodes[i] = reader.ReadInt32();
                }

                this.Animations = new AnimationClip[reader.ReadInt32()];
                for (int i = 0; i < this.Animations.Length; i++)
                {
                    this.Animations[i] = AnimationClip.Read(reader);
                }
            }

            foreach (NodeContent node in this.Nodes)
            {
                node.Children = new NodeContent[node.ChildIndices.Length];
                for (int i = 0; i < node.ChildIndices.Length; i++)
                {
                    node.Children[i] = this.Nodes[node.ChildIndices[i]];
                    node.Children[i].Parent = node;
                }
            }
        }

        /// <summary>
        /// Forgets the content.
        /// </summary>
        public void Unload()
        {
            this.Meshes = null;
            this.Skins = null;
            this.Nodes = null;
            this.Animations = null;
        }

        /// <summary>
        /// Creates the entities of the node tree: one root entity holding the root nodes and,
        /// when the model has clips, the <see cref="Animation3D"/> that plays them. A node with a
        /// mesh gets the mesh, a white standard material and a renderer, skinned when the node
        /// has a skin or the mesh has morph targets.
        /// </summary>
        /// <returns>The root entity.</returns>
        public Entity InstantiateModelHierarchy()
        {
            var root = new Entity(Path.GetFileNameWithoutExtension(this.AssetPath ?? "Model"))
                .AddComponent(new Transform3D());
            var material = new StandardMaterial(Color.White, DefaultLayers.Opaque) { AmbientColor = new Color(0.2f, 0.2f, 0.2f) };
            var entities = new Entity[this.Nodes.Length];

            for (int i = 0; i < this.Nodes.Length; i++)
            {
                NodeContent node = this.Nodes[i];
                entities[i] = new Entity(string.Format("{0}_{1}", node.Name, i))
                    .AddComponent(new Transform3D
                    {
                        LocalPosition = node.Translation,
                        LocalOrientation = node.Orientation,
                        LocalScale = node.Scale,
                    });

                if (node.Mesh >= 0)
                {
                    MeshContent mesh = this.Meshes[node.Mesh];
                    entities[i]
                        .AddComponent(new MeshComponent { ModelPath = this.AssetPath, MeshName = mesh.Name, InternalModel = this })
                        .AddComponent(new MaterialComponent { Material = material });

                    if (node.Skin >= 0 || mesh.MorphTargetCount > 0)
                    {
                        entities[i].AddComponent(new SkinnedMeshRenderer
                        {
                            Skin = node.Skin >= 0 ? this.Skins[node.Skin] : null,
                            NodeEntities = entities,
                            MorphTargetWeights = node.MorphTargetWeights ?? mesh.MorphTargetWeights,
                        });
                    }
                    else
                    {
                        entities[i].AddComponent(new MeshRenderer());
                    }
                }
            }

            for (int i = 0; i < this.Nodes.Length; i++)
            {
                foreach (int child in this.Nodes[i].ChildIndices)
                {
                    entities[i].AddChild(entities[child]);
                }
            }

            foreach (int rootNode in this.RootNodes)
            {
                root.AddChild(entities[rootNode]);
            }

            if (this.Animations.Length > 0)
            {
                root.AddComponent(new Animation3D(this.Animations, entities));
            }

            return root;
        }
    }
}
