using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Adding the component changes its entity's model: the editor rebuilds the entity and
    /// refreshes the viewport
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RefreshEntityRequired : Attribute
    {
    }
}
