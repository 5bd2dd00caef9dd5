/*
 * Declares the exporter's command-line switches for the CommandLine parser, which fills these
 * properties from the arguments and builds the help screen from the same attributes. Only the
 * input path and target platform are required. The other string options stay null when omitted,
 * and the flags stay false.
 */
using CommandLine;
using CommandLine.Text;
using WaveEngine.Common;

namespace WaveEditor.Exporter.Console
{
    internal class Options
    {
        [Option('i', "input", Required = true, HelpText = "Input path")]
        public string InputAsset { get; set; }

        [Option('x', "project", Required = false, HelpText = "Project file path")]
        public string ProjectPath { get; set; }

        [Option('o', "output", Required = false, HelpText = "Output directory")]
        public string OutputAsset { get; set; }

        [Option('r', "result", Required = false, HelpText = "Export result file when input is a single file")]
        public string ExportResult { get; set; }

        [Option('p', "profile", Required = false, HelpText = "Export profile. If not expecified the default profile will be used.")]
        public string Profile { get; set; }

        /// <summary>
        /// Parsed into the PlatformType enum, so the value must name one of its members.
        /// </summary>
        [Option('t', "platform", Required = true, HelpText = "Target platform: [ Windows | Linux | MacOS | Android | iOS | UWP ]")]
        public PlatformType Platform { get; set; }

        /// <summary>
        /// When -m is omitted, Mode keeps the enum's default, its first member File, so Program
        /// exports a single file.
        /// </summary>
        [Option('m', "mode", Required = false, HelpText = "Export Mode: [ File (default) | Directory | Project ]")]
        public ExportMode Mode { get; set; }

        [Option('h', "hidden", HelpText = "Hide element")]
        public bool Hidden { get; set; }

        [Option('f', "force", HelpText = "Force to export only the assets (not the materials and scenes)")]
        public bool ForceAssets { get; set; }

        [Option('v', "verbose", Required = false, HelpText = "Activate verbose mode")]
        public bool Verbose { get; set; }

        [Option("intermediateDir", Required = false, HelpText = "Intermediate Directory")]
        public string IntermediateDirectory { get; set; }

        /// <summary>
        /// Builds the usage text from the Option attributes, and the handler adds any parsing
        /// errors recorded for this instance to that text.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {            
            return HelpText.AutoBuild(this, current => HelpText.DefaultParsingErrorsHandler(this, current), false);
        }
    }
}
