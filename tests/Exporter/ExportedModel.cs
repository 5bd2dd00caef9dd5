/*
 * Reads an exported model file back in one pass with a single BinaryReader. Each section is a
 * 32-bit count followed by that many entries, and the engine's own Read methods decode meshes,
 * skins, nodes and clips. Nothing in the stream marks where a section ends, so the sections must
 * be read in exactly the order the writer produced them. Bytes left over after the last section
 * throw, so a test fails when the writer adds data this reader does not consume.
 */
using System.Collections.Generic;
using System.IO;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Animation;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// An exported model (.wpk) read back with the engine's readers, in the order the model
    /// exporter writes it: bounds, material names, meshes, skins, nodes, root nodes, clips.
    /// </summary>
    public class ExportedModel
    {
        public BoundingBox BoundingBox;
        public List<string> Materials = new List<string>();
        public List<MeshContent> Meshes = new List<MeshContent>();
        public List<SkinContent> Skins = new List<SkinContent>();
        public List<NodeContent> Nodes = new List<NodeContent>();
        public List<int> RootNodes = new List<int>();
        public List<AnimationClip> Clips = new List<AnimationClip>();

        public static ExportedModel Read(string path)
        {
            var model = new ExportedModel();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                // C# evaluates arguments left to right, so the first Vector3 in the stream becomes
                // the first constructor argument.
                model.BoundingBox = new BoundingBox(reader.ReadVector3(), reader.ReadVector3());
                // Each loop counts down from the stored count, so a count of zero or less leaves
                // that list empty and reads nothing more for the section.
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.Materials.Add(reader.ReadString());
                }

                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.Meshes.Add(MeshContent.Read(reader));
                }

                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.Skins.Add(SkinContent.Read(reader));
                }

                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.Nodes.Add(NodeContent.Read(reader));
                }

                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.RootNodes.Add(reader.ReadInt32());
                }

                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    model.Clips.Add(AnimationClip.Read(reader));
                }

                // The FileStream is seekable, so Position and Length can be compared here; any gap
                // between them means the sections above did not consume the whole file.
                if (reader.BaseStream.Position != reader.BaseStream.Length)
                {
                    throw new InvalidDataException("Bytes left after the model");
                }
            }

            return model;
        }
    }
}
