/*
 * Message that carries an animation clip model as its only payload.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEditor.GTKUtils.Messages
{
    public class AnimationMessage : IMessage
    {
        public AnimationClipModel Animation { get; set; }
    }
}
