namespace LORRAVIA
{
    /// <summary>
    /// A command model for one entry of a list, such as an action in the undo or redo list; the
    /// ID names that entry.
    /// </summary>
    public class UICommandModelWithID : UICommandModel
    {
        public string IDParam { get; set; }
    }
}
