using WaveEditor.Core.Services.Interfaces;
using System;

namespace WaveAssetViewer.Viewport.Commands
{
    /// <summary>
    /// Update a property on Viewport.
    /// </summary>
    public class PropertyCommand<T> : IMessage
    {
        /// <summary>
        /// Set only by the constructor, so the command cannot change after creation.
        /// </summary>
        private string propertyName;
        private T value;

        /// <summary>
        /// Reports the generic argument T, not the runtime type of Value.
        /// </summary>
        public Type Type { get { return typeof(T); } }
        public string PropertyName { get { return this.propertyName; } }
        public T Value { get { return this.value; } }
        
        //Initializes a new instance of the class.
        public PropertyCommand(string name, T value)
        {
            this.propertyName = name;
            this.value = value;
        }
    }
}
