// Stand-in for the glTF 2.0 schema classes of the glTF loader library, with the members that
// WaveEditor.Exporter's ModelExporterContext reads. Properties carry the glTF JSON names; members that glTF gives
// a default (node transforms, offsets, primitive mode, sampler wrapping and interpolation,
// material factors) start with that default, so an absent property reads as glTF says.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace glTFLoader.Schema
{
    /// <summary>
    /// The root of a glTF asset.
    /// </summary>
    public class Gltf
    {
        [JsonProperty("accessors")]
        public Accessor[] Accessors { get; set; }

        [JsonProperty("animations")]
        public Animation[] Animations { get; set; }

        [JsonProperty("buffers")]
        public Buffer[] Buffers { get; set; }

        [JsonProperty("bufferViews")]
        public BufferView[] BufferViews { get; set; }

        [JsonProperty("images")]
        public Image[] Images { get; set; }

        [JsonProperty("materials")]
        public Material[] Materials { get; set; }

        [JsonProperty("meshes")]
        public Mesh[] Meshes { get; set; }

        [JsonProperty("nodes")]
        public Node[] Nodes { get; set; }

        [JsonProperty("samplers")]
        public Sampler[] Samplers { get; set; }

        [JsonProperty("scene")]
        public int? Scene { get; set; }

        [JsonProperty("scenes")]
        public Scene[] Scenes { get; set; }

        [JsonProperty("skins")]
        public Skin[] Skins { get; set; }

        [JsonProperty("textures")]
        public Texture[] Textures { get; set; }
    }

    /// <summary>
    /// A typed view into a buffer view.
    /// </summary>
    public class Accessor
    {
        public enum ComponentTypeEnum
        {
            BYTE = 5120,
            UNSIGNED_BYTE = 5121,
            SHORT = 5122,
            UNSIGNED_SHORT = 5123,
            UNSIGNED_INT = 5125,
            FLOAT = 5126,
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum
        {
            SCALAR,
            VEC2,
            VEC3,
            VEC4,
            MAT2,
            MAT3,
            MAT4,
        }

        [JsonProperty("bufferView")]
        public int? BufferView { get; set; }

        [JsonProperty("byteOffset")]
        public int ByteOffset { get; set; }

        [JsonProperty("componentType")]
        public ComponentTypeEnum ComponentType { get; set; }

        [JsonProperty("normalized")]
        public bool Normalized { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("type")]
        public TypeEnum Type { get; set; }

        [JsonProperty("max")]
        public float[] Max { get; set; }

        [JsonProperty("min")]
        public float[] Min { get; set; }
    }

    /// <summary>
    /// A keyframe animation.
    /// </summary>
    public class Animation
    {
        [JsonProperty("channels")]
        public AnimationChannel[] Channels { get; set; }

        [JsonProperty("samplers")]
        public AnimationSampler[] Samplers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Targets an animation's sampler at a node's property.
    /// </summary>
    public class AnimationChannel
    {
        [JsonProperty("sampler")]
        public int Sampler { get; set; }

        [JsonProperty("target")]
        public AnimationChannelTarget Target { get; set; }
    }

    /// <summary>
    /// The node and TRS property an animation channel targets.
    /// </summary>
    public class AnimationChannelTarget
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PathEnum
        {
            translation,
            rotation,
            scale,
            weights,
        }

        [JsonProperty("node")]
        public int? Node { get; set; }

        [JsonProperty("path")]
        public PathEnum Path { get; set; }
    }

    /// <summary>
    /// Combines timestamps with output values and an interpolation.
    /// </summary>
    public class AnimationSampler
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum InterpolationEnum
        {
            LINEAR,
            STEP,
            CUBICSPLINE,
        }

        [JsonProperty("input")]
        public int Input { get; set; }

        [JsonProperty("interpolation")]
        public InterpolationEnum Interpolation { get; set; } = InterpolationEnum.LINEAR;

        [JsonProperty("output")]
        public int Output { get; set; }
    }

    /// <summary>
    /// A buffer of binary data: a file, a data URI, or (without URI) the binary chunk of a .glb.
    /// </summary>
    public class Buffer
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("byteLength")]
        public int ByteLength { get; set; }
    }

    /// <summary>
    /// A view into a buffer.
    /// </summary>
    public class BufferView
    {
        [JsonProperty("buffer")]
        public int Buffer { get; set; }

        [JsonProperty("byteOffset")]
        public int ByteOffset { get; set; }

        [JsonProperty("byteLength")]
        public int ByteLength { get; set; }

        [JsonProperty("byteStride")]
        public int? ByteStride { get; set; }
    }

    /// <summary>
    /// Image data used by a texture: a URI or a buffer view with a MIME type.
    /// </summary>
    public class Image
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum MimeTypeEnum
        {
            [EnumMember(Value = "image/jpeg")]
            image_jpeg,

            [EnumMember(Value = "image/png")]
            image_png,
        }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("mimeType")]
        public MimeTypeEnum? MimeType { get; set; }

        [JsonProperty("bufferView")]
        public int? BufferView { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The material appearance of a primitive.
    /// </summary>
    public class Material
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pbrMetallicRoughness")]
        public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; }

        [JsonProperty("normalTexture")]
        public TextureInfo NormalTexture { get; set; }

        [JsonProperty("emissiveTexture")]
        public TextureInfo EmissiveTexture { get; set; }

        [JsonProperty("emissiveFactor")]
        public float[] EmissiveFactor { get; set; } = new float[] { 0, 0, 0 };
    }

    /// <summary>
    /// The metallic-roughness parameters of a material.
    /// </summary>
    public class MaterialPbrMetallicRoughness
    {
        [JsonProperty("baseColorFactor")]
        public float[] BaseColorFactor { get; set; } = new float[] { 1, 1, 1, 1 };

        [JsonProperty("baseColorTexture")]
        public TextureInfo BaseColorTexture { get; set; }
    }

    /// <summary>
    /// A reference to a texture.
    /// </summary>
    public class TextureInfo
    {
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("texCoord")]
        public int TexCoord { get; set; }
    }

    /// <summary>
    /// A set of primitives to be rendered.
    /// </summary>
    public class Mesh
    {
        [JsonProperty("primitives")]
        public MeshPrimitive[] Primitives { get; set; }

        [JsonProperty("weights")]
        public float[] Weights { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Geometry to be rendered with a material.
    /// </summary>
    public class MeshPrimitive
    {
        public enum ModeEnum
        {
            POINTS = 0,
            LINES = 1,
            LINE_LOOP = 2,
            LINE_STRIP = 3,
            TRIANGLES = 4,
            TRIANGLE_STRIP = 5,
            TRIANGLE_FAN = 6,
        }

        [JsonProperty("attributes")]
        public Dictionary<string, int> Attributes { get; set; }

        [JsonProperty("indices")]
        public int? Indices { get; set; }

        [JsonProperty("material")]
        public int? Material { get; set; }

        [JsonProperty("mode")]
        public ModeEnum Mode { get; set; } = ModeEnum.TRIANGLES;

        [JsonProperty("targets")]
        public Dictionary<string, int>[] Targets { get; set; }
    }

    /// <summary>
    /// A node in the node hierarchy.
    /// </summary>
    public class Node
    {
        [JsonProperty("children")]
        public int[] Children { get; set; }

        [JsonProperty("skin")]
        public int? Skin { get; set; }

        [JsonProperty("matrix")]
        public float[] Matrix { get; set; } = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        [JsonProperty("mesh")]
        public int? Mesh { get; set; }

        [JsonProperty("rotation")]
        public float[] Rotation { get; set; } = new float[] { 0, 0, 0, 1 };

        [JsonProperty("scale")]
        public float[] Scale { get; set; } = new float[] { 1, 1, 1 };

        [JsonProperty("translation")]
        public float[] Translation { get; set; } = new float[] { 0, 0, 0 };

        [JsonProperty("weights")]
        public float[] Weights { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Texture sampler properties.
    /// </summary>
    public class Sampler
    {
        public enum WrapEnum
        {
            CLAMP_TO_EDGE = 33071,
            MIRRORED_REPEAT = 33648,
            REPEAT = 10497,
        }

        [JsonProperty("wrapS")]
        public WrapEnum WrapS { get; set; } = WrapEnum.REPEAT;

        [JsonProperty("wrapT")]
        public WrapEnum WrapT { get; set; } = WrapEnum.REPEAT;
    }

    /// <summary>
    /// The root nodes of a scene.
    /// </summary>
    public class Scene
    {
        [JsonProperty("nodes")]
        public int[] Nodes { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Joints and matrices defining a skin.
    /// </summary>
    public class Skin
    {
        [JsonProperty("inverseBindMatrices")]
        public int? InverseBindMatrices { get; set; }

        [JsonProperty("skeleton")]
        public int? Skeleton { get; set; }

        [JsonProperty("joints")]
        public int[] Joints { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A texture and its sampler.
    /// </summary>
    public class Texture
    {
        [JsonProperty("sampler")]
        public int? Sampler { get; set; }

        [JsonProperty("source")]
        public int? Source { get; set; }
    }
}
