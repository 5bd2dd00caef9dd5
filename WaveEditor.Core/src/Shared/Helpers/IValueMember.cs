namespace WaveEditor.Core.Shared.Helpers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a serializable member of a type. This interface exposes
    /// type info such as name, Type and Attributes.
    /// </summary>
    public interface IValueMember
    {
        /// <summary>
        /// Gets the name of the current value member
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the property Type for the current member
        /// </summary>
        Type PropertyType { get; }

        /// <summary>
        /// Gets a value indicating whether the current value member can write a <see cref="SetValue(ref object, object)"/> operation
        /// </summary>
        bool CanWrite { get; }

        /// <summary>
        /// Gets a value indicating whether the current value member can read a <see cref="GetValue(object)"/> operation
        /// </summary>
        bool CanRead { get; }

        /// <summary>
        /// Gets a value indicating whether the current value member is Public or not
        /// </summary>
        bool IsPublic { get; }

        /// <summary>
        /// Gets the value of a given instance for the current value member
        /// </summary>
        /// <param name="instance">The instance</param>
        /// <returns>The value</returns>
        object GetValue(object instance);

        /// <summary>
        /// Sets the value of a given instance for the current value member
        /// </summary>
        /// <param name="instance">The instance</param>
        /// <param name="value">The value</param>
        void SetValue(ref object instance, object value);

        /// <summary>
        /// Returns all the attributes of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="inherit">If set to true, search to this member`s inheritance chain to find the attributes.</param>
        /// <returns>The list of custom attributes of the specificed type.</returns>
        IEnumerable<T> GetCustomAttributes<T>(bool inherit = false) where T : Attribute;

        /// <summary>
        /// Returns one attribute of the specified type, or null if this attribute is not defined.
        /// </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="inherits">If true, the method search in the metadata of the parent property.</param>
        /// <returns>A single custom attribute or null if not found.</returns>
        T GetCustomAttribute<T>(bool inherits = false) where T : Attribute;
    }
}
