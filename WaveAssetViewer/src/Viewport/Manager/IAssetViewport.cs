/*
 * Contract for a viewport that shows an export result, clears itself and returns thumbnail bytes.
 */
using System.Threading.Tasks;
using WaveEditor.Exporter.Utils;

namespace WaveAssetViewer.Viewport.Manager
{
    public interface IAssetViewport
    {
        void ShowAsset(ExportResult exportResult);

        void Clear();

        Task<byte[]> GetThumbnail();
    }
}
