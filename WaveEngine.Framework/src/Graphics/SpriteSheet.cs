/*
 * Sprite atlas asset. Load reads named sprite rectangles, then named frame-range animations, then
 * the atlas texture from the rest of the same stream. Sprites are kept both as an array in file
 * order and in a dictionary keyed by name, and animations are kept by name. SpriteSheetAnimation
 * describes a range by First and Length and derives its inclusive End, while SpriteSheetResource
 * holds one sprite's rectangle and offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Graphics
{
    public sealed class SpriteSheet : ILoadable<GraphicsDevice>, ILoadable
    {
        public SpriteSheetResource[] Sprites { get; private set; }

        public Dictionary<string, SpriteSheetResource> SpriteDictionary { get; private set; }

        public Dictionary<string, SpriteSheetAnimation> SpriteAnimations { get; private set; }

        public Texture2D Texture { get; set; }

        public string AssetPath { get; set; }

        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Reads sprites info
                int numSprites = reader.ReadInt32();
                this.Sprites = new SpriteSheetResource[numSprites];
                // Dictionary.Add throws ArgumentException on a duplicate key, so each sprite name
                // in the file must be distinct. The same holds for animation names below.
                this.SpriteDictionary = new Dictionary<string, SpriteSheetResource>(numSprites);
                for (int index = 0; index < numSprites; ++index)
                {
                    string name = reader.ReadString();
                    int x = reader.ReadInt32();
                    int y = reader.ReadInt32();
                    int width = reader.ReadInt32();
                    int height = reader.ReadInt32();

                    var spriteResource = new SpriteSheetResource()
                    {
                        Index = index,
                        Name = name,
                        Rectangle = new Rectangle(x, y, width, height)
                    };

                    this.Sprites[index] = spriteResource;
                    this.SpriteDictionary.Add(name, spriteResource);
                }

                // Reads animations info
                this.SpriteAnimations = new Dictionary<string, SpriteSheetAnimation>();
                int numAnimations = reader.ReadInt32();
                for (int index = 0; index < numAnimations; ++index)
                {
                    string animationName = reader.ReadString();
                    int first = reader.ReadInt32();
                    int length = reader.ReadInt32();
                    int fps = reader.ReadInt32();

                    SpriteSheetAnimation spriteAnimation = new SpriteSheetAnimation()
                    {
                        First = first,
                        Length = length,
                        FramesPerSecond = fps
                    };

                    this.SpriteAnimations.Add(animationName, spriteAnimation);
                }

                // Reads texture info
                Texture2D atlasTexture;
                try
                {
                    atlasTexture = new Texture2D();
                    // The texture is read from the remainder of the same stream in Texture2D's
                    // format. A stream that ends after the animations raises EndOfStreamException,
                    // which leaves the sheet with a null Texture.
                    atlasTexture.Load(graphicsDevice, stream);
                }
                catch (EndOfStreamException)
                {
                    atlasTexture = null;
                }

                this.Texture = atlasTexture;
            }
        }

        public void Unload()
        {
            // Texture is null when the asset had no atlas after the animations, hence the check.
            if (this.Texture != null)
            {
                this.Texture.Unload();
            }

            this.SpriteDictionary.Clear();
            this.Sprites = null;
        }
    }

    /// <summary>
    /// Sprite animation struct
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "SpriteSheetAnimation")]
    public class SpriteSheetAnimation : SerializableObject
    {
        /// <summary>
        /// First animation frame
        /// </summary>
        [DataMember]
        public int First { get; set; }

        /// <summary>
        /// Frames count
        /// </summary>
        [DataMember]
        public int Length { get; set; }

        /// <summary>
        /// Last animation frame
        /// </summary>
        public int End
        {
            // End is inclusive: First 3 with Length 4 covers frames 3 to 6.
            get { return this.First + this.Length - 1; }
            // Setting End keeps First and recomputes Length, so First 3 with End 10 gives Length
            // 8. First must be set before End, or the length is computed from the old start.
            set { this.Length = value - this.First + 1; }
        }

        /// <summary>
        /// Animation frames per second
        /// </summary>
        [DataMember]
        public int FramesPerSecond { get; set; }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            // The default rate is 30 frames per second; SpriteSheet.Load assigns the rate read
            // from the file instead.
            this.FramesPerSecond = 30;
        }
    }

    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "SpriteSheetResource")]
    public class SpriteSheetResource
    {
        /// <summary>
        /// Index has no DataMember attribute, so data contract serialization leaves it out. Load
        /// fills it from the sprite's array position.
        /// </summary>
        public int Index;

        /// <summary>
        /// Sprite name
        /// </summary>
        [DataMember]
        public string Name;

        /// <summary>
        /// Sprite source rectangle
        /// </summary>
        [DataMember]
        public Rectangle Rectangle;

        /// <summary>
        /// X Center offset from 0 point
        /// </summary>
        [DataMember]
        public int OffsetX;

        /// <summary>
        /// Y Center offset from 0 point
        /// </summary>
        [DataMember]
        public int OffsetY;
    }
}
