namespace WaveEditor.Core.Services.Interfaces
{
    /// <summary>
    /// Marks a class as a message that the editor's <see cref="MessengerService"/> carries.
    /// </summary>
    public interface IMessage
    {
    }
}
