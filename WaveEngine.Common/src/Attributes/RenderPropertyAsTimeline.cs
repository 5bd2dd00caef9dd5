using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a timeline over other float properties in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsTimeline : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsTimeline"/> class.
        /// </summary>
        /// <param name="startMember">The property with the selection start.</param>
        /// <param name="endMember">The property with the selection end.</param>
        /// <param name="framerateMember">The property with the frame rate.</param>
        /// <param name="endFrame">The property with the number of frames.</param>
        /// <param name="snapFrames">if set to <c>true</c> the selection snaps to frames.</param>
        public RenderPropertyAsTimeline(string startMember, string endMember, string framerateMember, string endFrame, bool snapFrames)
        {
            this.StartMember = startMember;
            this.EndMember = endMember;
            this.FramerateMember = framerateMember;
            this.EndFrame = endFrame;
            this.SnapFrames = snapFrames;
        }

        /// <summary>
        /// Gets the property with the selection start.
        /// </summary>
        public string StartMember { get; private set; }

        /// <summary>
        /// Gets the property with the selection end.
        /// </summary>
        public string EndMember { get; private set; }

        /// <summary>
        /// Gets the property with the frame rate.
        /// </summary>
        public string FramerateMember { get; private set; }

        /// <summary>
        /// Gets the property with the number of frames.
        /// </summary>
        public string EndFrame { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the selection snaps to frames.
        /// </summary>
        public bool SnapFrames { get; private set; }
    }
}
