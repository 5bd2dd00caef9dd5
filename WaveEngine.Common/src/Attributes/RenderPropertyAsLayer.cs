using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a layer selector in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsLayer : RenderProperty
    {
    }
}
