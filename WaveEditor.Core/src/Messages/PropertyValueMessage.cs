/*
 * Message pairing a property view model with its new value, typed as object so a value of any
 * property type fits.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Messages
{
    public class PropertyValueMessage : IMessage
    {
        public PropertyVM Property;

        public object NewValue;

        public PropertyValueMessage(PropertyVM property, object newValue)
        {
            this.NewValue = newValue;
            this.Property = property;
        }
    }
}
