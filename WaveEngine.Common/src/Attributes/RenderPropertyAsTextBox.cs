using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as a multiline text box in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsTextBox : RenderProperty
    {
    }
}
