/*
 * An object that takes touches. Contains hit-tests a point, AddTouch passes a touch flagged new or
 * not, and TouchOrder, with its change event, orders touchables.
 */
using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Input
{
    public interface ITouchable
    {
        event EventHandler TouchOrderChanged;

        int TouchOrder { get; }

        bool IsActive { get; }

        bool Contains(Vector2 point);

        void AddTouch(TouchLocation touch, bool isNew);

        void UpdateTouchOrder();

        bool ManualTouchOrder { get; set; }
    }
}
