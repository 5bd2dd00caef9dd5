/*
 * Records MD5 hashes of exported source files and their info files, keyed by file path and
 * exporter type, so a later run can tell whether an export is out of date. Export stores the
 * hashes under that key, and IsOutToDate recomputes them and compares. GetFileHash hashes a file
 * directly, or a directory by hashing the joined hashes of its top-level files. Because the class
 * is a data contract, the Files dictionary and SystemId are serialized. SystemId and StaticId both
 * come from the first processor ID that WMI reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Management;

namespace WaveEditor.Exporter.Exporters.Models
{
    [DataContract(Name = "GenerateInfo", Namespace = "WaveEditor.Exporter.Model")]
    [KnownType(typeof (FileHashes))]
    public class GenerateInfo
    {
        /// <summary>
        /// The GenerateInfo identifier
        /// </summary>
        private static readonly string staticId;

        /// <summary>
        /// The systemId
        /// </summary>
        [DataMember(Name = "id")]
        public string SystemId;

        /// <summary>
        /// Gets the static identifier.
        /// </summary>
        /// <value>The static identifier.</value>
        public static string StaticId
        {
            get
            {
                return staticId;
            }
        }

        /// <summary>
        /// The files
        /// </summary>
        [DataMember(Name = "files")]
        public Dictionary<string, FileHashes> Files;

        /// <summary>
        /// Runs once, before the type is first used, so StaticId costs a single WMI query no matter
        /// how many instances exist.
        /// </summary>
        static GenerateInfo()
        {
            staticId = GetSystemId();
         }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateInfo" /> class.
        /// </summary>
        public GenerateInfo()
        {
            this.Files = new Dictionary<string, FileHashes>();
            // Each instance queries WMI again instead of reusing staticId.
            this.SystemId = GetSystemId();
        }

        /// <summary>
        /// Gets the system id.
        /// </summary>
        /// <returns>The system id.</returns>
        public static string GetSystemId()
        {
            // Stays null when WMI returns no processor instances; only the first instance is read,
            // because the break leaves the loop.
            string cpuInfo = null;
            ManagementClass mc = new ManagementClass("win32_processor");
            foreach (ManagementObject info in mc.GetInstances())
            {
                if (cpuInfo == null)
                {
                    cpuInfo = info.Properties["processorID"].Value.ToString();
                    break;
                }
            }

            return cpuInfo;
        }

        /// <summary>
        /// Exports the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="infoFile">The meta file.</param>
        /// <param name="exporter">The exporter.</param>
        /// <param name="hash">The hash.</param>
        /// <param name="infoHash">The meta hash.</param>
        public void Export (string file, string infoFile, Type exporter, string hash = null, string infoHash = null)
        {
            // Callers that already hashed the files can pass the hashes in so the files aren't
            // read twice; otherwise both are computed here, and a path that doesn't exist gets a
            // null hash.
            if (hash == null)
            {
                hash = GetFileHash(file);
            }

            if (infoHash == null)
            {
                infoHash = GetFileHash(infoFile);
            }
            
            // Joining the path and the exporter's full type name with '#' lets one source file
            // keep separate records for different exporters; exporting again overwrites the
            // earlier record.
            var key = String.Format("{0}#{1}", file, exporter.FullName);
            this.Files[key] = new FileHashes()
            {
                FileHash = hash,
                WinfoHash = infoHash
            };
        }

        /// <summary>
        /// Determines whether this instance is outdated.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="info">The meta file.</param>
        /// <param name="exporterType">Type of the exporter.</param>
        /// <returns>
        /// true if is outdated;false otherwise.
        /// </returns>
        public bool IsOutToDate(string file, string info, Type exporterType)
        {
            // Built exactly as in Export; a file never exported with this exporter type counts as
            // out of date.
            var key = String.Format("{0}#{1}", file, exporterType.FullName);
            if (this.Files.ContainsKey(key))
            {
                var fileHash = this.Files[key];
                var currHash = GetFileHash(file);
                var currInfoHash = GetFileHash(info);
                // A change to either file makes the result true; a path that no longer exists
                // hashes to null, which differs from any stored non-null hash.
                return currHash != fileHash.FileHash || currInfoHash != fileHash.WinfoHash;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the file hash.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        private static string GetFileHash(string file)
        {
            using (var md5 = MD5.Create())
            {
                // The path is tried as a file first, then as a directory; anything else gives
                // null.
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        // The hash bytes become lowercase hex with no separators, 32 characters
                        // for MD5.
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                    }
                }
                else if (Directory.Exists(file))
                {
                    // Only files directly inside the directory count, in the order GetFiles
                    // returns them; subfolders don't affect the result, and an empty directory
                    // hashes the empty string.
                    var children = Directory.GetFiles(file);
                    var sb = new StringBuilder();
                    foreach (string child in children)
                    {
                        // Each child's hash is appended, so adding, removing or changing a file
                        // changes the combined hash.
                        sb.Append(GetFileHash(child));
                    }

                    return GetStringHash(sb.ToString());
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the string hash.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns></returns>
        private static string GetStringHash(string s)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(s)))
                {
                    // Hashes the string's UTF-8 bytes and formats them the same way as file
                    // hashes.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                }
            }
        }
    }
}
