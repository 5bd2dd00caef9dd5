/*
 * Lists camera views: six single directions, twelve two-direction and eight three-direction
 * combinations of Front/Back, Top/Bottom and Left/Right, plus Free.
 */
namespace WaveEditor.Viewport.EditorHelpers.Cameras
{
    public enum CameraView
    {
        Top,
        Bottom,
        Left,
        Right,
        Front,
        Back,
        Front_Left, 
        Front_Right, 
        Front_Top,
        Front_Bottom,
        Back_Top,
        Back_Bottom,
        Back_Left,
        Back_Right,
        Top_Left,
        Top_Right,
        Bottom_Left,
        Bottom_Right,
        Front_Top_Left,     
        Front_Top_Right,
        Front_Bottom_Left,
        Front_Bottom_Right,
        Back_Top_Left,
        Back_Top_Right,
        Back_Bottom_Left,
        Back_Bottom_Right,
        /// <summary>
        /// Free is last, so its implicit value is 26; inserting members earlier renumbers every
        /// later one.
        /// </summary>
        Free
    }
}
