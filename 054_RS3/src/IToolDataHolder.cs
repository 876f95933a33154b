namespace RS3
{
    /// <summary>
    /// Marks a project that keeps the data of the design tools it opens (the tunnel designs and
    /// the DFN sets) in libraries of its own.
    /// </summary>
    public interface IToolDataHolder
    {
        /// <summary>
        /// Adds a design tool's data to the project's library; false when it could not be added.
        /// </summary>
        bool AddToolData(Tooler.ToolData toolData);
    }
}
