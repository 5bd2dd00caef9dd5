/*
 * Checks curve sampling with and without the sample cache, a round trip of math types through the
 * BinaryWriter and BinaryReader extensions, and the stride-based buffer accessors. The binary test
 * writes every value into one byte array and then reads them back in the same order, so the write
 * and read sequences must stay in step.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WaveEngine.Common;
using WaveEngine.Common.Curves;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;
using Xunit;

namespace WaveEngine.Tests.Common
{
    /// <summary>
    /// The curves, the binary layout the exporter writes and the engine reads, and the buffer
    /// accessor the exporter reads vertex data through.
    /// </summary>
    public class CurvesAndBinaryTests
    {
        [Fact]
        public void CurvesInterpolateBetweenKeysAndHoldTheEndValues()
        {
            var curve = new FloatCurve { IsCached = false };
            curve.AddKey(0.5f, 10);

            // Keys 0 -> 0, 0.5 -> 10, 1 -> 0; outside [0, 1] the end values hold.
            Assert.Equal(5f, curve.GetValue(0.25f), 4);
            Assert.Equal(10f, curve.GetValue(0.5f), 4);
            Assert.Equal(5f, curve.GetValue(0.75f), 4);
            Assert.Equal(0f, curve.GetValue(-1f), 4);
            Assert.Equal(0f, curve.GetValue(2f), 4);

            var colors = new ColorCurve();
            colors.AddKey(0, Color.Black);
            colors.AddKey(1, Color.White);
            // Caching is turned off only after the keys are added, so the lookup below
            // interpolates directly.
            colors.IsCached = false;
            Color gray = colors.GetValue(0.5f);
            // Halfway between 0 and 255 comes out as 127 or 128, so either is accepted, and R
            // equal to B checks that the channels move together.
            Assert.InRange(gray.R, 127, 128);
            Assert.Equal(gray.R, gray.B);
        }

        [Fact]
        public void ACachedCurveSamplesItsKeyRangeAndRefreshesWhenAKeyIsAdded()
        {
            // Keys 0 -> 0, 1 -> 0, 2 -> 4 sampled five times over [0, 2]: 0, 0, 0, 2, 4.
            var curve = new FloatCurve(0) { CacheSize = 5 };
            curve.AddKey(2, 4);
            Assert.Equal(2f, curve.GetValue(1.5f), 4);
            // Position 5 lies past the last key, so the last sample, 4, is returned.
            Assert.Equal(4f, curve.GetValue(5f), 4);

            // The new key makes the cache dirty: five samples over [0, 4] are 0, 0, 4, 2, 0, and
            // a position between samples reads the sample below it.
            curve.AddKey(4, 0);
            Assert.Equal(4f, curve.GetValue(2f), 4);
            // The samples fall at 0, 1, 2, 3 and 4, so 1.5 reads the sample at 1, which is 0,
            // rather than interpolating to 2.
            Assert.Equal(0f, curve.GetValue(1.5f), 4);
        }

        [Fact]
        public void MathTypesWrittenByTheWriterAreReadBackByTheReader()
        {
            var matrix = new Matrix(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16);
            var rotation = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
            byte[] data;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(matrix);
                writer.Write(rotation);
                writer.Write(new Vector2(1, 2));
                writer.Write(new Vector3(3, 4, 5));
                writer.Write(new Vector4(6, 7, 8, 9));
                // In the nullable bounding box layout, a bool flag comes first, followed by the
                // minimum and maximum corners only when the flag is true.
                writer.Write(false);
                writer.Write(true);
                writer.Write(new Vector3(-1, -1, -1));
                writer.Write(new Vector3(1, 1, 1));
                writer.Flush();
                data = stream.ToArray();
            }

            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                Assert.Equal(matrix, reader.ReadMatrix());
                Assert.Equal(rotation, reader.ReadQuaternion());
                Assert.Equal(new Vector2(1, 2), reader.ReadVector2());
                Assert.Equal(new Vector3(3, 4, 5), reader.ReadVector3());
                Assert.Equal(new Vector4(6, 7, 8, 9), reader.ReadVector4());
                Assert.Null(reader.ReadNullableBoundingBox());
                Assert.Equal(new BoundingBox(-Vector3.One, Vector3.One), reader.ReadNullableBoundingBox());

                // The bulk path of the animation reader: a matrix at an offset of a byte block.
                Matrix fromBlock = default(Matrix);
                // The matrix was written first, so it starts at offset 0 of the array.
                reader.ReadMatrix(data, 0, ref fromBlock);
                Assert.Equal(matrix, fromBlock);
                // M44 holding 16, the last value passed in, shows the sixteen floats are read back
                // in the order they were written.
                Assert.Equal(16f, fromBlock.M44);
            }
        }

        [Fact]
        public void BufferAccessorsReadInterleavedVerticesByStride()
        {
            // Two vertices of position (3 floats) + color (4 floats): a stride of 28 bytes.
            float[] vertices = { 1, 2, 3, 1, 0, 0, 1, 4, 5, 6, 0, 1, 0, 0.5f };
            // The array is pinned so the address handed to the accessors stays fixed, and it is
            // freed in the finally block.
            GCHandle handle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            try
            {
                IntPtr pointer = handle.AddrOfPinnedObject();
                var positions = new BufferAccessorVector3(pointer, 2, 28);
                var colors = new BufferAccessorColor(pointer + 12, 2, 28);

                // Vertex 1 starts at byte 28, which is floats 7 to 9: 4, 5 and 6.
                Assert.Equal(new Vector3(4, 5, 6), positions[1]);
                // Offset 4 is the second float of vertex 0, the Y of its position.
                Assert.Equal(2f, new BufferAccessorFloat(pointer + 4, 2, 28)[0]);
                // The colours start 12 bytes in: vertex 0's colour is 1, 0, 0, 1, and vertex 1's
                // colour, at byte 40, is 0, 1, 0, 0.5.
                Assert.Equal(Color.Red, colors[0]);
                var green = new Vector4(0, 1, 0, 0.5f);
                Assert.Equal(Color.FromVector4(ref green), colors[1]);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
