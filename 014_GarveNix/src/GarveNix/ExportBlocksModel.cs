namespace GarveNix
{
    /// <summary>
    /// The choices last made for exporting blocks, kept with the project's persisted data.
    /// </summary>
    public class ExportBlocksModel
    {
    }
}
