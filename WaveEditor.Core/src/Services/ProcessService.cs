/*
 * Launches external programs, folders and URLs for the editor, routing each launch through
 * StartProcess. StartProcess starts the process on the thread pool, waits for it to exit and
 * returns a task with its exit code and captured standard output. The material editor and asset
 * viewer flags are set before a launch and cleared in finally once StartProcess completes, so a
 * second request while one is still running only shows a message. The void helpers do not await
 * the returned task and return as soon as the launch is queued.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Shared.Helpers;
using WaveEngine.Common.Graphics;
using WaveEngine.Materials;

namespace WaveEditor.Core.Services
{
    public class ProcessService
    {
        private const string PROCESSCATEGORY = "PROCESS";
        private const string Updater = "WaveUpdater.exe";

        private bool assetViewerOpened = false;
        private bool materialEditorOpened = false;

        public ProcessService()
        {
        }

        public void StartUrl(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        public async Task StartMaterialEditor(string folder, string material)
        {
            if (!this.materialEditorOpened)
            {
                // Without a project the method returns before setting the flag, and no message is
                // shown.
                if (WaveEditorServices.ProjectService.CurrentProject == null)
                {
                    return;
                }
                this.materialEditorOpened = true;

                string projectPath = WaveEditorServices.ProjectService.CurrentProject.FullPath;
                string editorPath = WaveEditorServices.ConfigurationService.GetPreferenceProperty("MaterialEditorPath") as string;

                // The first assembly in RoslynService.AssemblyList is passed as the fourth
                // argument, or an empty string when the list is empty.
                var baseAssemblyPath = WaveEditorServices.RoslynService.AssemblyList.FirstOrDefault()?.Location ?? string.Empty;
                var command = editorPath;
                var args = $"\"{projectPath}\" \"{folder}\" \"{material}\" \"{baseAssemblyPath}\"";

                try
                {
                    // A missing MaterialEditorPath preference leaves command null, so the start
                    // throws and the await rethrows after finally has reset the flag.
                    await this.StartProcess(command, args, string.Empty, false, false, false);
                }
                finally
                {
                    // Reset even if StartProcess throws, so the editor can be opened again.
                    this.materialEditorOpened = false;
                }
            }
            else
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Material Editor", "Material Editor already opened", UserPromptMessage.MessageType.Info));
            }
        }
        public async Task StartAssetViewer(string asset)
        {
            if (!this.assetViewerOpened)
            {
                string projectPath = WaveEditorServices.ProjectService.CurrentProject.FullPath;
                string editorPath = WaveEditorServices.ConfigurationService.GetPreferenceProperty("AssetViewerPath") as string;

                // An empty or missing AssetViewerPath preference shows an error prompt instead of
                // launching, and the flag is never set.
                if (!string.IsNullOrEmpty(editorPath))
                {
                    this.assetViewerOpened = true;

                    var command = editorPath;
                    var args = $"\"{projectPath}\" \"{asset}\"";

                    try
                    {
                        await this.StartProcess(command, args, string.Empty, false, false, false);
                    }
                    finally
                    {
                        this.assetViewerOpened = false;
                    }
                }
                else
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Asset Viewer", "Asset Viewer path not found", UserPromptMessage.MessageType.Error));
                }
            }
            else
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Asset Viewer", "Asset Viewer already opened", UserPromptMessage.MessageType.Info));
            }
        }

        public async Task RunApp(string applicationPath, string arguments)
        {
            var workingDirectory = Path.GetDirectoryName(applicationPath);
            // The working directory is the app's folder; output is captured into the log, which
            // also turns shell execution off.
            await this.StartProcess(applicationPath, arguments, workingDirectory, false, true, false);
        }

        public void StartFolder(string path)
        {
            this.StartProcess(path, string.Empty, string.Empty, false, false, true);
        }

        public void StartFolderWithSelectedFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                string command = "explorer";
                // explorer /select opens the parent folder with the file highlighted; a directory
                // path just opens that folder, and a path that exists as neither does nothing.
                string args = string.Format("/select,{0}", FileUtils.ToBackwardSlash(filePath));
                this.StartProcess(command, args, string.Empty, false, false, true);
                return;
            }

            if (Directory.Exists(filePath))
            {
                this.StartFolder(filePath);
            }
        }

        public void StartWaveUpdater()
        {
            // Launched by bare file name with a null working directory, and with its output
            // captured into the log.
            this.StartProcess(ProcessService.Updater, null, null, false, true, false);
        }

        public void Restart()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Only the file name of the entry assembly's CodeBase is passed, not its folder.
            this.StartProcess(Path.GetFileName(entryAssembly.CodeBase), null, string.Empty, false, true, false);
        }

        public void StartSolution()
        {
            if (WaveEditorServices.ProjectService.CurrentProject != null)
            {
                var sln = WaveEditorServices.ProjectService.CurrentProject.SlnPath;
                var pathUrl = string.Format("file://{0}", sln);
                this.StartProcess(pathUrl, string.Empty, string.Empty, true, false, true);
            }
            else
            {
                WaveEditorServices.LogService.WriteWarning(this.GetType().Name, "There isn't any project loaded");
            }
        }

        /// <summary>
        /// Resolves with ExitCode and Output; ExitCode stays -1 when Process.Start returns null, as
        /// when the shell hands the file to an already running program. A start failure is
        /// published to the log and faults the task, and the later TrySetResult is then ignored.
        /// </summary>
        public Task<ProcessResult> StartProcess(
            string executablePath,
            string arguments,
            string workingDirectory,
            bool isHidden,
            bool isCaptureOutput,
            bool useShell,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<ProcessResult>();

            var result = new ProcessResult();

            Task.Run(
                () =>
                {
                    // A token cancelled before start completes the returned task as cancelled.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                        return;
                    }

                    var exitCode = -1;
                    var sb = new StringBuilder();

                    // Capturing needs redirection, which requires UseShellExecute to be off, so
                    // useShell only takes effect when isCaptureOutput is false.
                    var startInfo =
                        new ProcessStartInfo
                        {
                            FileName = executablePath,
                            Arguments = arguments,
                            WorkingDirectory = workingDirectory,
                            RedirectStandardOutput = isCaptureOutput,
                            RedirectStandardError = isCaptureOutput,
                            CreateNoWindow = isHidden,
                            UseShellExecute = !isCaptureOutput && useShell != false
                        };

                    if (isCaptureOutput)
                    {
                        startInfo.StandardOutputEncoding = Encoding.UTF8;
                        startInfo.StandardErrorEncoding = Encoding.UTF8;
                    }

                    try
                    {
                        var proc = System.Diagnostics.Process.Start(startInfo);

                        if (proc != null)
                        {
                            if (isCaptureOutput)
                            {
                                // Standard output goes to the log as info and into Output, while
                                // standard error only goes to the log as errors. The final null
                                // line that ends standard output still reaches AppendLine, so
                                // lines a and b give Output a, b and an empty line, each followed
                                // by Environment.NewLine.
                                proc.OutputDataReceived += this.CaptureOutputDataReceived;
                                proc.ErrorDataReceived += this.CaptureOutputErrorDataReceived;
                                proc.OutputDataReceived += (e, a) => sb.AppendLine(a.Data);

                                proc.BeginOutputReadLine();
                                proc.BeginErrorReadLine();
                            }

                            // With asynchronous reading started, WaitForExit without a timeout
                            // also waits for both redirected streams to end, so the builder is
                            // complete when it is read below.
                            proc.WaitForExit();
                            exitCode = proc.ExitCode;
                            if (isCaptureOutput)
                            {
                                proc.OutputDataReceived -= this.CaptureOutputDataReceived;
                                proc.ErrorDataReceived -= this.CaptureOutputErrorDataReceived;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WaveEditorServices.LogService.PublishException(ex);
                        tcs.TrySetException(ex);
                        sb.Clear();
                    }

                    result.ExitCode = exitCode;
                    result.Output = sb.ToString();

                    tcs.TrySetResult(result);
                });

            return tcs.Task;
        }

        private void CaptureOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                WaveEditorServices.LogService.WriteInfo(ProcessService.PROCESSCATEGORY, e.Data);
            }
        }

        private void CaptureOutputErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                WaveEditorServices.LogService.TraceError(ProcessService.PROCESSCATEGORY, e.Data);
            }
        }
    }
}
