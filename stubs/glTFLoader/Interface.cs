// Stand-in for the loading functions of the glTF loader library that WaveEditor.Exporter's ModelExporterContext
// calls: reads a .gltf (JSON) or .glb (binary container) file into the schema classes with
// Newtonsoft.Json, and gives a buffer's bytes or an image's stream from a file next to the model,
// a base64 data URI, or the .glb's binary chunk.
using System;
using System.IO;
using System.Text;
using glTFLoader.Schema;
using Newtonsoft.Json;

namespace glTFLoader
{
    /// <summary>
    /// Loads glTF 2.0 models.
    /// </summary>
    public static class Interface
    {
        private const uint GlbMagic = 0x46546C67; // "glTF"
        private const uint JsonChunk = 0x4E4F534A; // "JSON"
        private const uint BinaryChunk = 0x004E4942; // "BIN\0"

        /// <summary>
        /// Loads a .gltf or .glb file.
        /// </summary>
        /// <param name="filePath">The model path.</param>
        /// <returns>The model.</returns>
        public static Gltf LoadModel(string filePath)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            string json = IsGlb(bytes) ? Encoding.UTF8.GetString(ReadGlbChunk(bytes, JsonChunk, filePath)) : Encoding.UTF8.GetString(bytes);
            var model = JsonConvert.DeserializeObject<Gltf>(json);
            if (model == null)
            {
                throw new InvalidDataException($"{filePath} is not a glTF model");
            }

            return model;
        }

        /// <summary>
        /// Gets the bytes of a buffer.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="bufferIndex">The buffer index.</param>
        /// <param name="gltfFilePath">The model path, which relative URIs are resolved from.</param>
        /// <returns>The buffer bytes.</returns>
        public static byte[] LoadBinaryBuffer(Gltf model, int bufferIndex, string gltfFilePath)
        {
            string uri = model.Buffers[bufferIndex].Uri;
            if (uri == null)
            {
                return ReadGlbChunk(File.ReadAllBytes(gltfFilePath), BinaryChunk, gltfFilePath);
            }

            return ReadUri(uri, gltfFilePath);
        }

        /// <summary>
        /// Opens the data of an image.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="imageIndex">The image index.</param>
        /// <param name="gltfFilePath">The model path, which relative URIs are resolved from.</param>
        /// <returns>A stream over the image file's bytes.</returns>
        public static Stream OpenImageFile(Gltf model, int imageIndex, string gltfFilePath)
        {
            Image image = model.Images[imageIndex];
            if (image.BufferView.HasValue)
            {
                BufferView view = model.BufferViews[image.BufferView.Value];
                byte[] buffer = LoadBinaryBuffer(model, view.Buffer, gltfFilePath);
                return new MemoryStream(buffer, view.ByteOffset, view.ByteLength, false);
            }

            return new MemoryStream(ReadUri(image.Uri, gltfFilePath), false);
        }

        private static byte[] ReadUri(string uri, string gltfFilePath)
        {
            if (uri.StartsWith("data:"))
            {
                int comma = uri.IndexOf(',');
                if (comma < 0 || !uri.Substring(0, comma).EndsWith(";base64"))
                {
                    throw new InvalidDataException($"Unsupported data URI in {gltfFilePath}");
                }

                return Convert.FromBase64String(uri.Substring(comma + 1));
            }

            string directory = Path.GetDirectoryName(Path.GetFullPath(gltfFilePath));
            return File.ReadAllBytes(Path.Combine(directory, Uri.UnescapeDataString(uri)));
        }

        private static bool IsGlb(byte[] bytes)
        {
            return bytes.Length >= 12 && BitConverter.ToUInt32(bytes, 0) == GlbMagic;
        }

        /// <summary>
        /// Finds a chunk of a .glb: a 12-byte header (magic, version, length), then chunks of
        /// [length, type, data] padded to 4 bytes.
        /// </summary>
        private static byte[] ReadGlbChunk(byte[] bytes, uint chunkType, string filePath)
        {
            if (!IsGlb(bytes))
            {
                throw new InvalidDataException($"{filePath} is not a binary glTF (.glb) file");
            }

            int position = 12;
            while (position + 8 <= bytes.Length)
            {
                int length = BitConverter.ToInt32(bytes, position);
                uint type = BitConverter.ToUInt32(bytes, position + 4);
                if (type == chunkType)
                {
                    var chunk = new byte[length];
                    System.Buffer.BlockCopy(bytes, position + 8, chunk, 0, length);
                    return chunk;
                }

                position += 8 + length;
            }

            throw new InvalidDataException($"{filePath} has no {(chunkType == JsonChunk ? "JSON" : "binary")} chunk");
        }
    }
}
