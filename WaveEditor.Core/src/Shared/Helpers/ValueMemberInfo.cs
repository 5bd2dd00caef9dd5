using System;
using System.Collections.Generic;
using System.Reflection;

namespace WaveEditor.Core.Shared.Helpers
{
    /// <summary>
    /// Shared base for field and property wrappers; T fixes which MemberInfo kind the subclass
    /// handles.
    /// </summary>
    public abstract class ValueMemberInfo<T> : IValueMember
         where T : MemberInfo
    {
        /// <summary>
        /// Set once in the constructor; Name and the attribute lookups read from it.
        /// </summary>
        protected T member;

        /// <summary>
        /// Gets a value indicating whether gets the value.
        /// </summary>
        public abstract bool CanRead { get; }

        /// <summary>
        /// Gets a value indicating whether Sets the value.
        /// </summary>
        public abstract bool CanWrite { get; }

        /// <summary>
        /// Each subclass decides what public means for its member kind.
        /// </summary>
        public abstract bool IsPublic { get; }

        /// <summary>
        /// The declared type of the member: FieldType for fields and PropertyType for properties.
        /// </summary>
        public abstract Type PropertyType { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public abstract object GetValue(object instance);

        /// <summary>
        /// Sets the value.
        /// </summary>
        public abstract void SetValue(ref object instance, object value);

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return this.member.Name; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueMemberInfo{T}" /> class.
        /// </summary>
        /// <param name="member">The member.</param>
        public ValueMemberInfo(T member)
        {
            // Not checked for null, so a null member fails later, when Name or an attribute lookup
            // is used.
            this.member = member;
        }

        /// <summary>
        /// Gets the custom attribute.
        /// </summary>
        /// <typeparam name="T2">Attribute type.</typeparam>
        /// <param name="inherits">if set to <c>true</c> [inherits].</param>
        public T2 GetCustomAttribute<T2>(bool inherits = false)
            where T2 : Attribute
        {
            // Returns null when the attribute is absent; with inherits true, ancestor members are
            // searched too.
            return this.member.GetCustomAttribute<T2>(inherits);
        }

        /// <summary>
        /// Gets the custom attributes.
        /// </summary>
        /// <typeparam name="T2">Attribute type.</typeparam>
        /// <param name="inherit">if set to <c>true</c> [inherit].</param>
        /// <returns>Attributes Collection.</returns>
        public IEnumerable<T2> GetCustomAttributes<T2>(bool inherit)
            where T2 : Attribute
        {
            // Returns an empty sequence when no attribute of type T2 is present.
            return this.member.GetCustomAttributes<T2>(inherit);
        }
    }
}
