using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Marks the string property that names an item in a list shown by the property editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NameKey : Attribute
    {
    }
}
