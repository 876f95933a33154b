/*
 * Contracts that build property trees for a project, with a table variant and a builder that maps
 * a type to its tree.
 */
namespace LORRAVIA
{
    public interface IRFCProperty
    {
        RFCPropertyTree buildTree(IStagedProject proj);
    }
    public interface IRFCPropertyBuildTableSpecifically : IRFCProperty
    {
        RFCPropertyTree buildTable(IStagedProject proj);
    }

    public interface IRFCPropertyTypeBuilder
    {
        RFCPropertyTree getTreeForType(System.Type type);
    }
}
