/*
 * Messenger message carrying a project path string, stored exactly as given with no null or
 * existence check.
 */
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class LoadProjectMessage : IMessage
    {
        public string ProjectPath;
        public LoadProjectMessage(string projectPath)
        {
            this.ProjectPath = projectPath;
        }
    }
}
