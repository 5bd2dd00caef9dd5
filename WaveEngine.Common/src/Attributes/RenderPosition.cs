namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Where the property editor places a property.
    /// </summary>
    public enum RenderPosition
    {
        /// <summary>
        /// In the order of declaration.
        /// </summary>
        Default,

        /// <summary>
        /// Before the other properties.
        /// </summary>
        First,

        /// <summary>
        /// After the other properties.
        /// </summary>
        Last,

        /// <summary>
        /// In the middle area.
        /// </summary>
        Middle,

        /// <summary>
        /// In the bottom area.
        /// </summary>
        Bottom,

        /// <summary>
        /// In the first column.
        /// </summary>
        FirstColumn,

        /// <summary>
        /// In the top area, laid out horizontally.
        /// </summary>
        HorizontalTop,
    }
}
