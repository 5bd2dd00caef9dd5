/*
 * Converts a built game's content folder in place when the game file asks for binary resources,
 * using types gathered from the assemblies in the output folder. The content folder defaults to
 * the "Content" subfolder of OutputDir, and its .wgame file decides whether to do anything. Every
 * .dll and .exe is loaded into a ProxyTypesProvider, whose built assembly drives a
 * ContentConverter that writes back into the same folder. Load failures are gathered first, and
 * conversion runs only when none were logged.
 */
namespace WaveEngine.Targets.Tasks
{
    using System;
    using System.IO;
    using System.Linq;

    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    using WaveEditor.Exporter;
    using WaveEditor.ProtoExporter;

    public class ProtoExporter : Task
    {
        [Required]
        public string OutputDir { get; set; }

        public string ContentDir { get; set; }

        public override bool Execute()
        {
            if (string.IsNullOrEmpty(this.ContentDir))
            {
                // The folder name must equal "Content" exactly, case included; with no such folder
                // First throws InvalidOperationException, which leaves Execute.
                this.ContentDir = (from x in Directory.GetDirectories(this.OutputDir)
                              where Path.GetFileName(x) == "Content"
                              select x).First();
            } 
            
            if (!NeedsOptimization())
            {
                this.Log.LogMessage(MessageImportance.Normal, "No Resources Optimization");
                // Returning true here skips conversion and still lets the build succeed.
                return true;
            }
            
            this.Log.LogMessage(MessageImportance.Normal, "Apply Resources Optimization");
                     
            var assemblies = Directory.GetFiles(this.OutputDir).Where(path => 
                                            path.EndsWith(".dll") || path.EndsWith(".exe"));

            if (assemblies.Any())
            {
                ProxyTypesProvider typesProvider = new ProxyTypesProvider();
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        // A failing assembly is logged as an error and the loop goes on, so every
                        // bad assembly is reported in one run.
                        typesProvider.AddAssemblyTypes(assembly);
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("An error occurred analyzing the assembly '{0}'", assembly);
                        Exception exception = CreateProtoExporterException(message);
                        this.Log.LogErrorFromException(exception);
                        this.Log.LogMessage(MessageImportance.High, ex.Message);
                    }
                }

                if (!this.Log.HasLoggedErrors)
                {
                    try
                    {
                        typesProvider.Build();

                        var contentConverter = new ContentConverter(typesProvider.Assembly);
                        // Source and destination are the same folder, so the content is rewritten
                        // in place.
                        contentConverter.Convert(this.ContentDir, this.ContentDir);
                    }
                    catch (Exception ex)
                    {
                        Exception exception = CreateProtoExporterException("An error occurred exporting the content");
                        this.Log.LogErrorFromException(exception);
                        this.Log.LogMessage(MessageImportance.High, ex.Message);

                        AggregateException aggregateEx = ex as AggregateException;
                        if (aggregateEx != null)
                        {
                            foreach (var innerException in aggregateEx.InnerExceptions)
                            {
                                this.Log.LogMessage(MessageImportance.High, innerException.Message);
                            }
                        }
                    }
                }
            }

            return !this.Log.HasLoggedErrors;
        }         

        private bool NeedsOptimization()
        {
            // The first file ending in ".wgame" is used; a folder without one makes First throw.
            string fileName = Directory.GetFiles(this.ContentDir).First(x => x.EndsWith(".wgame"));

            string fileContent = string.Empty;
            using (TextReader reader = new StreamReader(fileName))
            {
                fileContent = reader.ReadToEnd();
            }

            return ExporterHelper.NeedsOptimizations(fileContent);
        } 
               
        // Create common exception for Proto Exporter.
        private Exception CreateProtoExporterException(string message)
        {
            // With "An error occurred exporting the content" the error reads "ProtoExporter: An
            // error occurred exporting the content. Check build output for detailed information."
            return new Exception(string.Format("ProtoExporter: {0}. Check build output for detailed information.", message));
        }
    }
}
