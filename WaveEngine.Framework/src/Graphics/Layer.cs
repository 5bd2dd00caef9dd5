using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Graphics.Batcher;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Base for every render layer. It queues draw commands for one frame, batches meshes where
    /// allowed, and sorts the queued commands by ZOrder before drawing them with the layer's own
    /// device state.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Layer : SerializableObject, IDisposable
    {
        /// <summary>
        /// The starting array size
        /// </summary>
        private const int StartingArraySize = 64;

        /// <summary>
        /// The starting deferred array size
        /// </summary>
        private const int StartingDeferredArraySize = 16;

        /// <summary>
        /// The maximum vertices per batched mesh
        /// </summary>
        private const int MaxVerticesPerBatchedMesh = 320;

        /// <summary>
        /// Indicates if this object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The render manager
        /// </summary>
        protected RenderManager renderManager;

        /// <summary>
        /// The state of the draw
        /// </summary>
        protected RenderState renderState;

        /// <summary>
        /// Index of the layer
        /// </summary>
        protected int layerIndex;

        /// <summary>
        /// The render commands
        /// </summary>
        internal RenderCommand[] RenderCommands;

        /// <summary>
        /// The render command indices
        /// </summary>
        private int[] renderCommandIndices;

        /// <summary>
        /// The array used to quickly lookup indices
        /// </summary>
        private int[] renderCommandLookupIndices;

        /// <summary>
        /// The deferred render commands
        /// </summary>
        private int[] deferredRenderCommands;

        /// <summary>
        /// The mesh batchers
        /// </summary>
        private MeshBatcher[] meshBatchers;

        /// <summary>
        /// Number of entities of this frame batched. Static or dynamic.
        /// </summary>
        private int batchedEntities;

        /// <summary>
        /// Temporal render command
        /// </summary>
        private RenderCommand tempRenderCommand;

        /// <summary>
        /// Number of render commands in the array
        /// </summary>
        private int renderCommandCount;

        /// <summary>
        /// The deferred render command count
        /// </summary>
        private int deferredRenderCommandCount;

        /// <summary>
        /// Indicates if the layer is visible
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// The cached blend mode
        /// </summary>
        internal BlendMode CachedBlendMode;

        /// <summary>
        /// The cached depth mode
        /// </summary>
        internal DepthMode CachedDepthMode;

        /// <summary>
        /// The z order back to front comparer.
        /// </summary>
        private IComparer<int> backToFrontComparer;

        /// <summary>
        /// The z order front to back comparer.
        /// </summary>
        private IComparer<int> frontToBackComparer;

        #region DataMembers

        /// <summary>
        /// Gets or sets a value indicating whether this instance is batching enabled.
        /// </summary>
        /// <value>
        /// <c>True</c> if this is batching enabled; otherwise, <c>False</c>.
        /// </value>
        public bool IsBatchingEnabled { get; set; }

        /// <summary>
        /// Gets or sets the default value of the layer mask.
        /// </summary>
        /// <value>
        /// The default value of the layer mask.
        /// </value>
        public bool LayerMaskDeaultValue { get; set; }

        #endregion DataMembers

        /// <summary>
        /// Indicate if this layer must be render
        /// </summary>
        protected virtual bool SkipLayer
        {
            get
            {
                // A visible layer still skips drawing when nothing was batched and no sprite, line
                // or billboard is queued. Unbatched render commands do not count here, because
                // they are drawn by ExecuteRenderCommands.
                return !this.isVisible || (this.batchedEntities == 0 &&
                    this.SpriteBatch.SpriteQueueCount == 0 &&
                    this.LineBatch2D.NumOfLines == 0 &&
                    this.LineBatch3D.NumOfLines == 0 &&
                    this.BillboardBatch.BillboardQueueCount == 0);
            }
        }

        /// <summary>
        /// Gets the index of the layer.
        /// </summary>
        /// <value>
        /// The index of the layer.
        /// </value>
        protected internal int LayerIndex
        {
            get
            {
                return this.layerIndex;
            }
        }

        /// <summary>
        /// Gets the number of render commands.
        /// </summary>
        /// <value>
        /// The number of render commands.
        /// </value>
        internal int RenderCommandCount
        {
            get
            {
                return this.renderCommandCount;
            }
        }

        /// <summary>
        /// Gets the deferred render command count.
        /// </summary>
        /// <value>
        /// The deferred render command count.
        /// </value>
        internal int DeferredRenderCommandCount
        {
            get
            {
                return this.deferredRenderCommandCount;
            }
        }

        /// <summary>
        /// Gets the current RenderManager instance.
        /// </summary>
        /// <value>
        /// The render manager.
        /// </value>
        internal RenderManager RenderManager
        {
            get
            {
                return this.renderManager;
            }
        }

        /// <summary>
        /// Gets or sets the SpriteBatch
        /// </summary>
        /// <value>
        /// The sprite batch.
        /// </value>
        public SpriteBatch SpriteBatch { get; protected set; }

        /// <summary>
        /// Gets or sets the LineBatch2D
        /// </summary>
        /// <value>
        /// The LineBatch2D.
        /// </value>
        public LineBatch2D LineBatch2D { get; protected set; }

        /// <summary>
        /// Gets or sets the LineBatch3D
        /// </summary>
        /// <value>
        /// The lineBatch.
        /// </value>
        public LineBatch3D LineBatch3D { get; protected set; }

        /// <summary>
        /// Gets or sets the BillBoardBatch
        /// </summary>
        /// <value>
        /// The billboard batch.
        /// </value>
        public BillboardBatch BillboardBatch { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsVisible
        {
            get { return this.isVisible; }
            set { this.isVisible = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a declared type as GUILayer.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a GUILayer object; otherwise, <c>false</c>.
        /// </value>
        public bool IsGUILayer
        {
            get
            {
                return this is GUILayer;
            }
        }

        /// <summary>
        /// Initializes the Render State with the specified RenderManager
        /// </summary>
        /// <param name="renderManager">The RenderManager</param>
        public Layer(RenderManager renderManager)
        {
            this.isVisible = true;
            this.IsBatchingEnabled = true;
            this.LayerMaskDeaultValue = true;

            // -1 means the index has not been looked up yet. CheckLayerMask resolves it from the
            // render manager the first time it runs.
            this.layerIndex = -1;

            this.renderManager = renderManager;
            this.renderState = renderManager.GraphicsDevice.RenderState;

            // These three arrays always share the same length. AddRenderCommand resizes them
            // together, so one command index is valid in all of them.
            this.RenderCommands = new RenderCommand[StartingArraySize];
            this.renderCommandIndices = new int[StartingArraySize];
            this.renderCommandLookupIndices = new int[StartingArraySize];
            this.renderCommandCount = 0;

            this.backToFrontComparer = new ZOrderBackToFrontComparer(this);
            this.frontToBackComparer = new ZOrderFrontToBackComparer(this);

            // Holds indices into RenderCommands for the commands that need a G-buffer pass. It
            // grows on its own, separately from the main arrays.
            this.deferredRenderCommands = new int[StartingDeferredArraySize];
            this.deferredRenderCommandCount = 0;

            this.SpriteBatch = new SpriteBatch(this);
            this.LineBatch2D = new LineBatch2D(this);
            this.LineBatch3D = new LineBatch3D(this);
            this.BillboardBatch = new BillboardBatch(this);

            // Meshes go to the static batcher first, then the dynamic one. The dynamic batcher's
            // buffer is capped at MaxVerticesPerBatchedMesh vertices in VertexPositionTexture
            // stride, so its limit is 320 times that stride in bytes.
            this.meshBatchers = new MeshBatcher[] 
            {
                new MeshBatcher(this, false, new StaticBatcherRestriction()),
                new MeshBatcher(this, true , new DynamicBatcherRestriction 
                { 
                    VertexBufferLimit = Layer.MaxVerticesPerBatchedMesh * VertexPositionTexture.VertexFormat.Stride 
                })
            };
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Layer"/> class.
        /// </summary>
        ~Layer()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) has already released the managed batches, so the finalizer is
            // suppressed to avoid a second, unmanaged-only pass.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clear Render Commands
        /// </summary>
        internal void Clear()
        {
            // Only the used slots are cleared. The arrays keep their grown capacity for the next
            // frame, so steady frames do not allocate.
            for (int i = 0; i < this.renderCommandCount; i++)
            {
                this.RenderCommands[i].Clear();
            }

            this.renderCommandCount = 0;
            this.deferredRenderCommandCount = 0;
            this.batchedEntities = 0;
        }

        /// <summary>
        /// Flush all pending batch drawings.
        /// </summary>
        internal void Flush()
        {
            this.SpriteBatch.Flush();
            this.LineBatch2D.Flush();
            this.LineBatch3D.Flush();
        }

        /// <summary>
        /// Add a new Render Command
        /// </summary>
        /// <param name="renderCommand">The render command struct</param>
        public void AddRenderCommand(ref RenderCommand renderCommand)
        {
            // Capacity doubles when the arrays are full. For example, the 65th command grows all
            // three arrays from 64 to 128.
            if (this.renderCommandCount == this.RenderCommands.Length)
            {
                int newSize = this.RenderCommands.Length * 2;

                Array.Resize(ref this.RenderCommands, newSize);
                Array.Resize(ref this.renderCommandIndices, newSize);
                Array.Resize(ref this.renderCommandLookupIndices, newSize);
            }

            // The struct is copied into the array, so the caller can reuse its own RenderCommand
            // afterwards. DrawMesh relies on this with tempRenderCommand.
            this.RenderCommands[this.renderCommandCount] = renderCommand;
            // Starts as the identity permutation. ExecuteRenderCommands sorts this index array
            // instead of moving the RenderCommand structs.
            this.renderCommandIndices[this.renderCommandCount] = this.renderCommandCount;

            var deferredMaterial = renderCommand.Material as DeferredMaterial;
            if (deferredMaterial != null)
            {
                // Only deferred materials that need the G-buffer pass are recorded. Each entry
                // stores the position the command is about to take, before the count is
                // incremented.
                if (deferredMaterial.RequireDeferredPass(DeferredLightingPass.GBufferPass))
                {
                    if (this.deferredRenderCommandCount == this.deferredRenderCommands.Length)
                    {
                        Array.Resize(ref this.deferredRenderCommands, this.deferredRenderCommands.Length * 2);
                    }

                    this.deferredRenderCommands[this.deferredRenderCommandCount] = this.renderCommandCount;
                    this.deferredRenderCommandCount++;
                }
            }

            this.renderCommandCount++;
        }

        /// <summary>
        /// Render the Layer
        /// </summary>
        internal void Render()
        {
            // If isn't necessary render the layer, return.
            if (this.SkipLayer) 
            {
                return;
            }

            // Each stage has its own try/catch. When the error handler captures an exception, the
            // failing stage is skipped and the rest of the layer still draws. The exception is
            // rethrown only when it is not captured.
            for (int i = 0; i < this.meshBatchers.Length; i++)
            {
                try
                {
                    this.meshBatchers[i].Render();
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }
            }

            // Render billboards, then sprites and 2D lines when there is a 2D camera or this is a GUI layer
            try
            {
                this.BillboardBatch.Render();
            }
            catch (Exception ex)
            {
                if (this.CaptureLayerException(ex))
                {
                    throw;
                }
            }

            // Sprites and 2D lines need a 2D camera. GUI layers draw them even without one.
            if (this.renderManager.CurrentDrawingCamera2D != null || this.IsGUILayer)
            {
                try
                {
                    // Sprites are always drawn alpha-blended with depth read, whatever state the
                    // layer set.
                    this.SpriteBatch.Render(BlendMode.AlphaBlend, DepthMode.DepthRead);
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }

                try
                {
                    this.LineBatch2D.Render();
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }
            }

            // If the layer has Transform3D camera then:
            // Render all lines of this frame
            if (this.renderManager.CurrentDrawingCamera3D != null)
            {
                try
                {
                    this.LineBatch3D.Render();
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Executes the deferred render commands.
        /// </summary>
        /// <param name="deferredPass">The deferred pass.</param>
        internal void ExecuteDeferredRenderCommands(DeferredLightingPass deferredPass)
        {
            // If there are no deferred render commands, then we can skip this step
            if (this.deferredRenderCommandCount == 0)
            {
                return;
            }

            // Set the layer-specific device properties
            this.BaseSetDevice();

            // Cache the global device properties
            this.CachedBlendMode = this.renderState.BlendMode;
            this.CachedDepthMode = this.renderState.DepthMode;

            // Sort deferred commands
            var comparer = this.GetRenderCommandComparer();
            // The sort covers only the first deferredRenderCommandCount entries. Slots beyond that
            // are left over from earlier frames.
            Array.Sort(this.deferredRenderCommands, 0, this.deferredRenderCommandCount, comparer);

            // Update the indices lookup
            for (int i = 0; i < this.renderCommandCount; i++)
            {
                // This builds the inverse of the renderCommandIndices permutation: for a command
                // index, it gives that command's position in the sorted order.
                this.renderCommandLookupIndices[this.renderCommandIndices[i]] = i;
            }

            // Now, execute each sorted deferred command
            for (int i = 0; i < this.deferredRenderCommandCount; i++)
            {
                int renderCommandIndex = this.deferredRenderCommands[i];
                var deferredMaterial = this.RenderCommands[renderCommandIndex].Material as DeferredMaterial;
                // The material's pass is switched for this execution. ExecuteRenderCommands sets
                // it back to ForwardPass for the forward draw.
                deferredMaterial.DeferredLightingPass = deferredPass;

                try
                {
                    this.RenderCommands[renderCommandIndex].Execute(this.renderManager, null);
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }
            }

            // Restore layer-specific device properties
            this.BaseRestoreDevice();
        }

        /// <summary>
        /// Executes the sorted render commands
        /// </summary>
        internal void ExecuteRenderCommands()
        {
            // An empty layer returns before SetDevice, so RestoreDevice is also not called for it.
            if (this.renderCommandCount == 0)
            {
                return;
            }

            // Set the layer-specific device properties
            this.BaseSetDevice();

            // Cache the global device properties
            this.CachedBlendMode = this.renderState.BlendMode;
            this.CachedDepthMode = this.renderState.DepthMode;
            IComparer<int> comparer = this.GetRenderCommandComparer();
            // The sort reorders indices only. The RenderCommands stay where they are, so the
            // deferred entries that point at them remain valid.
            Array.Sort(this.renderCommandIndices, 0, this.renderCommandCount, comparer);

            // Now, execute each sorted command
            for (int i = 0; i < this.renderCommandCount; i++)
            {
                int renderCommandIndex = this.renderCommandIndices[i];
                var deferredMaterial = this.RenderCommands[renderCommandIndex].Material as DeferredMaterial;
                if (deferredMaterial != null)
                {
                    // Deferred materials also draw in the forward pass, so the pass left over from
                    // a deferred execution is reset here.
                    deferredMaterial.DeferredLightingPass = DeferredLightingPass.ForwardPass;
                }

                try
                {
                    this.RenderCommands[renderCommandIndex].Execute(this.renderManager, null);
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }
            }

            // Restore layer-specific device properties
            this.BaseRestoreDevice();
        }

        /// <summary>
        /// Sets the device.
        /// </summary>
        protected internal abstract void SetDevice();

        /// <summary>
        /// Restores the device.
        /// </summary>
        protected internal abstract void RestoreDevice();

        /// <summary>
        /// Gets the render command comparer depending on the blend mode and the depth mode.
        /// </summary>
        /// <returns>
        /// Render command comparer.
        /// </returns>
        protected virtual IComparer<int> GetRenderCommandComparer()
        {
            /* 
             * If it is opaque, sort the sprites in front-to-back order so that we can
             * exploit the GPU's z-buffer for fast-reject. When rendering transparent 
             * objects always using a back-to-front order is the safest, and fast-rejection
             * isn't really an issue because the object is transparent anyway.
             */
            if (this.CachedBlendMode == BlendMode.None && this.renderState.DepthMode == DepthMode.Default)
            {
                return this.frontToBackComparer;
            }
            else
            {
                return this.backToFrontComparer;
            }
        }

        /// <summary>
        /// Executes the set device callback method inside a try/catch block.
        /// </summary>
        internal void BaseSetDevice()
        {
            try
            {
                this.SetDevice();
            }
            catch (Exception ex)
            {
                if (this.CaptureLayerException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Executes the restore device callback method inside a try/catch block.
        /// </summary>
        internal void BaseRestoreDevice()
        {
            try
            {
                this.RestoreDevice();
            }
            catch (Exception ex)
            {
                if (this.CaptureLayerException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Draw a mesh
        /// </summary>
        /// <param name="mesh">Mesh to draw</param>
        /// <param name="material">Material to draw</param>
        /// <param name="world">World transform</param>
        /// <param name="isStaticEntity">Indicates if the entity is static.</param>
        /// <param name="depthMode">Depth mode</param>
        internal void DrawMesh(Mesh mesh, Material material, ref Matrix world, bool isStaticEntity, DepthMode? depthMode)
        {
            // Layers masked out for the current camera drop the mesh completely: it is neither
            // batched nor queued.
            if (!this.CheckLayerMask())
            {
                return;
            }

            bool wasDrawn = false;

            if (this.IsBatchingEnabled)
            {
                for (int i = 0; i < this.meshBatchers.Length; i++)
                {
                    MeshBatcher batcher = this.meshBatchers[i];

                    // The first batcher whose restriction accepts the mesh takes it, and the loop
                    // stops so the mesh is never batched twice.
                    if (batcher.BatcherRestriction.CanPerformBatch(mesh, isStaticEntity))
                    {
                        batcher.BatchMesh(mesh, material, ref world);
                        wasDrawn = true;
                        this.batchedEntities++;
                        break;
                    }
                }
            }

            if (!wasDrawn)
            {
                // Buffers are bound on demand, before the command is queued, so that the later
                // Execute finds them ready.
                if (!mesh.VertexBuffer.Bound)
                {
                    this.renderManager.GraphicsDevice.BindVertexBuffer(mesh.VertexBuffer);
                }

                if (!mesh.IndexBuffer.Bound)
                {
                    this.renderManager.GraphicsDevice.BindIndexBuffer(mesh.IndexBuffer);
                }

                // A single reusable struct is filled in for each mesh. This is possible only
                // because AddRenderCommand copies it.
                this.tempRenderCommand.VertexBuffer = mesh.VertexBuffer;
                this.tempRenderCommand.NumVertices = mesh.NumVertices;
                this.tempRenderCommand.VertexOffset = mesh.VertexOffset;
                this.tempRenderCommand.IndexBuffer = mesh.IndexBuffer;
                this.tempRenderCommand.NumPrimitives = mesh.NumPrimitives;
                this.tempRenderCommand.IndexOffset = mesh.IndexOffset;
                this.tempRenderCommand.Material = material;
                this.tempRenderCommand.World = world;
                this.tempRenderCommand.PrimitiveType = mesh.PrimitiveType;
                this.tempRenderCommand.DepthMode = depthMode;
                this.tempRenderCommand.ZOrder = mesh.ZOrder;

                this.AddRenderCommand(ref this.tempRenderCommand);
            }
        }

        /// <summary>
        /// Checks the layer Bool mask on the actual drawing Camera.
        /// </summary>
        /// <returns>
        /// <c>true</c> if draw as expected, <c>false</c> otherwise.
        /// </returns>
        internal bool CheckLayerMask()
        {
            // With no render manager, no camera, or no mask, every layer draws.
            if (this.renderManager != null && this.renderManager.CurrentDrawingCamera != null &&
                this.renderManager.CurrentDrawingCamera.LayerBoolMask != null)
            {
                // The cached index goes stale whenever the layer list changes, so it is looked up
                // again before indexing the camera mask.
                if (this.renderManager.LayerListChanged || this.layerIndex < 0)
                {
                    // the layer order has been changed or this is the first execution: refresh the layer index
                    this.layerIndex = this.renderManager.FindLayerIndex(this.GetType());
                }

                return this.renderManager.CurrentDrawingCamera.LayerBoolMask[this.layerIndex];
            }

            return true;
        }

        /// <summary>
        /// Refreshes the index of this layer if a layer order change has been detected.
        /// </summary>
        private void RefreshLayerIndex()
        {
            if (this.renderManager != null && (this.renderManager.LayerListChanged || this.layerIndex < 0))
            {
                // the layer order has been changed or this is the first execution: refresh the layer index
                this.layerIndex = this.renderManager.FindLayerIndex(this.GetType());
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="Layer"/> object.
        /// </summary>
        /// <param name="disposing">True if this object is being disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    this.SpriteBatch.Dispose();
                    this.LineBatch2D.Dispose();
                    this.LineBatch3D.Dispose();

                    // The batches are set to null after disposal, so any later use fails with a
                    // null reference instead of reaching a disposed object.
                    this.SpriteBatch = null;
                    this.LineBatch2D = null;
                    this.LineBatch3D = null;

                    for (int i = 0; i < this.meshBatchers.Length; i++)
                    {
                        var meshBatcher = this.meshBatchers[i];
                        meshBatcher.Dispose();
                    }

                    this.meshBatchers = null;
                }

                // Indicate that the instance has been disposed.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Captures the exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>
        ///   <c>True</c> if the exception was captured; otherwise, <c>false</c>.
        /// </returns>
        internal bool CaptureLayerException(Exception ex)
        {
            // With no ErrorHandler service registered, this returns true and the caller rethrows.
            var errorHandler = WaveServices.GetService<ErrorHandler>();
            if (errorHandler != null)
            {
                // If the errorHandler is presented we can continue drawing the next layer and render step.
                // If the games stops due to the exception just the client side is affected.
                return errorHandler.CaptureException(new LayerException(this, ex));
            }

            return true;
        }
    }
}
