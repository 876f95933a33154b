using System;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Builds the name of a context menu made of several named menus, in the '+'-joined form that
    /// Workspace.show_context_menu opens.
    /// </summary>
    public static class ContextMenuHelper
    {
        /// <summary>
        /// The names joined with '+', in order; null or blank names are left out.
        /// </summary>
        public static string append_menus(params string[] menuNames)
        {
            return String.Join("+", menuNames.Where(name => !String.IsNullOrWhiteSpace(name)));
        }
    }
}
