/*
 * Marks a property or field; IsExactType defaults to true, and the parameterless constructor
 * passes true explicitly.
 */
using System;

namespace WaveEngine.Framework
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredComponent : Attribute
    {
        internal bool IsExactType = true;

        public RequiredComponent()
            : this(true)
        {
        }

        public RequiredComponent(bool isExactType)
        {
            this.IsExactType = isExactType;
        }
    }
}
