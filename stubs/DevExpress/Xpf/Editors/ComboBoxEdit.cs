// Stand-in for DevExpress.Xpf.Editors.ComboBoxEdit (outside library not served by any registry):
// a text editor with a list of choices.
namespace DevExpress.Xpf.Editors
{
    public class ComboBoxEdit : PopupBaseEdit
    {
        /// <summary>Whether typing completes the text from the choices.</summary>
        public bool AutoComplete { get; set; }
    }
}
