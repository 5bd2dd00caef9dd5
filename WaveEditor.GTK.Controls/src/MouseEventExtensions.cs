/*
 * Boolean helpers that say whether a GDK button event, or a raw button number, is the left, right
 * or wheel button.
 */
using Gdk;

namespace WaveEditor.GTK.Controls
{
    public static class MouseEventExtensions
    {
        /// <summary>
        /// Each EventButton overload passes the event's Button number to the matching uint
        /// overload, so each test is written only once.
        /// </summary>
        public static bool IsRightButton(this EventButton @event)
        {
            return IsRightButton(@event.Button);
        }

        public static bool IsLeftButton(this EventButton @event)
        {
            return IsLeftButton(@event.Button);
        }

        public static bool IsWheelButton(this EventButton @event)
        {
            return IsWheelButton(@event.Button);
        }

        public static bool IsRightButton(this uint eventNumber)
        {
            return eventNumber == 3;
        }

        public static bool IsLeftButton(this uint eventNumber)
        {
            return eventNumber == 1;
        }

        public static bool IsWheelButton(this uint eventNumber)
        {
            return eventNumber == 2;
        }
    }
}
