using System;
using System.Reflection;

namespace WaveEditor.Core.Shared.Helpers
{
    /// <summary>
    /// Wrapper to manipulate Subproperties of a class.
    /// </summary>
    /// <seealso cref="WaveEditor.Core.Shared.Helpers.ValueMemberInfo{PropertyInfo}" />
    public class ValuePropertyInfo : ValueMemberInfo<PropertyInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValuePropertyInfo" /> class.
        /// </summary>
        /// <param name="property">The property.</param>
        public ValuePropertyInfo(PropertyInfo property)
            : base(property)
        {
            // Explicit interface implementations carry the interface name in their member name,
            // for example "IFoo.Bar", so a dot marks them.
            this.IsExplicitImplementation = property.Name.Contains(".");
        }

        /// <summary>
        /// Gets a value indicating whether this instance is explicit implementation.
        /// </summary>
        public bool IsExplicitImplementation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether gets the value.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // False for a property that has no getter.
                return this.member.CanRead;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Sets the value.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                // A non-public setter counts as writable only for an explicit interface
                // implementation; CanWrite is checked first so SetMethod is never read when it is
                // null.
                return this.member.CanWrite && (this.member.SetMethod.IsPublic || IsExplicitImplementation);
            }
        }

        /// <summary>
        /// Gets if member is public.
        /// </summary>
        public override bool IsPublic
        {
            get
            {
                // Public if the getter is public or the property counts as writable; CanRead is
                // checked first so GetMethod is never read when it is null.
                return (this.CanRead && this.member.GetMethod.IsPublic) || this.CanWrite;
            }
        }

        /// <summary>
        /// Gets Type of return value.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                return member.PropertyType;
            }
        }

        /// <summary>
        /// Gets the value from instance.
        /// </summary>
        /// <param name="instance">Instance value.</param>
        /// <returns>Property value.</returns>
        public override object GetValue(object instance)
        {
            return this.member.GetValue(instance);
        }

        /// <summary>
        /// Stes the value to the property.
        /// </summary>
        /// <param name="instance">Instance Value.</param>
        /// <param name="value">Value to set.</param>
        public override void SetValue(ref object instance, object value)
        {
            // The instance is passed by ref only to satisfy the interface; for a boxed struct the
            // boxed copy is the one that changes.
            this.member.SetValue(instance, value);
        }
    }
}
