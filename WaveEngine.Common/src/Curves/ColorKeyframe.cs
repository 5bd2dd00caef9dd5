using System.Runtime.CompilerServices;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;

namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <see cref="Color"/> keyframe.
    /// </summary>
    public class ColorKeyframe : CurveKeyframe<Color>
    {
    }
}
