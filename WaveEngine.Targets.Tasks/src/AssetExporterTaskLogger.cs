/*
 * Adapts the exporter's logging interface to an MSBuild task log. Errors and warnings get an
 * "[AssetExporter]" prefix. Exceptions are reported as one short build error, followed by messages
 * holding the original text, the full trace and the inner message.
 */
using System;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using WaveEditor.Exporter;

namespace WaveEngine.Targets.Tasks
{
    public class AssetExporterTaskLogger : IExporterLogger
    {
        private readonly TaskLoggingHelper log;

        public AssetExporterTaskLogger(TaskLoggingHelper log)
        {
            this.log = log;
        }

        public void LogError(string message)
        {
            this.log.LogError("[AssetExporter] {0}", message);
        }

        public void LogError(Exception exception)
        {
            // Report custom exception.
            Exception assetExporterException = CreateAssetExporterException(exception.Message);
            // Only this short, uniform error is raised as a build error; the details follow as
            // messages, with the stack trace at low importance so it shows only in detailed
            // output.
            this.log.LogErrorFromException(assetExporterException);

            // Report root exception with message and stack trace.
            this.log.LogMessage(MessageImportance.High, exception.Message);
            this.log.LogMessage(MessageImportance.Low, exception.ToString());

            // Report inner exception message.
            if (exception.InnerException != null)
            {
                this.log.LogMessage(MessageImportance.High, exception.InnerException.Message);
            }
        }

        public void LogMessage(string message)
        {
            this.log.LogMessage(MessageImportance.High, message);
        }

        public void LogWarning(string message)
        {
            this.log.LogWarning("[AssetExporter] {0}", message);
        }

        // Create common exception for Asset Exporter.
        private Exception CreateAssetExporterException(string message)
        {
            // A period is added only when missing, e.g. "Load failed" gives "[AssetExporter] Load
            // failed. Check build output for detailed information."
            if (!message.EndsWith("."))
            {
                message += ".";
            }
            return new Exception(string.Format("[AssetExporter] {0} Check build output for detailed information.", message));
        }
    }
}
