// Stand-in for DevExpress.Xpf.Editors.TextEdit (outside library not served by any registry):
// a text editor whose edit value is its text.
namespace DevExpress.Xpf.Editors
{
    public class TextEdit : TextEditBase
    {
    }
}
