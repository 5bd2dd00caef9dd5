using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a nested object in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsObject : RenderProperty
    {
    }
}
