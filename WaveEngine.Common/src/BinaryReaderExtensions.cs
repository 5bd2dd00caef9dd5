using System;
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common.Math;

namespace WaveEngine.Common
{
    /// <summary>
    /// Binary Reader Extensions.
    /// </summary>
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Reads a new of type Matrix4x4.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Matrix4x4 readed.</returns>
        public static Matrix ReadMatrix4x4(this BinaryReader reader)
        {
            Matrix res;
            // The 64 bytes are sixteen 4-byte floats in row-major order, M11..M14 first; M23, for
            // example, starts at offset 16 + 8 = 24.
            var data = reader.ReadBytes(16 * 4);
            // BitConverter uses the machine's byte order, so the data is read in the layout of the
            // platform that wrote it.
            res.M11 = BitConverter.ToSingle(data, 0);
            res.M12 = BitConverter.ToSingle(data, 4);
            res.M13 = BitConverter.ToSingle(data, 8);
            res.M14 = BitConverter.ToSingle(data, 12);
            res.M21 = BitConverter.ToSingle(data, 16);
            res.M22 = BitConverter.ToSingle(data, 20);
            res.M23 = BitConverter.ToSingle(data, 24);
            res.M24 = BitConverter.ToSingle(data, 28);
            res.M31 = BitConverter.ToSingle(data, 32);
            res.M32 = BitConverter.ToSingle(data, 36);
            res.M33 = BitConverter.ToSingle(data, 40);
            res.M34 = BitConverter.ToSingle(data, 44);
            res.M41 = BitConverter.ToSingle(data, 48);
            res.M42 = BitConverter.ToSingle(data, 52);
            res.M43 = BitConverter.ToSingle(data, 56);
            res.M44 = BitConverter.ToSingle(data, 60);
            return res;
        }

        /// <summary>
        /// Reads a Matrix4x4 from the current stream 
        /// and advances the current position of the stream by 16 * 4 bytes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="m">Matrix4x4 readed.</param>
        public static void ReadMatrix4x4(this BinaryReader reader, out Matrix m)
        {
            // If the stream has fewer than 64 bytes left, ReadBytes returns a shorter array and a
            // later ToSingle throws, with the stream already advanced past the bytes it did read.
            var data = reader.ReadBytes(16 * 4);
            m.M11 = BitConverter.ToSingle(data, 0);
            m.M12 = BitConverter.ToSingle(data, 4);
            m.M13 = BitConverter.ToSingle(data, 8);
            m.M14 = BitConverter.ToSingle(data, 12);
            m.M21 = BitConverter.ToSingle(data, 16);
            m.M22 = BitConverter.ToSingle(data, 20);
            m.M23 = BitConverter.ToSingle(data, 24);
            m.M24 = BitConverter.ToSingle(data, 28);
            m.M31 = BitConverter.ToSingle(data, 32);
            m.M32 = BitConverter.ToSingle(data, 36);
            m.M33 = BitConverter.ToSingle(data, 40);
            m.M34 = BitConverter.ToSingle(data, 44);
            m.M41 = BitConverter.ToSingle(data, 48);
            m.M42 = BitConverter.ToSingle(data, 52);
            m.M43 = BitConverter.ToSingle(data, 56);
            m.M44 = BitConverter.ToSingle(data, 60);
        }

        /// <summary>
        /// Reads a Matrix4x4 from the data array, starting at the given index.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="data">Source fo the Matrix.</param>
        /// <param name="startIndex">Start index of the data array.</param>
        /// <param name="m">Matrix4x4 readed.</param>
        public static void ReadMatrix4x4(this BinaryReader reader, byte[] data, int startIndex, out Matrix m)
        {
            // Reads straight from the caller's buffer and leaves the reader and its stream
            // untouched; data must hold at least startIndex + 64 bytes, so startIndex 100 needs a
            // length of 164 or more.
            m.M11 = BitConverter.ToSingle(data, startIndex + 0);
            m.M12 = BitConverter.ToSingle(data, startIndex + 4);
            m.M13 = BitConverter.ToSingle(data, startIndex + 8);
            m.M14 = BitConverter.ToSingle(data, startIndex + 12);
            m.M21 = BitConverter.ToSingle(data, startIndex + 16);
            m.M22 = BitConverter.ToSingle(data, startIndex + 20);
            m.M23 = BitConverter.ToSingle(data, startIndex + 24);
            m.M24 = BitConverter.ToSingle(data, startIndex + 28);
            m.M31 = BitConverter.ToSingle(data, startIndex + 32);
            m.M32 = BitConverter.ToSingle(data, startIndex + 36);
            m.M33 = BitConverter.ToSingle(data, startIndex + 40);
            m.M34 = BitConverter.ToSingle(data, startIndex + 44);
            m.M41 = BitConverter.ToSingle(data, startIndex + 48);
            m.M42 = BitConverter.ToSingle(data, startIndex + 52);
            m.M43 = BitConverter.ToSingle(data, startIndex + 56);
            m.M44 = BitConverter.ToSingle(data, startIndex + 60);
        }

        /// <summary>
        /// Reads a new of type Matrix.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Matrix readed.</returns>
        public static Matrix ReadMatrix(this BinaryReader reader)
        {
            return reader.ReadMatrix4x4();
        }

        /// <summary>
        /// Reads a Matrix from the data array, starting at the given index.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="data">Source fo the Matrix.</param>
        /// <param name="startIndex">Start index of the data array.</param>
        /// <param name="m">Matrix readed.</param>
        public static void ReadMatrix(this BinaryReader reader, byte[] data, int startIndex, ref Matrix m)
        {
            reader.ReadMatrix4x4(data, startIndex, out m);
        }

        /// <summary>
        /// Reads a new of type Point.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Point readed.</returns>
        public static Point ReadPoint(this BinaryReader reader)
        {
            Point res;
            // The two values are 32-bit integers, unlike Vector2, which reads the same 8 bytes as
            // floats.
            var data = reader.ReadBytes(2 * 4);
            res.X = BitConverter.ToInt32(data, 0);
            res.Y = BitConverter.ToInt32(data, 4);
            return res;
        }

        /// <summary>
        /// Reads a new of type Vector2.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Vector2 readed.</returns>
        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            Vector2 res;
            var data = reader.ReadBytes(2 * 4);
            res.X = BitConverter.ToSingle(data, 0);
            res.Y = BitConverter.ToSingle(data, 4);
            return res;
        }

        /// <summary>
        /// Reads a Vector2 from the current stream 
        /// and advances the current position of the stream by 2 * 4 bytes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="v">Vector2 readed.</param>
        public static void ReadVector2(this BinaryReader reader, out Vector2 v)
        {
            var data = reader.ReadBytes(2 * 4);
            v.X = BitConverter.ToSingle(data, 0);
            v.Y = BitConverter.ToSingle(data, 4);
        }

        /// <summary>
        /// Reads a new of type Vector3.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Vector3 readed.</returns>
        public static Vector3 ReadVector3(this BinaryReader reader)
        {
            Vector3 res;
            var data = reader.ReadBytes(3 * 4);
            res.X = BitConverter.ToSingle(data, 0);
            res.Y = BitConverter.ToSingle(data, 4);
            res.Z = BitConverter.ToSingle(data, 8);
            return res;
        }

        /// <summary>
        /// Reads a Vector3 from the current stream 
        /// and advances the current position of the stream by 3 * 4 bytes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="v">Vector3 readed.</param>
        public static void ReadVector3(this BinaryReader reader, out Vector3 v)
        {
            var data = reader.ReadBytes(3 * 4);
            v.X = BitConverter.ToSingle(data, 0);
            v.Y = BitConverter.ToSingle(data, 4);
            v.Z = BitConverter.ToSingle(data, 8);
        }

        /// <summary>
        /// Reads a new of type Vector4.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Vector4 readed.</returns>
        public static Vector4 ReadVector4(this BinaryReader reader)
        {
            Vector4 res;
            var data = reader.ReadBytes(4 * 4);
            res.X = BitConverter.ToSingle(data, 0);
            res.Y = BitConverter.ToSingle(data, 4);
            res.Z = BitConverter.ToSingle(data, 8);
            res.W = BitConverter.ToSingle(data, 12);
            return res;
        }

        /// <summary>
        /// Reads a Vector4 from the current stream 
        /// and advances the current position of the stream by 4 * 4 bytes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="v">Vector4 readed.</param>
        public static void ReadVector4(this BinaryReader reader, out Vector4 v)
        {
            var data = reader.ReadBytes(4 * 4);
            v.X = BitConverter.ToSingle(data, 0);
            v.Y = BitConverter.ToSingle(data, 4);
            v.Z = BitConverter.ToSingle(data, 8);
            v.W = BitConverter.ToSingle(data, 12);
        }

        /// <summary>
        /// Reads a new of type Quaternion.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Quaternion readed.</returns>
        public static Quaternion ReadQuaternion(this BinaryReader reader)
        {
            Quaternion res;
            // Components are stored in X, Y, Z, W order, so W, the scalar part, comes last at
            // offset 12.
            var data = reader.ReadBytes(4 * 4);
            res.X = BitConverter.ToSingle(data, 0);
            res.Y = BitConverter.ToSingle(data, 4);
            res.Z = BitConverter.ToSingle(data, 8);
            res.W = BitConverter.ToSingle(data, 12);
            return res;
        }

        /// <summary>
        /// Reads a Quaternion from the current stream 
        /// and advances the current position of the stream by 4 * 4 bytes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <param name="q">Quaternion readed.</param>
        public static void ReadQuaternion(this BinaryReader reader, out Quaternion q)
        {
            var data = reader.ReadBytes(4 * 4);
            q.X = BitConverter.ToSingle(data, 0);
            q.Y = BitConverter.ToSingle(data, 4);
            q.Z = BitConverter.ToSingle(data, 8);
            q.W = BitConverter.ToSingle(data, 12);
        }

        /// <summary>
        /// Reads a new of type Rectangle.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Rectangle readed.</returns>
        public static Rectangle ReadRectangle(this BinaryReader reader)
        {
            Rectangle res;
            // Four 32-bit integers in the order X, Y, Width, Height; RectangleF has the same
            // layout with floats instead.
            var data = reader.ReadBytes(4 * 4);
            res.X = BitConverter.ToInt32(data, 0);
            res.Y = BitConverter.ToInt32(data, 4);
            res.Width = BitConverter.ToInt32(data, 8);
            res.Height = BitConverter.ToInt32(data, 12);
            return res;
        }

        /// <summary>
        /// Reads a new of type RectangleF.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>RectangleF readed.</returns>
        public static RectangleF ReadRectangleF(this BinaryReader reader)
        {
            RectangleF res;
            var data = reader.ReadBytes(4 * 4);
            res.X = BitConverter.ToSingle(data, 0);
            res.Y = BitConverter.ToSingle(data, 4);
            res.Width = BitConverter.ToSingle(data, 8);
            res.Height = BitConverter.ToSingle(data, 12);
            return res;
        }

        /// <summary>
        /// Reads a new of type Byte4.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Byte4 readed.</returns>
        public static Byte4 ReadByte4(this BinaryReader reader)
        {
            Byte4 res;
            // One byte per component, with no conversion, so each value stays in the 0 to 255
            // range.
            var data = reader.ReadBytes(4);
            res.X = data[0];
            res.Y = data[1];
            res.Z = data[2];
            res.W = data[3];
            return res;
        }

        /// <summary>
        /// Reads the vertex attributes.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Vertex attributes readed.</returns>
        public static Dictionary<string, int> ReadVertexAttributes(this BinaryReader reader)
        {
            // The layout is an Int32 count followed by that many pairs of a length-prefixed string
            // and an Int32.
            var attributes = new Dictionary<string, int>();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                var value = reader.ReadInt32();
                // A repeated key overwrites the earlier value instead of throwing, so the last
                // pair wins, and the dictionary can end up with fewer entries than count.
                attributes[key] = value;
            }

            return attributes;
        }

        /// <summary>
        /// Reads the Nullable BoundingBox.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>Nullable BoundingBox.</returns>
        public static BoundingBox? ReadNullableBoundingBox(this BinaryReader reader)
        {
            BoundingBox? resultBoundingBox = null;
            // A one-byte flag comes first; when it is false, nothing else is read and the stream
            // moves on by that one byte only.
            var exist = reader.ReadBoolean();
            if (exist)
            {
                resultBoundingBox = reader.ReadBoundingBox();
            }

            return resultBoundingBox;
        }

        /// <summary>
        /// Reads the BoundingBox.
        /// </summary>
        /// <param name="reader">BinaryReader to use.</param>
        /// <returns>BoundingBox readed.</returns>
        public static BoundingBox ReadBoundingBox(this BinaryReader reader)
        {
            // Min is read before max, 24 bytes in all; the values go to the BoundingBox
            // constructor as they stand.
            Vector3 min = reader.ReadVector3();
            Vector3 max = reader.ReadVector3();

            return new BoundingBox(min, max);
        }
    }
}
