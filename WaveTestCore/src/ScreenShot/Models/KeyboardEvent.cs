/*
 * One recorded key change, with the key and its state held as strings.
 */
namespace ScreenShot.Models
{
    public class KeyboardEvent : IInputEvent
    {
        public string Key { get; set; }
        public string State { get; set; }
    }
}
