namespace LORRAVIA
{
    /// <summary>
    /// A 3D view context that can turn off the data tips shown beside the cursor.
    /// </summary>
    public interface IDataTipsVisibility
    {
        bool AreDataTipsVisible();
    }
}
