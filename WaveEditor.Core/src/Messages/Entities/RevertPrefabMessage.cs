using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Models.Entities;

namespace WaveEditor.Core.Messages.Entities
{
    /// <summary>
    /// Message that a revert has been called.
    /// </summary>
    public class RevertPrefabMessage : IMessage
    {
        /// <summary>
        /// Gets the prefab instance.
        /// </summary>
        /// <value>
        /// The prefab instance.
        /// </value>
        public PrefabInstanceModel PrefabInstance { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RevertPrefabMessage" /> class.
        /// </summary>
        /// <param name="prefabInstance">The prefab instance.</param>
        public RevertPrefabMessage(PrefabInstanceModel prefabInstance)
        {
            this.PrefabInstance = prefabInstance;
        }
    }
}
