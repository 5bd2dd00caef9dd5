/*
 * Chooses the text color for the configured ColorTheme: white for Dark, black for Light, and a
 * default-constructed color for any other value.
 */
using Gdk;
using WaveEditor.Core;
using WaveEditor.Core.Model;

namespace WaveEditor.GTKUtils.Helpers
{
    public class ThemeHelper
    {
        public static Gdk.Color TextColorTheme()
        {
            Gdk.Color textcolor = new Gdk.Color();

            switch ((GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme"))
            {
                // DARK
                case GeneralDataModel.Themes.Dark:
                    textcolor = new Gdk.Color(255, 255, 255);
                    break;
                // LIGHT
                case GeneralDataModel.Themes.Light:
                    textcolor = new Gdk.Color(0, 0, 0);
                    break;
            }

            return textcolor;
        }
    }
}
