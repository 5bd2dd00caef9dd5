/*
 * Holds a property view model, its old and new values, and a container.
 */
namespace WaveEditor.GTKUtils.Widgets
{
    using WaveEditor.Core.ViewModels;

    public class PropertyChangedHandler
    {
        public PropertyVM Property;
        public object OldValue;
        public object NewValue;
        public object Container;
    }
}
