using System;
using System.Runtime.InteropServices;
using Gtk;

namespace WaveEditor.GTKUtils.Helpers
{
    /// <summary>
    /// Reads a file chooser's chosen names. GTK# 2.12's FileChooser.Filenames frees its list's
    /// nodes as if they were the names, and the process aborts ("free(): invalid pointer") once that
    /// list is finalized; the names are read here from GTK's list, which is freed without its
    /// strings.
    /// </summary>
    public static class FileChooserHelper
    {
        public static string[] GetFilenames(FileChooser chooser)
        {
            return GLib.Marshaller.ListPtrToArray<string>(gtk_file_chooser_get_filenames(chooser.Handle), typeof(GLib.SList), true, false);
        }

        [DllImport("libgtk-x11-2.0.so.0")]
        private static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);
    }
}
