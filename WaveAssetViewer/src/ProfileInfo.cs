/*
 * Groups a profile's checkbox, property panel and export profile model into one value.
 */
using Gtk;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveAssetViewer
{
    public struct ProfileInfo
    {
        public CheckButton Checkbox;
        public PropertyPanel PropertyPanel;
        public ExportProfileModel ExportProfileModel;
    }
}
