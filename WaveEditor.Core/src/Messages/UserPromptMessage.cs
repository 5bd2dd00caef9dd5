/*
 * Messenger message asking the user interface to show a prompt with a title, body text and a kind
 * of Info, Warning, Question or Error; UserPreferencesService sends a Warning one when it rejects
 * a camera plane value.
 */
using System;
using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages
{
    public class UserPromptMessage : IMessage
    {
        public enum MessageType
        {
            Info,
            Warning,
            Question,
            Error
        }

        public string Title;
        public string Message;
        public MessageType Type;

        public UserPromptMessage(string title, string message, MessageType type)
        {
            this.Title = title;
            this.Message = message;
            this.Type = type;
        }
    }
}
