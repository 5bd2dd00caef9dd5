using System.Runtime.Serialization;

namespace WaveEditor.Exporter.Exporters.Models
{
    /// <summary>
    /// The hashes of an exported file and its info file.
    /// </summary>
    [DataContract(Name = "FileHashes", Namespace = "WaveEditor.Exporter.Model")]
    public struct FileHashes
    {
        /// <summary>
        /// Gets or sets the file hash.
        /// </summary>
        [DataMember]
        public string FileHash { get; set; }

        /// <summary>
        /// Gets or sets the info file hash.
        /// </summary>
        [DataMember]
        public string WinfoHash { get; set; }
    }
}
