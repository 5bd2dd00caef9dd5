using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.IO;
using WaveEngine.Common.Math;
using WaveEngine.Common.Serialization;
using Xunit;

// Marks the test assembly as one that holds WaveEngine types, so that SerializationUtils takes its
// data contract types as known types once it is registered.
[assembly: WaveEngineAssembly]

// The engine's services and SerializationUtils' type cache are process-wide statics, as in a game:
// test classes run one after another so that none sees another's half-built state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaveEngine.Tests.Common
{
    /// <summary>
    /// A round trip through each serializer of WaveEngine.Common, with the engine's known types
    /// gathered by SerializationUtils, and the protobuf schema the exporter saves and the engine
    /// loads.
    /// </summary>
    public class SerializerTests
    {
        static SerializerTests()
        {
            SerializationUtils.RegisterAditionalAssembly(typeof(SerializerTests).Assembly);
            SerializationUtils.CleanWaveTypesCache();
        }

        [Fact]
        public void DataContractAndJsonSerializersKeepDerivedTypesThroughTheKnownWaveTypes()
        {
            Assert.Contains(typeof(SampleCircle), SerializationUtils.WaveEngineTypes);

            foreach (ISerializer serializer in new[] { SerializerDataContract.GetSerializer<SampleScene>(), SerializerJson.GetSerializer<SampleScene>() })
            {
                var read = (SampleScene)RoundTrip(serializer, SampleScene.Create());
                Assert.Equal("scene", read.Name);
                Assert.Equal(new Vector3(1, 2, 3), read.Position);
                Assert.Equal(2f, Assert.IsType<SampleCircle>(read.Shapes[1]).Radius);

                // The serializer does not run constructors: the defaults come from SerializableObject.
                Assert.Equal(7, read.NotSerialized);
            }
        }

        [Fact]
        public void XmlSerializerRoundTripsAModel()
        {
            var model = new SampleShape { Size = 3, Tags = new List<string> { "a", "b" } };
            var read = (SampleShape)RoundTrip(SerializerXml.GetSerializer<SampleShape>(), model);
            Assert.Equal(3f, read.Size);
            Assert.Equal(new[] { "a", "b" }, read.Tags);
        }

        [Fact]
        public void ProtobufSerializerRoundTripsWithTheModelBuiltFromTheWaveTypes()
        {
            SerializerProtobuf.CleanCache();
            var read = (SampleScene)RoundTrip(SerializerProtobuf.GetSerializer<SampleScene>(), SampleScene.Create());
            Assert.Equal("scene", read.Name);
            Assert.Equal(new Vector3(1, 2, 3), read.Position);
            Assert.Equal(2f, Assert.IsType<SampleCircle>(read.Shapes[1]).Radius);
            Assert.Equal(1f, read.Shapes[0].Size);
            Assert.Equal(3, ((SampleCategory)Assert.Single(read.Categories).Value).Level);
        }

        [Fact]
        public void AProtobufSchemaSavedByOneModelBuildsAModelThatReadsItsData()
        {
            var types = new[] { typeof(SampleScene), typeof(SampleShape), typeof(SampleCircle), typeof(Vector3) };
            var exporter = new ProtobufModelBuilder(types);
            exporter.Build();
            byte[] schema;
            byte[] data;
            using (var stream = new MemoryStream())
            {
                exporter.SaveSchema(stream);
                schema = stream.ToArray();
                stream.SetLength(0);
                exporter.RuntimeModel.Serialize(stream, SampleScene.Create());
                data = stream.ToArray();
            }

            string text = Encoding.UTF8.GetString(schema);
            Assert.Contains("type WaveEngine.Tests.Common.SampleShape", text);
            Assert.Contains("subtype 3 WaveEngine.Tests.Common.SampleCircle", text);

            var engine = new ProtobufModelBuilder(types);
            engine.BuildFromSchema(new MemoryStream(schema));
            var read = (SampleScene)engine.RuntimeModel.Deserialize(new MemoryStream(data), null, typeof(SampleScene));
            Assert.Equal("scene", read.Name);
            Assert.Equal(2f, Assert.IsType<SampleCircle>(read.Shapes[1]).Radius);

            // The field numbers come from the schema, not from the member order: Size as field 5
            // is written with the tag byte (5 << 3) | 5, a fixed 32-bit value.
            var renumbered = new ProtobufModelBuilder(types);
            renumbered.BuildFromSchema(new MemoryStream(Encoding.UTF8.GetBytes("type WaveEngine.Tests.Common.SampleShape\nmember 5 Size\n")));
            using (var stream = new MemoryStream())
            {
                renumbered.RuntimeModel.Serialize(stream, new SampleShape { Size = 1 });
                Assert.Equal((5 << 3) | 5, stream.ToArray()[0]);
            }
        }

        [Fact]
        public void ASerializerIsFoundWhileAnotherThreadFillsAndCleansTheCache()
        {
            // The cached lookup takes no lock, so it runs while the cache grows and is cleared.
            Type[] types = typeof(object).Assembly.GetExportedTypes().Where(t => t.IsClass && !t.ContainsGenericParameters).Take(40).ToArray();
            Assert.NotEmpty(SerializationUtils.WaveEngineTypes);
            bool done = false;
            var filler = Task.Run(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    foreach (Type type in types)
                    {
                        SerializerDataContract.GetSerializer(type);
                        SerializerJson.GetSerializer(type);
                    }

                    SerializerDataContract.CleanCache();
                    SerializerJson.CleanCache();
                }
            });

            var reader = Task.WhenAll(Enumerable.Range(0, 3).Select(n => Task.Run(() =>
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                for (int i = 0; watch.ElapsedMilliseconds < 2000; i++)
                {
                    Assert.NotNull(SerializerDataContract.GetSerializer(types[i % types.Length]));
                    Assert.NotNull(SerializerJson.GetSerializer(types[i % types.Length]));
                }
            })));

            bool finished = reader.Wait(TimeSpan.FromSeconds(20));
            Volatile.Write(ref done, true);
            Assert.True(finished);
            filler.Wait();
        }

        private static object RoundTrip(ISerializer serializer, object value)
        {
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, value);
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }
    }

    [DataContract(Namespace = "WaveEngine.Tests.Common")]
    public class SampleScene : SerializableObject
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Vector3 Position { get; set; }

        [DataMember]
        public List<SampleShape> Shapes { get; set; }

        // protobuf-net has no serializer for object values: the model leaves this member out.
        [DataMember]
        public Dictionary<string, object> Properties { get; set; }

        // Held as an interface by values that derive from SerializableObject, and filled by
        // DefaultValues before the data is read, as WaveEngine.Framework's scene settings hold their categories.
        [DataMember]
        public Dictionary<string, ISampleCategory> Categories { get; set; }

        public int NotSerialized { get; set; }

        public static SampleScene Create()
        {
            return new SampleScene
            {
                Name = "scene",
                Position = new Vector3(1, 2, 3),
                Shapes = new List<SampleShape> { new SampleShape { Size = 1 }, new SampleCircle { Size = 4, Radius = 2 } },
                Categories = { ["main"] = new SampleCategory { Level = 3 } },
            };
        }

        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.NotSerialized = 7;
            this.Categories = new Dictionary<string, ISampleCategory> { { "main", new SampleCategory() } };
        }
    }

    [DataContract(Namespace = "WaveEngine.Tests.Common")]
    public class SampleShape
    {
        [DataMember]
        public float Size { get; set; }

        [DataMember]
        public List<string> Tags { get; set; }
    }

    [DataContract(Namespace = "WaveEngine.Tests.Common")]
    public class SampleCircle : SampleShape
    {
        [DataMember]
        public float Radius { get; set; }
    }

    public interface ISampleCategory
    {
    }

    [DataContract(Namespace = "WaveEngine.Tests.Common")]
    public class SampleCategory : SerializableObject, ISampleCategory
    {
        [DataMember]
        public int Level { get; set; }
    }
}
