using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a profile list in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsProfileList : RenderProperty
    {
    }
}
