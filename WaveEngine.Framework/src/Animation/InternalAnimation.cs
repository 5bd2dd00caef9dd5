using System;
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// InternalAnimation Data
    /// </summary>
    public class InternalAnimation : ILoadable<GraphicsDevice>
    {
        /// <summary>
        /// Gets the read version.
        /// </summary>
        /// <value>
        /// The reader version.
        /// </value>
        public Version ReaderVersion
        {
            get
            {
                return new Version(1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Gets or sets the asset path.
        /// </summary>
        /// <value>
        /// The asset path.
        /// </value>
        public string AssetPath { get; set; }

        /// <summary>
        /// The animation bone bind pose
        /// </summary>
        public List<Matrix> BindPose;

        /// <summary>
        /// The animation inverse bind pose 
        /// </summary>
        public List<Matrix> InverseBindPose;

        /// <summary>
        /// The animation skeleton hierarchy
        /// </summary>
        public List<int> SkeletonHierarchy;

        /// <summary>
        /// A dictionary of animation category to transform animation
        /// </summary>
        public Dictionary<string, AnimationSequence> Animations;

        /// <summary>
        /// Contains the bone names indexed by bone index.
        /// </summary>
        public List<String> BoneNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalAnimation" /> class.
        /// </summary>
        public InternalAnimation()
        {            
        }

        /// <summary>
        /// Loads the animation and skeleton data from a stream using the specified graphics device.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <param name="stream">The stream.</param>
        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            // Read skeleton
            this.BindPose = new List<Matrix>();
            // All collections are recreated, so loading again replaces earlier data instead of
            // adding to it.
            this.InverseBindPose = new List<Matrix>();
            this.SkeletonHierarchy = new List<int>();
            this.BoneNames = new List<string>();
            this.Animations = new Dictionary<string, AnimationSequence>();

            // The reader is disposed at the end of the block, which also closes the stream that
            // was passed in.
            using (var reader = new BinaryReader(stream))
            {
                int numAnimations = reader.ReadInt32();
                for (int j = 0; j < numAnimations; j++)
                {
                    String name = reader.ReadString();
                    // The duration is stored as raw ticks.
                    TimeSpan tickDuration = TimeSpan.FromTicks(reader.ReadInt64());

                    // Track sequence
                    int numTracks = reader.ReadInt32();
                    var tracks = new List<Matrix[]>(numTracks);

                    int numBones = reader.ReadInt32();

                    // Read matrices in bulk
                    int bulkSize = (numTracks * numBones) * 64 + ((numTracks * 4) - 4); 
                    byte[] bulk = reader.ReadBytes(bulkSize);

                    for (int w = 0; w < numTracks; ++w)
                    {
                        Matrix[] transforms = new Matrix[numBones];

                        for (int m = 0; m < numBones; ++m)
                        {
                            // Bind pose is 64 bytes long, 4 bytes of index are in between
                            int offset = (w * (numBones * 64 + 4)) + (m * 64);
                            reader.ReadMatrix(bulk, offset, ref transforms[m]);
                        }

                        tracks.Add(transforms);
                    }

                    // Bounding Box
                    var min = reader.ReadVector3();
                    // The bounding box follows the bulk block directly, so the bulk size must
                    // match exactly or every later read shifts.
                    var max = reader.ReadVector3();

                    // Dictionary.Add throws if two animations share the same name.
                    this.Animations.Add(name, new AnimationSequence(tickDuration, tracks, new BoundingBox(min, max)));
                }

                // Read Skeleton
                int numBonesSkel = reader.ReadInt32();
                for (int m = 0; m < numBonesSkel; ++m)
                {
                    // Bind pose is 64 bytes long, 4 bytes of index are in between
                    byte[] buffer = reader.ReadBytes(128 + 4);

                    Matrix bind = default(Matrix);
                    reader.ReadMatrix(buffer, 0, ref bind);
                    this.BindPose.Add(bind);

                    Matrix invBind = default(Matrix);
                    reader.ReadMatrix(buffer, 64, ref invBind);
                    this.InverseBindPose.Add(invBind);

                    int parent = BitConverter.ToInt32(buffer, 128);
                    this.SkeletonHierarchy.Add(parent);

                    string boneName = reader.ReadString();
                    this.BoneNames.Add(boneName);
                }
            }
        }

        /// <summary>
        /// Unloads this animation. 
        /// </summary>
        public virtual void Unload()
        {
            // Load must have run first, because these lists are created only there.
            this.BindPose.Clear();
            this.InverseBindPose.Clear();
            this.SkeletonHierarchy.Clear();
            this.BoneNames.Clear();
            this.Animations.Clear();
        }
    }
}
