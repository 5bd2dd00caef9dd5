using System;
using WaveEngine.Common;
using WaveEngine.Common.Helpers;

namespace WaveEngine.Framework
{
    /// <summary>
    /// An identifier for a property on a <see cref="DependencyObject"/>.
    /// </summary>
    public class DependencyProperty
    {
        /// <summary>
        /// Delegate for Get a property value
        /// </summary>
        /// <param name="sender">The sender.</param>
        public delegate object GetPropertyValueHandler(object sender);

        /// <summary>
        /// Delegate for Set a property value
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="newValue">The new value.</param>
        public delegate void SetPropertyValueHandler(object sender, object newValue);

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the property type.
        /// </summary>
        /// <value>
        /// The type of the property.
        /// </value>
        public Type PropertyType { get; private set; }

        /// <summary>
        /// Gets the owner of the property.
        /// </summary>
        /// <value>
        /// The type of the owner.
        /// </value>
        public Type OwnerType { get; private set; }

        /// <summary>
        /// Gets the property metadata.
        /// </summary>
        public PropertyMetadata Metadata { get; private set; }

        /// <summary>
        /// Gets or sets the delegate for debugger
        /// </summary>
        internal PropertyChangedCallback DebuggerCallback { get; set; }

        /// <summary>
        /// Gets the set property handler.
        /// </summary>
        internal SetPropertyValueHandler SetterHandle { get; private set; }

        /// <summary>
        /// Gets the get property handler.
        /// </summary>
        internal GetPropertyValueHandler GetterHandle { get; private set; }
        
        /// <summary>
        /// Prevents a default instance of the <see cref="DependencyProperty"/> class from being created.
        /// </summary>
        private DependencyProperty()
        {
        }

        /// <summary>
        /// Registers a new dependency property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="propertyType">The type of the property.</param>
        /// <param name="ownerType">The owner type.</param>
        /// <param name="typeMetadata">The type metadata.</param>
        /// <param name="getter">The a custom property getter delegate.</param>
        /// <param name="setter">The a custom property setter delegate.</param>
        /// <returns>A <see cref="DependencyProperty"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// name
        /// or
        /// propertyType
        /// or
        /// ownerType
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// default value isnt't a valid type
        /// or
        /// or
        /// </exception>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata, GetPropertyValueHandler getter = null, SetPropertyValueHandler setter = null)
        {
            // The name, property type and owner type are required. An empty name is rejected the
            // same way as a null one.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (propertyType == null)
            {
                throw new ArgumentNullException("propertyType");
            }

            if (ownerType == null)
            {
                throw new ArgumentNullException("ownerType");
            }

            // A custom getter or setter makes GetValue and SetValue skip local storage. With a
            // setter, SetValue raises no change notification.
            var dp = new DependencyProperty
            {
                PropertyType = propertyType,
                OwnerType = ownerType,
                Metadata = typeMetadata,
                Name = name,
                GetterHandle = getter,
                SetterHandle = setter
            };

            // Null metadata is replaced with a fresh PropertyMetadata. Supplied metadata is
            // modified in place below, so its DefaultValue also changes for anything else holding
            // the same object.
            if (typeMetadata == null)
            {
                typeMetadata = new PropertyMetadata();
                dp.Metadata = typeMetadata;
            }

            // Value types with no default get their zero value, for example 0f for float or false
            // for bool, so reading an unset value-type property yields that zero.
            // Activator.CreateInstance on a Nullable<T> returns null, so nullable properties keep
            // a null default.
            if (typeMetadata.DefaultValue == null && ReflectionHelper.IsValueType(propertyType))
            {
                typeMetadata.DefaultValue = Activator.CreateInstance(propertyType);
            }

            // Nullable property types are exempt from the default-value type check, matched by
            // type name.
            if (typeMetadata.DefaultValue != null && !propertyType.Name.Contains("Nullable") && !IsValidType(typeMetadata.DefaultValue, propertyType))
            {
                throw new InvalidOperationException("default value isnt't a valid type");
            }

            if (ReflectionHelper.IsValueType(propertyType) && typeMetadata.DefaultValue == null && !ReflectionHelper.IsGenericType(propertyType))
            {
                throw new InvalidOperationException();
            }

            return dp;
        }

        /// <summary>
        /// Determines whether the value is a of the proper type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="propertyType">Type of the property.</param>
        /// <returns>Returns <c>true</c> if the value is a valid type; otherwise <c>false</c>.</returns>
        internal static bool IsValidType(object value, Type propertyType)
        {
            // Null passes for reference types. A non-null value must have a runtime type
            // assignable to the property type, so an instance of a derived class passes for a
            // base-class property.
            if (value == null)
            {
                if (ReflectionHelper.IsValueType(propertyType))
                {
                    if (!ReflectionHelper.IsGenericType(propertyType) || propertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                    {
                        return false;
                    }
                }
            }
            else if (!ReflectionHelper.IsAssignableFrom(propertyType, value.GetType()))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Dependency property arguments.
    /// </summary>
    public struct DependencyPropertyChangedEventArgs
    {
        /// <summary>
        /// The new value.
        /// </summary>
        internal object NewVal;

        /// <summary>
        /// The old value.
        /// </summary>
        internal object OldVal;

        /// <summary>
        /// The property.
        /// </summary>
        internal DependencyProperty Prop;

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public object NewValue
        {
            get
            {
                return this.NewVal;
            }
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        public object OldValue
        {
            get
            {
                return this.OldVal;
            }
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        public DependencyProperty Property
        {
            get
            {
                return this.Prop;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyPropertyChangedEventArgs"/> struct.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="property">The property.</param>
        public DependencyPropertyChangedEventArgs(object newValue, object oldValue, DependencyProperty property)
        {
            // The fields are internal, so handlers that receive the args by ref cannot change them
            // from outside this assembly.
            this.NewVal = newValue;
            this.OldVal = oldValue;
            this.Prop = property;
        }
    }
}
