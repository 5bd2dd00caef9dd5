using System.IO;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Animation;
using Xunit;

namespace WaveEngine.Tests.Framework
{
    /// <summary>
    /// Animation curves evaluated between their keyframes through the evaluators that the
    /// curves take from the evaluator factory.
    /// </summary>
    public class AnimationCurveTests
    {
        [Fact]
        public void AFloatCurveInterpolatesBetweenKeysAndWrapsPastTheLastOne()
        {
            var curve = new AnimationCurveFloat
            {
                Duration = 2,
                KeyCount = 2,
                Keyframes = new[]
                {
                    new AnimationKeyframe<float> { Time = 0, Value = 0 },
                    new AnimationKeyframe<float> { Time = 1, Value = 10 },
                },
            };

            float value = 0;
            curve.GetValue(0.25f, ref value);
            Assert.Equal(2.5f, value);

            curve.GetValue(1f, ref value);
            Assert.Equal(10f, value);

            // Past the last key the curve runs back to the first one over the rest of Duration.
            curve.GetValue(1.5f, ref value);
            Assert.Equal(5f, value);
        }

        [Fact]
        public void AQuaternionCurveSurvivesWriteAndReadAndTurnsHalfWay()
        {
            var start = Quaternion.Identity;
            var end = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            var curve = new AnimationCurveQuaternion
            {
                Duration = 1,
                KeyCount = 2,
                Keyframes = new[]
                {
                    new AnimationKeyframe<Quaternion> { Time = 0, Value = start },
                    new AnimationKeyframe<Quaternion> { Time = 1, Value = end },
                },
            };

            AnimationCurve<Quaternion> read;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                {
                    curve.Write(writer);
                }

                stream.Position = 0;
                using (var reader = new BinaryReader(stream))
                {
                    read = AnimationCurve<Quaternion>.Read(reader);
                }
            }

            Assert.Equal(2, read.KeyCount);
            Assert.Equal(end, read.Keyframes[1].Value);

            // Halfway through a quarter turn about Y is an eighth of a turn.
            Quaternion half = Quaternion.Identity;
            read.GetValue(0.5f, ref half);
            var expected = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver4);
            Assert.Equal(expected.Y, half.Y, 4);
            Assert.Equal(expected.W, half.W, 4);
        }
    }
}
