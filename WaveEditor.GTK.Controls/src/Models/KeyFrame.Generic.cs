/*
 * Keyframe that carries a typed Value along with the inherited Frame.
 */
namespace WaveEditor.GTK.Controls.Models
{
    public class KeyFrame<T> : KeyFrame
    {
        public T Value { get; set; }
    }
}
