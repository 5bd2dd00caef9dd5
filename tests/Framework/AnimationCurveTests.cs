/*
 * Checks the float and quaternion animation curves. The tests cover linear interpolation between
 * keys, wrapping past the last key, a binary write and read round trip, a pair of identical keys,
 * and the additive blend offered by the curve's evaluator. GetValue writes its result into the
 * variable passed by ref.
 */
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
            // Duration is 2 while the last key sits at 1, which leaves a wrap segment from time 1
            // to 2 that leads back to the first key.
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
            // 0.25 is a quarter of the way from key 0 (value 0) to key 1 (value 10), so 0 + 0.25 ×
            // 10 = 2.5.
            curve.GetValue(0.25f, ref value);
            Assert.Equal(2.5f, value);

            curve.GetValue(1f, ref value);
            Assert.Equal(10f, value);

            // Past the last key the curve runs back to the first one over the rest of Duration.
            curve.GetValue(1.5f, ref value);
            // 1.5 is halfway through the wrap segment from 1 to 2, running from 10 back to 0, so
            // the value is 5.
            Assert.Equal(5f, value);
        }

        [Fact]
        public void AQuaternionCurveSurvivesWriteAndReadAndTurnsHalfWay()
        {
            var start = Quaternion.Identity;
            // A quarter turn about Y: (0, sin π/4, 0, cos π/4).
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
                // leaveOpen is true, so disposing the writer leaves the MemoryStream usable for
                // rewinding and reading.
                using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                {
                    curve.Write(writer);
                }

                stream.Position = 0;
                using (var reader = new BinaryReader(stream))
                {
                    // Read is the static method of the generic base class; the test checks keys
                    // and values only, not which curve type comes back.
                    read = AnimationCurve<Quaternion>.Read(reader);
                }
            }

            Assert.Equal(2, read.KeyCount);
            Assert.Equal(end, read.Keyframes[1].Value);

            // Halfway through a quarter turn about Y is an eighth of a turn.
            Quaternion half = Quaternion.Identity;
            read.GetValue(0.5f, ref half);
            var expected = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver4);
            // Only Y and W are compared, to four places. An eighth turn about Y has X and Z of
            // zero, with Y = sin π/8 ≈ 0.3827 and W = cos π/8 ≈ 0.9239.
            Assert.Equal(expected.Y, half.Y, 4);
            Assert.Equal(expected.W, half.W, 4);
        }

        [Fact]
        public void AQuaternionCurveBetweenTwoEqualKeysKeepsThatRotation()
        {
            // Both keys hold the identity, so the angle between them is zero; the result must
            // still come out exactly as the identity.
            var curve = new AnimationCurveQuaternion
            {
                Duration = 1,
                KeyCount = 2,
                Keyframes = new[]
                {
                    new AnimationKeyframe<Quaternion> { Time = 0, Value = Quaternion.Identity },
                    new AnimationKeyframe<Quaternion> { Time = 1, Value = Quaternion.Identity },
                },
            };

            Quaternion value = Quaternion.Identity;
            curve.GetValue(0.5f, ref value);
            Assert.Equal(Quaternion.Identity, value);
        }

        [Fact]
        public void AnAdditiveQuaternionBlendTurnsByTheWeightedPartOfTheClip()
        {
            var curve = new AnimationCurveQuaternion();
            // The evaluator works on object references, so the quaternions are boxed here and
            // unboxed when checked.
            object quarter = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);

            // Half the weight of a quarter turn added to no turn is an eighth of a turn.
            object current = Quaternion.Identity;
            object result = null;
            curve.Evaluator.Add(ref current, ref quarter, 0.5f, ref result);
            var eighth = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver4);
            Assert.Equal(eighth.Y, ((Quaternion)result).Y, 4);
            Assert.Equal(eighth.W, ((Quaternion)result).W, 4);

            // A whole quarter turn added to a quarter turn is a half turn.
            current = quarter;
            curve.Evaluator.Add(ref current, ref quarter, 1f, ref result);
            // A half turn about Y is (0, sin π/2, 0, cos π/2) = (0, 1, 0, 0).
            Assert.Equal(1f, ((Quaternion)result).Y, 4);
            Assert.Equal(0f, ((Quaternion)result).W, 4);
        }
    }
}
