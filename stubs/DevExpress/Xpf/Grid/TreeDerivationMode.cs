// Stand-in for DevExpress.Xpf.Grid.TreeDerivationMode (outside library not served by any
// registry): how a TreeListView finds the children of a row.
namespace DevExpress.Xpf.Grid
{
    public enum TreeDerivationMode
    {
        /// <summary>Rows name their parents through KeyFieldName and ParentFieldName.</summary>
        Selfreference,
        /// <summary>Each row lists its children in the property ChildNodesPath.</summary>
        ChildNodesSelector,
        /// <summary>The HierarchicalDataTemplate of each row's type names its children.</summary>
        HierarchicalDataTemplate
    }
}
