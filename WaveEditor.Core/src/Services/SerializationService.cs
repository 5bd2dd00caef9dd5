/*
 * Reads and writes objects through serializers from SerializerFactory, for files, streams and
 * in-memory JSON strings of entities. Every read and write path ends in GetSerializer. When
 * IsDirty is set, GetSerializer first loads SerializationUtils' additional and excluded assembly
 * lists from the Roslyn service, then clears the flag. The file overloads wrap failures in an
 * exception that names the path, while the entity helpers log the failure and return an empty
 * string or null. GetID and SearchCode scan a text file line by line for the first Id element and
 * return its inner text.
 */
namespace WaveEditor.Core.Services
{
    using WaveEngine.Framework;
    using Commands;
    using System;
    using System.IO;
    using WaveEngine.Framework.Models.Entities;
    using WaveEngine.Common.Serialization;
    using System.Linq;

    public class SerializationService
    {
        /// <summary>
        /// When true, the next GetSerializer call copies the Roslyn service's assembly lists into
        /// SerializationUtils and resets the flag; while false, whatever lists are already there
        /// are reused.
        /// </summary>
        public bool IsDirty;

        private ISerializer GetSerializer<T>(SerializationType serializationType)
        {
            if (this.IsDirty)
            {
                // ToList stores a snapshot, so changes to the Roslyn lists after this point reach
                // serialization only after IsDirty is set again.
                SerializationUtils.AdditionalAssemblies = WaveEditorServices.RoslynService.AssemblyList.ToList();
                SerializationUtils.ExcludeAssemblies = WaveEditorServices.RoslynService.PreviousAssemblyList.ToList();
                this.IsDirty = false;
            }

            return SerializerFactory.GetSerializer<T>(serializationType);
        }

        public T Deserialize<T>(string path)
        {
            return this.Deserialize<T>(path, SerializerFactory.DefaultSerializationType);
        }

        public T Deserialize<T>(string path, SerializationType serializationType)
        {
            try
            {
                using (var file = File.OpenRead(path))
                {
                    return this.Deserialize<T>(file, serializationType);
                }
            }
            catch (Exception e)
            {
                // The original failure, whether from opening the file or from the serializer,
                // stays available as the inner exception.
                throw new Exception(string.Format("The file {0} cannot be deserialized.", path), e);
            }
        }

        public T Deserialize<T>(Stream stream)
        {
            return this.Deserialize<T>(stream, SerializerFactory.DefaultSerializationType);
        }

        public T Deserialize<T>(Stream stream, SerializationType serializationType)
        {
            try
            {
                return (T)this.GetSerializer<T>(serializationType).Deserialize(stream);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Serialize<T>(string path, T obj)
        {
            this.Serialize<T>(path, obj, SerializerFactory.DefaultSerializationType);
        }

        public void Serialize<T>(string path, T obj, SerializationType serializationType)
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one, so a failed
                // write can leave the target empty or partial.
                using (var file = File.Open(path, FileMode.Create))
                {
                    this.Serialize<T>(file, obj, serializationType);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("The file {0} cannot be serialized.", path), e);
            }
        }

        public void Serialize<T>(Stream stream, T obj)
        {
            this.Serialize<T>(stream, obj, SerializerFactory.DefaultSerializationType);
        }

        public void Serialize<T>(Stream stream, T obj, SerializationType serializationType)
        {
            this.GetSerializer<T>(serializationType).Serialize(stream, obj);
        }

        /// <summary>
        /// Serialize an Entity to a string
        /// </summary>
        /// <param name="entity">Entity ot be serialized</param>
        /// <returns>String mapping the Entity object</returns>
        public string SerializeEntity(BaseEntityModel entity)
        {
            // Starting from an empty string means any failure below returns "" rather than null.
            string serializedEntity = string.Empty;

            try
            {
                using (var ms = new MemoryStream())
                {
                     SerializationType jsonSerialization = SerializationType.JSON;
                     // The call goes through the registered WaveEditorServices instance, so that
                     // instance's IsDirty state decides which assembly lists are applied.
                     WaveEditorServices.SerializationService.Serialize(ms, entity, jsonSerialization);
                     // The JSON serializer writes UTF-8, which DeserializeEntity encodes back to.
                     serializedEntity = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers must treat an empty result as a failed
                // serialization.
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, ex.Message);
            }

            return serializedEntity;
        }
        
        /// <summary>
        /// Deserialize a Base Entity from his serialized representation (in a string value)
        /// </summary>
        /// <param name="jsonEntity">String which maps the Entity</param>
        /// <returns>The reconstructed Entity</returns>
        public BaseEntityModel DeserializeEntity(string jsonEntity)
        {
            BaseEntityModel deserializedEntity = null;

            try
            {
                using (var ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonEntity)))
                {
                    SerializationType jsonSerialization = SerializationType.JSON;
                    deserializedEntity = WaveEditorServices.SerializationService.Deserialize<BaseEntityModel>(ms, jsonSerialization);
                }
            }
            catch (Exception ex)
            {
                // On failure the result stays null and the error is only logged.
                WaveEditorServices.LogService.WriteDebug("CreateEntityCommand", ex.Message);
            }

            return deserializedEntity;
        }

        public string GetID(string filename)
        {
            if (!File.Exists(filename))
            {
                // The results are "-1" when the file is missing, "0" when no line holds an Id tag,
                // and otherwise the tag's text.
                return "-1";
            }

            string id = "0";
            using (StreamReader reader = new StreamReader(filename))
            {
                bool moreFinds = false;
                while (!reader.EndOfStream && !moreFinds)
                {
                    string line = reader.ReadLine();

                    // The check ignores case and accepts an opening tag with or without
                    // attributes; moreFinds stops the loop at the first matching line.
                    if (line.ToLowerInvariant().Contains("<id>") || line.ToLowerInvariant().Contains("<id "))
                    {
                        // SearchCode matches "Id" case-sensitively, so a line such as <ID>5</ID>
                        // passes the check above but yields "0".
                        id = this.SearchCode(line);
                        moreFinds = true;
                    }
                }
            }

            return id;
        }

        public string SearchCode(string line)
        {
            // For <Id type="x">42</Id>, group 1 is "42". Because (.*) is greedy, two Id elements
            // on one line yield the text from the first opening tag to the last closing tag.
            string pattern = @"<Id\s?(?:[^>]*)?>(.*)<\/Id>";
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(line, pattern);
            string retVal = "0";

            // With no match the default "0" is kept; only the first match on the line is used.
            if (matches != null && matches.Count > 0 && matches[0].Groups.Count > 0)
            {
                retVal = matches[0].Groups[1].Value;
            }

            return retVal;
        }
    }
}
