/*
 * Holds a resource set's description, which pairs a ResourceLayout with the GraphicsResources
 * bound against it. Naming and disposal are left to subclasses.
 */
using System;

#pragma warning disable 1591

namespace WaveEngine.Common.Graphics
{
    public abstract class ResourceSet : IDisposable
    {
        public readonly ResourceSetDescription Description;

        public abstract string Name { get; set; }

        public abstract void Dispose();

        public ResourceSet(ref ResourceSetDescription description)
        {
            this.Description = description;
        }
    }

    public struct ResourceSetDescription
    {
        public ResourceLayout Layout;
        public GraphicsResource[] Resources;

        public ResourceSetDescription(
            ResourceLayout layout,
            params GraphicsResource[] resources)
        {
            this.Layout = layout;
            // The array reference is stored as given, not copied, so later edits to the caller's
            // array show through the description.
            this.Resources = resources;
        }
    }
}
