/*
 * Keyframe whose value is an untyped object, paired with a text Label.
 */
using WaveEngine.Common.Attributes;

namespace WaveEditor.GTK.Controls.Models
{
    public class KeyFrameEvent : KeyFrame<object>
    {
        public string Label { get; set; }
    }
}
