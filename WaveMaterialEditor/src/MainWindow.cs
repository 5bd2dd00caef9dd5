/*
 * Runs the material editor window, which takes up to four positional arguments: project path,
 * folder path, .wmat file and project assembly path. Nothing is loaded until the embedded viewport
 * reports its game initialized; then OnStart loads the project, fills the shader list and either
 * opens the existing .wmat or selects StandardMaterial. The combo boxes, color button and Create
 * button only send messenger messages, which the viewport's game handles. After writing the file
 * the game sends ExitMessage, which comes back here to Exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Model;

using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Services;

namespace WaveMaterialEditor
{
    public partial class MainWindow: Gtk.Window
    {
        #region Fields

        /// <summary>
        /// Material types offered in cShader, in the same order as its entries, so IndexOf on a
        /// type gives its combo index; OnCShaderChanged matches by Name, so two types with the same
        /// name resolve to the first.
        /// </summary>
        private List<TypeInfo> materials;
        private string folderPath;
        private string wmatFile;
        private Assembly materialAssembly;
        private Assembly projectAssembly;
        /// <summary>
        /// Id read from an opened .wmat and sent with every MaterialChangedMessage, so an update
        /// keeps the file's Id; it stays null for a new file.
        /// </summary>
        private string materialId;
        private string projectPath;

        #endregion

        #region Resolution Editor

        /// <summary>
        /// Bounds in pixels for the width of the right-hand property pane, enforced in the
        /// SizeAllocated handler below.
        /// </summary>
        const int MinSize = 400;
        const int MaxSize = 800;

        #endregion

        #region Constructor

        public MainWindow(string[] args)
            : base(Gtk.WindowType.Toplevel)
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();

            this.materialAssembly = Assembly.Load("WaveEngine.Materials");

            // Missing trailing arguments leave their fields null; with only a project path, for
            // example, no file is opened and Create does nothing.
            if (args.Length > 0)
            {
                this.projectPath = args[0];
            }

            if (args.Length > 1)
            {
                this.folderPath = args[1];
            }

            if (args.Length > 2)
            {
                this.wmatFile = args[2];
                this.Title = string.Format("{0} - Material Editor", System.IO.Path.GetFileNameWithoutExtension(this.wmatFile));
            }

            // A path that does not exist is ignored, and OnStart then falls back to the first
            // assembly the Roslyn service holds after the project loads.
            if (args.Length > 3)
            {
                var assemblyPath = args[3];
                if (File.Exists(assemblyPath))
                {
                    this.projectAssembly = Assembly.LoadFile(assemblyPath);
                }
            }

            this.cBackground.Color = new Gdk.Color(128, 128, 128);

            // Registered before the viewport starts, so the ExitMessage the game sends after
            // saving is always caught.
            this.RegisterMessages();

            this.viewport.Initialized += (sender, game) =>
            {
                this.OnStart();
            };

            // Example with both widths 913 and the divider at 600: the right pane would be 313 px,
            // below MinSize, so the divider moves to 913 - 400 = 513.
            this.hpaned1.SizeAllocated += (sender, args2) =>
            {
                int distance = this.hpaned1.Allocation.Width - this.hpaned1.Position;
                if (distance < MinSize)
                {
                    this.hpaned1.Position = this.Allocation.Width - MinSize;
                }
                else if (distance > MaxSize)
                {
                    this.hpaned1.Position = this.Allocation.Width - MaxSize;
                }
            };
        }

        #endregion

        #region Private Methods

        #region Game Events

        /// <summary>
        /// Runs once per viewport initialization; the window stays insensitive until the queued UI
        /// block finishes, so no handler sees a half-filled shader list.
        /// </summary>
        private async void OnStart()
        {
            this.Sensitive = false;

            if (!string.IsNullOrEmpty(this.projectPath))
            {
                await WaveEditorServices.ProjectService.LoadProject(this.projectPath, false, AssetFilter.Language);

                if (this.projectAssembly == null)
                {
                    this.projectAssembly = WaveEditorServices.RoslynService.AssemblyList.FirstOrDefault();
                }
            }

            // The code after the await may continue off the GTK thread, so all widget work is
            // queued back onto it here.
            Gtk.Application.Invoke(delegate
            {
                this.GetShaderList();

                // The preview reads the project's assets where the load exports them, as the
                // editor's viewport does.
                WaveEngine.Framework.Game.Current.Application.Adapter.IOManager.Location = WaveEditorServices.ProjectService.TempWPKDirectory;

                // Setting cShader.Active fires OnCShaderChanged, which sends a fresh default
                // instance of the type; the loaded material is sent afterwards so it replaces that
                // default in the preview.
                if (this.wmatFile != null && File.Exists(this.wmatFile))
                {
                    var model = WaveEditorServices.SerializationService.Deserialize<MaterialModel>(this.wmatFile);
                    model.Path = this.wmatFile;
                    var material = model.Material;
                    this.materialId = model.Id;
                    // Create overwrites the same file, so the label reflects that it updates an
                    // existing material.
                    bCreate.Label = "Update";
                    this.cShader.Active = this.materials.IndexOf(material.GetType().GetTypeInfo());
                    this.propertyPanel.CurrentInstance = new WaveEditor.Core.ViewModels.SimpleObjectVM(material, null);
                    WaveEditorServices.MessengerService.Send(new MaterialChangedMessage(material, this.materialId));
                }
                else
                {
                    // For a new file, selecting StandardMaterial lets OnCShaderChanged create and
                    // send its default instance.
                    this.cShader.Active = this.materials.IndexOf(typeof(WaveEngine.Materials.StandardMaterial).GetTypeInfo());
                }

                this.Sensitive = true;
            });
        }

        #endregion

        #region Messages

        private void RegisterMessages()
        {
            WaveEditorServices.MessengerService.Register<ExitMessage>(this, (p) =>
            {
                this.Exit();
            }, true);
        }

        private void UnregisterMessages()
        {
            WaveEditorServices.MessengerService.Unregister<ExitMessage>(this);
        }

        #endregion

        #region Utils

        /// <summary>
        /// If reading the project assembly's types throws, the exception is written to the console
        /// and only the engine's materials are offered. Only Material subclasses marked
        /// [DataContract] are kept, since .wmat files are written with the data contract
        /// serializer.
        /// </summary>
        private void GetShaderList()
        {
            this.materials = new List<TypeInfo>();

            var list = this.materialAssembly.DefinedTypes.ToList();
            try
            {
                if (this.projectAssembly != null)
                {
                    list.AddRange(this.projectAssembly.DefinedTypes.ToList());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            foreach (var typeInfo in list)
            {
                if (typeInfo.IsSubclassOf(typeof(Material)) && typeInfo.IsDefined(typeof(System.Runtime.Serialization.DataContractAttribute)))
                {
                    this.materials.Add(typeInfo);
                    this.cShader.AppendText(typeInfo.Name);
                }
            }
        }

        /// <summary>
        /// Unregistering first keeps a further ExitMessage from calling back in while the viewport
        /// is torn down and the GTK loop ends.
        /// </summary>
        private void Exit()
        {
            this.UnregisterMessages();

            this.viewport.Destroy();
            Gtk.Application.Quit();
        }


        #endregion

        #region Viewport toolbar handlers

        /// <summary>
        /// ActiveText is parsed case-insensitively as a ModelTypes name; a combo text that matches
        /// no name, such as a translated one, sends nothing.
        /// </summary>
        protected void OnCModelChanged(object sender, EventArgs e)
        {
            ModelTypeMessage.ModelTypes modelType;
            if (Enum.TryParse(this.cModel.ActiveText, true, out modelType))
            {
                WaveEditorServices.MessengerService.Send(new ModelTypeMessage(modelType));
            }
        }


        /// <summary>
        /// Gdk channels run from 0 to 65535 and are scaled to 0–1 floats, with alpha fixed at 1.
        /// For example, Red 32896 becomes about 0.502.
        /// </summary>
        protected void OnCBackgroundColorSet(object sender, EventArgs e)
        {
            var colorButton = sender as ColorButton;
            var originalColor = colorButton.Color;
            var color = new WaveEngine.Common.Graphics.Color(originalColor.Red / (float)ushort.MaxValue, originalColor.Green / (float)ushort.MaxValue, originalColor.Blue / (float)ushort.MaxValue, 1.0f);

            WaveEditorServices.MessengerService.Send(new BackgroundColorMessage(color));
        }

        /// <summary>
        /// Each change discards the current edits and builds a default instance of the chosen type.
        /// A type without a parameterless constructor only produces an error dialog, and the
        /// previous material stays in the preview.
        /// </summary>
        protected void OnCShaderChanged(object sender, EventArgs e)
        {
            var materialName = this.cShader.ActiveText;

            var materialTypeInfo = this.materials.Where(t => t.Name == materialName).FirstOrDefault();
            if (materialTypeInfo != null)
            {
                if (materialTypeInfo.GetConstructor(System.Type.EmptyTypes) != null)
                {
                    var materialObject = (Material)Activator.CreateInstance(materialTypeInfo);

                    this.propertyPanel.CurrentInstance = new WaveEditor.Core.ViewModels.SimpleObjectVM(materialObject, null);

                    WaveEditorServices.MessengerService.Send(new MaterialChangedMessage(materialObject, this.materialId));
                }
                else
                {
                    this.ShowMessageDialog(new UserPromptMessage("Create instance error", "Shader hasn't parameterless constructor", UserPromptMessage.MessageType.Error));
                }
            }
        }
        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// RetVal = true stops GTK from destroying the window itself; Exit tears down the viewport
        /// and quits instead.
        /// </summary>
        protected void OnDeleteEvent(object sender, DeleteEventArgs a)
        {
            this.Exit();
            a.RetVal = true;
        }

        protected void OnBCancelClicked(object sender, EventArgs e)
        {
            this.Exit();
        }

        /// <summary>
        /// The game does the rendering and saving and then sends ExitMessage. Without a .wmat path
        /// the click has no effect.
        /// </summary>
        protected void OnBCreateClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.wmatFile))
            {
                WaveEditorServices.MessengerService.Send(new CreateMaterialFileMessage(this.wmatFile));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Work is queued through Application.Invoke, so this can be called from any thread. The
        /// UserPromptMessage type name must also be a Gtk.MessageType name, or Enum.Parse throws.
        /// </summary>
        public void ShowMessageDialog(UserPromptMessage message)
        {
            Gtk.Application.Invoke((a, b) =>
            {
                Gtk.MessageType messageType = (Gtk.MessageType)Enum.Parse(typeof(Gtk.MessageType), message.Type.ToString());
                MessageDialog dlg = new MessageDialog(this, DialogFlags.Modal, messageType, ButtonsType.Close, true, message.Message);
                dlg.Title = message.Title;
                dlg.Modal = false;
                dlg.Run();
                dlg.Destroy();
            });
        }

        #endregion
    }
}
