namespace ScreenShot.Models.States
{
    /// <summary>
    /// Marks the states that a timeline frame holds (its input and its screenshot).
    /// </summary>
    public interface IState
    {
    }
}
