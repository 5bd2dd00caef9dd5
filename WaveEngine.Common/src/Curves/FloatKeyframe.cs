namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <see cref="float"/> keyframe.
    /// </summary>
    public class FloatKeyframe : CurveKeyframe<float>
    {
    }
}
