namespace WaveEngine.Common.Input.Mouse
{
    /// <summary>
    /// Unknown is zero, while None means an explicitly hidden cursor.
    /// </summary>
    public enum CursorTypes
    {
        Unknown = 0,
        None = 1,   // invisible
        Arrow = 2,  // standard arrow
        IBeam = 3,  // text i-beam
        Wait = 4,  // hourglass
        Crosshair = 5,  // crosshair
        WaitArrow = 6,  // arrow with hourglass
        Sizing = 7,  // four-pointed arrow pointing north, south, east, and west
        No = 8,  // slashed circle
        Hand = 9, // hand (used for links in a web browser)
    }
}
