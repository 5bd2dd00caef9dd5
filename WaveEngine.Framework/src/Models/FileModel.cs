/*
 * Abstract base for serialized files, giving each new instance a GUID string Id and keeping an
 * in-memory Path that XML serialization skips and that has no DataMember attribute.
 */
using System;
using System.Runtime.Serialization;

namespace WaveEngine.Framework.Models
{
    /// <summary>
    /// Base File Model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models", Name = "BaseFile")]
    [System.Xml.Serialization.XmlType("BaseFile")]
    public abstract class FileModel
    {
        [System.Xml.Serialization.XmlIgnore]
        public string Path { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileModel" /> class.
        /// </summary>
        public FileModel()
        {
            this.AutoGenerateId();
        }

        [DataMember]
        [System.Xml.Serialization.XmlAttribute]
        public string Id { get; set; }

        protected void AutoGenerateId()
        {
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// MemberwiseClone copies shallowly: the clone keeps the same Id and shares every
        /// reference-type member.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
