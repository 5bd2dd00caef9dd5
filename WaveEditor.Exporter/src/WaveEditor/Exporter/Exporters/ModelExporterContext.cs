/*
 * Turns a model file into the engine's model data. A .glb or .gltf file is loaded directly; any
 * other file is first converted to binary glTF by the FBX2glTF tool and cached. Buffers, buffer
 * views and accessors are imported first, in that order, because each array holds references into
 * the one before it. Materials, skins, meshes, nodes and animation tracks are then built from
 * those accessors. Preprocessor builds a default ModelAssetModel that summarizes nodes, materials,
 * meshes and one clip per track. ProcessModel applies an existing ModelAssetModel, cuts clips out
 * of the tracks and computes bounds, and Write then serializes the fields that ProcessModel
 * filled.
 */
using System.IO;
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEditor.Exporter.Exporters.Models;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Animation;
using AnimationClip = WaveEngine.Framework.Animation.AnimationClip;
using AnimationChannel = WaveEngine.Framework.Animation.AnimationChannel;
using Mesh = WaveEngine.Common.Graphics.Mesh;
using glTFLoader;
using glTFLoader.Schema;
using Buffer = glTFLoader.Schema.Buffer;
using WaveEditor.Exporter.Utils;
using System.Diagnostics;
using System;
using System.Linq;

namespace WaveEditor.Exporter.Exporters
{
    /// <summary>
    /// Model exporter context.
    /// </summary>
    partial class ModelExporterContext
    {
        /// <summary>
        /// Candidate frame rates, tried in this order by ImportTracks. The first rate whose
        /// sampling error is under 0.01 divided by that rate wins, so 30 is chosen over 60 when
        /// both fit.
        /// </summary>
        public static float[] Framerates = new float[]
        {
            30.0f,
            60.0f,
            24.0f,
            29.97f,
            59.94f,
            48.0f,
            50.0f,
            120.0f,
            100.0f,
            96.0f,
            72.0f,
        };

        /// <summary>
        /// Relative folder under the intermediate directory where converted models are cached, with
        /// one subfolder per asset id.
        /// </summary>
        public const string GltfModelCache = "Cache/Gltf";
        /// <summary>
        /// Extension of cached conversions. ObtainGLTF also uses it, case-insensitively, to detect
        /// files that need no conversion.
        /// </summary>
        public const string GltfExtension = ".glb";
        private const string FBX2GLTFEXECUTABLE = "FBX2glTF";
        /// <summary>
        /// Characters that MakeSafeName replaces in clip, mesh and node names. The static
        /// constructor fills this list once for all instances.
        /// </summary>
        private static List<char> invalidNameCharacters;

        private string fbx2glTFPath;
        private string gltfAssetPath;

        /// <summary>
        /// Parsed glTF document. Every Import step indexes into its arrays, so it must be loaded
        /// before any of them runs.
        /// </summary>
        private Gltf gltf;
        private BufferModel[] buffers;
        private BufferViewModel[] bufferViews;
        private string[] images;
        private SamplerStateDescription[] samplers;
        /// <summary>
        /// One entry per glTF texture: Item1 is its image index and Item2 its sampler index, and
        /// either may be null. ImportMaterial reads only Item1, to pick a path from images.
        /// </summary>
        private System.Tuple<int?, int?>[] textures;
        private ModelMaterialModel[] materials;
        private SkinContent[] skins;
        private MeshContent[] meshes;
        private NodeContent[] nodes;
        /// <summary>
        /// World matrix per node index, filled by ComputeWorldTransform. An entry that already has
        /// a value marks that node as visited.
        /// </summary>
        private Matrix?[] nodeWorldTransforms;
        private AccessorModel[] accessors;
        private BoundingBox boundingBox;
        /// <summary>
        /// One clip per glTF animation, in glTF order. ImportTracks names and times them, and
        /// ImportClip cuts the configured clips out of them.
        /// </summary>
        private AnimationClip[] tracks;
        /// <summary>
        /// Frame rate chosen by ImportTracks from Framerates and assigned to every track.
        /// </summary>
        private float framerate;
        /// <summary>
        /// Clips cut from tracks according to the asset model's clip list. This is the list Write
        /// serializes.
        /// </summary>
        private List<AnimationClip> clips;
        /// <summary>
        /// Relative paths of images that ImportImage extracted next to the asset. Preprocessor
        /// passes this same list object into its result.
        /// </summary>
        private List<string> embeddedResources = new List<string>();
        /// <summary>
        /// Node indices of the chosen scene's roots. It is the scene's own array, so ImportNodes
        /// writes into the glTF scene when it collapses a wrapper root.
        /// </summary>
        private int[] rootNodes;
        private ModelAssetModel modelAssetModel;
        private AssetModel assetModel;
        private string assetPath;
        private string intermediateDirectory;
        private Vector3[] uvDirectionSums;
        /// <summary>
        /// Each animated property's value on its node before animation, keyed by channel key.
        /// ImportClip uses these values as curve defaults for additive clips.
        /// </summary>
        private Dictionary<string, object> defaultValuesByChannel = new Dictionary<string, object>();

        static ModelExporterContext()
        {
            invalidNameCharacters = Path.GetInvalidFileNameChars().ToList();
            invalidNameCharacters.Add('.');
            invalidNameCharacters.Add('[');
            invalidNameCharacters.Add(']');
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExporterContext"/> class.
        /// </summary>
        /// <param name="assetModel">The asset model.</param>
        /// <param name="assetPath">The asset path.</param>
        public ModelExporterContext(AssetModel assetModel, string assetPath, string intermediateDirectory)
        {
            this.assetModel = assetModel;
            this.assetPath = assetPath;
            this.intermediateDirectory = intermediateDirectory;
            // The converter is looked up by its bare name inside the process helper's working
            // directory. No extension is appended on any platform.
            this.fbx2glTFPath = Path.Combine(ProcessHelper.WORKING_DIRECTORY, FBX2GLTFEXECUTABLE);
        }

        public void ProcessModel()
        {
            // The 'as' cast leaves modelAssetModel null when the asset holds a different model
            // type. Mesh import then dereferences it for SwapWindingOrder and
            // GenerateTangentSpace, so ProcessModel needs a ModelAssetModel asset.
            this.modelAssetModel = this.assetModel.Asset as ModelAssetModel;

            // Open model from GLTF
            this.gltf = this.ObtainGLTF();
            // These three steps run first and in this order, because views reference buffers and
            // accessors reference views.
            this.ImportBuffers();
            this.ImportBufferViews();
            this.ImportAccessors();

            this.ImportMaterials();
            // Skins and meshes are imported before nodes so that ImportNode can copy each node's
            // skin index onto the mesh it uses. If meshes were still null, that copy would be
            // skipped.
            this.ImportSkins();
            this.ImportMeshes();
            this.ImportNodes();

            // Tracks need nodes already imported, because each channel records its node's rest
            // translation, orientation, scale or weights. Clips in turn need the tracks, and
            // ImportClips also renames the clips.
            this.ImportTracks();
            this.ImportClips();
            // Uses rootNodes, which is only set when the glTF has a scene.
            this.GenerateBoundingBox();
        }

        /// <summary>
        /// Unlike ProcessModel, this method does not assign modelAssetModel. While that field is
        /// null, GetPrimitiveAttributes adds no tangent slots and ImportTracks never skips
        /// animations. The glTF data is only summarized here, so meshes and skins are never built.
        /// </summary>
        public ModelAssetModel Preprocessor()
        {
            // Open model from GLTF
            this.gltf = this.ObtainGLTF();
            this.ImportBuffers();
            this.ImportBufferViews();
            this.ImportAccessors();

            // ImportTextures is called only here, before ImportMaterials, so only this path fills
            // images and gives materials their texture file names. In ProcessModel, images stays
            // null and the material texture files stay null.
            this.ImportTextures();
            this.ImportMaterials();
            // ImportMeshes is not called here, so meshes stays null. ImportNode therefore skips
            // the skin copy, and weight channels fall back to no mesh weights.
            this.ImportNodes();

            this.ImportTracks();

            // Defaults for a fresh asset: tangent generation, winding swap and zip compression are
            // on. Animations are exported only if the file has at least one track. Nodes lists
            // each node's path in glTF index order.
            ModelAssetModel result = new ModelAssetModel()
            {
                Nodes = this.nodes.Select(n => n.NodePath).ToList(),
                ExportAnimations = this.tracks.Length > 0,
                GenerateTangentSpace = true,
                SwapWindingOrder = true,
                ZipCompress = true,
                Materials = this.materials.ToList(),
                Clips = new List<AnimationClipModel>(),
                EmbeddedResources = this.embeddedResources,
            };

            // The default profile, as the texture preprocessor gives a texture its own; the asset
            // viewer's model scene and bar read it.
            result.Profiles.Add(new ModelProfileModel());

            // Buffers stored as separate files are dependencies of the asset. Base64 'data:' URIs
            // live inside the file, and an empty URI means the binary chunk of a .glb, so neither
            // is listed.
            foreach (Buffer buffer in this.gltf.Buffers)
            {
                if (!string.IsNullOrEmpty(buffer.Uri) && !buffer.Uri.StartsWith("data:"))
                {
                    result.AssociatedFiles.Add(buffer.Uri);
                }
            }

            // MESHES
            int meshesCount = this.GetSize(gltf.Meshes);
            for (int ix = 0; ix < meshesCount; ix++)
            {
                var gltfMesh = this.gltf.Meshes[ix];

                int primitivesCount = this.GetSize(gltfMesh.Primitives);
                for (int ipr = 0; ipr < primitivesCount; ipr++)
                {
                    var primitive = gltfMesh.Primitives[ipr];
                    // Only indexed primitives get a MeshModel entry. A primitive without indices
                    // is left out of this summary.
                    if (primitive.Indices.HasValue)
                    {
                        // The vertex count comes from the POSITION accessor, and is 0 if there is
                        // none. The bounding box output is not used here.
                        GetPrimitiveAttributes(primitive.Attributes, out int vertexCount, out BoundingBox? bbox);
                        var indexAccessor = this.gltf.Accessors[primitive.Indices.Value];

                        // The face count assumes triangle lists: 36 indices give 12 faces. The
                        // material index defaults to 0 when the primitive names none.
                        MeshModel meshModel = new MeshModel()
                        {
                            NumVertices = vertexCount,
                            Name = gltfMesh.Name,
                            NumFaces = indexAccessor.Count / 3,
                            MaterialIndex = primitive.Material.GetValueOrDefault()
                        };

                        result.Meshes.Add(meshModel);
                    }
                }
            }

            // TRACKS
            int tracksCount = this.GetSize(this.tracks);
            // Each track yields one source-track entry and one clip that covers the whole track,
            // from 0 to its duration, at the frame rate ImportTracks chose.
            for (int ixTrack = 0; ixTrack < tracksCount; ixTrack++)
            {
                var track = this.tracks[ixTrack];

                AnimationTrackModel trackModel = new AnimationTrackModel()
                {
                    Name = track.Name,
                    Duration = track.Duration,
                    Framerate = track.Framerate,
                };

                // Additive and root-motion settings start off. Their references still default to
                // the first track and to node 0's path, so the user only needs to switch them on.
                AnimationClipModel clipModel = new AnimationClipModel()
                {
                    Name = trackModel.Name,
                    SourceTrack = trackModel.Name,
                    StartTime = 0,
                    EndTime = trackModel.Duration,
                    IsAditiveClip = false,
                    AdditiveReferenceFrame = 0,
                    AdditiveReferenceSourceTrack = this.tracks[0].Name,
                    Framerate = trackModel.Framerate,
                    RootMotion = false,
                    InPlaceMode = AnimationInPlaceMode.None,
                    RootMotionNode = this.nodes[0].NodePath,
                };

                result.SourceAnimationTracks.Add(trackModel);
                result.Clips.Add(clipModel);
            }

            return result;
        }


        /// <summary>
        /// Obtains the Gltf
        /// </summary>
        /// <returns><see cref="Gltf"/> object</returns>
        private Gltf ObtainGLTF()
        {
            try
            {
                // Check if file exists
                if (!File.Exists(this.assetPath))
                {
                    throw new InvalidOperationException("The asset file " + $"\"{assetPath}\"");
                }

                // Check for the extension of the file
                string assetPathLower = assetPath.ToLower();
                // Lowercasing makes the extension test case-insensitive, so 'Model.GLB' is loaded
                // directly. Any other extension goes through the cached conversion.
                bool isGlb = assetPathLower.EndsWith(GltfExtension);
                bool isGltf = assetPathLower.EndsWith(".gltf");
                if (!(isGlb || isGltf))
                {
                    this.gltfAssetPath = this.GetGltfFromCache();
                }
                else
                {
                    this.gltfAssetPath = this.assetPath;
                }

                // ImportBuffer and ImportImage resolve external files against gltfAssetPath, not
                // assetPath. For a converted model that is the cache file, so the field must be
                // set before they run.
                Gltf gltfObject = glTFLoader.Interface.LoadModel(gltfAssetPath);
                return gltfObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the cached conversion for the asset's current write time, converting first on a
        /// miss. Each asset id has its own folder that holds at most the latest conversion.
        /// </summary>
        private string GetGltfFromCache()
        {
            // The source's last write time in UTC ticks becomes the cache file name. Any edit to
            // the source yields a new name, and so a fresh conversion.
            DateTime lastModificationDate = File.GetLastWriteTimeUtc(this.assetPath);
            string cachePath = Path.Combine(this.intermediateDirectory, ModelExporterContext.GltfModelCache, this.assetModel.Id);
            string gltfCachePath = Path.Combine(cachePath, lastModificationDate.Ticks + ModelExporterContext.GltfExtension);

            if (!File.Exists(gltfCachePath))
            {
                // Remove other entries
                if (Directory.Exists(cachePath))
                {
                    Directory.GetFiles(cachePath).ToList().ForEach(f => File.Delete(f));
                }
                else
                {
                    Directory.CreateDirectory(cachePath);
                }

                this.ConvertToGLTF(this.assetPath, gltfCachePath);
            }

            return gltfCachePath;
        }

        /// <summary>
        /// Merges the bounds of every scene root's subtree, starting from the identity transform.
        /// When rootNodes is null the loop runs zero times and the default box is kept.
        /// </summary>
        private void GenerateBoundingBox()
        {
            BoundingBox bb = new BoundingBox();
            foreach (var nodeIndex in this.rootNodes ?? Enumerable.Empty<int>())
            {
                var node = this.nodes[nodeIndex];
                BoundingBox nodeBB = GenerateBoundingBox(node, Matrix.Identity);
                bb = BoundingBox.CreateMerged(bb, nodeBB);
            }

            this.boundingBox = bb;
        }

        /// <summary>
        /// Builds a node's world matrix in the same local-then-parent order as
        /// ComputeWorldTransform. It transforms the mesh's local box into world space, then
        /// recurses into each child with this node's world matrix and merges the child's box.
        /// </summary>
        private BoundingBox GenerateBoundingBox(NodeContent node, Matrix parentTransform)
        {
            BoundingBox bb = new BoundingBox();

            Matrix world = node.Transform * parentTransform;

            // A negative mesh index means the node has no mesh. A mesh without bounds adds nothing
            // to the box.
            if (node.Mesh >= 0)
            {
                var mesh = this.meshes[node.Mesh];
                if (mesh.BoundingBox.HasValue)
                {
                    bb = BoundingBox.Transform(mesh.BoundingBox.Value, world);
                }
            }

            int childCount = this.GetSize(node.ChildIndices);
            for (int i = 0; i < childCount; i++)
            {
                var childIx = node.ChildIndices[i];
                var childNode = this.nodes[childIx];
                var childBB = GenerateBoundingBox(childNode, world);
                bb = BoundingBox.CreateMerged(bb, childBB);
            }

            return bb;
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            // write bounding box
            writer.Write(this.boundingBox.Min);
            writer.Write(this.boundingBox.Max);

            // The layout is fixed: bounds minimum and maximum, then materials, meshes, skins,
            // nodes, root indices and clips, each list prefixed by its count. Null material names
            // are written as empty strings. A reader must consume the fields in exactly this
            // order.
            writer.Write(this.materials.Length);
            for (int i = 0; i < this.materials.Length; i++)
            {
                writer.Write(this.materials[i].Name ?? string.Empty);
            }

            // save meshes
            writer.Write(this.meshes.Length);
            for (int i = 0; i < this.meshes.Length; ++i)
            {
                this.meshes[i].Write(writer);
            }

            // save skins
            writer.Write(this.skins.Length);
            for (int i = 0; i < this.skins.Length; ++i)
            {
                this.skins[i].Write(writer);
            }

            writer.Write(this.nodes.Length);
            for (int i = 0; i < this.nodes.Length; ++i)
            {
                this.nodes[i].Write(writer);
            }

            // A null rootNodes writes a count of 0 and no indices, because GetSize treats null as
            // empty.
            int rootNodeCount = GetSize(rootNodes);
            writer.Write(rootNodeCount);
            for (int i = 0; i < rootNodeCount; i++)
            {
                writer.Write(rootNodes[i]);
            }

            // clips is only created by ImportClips, so Write needs ProcessModel to have run first.
            writer.Write(this.clips.Count);
            foreach (AnimationClip clip in this.clips)
            {
                clip.Write(writer);
            }
        }

        #region Import buffers
        private void ImportBuffers()
        {
            int count = GetSize(gltf.Buffers);
            this.buffers = new BufferModel[count];

            for (int i = 0; i < count; i++)
            {
                BufferModel byteBuffer = ImportBuffer(i);
                this.buffers[i] = byteBuffer;
            }
        }

        /// <summary>
        /// Loads one buffer's bytes through glTFLoader, resolving external files relative to the
        /// loaded glTF path.
        /// </summary>
        private BufferModel ImportBuffer(int bufferId)
        {
            int size = this.gltf.Buffers[bufferId].ByteLength;
            byte[] data = glTFLoader.Interface.LoadBinaryBuffer(this.gltf, bufferId, this.gltfAssetPath);
            // The declared byteLength is a minimum: a shorter payload throws, while a longer one
            // is accepted and kept whole.
            if (size > data.Length)
            {
                throw new InvalidDataException($"GLTF Error {this.assetPath}: Unexpected Buffer size in #{bufferId}, expected: {size}, read: {data.Length}");
            }

            return new BufferModel(data);
        }
        #endregion

        #region Import buffers views
        private void ImportBufferViews()
        {
            int count = GetSize(gltf.BufferViews);
            this.bufferViews = new BufferViewModel[count];

            for (int i = 0; i < count; i++)
            {
                BufferViewModel bufferView = this.ImportBufferView(i);
                this.bufferViews[i] = bufferView;
            }
        }

        /// <summary>
        /// Checks that a view stays inside its buffer before wrapping it, so accessors built on the
        /// view never read past the buffer's end.
        /// </summary>
        private BufferViewModel ImportBufferView(int bufferViewId)
        {
            var gltfBufferView = this.gltf.BufferViews[bufferViewId];
            if (gltfBufferView.Buffer < 0 || gltfBufferView.Buffer >= this.buffers.Length)
            {
                throw new InvalidDataException($"GLTF Error {this.assetPath}: Invalid BufferView #{bufferViewId}: The referenced buffer #{gltfBufferView.Buffer} is out of range");
            }

            BufferModel sourceBuffer = this.buffers[gltfBufferView.Buffer];
            // For example, offset 100 and length 50 on a 120-byte buffer gives 150, which is
            // greater than 120, so the import throws.
            if (gltfBufferView.ByteOffset + gltfBufferView.ByteLength > sourceBuffer.BufferSize)
            {
                throw new InvalidDataException($"GLTF Error {this.assetPath}: Invalid BufferView #{bufferViewId}: The offset + size is greather than Buffer #{gltfBufferView.Buffer}");
            }

            return new BufferViewModel(
                sourceBuffer,
                gltfBufferView.ByteOffset,
                gltfBufferView.ByteLength,
                gltfBufferView.ByteStride);
        }
        #endregion

        #region Import Accessors

        private void ImportAccessors()
        {
            int count = GetSize(gltf.Accessors);
            this.accessors = new AccessorModel[count];

            for (int i = 0; i < count; i++)
            {
                Accessor acc = gltf.Accessors[i];
                // Every accessor must reference a buffer view. An accessor without one throws and
                // stops the whole import.
                if (!acc.BufferView.HasValue)
                {
                    throw new InvalidDataException($"GLTF Error {this.assetPath}: Accessor #{i} does not have a BufferView defined");
                }

                this.accessors[i] = this.ImportAccessor(acc);
            }
        }

        private AccessorModel ImportAccessor(glTFLoader.Schema.Accessor gltfAccessor)
        {
            // The accessor model reads through the view imported at the same index, so
            // ImportBufferViews must have run first.
            return new AccessorModel(this.bufferViews[gltfAccessor.BufferView.Value], gltfAccessor);
        }
        #endregion

        /// <summary>
        /// Imports images, then samplers, then textures. Textures only store indices into the other
        /// two arrays.
        /// </summary>
        private void ImportTextures()
        {
            int imageCount = GetSize(this.gltf.Images);
            this.images = new string[imageCount];

            for (int i = 0; i < imageCount; i++)
            {
                this.images[i] = this.ImportImage(i);
            }

            int samplerCount = GetSize(gltf.Samplers);
            this.samplers = new SamplerStateDescription[samplerCount];

            for (int i = 0; i < samplerCount; i++)
            {
                var gltfSampler = gltf.Samplers[i];

                // Each sampler starts from the engine default and takes only the glTF wrap modes,
                // with S mapped to U and T mapped to V. Filters are not copied.
                this.samplers[i] = SamplerStateDescription.Default;
                this.samplers[i].AddressU = gltfSampler.WrapS.ToWave();
                this.samplers[i].AddressV = gltfSampler.WrapT.ToWave();
            }

            int textureCount = this.GetSize(this.gltf.Textures);
            this.textures = new System.Tuple<int?, int?>[textureCount];

            for (int i = 0; i < textureCount; i++)
            {
                var texture = this.gltf.Textures[i];
                // Source and sampler stay nullable. ImportMaterial ignores any texture whose
                // source is missing.
                this.textures[i] = new System.Tuple<int?, int?>(texture.Source, texture.Sampler);
            }
        }

        /// <summary>
        /// Decides the asset-relative path of a glTF image. Images stored inside the glTF, either
        /// in a buffer view or as a data:image URI, are also written to disk at that path.
        /// </summary>
        private string ImportImage(int imageIx)
        {
            var image = this.gltf.Images[imageIx];

            bool embeddedImage = (image.Uri != null && image.Uri.StartsWith("data:image/"));
            bool extractImage = image.BufferView.HasValue || embeddedImage;

            string name = image.Uri;
            string directory = Path.GetDirectoryName(this.assetPath);
            string assetName = Path.GetFileNameWithoutExtension(this.assetPath);
            string subFolderRelativePath = null;

            // A generated name is used when the image is embedded, has no URI, or is to be
            // extracted but its URI resolves outside the asset's folder. For example, image 2 of
            // 'robot.glb' becomes 'robot_Textures/robot_2' plus the extension that
            // MimeType.ToFileExtension returns.
            if (embeddedImage || string.IsNullOrEmpty(name) || (extractImage && !IsInsideDirectory(directory, Path.Combine(directory, name))))
            {
                subFolderRelativePath = Path.GetFileNameWithoutExtension(this.assetPath) + "_Textures";
                string fileName = assetName + "_" + imageIx + image.MimeType.ToFileExtension();
                name = Path.Combine(subFolderRelativePath, fileName);
            }
            else
            {
                // An external image keeps its own URI and stays where it is. Nothing is copied for
                // it, and it is not listed as embedded.
                subFolderRelativePath = Path.GetDirectoryName(name);
            }

            string subFolderAbsolutePath = Path.Combine(directory, subFolderRelativePath);
            string fullPath = Path.Combine(directory, name);

            if (extractImage)
            {
                try
                {
                    Directory.CreateDirectory(subFolderAbsolutePath);
                    // A file already at the target path is kept as it is, but the name is still
                    // recorded in embeddedResources.
                    if (!File.Exists(fullPath))
                    {
                        using (Stream src = glTFLoader.Interface.OpenImageFile(this.gltf, imageIx, this.gltfAssetPath))
                        {
                            using (FileStream dst = new FileStream(fullPath, FileMode.Create))
                            {
                                src.CopyTo(dst);
                                dst.Flush();
                            }
                        }
                    }

                    this.embeddedResources.Add(name);
                }
                catch (Exception ex)
                {
                    // Extraction failures are only logged. The path is still returned, and it is
                    // not recorded in embeddedResources if the failure happened first.
                    Console.WriteLine($"Error extracting image in {this.assetPath}\n{ex}");
                }
            }

            return name;
        }

        /// <summary>
        /// Compares full paths case-insensitively after adding a trailing separator to the base.
        /// With base C:\m, the path C:\m2\a.png counts as outside even though both start with
        /// 'C:\m'. A name such as '..\t.png' resolves to outside. An empty directory means the
        /// current one.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #region Import Materials
        private void ImportMaterials()
        {
            int count = GetSize(gltf.Materials);
            this.materials = new ModelMaterialModel[count];

            for (int i = 0; i < count; i++)
            {
                Material material = gltf.Materials[i];
                this.materials[i] = this.ImportMaterial(material);
            }
        }

        /// <summary>
        /// Maps a glTF metallic-roughness material onto a diffuse and emissive material. The base
        /// color factor gives the diffuse color and opacity, ambient and specular are black, and
        /// each texture slot keeps only the image's file name.
        /// </summary>
        private ModelMaterialModel ImportMaterial(Material gltfMaterial)
        {
            float opacity = 1;
            Color diffuseColor = Color.White;
            string diffuseTextureUri = null;

            if (gltfMaterial.PbrMetallicRoughness != null)
            {
                if (gltfMaterial.PbrMetallicRoughness.BaseColorFactor != null)
                {
                    diffuseColor = gltfMaterial.PbrMetallicRoughness.BaseColorFactor.ToWaveColor();
                    opacity = gltfMaterial.PbrMetallicRoughness.BaseColorFactor.ToWaveAlpha();
                }

                // A base color texture whose image is known resets diffuse to white, dropping the
                // factor's tint while its alpha still sets opacity. images is null unless
                // ImportTextures ran, and in that case no texture files are set.
                if (this.images != null && gltfMaterial.PbrMetallicRoughness.BaseColorTexture != null)
                {
                    var baseColorTexture = this.textures[gltfMaterial.PbrMetallicRoughness.BaseColorTexture.Index];
                    if (baseColorTexture.Item1.HasValue)
                    {
                        diffuseColor = Color.White;
                        // Path.GetFileName drops the folder, so a stored
                        // 'robot_Textures/robot_2.png' is kept as 'robot_2.png'.
                        diffuseTextureUri = Path.GetFileName(this.images[baseColorTexture.Item1.Value]);
                    }
                }
            }

            string normalTextureUri = null;
            if (this.images != null && gltfMaterial.NormalTexture != null)
            {
                var normalTexture = this.textures[gltfMaterial.NormalTexture.Index];
                if (normalTexture.Item1.HasValue)
                {
                    normalTextureUri = Path.GetFileName(this.images[normalTexture.Item1.Value]);
                }
            }

            // Emissive is black when the material has no emissive factor.
            Color emissiveColor = Color.Black;
            if (gltfMaterial.EmissiveFactor != null)
            {
                emissiveColor = gltfMaterial.EmissiveFactor.ToWaveColor();
            }

            string emissiveTextureUri = null;
            if (this.images != null && gltfMaterial.EmissiveTexture != null)
            {
                var emissiveTexture = this.textures[gltfMaterial.EmissiveTexture.Index];
                if (emissiveTexture.Item1.HasValue)
                {
                    emissiveTextureUri = Path.GetFileName(this.images[emissiveTexture.Item1.Value]);
                }
            }

            var material = new ModelMaterialModel()
            {
                Name = gltfMaterial.Name,
                Opacity = opacity,
                DiffuseColor = diffuseColor,
                AmbientColor = Color.Black,
                EmissiveColor = emissiveColor,
                SpecularColor = Color.Black,

                DiffuseTextureFile = diffuseTextureUri,
                NormalTextureFile = normalTextureUri,
                EmissiveTextureFile = emissiveTextureUri,
            };

            return material;
        }
        #endregion

        #region Import Skins
        private void ImportSkins()
        {
            int skinsSize = GetSize(gltf.Skins);
            this.skins = new SkinContent[skinsSize];

            for (int i = 0; i < skinsSize; i++)
            {
                Skin gltfSkin = this.gltf.Skins[i];
                this.skins[i] = this.ImportSkin(gltfSkin);
            }
        }

        /// <summary>
        /// A missing skeleton root becomes joint 0. A skin without inverse bind matrices gets no
        /// joints, even if glTF lists some. Otherwise each joint takes its node id and the matrix
        /// at the same position, and the two counts must match or the import throws.
        /// </summary>
        private SkinContent ImportSkin(glTFLoader.Schema.Skin gltfSkin)
        {
            SkinContent skin = new SkinContent
            {
                Name = gltfSkin.Name,
                RootJoint = gltfSkin.Skeleton ?? 0
            };

            if (!gltfSkin.InverseBindMatrices.HasValue)
            {
                skin.Joints = new SkeletonJointContent[0];
            }
            else
            {
                int jointSize = gltfSkin.Joints.Length;
                AccessorModel inverseBindMatrices = this.accessors[gltfSkin.InverseBindMatrices.Value];
                if (inverseBindMatrices.Count != jointSize)
                {
                    throw new InvalidDataException($"GLTF Error {this.assetPath}: Invalid Skin #{gltfSkin.Name}: Incoherent Joint size #{jointSize} with InverseBindMatrices array size #{inverseBindMatrices.Count}");
                }

                skin.Joints = new SkeletonJointContent[jointSize];
                for (int i = 0; i < jointSize; i++)
                {
                    skin.Joints[i].NodeId = gltfSkin.Joints[i];
                    skin.Joints[i].InverseBindPose = inverseBindMatrices.GetMatrix(i);
                }
            }

            return skin;
        }
        #endregion

        #region Import meshes
        private void ImportMeshes()
        {
            int meshesCount = this.GetSize(this.gltf.Meshes);
            this.meshes = new MeshContent[meshesCount];

            for (int i = 0; i < meshesCount; i++)
            {
                glTFLoader.Schema.Mesh gltfMesh = this.gltf.Meshes[i];
                this.meshes[i] = this.ImportMesh(gltfMesh);
            }

            // Names are checked only after every mesh exists, because uniqueness is enforced
            // across the whole array.
            this.ValidateMeshes();
        }

        /// <summary>
        /// Primitives that ImportMeshPrimitive rejects are skipped, so part positions can differ
        /// from glTF primitive positions. MorphTargetCount is the largest target count among
        /// skinned parts: parts with 2 and 5 targets give 5. Bounds are refreshed once all parts
        /// are added.
        /// </summary>
        private MeshContent ImportMesh(glTFLoader.Schema.Mesh gltfMesh)
        {
            MeshContent mesh = new MeshContent();
            mesh.Name = gltfMesh.Name;

            for (int ix = 0; ix < gltfMesh.Primitives.Length; ix++)
            {
                Mesh meshPart = this.ImportMeshPrimitive(gltfMesh.Primitives[ix]);

                if (meshPart != null)
                {
                    mesh.MeshParts.Add(meshPart);

                    SkinnedMesh skinnedMesh = meshPart as SkinnedMesh;
                    if (skinnedMesh != null && skinnedMesh.MorphTargetSlots != null)
                    {
                        mesh.MorphTargetCount = Math.Max(mesh.MorphTargetCount, skinnedMesh.MorphTargetSlots.Length);
                    }
                }
            }

            mesh.MorphTargetWeights = gltfMesh.Weights;
            mesh.RefreshBoundingBox();
            return mesh;
        }

        private Mesh ImportMeshPrimitive(MeshPrimitive gltfMeshPrimitive)
        {
            BoundingBox? bbox = null;

            int vertexAttributesCount = this.GetSize(gltfMeshPrimitive.Attributes);
            // A primitive with no attributes, or with a draw mode that ToWavePrimitive cannot map,
            // returns null and is skipped by ImportMesh.
            if (vertexAttributesCount == 0)
            {
                return null;
            }

            bool hasPrimitive = gltfMeshPrimitive.Mode.ToWavePrimitive(out PrimitiveType primitive);
            if (!hasPrimitive)
            {
                return null;
            }

            int morphTargetCount = this.GetSize(gltfMeshPrimitive.Targets);
            // Morph targets also need the skinned mesh type, so a primitive counts as skinned if
            // it has any JOINTS attribute or at least one target.
            bool isSkinned = gltfMeshPrimitive.Attributes.Any(a => a.Key.StartsWith("JOINTS")) || morphTargetCount > 0;

            // Indices.Value throws for a non-indexed primitive, so indices are required at this
            // point.
            IndexBuffer indexBuffer = this.CreateIndexBuffer(gltfMeshPrimitive.Indices.Value);

            VertexBuffer vertexBuffer = this.CreateVertexBuffer(
                isSkinned,
                gltfMeshPrimitive.Attributes,
                indexBuffer,
                this.modelAssetModel.GenerateTangentSpace,
                out bbox);

            MorphTargetSlot[] morphTargets = new MorphTargetSlot[morphTargetCount];
            for (int i = 0; i < morphTargetCount; i++)
            {
                Dictionary<string, int> morphTarget = gltfMeshPrimitive.Targets[i];
                // Each morph target gets its own vertex buffer from its attribute accessors, with
                // tangent generation off, and shares the base index buffer. Its bounds come from
                // the target's POSITION min and max.
                morphTargets[i].VertexBuffer = this.CreateVertexBuffer(false, morphTarget, indexBuffer, false, out morphTargets[i].BoundingBox);
            }

            Mesh mesh;
            if (!isSkinned)
            {
                mesh = new Mesh(vertexBuffer, indexBuffer, primitive);
            }
            else
            {
                // The cast succeeds because CreateVertexBuffer received the same isSkinned flag
                // and built a SkinnedVertexBuffer.
                mesh = new SkinnedMesh(vertexBuffer as SkinnedVertexBuffer, indexBuffer, primitive, morphTargets);
            }

            if (gltfMeshPrimitive.Material != null)
            {
                mesh.MaterialIndex = gltfMeshPrimitive.Material.Value;
            }

            // These bounds are the POSITION accessor's min and max, in the primitive's local
            // space. GenerateBoundingBox later moves them into world space.
            mesh.BoundingBox = bbox;

            return mesh;
        }

        /// <summary>
        /// Reads the accessor's indices as 16-bit values into a new array, optionally reversing
        /// each triangle's order.
        /// </summary>
        private IndexBuffer CreateIndexBuffer(int indicesAccessorId)
        {
            AccessorModel indicesAcc = this.accessors[indicesAccessorId];
            var indices = new ushort[indicesAcc.Count];

            // Swapping reverses each triangle, so (0, 1, 2) becomes (2, 1, 0) and the facing
            // flips. The loop steps by 3, so the index count must be a multiple of 3.
            if (this.modelAssetModel.SwapWindingOrder)
            {
                for (int i = 0; i < indices.Length; i += 3)
                {
                    var aIndex = indicesAcc.GetUShort(i);
                    var bIndex = indicesAcc.GetUShort(i + 1);
                    var cIndex = indicesAcc.GetUShort(i + 2);

                    indices[i] = cIndex;
                    indices[i + 1] = bIndex;
                    indices[i + 2] = aIndex;
                }
            }
            else
            {
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i] = indicesAcc.GetUShort(i);
                }
            }

            return new IndexBuffer(indices);
        }

        /// <summary>
        /// Interleaves the primitive's attributes into one byte array. For each vertex the
        /// attributes are written in list order, which is also the offset order that
        /// MeshFormatFromAccessors assigns, so every write lands in its own slot.
        /// </summary>
        private VertexBuffer CreateVertexBuffer(bool isSkinned, Dictionary<string, int> gltfVertexAttributes, IndexBuffer indexBuffer, bool generateTangentSpace, out BoundingBox? bbox)
        {
            var meshAttributes = this.GetPrimitiveAttributes(gltfVertexAttributes, out int numVertexAttributes, out bbox);
            // Tangent space is included, so the tangent and binormal slots appended by
            // GetPrimitiveAttributes get offsets and the bytes written per vertex match the
            // stride.
            VertexBufferFormat vertexBufferFormat = this.MeshFormatFromAccessors(meshAttributes, true);

            // With element sizes of 12, 12, 8, 12 and 12 bytes and a stride equal to their sum, a
            // 100-vertex primitive needs 100 × 56 = 5600 bytes.
            int bufferSize = numVertexAttributes * vertexBufferFormat.Stride;
            var vertexAttributeBuffer = new byte[bufferSize];
            using (var stream = new MemoryStream(vertexAttributeBuffer))
            using (var writer = new BinaryWriter(stream))
            {
                // normal keeps the last normal written for this vertex, for use by the tangent
                // case. The tangent slots come after the normal in the list, so the normal is
                // always read first.
                Vector3 normal = Vector3.One;
                Vector3 binormal;
                Vector3 tangent;
                Vector4 sourceTangent;

                for (int ixVertex = 0; ixVertex < numVertexAttributes; ixVertex++)
                {
                    foreach (var meshAttribute in meshAttributes)
                    {
                        var elementFormat = meshAttribute.VertexElementProperties.Format;
                        var elementUsage = meshAttribute.VertexElementProperties.Usage;

                        switch (meshAttribute.VertexElementProperties.Format)
                        {
                            case VertexElementFormat.Vector2:
                                writer.Write(meshAttribute.Accessor.GetVector2(ixVertex));
                                break;
                            case VertexElementFormat.Vector3:
                                switch (elementUsage)
                                {
                                    // The tangent case writes both the tangent and the binormal
                                    // whose slot follows it, so the binormal entry writes nothing
                                    // itself.
                                    case VertexElementUsage.Binormal:
                                        // If tangents, implicitly create binormal
                                        break;
                                    case VertexElementUsage.Normal:
                                        normal = meshAttribute.Accessor.GetVector3(ixVertex);
                                        writer.Write(normal);
                                        break;
                                    case VertexElementUsage.Tangent:
                                        // With a source tangent, its W sign scales the cross
                                        // product of normal and tangent: W = -1 turns a binormal
                                        // of (0,0,1) into (0,0,-1). A source tangent also turns
                                        // off generation for this buffer. Without one, zeros
                                        // reserve both slots for GenerateTangentSpace to fill.
                                        if (meshAttribute.Accessor != null)
                                        {
                                            sourceTangent = meshAttribute.Accessor.GetVector4(ixVertex);
                                            tangent = sourceTangent.ToVector3();
                                            Vector3.Cross(ref normal, ref tangent, out binormal);
                                            Vector3.Multiply(ref binormal, sourceTangent.W, out binormal);
                                            generateTangentSpace = false;
                                            writer.Write(tangent);
                                            writer.Write(binormal);
                                        }
                                        else
                                        {
                                            writer.Write(Vector3.Zero);
                                            writer.Write(Vector3.Zero);
                                        }

                                        break;
                                    default:
                                        writer.Write(meshAttribute.Accessor.GetVector3(ixVertex));
                                        break;
                                }

                                break;
                            case VertexElementFormat.Vector4:
                                writer.Write(meshAttribute.Accessor.GetVector4(ixVertex));
                                break;
                            case VertexElementFormat.Byte4:
                                writer.Write(meshAttribute.Accessor.GetByte4(ixVertex));
                                break;
                            default:
                                // Only the formats that GetPrimitiveAttributes assigns are
                                // handled, and any other format stops the import.
                                throw new InvalidOperationException("Writer not implemented for " + elementFormat);
                        }
                    }
                }
            }

            VertexBuffer vertexBuffer;
            if (!isSkinned)
            {
                vertexBuffer = new VertexBuffer(vertexBufferFormat);
            }
            else
            {
                vertexBuffer = new SkinnedVertexBuffer(vertexBufferFormat);
            }

            // SetData takes the vertex count, not the byte count.
            vertexBuffer.SetData(vertexAttributeBuffer, numVertexAttributes);

            // The tangent slots exist only when the primitive has normals and texture coordinates.
            if (generateTangentSpace && meshAttributes.Any(a => a.VertexElementProperties.Usage == VertexElementUsage.Tangent))
            {
                this.GenerateTangentSpace(vertexBuffer, indexBuffer);
            }

            return vertexBuffer;
        }

        /// <summary>
        /// Lays the attributes out back to back: each kept element's offset is the sum of the sizes
        /// before it, so sizes 12, 12 and 8 give offsets 0, 12 and 24. The offsets are written into
        /// the attribute objects passed in, so the caller's list sees them too. With
        /// includeTangentSpace false, tangent and binormal take no space.
        /// </summary>
        public VertexBufferFormat MeshFormatFromAccessors(List<MeshAttributeModel> meshAttributes, bool includeTangentSpace)
        {
            var vertexElements = new List<VertexElementProperties>();

            int vertexBufferSize = 0;
            foreach (MeshAttributeModel attribute in meshAttributes)
            {
                bool isTangentSpaceAttribute = attribute.VertexElementProperties.Usage == VertexElementUsage.Binormal || attribute.VertexElementProperties.Usage == VertexElementUsage.Tangent;
                if (!isTangentSpaceAttribute || includeTangentSpace)
                {
                    attribute.VertexElementProperties.Offset = vertexBufferSize;
                    vertexBufferSize += attribute.VertexElementProperties.Size;
                    vertexElements.Add(attribute.VertexElementProperties);
                }
            }

            return new VertexBufferFormat(vertexElements.ToArray());
        }

        /// <summary>
        /// Maps glTF attribute names to engine vertex elements, keeping positions, normals, blend
        /// weights, blend indices and texture coordinates and dropping all other usages. Vertex
        /// count and bounds come from the POSITION accessor, whose min and max must be present.
        /// Without POSITION they stay 0 and null.
        /// </summary>
        private List<MeshAttributeModel> GetPrimitiveAttributes(Dictionary<string, int> gltfAttributes, out int vertexCount, out BoundingBox? boundingBox)
        {
            boundingBox = null;
            vertexCount = 0;

            var result = new List<MeshAttributeModel>();

            bool generateTangentSpace = this.modelAssetModel != null && this.modelAssetModel.GenerateTangentSpace;
            bool hasVertices = false;
            bool hasNormals = false;
            bool hasTexCoords = false;

            foreach (var attribute in gltfAttributes)
            {
                int accessorId = attribute.Value;
                GltfExtensions.VertexUsageFromString(attribute.Key, out VertexElementUsage usage, out int index);

                AccessorModel acc = this.accessors[accessorId];
                VertexElementProperties elementProperties = default(VertexElementProperties);
                switch (usage)
                {
                    case VertexElementUsage.Position:
                        hasVertices = true;
                        elementProperties.Format = VertexElementFormat.Vector3;

                        Vector3 min = acc.GetMinVector3().Value;
                        Vector3 max = acc.GetMaxVector3().Value;
                        boundingBox = new BoundingBox(min, max);
                        vertexCount = acc.Count;
                        break;
                    case VertexElementUsage.Normal:
                        elementProperties.Format = VertexElementFormat.Vector3;
                        hasNormals = true;
                        break;
                    // Joint weights become four floats per vertex, and joint indices become four
                    // bytes.
                    case VertexElementUsage.BlendWeight:
                        elementProperties.Format = VertexElementFormat.Vector4;
                        break;
                    case VertexElementUsage.BlendIndices:
                        elementProperties.Format = VertexElementFormat.Byte4;
                        break;
                    case VertexElementUsage.TextureCoordinate:
                        hasTexCoords = true;
                        elementProperties.Format = VertexElementFormat.Vector2;
                        break;
                    default:
                        // An unsupported usage clears acc so the attribute is not added to the
                        // result.
                        acc = null;
                        break;
                }

                if (acc != null)
                {
                    elementProperties.Usage = usage;
                    elementProperties.UsageIndex = index;
                    var meshAttribute = new MeshAttributeModel()
                    {
                        Accessor = acc,
                        VertexElementProperties = elementProperties
                    };

                    result.Add(meshAttribute);
                }
            }

            // Accessor-less tangent and binormal slots are added only when generation is on and
            // the primitive has positions, texture coordinates and normals. CreateVertexBuffer
            // zeroes these slots and then fills them.
            if (generateTangentSpace &&
                hasVertices &&
                hasTexCoords &&
                hasNormals)
            {
                VertexElementProperties elementTangentProperties = default(VertexElementProperties);
                elementTangentProperties.Format = VertexElementFormat.Vector3;
                elementTangentProperties.Usage = VertexElementUsage.Tangent;
                elementTangentProperties.UsageIndex = 0;

                var tangentAttr = new MeshAttributeModel()
                {
                    Accessor = null,
                    VertexElementProperties = elementTangentProperties
                };

                result.Add(tangentAttr);

                VertexElementProperties elementBiTangentProperties = default(VertexElementProperties);
                elementBiTangentProperties.Format = VertexElementFormat.Vector3;
                elementBiTangentProperties.Usage = VertexElementUsage.Binormal;
                elementBiTangentProperties.UsageIndex = 0;

                var binormalAttr = new MeshAttributeModel()
                {
                    Accessor = null,
                    VertexElementProperties = elementBiTangentProperties
                };

                result.Add(binormalAttr);
            }

            return result;
        }

        #endregion

        #region Import nodes
        /// <summary>
        /// Without a default scene the first scene gives the root nodes; with no scene at all
        /// rootNodes stays null.
        /// </summary>
        private void ImportNodes()
        {
            if (this.gltf.Nodes == null)
            {
                throw new InvalidDataException($"GLTF Error {this.assetPath}: Node array is null");
            }

            this.nodes = new NodeContent[this.gltf.Nodes.Length];
            for (int i = 0; i < this.gltf.Nodes.Length; ++i)
            {
                glTFLoader.Schema.Node gltfNode = this.gltf.Nodes[i];
                this.nodes[i] = this.ImportNode(gltfNode);
            }

            // World transforms are computed before names are fixed and roots chosen. This pass
            // also sets each child's Parent, which ImportClip reads for root motion.
            this.ComputeWorldTransform();

            this.ValidateNodes();

            this.rootNodes = this.GetSize(this.gltf.Scenes) > 0 ? this.gltf.Scenes[this.gltf.Scene ?? 0].Nodes : null;

            // The wrapper collapse applies only to converted files, which are the ones whose
            // loaded path differs from the asset path.
            if (this.rootNodes != null && this.rootNodes.Length == 1 && this.assetPath != this.gltfAssetPath)
            {
                // Remove unneeded transformation matrix
                var root = this.nodes[this.rootNodes[0]];
                if (root.Name == "RootNode")
                {
                    // A 'RootNode' with exactly one child, no mesh, skin or morph weights and an
                    // identity transform adds nothing. Its child takes its place in the scene's
                    // root array, and the wrapper is detached from that child.
                    if (root.ChildIndices != null && root.ChildIndices.Length == 1 &&
                        root.Mesh < 0 &&
                        root.Skin < 0 &&
                        root.MorphTargetWeights == null &&
                        root.Transform == Matrix.Identity)
                    {
                        this.rootNodes[0] = root.ChildIndices[0];
                        root.ChildIndices = null;
                    }
                }
            }
        }

        /// <summary>
        /// Visits nodes in index order, each starting from identity. A node already reached as some
        /// earlier node's child has a matrix and is skipped, so each node is computed only once.
        /// </summary>
        private void ComputeWorldTransform()
        {
            this.nodeWorldTransforms = new Matrix?[this.nodes.Length];
            for (int i = 0; i < this.nodes.Length; ++i)
            {
                this.ComputeWorldTransform(i, Matrix.Identity);
            }
        }

        private void ComputeWorldTransform(int nodeIdx, Matrix parentTransform)
        {
            if (this.nodeWorldTransforms[nodeIdx].HasValue)
            {
                return;
            }

            var node = this.nodes[nodeIdx];
            var gltfNode = this.gltf.Nodes[nodeIdx];
            // The local transform comes first and the parent's second, the same order
            // GenerateBoundingBox uses.
            Matrix worldMatrix = node.Transform * parentTransform;

            this.nodeWorldTransforms[nodeIdx] = worldMatrix;

            for (int ix = 0; ix < gltfNode.Children?.Length; ix++)
            {
                int childIx = gltfNode.Children[ix];
                // Parent links are set only in this pass.
                this.nodes[childIx].Parent = node;
                this.ComputeWorldTransform(childIx, worldMatrix);
            }
        }

        /// <summary>
        /// Unnamed clips get '_Clip_' plus their index, and other names get unsafe characters
        /// replaced with '_'. Duplicates across all clips then get numbered suffixes.
        /// </summary>
        private void ValidateClips()
        {
            if (this.GetSize(this.clips) == 0)
            {
                return;
            }

            for (int i = 0; i < this.clips.Count; i++)
            {
                var clip = this.clips[i];
                if (string.IsNullOrEmpty(clip.Name))
                {
                    clip.Name = string.Format("_Clip_{0}", i);
                }
                else
                {
                    clip.Name = this.MakeSafeName(clip.Name, '_');
                }
            }

            var names = this.clips.Select(m => m.Name).ToArray();
            var safeNames = this.MakeUniqueNames(names);
            for (int i = 0; i < this.clips.Count; i++)
            {
                this.clips[i].Name = safeNames[i];
            }
        }

        /// <summary>
        /// Works like ValidateClips for meshes: an unnamed mesh at index 3 becomes '_Mesh_3', and
        /// two meshes named 'Wheel' become 'Wheel' and 'Wheel_001'.
        /// </summary>
        private void ValidateMeshes()
        {
            if (this.GetSize(this.meshes) == 0)
            {
                return;
            }

            for (int i = 0; i < this.meshes.Length; i++)
            {
                var mesh = this.meshes[i];
                if (string.IsNullOrEmpty(mesh.Name))
                {
                    mesh.Name = string.Format("_Mesh_{0}", i);
                }
                else
                {
                    mesh.Name = this.MakeSafeName(mesh.Name, '_');
                }
            }

            var names = this.meshes.Select(m => m.Name).ToArray();
            var safeNames = this.MakeUniqueNames(names);
            for (int i = 0; i < this.meshes.Length; i++)
            {
                this.meshes[i].Name = safeNames[i];
            }
        }

        /// <summary>
        /// Names are made safe for every node. Uniqueness is enforced only among children of the
        /// same parent: two children named 'Arm' become 'Arm' and 'Arm_001', while same-named nodes
        /// under different parents keep their names.
        /// </summary>
        private void ValidateNodes()
        {
            string[] safeNames;

            for (int i = 0; i < this.nodes.Length; i++)
            {
                var node = this.nodes[i];
                if (string.IsNullOrEmpty(node.Name))
                {
                    node.Name = $"_Node_{i}";
                }
                else
                {
                    node.Name = this.MakeSafeName(node.Name, '_');
                }
            }

            for (int i = 0; i < this.nodes.Length; i++)
            {
                var node = this.nodes[i];
                if (node.ChildIndices == null)
                {
                    continue;
                }

                var childNames = node.ChildIndices.Select(childId => this.nodes[childId].Name).ToArray();
                safeNames = this.MakeUniqueNames(childNames);
                for (int j = 0; j < safeNames.Length; j++)
                {
                    int nodeId = node.ChildIndices[j];
                    this.nodes[nodeId].Name = safeNames[j];
                }
            }
        }

        private NodeContent ImportNode(glTFLoader.Schema.Node gltfNode)
        {
            NodeContent node = new NodeContent
            {
                Name = gltfNode.Name
            };

            var translation = gltfNode.Translation.ToWaveVector3();
            var orientation = gltfNode.Rotation.ToWaveQuaternion();
            var scale = gltfNode.Scale.ToWaveVector3();

            // glTF defaults each missing TRS value and the missing matrix to identity, so
            // multiplying TRS by the matrix keeps whichever form the file used.
            var trsMatrix = Matrix.CreateFromTRS(translation, orientation, scale);
            var nodeMatrix = gltfNode.Matrix.ToWaveMatrix();
            var result = trsMatrix * nodeMatrix;

            // The node stores the combined transform as separate translation, orientation and
            // scale.
            node.Translation = result.Translation;
            node.Orientation = result.Orientation;
            node.Scale = result.Scale;

            // Skin and morph weights are read only for nodes that have a mesh.
            if (gltfNode.Mesh.HasValue)
            {
                node.Mesh = gltfNode.Mesh.Value;
                if (gltfNode.Skin.HasValue)
                {
                    node.Skin = gltfNode.Skin.Value;
                    if (this.meshes != null)
                    {
                        this.meshes[node.Mesh].Skin = node.Skin;
                    }
                }

                node.MorphTargetWeights = gltfNode.Weights;
            }

            node.ChildIndices = gltfNode.Children;

            return node;
        }
        #endregion

        #region Import animations
        private void ImportTracks()
        {
            // Animations are skipped only when an asset model exists and turns them off, and then
            // tracks stays null. In Preprocessor, where there is no asset model, animations are
            // always read.
            if (this.modelAssetModel != null && !this.modelAssetModel.ExportAnimations)
            {
                return;
            }

            int animationCount = this.GetSize(gltf.Animations);
            this.tracks = new AnimationClip[animationCount];

            for (int i = 0; i < animationCount; i++)
            {
                glTFLoader.Schema.Animation gltfAnimation = gltf.Animations[i];
                // Unnamed animations are renamed in the glTF object itself, so the one at index 7
                // becomes 'Track 007'.
                gltfAnimation.Name = !string.IsNullOrEmpty(gltfAnimation.Name) ? gltfAnimation.Name : string.Format("Track {0:000}", i);
                this.tracks[i] = this.ImportTrack(gltfAnimation);
            }

            // test fps
            this.framerate = 30f;
            // The tolerance shrinks as the rate grows: 0.01 / 30 ≈ 0.00033 for 30 fps. If no rate
            // passes, 30 fps is kept.
            foreach (var fps in Framerates)
            {
                if (this.TestFramerate(fps) < (0.01f / fps))
                {
                    this.framerate = fps;
                    break;
                }
            }

            foreach (var anim in this.tracks)
            {
                anim.Framerate = this.framerate;
            }
        }

        private AnimationClip ImportTrack(glTFLoader.Schema.Animation gltfAnimation)
        {
            if (gltfAnimation.Channels == null)
            {
                return null;
            }

            // Samplers are imported once per animation and shared by index among its channels.
            int numSamplers = this.GetSize(gltfAnimation.Samplers);
            var samplers = new AnimationSamplerModel[numSamplers];
            for (int i = 0; i < numSamplers; i++)
            {
                glTFLoader.Schema.AnimationSampler gltfSampler = gltfAnimation.Samplers[i];
                samplers[i] = this.ImportAnimationSamplers(gltfSampler);
            }

            var clip = new AnimationClip();
            clip.Name = this.MakeSafeName(gltfAnimation.Name, '_');

            int numChannels = this.GetSize(gltfAnimation.Channels);
            for (int i = 0; i < numChannels; i++)
            {
                glTFLoader.Schema.AnimationChannel gltfChannel = gltfAnimation.Channels[i];
                var channel = this.ImportAnimationChannel(gltfChannel, samplers);
                // Unsupported channels come back null and are dropped. The clip's duration is its
                // longest channel's: channels ending at 1.5 s and 2.0 s give 2.0 s.
                if (channel != null)
                {
                    channel.Track = clip;
                    clip.Duration = Math.Max(clip.Duration, channel.Duration);
                    clip.AddChannel(channel);
                }
            }

            // Every curve gets the whole clip's duration, as SubChannel gives each cut curve the
            // cut's length.
            foreach (var channel in clip.Channels)
            {
                channel.Curve.Duration = clip.Duration;
            }

            return clip;
        }
        /// <summary>
        /// Count is the number of keyframe times in the input accessor. The output accessor holds
        /// the matching values, read by the same keyframe index.
        /// </summary>
        private AnimationSamplerModel ImportAnimationSamplers(glTFLoader.Schema.AnimationSampler gltfAnimationSampler)
        {
            Accessor input = this.gltf.Accessors[gltfAnimationSampler.Input];
            Accessor output = this.gltf.Accessors[gltfAnimationSampler.Output];

            AccessorModel inputAcc = this.accessors[gltfAnimationSampler.Input];
            AccessorModel outputAcc = this.accessors[gltfAnimationSampler.Output];

            return new AnimationSamplerModel()
            {
                Interpolation = gltfAnimationSampler.Interpolation,
                Count = inputAcc.Count,
                Input = inputAcc,
                Output = outputAcc,
            };
        }

        /// <summary>
        /// Builds a keyframe curve for a node's translation, rotation, scale or morph weights and
        /// binds it to the engine property it drives. It also records that property's rest value on
        /// the node under the channel key. The channel's duration is the input accessor's max time,
        /// which must be present.
        /// </summary>
        private AnimationChannel ImportAnimationChannel(
            glTFLoader.Schema.AnimationChannel gltfAnimationChannel,
            AnimationSamplerModel[] animationSamplers)
        {
            var channel = new AnimationChannel();
            channel.NodeIndex = gltfAnimationChannel.Target.Node.Value;

            var sampler = animationSamplers[gltfAnimationChannel.Sampler];
            AnimationChannelTarget.PathEnum target = gltfAnimationChannel.Target.Path;

            channel.Duration = sampler.Input.GetMaxFloat().Value;
            switch (target)
            {
                case AnimationChannelTarget.PathEnum.translation:
                    var vector3Curve = new AnimationCurveVector3();
                    vector3Curve.KeyCount = sampler.Count;
                    vector3Curve.Keyframes = new AnimationKeyframe<Vector3>[sampler.Count];

                    for (int keyframe = 0; keyframe < sampler.Count; ++keyframe)
                    {
                        vector3Curve.Keyframes[keyframe].Time = sampler.Input.GetFloat(keyframe);
                        vector3Curve.Keyframes[keyframe].Value = sampler.Output.GetVector3(keyframe);
                    }

                    channel.ComponentName = "WaveEngine.Framework.Graphics.Transform3D";
                    channel.PropertyName = "LocalPosition";
                    channel.Curve = vector3Curve;
                    this.defaultValuesByChannel[channel.ChannelKey] = this.nodes?[channel.NodeIndex].Translation;
                    break;

                case AnimationChannelTarget.PathEnum.rotation:
                    var quaternionCurve = new AnimationCurveQuaternion();
                    quaternionCurve.KeyCount = sampler.Count;
                    quaternionCurve.Keyframes = new AnimationKeyframe<Quaternion>[sampler.Count];

                    for (int keyframe = 0; keyframe < sampler.Count; ++keyframe)
                    {
                        quaternionCurve.Keyframes[keyframe].Time = sampler.Input.GetFloat(keyframe);
                        quaternionCurve.Keyframes[keyframe].Value = sampler.Output.GetQuaternion(keyframe);
                    }

                    channel.ComponentName = "WaveEngine.Framework.Graphics.Transform3D";
                    channel.PropertyName = "LocalOrientation";
                    channel.Curve = quaternionCurve;
                    this.defaultValuesByChannel[channel.ChannelKey] = this.nodes?[channel.NodeIndex].Orientation;
                    break;

                case AnimationChannelTarget.PathEnum.scale:
                    var scaleCurve = new AnimationCurveVector3();
                    scaleCurve.KeyCount = sampler.Count;
                    scaleCurve.Keyframes = new AnimationKeyframe<Vector3>[sampler.Count];

                    for (int keyframe = 0; keyframe < sampler.Count; ++keyframe)
                    {
                        scaleCurve.Keyframes[keyframe].Time = sampler.Input.GetFloat(keyframe);
                        scaleCurve.Keyframes[keyframe].Value = sampler.Output.GetVector3(keyframe);
                    }

                    channel.ComponentName = "WaveEngine.Framework.Graphics.Transform3D";
                    channel.PropertyName = "LocalScale";
                    channel.Curve = scaleCurve;
                    this.defaultValuesByChannel[channel.ChannelKey] = this.nodes?[channel.NodeIndex].Scale;
                    break;

                case AnimationChannelTarget.PathEnum.weights:
                    // Weight outputs hold one value per morph target per keyframe, so 30 outputs
                    // over 10 times give 3 targets.
                    int channels = sampler.Output.Count / sampler.Input.Count;
                    var floatArrayCurve = new AnimationCurveFloatArray(channels);
                    floatArrayCurve.KeyCount = sampler.Count;
                    floatArrayCurve.Keyframes = new AnimationKeyframe<float[]>[sampler.Count];

                    for (int keyframe = 0; keyframe < sampler.Count; ++keyframe)
                    {
                        floatArrayCurve.Keyframes[keyframe].Time = sampler.Input.GetFloat(keyframe);
                        floatArrayCurve.Keyframes[keyframe].Value = sampler.Output.GetFloatArray(keyframe, channels);
                    }

                    channel.ComponentName = "WaveEngine.Components.Graphics3D.SkinnedMeshRenderer";
                    channel.PropertyName = "MorphTargetWeights";
                    channel.Curve = floatArrayCurve;
                    var defaultWeights = this.nodes?[channel.NodeIndex].MorphTargetWeights;
                    // A node without its own weights falls back to its mesh's default weights,
                    // which needs meshes imported, as in ProcessModel.
                    if (this.nodes != null && defaultWeights == null && this.meshes != null)
                    {
                        var mesh = this.nodes[channel.NodeIndex].Mesh;
                        defaultWeights = this.meshes[mesh].MorphTargetWeights;
                    }

                    this.defaultValuesByChannel[channel.ChannelKey] = defaultWeights;
                    break;

                default:
                    // Other targets yield null, which ImportTrack drops.
                    channel = null;
                    break;
            }

            return channel;
        }

        /// <summary>
        /// Measures how well the given rate fits the curves. After each track, its channel errors
        /// are added to a running total, and that total is divided by the track's channel count.
        /// The final total is divided by the track count. With no tracks the float division 0/0
        /// gives NaN, which fails the '&lt;' test in ImportTracks.
        /// </summary>
        public float TestFramerate(float framerate)
        {
            float totalDif = 0;
            for (int iAnim = 0; iAnim < this.tracks.Length; iAnim++)
            {
                var anim = this.tracks[iAnim];
                for (int iChannel = 0; iChannel < anim.Channels.Count; iChannel++)
                {
                    var channel = anim.Channels[iChannel];
                    totalDif += channel.Curve.TestFramerate(framerate);
                }

                totalDif /= anim.Channels.Count;
            }

            return totalDif / this.tracks.Length;
        }

        /// <summary>
        /// clips is always a list, empty when animations are off, so Write can count it. Clip
        /// models whose source track is not found are skipped before ValidateClips renames the
        /// rest.
        /// </summary>
        private void ImportClips()
        {
            this.clips = new List<AnimationClip>();

            if (!this.modelAssetModel.ExportAnimations)
            {
                return;
            }

            foreach (AnimationClipModel clipModel in this.modelAssetModel.Clips)
            {
                var clip = this.ImportClip(clipModel);
                if (clip != null)
                {
                    this.clips.Add(clip);
                }
            }

            this.ValidateClips();
        }

        /// <summary>
        /// Cuts a clip from its named source track between the model's start and end times. It then
        /// optionally makes the clip additive against a reference pose, extracts root motion and
        /// adds events. Returns null when no track has the source name.
        /// </summary>
        private AnimationClip ImportClip(AnimationClipModel clipModel)
        {
            AnimationClip clip = null;

            AnimationClip track = this.tracks.FirstOrDefault(t => t.Name == clipModel.SourceTrack);
            if (track != null)
            {
                clip = track.GetSubAnimation(clipModel.Name, clipModel.StartTime, clipModel.EndTime);

                if (clipModel.IsAditiveClip)
                {
                    // Create the referenceTrack
                    AnimationClip referenceTrack = this.tracks.FirstOrDefault(t => t.Name == clipModel.AdditiveReferenceSourceTrack);

                    // The reference frame is turned into seconds and clamped to the track: frame
                    // 15 at 30 fps gives 0.5 s, and frame 90 on a 2 s track clamps to 2 s.
                    float time = clipModel.AdditiveReferenceFrame / referenceTrack.Framerate;
                    time = Math.Max(0, Math.Min(referenceTrack.Duration, time));

                    AnimationSample refSample = new AnimationSample();
                    refSample.Poses = new AnimationSample.AnimationChannelPose[referenceTrack.Channels.Count];
                    for (int i = 0; i < referenceTrack.Channels.Count; i++)
                    {
                        var channel = referenceTrack.Channels[i];
                        refSample.Poses[i].Channel = channel;
                    }

                    // Each clip channel's default is the node rest value that
                    // ImportAnimationChannel recorded under the same channel key.
                    for (int i = 0; i < clip.Channels.Count; i++)
                    {
                        var channel = clip.Channels[i];
                        channel.Curve.DefaultValue = this.defaultValuesByChannel[channel.ChannelKey];
                    }

                    // The context and the reference track are initialized before sampling. The
                    // pose sampled at the reference time is then given to the clip's
                    // SubstractSample.
                    AnimationTrackContext context = new AnimationTrackContext();
                    context.Initialize(referenceTrack);
                    referenceTrack.Initialize();

                    referenceTrack.GetSample(time, refSample, context, 1, 0);
                    clip.SubstractSample(refSample);
                }

                if (clipModel.RootMotion)
                {
                    // The root motion node is matched by node path. If no node matches, root
                    // motion is skipped without error.
                    int rootNodeIndex = -1;
                    for (int i = 0; i < this.nodes.Length; i++)
                    {
                        if (clipModel.RootMotionNode == this.nodes[i].NodePath)
                        {
                            rootNodeIndex = i;
                            break;
                        }
                    }

                    if (rootNodeIndex >= 0)
                    {
                        var rootMotionNode = this.nodes[rootNodeIndex];

                        clip.RootMotionNodeIndex = rootNodeIndex;
                        clip.InPlaceMode = clipModel.InPlaceMode;

                        // Compute root motion                        
                        Matrix rootMatrix = Matrix.Identity;
                        // Parent is set by ComputeWorldTransform, and a root node uses identity
                        // instead.
                        if (rootMotionNode.Parent != null)
                        {
                            rootMatrix = rootMotionNode.Parent.AbsoluteTransform;
                        }

                        clip.ComputeRootMotion(rootMatrix);
                    }
                }

                // Adding events
                foreach (var animEvent in clipModel.Events)
                {
                    clip.Events.Add(animEvent.Time, animEvent);
                }

                clip.Type = clipModel.Type;
                clip.InPlaceMode = clipModel.InPlaceMode;
            }

            return clip;
        }

        #endregion

        /// <summary>
        /// Null counts as empty, which lets the import steps treat absent glTF arrays as
        /// zero-length.
        /// </summary>
        private int GetSize<T>(IEnumerable<T> collection)
        {
            int result = 0;

            if (collection != null)
            {
                result = collection.Count();
            }

            return result;
        }

        /// <summary>
        /// Replaces each character in invalidNameCharacters with replaceChar, so 'Body.L[1]'
        /// becomes 'Body_L_1_' with '_'.
        /// </summary>
        private string MakeSafeName(string name, char replaceChar)
        {
            foreach (char c in invalidNameCharacters)
            {
                name = name.Replace(c, replaceChar);
            }

            return name;
        }

        /// <summary>
        /// Converts a FBX model asset to GLTF format
        /// </summary>
        /// <param name="assetPath">FBX/OBJ/GLTF asset path</param>
        /// <param name="gltfPath">The output path where the GLTF file will be saved</param>
        public void ConvertToGLTF(string assetPath, string gltfPath)
        {
            // Forward slashes become the platform separator, so Path calls and the tool's
            // arguments agree.
            assetPath = assetPath.Replace('/', Path.DirectorySeparatorChar);
            gltfPath = gltfPath.Replace('/', Path.DirectorySeparatorChar);
            string gltfDirectory = Path.GetDirectoryName(gltfPath);
            string gltfFileName = Path.GetFileNameWithoutExtension(gltfPath);
            // -o receives only the file name without extension. The tool runs with the cache
            // folder as its working directory, and GetGltfFromCache expects the result there as
            // that name plus '.glb'.
            string arguments = $"-b -v -i \"{assetPath}\" -o \"{gltfFileName}\" --model-framerate";

            Process process = Process.Start(new ProcessStartInfo(this.fbx2glTFPath, arguments)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = gltfDirectory,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
            });

            using (process)
            {
                process.EnableRaisingEvents = true;
                // Output and error are read asynchronously and echoed with a prefix. Draining the
                // redirected pipes keeps the tool from blocking on full buffers while WaitForExit
                // waits.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.OutputDataReceived += (sender, ev) =>
                {
                    string data = ev.Data;
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        Console.WriteLine("[Fbx2glTF OUTPUT]: " + data);
                    }
                };

                process.ErrorDataReceived += (sender, ev) =>
                {
                    string data = ev.Data;
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        Console.WriteLine("[Fbx2glTF ERROR]: " + data);
                    }
                };

                process.WaitForExit();

                // Reading stops after exit. A non-zero exit code throws, so the .fbm cleanup below
                // is then skipped.
                process.CancelErrorRead();
                process.CancelOutputRead();
                int exitCode = process.ExitCode;
                if (exitCode != 0)
                {
                    throw new InvalidOperationException($"Convert to GLTF failed: {assetPath} ExitCode: {exitCode}");
                }
            }

            this.RemoveFbmFolder(assetPath);
        }

        private void Process_DataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        /// <summary>
        /// Recursively deletes the folder named like the source with an 'fbm' extension, so
        /// 'robot.fbx' maps to 'robot.fbm'. Failures are only logged.
        /// </summary>
        private void RemoveFbmFolder(string assetPath)
        {
            string fbmFolder = Path.ChangeExtension(assetPath, "fbm");
            try
            {
                if (Directory.Exists(fbmFolder))
                {
                    Directory.Delete(fbmFolder, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error trying to delete fbm folder: {fbmFolder}\n{ex}");
            }
        }

        /// <summary>
        /// Make a list of names unique by appending a unique number to duplicates
        /// </summary>
        /// <param name="names">The names of the elements</param>
        /// <param name="format">The format of the new safe name</param>
        /// <returns>An array of safe names</returns>
        private string[] MakeUniqueNames(string[] names, string format = "{0}_{1:000}")
        {
            // The dictionary counts how often each name has appeared. The first occurrence keeps
            // its name and later ones take the count, so 'A', 'A', 'A' become 'A', 'A_001',
            // 'A_002'.
            var dictionary = new Dictionary<string, int>();
            var result = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                var name = names[i];

                int counter = 0;
                if (dictionary.TryGetValue(name, out counter))
                {
                    result[i] = string.Format(format, name, counter);
                }
                else
                {
                    result[i] = name;
                }

                dictionary[name] = counter + 1;
            }

            return result;
        }
    }
}
