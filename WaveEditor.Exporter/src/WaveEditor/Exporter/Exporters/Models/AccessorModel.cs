/*
 * Reads a glTF accessor's elements out of unmanaged buffer memory once, at construction, and keeps
 * them as a flat array of doubles. The getters then return those values by element index as
 * floats, vectors, quaternions, byte colors, matrices or shorts. The constructor adds the
 * accessor's ByteOffset to the buffer view's StartPtr and calls FillArray. FillArray walks Count
 * elements at the chosen stride, reads each component by its component type and applies
 * normalization. The buffer memory is read only during construction; later calls index the cached
 * array, and the caller must pick the getter that matches the accessor's type.
 */
using glTFLoader.Schema;
using System;
using WaveEditor.Exporter.Utils;
using WaveEngine.Common.Math;

namespace WaveEditor.Exporter.Exporters.Models
{
    public class AccessorModel
    {
        protected BufferViewModel bufferView;
        protected int bufferOffset;
        protected int bufferLength;
        /// <summary>
        /// Address of the accessor's first element: the buffer view's start plus the accessor's
        /// byte offset.
        /// </summary>
        protected IntPtr startPtr;

        private Accessor gltfAccessor;
        /// <summary>
        /// Every component of every element, in order; element i fills indices i*componentCount
        /// through i*componentCount+componentCount-1.
        /// </summary>
        private double[] values;

        /// <summary>
        /// Bytes between the starts of consecutive elements: the buffer view's stride when it has
        /// one, otherwise the size reported by GetFormatInfo.
        /// </summary>
        private int stride;
        /// <summary>
        /// Components per element for the accessor type; both filling and every getter's index math
        /// depend on it.
        /// </summary>
        private int componentCount;

        public Accessor GltfAccessor
        {
            get
            {
                return this.gltfAccessor;
            }
        }

        public int Count { get; private set; }

        public AccessorModel(BufferViewModel bufferView, Accessor accessor)
        {
            this.bufferView = bufferView;
            this.gltfAccessor = accessor;

            this.startPtr = this.bufferView.StartPtr + accessor.ByteOffset;
            this.Count = accessor.Count;

            // Must come after startPtr is set, since FillArray reads from that address.
            this.FillArray();
        }

        /// <summary>
        /// The bound comes from the accessor description, not from the decoded values, and is null
        /// when Min is missing or empty.
        /// </summary>
        public float? GetMinFloat()
        {
            if (this.gltfAccessor.Min != null && this.gltfAccessor.Min.Length > 0)
            {
                return this.gltfAccessor.Min[0];
            }

            return null;
        }

        public float? GetMaxFloat()
        {
            if (this.gltfAccessor.Max != null && this.gltfAccessor.Max.Length > 0)
            {
                return this.gltfAccessor.Max[0];
            }

            return null;
        }

        /// <summary>
        /// Needs at least three entries; a shorter or missing Min gives null rather than a partial
        /// vector.
        /// </summary>
        public Vector3? GetMinVector3()
        {
            if (this.gltfAccessor.Min?.Length >= 3)
            {
                return new Vector3(this.gltfAccessor.Min[0], this.gltfAccessor.Min[1], this.gltfAccessor.Min[2]);
            }

            return null;
        }

        public Vector3? GetMaxVector3()
        {
            if (this.gltfAccessor.Max?.Length >= 3)
            {
                return new Vector3(this.gltfAccessor.Max[0], this.gltfAccessor.Max[1], this.gltfAccessor.Max[2]);
            }

            return null;
        }

        /// <summary>
        /// Returns the first component of the element; on a VEC3 accessor GetFloat(2) returns
        /// values[6].
        /// </summary>
        public float GetFloat(int index)
        {
            var processedIndex = index * this.componentCount;
            return (float)this.values[processedIndex];
        }

        public Vector2 GetVector2(int index)
        {
            var processedIndex = index * this.componentCount;
            return new Vector2((float)this.values[processedIndex], (float)this.values[processedIndex + 1]);
        }

        /// <summary>
        /// With componentCount 3, GetVector3(2) returns values[6], values[7] and values[8]; called
        /// on an accessor with fewer components, the extra reads fall into the next element's
        /// values.
        /// </summary>
        public Vector3 GetVector3(int index)
        {
            var processedIndex = index * this.componentCount;
            return new Vector3((float)this.values[processedIndex], (float)this.values[processedIndex + 1], (float)this.values[processedIndex + 2]);
        }

        public Vector4 GetVector4(int index)
        {
            var processedIndex = index * this.componentCount;
            return new Vector4((float)this.values[processedIndex], (float)this.values[processedIndex + 1], (float)this.values[processedIndex + 2], (float)this.values[processedIndex + 3]);
        }

        public Quaternion GetQuaternion(int index)
        {
            var processedIndex = index * this.componentCount;
            return new Quaternion((float)this.values[processedIndex], (float)this.values[processedIndex + 1], (float)this.values[processedIndex + 2], (float)this.values[processedIndex + 3]);
        }

        /// <summary>
        /// The byte cast truncates, so a normalized component between 0 and 1 becomes 0 unless it
        /// is exactly 1.
        /// </summary>
        public Byte4 GetByte4(int index)
        {
            var processedIndex = index * this.componentCount;
            return new Byte4((byte)this.values[processedIndex], (byte)this.values[processedIndex + 1], (byte)this.values[processedIndex + 2], (byte)this.values[processedIndex + 3]);
        }

        /// <summary>
        /// Starts at index times componentCount times size and copies size values; with
        /// componentCount 1 and size 4, index 1 returns values[4] to values[7].
        /// </summary>
        public float[] GetFloatArray(int index, int size)
        {
            var processedIndex = index * this.componentCount * size;
            var result = new float[size];

            for (int i = 0; i < size; i++)
            {
                result[i] = (float)this.values[processedIndex + i];
            }

            return result;
        }

        /// <summary>
        /// Passes sixteen consecutive values to the Matrix constructor in stored order; with
        /// componentCount 16, GetMatrix(1) starts at values[16].
        /// </summary>
        public Matrix GetMatrix(int index)
        {
            var offset = index * this.componentCount;
            return new Matrix(
                (float)this.values[offset],
                (float)this.values[offset + 1],
                (float)this.values[offset + 2],
                (float)this.values[offset + 3],
                (float)this.values[offset + 4],
                (float)this.values[offset + 5],
                (float)this.values[offset + 6],
                (float)this.values[offset + 7],
                (float)this.values[offset + 8],
                (float)this.values[offset + 9],
                (float)this.values[offset + 10],
                (float)this.values[offset + 11],
                (float)this.values[offset + 12],
                (float)this.values[offset + 13],
                (float)this.values[offset + 14],
                (float)this.values[offset + 15]);
        }

        public ushort GetUShort(int index)
        {
            var processedIndex = index * this.componentCount;
            return (ushort)this.values[processedIndex];
        }

        /// <summary>
        /// Decodes every component of every element into values, moving a byte pointer element by
        /// element and component by component.
        /// </summary>
        private unsafe void FillArray()
        {
            int componentsIsABlock;
            int blockSize;
            int size;
            // componentsIsABlock and blockSize control the extra skip in the inner loop, and size
            // is the element size used when the buffer view has no stride.
            GltfExtensions.GetFormatInfo(this.gltfAccessor.ComponentType, this.gltfAccessor.Type, out componentsIsABlock, out blockSize, out size);
            if (this.bufferView.Stride != null)
            {
                this.stride = this.bufferView.Stride.Value;
            }
            else
            {
                this.stride = size;
            }


            this.componentCount = GltfExtensions.GetComponentCount(this.gltfAccessor.Type);
            var byteSize = GltfExtensions.GetByteSize(this.gltfAccessor.ComponentType);
            var normalized = this.gltfAccessor.Normalized;

            // Sized for all components up front; a Count of 0 gives an empty array, and the loop
            // below never runs.
            this.values = new double[this.componentCount * this.gltfAccessor.Count];
            int valueIndex = 0;

            byte* currentPtr = (byte*)this.startPtr.ToPointer();

            for (int i = 0; i < this.gltfAccessor.Count; i++)
            {
                // Each element restarts from its own base address, so the per-component advances
                // never shift the next element's start.
                byte* currentValuePtr = currentPtr;
                for (int cp = 0; cp < this.componentCount; cp++)
                {
                    // When components come in blocks, blockSize extra bytes are skipped before the
                    // first component of each later block; with componentsIsABlock 2, components
                    // 2, 4 and so on get the skip.
                    if (componentsIsABlock > 0 && cp > 0 && cp % componentsIsABlock == 0)
                    {
                        currentValuePtr += blockSize;
                    }

                    double v = 0;
                    // Normalized integers are divided by their range: a normalized UNSIGNED_BYTE
                    // 255 becomes 1.0 and a normalized SHORT -32768 becomes -1.0. UNSIGNED_INT and
                    // FLOAT are never scaled, and any other component type leaves v at 0.
                    switch (this.gltfAccessor.ComponentType)
                    {
                        case Accessor.ComponentTypeEnum.BYTE:
                            v = *((sbyte*)currentValuePtr);
                            if (normalized)
                            {
                                v /= 128.0;
                            }

                            break;
                        case Accessor.ComponentTypeEnum.UNSIGNED_BYTE:
                            v = *((byte*)currentValuePtr);
                            if (normalized)
                            {
                                v /= 255.0;
                            }

                            break;
                        case Accessor.ComponentTypeEnum.SHORT:
                            v = *((short*)currentValuePtr);
                            if (normalized)
                            {
                                v /= 32768.0;
                            }

                            break;
                        case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                            v = *((ushort*)currentValuePtr);
                            if (normalized)
                            {
                                v /= 65535.0;
                            }

                            break;
                        case Accessor.ComponentTypeEnum.UNSIGNED_INT:
                            v = *((uint*)currentValuePtr);
                            break;
                        case Accessor.ComponentTypeEnum.FLOAT:
                            v = *((float*)currentValuePtr);
                            break;
                    }

                    this.values[valueIndex] = v;
                    valueIndex++;

                    // Within an element, components are read back to back, byteSize apart.
                    currentValuePtr += byteSize;
                }

                // Elements are always stride apart, however many bytes their components used.
                currentPtr += this.stride;
            }
        }
    }
}
