/*
 * Plain data holders for project and asset metadata in the 2.1.0 format. There is a project
 * record, an abstract asset base with id, thumbnail and version, one subclass per asset kind and a
 * per-platform profile record. Every field except AssetData.version is a string, so values stay as
 * text and can be copied between formats without parsing.
 */
using System;

namespace WaveEditor.ProjectUpgrader.Versions._2_1_0
{
    #region Structures
    public class Structures
    {
        /// <summary>
        /// Same three fields as the 2.2.0 WeprojData, but a separate type because each lives in its
        /// own namespace.
        /// </summary>
        public struct WeprojData
        {
            public string id;
            public string resourcePath;
            public string waveVersion;
        }

        /// <summary>
        /// Abstract, so only the kind-specific subclasses can be created. They are classes, not
        /// structs, so instances are shared by reference.
        /// </summary>
        public abstract class AssetData
        {
            public string id;
            public string thumbnail;
            /// <summary>
            /// The only field that is not a string; it is a System.Version, so it compares by
            /// number.
            /// </summary>
            public Version version;
        }

        public class TextureData : AssetData
        {
            public string height;
            public string width;
            
            public string zipCompress;
            
            public string antialiasType;
            public string generateMipmaps;
            public string outputFormat;
            public string premultipliedAlpha;
            public string scaledHeight;
            public string scalePercentage;
            public string scaledWidth;
            public string scalingType;
        }

        public class SoundData : AssetData
        {
            public string zipCompress;

            public string bits;
            public string channels;
            public string duration;
            public string sampleRate;

            public string audioQuality;
            public string channelFormat;
        }

        /// <summary>
        /// Adds no fields and carries only the shared id, thumbnail and version.
        /// </summary>
        public class UnknownData : AssetData
        {
        }

        public class SpriteSheetData : AssetData
        {
            public string animationsNode;
            public string zipCompress;

            public string forceSquare;
            public string generateMipMaps;
            public string height;
            public string keepOrder;
            public string maxHeight;
            public string maxWidth;
            public string outputFormat;
            public string padding;
            public string requiresPowerOfTwo;
            public string spacing;
            public string width;
            public string ResourcesNode;
            /// <summary>
            /// The @ prefix lets the keyword static be used as a field name.
            /// </summary>
            public string @static;
            public string status;
        }

        public class ModelData : AssetData
        {
            public string framesPerSecond;
            public string isAnimated;
            public string materialsNode;
            public string meshesNode;
            public string zipCompress;

            public string animationsNode;
            public string exportAnimations;
            public string fullBoneWeights;
            public string generateTangentSpace;
            public string numFrames;
            public string swapWindingOrder;
        }

        public class CubemapData : AssetData
        {
            
            public string zipCompress;

            public string antialiasType;
            public string outputFormat;
            public string size;
        }

        public class FontData : AssetData
        {
            public string zipCompress;

            public string characterSet;
            public string customSet;
            public string defaultCharacter;
            public string fontFamily;
            public string fontSize;
            public string innerSpacing;
            public string spacing;
        }

        /// <summary>
        /// A value type, unlike the asset classes, so each assignment gives an independent copy of
        /// its four strings.
        /// </summary>
        public struct ProfileData
        {
            public string Name;
            public string Platform;
            public string AlphaCompressionFormat;
            public string NonAlphaCompressionFormat;
        }
    }
    #endregion
}
