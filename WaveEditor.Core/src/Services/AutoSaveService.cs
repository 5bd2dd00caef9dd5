/*
 * Writes rotating backup copies of the current scene under the solution's Intermediate/Autoback
 * folder and leaves a hidden .recover file per scene that names the newest copy.
 * WriteAutobackScene serializes the scene into one of MaxAutobackFiles slots and rewrites the
 * scene's .recover file. GetAutobackSceneFilePath reads that file back to find the copy to
 * restore, and RemoveRecoverIndicator deletes all .recover files. The folder path is only known
 * after a save in the current run, so the other two methods do nothing before one.
 */
using System;
using System.IO;
using System.Linq;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Model;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework.Models;

namespace WaveEditor.Core.Services
{
    public class AutoSaveService
    {
        private const string AutobackFolder = @"Intermediate/Autoback/";
        private readonly string autobackFolderName = "Autoback";
        private string autobackFolderPath;
        /// <summary>
        /// Slot for the next backup, cycling 0, 1, 2, 0 with the default of three slots; it is not
        /// reset when the project changes.
        /// </summary>
        private int currentAutobackIndex;
        /// <summary>
        /// currentProjectId and currentScene remember the last saved target, so the folder is reset
        /// only when the project or scene changes.
        /// </summary>
        private string currentProjectId;
        private SceneVM currentScene;

        public static string MetaExtension = ".recover";
        public static int MaxAutobackFiles = 3;

        public AutoSaveService()
        {
        }

        /// <summary>
        /// Returns false without writing when no project, project model or scene is loaded.
        /// </summary>
        public bool WriteAutobackScene()
        {
            ProjectVM project = WaveEditorServices.ProjectService.CurrentProject;
            SceneVM currentScene = WaveEditorServices.ProjectService.CurrentScene;

            if (project == null || project.Model == null || currentScene == null)
            {
                return false;
            }

            // && binds tighter than ||, so this runs on a project change, including the first call
            // when no project id is stored yet, or on a scene change after an earlier save. It
            // resolves the folder and deletes every file whose extension differs from
            // SceneVM.MetaExtension.
            if (this.currentProjectId != project.Id || this.currentScene != null && this.currentScene.Id != currentScene.Id)
            {
                this.autobackFolderPath = FileUtils.PathCombine(project.SolutionDirectory, AutobackFolder);

                if (!Directory.Exists(this.autobackFolderPath))
                {
                    Directory.CreateDirectory(this.autobackFolderPath);
                }

                DirectoryInfo di = new DirectoryInfo(this.autobackFolderPath);
                foreach (FileInfo file in di.GetFiles().Where(f => f.Extension != SceneVM.MetaExtension).ToList())
                {
                    file.Delete();
                }
            }

            this.currentProjectId = project.Id;
            this.currentScene = currentScene;

            bool result = false;

            try
            {
                // With the default of three slots the fourth save overwrites AutobackFile0, the
                // fifth AutobackFile1, and so on.
                string outputFileNameCode = string.Format("AutobackFile{0}{1}", this.currentAutobackIndex, SceneVM.MetaExtension);
                string outputFileNamePathCode = FileUtils.PathCombine(this.autobackFolderPath, outputFileNameCode);
                using (var stream = new FileStream(outputFileNamePathCode, FileMode.Create))
                {
                    WaveEditorServices.SerializationService.Serialize(stream, this.currentScene.Model);
                }

                string outputFileNameMeta = string.Format("{0}{1}", this.currentScene.NameWithoutExtension, MetaExtension);
                string outputFileNamePathMeta = FileUtils.PathCombine(this.autobackFolderPath, outputFileNameMeta);
                try
                {
                    // The previous indicator is hidden, and opening a hidden file with
                    // FileMode.Create fails on Windows, so it is deleted first.
                    if (File.Exists(outputFileNamePathMeta))
                    {
                        File.Delete(outputFileNamePathMeta);
                    }

                    using (var stream = new FileStream(outputFileNamePathMeta, FileMode.Create))
                    {
                        RecoverSceneModel model = new RecoverSceneModel()
                        {
                            SceneName = this.currentScene.NameWithoutExtension,
                            FileName = outputFileNameCode
                        };

                        WaveEditorServices.SerializationService.Serialize(stream, model);
                    }
                }
                catch (Exception e)
                {
                    WaveEditorServices.LogService.TraceError(this.GetType().Name, e.Message);
                }

                // If the indicator could not be written, this attribute change throws, the outer
                // handler returns false and the slot index is not advanced.
                FileInfo fileInfo = new FileInfo(outputFileNamePathMeta);
                fileInfo.Attributes |= FileAttributes.Hidden;

                this.currentAutobackIndex = (this.currentAutobackIndex + 1) % MaxAutobackFiles;
                var message = string.Format("Auto-save current {0} scene file in {1}", this.currentScene.NameWithoutExtension, outputFileNamePathCode);
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, message);
                result = true;
            }
            catch (Exception e)
            {
                result = false;
                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Deletes every .recover indicator in the folder and leaves the backup copies in place.
        /// </summary>
        public void RemoveRecoverIndicator()
        {
            if (string.IsNullOrEmpty(this.autobackFolderPath))
            {
                return;
            }

            DirectoryInfo di = new DirectoryInfo(this.autobackFolderPath);
            foreach (FileInfo file in di.GetFiles().Where(f => f.Extension == MetaExtension).ToList())
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Returns null when no save has happened in this run, and an empty string when the scene
        /// has no indicator or the indicator cannot be read. Otherwise it returns the full path of
        /// the copy that the indicator names.
        /// </summary>
        public string GetAutobackSceneFilePath(string projectName, string sceneName)
        {
            if (string.IsNullOrEmpty(this.autobackFolderPath))
            {
                return null;
            }

            string finalResult = string.Empty;

            string recoverFileName = string.Format("{0}{1}", sceneName, MetaExtension);
            string recoverFileNamePath = FileUtils.PathCombine(this.autobackFolderPath, recoverFileName);
            if (File.Exists(recoverFileNamePath))
            {
                try
                {
                    using (var stream = new FileStream(recoverFileNamePath, FileMode.Open))
                    {
                        RecoverSceneModel model = WaveEditorServices.SerializationService.Deserialize<RecoverSceneModel>(stream);
                        if (model != null)
                        {
                            finalResult = FileUtils.PathCombine(this.autobackFolderPath, model.FileName);
                        }
                    }
                }
                catch (Exception e)
                {
                    WaveEditorServices.LogService.TraceError(this.GetType().Name, e.Message);
                }
            }

            return finalResult;
        }
    }
}
