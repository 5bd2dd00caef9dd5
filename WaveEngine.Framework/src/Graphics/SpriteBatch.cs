/*
 * Collects 2D sprites and text glyphs during a frame, then on Render sorts them by depth, cuts
 * them into runs that share one material, writes four vertices per sprite into a CPU vertex array
 * and issues one indexed draw per run. Each Draw overload fills the parallel SpriteQueue and
 * SpriteMaterials arrays through one of two InternalDraw variants: one builds rotation and origin
 * on the CPU, the other applies a caller-supplied matrix. Render must follow the draws of a frame;
 * it sorts an index permutation, calls DrawBatch for each material run, uploads the vertices and
 * resets the queue. Materials are cached per texture and sampler and expire after going unused for
 * several Render calls. A batch with no render layer records its draws in a static command list,
 * shared by all instances, which Render executes itself.
 */
namespace WaveEngine.Framework.Graphics
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Graphics.VertexFormats;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Managers;
    using WaveEngine.Framework.Services;
    using System.Collections.Generic;

    /// <summary>
    /// SpriteBatch draws Texturess from any 2D source image. (See Texture).
    /// </summary>
    public sealed class SpriteBatch : IDisposable
    {
        /// <summary>
        /// Debug alpha value.
        /// </summary>
        private const float DebugAlpha = 0.2f;

        /// <summary>
        /// Max number of frames to hold a Texture in the batch.
        /// </summary>
        private const int TextureExpirationFrame = 2;

        /// <summary>
        /// The maximum number of Texturess to write in a batch. Must be less than 65535.
        /// To ensure we don't overflow our maximum Texture index.
        /// </summary>
        private const int MaxBatchSprites = 16384;

        /// <summary>
        /// Initial number of Textures this batch can hold.
        /// </summary>
        private const int InitialBatchSprites = 32;

        /// <summary>
        /// Sprite index count.
        /// </summary>
        private const int SpriteIndexCount = 6;

        /// <summary>
        /// Index count in a Texture.
        /// </summary>
        private const int IndexSpriteStride = 6;

        /// <summary>
        /// Vertex count in a Texture.
        /// </summary>
        private const int VertexSpriteStride = 4;

        /// <summary>
        /// Number of primitives per Texture.
        /// </summary>
        private const int NumPrimitivesPerSprite = 2;

        /// <summary>
        /// Init Batch Size
        /// </summary>
        private const int InitBatchSize = 8;

        #region Static

        /// <summary>
        /// A cached copy of the xCornerOffsets values to use for corner lookups.
        /// </summary>
        private static readonly float[] xCornerOffsets = new float[] { 0, 0, 1, 1 };

        /// <summary>
        /// A cached copy of the yCornerOffsets values to use for corner lookups.
        /// </summary>
        private static readonly float[] yCornerOffsets = new float[] { 0, 1, 1, 0 };

        /// <summary>
        /// Passed by reference as the world matrix to DrawMesh. BatchTransform is already folded
        /// into cachedWorldViewProjection, so the mesh itself needs no extra world transform.
        /// </summary>
        private static Matrix staticIdentity = Matrix.Identity;

        /// <summary>
        /// Read once from the platform service in the static constructor.
        /// </summary>
        private static readonly int screenHeight;

        /// <summary>
        /// The off scene render command list.
        /// </summary>
        private static List<RenderCommand> offSceneRenderCommands = new List<RenderCommand>();

        #endregion

        #region Private Attributes

        /// <summary>
        /// A value indicating whether this instance is initialized.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Sprite capacity.
        /// </summary>
        private int spriteCapacity;

        /// <summary>
        /// Current vertex buffer sprite capacity
        /// </summary>
        private int currentVBSpriteCapacity;

        /// <summary>
        /// A comparer object used for sorting Textures in the current draw command
        /// </summary>
        private IComparer<int> depthComparer;

        /// <summary>
        /// A comparer object for front-to-back sorting
        /// </summary>
        private IComparer<int> frontToBackDepthComparer;

        /// <summary>
        /// A comparer object for back-to-front sorting
        /// </summary>
        private IComparer<int> backToFrontDepthComparer;

        #endregion

        /// <summary>
        /// Pending sprites for the current frame. Only the first SpriteQueueCount entries are
        /// meaningful. It grows by doubling and is kept the same length as SpriteMaterials, so one
        /// index addresses both.
        /// </summary>
        internal SpriteSettings[] SpriteQueue;

        /// <summary>
        /// Material for each queued sprite, at the same index as its SpriteQueue entry. A null
        /// entry is a split marker written by AddBatchSplits. Render clears the used range after
        /// drawing.
        /// </summary>
        internal Material[] SpriteMaterials;

        /// <summary>
        /// The queued sprites copied into sorted order. DrawBatch reads runs from this array, so
        /// vertex slot 4*i belongs to the i-th sorted sprite.
        /// </summary>
        private SpriteSettings[] sortedSprites;

        /// <summary>
        /// Material cache keyed by a value combined from the texture and sampler hashes. Each entry
        /// records the last frameNumber in which it was used, so CheckTextureMaterials can expire
        /// it.
        /// </summary>
        private Dictionary<int, SpriteMaterialPair> spriteBatchMaterialDictionary = new Dictionary<int, SpriteMaterialPair>();

        /// <summary>
        /// Identity permutation 0..n-1 kept across frames. When the queue grows, only the new tail
        /// entries need filling.
        /// </summary>
        private int[] unsortedIndices;

        /// <summary>
        /// Copy of unsortedIndices reordered by the depth comparer. Each value is an index into
        /// SpriteQueue and SpriteMaterials.
        /// </summary>
        private int[] sortedIndices;

        /// <summary>
        /// Number of sprite in batch.
        /// </summary>
        internal int SpriteQueueCount;

        /// <summary>
        /// Number of batch splits in current frame
        /// </summary>
        private int batchCount;

        /// <summary>
        /// CPU copy of the batch vertices, four per sprite in sorted order. It is sized to the mesh
        /// vertex count by RefreshMesh and uploaded to the mesh vertex buffer once per Render.
        /// </summary>
        private VertexPositionColorTexture[] vertexBufferData;

        /// <summary>
        /// Avoids multiple allocations in Draw method
        /// </summary>
        private Vector4 rectCache;

        /// <summary>
        /// Avoids multiple allocations in Draw method
        /// </summary>
        private Rectangle destinationCache;

        /// <summary>
        /// Avoids multiple alloations in Draw methods
        /// </summary>
        private Vector2 sizeCache = default(Vector2);

        /// <summary>
        /// Null when the batch is built from a GraphicsDevice. In that case the layer-mask check is
        /// skipped and draws become off-scene render commands.
        /// </summary>
        private RenderLayer layer;

        /// <summary>
        /// Copied into every SpriteBatchMaterial that GetTextureMaterial creates.
        /// </summary>
        private int layerId;

        /// <summary>
        /// Null for a layer-less batch. Its presence chooses both how DrawBatch submits a run and
        /// how RefreshWorldViewProj builds the projection.
        /// </summary>
        private RenderManager renderManager;

        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// The batch mesh.
        /// </summary>
        private Mesh batchMesh;

        /// <summary>
        /// The batch transform.
        /// </summary>
        public Matrix BatchTransform = Matrix.Identity;

        /// <summary>
        /// Recomputed once per Render by RefreshWorldViewProj and assigned to every material that
        /// DrawBatch draws with.
        /// </summary>
        private Matrix cachedWorldViewProjection;

        /// <summary>
        /// The shared index buffer creation mutex
        /// </summary>
        private static object sharedIndexBufferCreationMutex = new object();

        /// <summary>
        /// The platform
        /// </summary>
        private Platform platform;

        /// <summary>
        /// The depth mode.
        /// </summary>
        private DepthStencilStateDescription? depthMode = null;

        /// <summary>
        /// Advanced at the end of every Render call. It stamps material cache entries so unused
        /// ones can be expired.
        /// </summary>
        private long frameNumber;

        /// <summary>
        /// Gets or sets the custom depth-stencil state in this Texture.
        /// When is null, is used the depth from the layer.
        /// </summary>
        public DepthStencilStateDescription? DepthStencilState
        {
            get
            {
                return this.depthMode;
            }

            set
            {
                this.depthMode = value;
            }
        }

        /// <summary>
        /// Runs once before the type is first used. It needs WaveServices.Platform to be available
        /// at that time.
        /// </summary>
        static SpriteBatch()
        {
            SpriteBatch.screenHeight = WaveServices.Platform.ScreenHeight;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteBatch"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The device.</param>
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            // A batch built this way has no layer and no render manager. Its draws are queued as
            // static off-scene commands, and the projection comes from the platform screen size.
            this.graphicsDevice = graphicsDevice;
            this.isInitialized = false;
            this.spriteBatchMaterialDictionary = new Dictionary<int, SpriteMaterialPair>();
            this.BatchTransform = Matrix.Identity;
            this.platform = WaveServices.Platform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteBatch" /> class.
        /// </summary>
        /// <param name="layer">The layer.</param>
        public SpriteBatch(RenderLayer layer)
        {
            // The device comes from the layer's render manager, so the layer must be non-null;
            // dereferencing a null layer throws here.
            this.layer = layer;
            this.layerId = this.layer.Id;
            this.renderManager = this.layer.RenderManager;
            this.graphicsDevice = this.renderManager.GraphicsDevice;
            this.isInitialized = false;
            this.spriteBatchMaterialDictionary = new Dictionary<int, SpriteMaterialPair>();
            this.BatchTransform = Matrix.Identity;
            this.platform = WaveServices.Platform;
            this.rectCache = new Vector4();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Called lazily from the first InternalDraw, not from the constructors, so Initialize
            // cannot run a second time through that path.
            if (this.isInitialized)
            {
                throw new InvalidOperationException("SpriteBatch is yet initialized");
            }

            // Create a comparer object for sorting Textures
            this.backToFrontDepthComparer = new SpriteComparer(this);
            this.frontToBackDepthComparer = new SpriteComparerInverse(this);

            // With SpriteQueue still null, CheckSpriteQueueCapacity sets spriteCapacity to exactly
            // 32 and allocates both queue arrays. The mesh is then built for the same 32 sprites.
            this.CheckSpriteQueueCapacity(SpriteBatch.InitialBatchSprites);
            this.RefreshMesh(SpriteBatch.InitialBatchSprites);
            this.isInitialized = true;
        }

        /// <summary>
        /// Renders this instance.
        /// </summary>
        public void Render()
        {
            // The blend and depth states given here are applied only when off-scene commands are
            // executed; drawing through the render manager does not use them.
            this.Render(BlendStates.AlphaBlend, DepthStencilStates.None);
        }

        /// <summary>
        /// The comparer is chosen on every call, because the layer's render state or the
        /// DepthStencilState override may change between frames.
        /// </summary>
        public void Render(BlendStateDescription blend, DepthStencilStateDescription depth)
        {
            //// Determine the depth sort mode
            this.depthComparer = this.GetDepthComparer();

            // With nothing queued, the method skips straight to material expiry and the frame
            // counter.
            if (this.SpriteQueueCount > 0)
            {
                // Add resume command
                this.AddBatchSplits();

                // Resize mesh if is required
                if (this.spriteCapacity > this.currentVBSpriteCapacity)
                {
                    // spriteCapacity outgrows the mesh when InternalDraw doubles the queue or
                    // AddBatchSplits enlarges it. The mesh must then be rebuilt before DrawBatch
                    // writes vertices beyond the old buffer.
                    this.RefreshMesh(this.spriteCapacity);
                }

                // Computed once here so every run this frame uses the same camera and
                // BatchTransform.
                this.RefreshWorldViewProj();

                //// Render Textures
                SpriteSettings[] sortedTextures;
                int batchStart;
                Material lastBoundMaterial;

                // Prevent the sortTextures array from being reallocated every call
                // Also prevents having to allocate memory when rendering the first time
                if (this.sortedIndices == null || this.sortedIndices.Length < this.SpriteQueueCount)
                {
                    // Only the new tail of the identity permutation is filled. For example,
                    // growing from 32 to 40 entries fills indices 32 through 39, and the old 0..31
                    // are preserved by Array.Resize.
                    int oldCount = this.sortedIndices != null ? this.sortedIndices.Length : 0;
                    Array.Resize(ref this.sortedIndices, this.SpriteQueueCount);
                    Array.Resize(ref this.unsortedIndices, this.SpriteQueueCount);
                    // A fresh array sized to the new count. Every used slot is rewritten by the
                    // loop below before DrawBatch reads it.
                    this.sortedSprites = new SpriteSettings[this.SpriteQueueCount];

                    for (int i = oldCount; i < this.SpriteQueueCount; i++)
                    {
                        this.unsortedIndices[i] = i;
                    }
                }

                // The identity is copied first so sorting starts from a known order each frame.
                // Only the first SpriteQueueCount entries are sorted. The comparer receives queue
                // indices, and Array.Sort is not stable, so entries the comparer treats as equal
                // can come out in any order.
                Array.Copy(this.unsortedIndices, this.sortedIndices, this.SpriteQueueCount);
                Array.Sort<int>(this.sortedIndices, 0, this.SpriteQueueCount, this.depthComparer);

                sortedTextures = this.sortedSprites;
                batchStart = 0;
                lastBoundMaterial = null;

                // Walks the sorted order, copying each sprite into sortedTextures and cutting a
                // run whenever the material reference changes or a null marker appears. For
                // example, materials A, A, B, null, B draw A over 0..1 and B over 2. The null run
                // over 3 is skipped by DrawBatch, and the final B at 4 becomes its own run.
                for (int i = 0; i < this.SpriteQueueCount; i++)
                {
                    // get sorted sprite indexes
                    int sortedIndex = this.sortedIndices[i];

                    sortedTextures[i] = this.SpriteQueue[sortedIndex];

                    // if the material changes, DrawBatch the current sorted Textures and
                    // reuse the sortTextures array for more Textures.
                    Material currentMaterial = this.SpriteMaterials[sortedIndex];

                    if (currentMaterial != null)
                    {
                        // Only split the batch if we get a new material and the
                        // material texture is different from the previous one
                        if (currentMaterial != lastBoundMaterial)
                        {
                            if (i > batchStart)
                            {
                                // Flushes the finished run [batchStart, i) before switching
                                // material. Because materials are cached per texture and sampler,
                                // equal references mean the same texture and sampler.
                                this.DrawBatch(lastBoundMaterial, sortedTextures, batchStart, i - batchStart);
                            }

                            // Comparison is by reference, so consecutive sprites sharing a cached
                            // material instance stay in one run.
                            lastBoundMaterial = currentMaterial;
                            batchStart = i;
                        }
                    }
                    else
                    {
                        // A null material is a split marker from AddBatchSplits. It ends the
                        // current run so sprites on either side become separate draws, each with
                        // its own ZOrder.
                        if (i > batchStart)
                        {
                            // lastBoundMaterial may itself be null here when two markers are
                            // adjacent; DrawBatch then returns without drawing.
                            this.DrawBatch(lastBoundMaterial, sortedTextures, batchStart, i - batchStart);
                        }

                        // Keeps the null marker as the start of a run, so the next real material
                        // flushes a null run that DrawBatch ignores.
                        lastBoundMaterial = currentMaterial;
                        batchStart = i;
                    }
                }

                // Draw any remaining Textures
                this.DrawBatch(lastBoundMaterial, sortedTextures, batchStart, this.SpriteQueueCount - batchStart);

                //// Clear material references
                Array.Clear(this.SpriteMaterials, 0, this.SpriteQueueCount);

                // Update vertex buffer using sync updates
                batchMesh.VertexBuffer.SetData<VertexPositionColorTexture>(vertexBufferData, this.SpriteQueueCount * VertexSpriteStride, 0);
                // The preceding SetData uploads SpriteQueueCount*4 vertices in one call, covering
                // every range written by the DrawBatch calls at offsets startOffset*4.
                graphicsDevice.BindVertexBuffer(batchMesh.VertexBuffer);

                // if `offSceneRenderCommands` contains anything, execute each command
                if (SpriteBatch.offSceneRenderCommands.Count > 0)
                {
                    // Render state is set only when off-scene commands exist; runs drawn through
                    // the render manager are submitted with their material instead.
                    graphicsDevice.RenderState.BlendState = blend;
                    graphicsDevice.RenderState.DepthStencilState = depth;

                    graphicsDevice.ApplyRenderState();

                    // The command list is static, so it may hold commands queued by any layer-less
                    // batch. They run in the order they were added.
                    for (int i = 0; i < SpriteBatch.offSceneRenderCommands.Count; i++)
                    {
                        SpriteBatch.offSceneRenderCommands[i].Execute(graphicsDevice);
                    }
                }

                // Resets counts for the next frame. The queue arrays keep their capacity.
                this.SpriteQueueCount = 0;
                this.batchCount = 0;
                // Clears the shared list, including commands queued by other instances, so none of
                // them runs twice.
                SpriteBatch.offSceneRenderCommands.Clear();
            }

            // Expiry runs even on frames with no sprites, so cached materials still age out when
            // nothing is drawn.
            if (this.spriteBatchMaterialDictionary.Count > 0)
            {
                this.CheckTextureMaterials();
            }

            // Incremented after the expiry check. A material used during this frame therefore has
            // Frame equal to frameNumber while the check runs.
            this.frameNumber++;
        }

        /// <summary>
        /// Removes all Textures from the queue. This is instead of Ending the batch.
        /// </summary>
        public void Flush()
        {
            // Drops the queued sprites without drawing them. SpriteMaterials entries stay in place
            // until later draws overwrite them.
            this.SpriteQueueCount = 0;
        }

        /// <summary>
        /// Shorthand for the whole texture at the given position: no rotation, zero origin, unit
        /// scale, no effects, depth 0 and linear clamp sampling.
        /// </summary>
        public void Draw(Texture texture, Vector2 position, Color color)
        {
            this.Draw(texture, position, null, color, 0f, Vector2.Zero, Vector2.One, 0, 0f, SamplerStates.LinearClamp);
        }

        public void Draw(Texture texture, Vector2 position, Color color, SamplerStateDescription samplerState)
        {
            this.Draw(texture, position, null, color, 0f, Vector2.Zero, Vector2.One, 0, 0f, samplerState);
        }

        /// <summary>
        /// Same as the overload below, using linear clamp sampling.
        /// </summary>
        public void Draw(Texture texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            this.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth, SamplerStates.LinearClamp);
        }

        /// <summary>
        /// In this overload destinationCache carries the source rectangle in texels, defaulting to
        /// the whole texture, while rectCache carries the on-screen destination. The CPU-rotation
        /// path of InternalDraw is used.
        /// </summary>
        public void Draw(Texture texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth, SamplerStateDescription samplerState)
        {
            // When the layer's mask check fails, the draw is dropped silently. Every public draw
            // entry repeats this check.
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            // The debug flag dims every queued sprite by multiplying its color by DebugAlpha
            // (0.2).
            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color *= DebugAlpha;
            }

            // The destination's position and size become the sprite's Destination.
            // scaleDestination is false, so the width and height are used as final pixel sizes.
            destinationRectangle.ToVector4(ref this.rectCache);

            if (!sourceRectangle.HasValue)
            {
                this.destinationCache.X = 0;
                this.destinationCache.Y = 0;
                this.destinationCache.Width = texture.Width;
                this.destinationCache.Height = texture.Height;
            }
            else
            {
                this.destinationCache.X = sourceRectangle.Value.X;
                this.destinationCache.Y = sourceRectangle.Value.Y;
                this.destinationCache.Width = sourceRectangle.Value.Width;
                this.destinationCache.Height = sourceRectangle.Value.Height;
            }

            this.sizeCache.X = texture.Width;
            this.sizeCache.Y = texture.Height;

            // Looking up the material also stamps it with the current frame, so it is kept out of
            // expiry.
            SpriteBatchMaterial material = this.GetTextureMaterial(texture, samplerState);

            // The origin here is in source pixels. DrawBatch divides it by the source width and
            // height to get the pivot fraction.
            this.InternalDraw(
                material,
                ref this.sizeCache,
                ref this.rectCache,
                false,
                ref this.destinationCache,
                ref color,
                rotation,
                ref origin,
                effects,
                layerDepth);
        }

        /// <summary>
        /// Queues a sprite on the matrix path. Here rectCache becomes the texture-coordinate
        /// rectangle and the Rectangle argument sets the quad size in local units. Because color is
        /// passed by reference, the debug scaling below is written back into the caller's variable.
        /// </summary>
        public void Draw(Material material, RectangleF destinationRectangle, Rectangle? sourceRectangle, ref Color color, ref Vector2 origin, SpriteEffects effects, ref Matrix spriteMatrix, float layerDepth)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color = color * DebugAlpha;
            }

            // TextureSize is filled from the destination size. The matrix branch of DrawBatch does
            // not read it.
            this.sizeCache.X = destinationRectangle.Width;
            this.sizeCache.Y = destinationRectangle.Height;

            // With a source rectangle, texture coordinates are the source rectangle divided by the
            // destination size. For example, source (16,0,32,32) over a 64x64 destination gives
            // (0.25,0,0.5,0.5), and the quad is sized 32x32 from the source.
            if (sourceRectangle.HasValue)
            {
                this.rectCache.X = sourceRectangle.Value.X / this.sizeCache.X;
                this.rectCache.Y = sourceRectangle.Value.Y / this.sizeCache.Y;
                this.rectCache.Z = sourceRectangle.Value.Width / this.sizeCache.X;
                this.rectCache.W = sourceRectangle.Value.Height / this.sizeCache.Y;

                Rectangle sourceRect = sourceRectangle.Value;
                this.InternalDraw(
                    material,
                    ref this.sizeCache,
                    ref this.rectCache,
                    ref sourceRect,
                    ref color,
                    ref origin,
                    ref spriteMatrix,
                    effects,
                    layerDepth);
            }
            else
            {
                // Without a source rectangle, the full 0..1 texture range is used and the quad
                // takes the destination size.
                this.rectCache.X = 0;
                this.rectCache.Y = 0;
                this.rectCache.Z = 1;
                this.rectCache.W = 1;

                // Casting to int truncates fractional destination values; for example, a width of
                // 10.7 becomes 10.
                this.destinationCache.X = (int)destinationRectangle.X;
                this.destinationCache.Y = (int)destinationRectangle.Y;
                this.destinationCache.Width = (int)destinationRectangle.Width;
                this.destinationCache.Height = (int)destinationRectangle.Height;

                this.InternalDraw(
                    material,
                    ref this.sizeCache,
                    ref this.rectCache,
                    ref this.destinationCache,
                    ref color,
                    ref origin,
                    ref spriteMatrix,
                    effects,
                    layerDepth);
            }
        }

        /// <summary>
        /// Takes the sampler from the texture itself instead of a caller-chosen one.
        /// </summary>
        public void Draw(Texture texture, Rectangle? sourceRectangle, ref Color color, ref Vector2 origin, SpriteEffects effects, ref Matrix spriteMatrix, float layerDepth)
        {
            this.Draw(texture, sourceRectangle, ref color, ref origin, effects, ref spriteMatrix, layerDepth, texture.SamplerState);
        }

        /// <summary>
        /// Matrix-path draw of a texture region. rectCache holds texture coordinates normalized by
        /// the texture size, destinationCache holds the region size in texels, and spriteMatrix
        /// positions, rotates and scales the quad.
        /// </summary>
        public void Draw(Texture texture, Rectangle? sourceRectangle, ref Color color, ref Vector2 origin, SpriteEffects effects, ref Matrix spriteMatrix, float layerDepth, SamplerStateDescription samplerState)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color = color * DebugAlpha;
            }

            SpriteBatchMaterial material = this.GetTextureMaterial(texture, samplerState);

            // For example, source (32,0,32,16) in a 128x64 texture gives texture coordinates
            // (0.25,0,0.25,0.25), and the quad is 32x16 before the matrix is applied.
            if (sourceRectangle.HasValue)
            {
                float textureWidth = texture.Width;
                float textureHeight = texture.Height;

                this.rectCache.X = sourceRectangle.Value.X / textureWidth;
                this.rectCache.Y = sourceRectangle.Value.Y / textureHeight;
                this.rectCache.Z = sourceRectangle.Value.Width / textureWidth;
                this.rectCache.W = sourceRectangle.Value.Height / textureHeight;

                this.destinationCache = sourceRectangle.Value;
            }
            else
            {
                // Without a source rectangle the whole texture is mapped, and the quad is the
                // texture's full pixel size.
                this.rectCache.X = 0;
                this.rectCache.Y = 0;
                this.rectCache.Z = 1;
                this.rectCache.W = 1;

                this.destinationCache.X = 0;
                this.destinationCache.Y = 0;
                this.destinationCache.Width = texture.Width;
                this.destinationCache.Height = texture.Height;
            }

            this.sizeCache.X = texture.Width;
            this.sizeCache.Y = texture.Height;

            this.InternalDraw(
                material,
                ref this.sizeCache,
                ref this.rectCache,
                ref this.destinationCache,
                ref color,
                ref origin,
                ref spriteMatrix,
                effects,
                layerDepth);
        }

        /// <summary>
        /// Same as the overload below, using linear clamp sampling.
        /// </summary>
        public void Draw(
            Texture texture,
            Vector2 position,
            Rectangle? sourceRectangle,
            Color color,
            float rotation,
            Vector2 origin,
            Vector2 scale,
            SpriteEffects effects,
            float layerDepth)
        {
            Draw(texture, position, sourceRectangle,
                color, rotation, origin, scale, effects, layerDepth, SamplerStates.LinearClamp);
        }

        /// <summary>
        /// Position-and-scale draw on the CPU-rotation path. Destination size is computed here, so
        /// InternalDraw receives scaleDestination false.
        /// </summary>
        public void Draw(
            Texture texture,
            Vector2 position,
            Rectangle? sourceRectangle,
            Color color,
            float rotation,
            Vector2 origin,
            Vector2 scale,
            SpriteEffects effects,
            float layerDepth,
            SamplerStateDescription samplerState)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color *= DebugAlpha;
            }

            // The destination size is the source size times scale. For example, a 32x16 source at
            // scale (2,3) gives a 64x48 quad placed at position.
            if (sourceRectangle.HasValue)
            {
                this.rectCache.X = position.X;
                this.rectCache.Y = position.Y;
                this.rectCache.Z = sourceRectangle.Value.Width * scale.X;
                this.rectCache.W = sourceRectangle.Value.Height * scale.Y;

                this.destinationCache = sourceRectangle.Value;
            }
            else
            {
                // Without a source rectangle the whole texture is used, scaled the same way.
                this.rectCache.X = position.X;
                this.rectCache.Y = position.Y;
                this.rectCache.Z = texture.Width * scale.X;
                this.rectCache.W = texture.Height * scale.Y;

                this.destinationCache.X = 0;
                this.destinationCache.Y = 0;
                this.destinationCache.Width = texture.Width;
                this.destinationCache.Height = texture.Height;
            }

            this.sizeCache.X = texture.Width;
            this.sizeCache.Y = texture.Height;

            SpriteBatchMaterial material = this.GetTextureMaterial(texture, samplerState);

            this.InternalDraw(
                material,
                ref this.sizeCache,
                ref this.rectCache,
                false,
                ref this.destinationCache,
                ref color,
                rotation,
                ref origin,
                effects,
                layerDepth);
        }

        /// <summary>
        /// Draws text unrotated, at unit scale, with zero origin and depth 0, using linear clamp
        /// sampling.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            this.DrawString(spriteFont, text, position, color, SamplerStates.LinearClamp);
        }

        /// <summary>
        /// The layer-mask and debug-alpha steps run before the null checks. On a masked-out layer,
        /// null arguments therefore return quietly instead of throwing.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, SamplerStateDescription samplerState)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color *= DebugAlpha;
            }

            if (spriteFont == null)
            {
                throw new ArgumentNullException("spriteFont");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Unit scale goes through a local, because InternalDrawString takes scale by
            // reference.
            Vector2 scale = Vector2.One;
            this.InternalDrawString(text, spriteFont, position, color, 0f, Vector2.Zero, ref scale, 0, 0f, samplerState);
        }

        /// <summary>
        /// Same as the overload below, using linear clamp sampling.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            this.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth, SamplerStates.LinearClamp);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth, SamplerStateDescription samplerState)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color *= DebugAlpha;
            }

            if (spriteFont == null)
            {
                throw new ArgumentNullException("spriteFont");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            this.InternalDrawString(text, spriteFont, position, color, rotation, origin, ref scale, effects, layerDepth, samplerState);
        }

        /// <summary>
        /// Same as the overload below, using linear clamp sampling.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            this.DrawString(spriteFont, text, position, color, rotation, origin, scale, effects, layerDepth, SamplerStates.LinearClamp);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth, SamplerStateDescription samplerState)
        {
            if (this.layer != null)
            {
                if (!this.layer.CheckLayerMask())
                {
                    return;
                }
            }

            if (this.renderManager != null && this.renderManager.ShouldDrawFlag(DebugLinesFlags.DebugAlphaOpacity))
            {
                color *= DebugAlpha;
            }

            if (spriteFont == null)
            {
                throw new ArgumentNullException("spriteFont");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // The local named depth holds the uniform scale, copied to both axes before it is
            // passed on as the Vector2 scale.
            Vector2 depth;
            depth = default(Vector2);
            depth.X = scale;
            depth.Y = scale;

            this.InternalDrawString(text, spriteFont, position, color, rotation, origin, ref depth, effects, layerDepth, samplerState);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Releases the device buffers through Dispose(true), then stops any finalizer from
            // running for this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the mesh vertex buffer on the device when a mesh exists, then drops the sprite
        /// queue and vertex array.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (this.batchMesh != null)
            {
                this.graphicsDevice.DestroyVertexBuffer(this.batchMesh.VertexBuffer);
            }

            this.SpriteQueue = null;
            this.vertexBufferData = null;
        }

        /// <summary>
        /// Refreshes the mesh.
        /// </summary>
        /// <param name="newSpriteCapacity">The new sprite capacity.</param>
        private void RefreshMesh(int newSpriteCapacity)
        {
            // Rebuilds the shared index buffer and dynamic vertex buffer for the current
            // spriteCapacity. Index data from an existing mesh is reused, so only the new sprite
            // slots are computed.
            ushort[] indices = null;
            int indexToFill = 0;
            // Records the capacity the mesh is built for. The buffers themselves are sized from
            // spriteCapacity, which equals the argument at both calling sites, Initialize and
            // Render.
            this.currentVBSpriteCapacity = newSpriteCapacity;

            if (this.batchMesh != null)
            {
                // The old buffer's data gives the number of sprites already indexed. For example,
                // 192 old indices / 6 = 32, so filling resumes at sprite 32.
                indices = this.batchMesh.IndexBuffer.Data;
                indexToFill = indices.Length / SpriteBatch.IndexSpriteStride;

                // Destroy previous mesh data
                this.graphicsDevice.DestroyIndexBuffer(this.batchMesh.IndexBuffer);
                // Both old buffers are destroyed on the device before new ones are created.
                this.graphicsDevice.DestroyVertexBuffer(this.batchMesh.VertexBuffer);
                this.batchMesh = null;
            }

            // Resize
            Array.Resize(ref indices, this.spriteCapacity * SpriteBatch.IndexSpriteStride);

            // Vertex : 4 = 4 * 6 Index = 24
            for (int i = indexToFill; i < this.spriteCapacity; i++)
            {
                // Each sprite slot i covers vertices 4i..4i+3 as two triangles (0,1,2) and
                // (2,3,0). For sprite 2 that is 8,9,10,10,11,8. With MaxBatchSprites at 16384, the
                // highest index 16384*4-1 = 65535 still fits a ushort.
                indices[(i * IndexSpriteStride) + 0] = (ushort)((i * VertexSpriteStride) + 0);
                indices[(i * IndexSpriteStride) + 1] = (ushort)((i * VertexSpriteStride) + 1);
                indices[(i * IndexSpriteStride) + 2] = (ushort)((i * VertexSpriteStride) + 2);
                indices[(i * IndexSpriteStride) + 3] = (ushort)((i * VertexSpriteStride) + 2);
                indices[(i * IndexSpriteStride) + 4] = (ushort)((i * VertexSpriteStride) + 3);
                indices[(i * IndexSpriteStride) + 5] = (ushort)((i * VertexSpriteStride) + 0);
            }

            // Vertex count is capacity*4 and primitive count is capacity*2. DrawBatch later
            // narrows these to each run before drawing.
            this.batchMesh = new Mesh(
                0,
                this.spriteCapacity * VertexSpriteStride,
                0,
                this.spriteCapacity * SpriteBatch.NumPrimitivesPerSprite,
                new DynamicVertexBuffer(VertexPositionColorTexture.VertexFormat),
                new IndexBuffer(indices),
                PrimitiveType.TriangleList,
                0);
            this.batchMesh.DisableBatch = true;

            // Resize vertex buffer data
            Array.Resize(ref this.vertexBufferData, this.batchMesh.NumVertices);

            // Initialize the mesh
            this.batchMesh.VertexBuffer.SetData(this.vertexBufferData);
            // The zeroed vertex data is uploaded once so the new buffer has contents, and both
            // buffers are bound on the device.
            this.graphicsDevice.BindVertexBuffer(this.batchMesh.VertexBuffer);
            this.graphicsDevice.BindIndexBuffer(this.batchMesh.IndexBuffer);
        }

        /// <summary>
        /// CPU-rotation path: stores pixel-space source, destination, origin, rotation and depth
        /// for DrawBatch to turn into vertices. It initializes lazily on first use and drops
        /// sprites beyond MaxBatchSprites without reporting it.
        /// </summary>
        private unsafe void InternalDraw(
            Material material, 
            ref Vector2 textureSize, 
            ref Vector4 destination, 
            bool scaleDestination, 
            ref Rectangle sourceRectangle, 
            ref Color color, 
            float rotation, 
            ref Vector2 origin, 
            SpriteEffects effects, 
            float depth)
        {
            if (!this.isInitialized)
            {
                this.Initialize();
            }

            // Do not add more than the max number of allowed Texturess
            if (this.SpriteQueueCount >= SpriteBatch.MaxBatchSprites)
            {
                return;
            }

            // Doubles when full; for example, the 33rd sprite grows the queue from 32 to 64. The
            // larger spriteCapacity then exceeds currentVBSpriteCapacity, which makes Render
            // rebuild the mesh.
            if (this.SpriteQueueCount >= this.SpriteQueue.Length)
            {
                this.spriteCapacity *= 2;
                Array.Resize(ref this.SpriteQueue, this.spriteCapacity);
            }

            // Pins the queue slot so its fields can be written in place through a pointer.
            fixed (SpriteSettings* settings = &this.SpriteQueue[this.SpriteQueueCount])
            {
                // Source keeps the texel rectangle and Destination keeps the position and final
                // size. UseMatrix false routes the sprite to the rotation branch of DrawBatch.
                float destinationWidth = destination.Z;
                float destinationHeight = destination.W;

                (*settings).Source.X = sourceRectangle.X;
                (*settings).Source.Y = sourceRectangle.Y;
                (*settings).Source.Z = sourceRectangle.Width;
                (*settings).Source.W = sourceRectangle.Height;

                // Each calling method passes false. When true, destination Z and W act as
                // multipliers of the source width and height, not as pixel sizes.
                if (scaleDestination)
                {
                    destinationWidth *= sourceRectangle.Width;
                    destinationHeight *= sourceRectangle.Height;
                }

                (*settings).Destination.X = destination.X;
                (*settings).Destination.Y = destination.Y;
                (*settings).Destination.Z = destinationWidth;
                (*settings).Destination.W = destinationHeight;

                (*settings).TextureSize = textureSize;
                (*settings).Origin.X = origin.X;
                (*settings).Origin.Y = origin.Y;
                (*settings).Rotation = rotation;
                (*settings).Depth = depth;
                (*settings).Effects = effects;
                (*settings).Color = color;

                (*settings).UseMatrix = false;
            }

            // Resize material array
            if (this.SpriteMaterials == null || this.SpriteMaterials.Length != this.SpriteQueue.Length)
            {
                // SpriteMaterials follows SpriteQueue's length after any doubling above.
                // Array.Resize keeps the existing entries.
                Array.Resize(ref this.SpriteMaterials, this.SpriteQueue.Length);
            }

            // The material is stored at the same index as the sprite, so sorting by index keeps
            // each pair together.
            this.SpriteMaterials[this.SpriteQueueCount] = material;

            // Increase count of Texturess to batch
            this.SpriteQueueCount++;
        }

        /// <summary>
        /// Matrix path: Destination receives the normalized texture-coordinate rectangle from the
        /// callers, and Source gives the quad size. Rotation is not written, because the matrix
        /// carries all placement.
        /// </summary>
        private unsafe void InternalDraw(Material material, ref Vector2 textureSize, ref Vector4 destination, ref Rectangle sourceRectangle, ref Color color, ref Vector2 origin, ref Matrix spriteMatrix, SpriteEffects effects, float depth)
        {
            if (!this.isInitialized)
            {
                this.Initialize();
            }

            // Do not add more than the max number of allowed Texturess
            if (this.SpriteQueueCount >= SpriteBatch.MaxBatchSprites)
            {
                return;
            }

            if (this.SpriteQueueCount >= this.SpriteQueue.Length)
            {
                this.spriteCapacity *= 2;
                Array.Resize(ref this.SpriteQueue, this.spriteCapacity);
            }

            fixed (SpriteSettings* settings = &this.SpriteQueue[this.SpriteQueueCount])
            {
                (*settings).Source.X = sourceRectangle.X;
                (*settings).Source.Y = sourceRectangle.Y;
                (*settings).Source.Z = sourceRectangle.Width;
                (*settings).Source.W = sourceRectangle.Height;

                (*settings).Destination = destination;
                (*settings).TextureSize = textureSize;
                (*settings).Origin = origin;
                (*settings).Depth = depth;
                (*settings).Effects = effects;
                (*settings).Color = color;

                (*settings).SpriteMatrix = spriteMatrix;
                (*settings).UseMatrix = true;
            }

            // Resize material array
            if (this.SpriteMaterials == null || this.SpriteMaterials.Length != this.SpriteQueue.Length)
            {
                Array.Resize(ref this.SpriteMaterials, this.SpriteQueue.Length);
            }

            this.SpriteMaterials[this.SpriteQueueCount] = material;

            // Increase count of Texturess to batch
            this.SpriteQueueCount++;
        }

        /// <summary>
        /// Draw the batch
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="sprites">The sprites.</param>
        /// <param name="startOffset">The start offset.</param>
        /// <param name="count">The sprite count.</param>
        private unsafe void DrawBatch(Material material, SpriteSettings[] sprites, int startOffset, int count)
        {
            // Null-material runs are split markers. They neither write vertices nor draw.
            if (material == null)
            {
                return;
            }

            // Local copies of arrays to create fastest access
            float[] cornerOffsetX = SpriteBatch.xCornerOffsets;
            // Corner order (0,0), (0,1), (1,1), (1,0) matches the index pattern built in
            // RefreshMesh.
            float[] cornerOffsetY = SpriteBatch.yCornerOffsets;

            // Vertices are written at startOffset*4, so the i-th sorted sprite owns vertices
            // 4i..4i+3 and matches the index buffer slots.
            fixed (SpriteSettings* sprite = &sprites[startOffset])
            {
                fixed (VertexPositionColorTexture* packedVertex = &this.vertexBufferData[startOffset * VertexSpriteStride])
                {
                    SpriteSettings* currentSprite = sprite;
                    VertexPositionColorTexture* currentVertexPacked = packedVertex;

                    for (int i = 0; i < count; i++)
                    {
                        // Matrix branch: the local corner is the quad size times (corner fraction
                        // - origin), so Origin is a fraction of the quad. For example, size 64x32
                        // with origin (0.5,0.5) puts corner (1,1) at (32,16,0) before the
                        // transform. Depth is not used; Z comes from the matrix.
                        if ((*currentSprite).UseMatrix)
                        {
                            for (int j = 0; j < SpriteBatch.VertexSpriteStride; j++)
                            {
                                Vector3 corners = new Vector3(
                                    (*currentSprite).Source.Z * (cornerOffsetX[j] - (*currentSprite).Origin.X),
                                    (*currentSprite).Source.W * (cornerOffsetY[j] - (*currentSprite).Origin.Y),
                                    0.0f);

                                // The sprite matrix alone supplies the final position, including
                                // any translation.
                                Vector3.Transform(ref corners, ref (*currentSprite).SpriteMatrix, out (*currentVertexPacked).Position);

                                (*currentVertexPacked).Color = (*currentSprite).Color;

                                // Texture coordinates are Destination.X/Y plus the corner fraction
                                // times Destination.Z/W. For example, (0.25,0,0.5,0.5) maps corner
                                // (1,1) to (0.75,0.5); a horizontal flip swaps to coordX 0, giving
                                // 0.25.
                                float coordX = cornerOffsetX[j];
                                float coordY = cornerOffsetY[j];

                                if (((int)(*currentSprite).Effects & (int)SpriteEffects.FlipHorizontally) != 0)
                                {
                                    coordX = 1.0f - coordX;
                                }

                                if (((int)(*currentSprite).Effects & (int)SpriteEffects.FlipVertically) != 0)
                                {
                                    coordY = 1.0f - coordY;
                                }

                                (*currentVertexPacked).TexCoord.X = (*currentSprite).Destination.X + ((*currentSprite).Destination.Z * coordX);
                                (*currentVertexPacked).TexCoord.Y = (*currentSprite).Destination.Y + ((*currentSprite).Destination.W * coordY);

                                currentVertexPacked++;
                            }

                            // Advances to the next sprite only after all four of its vertices have
                            // been written.
                            currentSprite++;
                        }
                        else
                        {
                            float sin, cos, originX, originY;

                            // Reciprocals of the texture size turn texel coordinates into the 0..1
                            // range with one multiply per vertex.
                            float textureWidth = 1f / (*currentSprite).TextureSize.X;
                            float textureHeight = 1f / (*currentSprite).TextureSize.Y;

                            // Source Rectangle
                            // Calculate sin and cos for rotations
                            if ((*currentSprite).Rotation != 0)
                            {
                                // Trigonometry is skipped for unrotated sprites; cos 1 and sin 0
                                // leave the offsets unchanged.
                                cos = (float)Math.Cos((*currentSprite).Rotation);
                                sin = (float)Math.Sin((*currentSprite).Rotation);
                            }
                            else
                            {
                                cos = 1f;
                                sin = 0f;
                            }

                            // Converts the pixel origin into a fraction of the source width; for
                            // example, origin 16 on a 32-wide source gives 0.5. A zero width takes
                            // the other branch instead of dividing by zero.
                            if ((*currentSprite).Source.Z == 0f)
                            {
                                originX = (*currentSprite).Origin.X * 2e+32f;
                            }
                            else
                            {
                                originX = (*currentSprite).Origin.X / (*currentSprite).Source.Z;
                            }

                            // Same conversion for the vertical origin, with the zero-height case
                            // handled the same way.
                            if ((*currentSprite).Source.W == 0f)
                            {
                                originY = (*currentSprite).Origin.Y * 2e+32f;
                            }
                            else
                            {
                                originY = (*currentSprite).Origin.Y / (*currentSprite).Source.W;
                            }

                            for (int j = 0; j < SpriteBatch.VertexSpriteStride; j++)
                            {
                                float cornersX = SpriteBatch.xCornerOffsets[j];
                                float cornersY = SpriteBatch.yCornerOffsets[j];

                                // The corner's offset from the pivot, in destination pixels. For
                                // example, width 64 with pivot fraction 0.5 gives -32 for corner X
                                // 0 and +32 for corner X 1.
                                float diffScaleX = (cornersX - originX) * (*currentSprite).Destination.Z;
                                float diffScaleY = (cornersY - originY) * (*currentSprite).Destination.W;

                                // Rotates the offset about the pivot at Destination.X/Y. For
                                // example, at 90 degrees (cos 0, sin 1) the offset (-32,-16) lands
                                // at X+16, Y-32.
                                float positionX = (*currentSprite).Destination.X + (diffScaleX * cos) - (diffScaleY * sin);
                                float positionY = (*currentSprite).Destination.Y + (diffScaleX * sin) + (diffScaleY * cos);

                                // Flips are applied after the position is computed, so they mirror
                                // the texture coordinates and not the quad's geometry.
                                if (((int)(*currentSprite).Effects & (int)SpriteEffects.FlipHorizontally) != 0)
                                {
                                    cornersX = 1.0f - cornersX;
                                }

                                if (((int)(*currentSprite).Effects & (int)SpriteEffects.FlipVertically) != 0)
                                {
                                    cornersY = 1.0f - cornersY;
                                }

                                (*currentVertexPacked).Position.X = positionX;
                                (*currentVertexPacked).Position.Y = positionY;
                                (*currentVertexPacked).Position.Z = (*currentSprite).Depth;
                                (*currentVertexPacked).Color = (*currentSprite).Color;

                                (*currentVertexPacked).TexCoord.X = ((*currentSprite).Source.X + (cornersX * (*currentSprite).Source.Z)) * textureWidth;
                                (*currentVertexPacked).TexCoord.Y = ((*currentSprite).Source.Y + (cornersY * (*currentSprite).Source.W)) * textureHeight;

                                // Position Z is the sprite depth. Texture coordinates are texel
                                // positions times the reciprocals; for example, source
                                // (32,0,32,16) in a 128x64 texture gives corner (1,1) = (64/128,
                                // 16/64) = (0.5, 0.25).
                                currentVertexPacked++;
                            }

                            currentSprite++;
                        }
                    }
                }
            }

            // Prepare mesh
            this.batchMesh.NumVertices = count * VertexSpriteStride;
            // The mesh is narrowed to this run. Indices already hold absolute vertex numbers, so
            // only the index offset moves. For example, a run of 3 sprites starting at 10 draws 12
            // vertices and 6 triangles from index 60.
            this.batchMesh.NumPrimitives = count * NumPrimitivesPerSprite;
            this.batchMesh.IndexOffset = startOffset * SpriteIndexCount;
            // The run takes its ZOrder from its last sprite in sorted order.
            this.batchMesh.ZOrder = sprites[startOffset + count - 1].Depth;

            // Draw batch
            material.Matrices.WorldViewProj = cachedWorldViewProjection;

            if (this.renderManager != null)
            {
                // With a render manager the run is handed over immediately, with an identity world
                // matrix, because BatchTransform is already in WorldViewProj.
                this.renderManager.DrawMesh(this.batchMesh, material, ref SpriteBatch.staticIdentity, false);
            }
            else
            {
                // cache the current buffer in the off scene draw commands
                RenderCommand cache = new RenderCommand
                {
                    VertexBuffer = this.batchMesh.VertexBuffer,
                    NumVertices = this.batchMesh.NumVertices,
                    VertexOffset = this.batchMesh.VertexOffset,
                    IndexBuffer = this.batchMesh.IndexBuffer,
                    NumPrimitives = this.batchMesh.NumPrimitives,
                    IndexOffset = this.batchMesh.IndexOffset,
                    Material = material,
                    World = this.BatchTransform,
                    PrimitiveType = this.batchMesh.PrimitiveType,
                    ZOrder = this.batchMesh.ZOrder
                };
                // The counts and offsets are copied now because the next run overwrites the same
                // mesh fields. The command is executed later in Render, after the vertex upload.
                SpriteBatch.offSceneRenderCommands.Add(cache);
            }

            // Counts the runs drawn in the current Render; Render resets it to zero.
            this.batchCount++;
        }

        /// <summary>
        /// Adds the batch splits.
        /// </summary>
        private void AddBatchSplits()
        {
            // For each render command already on the layer, appends a null-material entry whose
            // depth is that command's ZOrder. After sorting, these entries split sprite runs at
            // those depths. It applies only with a layer and more than one queued sprite; for
            // example, 5 sprites and 2 commands give 7 entries.
            if (this.layer != null)
            {
                if (this.SpriteQueueCount > 1)
                {
                    int preProcessedCount = this.SpriteQueueCount + this.layer.RenderCommandCount;
                    // Capacity is ensured first, because these entries are written directly past
                    // SpriteQueueCount.
                    this.CheckSpriteQueueCapacity(preProcessedCount);

                    for (int i = 0; i < this.layer.RenderCommandCount; i++)
                    {
                        // Insert a null Texture
                        this.SpriteQueue[this.SpriteQueueCount].Depth = this.layer.RenderCommands[i].ZOrder;
                        this.SpriteMaterials[this.SpriteQueueCount] = null;

                        // Increase sprite count
                        this.SpriteQueueCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the Texture queue capacity
        /// </summary>
        /// <param name="requiredSize">Size of the required.</param>
        private void CheckSpriteQueueCapacity(int requiredSize)
        {
            // The first call sets capacity to exactly requiredSize. Later calls double until
            // capacity exceeds requiredSize; for example, 32 with a required 32 becomes 64, and
            // with a required 100 becomes 128.
            bool enlarge = false;

            if (this.SpriteQueue == null)
            {
                this.spriteCapacity = requiredSize;
                enlarge = true;
            }
            else
            {
                while (requiredSize >= this.spriteCapacity)
                {
                    this.spriteCapacity *= 2;
                    enlarge = true;
                }
            }

            if (enlarge)
            {
                // Expand Texture queue
                Array.Resize(ref this.SpriteQueue, this.spriteCapacity);
                // Both arrays are resized together, so the index-for-index pairing of sprite and
                // material is kept.
                Array.Resize(ref this.SpriteMaterials, this.spriteCapacity);
            }
        }

        /// <summary>
        /// Internal DrawString method
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="spriteFont">The sprite font.</param>
        /// <param name="textblockPosition">The text block position.</param>
        /// <param name="color">The color.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="origin">The origin.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="spriteEffects">The sprite effects.</param>
        /// <param name="depth">The depth.</param>
        private void InternalDrawString(
            string text,
            SpriteFont spriteFont,
            Vector2 textblockPosition,
            Color color,
            float rotation,
            Vector2 origin,
            ref Vector2 scale,
            SpriteEffects spriteEffects,
            float depth,
            SamplerStateDescription samplerState)
        {
            // Create matrix for current transformations
            Matrix matrix, rotationMatrix;
            // Builds one matrix from the scaled origin shift and the rotation. Each glyph's local
            // pen offset goes through it before textblockPosition is added, so the whole string
            // turns as a block.
            Matrix.CreateRotationZ(rotation, out rotationMatrix);
            Matrix.CreateTranslation(-origin.X * scale.X, -origin.Y * scale.Y, 0, out matrix);
            Matrix.Multiply(ref matrix, ref rotationMatrix, out rotationMatrix);

            // Flip text if is necesary
            int flip = 1;
            // Pen position in unscaled layout space, starting at the top-left of the text block
            // unless the effect bits below move it.
            float flippedVerticalFlipOffset = 0;
            Vector2 writePosition;
            writePosition = default(Vector2);

            bool firstCharOfLine = true;

            // With bit 1 set, the pen starts at the measured width times scale and moves leftwards
            // (flip -1). Each line is laid out from right to left.
            if (((int)spriteEffects & 1) == 1)
            {
                flippedVerticalFlipOffset = spriteFont.MeasureString(text).X * scale.X;
                flip = -1;
            }

            if (((int)spriteEffects & 2) == 2)
            {
                // With bit 2 set, the pen starts at the last line and moves up on each newline.
                // For example, a measured height of 60 with LineSpacing 20 starts at 40, then 20,
                // then 0.
                writePosition.Y = (spriteFont.MeasureString(text).Y - spriteFont.LineSpacing) * scale.Y;
            }
            else
            {
                writePosition.Y = 0;
            }

            writePosition.X = flippedVerticalFlipOffset;

            // Iterate trough the string
            for (int i = 0; i < text.Length; ++i)
            {
                char currentChar = text[i];

               // Carriage returns are ignored. A newline resets X to the starting edge and moves Y
               // by one scaled LineSpacing in the current direction.
               if (currentChar == '\r')
               {
                   continue;
               }
               else if(currentChar == '\n')
               {
                   firstCharOfLine = true;
                   writePosition.X = flippedVerticalFlipOffset;

                   if (((int)spriteEffects & 2) == 2)
                   {
                       writePosition.Y -= spriteFont.LineSpacing * scale.Y;
                   }
                   else
                   {
                       writePosition.Y += spriteFont.LineSpacing * scale.Y;
                   }
                   
                   continue;
               }

                // Kerning X is the space before the glyph, and Y plus Z is the advance after it.
                int index = spriteFont.GetIndexForCharacter(currentChar);
                Vector3 currentKerning = spriteFont.Kerning[index];

                if (firstCharOfLine)
                {
                    // The first glyph on a line cannot pull left of the line start, and no
                    // inter-character Spacing is added before it.
                    currentKerning.X = Math.Max(currentKerning.X, 0f);
                    firstCharOfLine = false;
                }
                else
                {
                    writePosition.X += spriteFont.Spacing * scale.X * flip;
                }

                // Spacing and kerning are multiplied by flip, so mirrored text advances in the
                // opposite direction.
                writePosition.X += currentKerning.X * scale.X * flip;

                Rectangle currentGlyph = spriteFont.Glyphs[index];
                Rectangle currentCropping = spriteFont.Cropping[index];

                // if is flipped vertical, invert the cropping
                if (((int)spriteEffects & 2) == 2)
                {
                    // Mirrors the glyph's vertical offset within its line. For example,
                    // LineSpacing 20, glyph height 12 and cropping Y 3 give 20-12-3 = 5.
                    currentCropping.Y = spriteFont.LineSpacing - currentGlyph.Height - currentCropping.Y;
                }

                if (((int)spriteEffects & 1) == 1)
                {
                    // Shifts the glyph left by its cropping width, so in mirrored layout it
                    // extends leftwards from the pen.
                    currentCropping.X -= currentCropping.Width;
                }

                // The glyph's screen position is the pen plus its scaled cropping offset, rotated
                // as a block and then moved to textblockPosition.
                Vector2 position = writePosition;
                position.X += currentCropping.X * scale.X;
                position.Y += currentCropping.Y * scale.Y;

                Vector2.Transform(ref position, ref rotationMatrix, out position);
                position += textblockPosition;

                // Each glyph is queued as an ordinary scaled, rotated sprite with zero origin,
                // since the block rotation was already applied to its position.
                // IgnoreBoundingBoxes is added to the caller's effects.
                this.Draw(
                    spriteFont.FontTexture,
                    position,
                    currentGlyph,
                    color,
                    rotation,
                    Vector2.Zero,
                    scale,
                    spriteEffects | SpriteEffects.IgnoreBoundingBoxes,
                    depth,
                    samplerState);

                // Advances the pen past the glyph by its trailing kerning.
                writePosition.X += (currentKerning.Y + currentKerning.Z) * scale.X * flip;
            }
        }

        /// <summary>
        /// Obtains the Depth comparer to use for Sorting the textures. AKA, the one that matches the current
        /// render mode.
        /// </summary>
        /// <returns></returns>
        private IComparer<int> GetDepthComparer()
        {
            // Use the BackToFront approach by default
            IComparer<int> comparer = backToFrontDepthComparer;

            // Determine whether to use the FrontToBack comparer or the BackToFront one
            if (layer != null)
            {
                // A non-null DepthStencilState on this batch overrides the layer's depth state.
                var currentDepth = depthMode.HasValue ? depthMode.Value : layer.RenderState.DepthStencilState;

                // Front-to-back is chosen only for opaque blending with depth writes. Every other
                // combination, and any batch without a layer, keeps back-to-front.
                if (layer.RenderState.BlendState == BlendStates.Opaque && currentDepth == DepthStencilStates.Write)
                {
                    comparer = frontToBackDepthComparer;
                }
            }

            return comparer;
        }

        private SpriteBatchMaterial GetTextureMaterial(Texture texture, SamplerStateDescription samplerState)
        {
            // The texture hash is shifted left 12 bits and added to the sampler hash. Integer
            // overflow wraps, since the arithmetic is unchecked by default.
            int key = (texture.GetHashCode() << 12) + samplerState.GetHashCode();

            SpriteMaterialPair spm;
            // A miss creates a material for this texture, sampler and layer id, stamped with the
            // current frame. A hit refreshes the stamp.
            if (!this.spriteBatchMaterialDictionary.TryGetValue(key, out spm))
            {
                SpriteBatchMaterial auxmaterial = new SpriteBatchMaterial(this.graphicsDevice.Graphics);                
                auxmaterial.Texture = texture;
                auxmaterial.SamplerState = samplerState;
                auxmaterial.LayerId = this.layerId;

                spm = new SpriteMaterialPair(this.frameNumber, auxmaterial);
                this.spriteBatchMaterialDictionary.Add(key, spm);
            }
            else
            {
                // SpriteMaterialPair is a class, so this write updates the entry stored in the
                // dictionary.
                spm.Frame = this.frameNumber;
            }

            return spm.Material;
        }

        private void CheckTextureMaterials()
        {
            // Walks entries from the end, removing any whose stamp is more than
            // TextureExpirationFrame behind. A material used at frame 5 survives the checks at
            // frameNumber 5, 6 and 7 and is removed at 8.
            for (int index = this.spriteBatchMaterialDictionary.Count - 1; index >= 0; --index)
            {
                var pair = this.spriteBatchMaterialDictionary.ElementAt(index);
                if (this.frameNumber > pair.Value.Frame + TextureExpirationFrame)
                {
                    this.spriteBatchMaterialDictionary.Remove(pair.Key);
                }
            }
        }

        private void RefreshWorldViewProj()
        {
            if (this.renderManager != null)
            {
                // A 2D camera that is currently drawing takes precedence; otherwise the render
                // manager's screen projection is used.
                if (this.renderManager.CurrentDrawingCamera2D != null)
                {
                    this.cachedWorldViewProjection = this.renderManager.CurrentDrawingCamera2D.ViewProjection;
                }
                else
                {
                    this.cachedWorldViewProjection = this.renderManager.ScreenViewProjection;
                }
            }
            else
            {
                // Without a render manager, a pixel projection is built from the platform screen
                // size, with 0 at the top and ScreenHeight at the bottom, and a depth range of 0
                // to -1.
                Matrix.CreateOrthographicOffCenter(0f, (float)this.platform.ScreenWidth, (float)this.platform.ScreenHeight, 0f, 0f, -1f, out this.cachedWorldViewProjection);
            }

            // BatchTransform is multiplied on the left, so it is combined into the result before
            // the view-projection.
            Matrix.Multiply(ref this.BatchTransform, ref this.cachedWorldViewProjection, out this.cachedWorldViewProjection);
        }

        /// <summary>
        /// Mutable holder pairing a cached material with the last frame it was used, so stamps can
        /// be refreshed in place.
        /// </summary>
        private class SpriteMaterialPair
        {
            public long Frame;

            public SpriteBatchMaterial Material;

            public SpriteMaterialPair(long frame, SpriteBatchMaterial material)
            {
                this.Frame = frame;
                this.Material = material;
            }
        }       
    }
}
