#region Using Statements

using System;
using System.Collections.Generic;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Diagnostic;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

#endregion

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Billboard rendering helper.
    /// </summary>
    public sealed class BillboardBatch : IDisposable
    {
        private const int IndexBillboardStride = 6;
        private const int VertexBillboardStride = 4;
        private const int NumPrimitivesPerBillboard = 2;
        private const int InitBatchSize = 8;
        private static readonly float[] xCornerOffsets = new float[] { 0.0f, 1.0f, 1.0f, 0.0f };
        private static readonly float[] yCornerOffsets = new float[] { 0.0f, 0.0f, 1.0f, 1.0f };
        private static Matrix staticIdentity = Matrix.Identity;
        private static readonly int screenHeight = WaveServices.Platform.ScreenHeight;
        private const int MaxBatchBillboards = 2048;
        private const int BillboardIndexCount = 6;

        private bool isInitialized;
        private IComparer<int> depthComparer;
        private IComparer<int> frontToBackDepthComparer;
        private IComparer<int> backToFrontDepthComparer;
        internal BillboardSettings[] BillboardQueue;
        internal Texture[] BillboardTextures;
        internal SamplerStateDescription[] SamplerModes;
        private SpriteBatchMaterial[] batchMaterials;
        private BillboardSettings[] sortedBillboards;
        private int[] sortIndices;
        internal int BillboardQueueCount;
        private int batchCount;
        private VertexPositionColorTexture[] vertexBufferData;
        private RenderLayer layer;
        private int layerId;
        private RenderManager renderManager;
        private GraphicsDevice graphicsDevice;
        private Mesh batchMesh;
        private static IndexBuffer sharedIndexBuffer;
        private static object sharedIndexBufferCreationMutex = new object();
        private Platform platform;
        private Vector3 cachedCameraPosition;
        private Vector3 cachedCameraForward;
        private Vector3 cachedCameraUp;
        private Vector3 cachedCameraRight;

        /// <summary>
        /// Initializes a new instance of the <see cref="BillboardBatch"/> class.
        /// </summary>
        /// <param name="layer">The render layer</param>
        public BillboardBatch(RenderLayer layer)
        {
            this.layer = layer;
            this.layerId = this.layer.Id;
            this.renderManager = this.layer.RenderManager;
            this.graphicsDevice = this.renderManager.GraphicsDevice;
            this.isInitialized = false;
            this.platform = WaveServices.Platform;
        }

        /// <summary>        
        /// Initializes graphics batch and all buffer.
        /// </summary>
        private void Initialize()
        {
            if (this.isInitialized)
            {
                throw new InvalidOperationException("BillboardBatch is yet initialized");
            }

            // The index buffer is static and shared by every BillboardBatch, so the lock and null
            // check ensure only one instance builds and binds it.
            lock (sharedIndexBufferCreationMutex)
            {
                if (sharedIndexBuffer == null)
                {
                    // Billboard j owns vertices 4j..4j+3, and its six indices draw triangles
                    // (0,1,2) and (2,3,0) over them. For example, j = 1 gives 4,5,6,6,7,4. The
                    // largest index is 2048*4-1 = 8191, which fits in a ushort.
                    ushort[] indexBufferData = new ushort[MaxBatchBillboards * BillboardIndexCount];

                    for (int j = 0; j < MaxBatchBillboards; j++)
                    {
                        indexBufferData[(j * IndexBillboardStride)] = (ushort)(j * VertexBillboardStride);
                        indexBufferData[(j * IndexBillboardStride) + 1] = (ushort)((j * VertexBillboardStride) + 1);
                        indexBufferData[(j * IndexBillboardStride) + 2] = (ushort)((j * VertexBillboardStride) + 2);
                        indexBufferData[(j * IndexBillboardStride) + 3] = (ushort)((j * VertexBillboardStride) + 2);
                        indexBufferData[(j * IndexBillboardStride) + 4] = (ushort)((j * VertexBillboardStride) + 3);
                        indexBufferData[(j * IndexBillboardStride) + 5] = (ushort)((j * VertexBillboardStride) + 0);
                    }

                    sharedIndexBuffer = new IndexBuffer(indexBufferData);
                    this.graphicsDevice.BindIndexBuffer(sharedIndexBuffer);
                }
            }

            this.isInitialized = true;

            // Each instance owns its own dynamic vertex buffer, sized for 2048 billboards.
            VertexBuffer vertexBuffer = new DynamicVertexBuffer(VertexPositionColorTexture.VertexFormat);

            // Here we set this Mesh to DisableBatch to disable the batch only for this Mesh
            this.batchMesh = new Mesh(0, MaxBatchBillboards * VertexBillboardStride, 0, MaxBatchBillboards * NumPrimitivesPerBillboard, vertexBuffer, sharedIndexBuffer, PrimitiveType.TriangleList, 0)
            {
                DisableBatch = true
            };

            this.vertexBufferData = new VertexPositionColorTexture[MaxBatchBillboards * VertexBillboardStride];
            // The full buffer is uploaded once here, and later uploads send only the part in use.
            this.batchMesh.VertexBuffer.SetData(this.vertexBufferData);
            this.graphicsDevice.BindVertexBuffer(this.batchMesh.VertexBuffer);

            // The comparers keep a reference to this batch so they can read the queue while
            // sorting.
            this.backToFrontDepthComparer = new BillboardComparer(this);
            this.frontToBackDepthComparer = new BillboardComparerInverse(this);
            this.BillboardQueue = new BillboardSettings[MaxBatchBillboards];
        }

        /// <summary>
        /// Sends queued billboards to the graphics device to render them.
        /// </summary>
        public void Render()
        {
            if (this.BillboardQueueCount > 0)
            {
                // The comparer is chosen every frame because the layer's render state may change
                // between frames.
                this.depthComparer = this.GetDepthComparer();
                // Camera vectors are cached once per Render and used by every billboard in it.
                this.CacheCameraProperties();

                // The sort buffers only grow and are reused across frames. Their length may exceed
                // the current count.
                if (this.sortIndices == null || this.sortIndices.Length < this.BillboardQueueCount)
                {
                    this.sortIndices = new int[this.BillboardQueueCount];
                    this.sortedBillboards = new BillboardSettings[this.BillboardQueueCount];
                }

                // The identity order is reset every frame before sorting.
                for (int i = 0; i < this.BillboardQueueCount; i++)
                {
                    this.sortIndices[i] = i;
                }

                // Only the indices are sorted. The comparers were given this batch, so they can
                // look up the queued settings through those indices.
                Array.Sort(this.sortIndices, 0, this.BillboardQueueCount, this.depthComparer);

                BillboardSettings[] sortedBillboards = this.sortedBillboards;
                int startOfBatch = 0;
                Texture batchTexture = null;
                SamplerStateDescription batchSamplerMode = default(SamplerStateDescription);

                for (int i = 0; i < this.BillboardQueueCount; i++)
                {
                    int index = this.sortIndices[i];
                    sortedBillboards[i] = this.BillboardQueue[index];
                    Texture texture = this.BillboardTextures[index];
                    SamplerStateDescription samplerMode = this.SamplerModes[index];

                    // A new draw starts whenever the texture or sampler differs from the previous
                    // billboard in sorted order. Only consecutive runs are merged, so one texture
                    // that is interleaved with others costs several draws.
                    if ((texture != batchTexture)
                        || (samplerMode != batchSamplerMode))
                    {
                        if (i > startOfBatch)
                        {
                            this.DrawBatch(batchTexture, sortedBillboards, startOfBatch, i - startOfBatch, batchSamplerMode);
                        }

                        batchTexture = texture;
                        batchSamplerMode = samplerMode;
                        startOfBatch = i;
                    }
                }

                // The last run still needs its draw. Since the queue count is above zero here, the
                // run holds at least one billboard.
                this.DrawBatch(batchTexture, sortedBillboards, startOfBatch, this.BillboardQueueCount - startOfBatch, batchSamplerMode);

                // Textures are cleared here to allow drawing billboards after SpriteBatch
                Array.Clear(this.BillboardTextures, 0, this.BillboardQueueCount);
                // Clearing the sampler entries too keeps both arrays empty between frames.
                Array.Clear(this.SamplerModes, 0, this.BillboardQueueCount);

                // Only the vertices written this frame are uploaded, which is four per queued
                // billboard.
                this.batchMesh.VertexBuffer.SetData(this.vertexBufferData, this.BillboardQueueCount * VertexBillboardStride, 0);
                this.graphicsDevice.BindVertexBuffer(this.batchMesh.VertexBuffer);

                // Resetting both counts lets the next frame reuse the queue and the materials from
                // index zero.
                this.BillboardQueueCount = 0;
                this.batchCount = 0;
            }
        }

        /// <summary>
        /// Adds a sprite to the batching queue.
        /// </summary>
        /// <param name="texture">Sprites texture.</param>
        /// <param name="position">Position of the sprite.</param>
        /// <param name="rotation">Rotation of the sprite.</param>
        /// <param name="size">Planar size of the sprite</param>
        /// <param name="origin">Billboard origin</param>
        /// <param name="color">Color of the sprite</param>
        public void DrawBillboard(Texture texture, Vector3 position, float rotation, Vector2 size, Vector2 origin, Color color)
        {
            this.InternalDrawBillboard(texture, ref position, rotation, ref size, ref origin, ref color, BillboardType.Sprite, null, SamplerStates.LinearClamp);
        }

        /// <summary>
        /// Adds a sprite to the batching queue.
        /// </summary>
        /// <param name="texture">Sprites texture.</param>
        /// <param name="position">Position of the sprite.</param>        
        /// <param name="rotation">Rotation of the sprite.</param>
        /// <param name="size">Planar size of the sprite</param>
        /// <param name="origin">Billboard origin</param>
        /// <param name="color">Color of the sprite</param>
        /// <param name="samplerState">Texture sampler</param>
        public void DrawBillboard(Texture texture, Vector3 position, float rotation, Vector2 size, Vector2 origin, Color color, SamplerStateDescription samplerState)
        {
            this.InternalDrawBillboard(texture, ref position, rotation, ref size, ref origin, ref color, BillboardType.Sprite, null, samplerState);
        }

        /// <summary>
        /// Adds a oriented billboard to the batching queue.
        /// </summary>
        /// <param name="texture">Sprites texture.</param>
        /// <param name="position">Position of the sprite.</param>
        /// <param name="rotation">Rotation of the sprite.</param>
        /// <param name="size">Planar size of the sprite</param>
        /// <param name="origin">Billboard origin</param>
        /// <param name="color">Color of the sprite</param>
        /// <param name="axis">Axis aligned to render the billboard</param>
        public void DrawBillboard(Texture texture, Vector3 position, float rotation, Vector2 size, Vector2 origin, Color color, Vector3 axis)
        {
            this.InternalDrawBillboard(texture, ref position, rotation, ref size, ref origin, ref color, BillboardType.Oriented, axis, SamplerStates.LinearClamp);
        }

        /// <summary>
        /// Adds a oriented billboard to the batching queue.
        /// </summary>
        /// <param name="texture">Sprites texture.</param>
        /// <param name="position">Position of the sprite.</param>        
        /// <param name="rotation">Rotation of the sprite.</param>
        /// <param name="size">Planar size of the sprite</param>
        /// <param name="origin">Billboard origin</param>
        /// <param name="color">Color of the sprite</param>
        /// <param name="axis">Axis aligned to render the billboard</param>
        /// <param name="samplerState">Texture sampler</param>
        public void DrawBillboard(Texture texture, Vector3 position, float rotation, Vector2 size, Vector2 origin, Color color, Vector3 axis, SamplerStateDescription samplerState)
        {
            this.InternalDrawBillboard(texture, ref position, rotation, ref size, ref origin, ref color, BillboardType.Oriented, axis, samplerState);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual process of adding a sprite to the queue.
        /// </summary>
        /// <param name="texture">Sprites texture.</param>
        /// <param name="position">Position of the sprite.</param>
        /// <param name="rotation">Rotation of the sprite.</param>
        /// <param name="size">Planar size of the sprite</param>
        /// <param name="origin">Billboard origin</param>
        /// <param name="color">Color of the sprite</param>
        /// <param name="behavior">Behavior of the billboard: Sprite or oriented</param>
        /// <param name="axis">Axis aligned to render the billboard</param>
        /// <param name="samplerState">Texture sampler</param>
        private void InternalDrawBillboard(Texture texture, ref Vector3 position, float rotation, ref Vector2 size, ref Vector2 origin, ref Color color, BillboardType behavior, Vector3? axis, SamplerStateDescription samplerState)
        {
            // When the layer mask check fails, the call returns before anything is queued or
            // initialized.
            if (this.layer != null && !this.layer.CheckLayerMask())
            {
                return;
            }

            // Initialization is lazy and runs on the first queued billboard. After that
            // isInitialized is true, so Initialize never runs twice.
            if (!this.isInitialized)
            {
                this.Initialize();
            }

            // The vertex array, mesh and shared index buffer hold 2048 billboards, so further
            // billboards in the same frame are not queued.
            if (this.BillboardQueueCount >= MaxBatchBillboards)
            {
                return;
            }

            unsafe
            {
                // The settings are written in place through a pinned pointer into the queue slot,
                // so no temporary struct has to be copied in.
                fixed (BillboardSettings* currentSettingsPtr = &this.BillboardQueue[this.BillboardQueueCount])
                {
                    currentSettingsPtr->Position = position;
                    currentSettingsPtr->Rotation = rotation;
                    currentSettingsPtr->Size = size;
                    currentSettingsPtr->Color = color;
                    currentSettingsPtr->Origin = origin;
                    currentSettingsPtr->Behavior = behavior;
                    // Depth is the squared distance to the camera, which avoids a square root. It
                    // sorts in the same order as the real distance.
                    currentSettingsPtr->Depth = (this.renderManager.CurrentDrawingCamera3D.Position - position).LengthSquared();
                    if (behavior == BillboardType.Oriented)
                    {
                        // Axis is set only for oriented billboards. The oriented overloads always
                        // pass one, so axis.Value has a value on this path.
                        currentSettingsPtr->Axis = axis.Value;
                    }
                }
            }

            // The textures and sampler arrays are kept the same length as the queue, so the same
            // index addresses all three.
            if (this.BillboardTextures == null || this.BillboardTextures.Length != this.BillboardQueue.Length)
            {
                Array.Resize(ref this.BillboardTextures, this.BillboardQueue.Length);
                Array.Resize(ref this.SamplerModes, this.BillboardQueue.Length);
            }

            this.BillboardTextures[this.BillboardQueueCount] = texture;
            this.SamplerModes[this.BillboardQueueCount] = samplerState;
            this.BillboardQueueCount++;
        }

        /// <summary>
        /// Cache useful camera properties
        /// </summary>
        private void CacheCameraProperties()
        {
            Camera3D camera = this.renderManager.CurrentDrawingCamera3D;
            this.cachedCameraPosition = camera.Position;
            this.cachedCameraForward = camera.Transform.WorldTransform.Forward;
            // The right vector is taken from the camera's world Left direction, and the corner
            // formula depends on this.
            this.cachedCameraRight = camera.Transform.WorldTransform.Left;
            this.cachedCameraUp = camera.Transform.WorldTransform.Up;

            this.cachedCameraForward.Normalize();
            this.cachedCameraUp.Normalize();
            this.cachedCameraRight.Normalize();
        }

#pragma warning disable SA1507 // Code block should not be separated by blank lines
        /// <summary>
        /// Create the mesh to draw a batch of billboards
        /// </summary>
        /// <param name="billboards">Billboard array</param>
        /// <param name="startOffset">Start offset into mesh vertex buffer</param>
        /// <param name="count">Number of elements to draw</param>
        private unsafe void DrawBatch(Texture texture, BillboardSettings[] billboards, int startOffset, int count, SamplerStateDescription samplerState)
        {
            float[] cornoffsetx = xCornerOffsets;
            float[] cornoffsety = yCornerOffsets;
            fixed (BillboardSettings* billboardPtr = &billboards[startOffset])
            {
                fixed (VertexPositionColorTexture* vStart = &this.vertexBufferData[startOffset * VertexBillboardStride])
                {
                    BillboardSettings* spritePtr = billboardPtr;
                    VertexPositionColorTexture* vertexPtr = vStart;

                    for (int i = 0; i < count; i++)
                    {
                        Vector3 vecUp, vecRight;
                        this.CalculateBillboardVectors(spritePtr, out vecUp, out vecRight);

                        for (int j = 0; j < VertexBillboardStride; j++)
                        {
                            // Each corner is placed along the right and up vectors. The distance
                            // is (origin - corner offset) times size. For example, with origin
                            // (0.5,0.5) and size (2,4), corner 0 lands at +1 right and +2 up, and
                            // corner 2 lands at -1 right and -2 up.
                            vertexPtr->Position.X = spritePtr->Position.X
                                                  + (((vecRight.X * ((spritePtr->Origin.X - cornoffsetx[j]) * spritePtr->Size.X)) + (vecUp.X * ((spritePtr->Origin.Y - cornoffsety[j]) * spritePtr->Size.Y))));
                            vertexPtr->Position.Y = spritePtr->Position.Y
                                                  + (((vecRight.Y * ((spritePtr->Origin.X - cornoffsetx[j]) * spritePtr->Size.X)) + (vecUp.Y * ((spritePtr->Origin.Y - cornoffsety[j]) * spritePtr->Size.Y))));
                            vertexPtr->Position.Z = spritePtr->Position.Z
                                                  + (((vecRight.Z * ((spritePtr->Origin.X - cornoffsetx[j]) * spritePtr->Size.X)) + (vecUp.Z * ((spritePtr->Origin.Y - cornoffsety[j]) * spritePtr->Size.Y))));

                            vertexPtr->Color = spritePtr->Color;
                            // The texture coordinates reuse the corner offsets, so corner 0 maps
                            // to (0,0) and corner 2 maps to (1,1).
                            vertexPtr->TexCoord.X = cornoffsetx[j];
                            vertexPtr->TexCoord.Y = cornoffsety[j];

                            ++vertexPtr;
                        }
                        ++spritePtr;
                    }
                }
            }

            // The shared mesh is re-pointed at this run before each DrawMesh call.
            this.batchMesh.NumVertices = count * VertexBillboardStride;
            this.batchMesh.NumPrimitives = count * NumPrimitivesPerBillboard;
            // Vertices for this run start at startOffset*4 and its indices at startOffset*6. The
            // shared buffer's pattern makes these two offsets point at the same quads.
            this.batchMesh.IndexOffset = startOffset * BillboardIndexCount;
            // The mesh takes its ZOrder from the last billboard in the run, which is the final one
            // in sorted order.
            this.batchMesh.ZOrder = billboards[startOffset + count - 1].Depth;

            // The material pool starts at 8 and doubles as needed. Slots persist across frames.
            if (this.batchMaterials == null || this.batchCount >= this.batchMaterials.Length)
            {
                int newBatchMaterialsSize = this.batchMaterials == null ? InitBatchSize : this.batchMaterials.Length * 2;
                Array.Resize(ref this.batchMaterials, newBatchMaterialsSize);
            }

            // Each batch in a frame gets its own material instance, so setting one batch's texture
            // does not change another's.
            SpriteBatchMaterial material = this.batchMaterials[this.batchCount];
            if (material == null)
            {
                material = this.batchMaterials[this.batchCount] = new SpriteBatchMaterial(this.graphicsDevice.Graphics);
            }

            material.LayerId = this.layerId;
            material.Texture = texture;
            material.SamplerState = samplerState;
            // Vertices are already in world space, so only the view-projection is applied and the
            // world matrix is identity.
            material.Matrices.WorldViewProj = this.renderManager.CurrentDrawingCamera3D.ViewProjection;
            this.renderManager.DrawMesh(this.batchMesh, material, ref staticIdentity, false);

            this.batchCount++;
        }
#pragma warning restore SA1507 // Code block should not be separated by blank lines

        /// <summary>
        /// Calulates de vectors to be used to draw the vertices
        /// </summary>
        /// <param name="settingsPtr">Pointer to current settings item</param>
        /// <param name="upVector">The UP vector to use</param>
        /// <param name="rightVector">The RIGHT vector to use</param>
        private unsafe void CalculateBillboardVectors(BillboardSettings* settingsPtr, out Vector3 upVector, out Vector3 rightVector)
        {
            // Billboards are calculated using HLSL lookAt matrix for LH
            BillboardType behavior = settingsPtr->Behavior;
            if (behavior == BillboardType.Sprite)
            {
                // Sprite billboards share the camera's up and right vectors, so they always face
                // the camera plane.
                upVector = this.cachedCameraUp;
                rightVector = this.cachedCameraRight;
            }
            else
            {
                // fw points from the billboard to the camera. Crossing it with the axis gives a
                // right vector that is perpendicular to both, so the quad turns around the axis to
                // face the camera as far as it can.
                Vector3 fw = new Vector3(this.cachedCameraPosition.X - settingsPtr->Position.X, this.cachedCameraPosition.Y - settingsPtr->Position.Y, this.cachedCameraPosition.Z - settingsPtr->Position.Z);
                upVector = settingsPtr->Axis;
                Vector3.Cross(ref fw, ref upVector, out rightVector);
                // Up stays along the given axis, normalized, whatever length the caller passed.
                upVector.Normalize();
                rightVector.Normalize();
            }

            // Apply rotation on vertices.
            if (settingsPtr->Rotation != 0)
            {
                // The up and right vectors are rotated within their own plane by the negated
                // angle. For example, a rotation of pi/2 turns the new up into -right and the new
                // right into up. A rotation of zero skips this work.
                float angle = -settingsPtr->Rotation;
                float sinRot = (float)Math.Sin(angle);
                float cosRot = (float)Math.Cos(angle);

                Vector3 incomingUp = upVector, incomingRight = rightVector;
                upVector.X = (incomingUp.X * cosRot) + (incomingRight.X * sinRot);
                upVector.Y = (incomingUp.Y * cosRot) + (incomingRight.Y * sinRot);
                upVector.Z = (incomingUp.Z * cosRot) + (incomingRight.Z * sinRot);

                rightVector.X = (incomingRight.X * cosRot) - (incomingUp.X * sinRot);
                rightVector.Y = (incomingRight.Y * cosRot) - (incomingUp.Y * sinRot);
                rightVector.Z = (incomingRight.Z * cosRot) - (incomingUp.Z * sinRot);
            }
        }

        /// <summary>
        /// Dispose the billboard batch to cleanup unmanaged resources.
        /// </summary>
        /// <param name="disposing">Boolean that indicates whether the object is being disposed by calling Dispose explicitly.</param>
        public void Dispose(bool disposing)
        {
            // The vertex buffer exists only after initialization, so a batch that was never used
            // has nothing to destroy.
            if (this.batchMesh != null)
            {
                this.graphicsDevice.DestroyVertexBuffer(this.batchMesh.VertexBuffer);
            }

            //// Release references
            this.BillboardQueue = null;
            this.vertexBufferData = null;
        }

        /// <summary>
        /// Returns depth comparer depending on render state
        /// </summary>
        /// <returns>An IComparer instance</returns>
        private IComparer<int> GetDepthComparer()
        {
            // With opaque blending and depth writes on, billboards are drawn front to back.
            // Otherwise they are drawn back to front, so blended quads layer correctly over the
            // ones behind them.
            if (this.layer != null
                && this.layer.RenderState.BlendState == BlendStates.Opaque
                && this.layer.RenderState.DepthStencilState == DepthStencilStates.Write)
            {
                return this.frontToBackDepthComparer;
            }
            else
            {
                return this.backToFrontDepthComparer;
            }
        }
    }
}
