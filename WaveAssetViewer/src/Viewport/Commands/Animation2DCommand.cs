using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Components.Animation;
using WaveEngine.Framework.Animation;

namespace WaveAssetViewer.Viewport.Commands
{
    /// <summary>
    /// Wraps the live animation: Frame and IsPlaying are read at each access, not when the command
    /// is created. Frame is truncated to an int.
    /// </summary>
    public class Animation2DCommand : IMessage
    {
        //gets  frame from animation
        public int Frame { get { return (int) this.animation.Frame; } }

        //gets if playing
        public bool IsPlaying { get { return this.animation.State == AnimationState.Playing; } }
        
        //Animation
        private Animation2D animation;

        //Initializes a new instance of the class.
        public Animation2DCommand(Animation2D animation)
        {
            this.animation = animation;
        }
    }
}
