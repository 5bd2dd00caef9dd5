/*
 * Input captured for one timeline step. The lists start empty rather than null, so callers can
 * read them without null checks.
 */
using System.Collections.Generic;
using WaveTestCore.Model.Events;

namespace ScreenShot.Models.States
{
    public class InputState : IState
    {
        public List<KeyboardEvent> KeyboardEvents { get; set; } = new List<KeyboardEvent>();
        public List<MouseEvent> MouseEvents { get; set; } = new List<MouseEvent>();
        public MousePositionEvent MousePositionEvent { get; set; } = new MousePositionEvent();
    }
}
