using System;
using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Vertices in unmanaged memory, laid out by a <see cref="VertexBufferFormat"/>. The adapter
    /// uploads <see cref="Data"/> when the buffer is bound and keeps the native buffer under
    /// <see cref="VertexBufferHandle"/>.
    /// </summary>
    public class VertexBuffer
    {
        /// <summary>
        /// Bytes allocated at <see cref="Data"/>; may be more than <see cref="DataSize"/>.
        /// </summary>
        private int capacity;

        /// <summary>
        /// Initializes a new instance of the <see cref="VertexBuffer"/> class, with no vertices.
        /// </summary>
        /// <param name="vertexBufferFormat">The vertex format.</param>
        public VertexBuffer(VertexBufferFormat vertexBufferFormat)
        {
            this.VertexBufferFormat = vertexBufferFormat;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="VertexBuffer"/> class, freeing the vertex data.
        /// </summary>
        ~VertexBuffer()
        {
            if (this.Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.Data);
                this.Data = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets the vertex format.
        /// </summary>
        public VertexBufferFormat VertexBufferFormat { get; private set; }

        /// <summary>
        /// Gets the number of vertices.
        /// </summary>
        public int VertexCount { get; private set; }

        /// <summary>
        /// Gets the pointer to the vertex data.
        /// </summary>
        public IntPtr Data { get; private set; }

        /// <summary>
        /// Gets the size of the vertex data in bytes: the vertex count times the stride.
        /// </summary>
        public int DataSize { get; private set; }

        /// <summary>
        /// Gets or sets the handle of the native buffer in the adapter.
        /// </summary>
        public uint VertexBufferHandle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the adapter has created the native buffer.
        /// </summary>
        public bool Bound { get; set; }

        /// <summary>
        /// Gets or sets the number of times the buffer has been bound.
        /// </summary>
        public int BindGeneration { get; set; }

        /// <summary>
        /// Sets the vertices from a whole array.
        /// </summary>
        /// <typeparam name="T">The vertex struct.</typeparam>
        /// <param name="data">The vertices.</param>
        public void SetData<T>(T[] data)
            where T : struct
        {
            this.SetData(data, data.Length, 0);
        }

        /// <summary>
        /// Sets the vertices from the start of an array.
        /// </summary>
        /// <typeparam name="T">The vertex struct, or byte for raw vertex data.</typeparam>
        /// <param name="data">The vertex data.</param>
        /// <param name="vertexCount">The number of vertices, not of array elements.</param>
        public void SetData<T>(T[] data, int vertexCount)
            where T : struct
        {
            this.SetData(data, vertexCount, 0);
        }

        /// <summary>
        /// Sets the vertices from an array. The data is read as raw bytes: vertexCount times the
        /// stride of the format, starting startVertex strides into the array.
        /// </summary>
        /// <typeparam name="T">The vertex struct, or byte for raw vertex data.</typeparam>
        /// <param name="data">The vertex data.</param>
        /// <param name="vertexCount">The number of vertices, not of array elements.</param>
        /// <param name="startVertex">The first vertex read from the array.</param>
        public unsafe void SetData<T>(T[] data, int vertexCount, int startVertex)
            where T : struct
        {
            int stride = this.VertexBufferFormat.Stride;
            int size = vertexCount * stride;
            this.Reserve(size, false);

            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                byte* source = (byte*)handle.AddrOfPinnedObject() + ((long)startVertex * stride);
                Buffer.MemoryCopy(source, (void*)this.Data, this.capacity, size);
            }
            finally
            {
                handle.Free();
            }

            this.VertexCount = vertexCount;
            this.DataSize = size;
        }

        /// <summary>
        /// Gets the first element with a usage.
        /// </summary>
        /// <param name="usage">The usage.</param>
        /// <param name="properties">The element, or the default one if there is none.</param>
        /// <returns>True if the format has an element with the usage.</returns>
        public bool GetVertexElementByUsage(VertexElementUsage usage, out VertexElementProperties properties)
        {
            int index = this.VertexBufferFormat.FindVertexElementIndexByUsage(usage);
            if (index < 0)
            {
                properties = default(VertexElementProperties);
                return false;
            }

            properties = this.VertexBufferFormat.VertexElements[index];
            return true;
        }

        /// <summary>
        /// Appends vertices of another buffer with the same format at the end of this one. The
        /// positions of the appended vertices are transformed as points and their normals,
        /// tangents and binormals as directions.
        /// </summary>
        /// <param name="vertexBuffer">The buffer to append.</param>
        /// <param name="transform">The transform of the appended vertices.</param>
        /// <param name="vertexCount">The number of vertices appended from the start of the
        /// buffer, or a negative number for all of them.</param>
        public unsafe void AppendBuffer(VertexBuffer vertexBuffer, Matrix transform, int vertexCount)
        {
            if (vertexCount < 0 || vertexCount > vertexBuffer.VertexCount)
            {
                vertexCount = vertexBuffer.VertexCount;
            }

            int stride = this.VertexBufferFormat.Stride;
            int offset = this.DataSize;
            int size = vertexCount * stride;
            this.Reserve(offset + size, true);

            byte* destination = (byte*)this.Data + offset;
            Buffer.MemoryCopy((void*)vertexBuffer.Data, destination, size, size);

            foreach (VertexElementProperties element in this.VertexBufferFormat.VertexElements)
            {
                if (element.Format != VertexElementFormat.Vector3)
                {
                    continue;
                }

                bool isPoint = element.Usage == VertexElementUsage.Position;
                bool isDirection = element.Usage == VertexElementUsage.Normal
                    || element.Usage == VertexElementUsage.Tangent
                    || element.Usage == VertexElementUsage.Binormal;
                if (!isPoint && !isDirection)
                {
                    continue;
                }

                for (int i = 0; i < vertexCount; i++)
                {
                    Vector3* vector = (Vector3*)(destination + (i * stride) + element.Offset);
                    float x = vector->X;
                    float y = vector->Y;
                    float z = vector->Z;
                    vector->X = (x * transform.M11) + (y * transform.M21) + (z * transform.M31);
                    vector->Y = (x * transform.M12) + (y * transform.M22) + (z * transform.M32);
                    vector->Z = (x * transform.M13) + (y * transform.M23) + (z * transform.M33);
                    if (isPoint)
                    {
                        vector->X += transform.M41;
                        vector->Y += transform.M42;
                        vector->Z += transform.M43;
                    }
                }
            }

            this.VertexCount += vertexCount;
            this.DataSize = offset + size;
        }

        /// <summary>
        /// Makes room for a number of bytes at <see cref="Data"/>.
        /// </summary>
        /// <param name="size">The bytes needed.</param>
        /// <param name="keepData">Whether the current data is kept when the memory grows.</param>
        private unsafe void Reserve(int size, bool keepData)
        {
            if (this.Data != IntPtr.Zero && this.capacity >= size)
            {
                return;
            }

            IntPtr newData = Marshal.AllocHGlobal(global::System.Math.Max(size, 1));
            if (this.Data != IntPtr.Zero)
            {
                if (keepData)
                {
                    Buffer.MemoryCopy((void*)this.Data, (void*)newData, size, this.DataSize);
                }

                Marshal.FreeHGlobal(this.Data);
            }

            this.Data = newData;
            this.capacity = size;
        }
    }
}
