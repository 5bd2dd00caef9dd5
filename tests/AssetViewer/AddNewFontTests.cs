using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEngine.Tests.EditorCore;
using Xunit;

namespace WaveEngine.Tests.AssetViewer
{
    /// <summary>
    /// The Assets panel's Add New Font, with fonts and sizes as the font dialog offers them, and
    /// the viewer run on a font asset as the editor runs it.
    /// </summary>
    public class AddNewFontTests : IDisposable
    {
        public void Dispose()
        {
            EditorEnvironment.Close();
        }

        [Fact]
        public async Task TwoFontsAtTwoSizesAreExportedAndTheViewerShowsTheGlyphSheet()
        {
            string project = await EditorEnvironment.NewProject("Viewer");
            AssetFolderVM folder = WaveEditorServices.ProjectService.AssetFolder;
            var fonts = new List<AssetVM>();
            foreach (string family in new[] { "DejaVu Sans", "DejaVu Serif" })
            {
                string path = WaveEditorServices.FontService.FontPathListByFontFamily(family).Single(f => f.Style == "Book").Path;
                foreach (int size in new[] { 12, 36 })
                {
                    fonts.Add(await folder.AddNewFont(folder.FullPath, path, family, size));
                }
            }

            // Each font is exported; a larger size gives a larger glyph sheet.
            Assert.Equal(new[] { "DejaVu Sans_12.ttf", "DejaVu Sans_36.ttf", "DejaVu Serif_12.ttf", "DejaVu Serif_36.ttf" }, fonts.Select(f => Path.GetFileName(f.FullPath)));
            long[] lengths = fonts.Select(f => new FileInfo(Path.Combine(WaveEditorServices.ProjectService.TempWPKDirectory, f.ExportPaths.Single().Path)).Length).ToArray();
            Assert.True(lengths[0] < lengths[1] && lengths[2] < lengths[3], string.Join(" ", lengths));

            // The sheet, light glyphs on its black ground, stands in the middle of the grey viewport.
            using (var viewer = new AssetViewerTests.Viewer(project, fonts[3].InfoPath))
            {
                viewer.WaitUntil(() =>
                {
                    int[] row = Enumerable.Range(0, 40).Select(i => viewer.Pixel(240 + (4 * i), 289) & 0xFF).ToArray();
                    return row.Contains(0) && row.Any(blue => blue > 0x40);
                });
                Assert.Equal(0, viewer.Close());
            }
        }
    }
}
