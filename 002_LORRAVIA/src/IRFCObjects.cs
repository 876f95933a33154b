namespace LORRAVIA
{
    public interface IRFCProperty
    {
        /// <summary>
        /// Builds the property tree against the given project.
        /// </summary>
        LORRAVIAPropertyTree buildTree(IStagedProject proj);
    }
    public interface IRFCPropertyBuildTableSpecifically : IRFCProperty
    {
        LORRAVIAPropertyTree buildTable(IStagedProject proj);
    }

    public interface IRFCPropertyTypeBuilder
    {
        LORRAVIAPropertyTree getTreeForType(System.Type type);
    }
}
