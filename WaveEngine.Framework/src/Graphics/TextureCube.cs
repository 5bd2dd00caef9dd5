/*
 * Cube map texture that reads its binary asset and uploads it through the given device's texture
 * manager. Data is laid out as six faces, each holding Levels mip levels.
 */
using System;
using System.IO;
using WaveEngine.Framework.Services;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    public sealed class TextureCube : Texture, ILoadable<GraphicsDevice>, ILoadable
    {
        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        string ILoadable.AssetPath
        {
            get { return base.AssetPath; }
            set { base.AssetPath = value; }
        }

        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                this.Type = TextureType.TextureCube;
                this.Format = (PixelFormat)reader.ReadInt32();
                this.Width = reader.ReadInt32();
                this.Height = reader.ReadInt32();
                this.Levels = reader.ReadInt32();
                // Faces are stored one after another, with all of a face's levels before the next
                // face and each level length-prefixed. With Levels 3, the loop reads 18 blocks,
                // starting with Data[0][0] through Data[0][2].
                this.Data = new byte[6][][];

                // There are 6 cube textures
                for (int i = 0; i < 6; i++)
                {
                    this.Data[i] = new byte[this.Levels][];
                    for (int j = 0; j < this.Levels; j++)
                    {
                        int dataLength = reader.ReadInt32();
                        this.Data[i][j] = reader.ReadBytes(dataLength);
                    }
                }

                // Upload texture
                graphicsDevice.Textures.UploadTexture(this);
            }
        }

        public override void Unload()
        {
        }

        public override Color[] GetData()
        {
            // Cube maps do not support reading pixels back, so every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
