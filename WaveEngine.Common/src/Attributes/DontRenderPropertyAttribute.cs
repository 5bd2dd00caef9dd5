using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is not visible in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DontRenderPropertyAttribute : Attribute
    {
    }
}
