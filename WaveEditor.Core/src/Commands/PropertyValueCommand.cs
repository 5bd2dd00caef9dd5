using System.Collections.Generic;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Commands
{
    /// <summary>
    /// Command to allow Undo/Redo for Property value changes
    /// </summary>
    public class PropertyValueCommand : BaseCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueCommand"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public PropertyValueCommand(PropertyVM property, object oldValue, object newValue)
            : base(null)
        {
            // A single change is stored as a one-item list so Redo and Undo handle it the same way
            // as the multi-property constructor.
            this.param = new List<PropertyValueInfo>
            {
                new PropertyValueInfo
                {
                    // Undo sends OldValue and Redo sends NewValue; swapping them inverts the
                    // command.
                    OldValue = oldValue,
                    NewValue = newValue,
                    Property = property,
                },
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueCommand"/> class.
        /// </summary>
        /// <param name="properties">The changed properties</param>
        public PropertyValueCommand(List<PropertyValueInfo> properties)
            : base(properties)
        {
        }

        /// <summary>
        /// Redo the command
        /// </summary>
        public override void Redo()
        {
            // Any other param type makes Redo a silent no-op, with nothing logged.
            if (this.param is List<PropertyValueInfo>)
            {
                foreach (var propertyValueInfo in this.param as List<PropertyValueInfo>)
                {
                    // One message is sent per property in list order, so later entries for the
                    // same property win.
                    PropertyValueMessage message = new PropertyValueMessage(propertyValueInfo.Property, propertyValueInfo.NewValue);
                    WaveEditorServices.MessengerService.Send<PropertyValueMessage>(message);
                }
            }
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        public override void Undo()
        {
            // Replays in the same forward order as Redo, so with duplicate properties the first
            // entry's OldValue is not the one that sticks.
            if (this.param is List<PropertyValueInfo>)
            {
                foreach (var propertyValueInfo in this.param as List<PropertyValueInfo>)
                {
                    PropertyValueMessage message = new PropertyValueMessage(propertyValueInfo.Property, propertyValueInfo.OldValue);
                    WaveEditorServices.MessengerService.Send<PropertyValueMessage>(message);
                }
            }
        }

        /// <summary>
        /// Class to store the changed property info
        /// </summary>
        public class PropertyValueInfo
        {
            /// <summary>
            /// Property View model
            /// </summary>
            public PropertyVM Property;

            /// <summary>
            /// The old value
            /// </summary>
            public object OldValue;

            /// <summary>
            /// The new value
            /// </summary>
            public object NewValue;
        }
    }
}
