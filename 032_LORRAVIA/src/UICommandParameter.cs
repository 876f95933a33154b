namespace LORRAVIA
{
    /// <summary>
    /// The parameter a menu item or button passes to its command: itself, the object the command
    /// works on (a document view or a project) and the view mode it was sent in.
    /// </summary>
    public class UICommandParameter
    {
        public IUICommandWidget Sender { get; set; }

        public object ActiveObject { get; set; }

        public string ViewMode { get; set; }
    }
}
