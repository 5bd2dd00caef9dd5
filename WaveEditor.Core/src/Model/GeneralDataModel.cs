/*
 * Editor preference category serialized through a data contract, holding appearance, editing,
 * tool-path, startup and sign-in options. Defaults live in one place, SetDefaults, which the
 * constructor calls and which the serializer runs before reading stored values. The Render
 * attributes mark how each member is presented in the settings view, and Clone copies every data
 * member into a fresh instance.
 */
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Model
{
    [DataContract(Namespace = "WaveEditor.Core.Model", Name = "GeneralData")]
    public class GeneralDataModel : ISettingCategory
    {
        /// <summary>
        /// Starts at 2, the lower bound the DecimalDigits setter enforces.
        /// </summary>
        private int decimalDigits = 2;

        public GeneralDataModel()
        {
            // Passes a default StreamingContext because SetDefaults never reads its argument.
            this.SetDefaults(default(StreamingContext));
        }

        /// <summary>
        /// Reading a settings file does not run the constructor: the members the file lacks keep
        /// these defaults.
        /// </summary>
        [OnDeserializing]
        private void SetDefaults(StreamingContext context)
        {
            // ColorTheme is not set here, so a new or incomplete settings object gets Dark, the
            // enum's zero value.
            this.UndoRedoCapacity = 15;
            this.DecimalDigits = 2;

            // Tool paths default to bare executable names rather than full paths.
            this.AssetViewerPath = "WaveAssetViewer.exe";
            this.MaterialEditorPath = "WaveMaterialEditor.exe";
            this.StartPageAtStartup = true;
        }

        public enum Themes
        {
            Dark,
            Light
        }

        [RenderProperty(Tooltip = "You need to restart for these changes will take effect.")]
        [DataMember]
        public Themes ColorTheme { get; set; }

        [RenderPropertyAsInput(0)]
        [DataMember]
        public int UndoRedoCapacity { get; set; }

        /// <summary>
        /// The attribute's 2 and 6 match the clamp the setter applies below.
        /// </summary>
        [RenderPropertyAsInput(2, 6)]
        [DataMember]
        public int DecimalDigits
        {
            get
            {
                return this.decimalDigits;
            }

            set
            {
                // Clamps rather than rejects: setting 1 stores 2, setting 9 stores 6, and setting
                // 4 keeps 4; values read from a file pass through this setter too.
                if (value < 2)
                {
                    this.decimalDigits = 2;
                }
                else if (value > 6)
                {
                    this.decimalDigits = 6;
                }
                else
                {
                    this.decimalDigits = value;
                }
            }
        }

        [RenderPropertyAsPath(RenderPropertyAsPath.PathType.Folder)]
        [DataMember]
        public string DefaultWorkSpace { get; set; }

        [DataMember]
        [RenderPropertyAsPath(RenderPropertyAsPath.PathType.File)]
        public string AssetViewerPath { get; set; }

        [RenderPropertyAsPath(RenderPropertyAsPath.PathType.File)]
        [DataMember]
        public string MaterialEditorPath { get; set; }

        [DataMember]
        public bool StartPageAtStartup { get; set; }

        /// <summary>
        /// The address of the sign-in token request; empty for the service's own.
        /// </summary>
        [DataMember]
        [DontRenderProperty]
        public string AuthenticationUrl { get; set; }

        public object Clone()
        {
            // The new instance runs SetDefaults first and the initializer then overwrites each
            // value; DecimalDigits passes the clamp again, which leaves an in-range value
            // unchanged.
            return new GeneralDataModel
            {
                ColorTheme = this.ColorTheme,
                UndoRedoCapacity = this.UndoRedoCapacity,
                DecimalDigits = this.DecimalDigits,
                DefaultWorkSpace = this.DefaultWorkSpace,
                MaterialEditorPath = this.MaterialEditorPath,
                AssetViewerPath = this.AssetViewerPath,
                StartPageAtStartup = this.StartPageAtStartup,
                AuthenticationUrl = this.AuthenticationUrl,
            };
        }

        /// <summary>
        /// Returns false unconditionally.
        /// </summary>
        public bool CheckConsistency()
        {
            return false;
        }
    }
}
