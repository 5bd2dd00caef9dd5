/*
 * Acts as the command-line entry point. It parses the arguments into Options and, if they are
 * valid, selects data-contract serialization and passes the paths, platform and profile to an
 * ExportService. The mode selects single-file, directory or project export. Directory and project
 * exports are asynchronous and are waited on, and only they receive the console logger. The file
 * export gets the result-file and project paths instead.
 */
using System;
using System.IO;
using CommandLine;
using WaveEngine.Framework;

namespace WaveEditor.Exporter.Console
{
    internal enum ExportMode
    {
        File,
        Directory,
        Project
    }

    public class Program    
    {
        private static Options options;
        private static ExportService exportService;

        private static void Main(string[] args)
        {
            options = new Options();
            if (Parser.Default.ParseArguments(args, options))
            {
                var consoleLogger = new ConsoleLogger()
                {
                    VerboseActive = options.Verbose
                };

                SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
                exportService = new ExportService(false, null);

                // Without an intermediate directory, the system temp folder is used.
                var intermediateDir = options.IntermediateDirectory ?? Path.GetTempPath();
                switch (options.Mode)
                {
                    case ExportMode.File:
                    // The default case shares the File branch, so an unlisted Mode value also
                    // exports a single file.
                    default:
                        exportService.ExportFile(options.InputAsset, options.OutputAsset, options.Platform, options.Profile, options.ExportResult, intermediateDir, options.Hidden, options.ProjectPath);
                        break;                    
                    case ExportMode.Directory:
                        exportService.ExportDirectory(options.InputAsset, options.OutputAsset, options.Platform, options.Profile, false, intermediateDir, options.Hidden, null, consoleLogger).Wait();
                        break;
                    case ExportMode.Project:
                        exportService.ExportProject(options.InputAsset, options.OutputAsset, options.Platform, options.Profile, false, intermediateDir, options.Hidden, consoleLogger).Wait();
                        break;
                }              
            }
        }
    }
}
