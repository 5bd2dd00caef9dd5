/*
 * Base keyframe holding only a float Frame number; typed values come from KeyFrame<T>.
 */
namespace WaveEditor.GTK.Controls.Models
{
    public class KeyFrame
    {
        public float Frame { get; set; }
    }
}
