/*
 * Collects one named layer's draw work and replays it. DrawMesh sends each mesh either to the
 * first of two mesh batchers that accepts it or into a growing RenderCommand array. Render draws
 * the batchers and the sprite, line and billboard batches, each created on first access.
 * ExecuteRenderCommands sorts an index array over the commands with one of two comparers and runs
 * them in that order. ExecuteDeferredRenderCommands does the same for the commands whose deferred
 * material needs a G-buffer pass. Clear resets the counts and keeps the arrays. Any failing draw
 * step goes to an ErrorHandler service and is rethrown only when no handler exists or the handler
 * asks for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Exceptions;
using WaveEngine.Framework.Graphics.Batcher;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;
using VertexFormats = WaveEngine.Common.Graphics.VertexFormats;

namespace WaveEngine.Framework.Graphics
{
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public sealed class RenderLayer : SerializableObject, IDisposable
    {
        public string Name { get; set; }

        /// <summary>
        /// Applied by BaseSetDevice before commands run. Its depth-stencil and blend states also
        /// decide which comparer sorts the commands.
        /// </summary>
        public RenderStateDescription RenderState;

        /// <summary>
        /// The key FindLayerIndex uses to find this layer's position in the manager's layer list.
        /// </summary>
        public int Id;

        public bool IsBatchingEnabled { get; set; }

        /// <summary>
        /// Starting capacity of the three parallel command arrays. AddRenderCommand doubles them
        /// when they are full.
        /// </summary>
        private const int StartingArraySize = 64;

        private const int StartingDeferredArraySize = 16;

        /// <summary>
        /// The dynamic batcher's VertexBufferLimit is this count multiplied by the
        /// VertexPositionTexture stride.
        /// </summary>
        private const int MaxVerticesPerBatchedMesh = 320;

        private bool disposed;

        private bool SkipLayer
        {
            get
            {
                // The layer is skipped when it is hidden or nothing was queued: no batched meshes
                // and all four batches empty. Reading these properties creates any batch that does
                // not exist yet. Queued render commands are not checked here because they run in
                // separate calls.
                return !this.isVisible || (this.batchedEntities == 0 && this.SpriteBatch.SpriteQueueCount == 0 && this.LineBatch2D.NumOfLines == 0 && this.LineBatch3D.NumOfLines == 0 && this.BillboardBatch.BillboardQueueCount == 0);
            }
        }

        private RenderManager renderManager;

        /// <summary>
        /// Cached position of this layer in RenderManager.LayerList, which is also its index into a
        /// camera's LayerBoolMask. The value -1 means it has not been looked up yet.
        /// </summary>
        private int layerIndex;

        public bool IsGUILayer;

        /// <summary>
        /// Commands stay in the order they were added. Sorting reorders only renderCommandIndices
        /// and deferredRenderCommands, which hold indices into this array.
        /// </summary>
        internal RenderCommand[] RenderCommands;

        private int[] renderCommandIndices;

        /// <summary>
        /// Filled in ExecuteDeferredRenderCommands as the inverse of renderCommandIndices: the
        /// entry for a command index holds that command's position in the sorted order.
        /// </summary>
        private int[] renderCommandLookupIndices;

        /// <summary>
        /// Indices into RenderCommands for commands whose DeferredMaterial needs the G-buffer pass.
        /// </summary>
        private int[] deferredRenderCommands;

        private MeshBatcher[] meshBatchers;

        /// <summary>
        /// Number of meshes handed to batchers since the last Clear. SkipLayer uses it to decide
        /// whether there is work.
        /// </summary>
        private int batchedEntities;

        /// <summary>
        /// Scratch command that DrawMesh fills field by field and then passes to AddRenderCommand.
        /// </summary>
        private RenderCommand tempRenderCommand;

        private int renderCommandCount;

        private int deferredRenderCommandCount;

        private bool isVisible;

        private IComparer<int> backToFrontComparer;

        private IComparer<int> frontToBackComparer;

        private SpriteBatch spriteBatch;

        private LineBatch2D lineBatch2D;

        private LineBatch3D lineBatch3D;

        public BillboardBatch billboardBatch;

        public bool LayerMaskDefaultValue { get; set; }

        public int LayerIndex
        {
            get { return this.layerIndex; }
        }

        internal int RenderCommandCount
        {
            get { return renderCommandCount; }
        }

        internal int DeferredRenderCommandCount
        {
            get { return deferredRenderCommandCount; }
        }

        internal RenderManager RenderManager
        {
            get { return this.renderManager; }
            set { this.renderManager = value; }
        }

        public SpriteBatch SpriteBatch
        {
            get
            {
                if (this.spriteBatch == null)
                {
                    this.spriteBatch = new SpriteBatch(this);
                }

                return this.spriteBatch;
            }
        }

        public LineBatch2D LineBatch2D
        {
            get
            {
                if (this.lineBatch2D == null)
                {
                    this.lineBatch2D = new LineBatch2D(this);
                }

                return this.lineBatch2D;
            }
        }

        public LineBatch3D LineBatch3D
        {
            get
            {
                if (this.lineBatch3D == null)
                {
                    this.lineBatch3D = new LineBatch3D(this);
                }

                return this.lineBatch3D;
            }
        }

        public BillboardBatch BillboardBatch
        {
            get
            {
                if (this.billboardBatch == null)
                {
                    this.billboardBatch = new BillboardBatch(this);
                }

                return this.billboardBatch;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether RenderLayer is visible
        /// </summary>
        /// <value>true if RenderLayer is visible; otherwise, false.</value>
        [DataMember]
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                this.isVisible = value;
            }
        }

        /// <summary>
        /// Copies render state, id and the GUI flag from the description, after the name
        /// constructor has set up the arrays and batchers.
        /// </summary>
        public RenderLayer(RenderLayerDescription renderLayer) : this(renderLayer.Name)
        {
            this.RenderState = renderLayer.RenderState;
            this.Id = renderLayer.Id;
            this.IsGUILayer = renderLayer.IsGUILayer;
        }

        public RenderLayer(string name)
        {
            this.isVisible = true;
            this.IsBatchingEnabled = true;
            this.LayerMaskDefaultValue = true;
            // Starting at -1 makes CheckLayerMask look up the index the first time it runs.
            this.layerIndex = -1;
            this.Name = name;
            this.RenderCommands = new RenderCommand[StartingArraySize];
            this.renderCommandIndices = new int[StartingArraySize];
            this.renderCommandLookupIndices = new int[StartingArraySize];
            this.renderCommandCount = 0;
            this.backToFrontComparer = new ZOrderBackToFrontComparer(this);
            this.frontToBackComparer = new ZOrderFrontToBackComparer(this);

            this.deferredRenderCommands = new int[StartingDeferredArraySize];
            this.deferredRenderCommandCount = 0;
            // The order matters: DrawMesh tries the static batcher first, so the dynamic one only
            // receives meshes the static restriction rejects.
            this.meshBatchers = new MeshBatcher[]
            {
                new MeshBatcher(this, false, new StaticBatcherRestriction()),
                new MeshBatcher(this, true, new DynamicBatcherRestriction { VertexBufferLimit = MaxVerticesPerBatchedMesh * VertexFormats.VertexPositionTexture.VertexFormat.Stride })
            };
        }

        ~RenderLayer()
        {
            // Called from the finalizer with false, so managed batches are not touched. The object
            // is only marked disposed.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Clear()
        {
            // Only the slots in use are cleared. The capacity of every array is kept for reuse.
            for (int i = 0; i < this.renderCommandCount; i++)
            {
                this.RenderCommands[i].Clear();
            }

            this.renderCommandCount = 0;
            this.deferredRenderCommandCount = 0;
            this.batchedEntities = 0;
        }

        internal void Flush()
        {
            this.SpriteBatch.Flush();
            this.LineBatch2D.Flush();
            this.LineBatch3D.Flush();
        }

        public void AddRenderCommand(ref RenderCommand renderCommand)
        {
            // Resize the commands array if its full
            if (this.renderCommandCount == this.RenderCommands.Length)
            {
                int newCap = this.RenderCommands.Length * 2;
                Array.Resize(ref this.RenderCommands, newCap);
                Array.Resize(ref this.renderCommandIndices, newCap);
                Array.Resize(ref this.renderCommandLookupIndices, newCap);
            }

            this.RenderCommands[this.renderCommandCount] = renderCommand;
            // The sort index starts as the identity, so position n refers to command n until a
            // sort reorders it.
            this.renderCommandIndices[renderCommandCount] = renderCommandCount;

            //Push deferred final render
            var deferredMaterial = renderCommand.Material as DeferredMaterial;
            if (deferredMaterial != null && deferredMaterial.RequireDeferredPass(DeferredLightingPass.GBufferPass))
            {
                if (this.deferredRenderCommandCount == this.deferredRenderCommands.Length)
                {
                    Array.Resize(ref this.deferredRenderCommands, this.deferredRenderCommands.Length * 2);
                }

                // Records the new command's index before the count goes up. For example, the third
                // command added is stored as 2.
                this.deferredRenderCommands[this.deferredRenderCommandCount] = this.renderCommandCount;
                this.deferredRenderCommandCount++;
            }

            this.renderCommandCount++;
        }

        internal void Render()
        {
            if (this.SkipLayer)
            {
                return;
            }

            // Each step has its own try block, so one failing batch does not stop the later ones
            // unless the error handler asks for a rethrow.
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

            // Billboard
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

            // Sprites and 2D lines are drawn only when a 2D camera is drawing or the layer is a
            // GUI layer. 3D lines need a 3D camera.
            if (this.renderManager.CurrentDrawingCamera2D != null || this.IsGUILayer)
            {
                // SpriteBatch
                try
                {
                    this.SpriteBatch.Render();
                }
                catch (Exception ex)
                {
                    if (this.CaptureLayerException(ex))
                    {
                        throw;
                    }
                }

                // LineBatch2D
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

            if (this.renderManager.CurrentDrawingCamera3D != null)
            {
                // LineBatch3D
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

        internal void ExecuteDeferredRenderCommands(DeferredLightingPass deferredPass)
        {
            if (this.deferredRenderCommandCount == 0)
            {
                return;
            }

            // The layer's render state is applied once, before any of its commands run.
            this.BaseSetDevice();

            // Sort the commands
            var renderCommandComparer = this.GetRenderCommandComparer();
            Array.Sort<int>(this.deferredRenderCommands, 0, this.deferredRenderCommandCount, renderCommandComparer);

            // Update render command lookups to improve sparse access
            for (int i = 0; i < this.renderCommandCount; i++)
            {
                this.renderCommandLookupIndices[this.renderCommandIndices[i]] = i;
            }

            for (int i = 0; i < this.deferredRenderCommandCount; i++)
            {
                var indirectIndex = this.deferredRenderCommands[i];

                // This cast does not give null, because AddRenderCommand only lists commands whose
                // material is a DeferredMaterial. Each material is switched to the requested pass
                // before it runs.
                var material = this.RenderCommands[indirectIndex].Material as DeferredMaterial;
                material.DeferredLightingPass = deferredPass;

                try
                {
                    this.RenderCommands[indirectIndex].Execute(this.renderManager);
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

        internal void ExecuteRenderCommands()
        {
            if (this.renderCommandCount == 0)
            {
                return;
            }

            this.BaseSetDevice();

            // Sort the commands
            var renderCommandComparer = this.GetRenderCommandComparer();
            Array.Sort<int>(this.renderCommandIndices, 0, this.renderCommandCount, renderCommandComparer);

            for (int i = 0; i < this.renderCommandCount; i++)
            {
                var indirectIndex = renderCommandIndices[i];

                // Deferred materials are switched to their forward-pass shaders. Other materials
                // run unchanged.
                var material = this.RenderCommands[indirectIndex].Material as DeferredMaterial;
                if (material != null)
                {
                    // Select Forward Pass Shaders
                    material.DeferredLightingPass = DeferredLightingPass.ForwardPass;
                }

                try
                {
                    this.RenderCommands[indirectIndex].Execute(this.renderManager);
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

        private IComparer<int> GetRenderCommandComparer()
        {
            // Only a layer that writes depth with opaque blending uses the front-to-back comparer.
            // Every other state combination uses the back-to-front one.
            if (this.RenderState.DepthStencilState == DepthStencilStates.Write &&
                this.RenderState.BlendState == BlendStates.Opaque)
            {
                return this.frontToBackComparer;
            }

            return this.backToFrontComparer;
        }

        internal void BaseSetDevice()
        {
            try
            {
                this.RenderManager.GraphicsDevice.ApplyRenderState(this.RenderState);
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
        /// Meshes of a hidden layer or outside the current camera's layer mask are dropped. An
        /// accepted mesh goes to the first batcher that allows it. Otherwise its buffers are bound
        /// if needed and a render command is queued.
        /// </summary>
        internal void DrawMesh(Mesh mesh, Material material, ref Matrix world, bool isStaticEntity)
        {
            if (!this.isVisible || !this.CheckLayerMask())
            {
                return;
            }

            bool skipDefaultDraw = false;

            if (this.IsBatchingEnabled)
            {
                for (int i = 0; i < meshBatchers.Length; i++)
                {
                    var meshBatch = meshBatchers[i];
                    // The first batcher whose restriction accepts the mesh and its static flag
                    // takes it, and the search stops. Each batched mesh raises batchedEntities,
                    // which keeps Render from skipping the layer.
                    if (meshBatch.BatcherRestriction.CanPerformBatch(mesh, isStaticEntity))
                    {
                        meshBatch.BatchMesh(mesh, material, ref world);

                        skipDefaultDraw = true;
                        this.batchedEntities++;
                        break;
                    }
                }
            }

            if (!skipDefaultDraw)
            {
                // Buffers are bound only if they are not bound yet, so a mesh shared by many draws
                // is bound once.
                if (!mesh.VertexBuffer.Bound)
                {
                    this.renderManager.GraphicsDevice.BindVertexBuffer(mesh.VertexBuffer);
                }

                if (!mesh.IndexBuffer.Bound)
                {
                    this.renderManager.GraphicsDevice.BindIndexBuffer(mesh.IndexBuffer);
                }

                this.tempRenderCommand.VertexBuffer = mesh.VertexBuffer;
                this.tempRenderCommand.NumVertices = mesh.NumVertices;
                this.tempRenderCommand.VertexOffset = mesh.VertexOffset;
                this.tempRenderCommand.IndexBuffer = mesh.IndexBuffer;
                this.tempRenderCommand.NumPrimitives = mesh.NumPrimitives;
                this.tempRenderCommand.IndexOffset = mesh.IndexOffset;
                this.tempRenderCommand.Material = material;
                this.tempRenderCommand.World = world;
                this.tempRenderCommand.PrimitiveType = mesh.PrimitiveType;
                this.tempRenderCommand.ZOrder = mesh.ZOrder;
                this.AddRenderCommand(ref this.tempRenderCommand);
            }
        }

        // Returns true if the entity exist in this layer in relation to the camera's camera layer mask.
        internal bool CheckLayerMask()
        {
            // With no manager, no drawing camera, or a camera without a mask, every layer counts
            // as visible.
            if (this.RenderManager == null || this.RenderManager.CurrentDrawingCamera == null || this.RenderManager.CurrentDrawingCamera.LayerBoolMask == null)
            {
                return true;
            }

            // The index is looked up again whenever the manager reports a changed layer list or
            // the cached index no longer points at this layer, because positions in LayerBoolMask
            // follow that list.
            if (this.RenderManager.LayerListChanged || this.layerIndex < 0 || this.layerIndex >= this.RenderManager.LayerList.Count || this.RenderManager.LayerList[this.layerIndex] != this)
            {
                this.layerIndex = this.RenderManager.FindLayerIndex(this.Id);
            }

            return this.RenderManager.CurrentDrawingCamera.LayerBoolMask[layerIndex];
        }

        private void RefreshLayerIndex()
        {
            if (this.RenderManager != null)
            {
                if (this.RenderManager.LayerListChanged || this.layerIndex < 0)
                {
                    this.layerIndex = this.RenderManager.FindLayerIndex(this.Id);
                }
            }
        }

        private void Dispose(bool disposing)
        {
            // The disposed flag makes later calls do nothing. Batches that were never created are
            // skipped by the null-conditional calls.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.spriteBatch?.Dispose();
                    this.lineBatch2D?.Dispose();
                    this.lineBatch3D?.Dispose();

                    for (int i = 0; i < this.meshBatchers.Length; i++)
                    {
                        var meshBatch = this.meshBatchers[i];
                        meshBatch.Dispose();
                    }

                    // Setting the batchers to null after disposing them means they cannot be
                    // disposed a second time.
                    this.meshBatchers = null;
                }

                this.disposed = true;
            }
        }

        internal bool CaptureLayerException(Exception ex)
        {
            var errorHandler = WaveServices.GetService<ErrorHandler>();
            // Returns true, meaning rethrow, when no ErrorHandler service is registered. Otherwise
            // it returns the handler's decision about a LayerException that wraps this layer and
            // the original error. Callers use a bare throw, so the original stack trace is kept.
            return errorHandler == null || errorHandler.CaptureException(new LayerException(this, ex));
        }
    }
}
