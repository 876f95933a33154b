/*
 * Applies a displacement property to geometry by rebuilding the node's children. perform discards
 * the existing child nodes and adds one DisplacementGeometryNode for each applied geometry tuple.
 * Each child gets a fresh GUID and a name built from the property name and the entity level, made
 * unique through the graph's name registry.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class DisplacementOperationNode : PropertyApplicatorNode
    {
        #region Constructors

        public DisplacementOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration, CAD3DGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "DisplacementOperationNode";
        }

        #endregion

        #region public

        public override bool perform()
        {
            // Clearing first keeps repeated calls from stacking duplicate children for the same
            // geometry.
            clearChildren();
            foreach (Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, List<int>> tuple in AppliedGeometry)
            {
                var geomUID = Guid.NewGuid().ToString();
                var geomName = AppliedProperty.Name + " " + EntityLevelNamer.getName(tuple.Item2);
                var optimalGeometryName = GeomGraph.NodeNames.AddOrMakeUniqueName(geomUID, geomName);
                // The child receives this node as its parent and the whole tuple of entity, level
                // and index list.
                DisplacementGeometryNode geomNode = new DisplacementGeometryNode(geomUID, optimalGeometryName, this, tuple, true);
                addChild(geomNode);
            }
            return true;
        }

        #endregion

        #region properties

        public override PropertyData AppliedProperty
        {
            get
            {
                return applied_property;
            }
            set
            {
                // Notifies only when a different value is assigned, so reassigning the same
                // property object raises no change.
                if (value != applied_property)
                {
                    applied_property = value;
                    RaisePropertyChanged(nameof(AppliedProperty)); // Used to trigger the change of property names and colours
                }
            }
        }

        #endregion
    }
}
