/*
 * Message carrying an entity path and a JSON string for the entity, both stored as given.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RecreateEntityMessage : IMessage
    {
        public string EntityPath;
        public string JsonEntity;

        public RecreateEntityMessage(string entityPath, string jsonEntity)
        {
            this.EntityPath = entityPath;
            this.JsonEntity = jsonEntity;
        }
    }
}
