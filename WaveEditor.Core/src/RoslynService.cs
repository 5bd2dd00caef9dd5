/*
 * Compiles the open solution in memory with Roslyn, loads the results into the current AppDomain,
 * and watches the solution folder to request a reload when sources or project files change.
 * LoadProject starts RecompileSolutionAsync, which opens an MSBuild workspace, compiles projects
 * in dependency order through RecompileProject, stops at the first failure, and replaces
 * AssemblyList only if every project builds. Each compile writes a build-numbered dll, pdb and xml
 * into the assembly cache and embeds shader files found by FindResources. Reference paths picked
 * while compiling are recorded for the AssemblyResolve handler. The watcher is off during a pass
 * and is turned back on when the pass ends without an exception.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.MSBuild;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common.Helpers;

namespace WaveEditor.Core
{
    public class RoslynService
    {
        /// <summary>
        /// File names whose changes never trigger a reload, compared against the bare file name in
        /// CheckChange.
        /// </summary>
        private static string[] ignoreFileNames = { "WaveContent.cs" };

        /// <summary>
        /// Build output folders anywhere under the solution folder: what a build writes there
        /// (such as obj/Debug/*.AssemblyAttribute.cs) is no change of the game's scripts.
        /// </summary>
        private static string[] ignoreFolderNames = { "bin", "obj" };

        /// <summary>
        /// Only paths ending in one of these (case-sensitive) can trigger a reload, so editing, for
        /// example, a texture under the solution folder does nothing here.
        /// </summary>
        private static string[] watchFileExtensions = { ".cs", ".csproj", ".shproj", ".projitems", ".sln" };

        /// <summary>
        /// A folder holding a file with one of these extensions is a project root for
        /// FindResources, and resource names are made relative to that project file.
        /// </summary>
        private static string[] projectExtensions = { ".csproj", ".shproj" };

        /// <summary>
        /// Files with these extensions, found at or below a project root, are embedded as manifest
        /// resources in the compiled assemblies.
        /// </summary>
        private static string[] resourceExtensions = { ".vert", ".frag", ".geom", ".fxo" };

        private const string ROSLYNSERVICENAME = "ROSLYNSERVICE";

        /// <summary>
        /// Folder name created under the project's intermediate directory to hold the compiled dll,
        /// pdb and xml files and the workspace's obj output.
        /// </summary>
        private const string AssemblyCache = "AssemblyCache";
        /// <summary>
        /// Preprocessor symbol added to every project's parse options, so game code can use #if
        /// WAVEENGINE_EDITOR to compile editor-only branches.
        /// </summary>
        private const string WAVE_EDITOR_SYMBOL = "WAVEENGINE_EDITOR";

        private string assemblyCachePath;
        /// <summary>
        /// Assemblies from the last fully successful pass; GetTypes reads only from this list.
        /// </summary>
        private List<Assembly> assemblyList;
        /// <summary>
        /// Accumulates every list that a successful pass replaced; nothing in this class clears it,
        /// so it grows with each successful rebuild.
        /// </summary>
        private List<Assembly> previousAssemblyList;
        /// <summary>
        /// Maps a compilation's assembly name, without the build suffix, to the assembly just built
        /// in the current pass; cleared at the start of each pass.
        /// </summary>
        private Dictionary<string, Assembly> assemblyDictionary;
        /// <summary>
        /// Next build number per solution path; its value becomes the suffix of every assembly name
        /// in the next pass.
        /// </summary>
        private Dictionary<string, int> buildNumberPerProject;
        private ProjectVM projectVM;
        private MSBuildWorkspace msWorkspace;
        private Solution solution;
        /// <summary>
        /// Build number of the pass in progress, read from buildNumberPerProject and used by
        /// RecompileProject for file and assembly names.
        /// </summary>
        private int buildNumber;
        private FileSystemWatcher projectFileWatcher;
        /// <summary>
        /// Assembly identity to file path for each reference used in the current pass, rebuilt
        /// every pass and consulted by the AssemblyResolve handler.
        /// </summary>
        private Dictionary<AssemblyName, string> referencedAssemblyList;

        public List<Assembly> AssemblyList
        {
            get
            {
                return this.assemblyList;
            }
        }

        public IEnumerable<Assembly> PreviousAssemblyList
        {
            get
            {
                return this.previousAssemblyList;
            }
        }

        public RoslynService()
        {
            buildNumber = 0;
            this.assemblyList = new List<Assembly>();
            this.previousAssemblyList = new List<Assembly>();
            this.assemblyDictionary = new Dictionary<string, Assembly>();
            this.buildNumberPerProject = new Dictionary<string, int>();
            this.referencedAssemblyList = new Dictionary<AssemblyName, string>();

            // Closing a project drops the watcher and the workspace; the loaded assemblies stay in
            // AssemblyList.
            WaveEditorServices.ProjectService.OnProjectClosed += (e, s) =>
            {
                this.UnloadProject();
            };

            // When the runtime cannot find an assembly, its full name (name, version, culture,
            // public key token) is matched against the references of the last pass and the file is
            // loaded from the recorded path; returning null lets the normal load failure proceed.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var assemblyNameResolved = this.referencedAssemblyList.FirstOrDefault(fi => fi.Key.FullName == args.Name); // This here are the DLLs that we found in build, that SHOULD be the correct loaded ones

                if (assemblyNameResolved.Key == null || assemblyNameResolved.Value == null)
                {
                    return null;
                }
                else
                {
                    return Assembly.LoadFrom(assemblyNameResolved.Value);
                }
            };
        }

        /// <summary>
        /// Needs a current project with a solution path; otherwise it logs an error and leaves
        /// every list unchanged.
        /// </summary>
        public async Task LoadProject()
        {
            this.projectVM = WaveEditorServices.ProjectService.CurrentProject;

            if (this.projectVM == null || string.IsNullOrEmpty(this.projectVM.SlnPath))
            {
                WaveEditorServices.LogService.TraceError(ROSLYNSERVICENAME, "There isn't a project loaded");
                return;
            }

            await this.RecompileSolutionAsync();
        }

        /// <summary>
        /// Can run with no project loaded, since both the watcher and the workspace steps tolerate
        /// null fields.
        /// </summary>
        public void UnloadProject()
        {
            this.DisableFileWatcher();

            this.projectVM = null;

            if (this.msWorkspace != null)
            {
                this.msWorkspace.Dispose();
                this.msWorkspace = null;
                this.solution = null;
            }
        }

        /// <summary>
        /// Scans only AssemblyList: with a null filter every defined type is returned, otherwise
        /// only those ReflectionHelper treats as assignable to the filter. A new list is built on
        /// each call.
        /// </summary>
        public List<Type> GetTypes(Type filter = null)
        {
            List<Type> typeList = new List<Type>();

            foreach (Assembly assembly in this.assemblyList)
            {
                foreach (System.Reflection.TypeInfo type in assembly.DefinedTypes)
                {
                    if (filter == null || ReflectionHelper.IsAssignableFrom(filter, type))
                    {
                        typeList.Add(type);
                    }
                }
            }

            return typeList;
        }

        /// <summary>
        /// One full rebuild of the solution; any exception is logged with its message and not
        /// rethrown.
        /// </summary>
        private async Task RecompileSolutionAsync()
        {
            try
            {
                // Stopped first so that changes made while compiling do not send
                // ReloadProjectMessage.
                this.DisableFileWatcher();

                this.CreateAssemblyCacheDirectory();


                // Trace: the first pass for a solution finds no entry, or the 0 added by
                // CreateAssemblyCacheDirectory, so buildNumber is 0 and 1 is stored; the next pass
                // builds with 1 and stores 2, giving Game_0.dll, then Game_1.dll.
                if (!this.buildNumberPerProject.TryGetValue(this.projectVM.SlnPath, out buildNumber))
                {
                    buildNumber = 0;
                }

                this.buildNumberPerProject[this.projectVM.SlnPath] = buildNumber + 1;

                // The workspace's design-time build still compiles under xbuild's targets: its
                // intermediate files go under the assembly cache, out of the launcher's own obj
                // folder, where they would pass for the game's up-to-date build.
                var props = new Dictionary<string, string>() { { "CheckForSystemRuntimeDependency", "true" }, { "IntermediateOutputPath", Path.Combine(this.assemblyCachePath, "obj") + "/" } };
                // Each pass opens the solution in a new workspace, so project files and sources
                // are read from disk again.
                this.msWorkspace = MSBuildWorkspace.Create(props);

                // If true is set, the referenced projects are resolved using regular msbuild resolution
                msWorkspace.LoadMetadataForReferencedProjects = true;

                this.solution = this.msWorkspace.OpenSolutionAsync(this.projectVM.SlnPath).Result;

                // Dependencies come before the projects that use them, so a referenced project is
                // built, loaded and added to assemblyDictionary before its dependents compile.
                var projectIds = this.solution.GetProjectDependencyGraph().GetTopologicallySortedProjects();


                // Both maps describe only the current pass; entries kept from an earlier pass
                // would send references to assemblies of an older build number.
                this.assemblyDictionary.Clear();
                this.referencedAssemblyList.Clear();

                List<Assembly> assembliesToLoad = new List<Assembly>();
                foreach (var projectID in projectIds)
                {
                    var assembly = await this.RecompileProject(projectID);
                    if (assembly != null)
                    {
                        assembliesToLoad.Add(assembly);
                    }
                    else
                    {
                        // One failure empties the list so the check below keeps the previous
                        // assemblies; later projects are not compiled.
                        assembliesToLoad.Clear();
                        break;
                    }
                }

                // If any assembly could not be built, don't update the project.
                if (assembliesToLoad.Count > 0)
                {
                    this.previousAssemblyList.AddRange(this.assemblyList);
                    this.assemblyList.Clear();
                    this.assemblyList.AddRange(assembliesToLoad);
                }

                // Reached also after a failed compile, as long as nothing threw, so a later edit
                // can trigger another reload.
                this.EnableFileWatcher();
            }
            catch (Exception ex)
            {
                WaveEditorServices.LogService.TraceError(ROSLYNSERVICENAME, "Recompile error: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads every .dll and .exe directly inside execPath, not its subfolders, whose simple
        /// name is not already loaded, and appends each to AssemblyList; the extension test ignores
        /// case.
        /// </summary>
        private void LoadAssemblies(string execPath)
        {
            DirectoryInfo assemblyDi = new DirectoryInfo(execPath);

            foreach (var file in assemblyDi.GetFiles())
            {
                if (file.Extension.ToLower() == ".dll" || file.Extension.ToLower() == ".exe")
                {
                    Assembly assembly = this.LoadAssembly(file.FullName);
                    if (assembly != null)
                    {
                        this.assemblyList.Add(assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the file's name through a reflection-only load, then loads it for execution only
        /// if no assembly with the same simple name is in the AppDomain; otherwise returns null,
        /// whatever the versions.
        /// </summary>
        private Assembly LoadAssembly(string assemblyPath)
        {
            Assembly assembly = null;
            var alreadyLoaded = false;
            Assembly toLoadAss = Assembly.ReflectionOnlyLoadFrom(assemblyPath);

            foreach (Assembly al in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (toLoadAss.GetName().Name == al.GetName().Name)
                {
                    alreadyLoaded = true;
                    break;
                }
            }

            if (!alreadyLoaded)
            {
                assembly = Assembly.LoadFrom(assemblyPath);
            }

            return assembly;
        }

        /// <summary>
        /// Sets assemblyCachePath; on the first pass for a solution with an existing cache folder
        /// it registers build number 0 and deletes the files directly in that folder, keeping
        /// subfolders such as obj.
        /// </summary>
        private void CreateAssemblyCacheDirectory()
        {
            if (this.projectVM == null)
            {
                WaveEditorServices.LogService.TraceError(ROSLYNSERVICENAME, "There isn't a project loaded");
                return;
            }

            this.assemblyCachePath = Path.Combine(this.projectVM.IntermediateDirectory, RoslynService.AssemblyCache);

            if (!Directory.Exists(this.assemblyCachePath))
            {
                Directory.CreateDirectory(this.assemblyCachePath);
            }
            else
            {
                // First launch, delete all previous assemblies
                if (!this.buildNumberPerProject.ContainsKey(this.projectVM.SlnPath))
                {
                    this.buildNumberPerProject.Add(this.projectVM.SlnPath, 0);

                    foreach (var file in Directory.GetFiles(assemblyCachePath))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Compiles one project with the editor symbol, rewritten references and embedded resources
        /// into the cache, and returns the loaded assembly, or null after logging diagnostics and
        /// prompting the user.
        /// </summary>
        private async Task<Assembly> RecompileProject(ProjectId projectID)
        {
            Assembly projectAssembly = null;

            var project = this.solution.GetProject(projectID);

            // Define WAVEENGINE_EDITOR symbol
            var preprocessSymbols = project.ParseOptions.PreprocessorSymbolNames.ToList();
            preprocessSymbols.Add(WAVE_EDITOR_SYMBOL);

            // Replacing the parse options makes Roslyn parse the project's documents again with
            // the extra symbol before GetCompilationAsync builds the compilation.
            project = project.WithParseOptions(((CSharpParseOptions)project.ParseOptions).WithPreprocessorSymbols(preprocessSymbols.ToArray()));
            Compilation projectCompilation = await project.GetCompilationAsync();

            // ToList takes a snapshot because projectCompilation is reassigned inside the loop.
            // References whose display text contains .NET are left as they are; every other one
            // points either at an assembly built in this pass or at a same-named assembly already
            // loaded, and its identity and path are stored for AssemblyResolve.
            foreach (var reference in projectCompilation.References.ToList())
            {
                // Add References

                // we don't want .NET references
                if (!reference.Display.Contains(".NET"))
                {
                    MetadataReference replaceReference = null;

                    Assembly alreadyLoadedAssembly;
                    if (this.assemblyDictionary.TryGetValue(reference.Display, out alreadyLoadedAssembly))
                    {
                        replaceReference = MetadataReference.CreateFromFile(alreadyLoadedAssembly.Location);
                    }
                    else
                    {
                        replaceReference = MetadataReference.CreateFromFile(this.CheckAssembly(reference.Display));
                    }

                    if (replaceReference != null)
                    {
                        projectCompilation = projectCompilation.ReplaceReference(reference, replaceReference);
                        this.referencedAssemblyList.Add(AssemblyName.GetAssemblyName(replaceReference.Display), replaceReference.Display);
                    }
                    else
                    {
                        this.referencedAssemblyList.Add(AssemblyName.GetAssemblyName(reference.Display), reference.Display);
                    }
                }
            }

            // Example: assembly Game on build 2 becomes Game_2, written as Game_2.dll, Game_2.pdb
            // and Game_2.xml, so each pass loads an assembly under a name not yet in the
            // AppDomain.
            var assemblyName = projectCompilation.AssemblyName + "_" + this.buildNumber;
            var fullPath = Path.Combine(assemblyCachePath, assemblyName);
            var assemblyFilePath = fullPath + ".dll";
            var pdbFilePath = fullPath + ".pdb";
            var xmlFilePath = fullPath + ".xml";
            var resourceDescriptionList = this.SearchResourceFiles(assemblyName);
            var syntaxTrees = projectCompilation.SyntaxTrees;
            var references = projectCompilation.References;
            var compilationOptions = (CSharpCompilationOptions)projectCompilation.Options;
            EmitResult result;

            // Portable debug information: the Windows PDB writer does not run under Mono.
            using (var assemblyStream = File.Create(assemblyFilePath))
            using (var pdbStream = File.Create(pdbFilePath))
            using (var xmlStream = File.Create(xmlFilePath))
            {
                // A new CSharpCompilation is built from the parts so it carries the suffixed
                // assembly name, while its references include the replacements made above.
                result = CSharpCompilation.Create(
                        assemblyName,
                        syntaxTrees,
                        references,
                        compilationOptions)
                    .Emit(assemblyStream, pdbStream, xmlStream, manifestResources: resourceDescriptionList, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
            }

            if (result.Success)
            {
                // Add the assembly to main AppDomain
                projectAssembly = Assembly.LoadFrom(assemblyFilePath);

                // Keyed by the compilation's own assembly name, without the build suffix.
                this.assemblyDictionary.Add(projectCompilation.AssemblyName, projectAssembly);
                WaveEditorServices.LogService.WriteInfo(ROSLYNSERVICENAME, project.Name + " compilation SUCCESS");
            }
            else
            {
                // error gathers every diagnostic for the log, while errorLog holds only the header
                // and a pointer to the console for the user prompt.
                var error = new StringBuilder();
                var errorLog = new StringBuilder();

                error.Append("FAIL to compile project: ").AppendLine(project.FilePath);
                errorLog.AppendLine(error.ToString());

                foreach (var message in result.Diagnostics)
                {
                    error.AppendLine(message.ToString());
                }

                WaveEditorServices.LogService.TraceError(ROSLYNSERVICENAME, error.ToString());

                errorLog.AppendLine("Please, see the console log for more information.");

                // Notify user
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Build Error", errorLog.ToString(), UserPromptMessage.MessageType.Error));
            }

            return projectAssembly;
        }

        /// <summary>
        /// The search starts at the solution folder, so every project's compilation receives the
        /// resources found under all project folders in it.
        /// </summary>
        private List<ResourceDescription> SearchResourceFiles(string assemblyName)
        {
            List<ResourceDescription> resources = new List<ResourceDescription>();
            FindResources(Path.GetDirectoryName(this.solution.FilePath), assemblyName, ref resources, null);

            return resources;
        }

        /// <summary>
        /// Walks the tree depth first, and project carries the nearest project file found in the
        /// current folder or above it. Example: with project /S/Game/Game.csproj,
        /// /S/Game/Shaders/a.frag becomes Shaders/a.frag and then Game_2.Shaders.a.frag. Files
        /// above every project folder are skipped.
        /// </summary>
        private static void FindResources(string baseDirectory, string assemblyName, ref List<ResourceDescription> resources, string project)
        {
            DirectoryInfo di = new DirectoryInfo(baseDirectory);
            FileInfo[] allFiles = di.GetFiles();

            List<FileInfo> projectFileInfo = allFiles.Where(f => projectExtensions.Contains(f.Extension)).ToList();
            if (projectFileInfo.Count > 0)
            {
                // Update project root path
                project = projectFileInfo.First().FullName;
            }

            if (project != null)
            {
                var resourceFiles = allFiles.Where(f => resourceExtensions.Contains(f.Extension));
                if (resourceFiles.Count() > 0)
                {
                    foreach (var file in resourceFiles)
                    {
                        // MakeRelativeUri works from the project file's folder, since the last
                        // segment of the base URI is a file name.
                        Uri projectUri = new Uri(project);
                        Uri resoruceUri = new Uri(file.FullName);
                        string resourceRelativePath = projectUri.MakeRelativeUri(resoruceUri).OriginalString;

                        // Replace all path separators with .
                        resourceRelativePath = resourceRelativePath.Replace('/', '.');

                        // Prepend assembly name
                        resourceRelativePath = resourceRelativePath.Insert(0, assemblyName + ".");
                        ResourceDescription resource = new ResourceDescription(
                            resourceRelativePath,
                            () => System.IO.File.OpenRead(file.FullName),
                            isPublic: true);
                        resources.Add(resource);
                    }
                }
            }

            var dirs = di.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                FindResources(dir.FullName, assemblyName, ref resources, project);
            }
        }

        /// <summary>
        /// Returns the location of an already loaded assembly with the same simple name, or loads
        /// the file and returns its own path; AssemblyName.GetAssemblyName only reads the file's
        /// identity without loading it.
        /// </summary>
        private string CheckAssembly(string assemblyPath)
        {
            var resolvedPath = assemblyPath;
            var alreadyLoaded = false;

            AssemblyName toLoadAss = AssemblyName.GetAssemblyName(assemblyPath);

            foreach (Assembly al in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (toLoadAss.Name == al.GetName().Name)
                {
                    resolvedPath = al.Location;
                    alreadyLoaded = true;
                    break;
                }
            }

            if (!alreadyLoaded)
            {
                Assembly.LoadFrom(assemblyPath);
            }

            return resolvedPath;
        }

        /// <summary>
        /// Requires projectVM to be set. It watches the whole solution folder recursively, but only
        /// Changed and Renamed events reach CheckChange, so creating or deleting a file by itself
        /// triggers nothing.
        /// </summary>
        private void EnableFileWatcher()
        {
            this.projectFileWatcher = new FileSystemWatcher()
            {
                IncludeSubdirectories = true,
                Path = this.projectVM.SolutionDirectory
            };

            // Subscribe to file changed events
            this.projectFileWatcher.Changed += this.OnFileSystemEvent;
            this.projectFileWatcher.Renamed += this.OnFileRenamed;

            this.projectFileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stops raising events and unhooks both handlers; with no watcher it returns at once.
        /// </summary>
        private void DisableFileWatcher()
        {
            if (this.projectFileWatcher == null)
            {
                return;
            }

            this.projectFileWatcher.EnableRaisingEvents = false;

            this.projectFileWatcher.Changed -= this.OnFileSystemEvent;
            this.projectFileWatcher.Renamed -= this.OnFileRenamed;
            this.projectFileWatcher = null;
        }

        /// <summary>
        /// name is the path relative to the watched folder, split on both separators so a bin or
        /// obj segment at any depth is ignored: Game/obj/Debug/x.cs is ignored, while
        /// Game/Scripts/Player.cs sends ReloadProjectMessage. Watcher events arrive on a
        /// thread-pool thread, and the message is sent from there.
        /// </summary>
        private void CheckChange(string fullPath, string name)
        {
            var mustWatch = false;

            if (!ignoreFileNames.Contains(Path.GetFileName(fullPath)) && !name.Split('/', '\\').Intersect(ignoreFolderNames).Any())
            {
                foreach (var ext in watchFileExtensions)
                {
                    if (fullPath.EndsWith(ext))
                    {
                        mustWatch = true;
                        break;
                    }
                }
            }

            if (mustWatch)
            {
                WaveEditorServices.LogService.WriteDebug(ROSLYNSERVICENAME, $"File modified: {fullPath}");
                WaveEditorServices.MessengerService.Send(new ReloadProjectMessage());
            }
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            this.CheckChange(e.FullPath, e.Name);
        }

        private void OnFileSystemEvent(object sender, FileSystemEventArgs e)
        {
            this.CheckChange(e.FullPath, e.Name);
        }
    }
}
