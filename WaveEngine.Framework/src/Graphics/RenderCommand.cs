namespace WaveEngine.Framework.Graphics
{
    using Common.Graphics;
    using Common.Math;
    using Managers;
    using Services;

    /// <summary>
    /// Render Command.
    /// </summary>
    public struct RenderCommand
    {
        /// <summary>
        /// Vertex Buffer to use in the command.
        /// </summary>
        public VertexBuffer VertexBuffer;

        /// <summary>
        /// Vertex Offset to use in the command.
        /// </summary>
        public int VertexOffset;

        /// <summary>
        /// Index Buffer to use in the command.
        /// </summary>
        public IndexBuffer IndexBuffer;
        
        /// <summary>
        /// Index Offset to use in the command.
        /// </summary>
        public int IndexOffset;

        /// <summary>
        /// Material to use in the command.
        /// </summary>
        public Material Material;
        
        /// <summary>
        /// Number of vertices to use in the command.
        /// </summary>
        public int NumVertices;
        
        /// <summary>
        /// Number of primitives to use in the command.
        /// </summary>
        public int NumPrimitives;
        
        /// <summary>
        /// Primitive type to use in the command.
        /// </summary>
        public PrimitiveType PrimitiveType;

        /// <summary>
        /// World to use in the command.
        /// </summary>
        public Matrix World;
        
        /// <summary>
        /// Z Order
        /// </summary>
        public float ZOrder;

        /// <summary>
        /// Indicates whether the specified System.Object is equal to this render command.
        /// </summary>
        /// <param name="obj">Object that is comared</param>
        /// <returns>If the specified System.Object is equal to this render command</returns>
        public override bool Equals(object obj)
        {
            bool ret = false;

            if (obj is RenderCommand)
            {
                RenderCommand other = (RenderCommand)obj;
                ret = this.Equals(ref other);
            }
            
            return ret;
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to this render command.
        /// </summary>
        /// <param name="renderCommand">Object that is comared</param>
        /// <returns>If the specified System.Object is equal to this render command</returns>
        public bool Equals(ref RenderCommand renderCommand)
        {
            // Material, PrimitiveType and ZOrder are not compared, so two commands that differ
            // only in those fields are equal.
            return this.VertexBuffer == renderCommand.VertexBuffer &&
                this.VertexOffset == renderCommand.VertexOffset &&
                this.NumVertices == renderCommand.NumVertices &&

                this.IndexBuffer == renderCommand.IndexBuffer &&
                this.IndexOffset == renderCommand.IndexOffset &&
                this.NumPrimitives == renderCommand.NumPrimitives &&

                this.World == renderCommand.World;
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to this render command.
        /// </summary>
        /// <param name="value1">Object 1 that is comared</param>
        /// <param name="value2">Object 2 that is comared</param>
        /// <returns>If the specified System.Object is equal to this render command</returns>
        public static bool operator ==(RenderCommand value1, RenderCommand value2)
        {
            return value1.Equals(ref value2);
        }

        /// <summary>
        /// Indicates whether the specified System.Object is equal to this render command.
        /// </summary>
        /// <param name="value1">Object 1 that is comared</param>
        /// <param name="value2">Object 2 that is comared</param>
        /// <returns>If the specified System.Object is equal to this render command</returns>
        public static bool operator !=(RenderCommand value1, RenderCommand value2)
        {
            return !value1.Equals(ref value2);
        }

        /// <summary>
        /// Indicates the hash code to this render command.
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Uses the default value-type hash, which may differ between commands that Equals
            // treats as equal.
            return base.GetHashCode();
        }

        /// <summary>
        /// Executes the specified render manager.
        /// </summary>
        /// <param name="renderManager">The render manager.</param>
        /// <param name="overridedMaterial">The overrided material.</param>
        internal void Execute(RenderManager renderManager, Material overridedMaterial = null)
        {
            // An override material replaces the command's own material for this draw only; the
            // command's Material field is left unchanged.
            Material material = overridedMaterial ?? this.Material;

            // CheckFormatCompatibility throws on a mismatch rather than returning false, so in
            // practice this early return is not reached.
            if (!material.CheckFormatCompatibility(this.VertexBuffer.VertexBufferFormat))
            {
                return;
            }

            // The world matrix is set before Apply, so SetParameters derives WorldViewProj from
            // this command's transform.
            material.Matrices.World = this.World;
            material.Apply(renderManager);

            renderManager.GraphicsDevice.DrawVertexBuffer(this.NumVertices, this.NumPrimitives, this.PrimitiveType, this.VertexBuffer, this.VertexOffset, this.IndexBuffer, this.IndexOffset);
        }

        internal void Execute(GraphicsDevice graphicsDevice)
        {
            // This overload skips the format check and the world matrix, and uses whatever
            // matrices the material already holds.
            graphicsDevice.ApplyEffect(this.Material);
            graphicsDevice.DrawVertexBuffer(this.NumVertices, this.NumPrimitives, this.PrimitiveType, this.VertexBuffer, this.VertexOffset, this.IndexBuffer, this.IndexOffset);
        }

        /// <summary>
        /// Clear the specified command material.
        /// </summary>
        internal void Clear()
        {
            // Only the references are cleared, so the command no longer holds on to the buffers or
            // material; the counts and offsets keep their values.
            this.VertexBuffer = null;
            this.IndexBuffer = null;
            this.Material = null;
        }
    }
}
