/*
 * Runs each action on the GTK main loop by queuing it through Gtk.Application.Invoke.
 */
namespace WaveEditor.Services
{
    using System;
    using WaveEditor.Core.Services;

    public class GtkUIThreadService : AUIThreadService
    {
        public override void Invoke(Action action)
        {
            Gtk.Application.Invoke((sender, args) => action());
        }
    }
}
