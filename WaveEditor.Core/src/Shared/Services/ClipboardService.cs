/*
 * Holds one clipboard value together with whether it came from a cut or a copy; each Copy or Cut
 * replaces both, and Clear, also run by the constructor, resets to null with action NONE. IsEmpty
 * tests only the value, so copying null gives IsEmpty true while Action still reads COPY.
 */
using System;
using WaveEditor.Core.ViewModels;

namespace WaveEditor.Core.Shared.Services
{
    public class ClipboardService
    {
        public enum ActionType
        {
            CUT, COPY, NONE
        }

        private object value;
        public object Value
        {
            get { return value; }
        }

        private ActionType action;
        public ActionType Action
        {
            get { return action; }
        }

        public bool IsEmpty
        {
            get
            {
                if (this.value == null)
                    return true;

                return false;
            }
        }

        public ClipboardService()
        {
            this.Clear();
        }

        public void Copy(object value)
        {
            this.value = value;
            this.action = ActionType.COPY;
        }

        public void Cut(object value)
        {
            this.value = value;
            this.action = ActionType.CUT;
        }

        public void Clear()
        {
            this.value = null;
            this.action = ActionType.NONE;
        }
    }
}
