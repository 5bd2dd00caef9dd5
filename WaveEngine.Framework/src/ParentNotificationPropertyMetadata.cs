namespace WaveEngine.Framework
{
    /// <summary>
    /// Defines a custom property that listen its parent properties changes.
    /// </summary>
    public class ParentNotificationPropertyMetadata : PropertyMetadata
    {
        /// <summary>
        /// Gets a value indicating whether the property listen its parent property change.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the property listen its parent property change; otherwise, <c>false</c>.
        /// </value>
        public bool ListenParentNotification { get; private set; }

        /// <summary>
        /// Gets the type of the operation that must be taken into account to notify property change in the parent component.
        /// </summary>
        /// <value>
        /// The type of the operation.
        /// </value>
        public OperationType OperationType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentNotificationPropertyMetadata"/> class.
        /// </summary>
        /// <param name="listenParentNotification">Indicates if the property listen its parent property change.</param>
        public ParentNotificationPropertyMetadata(bool listenParentNotification)
            : base()
        {
            // OperationType keeps its default value in this overload.
            this.ListenParentNotification = listenParentNotification;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentNotificationPropertyMetadata"/> class.
        /// </summary>
        /// <param name="listenParentNotification">Indicates if the property listen its parent property change</param>
        /// <param name="operationType">The type of the operation.</param>
        /// <param name="defaultValue">the property default value</param>
        public ParentNotificationPropertyMetadata(bool listenParentNotification, OperationType operationType, object defaultValue)
        {
            // Unlike the other overloads, this sets DefaultValue directly, and no callback is
            // stored.
            this.DefaultValue = defaultValue;
            this.ListenParentNotification = listenParentNotification;
            this.OperationType = operationType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentNotificationPropertyMetadata"/> class.
        /// </summary>
        /// <param name="listenParentNotification">Indicates if the property listen its parent property change</param>
        /// <param name="defaultValue">the property default value</param>
        /// <param name="callback">Callback to invoke when property value change</param>
        public ParentNotificationPropertyMetadata(bool listenParentNotification, object defaultValue, PropertyChangedCallback callback)
            : base(defaultValue, callback)
        {
            // DefaultValue and Callback come from the base constructor; OperationType stays at its
            // default.
            this.ListenParentNotification = listenParentNotification;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentNotificationPropertyMetadata"/> class.
        /// </summary>
        /// <param name="listenParentNotification">Indicates if the property listen its parent property change</param>
        /// <param name="callback">Callback to invoke when property value change</param>
        public ParentNotificationPropertyMetadata(bool listenParentNotification, PropertyChangedCallback callback)
            : base(callback)
        {
            // No default value is given, so DefaultValue stays null.
            this.ListenParentNotification = listenParentNotification;
        }
    }
}
