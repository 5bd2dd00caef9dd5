/*
 * Reads each content file with one of four handled extensions from a content folder using a
 * DataContractSerializer, and rewrites it with a protobuf-net runtime model built from the types
 * of a proxy assembly. Each output keeps its path relative to the content folder, and the output
 * folder also receives the protobuf schema. The constructor builds that model once and keeps the
 * type list that Convert uses for deserializing and for prefab processing. Prefab files are read
 * twice: first to fill a shared cache of clone factories keyed by path, then to be converted. That
 * cache is passed to PrefabConverter for both prefab and scene files.
 */
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using WaveEngine.Common.Serialization;

namespace WaveEditor.ProtoExporter
{
    public class ContentConverter
    {
        /// <summary>
        /// Each extension maps to the full name of its root model type. That type must exist among
        /// the proxy types, or the First lookup in Convert throws once files with that extension
        /// are present.
        /// </summary>
        private static readonly Dictionary<string, string> WaveExtensions = new Dictionary<string, string>
        {
            { ".wmat", "WaveEngine.Framework.Models.MaterialModel" },
            { ".wpref", "WaveEngine.Framework.Models.Assets.PrefabModel" },
            { ".wscene", "WaveEngine.Framework.Models.SceneModel" },
            { ".wgame", "WaveEngine.Framework.Models.GameInfoModel" },
        };

        private TypeInfo[] knownTypes;
        private ProtobufModelBuilder builder;

        public ContentConverter(Assembly proxyAssembly)
        {
            this.knownTypes = proxyAssembly.DefinedTypes.ToArray();
            this.builder = new ProtobufModelBuilder(this.knownTypes);
            // The model is built once here so that Convert can reuse both RuntimeModel and
            // SaveSchema.
            this.builder.Build();
        }

        public void Convert(string contentFolder, string outputFolder)
        {
            // Files are listed once and filtered per extension below. The comparison with the
            // extension is case-sensitive, so a file ending in ".WMAT" is skipped.
            var allFiles = Directory.GetFiles(contentFolder, "*", SearchOption.AllDirectories);

            Directory.CreateDirectory(outputFolder);

            // Save protobuf-net schema
            using (var stream = File.Create(Path.Combine(outputFolder, SerializerProtobuf.ProtoSchemaFileName)))
            {
                this.builder.SaveSchema(stream);
            }

            var serializeTypes = this.knownTypes.Where(t => SerializationUtils.IsValidWaveType(t, false));
            // Entries are keyed by the full prefab path. Each call to an entry returns a fresh
            // DeepClone of the cached model, so callers never share one instance.
            Dictionary<string, Func<object>> idElementsCache = new Dictionary<string, Func<object>>();
            // Trailing separators are trimmed so that Substring(contentRoot.Length + 1) skips
            // exactly one separator. For root "content/" and file "content/Scenes/a.wscene", the
            // relative part is "Scenes/a.wscene".
            var contentRoot = contentFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            foreach (var waveExtension in WaveExtensions)
            {
                var files = allFiles.Where(path => Path.GetExtension(path) == waveExtension.Key).ToArray();
                if (files.Any())
                {
                    // Get content serializer
                    var deserializer = new DataContractSerializer(serializeTypes.First(x => x.FullName == waveExtension.Value), serializeTypes);
                    var serializer = this.builder.RuntimeModel;

                    // Preload prefab cache, for cloning
                    foreach (var file in files)
                    {
                        if (waveExtension.Key == ".wpref")
                        {
                            // This copy is read separately from the one converted below, so
                            // ConvertPrefab's changes never reach the cached template.
                            var idModel = DeserializeModel(deserializer, file);
                            idElementsCache.Add(file, () => serializer.DeepClone(idModel));
                        }
                    }

                    foreach (var file in files)
                    {
                        // Deserialize content file
                        var model = DeserializeModel(deserializer, file);

                        // Process ID elements
                        if (waveExtension.Key == ".wpref")
                        {
                            // A new converter is created per file, but all of them share the same
                            // prefab cache.
                            var prefabConverter = new PrefabConverter(idElementsCache, this.knownTypes.Select(x => x.AsType()).ToList());
                            prefabConverter.ConvertPrefab(model);
                        }
                        else if (waveExtension.Key == ".wscene")
                        {
                            var prefabConverter = new PrefabConverter(idElementsCache, this.knownTypes.Select(x => x.AsType()).ToList());
                            prefabConverter.ConvertScene(model);
                        }

                        // Serialize output file
                        var outputFile = Path.Combine(outputFolder, file.Substring(contentRoot.Length + 1));
                        SerializeModel(serializer, model, outputFile);
                    }
                }
            }
        }

        private static object DeserializeModel(DataContractSerializer deserializer, string contentFile)
        {
            try
            {
                using (var fileStream = File.Open(contentFile, FileMode.Open, FileAccess.Read))
                {
                    return deserializer.ReadObject(fileStream);
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
                if (e is SerializationException)
                {
                    // If a SerializationException's message quotes exactly three single-quoted
                    // items, the third is reported as the missing type. Any other message is kept
                    // as it is.
                    MatchCollection matches = Regex.Matches(e.Message, "'[^']+'");
                    if (matches.Count == 3)
                    {
                        string missingType = matches[2].Value;
                        message = string.Format("The type {0} cannot be found during serialization.", missingType);
                    }
                }

                message = string.Format("Error processing the content file '{0}'. {1}", contentFile, message);
                // The original exception is kept as the inner exception, and the first failing
                // file stops the whole conversion.
                throw new Exception(message, e);
            }
        }

        private static void SerializeModel(RuntimeTypeModel serializer, object model, string outputFile)
        {
            try
            {
                // Subfolders mirroring the content tree are created first. FileMode.Create then
                // overwrites any existing output file.
                Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                using (var fileStream = File.Open(outputFile, FileMode.Create, FileAccess.Write))
                {
                    serializer.Serialize(fileStream, model);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error generating the content file '{0}'. {1}", outputFile, e.Message), e);
            }
        }
    }
}
