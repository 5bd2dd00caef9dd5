/*
 * Holds one per-vertex attribute stream as an untyped, growable list tagged with a name, element
 * format, usage and usage index. VertexChannel implements IList by forwarding every member to the
 * InternalData list a subclass supplies. VertexChannelGeneric<T> supplies a List<T>, so items pass
 * through the non-generic IList of List<T>, and values not of type T are rejected there with an
 * exception. The element format is derived once in the constructor from T, which must be float,
 * Vector2, Vector3, Vector4, Byte4 or Color.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEditor.Exporter.Exporters.Models
{
    internal class VertexChannelGeneric<T> : VertexChannel
    {
        private List<T> internalData;

        /// <summary>
        /// An unsupported T makes FormatFromType throw InvalidOperationException here, so a bad
        /// channel fails at construction, before any data is added.
        /// </summary>
        public VertexChannelGeneric(string name, VertexElementUsage usage, int usageIndex)
        {
            this.Name = name;
            this.Format = FormatFromType(typeof(T));
            this.Usage = usage;
            this.UsageIndex = usageIndex;

            this.internalData = new List<T>();
        }

        public override System.Type ElementType
        {
            get { return typeof(T); }
        }

        internal override IList InternalData
        {
            get { return this.internalData; }
        }

        /// <summary>
        /// Matches by exact type equality, so other numeric types such as double or int are
        /// refused; for example, VertexChannelGeneric&lt;Vector3&gt; gets
        /// VertexElementFormat.Vector3.
        /// </summary>
        internal VertexElementFormat FormatFromType(System.Type elementType)
        {
            if (elementType == typeof(float)) { return VertexElementFormat.Single; }
            if (elementType == typeof(Vector2)) { return VertexElementFormat.Vector2; }
            if (elementType == typeof(Vector3)) { return VertexElementFormat.Vector3; }
            if (elementType == typeof(Vector4)) { return VertexElementFormat.Vector4; }
            if (elementType == typeof(Byte4)) { return VertexElementFormat.Byte4; }
            if (elementType == typeof(Color)) { return VertexElementFormat.Color; }

            throw new InvalidOperationException("Invalid vertex channel type: " + elementType);
        }
    }

    internal abstract class VertexChannel : IList
    {
        /// <summary>
        /// Reports the concrete channel's T, so callers can check the element type without knowing
        /// the generic argument.
        /// </summary>
        public abstract Type ElementType { get; }        

        public string Name { get; protected set; }

        public VertexElementFormat Format { get; protected set; }

        public VertexElementUsage Usage { get; protected set; }

        public int UsageIndex { get; protected set; }

        /// <summary>
        /// Returns the index of the new item as reported by the underlying list.
        /// </summary>
        public int Add(object value)
        {
            return this.InternalData.Add(value);
        }

        public void Clear()
        {
            this.InternalData.Clear();
        }

        public bool Contains(object value)
        {
            return this.InternalData.Contains(value);
        }

        public int IndexOf(object value)
        {
            return this.InternalData.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            this.InternalData.Insert(index, value);
        }

        /// <summary>
        /// Both this and IsReadOnly are false because the list grows and shrinks freely through
        /// Add, Insert and Remove.
        /// </summary>
        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            this.InternalData.Remove(value);
        }

        public void RemoveAt(int index)
        {
            this.InternalData.RemoveAt(index);
        }

        public object this[int index]
        {
            get
            {
                return this.InternalData[index];
            }
            set
            {
                this.InternalData[index] = value;
            }
        }

        public void CopyTo(Array array, int index)
        {
            this.InternalData.CopyTo(array, index);
        }

        public int Count
        {
            get { return this.InternalData.Count; }
        }

        public bool IsSynchronized
        {
            get { return this.InternalData.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return this.InternalData.SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.InternalData.GetEnumerator();
        }

        /// <summary>
        /// Every IList member above forwards here, so a subclass must return the same list instance
        /// on each call, or added items would not be seen by later calls.
        /// </summary>
        internal abstract IList InternalData { get; }
    }
}
