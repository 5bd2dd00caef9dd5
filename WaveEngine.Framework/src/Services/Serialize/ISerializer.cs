/*
 * Write and read contract shared by the XML, JSON and data contract serializers.
 */
using System.IO;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Services.Serialize
{
    public interface ISerializer
    {
        void Serialize(Stream stream, object obj);

        object Deserialize(Stream stream);
    }
}
