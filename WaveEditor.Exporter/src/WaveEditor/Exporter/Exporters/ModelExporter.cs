/*
 * Exports a model asset into a binary stream. It first checks that the asset holds a model, that
 * an output stream exists and that output should be generated. It then builds a
 * ModelExporterContext from the asset, its path and the intermediate directory, processes the
 * model, and writes the result through a BinaryWriter over the caller's stream. The type, version,
 * export type and export assembly properties describe this exporter to its AExporter base.
 */
using System;
using WaveEditor.Exporter.Utils;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Resources;
using WaveEngine.Framework.Services;

namespace WaveEditor.Exporter.Exporters
{
    class ModelExporter : AExporter
    {
        public override Type Type
        {
            get { return typeof(ModelAssetModel); }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }

        public override string ExportType
        {
            get { return "WaveEngine.Components.Graphics3D.InternalModel"; }
        }

        public override string ExportAssembly
        {
            get { return "WaveEngine.Components"; }
        }

        protected override bool ExportElement(AssetModel asset, String assetPath, WaveEngine.Common.PlatformType platform, string profileName, System.IO.Stream output, ProjectModel project, string intermediateDirectory)
        {

            // Any asset whose content is not a ModelAssetModel is rejected before anything is
            // written.
            if (!(asset.Asset is ModelAssetModel))
            {
                throw new ArgumentException("asset must be of a valid Model");
            }

            var profile = GetExportProfile(asset, profileName) as ModelProfileModel;
            if (profile == null)
            {
                new ArgumentException(string.Format("Asset '{0}' does not have the platform '{1}'", assetPath, profile));
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
         
            // Returning false here tells the caller that nothing was written to output.
            if (!ShouldGenerateOutput(asset))
            {
                return false; 
            }

            ModelExporterContext context = new ModelExporterContext(asset, assetPath, intermediateDirectory);

            context.ProcessModel();
            
            // The writer is flushed but not disposed, so the caller's stream stays open after the
            // export.
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(output);
            context.Write(writer);

            writer.Flush();

            return true;
        }
    }
}
