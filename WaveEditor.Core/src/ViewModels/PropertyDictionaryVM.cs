using WaveEditor.Core.Shared.Helpers;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// A property that holds a dictionary; the property panel builds its editor from the key and
    /// value types.
    /// </summary>
    public class PropertyDictionaryVM : PropertyVM
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDictionaryVM"/> class.
        /// </summary>
        /// <param name="model">The member.</param>
        /// <param name="container">The container whose instance holds the member.</param>
        public PropertyDictionaryVM(IValueMember model, IPropertyContainer container)
            : base(model, container)
        {
        }
    }
}
