namespace ScreenShot.Models
{
    /// <summary>
    /// Marks the input events that a timeline frame records (keys, mouse buttons, mouse position).
    /// </summary>
    public interface IInputEvent
    {
    }
}
