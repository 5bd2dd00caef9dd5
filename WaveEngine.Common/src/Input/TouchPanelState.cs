using System.Collections;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Input
{
    /// <summary>
    /// The touches of the touch panel. Every change builds a new array, so a copy of the state
    /// keeps the touches it had when it was copied, and two frames can be compared.
    /// </summary>
    public struct TouchPanelState : IEnumerable<TouchLocation>
    {
        /// <summary>
        /// Whether a touch panel is connected.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// The touches; null while there has been none.
        /// </summary>
        private TouchLocation[] touches;

        /// <summary>
        /// Gets the number of touches.
        /// </summary>
        public int Count
        {
            get
            {
                return this.touches == null ? 0 : this.touches.Length;
            }
        }

        /// <summary>
        /// Determines whether there is a touch with the specified identifier.
        /// </summary>
        /// <param name="id">The touch identifier.</param>
        /// <returns><c>true</c> if the touch exists; otherwise, <c>false</c>.</returns>
        public bool Contains(int id)
        {
            return this.IndexOf(id) >= 0;
        }

        /// <summary>
        /// Adds a touch, or moves it if a touch with that identifier exists.
        /// </summary>
        /// <param name="id">The touch identifier.</param>
        /// <param name="x">The horizontal position.</param>
        /// <param name="y">The vertical position.</param>
        public void AddTouchLocation(int id, float x, float y)
        {
            int index = this.IndexOf(id);
            TouchLocation[] newTouches;

            if (index >= 0)
            {
                newTouches = (TouchLocation[])this.touches.Clone();
                newTouches[index].Position = new Vector2(x, y);

                // A touch lifted and put down again before the next Update starts anew.
                newTouches[index].State = newTouches[index].State == TouchLocationState.Release ? TouchLocationState.Pressed : TouchLocationState.Moved;
            }
            else
            {
                int count = this.Count;
                newTouches = new TouchLocation[count + 1];
                if (count > 0)
                {
                    this.touches.CopyTo(newTouches, 0);
                }

                newTouches[count] = new TouchLocation()
                {
                    Id = id,
                    Position = new Vector2(x, y),
                    State = TouchLocationState.Pressed,
                };
            }

            this.touches = newTouches;
        }

        /// <summary>
        /// Marks a touch as released. It is dropped by the next <see cref="Update"/>.
        /// </summary>
        /// <param name="id">The touch identifier.</param>
        public void RemoveTouchLocation(int id)
        {
            int index = this.IndexOf(id);
            if (index < 0)
            {
                return;
            }

            TouchLocation[] newTouches = (TouchLocation[])this.touches.Clone();
            newTouches[index].State = TouchLocationState.Release;
            this.touches = newTouches;
        }

        /// <summary>
        /// Starts a new frame: drops the touches that were released.
        /// </summary>
        public void Update()
        {
            if (this.touches == null)
            {
                return;
            }

            List<TouchLocation> remaining = new List<TouchLocation>(this.touches.Length);
            for (int i = 0; i < this.touches.Length; i++)
            {
                if (this.touches[i].State != TouchLocationState.Release)
                {
                    remaining.Add(this.touches[i]);
                }
            }

            this.touches = remaining.ToArray();
        }

        /// <summary>
        /// Returns an enumerator over the touches.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<TouchLocation> GetEnumerator()
        {
            IEnumerable<TouchLocation> items = this.touches ?? new TouchLocation[0];
            return items.GetEnumerator();
        }

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private int IndexOf(int id)
        {
            if (this.touches != null)
            {
                for (int i = 0; i < this.touches.Length; i++)
                {
                    if (this.touches[i].Id == id)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
    }
}
