/*
 * Carries the outcome of exporting one asset in a form DataContractSerializer can write: a success
 * flag, the asset model, info and asset paths, the list of outputs and a Cached flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using WaveEngine.Framework.Models;

namespace WaveEditor.Exporter.Utils
{
    /// <summary>
    /// Export return object.
    /// </summary>
    [DataContract]
    public class ExportResult
    {
        [DataMember]
        public bool Success { get; private set; }

        [DataMember]
        public AssetModel AssetInfo { get; private set; }

        [DataMember]
        public string InfoPath { get; private set; }

        [DataMember]
        public string AssetPath { get; private set; }

        [DataMember]
        public List<AssetOutput> Outputs { get; private set; }

        [DataMember]
        public bool Cached { get; private set; }

        /// <summary>
        /// Values are set only here, and the private setters keep them fixed afterwards, though the
        /// Outputs list itself is the caller's instance and stays mutable.
        /// </summary>
        public ExportResult(bool success, AssetModel assetInfo, string infoPath, string assetPath, List<AssetOutput> outputs, bool cached)
        {
            this.Success = success;
            this.AssetInfo = assetInfo;
            this.AssetPath = assetPath;
            this.InfoPath = infoPath;
            this.Outputs = outputs;
            this.Cached = cached;
        }
    }

    /// <summary>
    /// Asset output.
    /// </summary>
    public class AssetOutput
    {
        /// <summary>
        /// Plain public string fields with no serialization attributes, unlike ExportResult.
        /// </summary>
        public string Path;
        public string Assembly;
        public string ExportType;
    }
}
