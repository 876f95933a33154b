/*
 * Holds a geometry node together with a property record and a per-stage property list, all fixed
 * at construction.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class SourceGeomInfo
    {
        /// <summary>
        /// Stores the three values as given; the shorter overload takes the list from the node, or
        /// null when the node is null.
        /// </summary>
        public SourceGeomInfo(IGraphGeometryNode ign, PropertyData pd, IReadOnlyList<KeyValuePair<Stage, PropertyData>> s2m)
        {
            IGN = ign;
            Prop = pd;
            Materials = s2m;
        }
        /// <summary>
        /// The per-stage materials are the source node's own.
        /// </summary>
        public SourceGeomInfo(IGraphGeometryNode ign, PropertyData pd = null)
            : this(ign, pd, ign?.Materials)
        {
        }
        public IGraphGeometryNode IGN { get; private set; }
        public PropertyData Prop { get; private set; }
        public IReadOnlyList<KeyValuePair<Stage, PropertyData>> Materials { get; private set; }
    }
}
