/*
 * Declares a parameterless marker attribute that can be applied only to classes.
 */
using System;

namespace WaveEngine.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AllowMultipleInstances : Attribute
    {
        public AllowMultipleInstances()
        {
        }
    }
}
