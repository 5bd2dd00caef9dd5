using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using WaveEditor.Core.Services;
namespace WaveEditor.Core
{
    // The contract between MSBuild and loggers is this: MSBuild will call Initialize(), then will subscribe to events
    // via the IEventSource argument, finally MSBuild will call Shutdown() so the logger can do any final cleanup.
    // After Shutdown() is called a logger will not receive any build events again (so a logger could call Initialize()
    // later to re-subscribe to events).
    // https://github.com/MicrosoftDocs/visualstudio-docs/blob/master/docs/msbuild/build-loggers.md
    public class BuildLogger : Logger
    {
        /// <summary>
        /// Category tag passed with every line this logger writes, so build output can be told
        /// apart from other log entries.
        /// </summary>
        private const string BUILDLOGGERCATEGORY = "BUILD";

        /// <summary>
        /// Kept so Shutdown can unsubscribe from the same source that Initialize subscribed to.
        /// </summary>
        private IEventSource eventSource = null;
        private readonly LogService logService;

        public BuildLogger() : base()
        {
            // The log service is captured once at construction, so it must be registered in
            // WaveEditorServices before MSBuild creates this logger.
            this.logService = WaveEditorServices.LogService;
        }

        public override void Initialize(IEventSource eventSource)
        {
            this.eventSource = eventSource;
            this.eventSource.ProjectStarted += this.EventSourceProjectStarted;
            this.eventSource.TaskStarted += this.EventSourceTaskStarted;
            this.eventSource.MessageRaised += this.EventSourceMessageRaised;
            this.eventSource.WarningRaised += this.EventSourceWarningRaised;
            this.eventSource.ErrorRaised += this.EventSourceErrorRaised;
            this.eventSource.ProjectFinished += this.EventSourceProjectFinished;
        }

        /// <summary>
        /// Errors go through TraceError and warnings through WriteWarning, both formatted as
        /// "file(line,col): message", for example "Game.cs(12,5): ; expected".
        /// </summary>
        private void EventSourceErrorRaised(object sender, BuildErrorEventArgs e)
        {
            // BuildErrorEventArgs adds LineNumber, ColumnNumber, File, amongst other parameters
            string line = string.Format("{0}({1},{2}): {3}", e.File, e.LineNumber, e.ColumnNumber, e.Message);
            this.logService.TraceError(BUILDLOGGERCATEGORY, line);
        }

        private void EventSourceWarningRaised(object sender, BuildWarningEventArgs e)
        {
            // BuildWarningEventArgs adds LineNumber, ColumnNumber, File, amongst other parameters
            string line = string.Format("{0}({1},{2}): {3}", e.File, e.LineNumber, e.ColumnNumber, e.Message);
            this.logService.WriteWarning(BUILDLOGGERCATEGORY, line);
        }

        private void EventSourceMessageRaised(object sender, BuildMessageEventArgs e)
        {
            // BuildMessageEventArgs adds Importance to BuildEventArgs
            // Let's take account of the verbosity setting we've been passed in deciding whether to log the message
            if (e.Importance == MessageImportance.High && IsVerbosityAtLeast(LoggerVerbosity.Minimal)
                || e.Importance == MessageImportance.Normal && IsVerbosityAtLeast(LoggerVerbosity.Normal)
                || e.Importance == MessageImportance.Low && IsVerbosityAtLeast(LoggerVerbosity.Detailed))
            {
                this.logService.WriteInfo(BUILDLOGGERCATEGORY, e.Message);
            }
        }

        /// <summary>
        /// Subscribed so the event wiring stays symmetric with Shutdown; task starts are not
        /// logged.
        /// </summary>
        private void EventSourceTaskStarted(object sender, TaskStartedEventArgs e)
        {
            // TaskStartedEventArgs adds ProjectFile, TaskFile, TaskName
        }

        private void EventSourceProjectStarted(object sender, ProjectStartedEventArgs e)
        {
            //ProjectStartedEventArgs adds the property's GlobalProperties, ParentProjectBuildEventContext, ProjectFile,
            //TargetNames, Timestamp and ToolsVersion to those of BuildEventArgs
            logService.WriteInfo(BUILDLOGGERCATEGORY, e.Message);
        }

        private void EventSourceProjectFinished(object sender, ProjectFinishedEventArgs e)
        {
            logService.WriteInfo(BUILDLOGGERCATEGORY, e.Message);
        }

        /// <summary>
        /// Shutdown needs Initialize to have run first, because eventSource is null until then and
        /// the unsubscribes would throw.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            this.eventSource.ProjectStarted -= this.EventSourceProjectStarted;
            this.eventSource.TaskStarted -= this.EventSourceTaskStarted;
            this.eventSource.MessageRaised -= this.EventSourceMessageRaised;
            this.eventSource.WarningRaised -= this.EventSourceWarningRaised;
            this.eventSource.ErrorRaised -= this.EventSourceErrorRaised;
            this.eventSource.ProjectFinished -= this.EventSourceProjectFinished;
        }
    }
}
