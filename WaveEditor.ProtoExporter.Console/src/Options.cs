/*
 * Declares the exporter's command-line switches: a required assemblies folder and optional content
 * input and output folders, whose defaults the caller resolves. GetUsage supplies the help text.
 */
using System;
using CommandLine;
using CommandLine.Text;

namespace WaveEditor.ProtoExporter.Console
{
    internal class Options
    {
        [Option('d', "dlls", Required = true, HelpText = "Input dlls path")]
        public string InputDll { get; set; }

        [Option('c', "content", Required = false, HelpText = "Content input path. If not specified, the input content will be search in the dlls path")]
        public string InputContent { get; set; }

        [Option('o', "output", Required = false, HelpText = "Content output path. If not specified, the output content will the same as content input path")]
        public string OutputContent { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            // Help is built from the option attributes above, together with any parsing errors
            // recorded for this instance.
            var help = HelpText.AutoBuild(this, current => HelpText.DefaultParsingErrorsHandler(this, current));
            return help;
        }
    }
}
