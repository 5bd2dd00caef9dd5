using System;
using System.Reflection;

namespace WaveEditor.Core.Shared.Helpers
{
    /// <summary>
    /// Wrapper to manipulate Field of a class.
    /// </summary>
    /// <seealso cref="WaveEditor.Core.Shared.Helpers.ValueMemberInfo{System.Reflection.FieldInfo}" />
    public partial class ValueFieldInfo : ValueMemberInfo<FieldInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueFieldInfo"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        public ValueFieldInfo(FieldInfo field)
            : base(field)
        {
        }

        /// <summary>
        /// Gets a value indicating whether gets the value.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Fields are always readable through reflection, whatever their access level.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Sets the value.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                // Always reported as writable, even for readonly fields, because only the
                // FieldInfo itself is checked here.
                return true;
            }
        }

        /// <summary>
        /// Gets if member is public.
        /// </summary>
        public override bool IsPublic
        {
            get
            {
                // Only the field's own access modifier counts; the declaring type's visibility is
                // ignored.
                return this.member.IsPublic;
            }
        }

        /// <summary>
        /// Gets Type of return value.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                return member.FieldType;
            }
        }

        /// <summary>
        /// Gets the value from instance.
        /// </summary>
        /// <param name="instance">Instance Value.</param>
        /// <returns>Field value.</returns>
        public override object GetValue(object instance)
        {
            // For a static field the instance argument is ignored.
            return this.member.GetValue(instance);
        }

        /// <summary>
        /// Sets the value of the field.
        /// </summary>
        /// <param name="instance">Instance value; a boxed struct is changed in its box.</param>
        /// <param name="value">Value to set.</param>
        public override void SetValue(ref object instance, object value)
        {
            this.member.SetValue(instance, value);
        }
    }
}
