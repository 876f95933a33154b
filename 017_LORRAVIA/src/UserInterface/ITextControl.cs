/*
 * Read-only text access; ValidatedTextBox forwards its TextBox Text here.
 */
namespace LORRAVIA.UserInterface
{
    public interface ITextControl
    {
        string Text { get; }
    }
}
