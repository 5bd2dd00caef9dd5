/*
 * Screenshot record attached to a timeline step, carrying only a numeric Id.
 */
namespace ScreenShot.Models.States
{
    public class ScreenshotState : IState
    {
        public long Id { get; set; }
    }
}
