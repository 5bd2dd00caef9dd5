using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as an animation list in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsAnimationList : RenderProperty
    {
    }
}
