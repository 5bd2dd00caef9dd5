using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics.Batcher
{
    /// <summary>
    /// Merges the meshes that a layer hands to it into one mesh for each material and vertex
    /// format, with the vertices already in world space, so they draw with one render command.
    /// A dynamic batcher merges again on each frame; a static one keeps the merged meshes while
    /// the same meshes come with the same transforms.
    /// </summary>
    internal class MeshBatcher : IDisposable
    {
        /// <summary>
        /// The most vertices a merged mesh holds, so its 16-bit indices reach them all.
        /// </summary>
        private const int MaxVerticesPerBatch = ushort.MaxValue + 1;

        /// <summary>
        /// The identity matrix, the world of the merged meshes.
        /// </summary>
        private static readonly Matrix Identity = Matrix.Identity;

        /// <summary>
        /// The layer that draws the merged meshes.
        /// </summary>
        private RenderLayer layer;

        /// <summary>
        /// Whether the batches are merged again on each frame.
        /// </summary>
        private bool isDynamic;

        /// <summary>
        /// The batches by material and vertex format.
        /// </summary>
        private Dictionary<BatchKey, Batch> batches;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshBatcher"/> class.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="isDynamic">Whether the batches are merged again on each frame.</param>
        /// <param name="batcherRestriction">The restriction on the meshes it accepts.</param>
        public MeshBatcher(RenderLayer layer, bool isDynamic, IBatcherRestriction batcherRestriction)
        {
            this.layer = layer;
            this.isDynamic = isDynamic;
            this.BatcherRestriction = batcherRestriction;
            this.batches = new Dictionary<BatchKey, Batch>();
        }

        /// <summary>
        /// Gets the restriction on the meshes the batcher accepts.
        /// </summary>
        public IBatcherRestriction BatcherRestriction { get; private set; }

        /// <summary>
        /// Adds a mesh to the batch of its material for this frame.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="material">The material.</param>
        /// <param name="world">The world transform of the mesh.</param>
        public void BatchMesh(Mesh mesh, Material material, ref Matrix world)
        {
            var key = new BatchKey(material, mesh.VertexBuffer.VertexBufferFormat);
            Batch batch;
            if (!this.batches.TryGetValue(key, out batch))
            {
                batch = new Batch(material, mesh.VertexBuffer.VertexBufferFormat);
                this.batches.Add(key, batch);
            }

            batch.Entries.Add(new BatchEntry(mesh, world));
        }

        /// <summary>
        /// Queues a render command in the layer for each merged mesh, and starts the next frame.
        /// Batches that got no mesh in this frame are released.
        /// </summary>
        public void Render()
        {
            List<BatchKey> unused = null;
            foreach (KeyValuePair<BatchKey, Batch> pair in this.batches)
            {
                Batch batch = pair.Value;
                if (batch.Entries.Count == 0)
                {
                    (unused = unused ?? new List<BatchKey>()).Add(pair.Key);
                    continue;
                }

                if (this.isDynamic || !batch.SameAsMerged())
                {
                    this.Merge(batch);
                }

                foreach (Mesh merged in batch.MergedMeshes)
                {
                    var command = new RenderCommand
                    {
                        VertexBuffer = merged.VertexBuffer,
                        NumVertices = merged.NumVertices,
                        VertexOffset = 0,
                        IndexBuffer = merged.IndexBuffer,
                        NumPrimitives = merged.NumPrimitives,
                        IndexOffset = 0,
                        Material = batch.Material,
                        World = Identity,
                        PrimitiveType = PrimitiveType.TriangleList,
                        ZOrder = merged.ZOrder,
                    };
                    this.layer.AddRenderCommand(ref command);
                }

                batch.EndFrame();
            }

            if (unused != null)
            {
                foreach (BatchKey key in unused)
                {
                    this.DestroyMeshes(this.batches[key]);
                    this.batches.Remove(key);
                }
            }
        }

        /// <summary>
        /// Releases the merged meshes.
        /// </summary>
        public void Dispose()
        {
            foreach (Batch batch in this.batches.Values)
            {
                this.DestroyMeshes(batch);
            }

            this.batches.Clear();
        }

        /// <summary>
        /// Merges the meshes of a batch into as many meshes as their vertex count needs.
        /// </summary>
        /// <param name="batch">The batch.</param>
        private void Merge(Batch batch)
        {
            this.DestroyMeshes(batch);

            var vertexBuffer = new DynamicVertexBuffer(batch.Format);
            var indices = new List<ushort>();
            float zOrder = 0;

            foreach (BatchEntry entry in batch.Entries)
            {
                Mesh mesh = entry.Mesh;

                // The indices of a mesh count from its vertex offset, so its vertices are copied
                // from the start of its buffer up to its last one.
                int vertexCount = mesh.VertexOffset + mesh.NumVertices;
                if (vertexBuffer.VertexCount + vertexCount > MaxVerticesPerBatch && vertexBuffer.VertexCount > 0)
                {
                    this.AddMergedMesh(batch, vertexBuffer, indices, zOrder);
                    vertexBuffer = new DynamicVertexBuffer(batch.Format);
                    indices = new List<ushort>();
                }

                int baseVertex = vertexBuffer.VertexCount + mesh.VertexOffset;
                vertexBuffer.AppendBuffer(mesh.VertexBuffer, entry.World, vertexCount);

                ushort[] meshIndices = mesh.IndexBuffer.Data;
                int indexCount = mesh.NumPrimitives * 3;
                for (int i = 0; i < indexCount; i++)
                {
                    indices.Add((ushort)(meshIndices[mesh.IndexOffset + i] + baseVertex));
                }

                zOrder = mesh.ZOrder;
            }

            if (vertexBuffer.VertexCount > 0)
            {
                this.AddMergedMesh(batch, vertexBuffer, indices, zOrder);
            }

            batch.MarkMerged();
        }

        /// <summary>
        /// Binds a merged geometry to the device and adds its mesh to the batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="vertexBuffer">The merged vertices.</param>
        /// <param name="indices">The merged indices.</param>
        /// <param name="zOrder">The z order of the merged mesh.</param>
        private void AddMergedMesh(Batch batch, VertexBuffer vertexBuffer, List<ushort> indices, float zOrder)
        {
            var indexBuffer = new DynamicIndexBuffer(indices.ToArray());
            var graphicsDevice = this.layer.RenderManager.GraphicsDevice;
            graphicsDevice.BindVertexBuffer(vertexBuffer);
            graphicsDevice.BindIndexBuffer(indexBuffer);

            var merged = new Mesh(0, vertexBuffer.VertexCount, 0, indices.Count / 3, vertexBuffer, indexBuffer, PrimitiveType.TriangleList)
            {
                DisableBatch = true,
                ZOrder = zOrder,
            };
            batch.MergedMeshes.Add(merged);
        }

        /// <summary>
        /// Releases the merged meshes of a batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        private void DestroyMeshes(Batch batch)
        {
            if (batch.MergedMeshes.Count == 0)
            {
                return;
            }

            var graphicsDevice = this.layer.RenderManager.GraphicsDevice;
            foreach (Mesh merged in batch.MergedMeshes)
            {
                graphicsDevice.DestroyVertexBuffer(merged.VertexBuffer);
                graphicsDevice.DestroyIndexBuffer(merged.IndexBuffer);
            }

            batch.MergedMeshes.Clear();
        }

        /// <summary>
        /// The material and vertex format that the meshes of a batch share.
        /// </summary>
        private struct BatchKey : IEquatable<BatchKey>
        {
            private readonly Material material;

            private readonly VertexBufferFormat format;

            public BatchKey(Material material, VertexBufferFormat format)
            {
                this.material = material;
                this.format = format;
            }

            public bool Equals(BatchKey other)
            {
                return ReferenceEquals(this.material, other.material) && Equals(this.format, other.format);
            }

            public override bool Equals(object obj)
            {
                return obj is BatchKey && this.Equals((BatchKey)obj);
            }

            public override int GetHashCode()
            {
                return (this.material.GetHashCode() * 397) ^ (this.format != null ? this.format.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// A mesh handed to the batcher, with its world transform.
        /// </summary>
        private struct BatchEntry
        {
            public readonly Mesh Mesh;

            public readonly Matrix World;

            public BatchEntry(Mesh mesh, Matrix world)
            {
                this.Mesh = mesh;
                this.World = world;
            }
        }

        /// <summary>
        /// The meshes of one material and vertex format, and their merged meshes.
        /// </summary>
        private class Batch
        {
            /// <summary>
            /// The meshes merged last time.
            /// </summary>
            private List<BatchEntry> mergedEntries = new List<BatchEntry>();

            public Batch(Material material, VertexBufferFormat format)
            {
                this.Material = material;
                this.Format = format;
                this.Entries = new List<BatchEntry>();
                this.MergedMeshes = new List<Mesh>();
            }

            public Material Material { get; private set; }

            public VertexBufferFormat Format { get; private set; }

            /// <summary>
            /// Gets the meshes of this frame.
            /// </summary>
            public List<BatchEntry> Entries { get; private set; }

            public List<Mesh> MergedMeshes { get; private set; }

            /// <summary>
            /// Checks whether this frame has the same meshes, in the same order and with the same
            /// transforms, as the merged ones.
            /// </summary>
            /// <returns>True if the merged meshes still hold.</returns>
            public bool SameAsMerged()
            {
                if (this.MergedMeshes.Count == 0 || this.mergedEntries.Count != this.Entries.Count)
                {
                    return false;
                }

                for (int i = 0; i < this.Entries.Count; i++)
                {
                    if (!ReferenceEquals(this.Entries[i].Mesh, this.mergedEntries[i].Mesh) || this.Entries[i].World != this.mergedEntries[i].World)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Records the meshes of this frame as the merged ones.
            /// </summary>
            public void MarkMerged()
            {
                this.mergedEntries.Clear();
                this.mergedEntries.AddRange(this.Entries);
            }

            /// <summary>
            /// Empties the meshes of this frame.
            /// </summary>
            public void EndFrame()
            {
                this.Entries.Clear();
            }
        }
    }
}
