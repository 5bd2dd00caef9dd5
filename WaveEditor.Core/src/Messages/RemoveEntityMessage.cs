/*
 * Message carrying a list of entity path strings; the constructor stores the list reference
 * itself, not a copy.
 */
using System.Collections.Generic;
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class RemoveEntityMessage : IMessage
    {
        public List<string> EntityPaths;

        public RemoveEntityMessage(List<string> paths)
        {
            this.EntityPaths = paths;
        }
    }
}
