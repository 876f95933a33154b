using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Cuts a volume by the planes of a multiplanar search: the pieces of the volume between the
    /// planes become its children. Its split maps are kept like those of any splitter.
    /// </summary>
    public class MultiplanarIntersectedPlanesNode : SplitterNode
    {
        public const string FILE_LABEL = "MultiplanarIntersectedPlanesNode";

        public MultiplanarIntersectedPlanesNode(string uid, string name, GeometryNode volume, GeometryNode planes, CAD3DGraph graph, bool isParentDeletable)
            : base(uid, name, volume, planes, graph)
        {
            FileLabel = FILE_LABEL;
            IsParentDeletable = isParentDeletable;
        }

        public bool IsParentDeletable { get; protected set; }
    }
}
