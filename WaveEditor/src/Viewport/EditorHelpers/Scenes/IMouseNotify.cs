/*
 * Lets an implementer receive a mouse position with the left button's pressed state.
 */
using WaveEngine.Common.Math;

namespace WaveEditor.Viewport.EditorHelpers.Scenes
{
    public interface IMouseNotify
    {
        void NotifyMouseEvent(Vector2 mousePosition, bool mouseLeftButtonPressed);
    }
}
