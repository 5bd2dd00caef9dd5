/*
 * Lists two values, Uniform and Attribute, as a plain enumeration.
 */
using System;
using WaveEngine.Common.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Runtime;

namespace WaveEngine.OpenGL
{
    public enum AttributeType
    {
        Uniform,
        Attribute
    }
}
