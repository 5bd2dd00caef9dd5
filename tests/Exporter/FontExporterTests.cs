/*
 * Exports two font assets through the command-line exporter in a temporary project and checks how
 * both fail. One asset has a real font file but a custom character set with no characters. The
 * other points at a font file that was never created. Both failures must appear in the console
 * output, the run must still exit with 0, and the output directory must hold no files.
 */
using System.IO;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Tests.Framework;
using Xunit;

namespace WaveEngine.Tests.Exporter
{
    /// <summary>
    /// The ends of a font asset's export that write nothing, through the export command line.
    /// </summary>
    [Collection(FrameworkEnvironment.CollectionName)]
    public class FontExporterTests
    {
        [Fact]
        public void AFontWithAnEmptyCustomSetOrWithoutItsFontFileIsReportedAndWritesNothing()
        {
            using (var project = new ExporterProject())
            {
                // With CustomSet empty there is nothing to pack, which the expected message
                // reports as NoImages.
                var model = new FontModel() { FontFamily = "DejaVu Sans", FontSize = 12, CharacterSet = FontModel.FontSet.Custom, CustomSet = string.Empty };
                model.Profiles.Add(new FontProfileModel());
                string font = project.AddInfo(Path.Combine(project.Content, "DejaVu Sans_12.ttf"), model);
                // The font is copied from a fixed system path, so the test needs DejaVu Sans
                // installed there.
                File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", font);
                // The same model is reused, but no file is copied for this path, so the exporter
                // finds the info file without its asset.
                string gone = project.AddInfo(Path.Combine(project.Content, "Gone_12.ttf"), model);

                var (exitCode, output) = project.RunConsole("-t", "Linux", "-m", "Directory", "-i", "Content", "-o", "Output");

                // The expected exit code is 0: per-asset errors are reported in the output without
                // failing the whole run.
                Assert.Equal(0, exitCode);
                Assert.Contains($"Error exporting Content/DejaVu Sans_12.ttf.winfo: The characters of {font} were not packed: NoImages", output);
                Assert.Contains($"The asset {gone} of Content/Gone_12.ttf.winfo does not exist", output);
                // This passes when the output directory is missing or empty; the console output is
                // passed as the failure message.
                Assert.False(Directory.Exists(project.Output) && Directory.GetFiles(project.Output).Length > 0, output);
            }
        }
    }
}
