using System;

namespace WaveEngine.Framework
{
    /// <summary>
    /// Marks a property or field as a service to be filled in; IsExactType defaults to true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredService : Attribute
    {
        internal bool IsExactType = true;

        public RequiredService()
            : this(true)
        {
        }

        public RequiredService(bool isExactType)
        {
            // False widens the match to services derived from the declared type.
            this.IsExactType = isExactType;
        }
    }
}
