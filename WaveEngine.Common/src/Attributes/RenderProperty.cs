/*
 * Marks a property or field for display in the custom property editor and holds its display
 * options in public fields. The converter constructor also checks the given type against
 * IConverter before storing it.
 */
using System;
using WaveEngine.Common.Attributes.Converters;
using WaveEngine.Common.Helpers;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is visible in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderProperty : Attribute
    {
        /// <summary>
        /// The converter constructor sets this only after the IConverter check. The parameterless
        /// constructor leaves it null.
        /// </summary>
        public Type ConverterType;
        public RenderPosition RenderPosition;
        public int Tag;
        public int AttatchToTag;
        public int Mask;
        public object AttachToValue;
        public string Tooltip;
        public string CustomPropertyName;
        public string ShowConditionFunction;

        /// <summary>
        /// Both constructors run this one, so RenderPosition starts at Default unless it is changed
        /// afterwards.
        /// </summary>
        public RenderProperty()
        {
            this.RenderPosition = RenderPosition.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderProperty"/> class with a converter.
        /// </summary>
        public RenderProperty(Type converterType)
            : this()
        {
            // If the helper does not report the type as assignable to IConverter, construction
            // fails with ArgumentException rather than leaving ConverterType null.
            if (ReflectionHelper.IsAssignableFrom(typeof(IConverter), converterType))
            {
                this.ConverterType = converterType;
            }
            else
            {
                throw new ArgumentException("Converter doesn't implement IConverter interface");
            }
        }
    }
}
