using System;
using System.Reflection;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Untyped accessors of a property, as the animation property updaters use them.
    /// </summary>
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// Gets a function that reads the property of an instance.
        /// </summary>
        /// <param name="propertyInfo">The property.</param>
        /// <returns>The getter, or null if the property cannot be read.</returns>
        public static Func<object, object> GetValueGetter(this PropertyInfo propertyInfo)
        {
            if (propertyInfo.GetGetMethod() == null)
            {
                return null;
            }

            return instance => propertyInfo.GetValue(instance, null);
        }

        /// <summary>
        /// Gets an action that writes the property of an instance.
        /// </summary>
        /// <param name="propertyInfo">The property.</param>
        /// <returns>The setter, or null if the property cannot be written.</returns>
        public static Action<object, object> GetValueSetter(this PropertyInfo propertyInfo)
        {
            if (propertyInfo.GetSetMethod() == null)
            {
                return null;
            }

            return (instance, value) => propertyInfo.SetValue(instance, value, null);
        }
    }
}
