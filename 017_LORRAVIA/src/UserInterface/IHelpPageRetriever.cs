using System;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interface to obtain Input Dialog file ... used for the user manual
    /// </summary>
    public interface IHelpPageRetriever
    {
        /// <summary>
        /// Maps a dialog's class name to its help page for the user manual.
        /// </summary>
        string get_help_page(String dialog_class_name);
    }
}
