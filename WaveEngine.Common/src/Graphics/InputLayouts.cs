using System;
using System.Collections.Generic;
using System.IO;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Holds one LayoutDescription per vertex buffer, in buffer order. Equality and hashing compare
    /// the layouts in that order.
    /// </summary>
    public class InputLayouts : IEquatable<InputLayouts>
    {
        public InputLayouts()
        {
            LayoutElements = new List<LayoutDescription>();
        }

        /// <summary>
        /// Only the first layout is searched, and slot is the element's index within it. With no
        /// layouts, indexing [0] throws ArgumentOutOfRangeException. On failure slot is 0.
        /// </summary>
        public bool TryGetSlot(ElementSemanticType semantic, uint semanticIndex, out uint slot)
        {
            slot = 0;

            List<ElementDescription> elements = this.LayoutElements[0].Elements;
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];

                if (element.Semantic == semantic && element.SemanticIndex == semanticIndex)
                {
                    slot = (uint)i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search in all layout buffers to find a layout element with the 
        /// semantic and semantic index passed as parameters.
        /// </summary>
        /// <param name="semantic">Semantic of the LayoutElementDescription [Position|BlendWeight|Normal|Color|Texture|...]</param>
        /// <param name="semanticIndex">Semantic index of the LayoutElementDescription</param>
        /// <param name="elementDescription">The ElementDescription found, if any.</param>
        /// <param name="vertexBufferIndex">Index of the vertex buffer that contains the layout element found, if any.</param>
        /// <returns>True if a LayoutElement with the specified semantic and semantic index is found. False otherwise.</returns>
        public bool FindLayoutElementByUsage(ElementSemanticType semantic, int semanticIndex, out ElementDescription elementDescription, out int vertexBufferIndex)
        {
            // Buffers are searched in order and the first match wins. vertexBufferIndex is the
            // matching layout's position in LayoutElements.
            for (int i = 0; i < this.LayoutElements.Count; i++)
            {
                LayoutDescription layout = this.LayoutElements[i];
                for (int j = 0; j < layout.Elements.Count; j++)
                {
                    ElementDescription layoutElement = layout.Elements[j];
                    if (layoutElement.Semantic == semantic && layoutElement.SemanticIndex == semanticIndex)
                    {
                        elementDescription = layoutElement;
                        vertexBufferIndex = i;
                        return true;
                    }
                }
            }

            elementDescription = default(ElementDescription);
            vertexBufferIndex = 0;
            return false;
        }

        /// <summary>
        /// Add a new layout element
        /// </summary>
        /// <param name="layout">New layout element</param>
        /// <returns>The object itself</returns>
        public InputLayouts Add(LayoutDescription layout)
        {
            // A null layout is skipped, but the cache is still marked dirty.
            if (layout != null)
            {
                this.LayoutElements.Add(layout);
            }

            // Marks the semantic cache stale so the next IsAssignable rebuilds it.
            this.isDirty = true;

            return this;
        }

        /// <summary>
        /// Check if current input layouts is assignable from other input layout. "Assignable" means that all layout elements
        /// needed by other input layout are present in this input layout instance
        /// </summary>
        /// <param name="inputLayouts">The input layout</param>
        /// <returns>True if input layout is assignable. False otherwise</returns>
        public bool IsAssignable(InputLayouts inputLayouts)
        {
            // Both caches must be current before the comparison, because either side may have
            // changed since it was last built.
            this.UpdateCache();
            inputLayouts.UpdateCache();

            // For each semantic, the highest index that other needs must not exceed the highest
            // index here, and -1 means absent. Example: other has Texture index 1 and this has
            // only index 0, so 1 > 0 returns false.
            for (int i = 0; i < inputLayouts.elementsCache.Length; i++)
            {
                if (inputLayouts.elementsCache[i] > this.elementsCache[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clean all layouts added
        /// </summary>
        public void Clean()
        {
            this.LayoutElements.Clear();
            this.isDirty = true;
        }

        /// <inheritdoc/>
        public bool Equals(InputLayouts other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Null lists are equal only when both are null.
            if (this.LayoutElements is null || other.LayoutElements is null)
            {
                return this.LayoutElements == other.LayoutElements;
            }

            if (this.LayoutElements.Count != other.LayoutElements.Count)
            {
                return false;
            }

            for (int i = 0; i < this.LayoutElements.Count; i++)
            {
                // Uses LayoutDescription ==, which compares element lists in order.
                if (this.LayoutElements[i] != other.LayoutElements[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return obj is InputLayouts && this.Equals((InputLayouts)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                // Reordering the layouts changes the hash. Overflow wraps inside unchecked.
                int hash = 421;
                for (int i = 0; i < this.LayoutElements.Count; i++)
                {
                    hash = hash * 419 ^ this.LayoutElements[i].GetHashCode();
                }

                return hash;
            }
        }

        /// <summary>
        /// Equality operator for InputLayouts
        /// </summary>
        /// <param name="value1">Current layout input</param>
        /// <param name="value2">Other layout input</param>
        /// <returns>True if both layout input has objects with the same features in the same order. False otherwise.</returns>
        public static bool operator ==(InputLayouts value1, InputLayouts value2)
        {
            // Two nulls are equal, and a single null is never equal.
            if (ReferenceEquals(value1, value2))
            {
                return true;
            }

            if (value1 is null)
            {
                return false;
            }

            return value1.Equals(value2);
        }

        /// <summary>
        /// Not equality operator for InputLayouts
        /// </summary>
        /// <param name="value1">Current layout input</param>
        /// <param name="value2">Other layout input</param>
        /// <returns>True if both layout input has objects with the different features in the different order. False otherwise.</returns>
        public static bool operator !=(InputLayouts value1, InputLayouts value2)
        {
            return !(value1 == value2);
        }

        private void UpdateCache()
        {
            if (this.isDirty)
            {
                // One slot per semantic, indexed by its byte value. Each slot holds the highest
                // SemanticIndex seen, or -1 if none. Semantics must have values below 8, or
                // indexing throws IndexOutOfRangeException.
                this.elementsCache = new int[8];
                for (int i = 0; i < elementsCache.Length; i++)
                {
                    elementsCache[i] = -1;
                }

                for (int i = 0; i < this.LayoutElements.Count; i++)
                {
                    LayoutDescription layoutElement = this.LayoutElements[i];
                    for (int j = 0; j < layoutElement.Elements.Count; j++)
                    {
                        ElementDescription desc = layoutElement.Elements[j];
                        int index = (byte)desc.Semantic;
                        this.elementsCache[index] = System.Math.Max(this.elementsCache[index], (int)desc.SemanticIndex);
                    }
                }

                this.isDirty = false;
            }
        }

        /// <summary>
        /// Format is an Int32 layout count followed by each layout. The new instance starts dirty,
        /// so its cache is built on first use.
        /// </summary>
        public static InputLayouts Read(BinaryReader reader)
        {
            var layouts = new InputLayouts();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var layoutDescription = LayoutDescription.Read(reader);
                layouts.LayoutElements.Add(layoutDescription);
            }

            return layouts;
        }

        /// <summary>
        /// Writes the same order Read expects.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.LayoutElements.Count);

            foreach (var layout in this.LayoutElements)
            {
                layout.Write(writer);
            }
        }

        /// <summary>
        /// Null until UpdateCache first runs.
        /// </summary>
        private int[] elementsCache;
        private bool isDirty = true;
        /// <summary>
        /// Changing this list directly does not mark the cache dirty. Use Add or Clean so
        /// IsAssignable sees the change.
        /// </summary>
        public List<LayoutDescription> LayoutElements;
    }
}
