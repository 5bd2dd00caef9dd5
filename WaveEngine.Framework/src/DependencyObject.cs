/*
 * Stores per-instance values for DependencyProperty identifiers and raises change notifications
 * when they are set. SetValue and GetValue either defer to a property's own setter and getter
 * delegates or use a lazily created dictionary, with the metadata default as the fallback on
 * reads. GetAbsoluteValue combines a float value with the same property's absolute value up the
 * ParentDependencyObject chain. The diagnostic switch hooks this instance's PropertyChanged
 * listeners into each declared static property's debugger callback, and unhooks them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.IO;

namespace WaveEngine.Framework
{
    /// <summary>
    /// Implements a object with dependency properties.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public abstract class DependencyObject : SerializableObject
    {
        /// <summary>
        /// The values
        /// </summary>
        private Dictionary<DependencyProperty, object> values;

        /// <summary>
        /// The callbacks
        /// </summary>
        private Dictionary<DependencyProperty, PropertyChangedCallback> callbacks;

        /// <summary>
        /// Handles the <see cref="PropertyChanged" /> event.
        /// </summary>
        public event PropertyChangedCallback PropertyChanged;

        /// <summary>
        /// Gets or sets the parent dependency object.
        /// </summary>
        /// <value>
        /// The parent dependency object.
        /// </value>
        [DontRenderProperty]
        public DependencyObject ParentDependencyObject { get; set; }

        /// <summary>
        /// Gets o sets a value indicating whether should enable diagnostic callbacks
        /// </summary>
        [DontRenderProperty]
        public bool EnableDiagnosticCallback
        {
            get
            {
                return this.enableDiagnosticCallback;
            }

            set
            {
                // Acts only on a change of state, so setting the same value twice neither
                // re-registers the callbacks nor unhooks them.
                if (!this.enableDiagnosticCallback && value)
                {
                    this.EnableDiagnostic();
                }
                else if (this.enableDiagnosticCallback && !value)
                {
                    this.DisableDiagnostic();
                }

                this.enableDiagnosticCallback = value;
            }
        }

        /// <summary>
        /// Sets the value of a dependency property on this instance.
        /// </summary>
        /// <param name="dp"><see cref="DependencyProperty" />  identifier of the property.</param>
        /// <param name="value">The value for the property.</param>
        /// <exception cref="System.InvalidOperationException">This value can't be set</exception>
        public void SetValue(DependencyProperty dp, object value)
        {
            // A null property or a null value is ignored without error, so SetValue can't clear a
            // value; ClearValue does that.
            if (dp != null && value != null)
            {
                // The type check runs before the setter delegate, so a custom setter only receives
                // values that ReflectionHelper.IsAssignableFrom accepts for the registered
                // PropertyType.
                if (DependencyProperty.IsValidType(value, dp.PropertyType))
                {
                    // A property registered with its own setter stores nothing in the dictionary,
                    // and none of the notifications below are raised on this path.
                    if (dp.SetterHandle != null)
                    {
                        dp.SetterHandle(this, value);
                    }
                    else
                    {
                        object oldValue = null;

                        // Created on first store, so objects that never store a value don't
                        // allocate a dictionary.
                        if (this.values == null)
                        {
                            this.values = new Dictionary<DependencyProperty, object>();
                        }

                        // OldValue stays null on the first store, so callbacks can't tell a first
                        // set from a change away from null.
                        if (!this.values.ContainsKey(dp))
                        {
                            this.values.Add(dp, value);
                        }
                        else
                        {
                            oldValue = this.values[dp];
                            this.values[dp] = value;
                        }

                        // Notifications run in a fixed order: metadata callback, debugger
                        // callback, then the PropertyChanged event; each gets its own args struct,
                        // so a callback that changes its args by ref doesn't affect the later
                        // ones.
                        if (dp.Metadata.Callback != null)
                        {
                            var args = new DependencyPropertyChangedEventArgs()
                            {
                                NewVal = value,
                                OldVal = oldValue,
                                Prop = dp
                            };
                            dp.Metadata.Callback(this, ref args);
                        }

                        // Installed by EnableDiagnostic; it forwards the change to the
                        // PropertyChanged listeners of the instance that enabled diagnostics.
                        if (dp.DebuggerCallback != null)
                        {
                            var args = new DependencyPropertyChangedEventArgs()
                            {
                                NewVal = value,
                                OldVal = oldValue,
                                Prop = dp
                            };
                            dp.DebuggerCallback(this, ref args);
                        }

                        if (this.PropertyChanged != null)
                        {
                            var args = new DependencyPropertyChangedEventArgs
                            {
                                NewVal = value,
                                OldVal = oldValue,
                                Prop = dp
                            };

                            this.PropertyChanged(this, ref args);
                        }
                    }                    
                }
                else
                {
                    throw new InvalidOperationException("This value can't be set");
                }
            }
        }

        /// <summary>
        /// Gets the value of a dependency property on this object.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            // Lookup order is the getter delegate, then a stored value, then the metadata default;
            // the result is null when none applies or dp is null.
            object value = null;
            if (dp != null && dp.GetterHandle != null)
            {
                value = dp.GetterHandle(this);
            }
            else if (dp != null && this.values != null && this.values.ContainsKey(dp))
            {
                value = this.values[dp];
            }
            else if (dp != null && dp.Metadata.DefaultValue != null)
            {
                // Register replaces null metadata with a new PropertyMetadata, so Metadata is not
                // null for properties it created.
                value = dp.Metadata.DefaultValue;
            }

            return value;
        }

        /// <summary>
        /// Obtains the absolute value of a property
        /// </summary>
        public T GetAbsoluteValue<T>(DependencyProperty dependencyProperty)
        {
            // The local value comes from GetValue, so it already reflects the getter delegate, a
            // stored value or the default.
            T value = (T)this.GetValue(dependencyProperty);

            // Without a parent, or without parent-listening metadata, the local value is returned
            // unchanged.
            if (this.ParentDependencyObject != null)
            {
                if (dependencyProperty.Metadata is ParentNotificationPropertyMetadata)
                {
                    var metadata = (ParentNotificationPropertyMetadata)dependencyProperty.Metadata;

                    if (metadata.ListenParentNotification)
                    {
                        // This path unboxes to float, so it works only for float properties; any
                        // other T throws InvalidCastException here.
                        float localValue = (float)(object)value;
                        // Recurses up the parent chain, folding in the parent's own ancestors
                        // first; with Multiply, local 0.5, parent 0.8 and grandparent 0.5 give 0.5
                        // × (0.8 × 0.5) = 0.2.
                        float parentValue = (float)(object)this.ParentDependencyObject.GetAbsoluteValue<T>(dependencyProperty);

                        // An operation type not listed below leaves the local value.
                        switch (metadata.OperationType)
                        {
                            case OperationType.Add:
                                value = (T)(object)(localValue + parentValue);
                                break;
                            // Local minus parent: local 0.5 and parent 0.8 give -0.3.
                            case OperationType.Substract:
                                value = (T)(object)(localValue - parentValue);
                                break;
                            case OperationType.Multiply:
                                value = (T)(object)(localValue * parentValue);
                                break;
                            case OperationType.Override:
                                value = (T)(object)parentValue;
                                
                                break;
                            // Keeps the local value only if it differs from the metadata default;
                            // with default 1 and parent 0.4, local 1 gives 0.4 and local 0.7 gives
                            // 0.7.
                            case OperationType.OverrideIfDefault:
                                if (localValue != (float)dependencyProperty.Metadata.DefaultValue)
                                {
                                    value = (T)(object)localValue;
                                }
                                else
                                {
                                    value = (T)(object)parentValue;
                                }                                
                                break;
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Clears a dependency property.
        /// </summary>
        public void ClearValue(DependencyProperty dp)
        {
            // Removes only a stored value and raises no notification; a later GetValue falls back
            // to the getter delegate or the default.
            if (dp != null && this.values != null && this.values.ContainsKey(dp))
            {
                this.values.Remove(dp);
            }
        }

        /// <summary>
        /// Determines whether a dependency property is set on this instance.
        /// </summary>
        public bool IsValueSet(DependencyProperty dp)
        {
            bool value = false;
            if (dp != null && this.values != null)
            {
                // Reflects only values stored through SetValue; a property with a setter delegate
                // never appears as set.
                value = this.values.ContainsKey(dp);
            }

            return value;
        }

        /// <summary>
        /// OnPropertyChanged callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void OnPropertyChanged(object sender, ref DependencyPropertyChangedEventArgs e)
        {
            var allListeners = this.PropertyChanged;
            if (allListeners != null)
            {
                allListeners(sender, ref e);
            }
        }

        #region Diagnostic

        /// <summary>
        /// The enable diagnostic callback
        /// </summary>
        private bool enableDiagnosticCallback;

        /// <summary>
        /// Enables the diagnostic.
        /// </summary>
        private void EnableDiagnostic()
        {
            this.callbacks = this.callbacks ?? new Dictionary<DependencyProperty, PropertyChangedCallback>();

            // DeclaredFields covers only the runtime type's own static DependencyProperty fields,
            // not those declared on base classes.
            FieldInfo[] properties = IntrospectionExtensions.GetTypeInfo(this.GetType()).DeclaredFields.Where(p => p.IsStatic && p.FieldType == typeof(DependencyProperty)).ToArray();

            foreach (var propertyInfo in properties)
            {
                var dependencyProperty = (DependencyProperty)propertyInfo.GetValue(null);

                PropertyChangedCallback callback = new PropertyChangedCallback(this.OnPropertyChanged);
                this.callbacks.Add(dependencyProperty, callback);
                // Assignment replaces any debugger callback on this shared static property, so
                // only the most recently enabled instance is hooked to it.
                dependencyProperty.DebuggerCallback = callback;
            }
        }

        /// <summary>
        /// Disables the diagnostic.
        /// </summary>
        private void DisableDiagnostic()
        {
            if (this.callbacks != null)
            {
                foreach (var keyValuePair in this.callbacks)
                {
                    DependencyProperty property = keyValuePair.Key;
                    // Removing with -= detaches only if this instance's delegate is still the one
                    // installed; a callback installed later by another instance stays.
                    property.DebuggerCallback -= keyValuePair.Value;
                }

                // Cleared so a later EnableDiagnostic can add the same properties again, since Add
                // throws on a key already present.
                this.callbacks.Clear();
            }
        }

        #endregion
    }
}
