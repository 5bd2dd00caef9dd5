/*
 * Looks up action groups by a type's full name; the name lookup always returns null.
 */
using System;

namespace Stetic
{
	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}

		public static Gtk.ActionGroup GetActionGroup (string name)
		{	
			return null;
		}
	}
}
