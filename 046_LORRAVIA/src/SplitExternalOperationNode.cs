/*
 * Holds at most two parents, a volume and a splitter. The constructor grows the parent list by the
 * number of non-null arguments. It puts the volume in slot 0 and the splitter in slot 1, or the
 * splitter in slot 0 when no volume is given. The geometry arguments and worker are only stored.
 */
namespace LORRAVIA
{
    public class SplitExternalOperationNode : OperationNode
    {
        private GeomProcArgs _gpa;
        private RFCBackgroundWorker _bw;
        public SplitExternalOperationNode(string uid, string name, GeometryNode volume, GeometryNode splitter, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, graph)
        {
            NodeType += "SplitAnExternal";
            FileLabel = "SplitAnExternalNode";
            int nparents = 0;
            if (volume != null) { nparents++; }
            if (splitter != null) { nparents++; }
            growParents(nparents);
            if (volume != null) { ParentVolume = volume; }
            // With only a splitter given, it takes slot 0, so ParentVolume then returns the
            // splitter.
            if (splitter != null) { if (volume != null) { Splitter = splitter; } else { setParent(0, splitter); } }
            _gpa = gpa;
            _bw = bw;
        }

        public virtual GeometryNode ParentVolume { get => Parents[0] as GeometryNode; protected set => setParent(0, value); }
        public virtual GeometryNode Splitter { get => Parents[1] as GeometryNode; protected set => setParent(1, value); }
    }
}
