using System;
using System.Collections.Concurrent;
using System.Reflection;
using WaveEngine.Common.Helpers;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// A property updater.
    /// </summary>
    public class PropertyUpdater
    {
        #region Entry structure

        /// <summary>
        /// A collection of <see cref="PropertyUpdater"/> for a given type.
        /// </summary>
        private class UpdatersByTypeCache
        {
            /// <summary>
            /// Gets the type.
            /// </summary>
            /// <value>The type.</value>
            public Type Type { get; private set; }

            /// <summary>
            /// Gets the updaters.
            /// </summary>
            /// <value>The updaters.</value>
            public ConcurrentDictionary<string, PropertyUpdater> Updaters { get; private set; } = new ConcurrentDictionary<string, PropertyUpdater>();

            /// <summary>
            /// Initializes a new instance of the <see cref="UpdatersByTypeCache" /> class.
            /// </summary>
            /// <param name="type">The type.</param>
            public UpdatersByTypeCache(Type type)
            {
                // The type is fixed at construction and is the type searched for property lookups.
                this.Type = type;
            }

            /// <summary>
            /// Gets the property updater given its name.
            /// </summary>
            /// <param name="propertyName">Name of the property.</param>
            /// <returns>The property updater of <c>null</c></returns>
            public PropertyUpdater GetPropertyUpdater(string propertyName)
            {
                // A miss re-runs reflection on every call: failed lookups are not cached.
                PropertyUpdater updater = null;
                if (!this.Updaters.TryGetValue(propertyName, out updater))
                {
                    // GetProperty with only a name matches public properties and throws
                    // AmbiguousMatchException if more than one matches.
                    PropertyInfo propertyInfo = this.Type.GetProperty(propertyName);
                    if (propertyInfo != null)
                    {
                        var getter = propertyInfo.GetValueGetter();
                        var setter = propertyInfo.GetValueSetter();
                        // Only properties that have both a getter and a setter get an updater;
                        // read-only or write-only ones return null.
                        if (getter != null && setter != null)
                        {
                            updater = new PropertyUpdater(this.Type, propertyName)
                            {
                                getter = getter,
                                setter = setter
                            };
                            // Concurrent callers may each build an updater for the same name; the
                            // indexer keeps the last one, and both are equivalent.
                            this.Updaters[propertyName] = updater;
                        }
                    }
                }

                return updater;
            }

            /// <summary>
            /// Gets the updaters for the given type.
            /// </summary>
            /// <param name="type">The type.</param>
            /// <returns>The <see cref="UpdatersByTypeCache"/> for the given <paramref name="type"/>.</returns>
            public static UpdatersByTypeCache Get(Type type)
            {
                UpdatersByTypeCache updaterCache;
                // The check and the insert are separate steps, so two threads can each create a
                // cache for the same type; the last one written wins, and either works.
                if (!Types.TryGetValue(type, out updaterCache))
                {
                    updaterCache = new UpdatersByTypeCache(type);
                    Types[type] = updaterCache;
                }

                return updaterCache;
            }

            /// <summary>
            /// Gets the updaters by type.
            /// </summary>
            /// <value>The updaters by type.</value>
            public static ConcurrentDictionary<Type, UpdatersByTypeCache> Types { get; private set; } = new ConcurrentDictionary<Type, UpdatersByTypeCache>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the reflected type.
        /// </summary>
        /// <value>The reflected type.</value>
        public Type Type { get; private set; }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; private set; }

        #endregion

        #region Internal Fields

        /// <summary>
        /// The getter
        /// </summary>
        protected Func<object, object> getter;

        /// <summary>
        /// The setter
        /// </summary>
        protected Action<object, object> setter;

        #endregion

        #region Internal Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyUpdater" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the property.</param>
        internal PropertyUpdater(Type type, string propertyName)
        {
            // Getter and setter are set afterwards by the cache's object initializer, so an
            // instance built any other way has null delegates.
            Type = type;
            PropertyName = propertyName;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the value for the given <paramref name="instance"/>.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The property value.</returns>
        public object GetValue(object instance)
        {
            return this.getter(instance);
        }

        /// <summary>
        /// Sets the value for the given <paramref name="instance"/>.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="newValue">The new value.</param>
        public void SetValue(object instance, object newValue)
        {
            this.setter(instance, newValue);
        }

        /// <summary>
        /// Gets the value for the given <paramref name="instance"/>.
        /// </summary>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <returns> The property value.</returns>
        public T GetValue<T>(object instance)
        {
            // An unboxing cast, so T must be the property's exact value type or a matching
            // reference type, otherwise InvalidCastException.
            return (T)this.getter(instance);
        }

        /// <summary>
        /// Sets the value for the given <paramref name="instance"/>.
        /// </summary>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="newValue">The new value.</param>
        public void SetValue<T>(object instance, T newValue)
        {
            this.setter(instance, newValue);
        }

        #region Static Methods

        /// <summary>
        /// Gets the property updater for the given name on the given type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The <see cref="PropertyUpdater"/> for the given <paramref name="type"/> and <paramref name="propertyName"/>; or <c>null</c> if not found.</returns>
        public static PropertyUpdater GetPropertyUpdater(Type type, string propertyName)
        {
            // Returns null when the property is missing or lacks a getter or a setter.
            return UpdatersByTypeCache.Get(type).GetPropertyUpdater(propertyName);
        }
        #endregion
        #endregion

    }
}
