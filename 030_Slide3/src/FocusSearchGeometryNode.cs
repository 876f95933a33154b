using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The geometry a surface search is focused on, with its focus search settings.
    /// </summary>
    public class FocusSearchGeometryNode : GeometryNode
    {
        public const string FILE_LABEL = "FocusSearchGeometryNode";

        public FocusSearchGeometryNode(string uid, string name, Entity cleanEntity, FocusSearchSettings settings, CAD3DGraph graph)
            : base(uid, name, null, cleanEntity, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = SlideModelGraph.FOCUSSEARCH_ROLE;
            this.settings = settings;
        }

        public FocusSearchSettings settings { get; private set; }
    }
}
