/*
 * Parses the command line, loads each .dll and .exe directly inside the dlls folder into a proxy
 * type provider, builds it, then converts content with the resulting assembly. Nothing runs if
 * parsing fails.
 */
using System;
using System.Linq;
using System.IO;
using CommandLine;

namespace WaveEditor.ProtoExporter.Console
{
    public class Program
    {
        private static Options options;

        public static void Main(string[] args)
        {
            options = new Options();

            if (Parser.Default.ParseArguments(args, options))
            {
                var dllPaths = Directory.GetFiles(options.InputDll).Where(path => path.EndsWith(".dll") || path.EndsWith(".exe"));

                ProxyTypesProvider typesBuilder = new ProxyTypesProvider();

                foreach (var assemblyPath in dllPaths)
                {
                    typesBuilder.AddAssemblyTypes(assemblyPath);
                }

                // Build follows all AddAssemblyTypes calls and precedes reading Assembly.
                typesBuilder.Build();

                // Without -c, this is the first subfolder named exactly Content directly under the
                // dlls folder, or null if there is none.
                var contentPath = options.InputContent ??
                    Directory.GetDirectories(options.InputDll).FirstOrDefault(x => Path.GetFileName(x) == "Content");
                var contentExportPath = options.OutputContent ?? contentPath;

                var converter = new ContentConverter(typesBuilder.Assembly);
                converter.Convert(contentPath, contentExportPath);
            }
        }
    }
}
