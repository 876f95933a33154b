/*
 * Defines the graph nodes that carry a DFN. Coloured construction nodes for each DFN set serve as
 * parents of an operation node. The operation node holds the applied settings and a list of
 * per-piece data, and builds one joint-surface child per usable piece when performed.
 * BuildAppliedDFN recomputes that data from material and control-volume geometry and moves it into
 * place. UpdateEditedData swaps in new settings and data without rebuilding children. A
 * transparent control-volume node type is defined as well.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System;
using System.Windows;
using LORRAVIA;
using DFN3DModel;
using Tooler;
using EntityOperators;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Construction-role geometry for one DFN set, painted with the given colour at every stage.
    /// </summary>
    public class DFNSetNode : PrimitiveGeomNode
    {
        public DFNSetNode(string uid, string name, RS3Project proj, devDept.Eyeshot.Entities.Entity e, System.Windows.Media.Color dfnset_color) : base(uid, name, null, e, proj.GeomGraph, false, false)
        {
            FileLabel = "DFNSetNode";
            NodeType += "DFNSetNode";
            Role = CAD3DGraph.CONSTRUCTION_ROLE;

            var s = new ColourPropertyData("DFN", dfnset_color);
            ApplyPropertyForAllStages(s);
        }
    }

    public partial class DFNOperationNode : OperationNode
    {
        private DFNApplicationSettings _DFNSettings;
        private RS3Project _Proj;
        /// <summary>
        /// Replaced as a whole by BuildAppliedDFN and UpdateEditedData and never changed in place
        /// here.
        /// </summary>
        private IReadOnlyList<DFNData> _DFN_Data;

        public DFNOperationNode(string uid, string name, IList<DFNSetNode> parents, RS3Project proj, DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data) : base (uid, name, proj.RS3ModelGraph)
        {
            NodeType += "DFNOperationNode";
            FileLabel = "DFNOperationNode";
            Role = CAD3DGraph.OPERATION_ROLE;

            if (parents != null)
            {
                foreach (var p in parents)
                {
                    addParent(p);
                }
            }
            _DFNSettings = dfn_settings;
            _Proj = proj;
            _DFN_Data = dfn_data;
        }

        public IReadOnlyList<DFNData> DFNData => _DFN_Data;

        public DFNApplicationSettings AppliedSettings => _DFNSettings;

        public override bool perform()
        {
            // With no data, perform returns false and keeps the existing children.
            if (_DFN_Data == null || !_DFN_Data.Any())
            {
                return false;
            }

            clearChildren();
            // Brackets the whole batch of child additions, so the begin and end calls must stay
            // paired around the loop.
            _Proj.GeomGraph.beginLongNodeListOperation();

            foreach (var data in _DFN_Data)
            {
                var ent = data.DFNAppliedEntity;
                // A piece whose entity is null or lacks triangles or vertices is skipped, and so
                // is a piece whose property ID does not resolve. The child count can therefore be
                // smaller than the data count.
                if (ent != null && ent.Triangles.Any() && ent.Vertices.Any())
                {
                    // For example, a DFN named D with a piece named J1 yields "D: J1".
                    // EditDFNDataAction rebuilds the same format when it renames nodes.
                    var name = _DFNSettings.DFN.Name + ": " + data.Name;
                    var propId = data.PropertyID;
                    if (!DFNUtil.GetDFNPropertyFromID(_Proj, propId, out InterfaceData jprop))
                    {
                        continue;
                    }

                    // Each perform creates children with fresh GUIDs, so children from an earlier
                    // run are never reused.
                    var JSNode = new DFNGeometryNode(Guid.NewGuid().ToString(), name, this, _Proj, ent, jprop, data.DFNModelID);
                    addChild(JSNode);
                }
            }

            _Proj.GeomGraph.endLongNodeListOperation();
            return true;
        }

        public void BuildAppliedDFN()
        {
            // Without settings or a DFN, the stored data is left as it was.
            if (AppliedSettings?.DFN == null)
            {
                return;
            }

            // define DFN boundary
            DFNUtil.GetMaterialAndControlGeometryNodes(_Proj, _DFNSettings, out var material_nodes, out var control_volume_nodes);

            // If extending the data fails, the data becomes an empty list, so a later perform
            // returns false and builds no children.
            if (!DFNUtil.GetExtendedDFNData(_DFNSettings.DFN, material_nodes, control_volume_nodes, out _DFN_Data, _Proj.LongActionHandler, true))
            {
                _DFN_Data = new List<DFNData>();
            }

            // Need to offset to DFNApplicationSettings.Origin since DFNData is constructed with min at (0,0)
            var delta = ((Point2D)AppliedSettings.DFN.BoxMin).Clone() as Point3D;
            _DFN_Data = DFNUtil.ApplyPlacement(_DFN_Data, delta, AppliedSettings.LocationSmCoords);
        }

        /// <summary>
        /// Changes only settings and data. Existing children keep their names and properties until
        /// the caller updates them.
        /// </summary>
        public void UpdateEditedData(DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data)
        {
            _DFNSettings = dfn_settings;
            _DFN_Data = dfn_data;
        }
    }

    /// <summary>
    /// This represents the DFN material i.e., Joint Surface Geometry
    /// </summary>
    public partial class DFNGeometryNode : JointSurfaceGeometryNode, INotVolumeConstraint
    {
        public DFNGeometryNode(string uid, string name, DFNOperationNode parent, RS3Project proj, devDept.Eyeshot.Entities.Entity e, InterfaceData jprop, DFNToolModelID dFNModelID) : base(
            uid, name, LORRAVIA.CAD3DGraph.JOINTSURFACE_ROLE, null, e, parent, null, null, null, proj.GeomGraph, true, false)
        {
            FileLabel = "DFNGeometryNode";
            NodeType += "DFNGeometryNode";
            Role = CAD3DGraph.JOINTSURFACE_ROLE;


            // Install and remove stages come from the parent operation's settings. With a null
            // parent, as CreateUpdate passes, both are null.
            var jointInstage = (ParentOperation as DFNOperationNode)?.AppliedSettings?.InstallStage;
            var jointRemstage = (ParentOperation as DFNOperationNode)?.AppliedSettings?.RemoveStage;
            SetAppliedProperty(jprop, jointInstage, jointRemstage);

            DFNModelID = dFNModelID;
        }

        public DFNToolModelID DFNModelID { get; private set; }


        public override IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev)
        {
            // Returns null unless the previous surface is a DFN node and the new mesh has both
            // triangles and vertices.
            if (!(prev is DFNGeometryNode)) { return null; }
            if (m?.Triangles == null || !m.Triangles.Any() || m.Vertices == null || !m.Vertices.Any()) { return null; }

            // Orients the triangles of the incoming mesh in place before they are wrapped in a new
            // Mesh.
            MeshUtility.OrientTriangles(m.Triangles);

            // The replacement has no parent and no property of its own, but keeps this node's name
            // and DFN model ID. It then receives this node's first interface property over its
            // joint stages, and its grouping is replayed stage by stage.
            var updated = new DFNGeometryNode(Guid.NewGuid().ToString(), Name, null, _stagedProject as RS3Project, new Mesh(m.Vertices, m.Triangles), null, DFNModelID);

            updated.ApplyPropertyForStages(AppliedProperties.GetFirstOfType<InterfaceData>(), JointInstallStage, JointRemovalStage);

            if (NodeGrouping != null)
            {
                foreach (var kvp in NodeGrouping.OrderedStageValues())
                {
                    updated.UpdateNodeGrouping(kvp.Key, kvp.Value);
                }
            }

            return updated;
        }

        public void SetAppliedProperty(InterfaceData jprop, Stage instage, Stage rmstage)
        {
            // A transparent "No DFN" colour becomes the default for stages without an interface
            // property. With a null jprop, only this default is set.
            var transparent_prop = new ColourPropertyData("No DFN", System.Windows.Media.Colors.Transparent);
            AppliedProperties.SetDefaultValue(transparent_prop);
            if (jprop != null)
            {
                ApplyPropertyForStages(jprop, instage, rmstage);
            }
        }

        public string GetAppliedPropertyID()
        {
            // Reads only the property at the first stage. A null or empty ID yields the fixed
            // placeholder.
            var prop_id = AppliedProperties[AppliedProperties.FirstStage]?.ID;
            if (!string.IsNullOrEmpty(prop_id))
                return prop_id;

            return "<dfn_no_property_id>"; // This is here to help identify which user defined properties and/or unknown configuations of the default property exist
        }

        /// <summary>
        /// Face IDs use the UID of the node this one maps to in the geometry graph, not this node's
        /// own UID.
        /// </summary>
        protected override (string uid, int face) ComposeFaceID(int face) => (GeomGraph.GetMapped(this).UID, face);
    }

    /// <summary>
    /// Geometry in the DFN control volume role, given a transparent colour property named after the
    /// node at every stage.
    /// </summary>
    public class DFNControlVolumeNode : GeometryNode
    {
        public DFNControlVolumeNode(string uid, string name, devDept.Eyeshot.Entities.Entity cleanEnt, LORRAVIA.CAD3DGraph graph) : base (
            uid, name, null, cleanEnt, graph, false, false)
        {
            FileLabel = "DFNControlVolumeNode";
            Role = RS3ModelGraph.DFN_CONTROL_VOLUME_ROLE;

            var transparent_prop = new ColourPropertyData(name, System.Windows.Media.Colors.Transparent);
            ApplyPropertyForAllStages(transparent_prop);
        }
    }
}
