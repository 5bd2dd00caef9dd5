using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Gtk;
using WaveEngine.Tests.EditorCore;

namespace WaveEngine.Tests.GtkUtils
{
    /// <summary>
    /// The editor's services (settings in a temporary folder) and the images the widgets load
    /// beside the program: blank ones, put beside the test assembly where none are shipped.
    /// </summary>
    public static class GtkUtilsEnvironment
    {
        private static Exception failure;

        private static readonly string[] Images =
        {
            "AppIcon.ico",
            "DarkTheme/Icons/minus.png",
            "DarkTheme/Icons/plus.png",
            "DarkTheme/Icons/iconAndroid.png",
            "DarkTheme/Icons/iconIOS.png",
            "DarkTheme/Icons/iconLinux.png",
            "DarkTheme/Icons/iconMac.png",
            "DarkTheme/Icons/iconUniversalApp.png",
            "DarkTheme/Icons/iconWindows.png",
            "DarkTheme/Preview/model3d.png",
            "DarkTheme/Preview/sound.png",
            "DarkTheme/Preview/unknown.png",
            "DarkTheme/Preview/font.png",
            "DarkTheme/Preview/prefab.png",
        };

        public static void Start()
        {
            EditorEnvironment.Start();
            foreach (var image in Images)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", image);
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 16, 16).Save(path, "png");
                }
            }
        }

        public static IEnumerable<Widget> Descendants(Widget widget)
        {
            var container = widget as Container;
            if (container == null)
            {
                yield break;
            }

            foreach (var child in container.Children)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The editing widgets of a property panel's row, found by the row's label.
        /// </summary>
        public static List<Widget> Row(Widget panel, string label)
        {
            var row = Descendants(panel).OfType<HBox>().First(box => (box.Children.FirstOrDefault() as Label)?.Text == label);
            return Descendants(row).Skip(1).ToList();
        }

        public static ComboBox Choose(ComboBox combo, string text)
        {
            int index = 0;
            foreach (object[] row in (ListStore)combo.Model)
            {
                if ((string)row[0] == text)
                {
                    combo.Active = index;
                    return combo;
                }

                index++;
            }

            throw new ArgumentException(text);
        }

        public static Button DialogButton(Dialog dialog, string stockId)
        {
            return dialog.ActionArea.Children.OfType<Button>().Single(b => b.Label == stockId);
        }

        /// <summary>
        /// Runs the action on the first shown dialog of the type once the main loop has it, as a
        /// user would act on a dialog that a click opened. An exception closes the dialog and is
        /// thrown again by <see cref="Rethrow"/>.
        /// </summary>
        public static void WhenShown<T>(Action<T> act)
            where T : Dialog
        {
            GLib.Timeout.Add(20, () =>
            {
                var dialog = Window.ListToplevels().OfType<T>().FirstOrDefault(d => d.Visible);
                if (dialog == null)
                {
                    return true;
                }

                try
                {
                    act(dialog);
                }
                catch (Exception e)
                {
                    failure = e;
                    dialog.Respond(ResponseType.None);
                }

                return false;
            });
        }

        public static void Rethrow()
        {
            var e = failure;
            failure = null;
            if (e != null)
            {
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }
    }
}
