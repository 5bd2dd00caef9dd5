/*
 * Holds a layout's description, which lists its layout elements and counts how many of them allow
 * a dynamic offset. Naming and disposal are left to subclasses.
 */
using System;

namespace WaveEngine.Common.Graphics
{
    public abstract class ResourceLayout : IDisposable
    {
        public readonly ResourceLayoutDescription Description;

        public abstract void Dispose();

        public abstract string Name { get; set; }

        public ResourceLayout(ref ResourceLayoutDescription description)
        {
            this.Description = description;
        }
    }

    public struct ResourceLayoutDescription
    {
        public LayoutElementDescription[] Elements;
        public int DynamicConstantBufferCount;

        /// <summary>
        /// Example: elements flagged dynamic, not dynamic, dynamic give DynamicConstantBufferCount
        /// 2. Passing an explicit null array throws at elements.Length. A default-constructed
        /// struct has null Elements and a count of 0.
        /// </summary>
        public ResourceLayoutDescription(params LayoutElementDescription[] elements)
        {
            this.Elements = elements;
            this.DynamicConstantBufferCount = 0;
            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i].AllowDynamicOffset)
                {
                    this.DynamicConstantBufferCount++;
                }
            }
        }
    }
}
