using System;
using System.Collections.Generic;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// Batch of 2D lines: the lines queued in a frame are drawn in one line list with the 2D
    /// camera of the frame, or in screen space on a GUI layer. The depth of a 2D line is kept
    /// in the Z of its points.
    /// </summary>
    public sealed class LineBatch2D : IDisposable
    {
        #region Static

        /// <summary>
        /// The identity matrix.
        /// </summary>
        private static Matrix identityMatrix;

        /// <summary>
        /// Number of segments of a circle.
        /// </summary>
        private const int CircleResolution = 25;

        /// <summary>
        /// Limit the primitive per draw, because if the value is big many times
        /// the GPU doesn't draw the entire primitives.
        /// </summary>
        private const int MaxPrimitivePerDraw = 0xffff;

        /// <summary>
        /// The unit circle, as pairs of segment points.
        /// </summary>
        private static Vector2[] unitCircle;

        #endregion

        #region Fields

        private GraphicsDevice graphicsDevice;

        /// <summary>
        /// The line queue storage.
        /// </summary>
        internal int NumOfLines;

        /// <summary>
        /// The lines.
        /// </summary>
        private List<Line> lines;

        /// <summary>
        /// The flag to create the vertex buffer.
        /// </summary>
        private bool buildVertexBuffer;

        /// <summary>
        /// The vertex buffer data;
        /// </summary>
        private VertexPositionColor[] vertexBufferData;

        /// <summary>
        /// The indexBuffer.
        /// </summary>
        private IndexBuffer indexBuffer;

        /// <summary>
        /// The lineBatch.
        /// </summary>
        private Mesh lineBatchMesh;

        /// <summary>
        /// The effect.
        /// </summary>
        private LineBatchMaterial effect;

        /// <summary>
        /// The flag isInitialize.
        /// </summary>
        private bool isInitialize;

        private RenderManager renderManager;

        private RenderLayer layer;

        private int layerId;

        /// <summary>
        /// The list capacity of lines.
        /// </summary>
        private int maxNumOfLines = 64;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="LineBatch2D" /> class.
        /// </summary>
        static LineBatch2D()
        {
            identityMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch2D"/> class.
        /// </summary>
        /// <param name="layer">RenderLayer instance.</param>
        public LineBatch2D(RenderLayer layer)
        {
            this.layer = layer;
            this.layerId = layer.Id;
            this.renderManager = this.layer.RenderManager;
            this.graphicsDevice = this.renderManager.GraphicsDevice;
            this.buildVertexBuffer = false;
            this.isInitialize = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Drops the lines queued so far.
        /// </summary>
        public void Flush()
        {
            // Only the counter is reset, so the next frame's lines are compared against the
            // stored ones slot by slot.
            this.NumOfLines = 0;
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawLine(Vector2 start, Vector2 end, Color color, float depth)
        {
            this.DrawLine(ref start, ref end, ref color, depth);
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawLine(ref Vector2 start, ref Vector2 end, ref Color color, float depth)
        {
            Line lineTMP = new Line(start, end, color, depth);
            this.DrawLine(ref lineTMP);
        }

        /// <summary>
        /// Queues a line.
        /// </summary>
        /// <param name="line">The line.</param>
        public void DrawLine(ref Line line)
        {
            // A layer whose mask check fails drops the line before any buffers are created.
            if (!this.layer.CheckLayerMask())
            {
                return;
            }

            if (!this.isInitialize)
            {
                this.Initialize();
            }

            // Slots left over from earlier frames are reused, and the vertex buffer is rebuilt
            // only when a line differs from the one stored in its slot.
            if (this.lines.Count > this.NumOfLines)
            {
                if (this.lines[this.NumOfLines] != line)
                {
                    this.lines[this.NumOfLines] = line;
                    this.buildVertexBuffer = true;
                }
            }
            else
            {
                this.lines.Add(line);
                this.buildVertexBuffer = true;
            }

            this.NumOfLines++;
        }

        /// <summary>
        /// Queues a point, drawn as a cross of two segments of 2 * size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="size">The half length of the segments.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawPoint(Vector2 position, float size, Color color, float depth)
        {
            this.DrawPoint(ref position, size, ref color, depth);
        }

        /// <summary>
        /// Queues a point, drawn as a cross of two segments of 2 * size.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="size">The half length of the segments.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawPoint(ref Vector2 position, float size, ref Color color, float depth)
        {
            Vector2 p1 = new Vector2(position.X + size, position.Y);
            Vector2 p2 = new Vector2(position.X - size, position.Y);
            this.DrawLine(ref p1, ref p2, ref color, depth);
            p1 = new Vector2(position.X, position.Y + size);
            p2 = new Vector2(position.X, position.Y - size);
            this.DrawLine(ref p1, ref p2, ref color, depth);
        }

        /// <summary>
        /// Queues a circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth.</param>
        public void DrawCircle(ref Vector2 center, float radius, ref Color color, float depth)
        {
            if (unitCircle == null)
            {
                InitializeCircle();
            }

            Vector2 vertex1;
            Vector2 vertex2;
            for (int i = 1; i < unitCircle.Length; i += 2)
            {
                vertex1 = (unitCircle[i - 1] * radius) + center;
                vertex2 = (unitCircle[i] * radius) + center;
                this.DrawLine(ref vertex1, ref vertex2, ref color, depth);
            }
        }

        /// <summary>
        /// Draws the lines queued in the frame.
        /// </summary>
        public void Render()
        {
            if (this.NumOfLines > 0)
            {
                if (this.buildVertexBuffer)
                {
                    this.UpdateVertexBuffer();
                }

                // A GUI layer draws in screen space when there is no 2D camera.
                var camera = this.renderManager.CurrentDrawingCamera2D;
                this.effect.Matrices.WorldViewProj = camera != null ? camera.ViewProjection : this.renderManager.ScreenViewProjection;
                this.effect.LayerId = this.layerId;

                int numPrimitives = Math.Min(this.NumOfLines, MaxPrimitivePerDraw);
                this.lineBatchMesh.NumVertices = numPrimitives * 2;
                this.lineBatchMesh.NumPrimitives = numPrimitives;

                // The vertices are already in world space, so the world matrix is the identity.
                this.renderManager.DrawMesh(this.lineBatchMesh, this.effect, ref identityMatrix, false);

                this.NumOfLines = 0;
            }
        }

        /// <summary>
        /// Releases the buffers.
        /// </summary>
        public void Dispose()
        {
            if (this.isInitialize)
            {
                this.graphicsDevice.DestroyVertexBuffer(this.lineBatchMesh.VertexBuffer);
                this.lines.Clear();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            this.lines = new List<Line>();
            this.vertexBufferData = new VertexPositionColor[this.maxNumOfLines * 2];

            this.lineBatchMesh = new Mesh(
                                         0,
                                         this.maxNumOfLines * 2,
                                         0,
                                         this.maxNumOfLines,
                                         new DynamicVertexBuffer(VertexPositionColor.VertexFormat),
                                         this.indexBuffer,
                                         PrimitiveType.LineList,
                                         0)
            {
                DisableBatch = true,
                ZOrder = 0f,
            };

            this.effect = new LineBatchMaterial();

            lock (this)
            {
                this.UpdateIndexBufferSize(this.maxNumOfLines * 2);
            }

            this.isInitialize = true;
        }

        /// <summary>
        /// Builds the unit circle, as pairs of segment points.
        /// </summary>
        private static void InitializeCircle()
        {
            var circle = new Vector2[CircleResolution * 2];
            float angleDelta = MathHelper.TwoPi / CircleResolution;
            for (int i = 0; i < CircleResolution; i++)
            {
                float angle = i * angleDelta;
                circle[i * 2] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                circle[(i * 2) + 1] = new Vector2((float)Math.Cos(angle + angleDelta), (float)Math.Sin(angle + angleDelta));
            }

            unitCircle = circle;
        }

        /// <summary>
        /// Updates the IndexBuffer size if it is needed; it only grows.
        /// </summary>
        /// <param name="numIndices">The num indices.</param>
        private void UpdateIndexBufferSize(int numIndices)
        {
            if (this.indexBuffer == null || this.indexBuffer.IndexCount < numIndices)
            {
                ushort[] indices = new ushort[numIndices];
                for (int i = 0; i < numIndices; i++)
                {
                    indices[i] = (ushort)i;
                }

                if (this.indexBuffer != null)
                {
                    this.graphicsDevice.DestroyIndexBuffer(this.indexBuffer);
                }

                this.indexBuffer = new IndexBuffer(indices);
                this.lineBatchMesh.IndexBuffer = this.indexBuffer;
                this.graphicsDevice.BindIndexBuffer(this.indexBuffer);
            }
        }

        /// <summary>
        /// Updates the vertex buffer.
        /// </summary>
        private void UpdateVertexBuffer()
        {
            if (this.NumOfLines == 0 || this.lines.Count < this.NumOfLines)
            {
                return;
            }

            int neededSize = this.NumOfLines * 2;
            if (this.vertexBufferData.Length <= neededSize)
            {
                int newSize = neededSize * 2;
                Array.Resize(ref this.vertexBufferData, newSize);

                this.graphicsDevice.DestroyVertexBuffer(this.lineBatchMesh.VertexBuffer);
                this.lineBatchMesh.VertexBuffer = new DynamicVertexBuffer(VertexPositionColor.VertexFormat);

                // The indices are 16-bit, so their count is capped.
                int numIndices = Math.Min(newSize, 128 * 1024 - 2);

                lock (this)
                {
                    this.UpdateIndexBufferSize(numIndices);
                }
            }

            Line tmpLine;
            int vertexIndex;
            for (int i = 0; i < this.NumOfLines; i++)
            {
                tmpLine = this.lines[i];
                vertexIndex = i * 2;
                this.vertexBufferData[vertexIndex].Color = tmpLine.Color;
                this.vertexBufferData[vertexIndex].Position = tmpLine.StartPoint;
                this.vertexBufferData[vertexIndex + 1].Color = tmpLine.Color;
                this.vertexBufferData[vertexIndex + 1].Position = tmpLine.EndPoint;
            }

            this.lineBatchMesh.VertexBuffer.SetData(this.vertexBufferData);
            this.graphicsDevice.BindVertexBuffer(this.lineBatchMesh.VertexBuffer);

            this.buildVertexBuffer = false;
        }
        #endregion
    }
}
