/*
 * Support classes called by the generated Build methods: Initialize only sets a flag on its first
 * call, and GetActionGroup returns null for any type or name.
 */
namespace Stetic {
    using System;
    using Gtk;

    internal class Gui {
        private static bool initialized;

        internal static void Initialize(Gtk.Widget iconRenderer) {
            if (!initialized) {
                initialized = true;
            }
        }
    }

    internal class ActionGroups {

        public static ActionGroup GetActionGroup(Type type) {
            return GetActionGroup(type.FullName);
        }

        public static ActionGroup GetActionGroup(string name) {
            return null;
        }
    }
}
