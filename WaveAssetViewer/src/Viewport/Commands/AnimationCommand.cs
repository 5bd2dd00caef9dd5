using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Components.Animation;
using WaveEngine.Framework.Animation;

namespace WaveAssetViewer.Viewport.Commands
{
    /// <summary>
    /// Wraps the live animation and reads it at each access. Unlike the 2D command, Frame keeps its
    /// fractional part.
    /// </summary>
    public class AnimationCommand : IMessage
    {
        //gets  frame from animation
        public float Frame { get { return this.animation.Frame; } }

        //gets if playing
        public bool IsPlaying { get { return this.animation.State == AnimationState.Playing; } }
        
        //Animation
        private Animation3D animation;

        //Initializes a new instance of the class.
        public AnimationCommand(Animation3D animation)
        {
            this.animation = animation;
        }
    }
}
