/*
 * Runs the project export for one platform and profile through ExportService, with the input and
 * output asset paths given by the build. It parses Platform into PlatformType, switches
 * serialization to JSON and turns off referenced-assembly loading for the run. It then waits for
 * the export to finish and puts both settings back. Failures are sent to the build log through
 * AssetExporterTaskLogger, and the task succeeds only when no error was logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

using WaveEditor.Exporter;
using WaveEngine.Framework;
using WaveEngine.Common.Serialization;
using WaveEngine.Common;

namespace WaveEngine.Targets.Tasks
{
    public class AssetExporter : Task
    {
        [Required]
        public string Platform { get; set; }

        [Required]
        public string Profile { get; set; }

        [Required]
        public string InputAsset { get; set; }

        [Required]
        public string OutputAsset { get; set; }

        public string IntermediateDirectory { get; set; }

        public string WorkingDirectory { get; set; }

        public override bool Execute()
        {
            AssetExporterTaskLogger logger = new AssetExporterTaskLogger(this.Log);
            PlatformType platform;
            // A value that does not parse only logs an error here; the final HasLoggedErrors check
            // is what makes the task fail.
            if (!Enum.TryParse<PlatformType>(this.Platform, out platform))
            {
                logger.LogError(string.Format("Invalid {0} parameter.", "Platform"));
            }

            this.Log.LogMessage(
                MessageImportance.Low,
                string.Format("Debug cli: WaveExporterCMD.exe -m Project -t {0} -p {1} -i \"{2}\" -o \"{3}\" --intermediateDir \"{4}\"", this.Platform, this.Profile, this.InputAsset, this.OutputAsset, this.IntermediateDirectory));
            
            // The static settings below are given back after the export: the editor's Build runs
            // this task inside the editor's own process.
            SerializationType serializationType = SerializerFactory.DefaultSerializationType;
            bool skipReferencedAssemblies = SerializationUtils.SkipReferencedAssemblies;
            try
            {
                SerializerFactory.DefaultSerializationType = SerializationType.JSON;

                // Bypass the external references for exporter.
                SerializationUtils.SkipReferencedAssemblies = true;
                
                // Defaulting happens after the debug command line is logged, so that line shows
                // the value as it was passed in.
                this.IntermediateDirectory = this.IntermediateDirectory ?? Path.GetTempPath();

                ExportService exportService = new ExportService(false, this.WorkingDirectory);
  
                // Wait blocks until the export ends and wraps any failure in an
                // AggregateException, so the logger's inner-exception line carries the exporter's
                // own message.
                exportService.ExportProject(
                    this.InputAsset,
                    this.OutputAsset,
                    platform,
                    this.Profile,
                    false, 
                    this.IntermediateDirectory, // IntermediateDir.
                    false,
                    logger).Wait();
            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }
            finally
            {
                SerializerFactory.DefaultSerializationType = serializationType;
                SerializationUtils.SkipReferencedAssemblies = skipReferencedAssemblies;
            }

            return !this.Log.HasLoggedErrors;
        }
    }
}
