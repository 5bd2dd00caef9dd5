namespace WaveEngine.Common.Helpers
{
    using global::System;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;

    /// <summary>
    /// An accessor of a buffer.
    /// </summary>
    public class BufferAccessor
    {
        /// <summary>
        /// The stride.
        /// </summary>
        protected int stride;

        /// <summary>
        /// The count.
        /// </summary>
        protected int count;

        /// <summary>
        /// The pointer.
        /// </summary>
        protected IntPtr pointer;

        /// <summary>
        /// Gets the stride.
        /// </summary>
        /// <value>
        /// The stride.
        /// </value>
        public int Stride
        {
            get
            {
                return this.stride;
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                // Count is informational only. None of the Get methods checks an index against it.
                return this.count;
            }
        }

        /// <summary>
        /// Gets the pointer.
        /// </summary>
        /// <value>
        /// The pointer.
        /// </value>
        public IntPtr Pointer
        {
            get
            {
                // This is the address given to the constructor. Reads through it follow the same
                // stride layout as the Get methods.
                return this.pointer;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessor"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessor(IntPtr pointer, int count, int stride)
        {
            // Nothing is validated or copied here. The pointer must address the first byte of
            // element 0 and stay readable while the accessor is used, for Count elements spaced
            // Stride bytes apart.
            this.pointer = pointer;
            this.count = count;
            // Stride is the byte distance between consecutive elements, so it can exceed the
            // element size when several attributes share one buffer. A zero stride makes every
            // index read the same element.
            this.stride = stride;
        }

        /// <summary>
        /// Gets the float.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The float.</returns>
        public unsafe float GetFloat(int index)
        {
            // The element address is pointer + index * stride; with stride 32 and index 3 the read
            // starts 96 bytes past the pointer. Count is never consulted, so callers must keep
            // index within [0, Count).
            return *(float*)(this.pointer + (index * this.stride)).ToPointer();
        }

        /// <summary>
        /// Gets the vector2.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector2.</returns>
        public unsafe Vector2 GetVector2(int index)
        {
            // Reads sizeof(Vector2) bytes at the element address, with the same addressing and
            // index rule as GetFloat.
            return *(Vector2*)(this.pointer + (index * this.stride)).ToPointer();
        }

        /// <summary>
        /// Gets the vector3.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector3.</returns>
        public unsafe Vector3 GetVector3(int index)
        {
            // Reads sizeof(Vector3) bytes at the element address, with the same addressing and
            // index rule as GetFloat.
            return *(Vector3*)(this.pointer + (index * this.stride)).ToPointer();
        }

        /// <summary>
        /// Gets the vector4.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector4.</returns>
        public unsafe Vector4 GetVector4(int index)
        {
            // Reads sizeof(Vector4) bytes at the element address, with the same addressing and
            // index rule as GetFloat.
            return *(Vector4*)(this.pointer + (index * this.stride)).ToPointer();
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The color.</returns>
        public unsafe Color GetColor(int index)
        {
            // The colour is read as a whole Vector4 and only then converted, so the buffer must
            // hold colours as four-float data rather than packed bytes.
            Vector4 color = *(Vector4*)(this.pointer + (index * this.stride)).ToPointer();
            return Color.FromVector4(ref color);
        }
    }

    /// <summary>
    /// Represents a color accessor buffer.
    /// </summary>
    public class BufferAccessorColor : BufferAccessor<Color>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessorColor"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessorColor(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the color at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The color.</returns>
        public override Color this[int index]
        {
            get
            {
                // Each typed indexer forwards to the matching base reader, so it inherits the same
                // unchecked addressing and has no bounds check against Count.
                return this.GetColor(index);
            }
        }
    }

    /// <summary>
    /// Represents a float accessor buffer.
    /// </summary>
    public class BufferAccessorFloat : BufferAccessor<float>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessorFloat"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessorFloat(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the float at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The float.</returns>
        public override float this[int index]
        {
            get
            {
                return this.GetFloat(index);
            }
        }
    }

    /// <summary>
    /// Represents a Vector2 accessor buffer.
    /// </summary>
    public class BufferAccessorVector2 : BufferAccessor<Vector2>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessorVector2"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessorVector2(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the vector at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector.</returns>
        public override Vector2 this[int index]
        {
            get
            {
                return this.GetVector2(index);
            }
        }
    }

    /// <summary>
    /// Represents a Vector3 accessor buffer.
    /// </summary>
    public class BufferAccessorVector3 : BufferAccessor<Vector3>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessorVector3"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessorVector3(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the vector at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector.</returns>
        public override Vector3 this[int index]
        {
            get
            {
                return this.GetVector3(index);
            }
        }
    }

    /// <summary>
    /// Represents a Vector4 accessor buffer.
    /// </summary>
    public class BufferAccessorVector4 : BufferAccessor<Vector4>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessorVector4"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessorVector4(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the vector at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The vector.</returns>
        public override Vector4 this[int index]
        {
            get
            {
                return this.GetVector4(index);
            }
        }
    }

    /// <summary>
    /// Represents a accessor buffer.
    /// </summary>
    /// <typeparam name="T">The subject type.</typeparam>
    public abstract class BufferAccessor<T> : BufferAccessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferAccessor{T}"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="count">The count.</param>
        /// <param name="stride">The stride.</param>
        public BufferAccessor(IntPtr pointer, int count, int stride)
            : base(pointer, count, stride)
        {
        }

        /// <summary>
        /// Gets the value at the selected index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value at the selected index.</returns>
        public abstract T this[int index] { get; }
    }
}
