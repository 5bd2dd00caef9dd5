namespace WaveEngine.Framework
{
    /// <summary>
    /// Defines a custom properties
    /// </summary>
    public class PropertyMetadata
    {
        /// <summary>
        /// Gets the property default value.
        /// </summary>
        public object DefaultValue { get; internal set; }

        /// <summary>
        /// Gets the callback to invoke when property value change.
        /// </summary>
        internal PropertyChangedCallback Callback { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMetadata"/> class.
        /// </summary>
        public PropertyMetadata()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMetadata"/> class.
        /// </summary>
        /// <param name="defaultValue">The property default value.</param>
        public PropertyMetadata(object defaultValue)
        {
            // No callback is stored, so value changes fire nothing.
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMetadata"/> class.
        /// </summary>
        /// <param name="defaultValue">The property default value.</param>
        /// <param name="callback">Callback to invoke when property value change.</param>
        public PropertyMetadata(object defaultValue, PropertyChangedCallback callback)
        {
            this.DefaultValue = defaultValue;
            this.Callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMetadata"/> class.
        /// </summary>
        /// <param name="callback">Callback to invoke when property value change.</param>
        public PropertyMetadata(PropertyChangedCallback callback)
        {
            // DefaultValue stays null with this overload.
            this.Callback = callback;
        }
    }
}
