using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Marks an assembly whose types the serializers and the editor take as WaveEngine types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class WaveEngineAssembly : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngineAssembly"/> class, usable in
        /// the framework and in the editor.
        /// </summary>
        public WaveEngineAssembly()
            : this(WaveAssemblyUsage.Framework | WaveAssemblyUsage.Editor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngineAssembly"/> class.
        /// </summary>
        /// <param name="usage">Where the types of the assembly can be used.</param>
        public WaveEngineAssembly(WaveAssemblyUsage usage)
        {
            this.Usage = usage;
        }

        /// <summary>
        /// Gets where the types of the assembly can be used.
        /// </summary>
        public WaveAssemblyUsage Usage { get; private set; }
    }
}
