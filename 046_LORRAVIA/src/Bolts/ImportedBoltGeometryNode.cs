using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using IGLUtil;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA.Bolts
{
    /// <summary>
    /// Geometry node holding imported bolts; only bolts that pass the shell check in
    /// GetValidBoltIdxs can be queried by index, and any query for another index throws
    /// ArgumentException.
    /// </summary>
    public class ImportedBoltGeometryNode : GeometryNode, IBoltNode
    {
        private ObservableCollection<ImportedBoltGeometryData> _boltGeometryDataList;

        public const string UNKNOWN_ASSOCIATED_VOLUME = "Unknown";

        private readonly Dictionary<int, BoltElementDependentData> _boltElementCreatables = new Dictionary<int, BoltElementDependentData>();
        private readonly BoltApplicationProperties _boltAppProps = new BoltApplicationProperties();

        public ImportedBoltGeometryNode(string uid, string name, Entity cleanEnt, CAD3DGraph graph, List<ImportedBoltGeometryData> boltGeometryDataList, ImportedBoltProperty property) : base(uid, name, null, cleanEnt, graph, false)
        {
            _boltGeometryDataList = new ObservableCollection<ImportedBoltGeometryData>(boltGeometryDataList);
            Property = property;

            FileLabel = nameof(ImportedBoltGeometryNode);
            Role = CAD3DGraph.BOLT_ROLE;
            ApplyPropertyForStages(Property.ImportedBoltData, property.StagingSettings.InstallStage, property.StagingSettings.RemovalStage);
            BoltAppProps.AutoRemoveInExcavated = true;
        }

        public override void ApplyPropertyForStages(PropertyData p, Stage startStage, Stage endStage)
        {
            this.PreviewPropertyChange(APPLIED_PROPERTIES);
            // The old value is read before the clear so the change notification can report what
            // was applied at the start stage.
            PropertyData oldValue = _appliedProperties[startStage];

            _appliedProperties.Clear();
            _appliedProperties.SetDefaultValue(GeomGraph.StagedProject.DummyPropOb());
            // BEFORE_FIRST is moved to the first real stage, so the property is keyed on a stage
            // that exists in the project.
            if (startStage == Stage.BEFORE_FIRST)
            {
                startStage = GeomGraph.StagedProject.Stages[0];
            }

            _appliedProperties.Add(startStage, p);
            // The end stage gets the dummy default, so the property applies from startStage up to,
            // but not at, endStage.
            _appliedProperties.Add(endStage, _appliedProperties.GetDefaultValue());

            var changeContext = new Dictionary<string, object>
            {
                {CAD3DNode.STARTING_STAGE_PROPERTY_CHANGE_CONTEXT_KEY, startStage }
            };
            this.RaisePropertyChanged(APPLIED_PROPERTIES, oldValue, p, changeContext);
        }

        public ObservableCollection<ImportedBoltGeometryData> BoltGeometryDataList
        {
            get => _boltGeometryDataList;
            set
            {
                if (_boltGeometryDataList != value)
                {
                    _boltGeometryDataList = value;
                    RaisePropertyChanged(nameof(BoltGeometryDataList));
                }
            }
        }

        public ImportedBoltProperty Property { get; }

        /// <summary>
        /// Rebuilds the valid set on every call. Returns no indices when the shell mesh cannot be
        /// built or validation fails. Indices are positions in BoltGeometryDataList.
        /// </summary>
        public IEnumerable<int> GetValidBoltIdxs()
        {
            _boltElementCreatables.Clear();
            var externals = GeomGraph.getExternalVolumeLeaves();
            if (!ExternalsShellMeshBuilder.BuildExternalShellMesh(externals, out Mesh shellMesh, out string msg))
            {
                return _boltElementCreatables.Keys;
            }

            var validator = new BoltsValidityCheck(shellMesh);
            if (!validator.TryValidateBolts(BoltGeometryDataList, out List<bool> validity))
            {
                return _boltElementCreatables.Keys;
            }

            // validity is positional: its nth entry belongs to BoltGeometryDataList[n], so idx
            // must advance for invalid bolts too.
            int idx = 0;
            foreach (bool valid in validity)
            {
                if (valid)
                {
                    _boltElementCreatables.Add(idx, new BoltElementDependentData(BoltGeometryDataList[idx]));
                }
                ++idx;
            }

            // Every external is visited in turn. The setters in BoltElementAssociatedExternal keep
            // the first concrete match, so a later external cannot overwrite an earlier hit.
            try
            {
                var elementDependentData = _boltElementCreatables.Values.ToList();
                foreach (var external in externals)
                {
                    var finder = new AssociatedExternalFinder(external);
                    finder.FindAssociatedExternalForBoltElements(ref elementDependentData);
                }
            }
            catch (Exception)
            {
                // If any external cannot be processed, no bolt is reported valid, rather than some
                // bolts keeping partial associations.
                _boltElementCreatables.Clear();
            }

            return _boltElementCreatables.Keys;
        }

        public bool IsBoltHeadOnBoundary(int bolt_idx)
        {
            if (!IsBoltByIndexValidToGenerateBoltElement(bolt_idx))
            {
                throw new ArgumentException($"Bolt index at {bolt_idx} is not valid to create a bolt element");
            }
            return _boltElementCreatables[bolt_idx].BoltHeadOnBoundary;
        }

        public Point3D StartLocation(int bolt_idx)
        {
            if (!IsBoltByIndexValidToGenerateBoltElement(bolt_idx))
            {
                throw new ArgumentException($"Bolt index at {bolt_idx} is not valid to create a bolt element");
            }
            return _boltElementCreatables[bolt_idx].StartLocation;
        }

        public Vector3D GetDirection(int bolt_idx)
        {
            if (!IsBoltByIndexValidToGenerateBoltElement(bolt_idx))
            {
                throw new ArgumentException($"Bolt index at {bolt_idx} is not valid to create a bolt element");
            }
            return _boltElementCreatables[bolt_idx].Direction;
        }

        public (string, int) GetAssociatedFaceID(int bolt_idx)
        {
            if (!IsBoltByIndexValidToGenerateBoltElement(bolt_idx))
            {
                throw new ArgumentException($"Bolt index at {bolt_idx} is not valid to create a bolt element");
            }
            return _boltElementCreatables[bolt_idx].AssociatedFaceID;
        }

        public double GetLength(int bolt_idx)
        {
            if (!IsBoltByIndexValidToGenerateBoltElement(bolt_idx))
            {
                throw new ArgumentException($"Bolt index at {bolt_idx} is not valid to create a bolt element");
            }
            return _boltElementCreatables[bolt_idx].Length;
        }

        private bool IsBoltByIndexValidToGenerateBoltElement(int bolt_idx)
        {
            return _boltElementCreatables.ContainsKey(bolt_idx);
        }

        public BoltData BoltProperty => Property.ImportedBoltData;

        public BoltApplicationProperties BoltAppProps => _boltAppProps;

        public BoundaryApplicationDuration Duration => Property.StagingSettings.Duration;

        public int BoltCount => _boltElementCreatables.Count;

        public int BoltInvalidAndValidCount => BoltGeometryDataList.Count;

        string IBoltNode.UID => UID;

        /// <summary>
        /// The only bolt data that we can be sure of at this point is the start 'n end coordinates
        /// Everything else like head point, association with external must be determined afterwards.
        /// </summary>
        private class BoltElementDependentData
        {
            public ImportedBoltGeometryData GeomData { get; }
            public BoltElementAssociatedExternal AssociatedExternal { get; } = new BoltElementAssociatedExternal();

            public BoltElementDependentData(ImportedBoltGeometryData geomData)
            {
                GeomData = geomData;
            }

            public Point3D StartLocation => GeomData.Start;

            public Vector3D Direction => GeomData.Direction;

            /// <summary>
            /// The head counts as on a boundary only when a face was recorded. A bolt found inside
            /// a volume has an ExternalID but FaceID -1, so this is false.
            /// </summary>
            public bool BoltHeadOnBoundary => !string.IsNullOrEmpty(AssociatedExternal.ExternalID) && !(AssociatedExternal.FaceID == -1);

            public (string external_id, int face_id) AssociatedFaceID => (AssociatedExternal.ExternalID, AssociatedExternal.FaceID);

            public double Length => GeomData.Start.DistanceTo(GeomData.End);
        }

        /// <summary>
        /// Keeps the strongest association seen across externals. A real external ID replaces empty
        /// or Unknown. Unknown only fills an empty slot. Null or empty values are ignored.
        /// </summary>
        private class BoltElementAssociatedExternal
        {
            private string _external = string.Empty;
            private int _faceID = -1;
            public string ExternalID
            {
                get => _external;
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (value == UNKNOWN_ASSOCIATED_VOLUME)
                        {
                            if (string.IsNullOrEmpty(_external))
                            {
                                _external = value;
                            }
                        }
                        else if (string.IsNullOrEmpty(_external) || _external == UNKNOWN_ASSOCIATED_VOLUME)
                        {
                            _external = value;
                        }
                    }
                }
            }

            /// <summary>
            /// First face wins: once a face is set it is never replaced, and -1 never clears it.
            /// </summary>
            public int FaceID
            {
                get => _faceID;
                set
                {
                    if (value != -1 && _faceID == -1)
                    {
                        _faceID = value;
                    }
                }
            }
        }

        /// <summary>
        /// This type finds the associated external for a collection of bolt geometry data.
        /// The finding is done point in mesh surface for start points of bolt geometries:
        /// If the point is not on the surface --> Unknown Volume association
        /// If it is, the external volume map to the face of surface the point is on
        /// The convention is to find the associated external for bolt, thus the entire list
        /// of the external volumes are processed sequentially to find the associated volumes.
        /// </summary>
        private class AssociatedExternalFinder
        {
            private readonly GeometryNode _external;
            private readonly RTreeQueryableMesh _queryMesh;

            /// <summary>
            /// Half-width of the search box for R-tree candidates, so the box around a point is
            /// 2e-8 wide on each axis.
            /// </summary>
            private const double RECTANGLE_RANGE = 1.0E-08;
            public AssociatedExternalFinder(GeometryNode external)
            {
                _external = external;

                Mesh queryMesh = null;
                if (external.CleanEntity is Mesh mesh)
                {
                    queryMesh = mesh;
                }
                else if (external.CleanEntity is Solid solid)
                {
                    // Solids are meshed so that winding-number and triangle queries run on a
                    // single representation.
                    queryMesh = solid.ConvertToMesh(true);
                }
                else
                {
                    throw new ArgumentException("External's entity type is not Mesh or Solid.");
                }

                _queryMesh = new RTreeQueryableMesh(queryMesh);
            }
            public void FindAssociatedExternalForBoltElements(ref List<BoltElementDependentData> elementDependentData)
            {
                var externalMesh = _queryMesh.Mesh;
                var evalPts = elementDependentData.Select(e => e.GeomData.Start).ToArray();
                var meshSidedness = new FastWindingNumber();
                if (!meshSidedness.Initialize(externalMesh.Triangles, externalMesh.Vertices, FastWindingNumber.Topology.Unknown) ||
                    !meshSidedness.Run(evalPts) ||
                    !meshSidedness.Sidedness(out List<FastWindingNumber.Side> sidedness))
                {
                    throw new Exception("Cannot determine sideness of bolt heads using Fast Winding Number.");
                }

                int idx = 0;
                foreach (var element in elementDependentData)
                {
                    // Points that are neither clearly inside nor outside are treated as lying on
                    // the surface and are checked against the triangles.
                    if (sidedness[idx] == FastWindingNumber.Side.Inside)
                    {
                        elementDependentData[idx].AssociatedExternal.ExternalID = _external.UID;
                        elementDependentData[idx].AssociatedExternal.FaceID = -1;
                    }
                    else if (sidedness[idx] == FastWindingNumber.Side.Outside)
                    {
                        elementDependentData[idx].AssociatedExternal.ExternalID = UNKNOWN_ASSOCIATED_VOLUME;
                        elementDependentData[idx].AssociatedExternal.FaceID = -1;
                    }
                    else
                    {
                        // If no triangle contains the point, nothing is assigned, and the bolt
                        // keeps whatever earlier externals set.
                        if (QueryPointOnQueryMeshSurface(evalPts[idx], out int faceID))
                        {
                            elementDependentData[idx].AssociatedExternal.ExternalID = _external.UID;
                            elementDependentData[idx].AssociatedExternal.FaceID = faceID;
                        }
                    }
                    ++idx;
                }
            }

            private bool QueryPointOnQueryMeshSurface(Point3D pt, out int faceID)
            {
                faceID = -1;
                bool res = false;
                var rectangle = GetRectangleAroundTarget(pt);
                var candidates = _queryMesh.GetRTreeHitsBox(rectangle).Where(i => PointOnTriangle(pt, i));
                if (candidates.Any())
                {
                    // Only the first containing triangle's face is used, so a point on a shared
                    // edge takes one of the adjacent faces.
                    faceID = _external.Sub.FacesOfTriangles(candidates).First();
                    res = true;
                }
                return res;
            }
            private static Rectangle GetRectangleAroundTarget(Point3D pt)
            {                
                return new Rectangle(pt.X - RECTANGLE_RANGE, pt.Y - RECTANGLE_RANGE, pt.X + RECTANGLE_RANGE,
                    pt.Y + RECTANGLE_RANGE, pt.Z - RECTANGLE_RANGE, pt.Z + RECTANGLE_RANGE);
            }

            private bool PointOnTriangle(Point3D pt, int triangleIdx)
            {
                if (!_queryMesh.Mesh.Triangles.IsValidIndex(triangleIdx))
                {
                    return false;
                }

                var triangle = _queryMesh.Mesh.Triangles[triangleIdx];
                return PointOnTriangle(pt, _queryMesh.Mesh.Vertices[triangle.V1], _queryMesh.Mesh.Vertices[triangle.V2], _queryMesh.Mesh.Vertices[triangle.V3]);
            }

            /// <summary>
            /// Two checks: coplanarity through the scalar triple product, then barycentric
            /// coordinates s and t. Both use an absolute epsilon, so the tolerance does not scale
            /// with triangle size.
            /// </summary>
            private static bool PointOnTriangle(Point3D pt, Point3D pt1, Point3D pt2, Point3D pt3, double epsilon = 1.0E-06)
            {
                Vector3D edge1 = new Vector3D(pt1, pt2);
                Vector3D edge2 = new Vector3D(pt1, pt3);
                Vector3D toTestPoint = new Vector3D(pt1, pt);

                if (Math.Abs(Vector3D.Dot(Vector3D.Cross(edge1, edge2), toTestPoint)) > epsilon)
                {
                    return false;
                }

                var u = edge1;
                var v = edge2;
                var w = toTestPoint;

                double uu = Vector3D.Dot(u, u);
                double uv = Vector3D.Dot(u, v);
                double vv = Vector3D.Dot(v, v);
                double wu = Vector3D.Dot(w, u);
                double wv = Vector3D.Dot(w, v);

                var denom = uu * vv - uv * uv;
                // A zero determinant means a degenerate (collinear) triangle, which is rejected so
                // the division below is safe.
                if (Math.Abs(denom) < epsilon)
                {
                    return false;
                }

                var s = (vv * wu - uv * wv) / denom;
                var t = (uu * wv - uv * wu) / denom;

                // Example: s=0.3, t=0.3 gives 1-s-t=0.4, which is inside. s=0.7, t=0.4 gives -0.1,
                // which is outside.
                return 1.0 - s - t >= -epsilon && s >= -epsilon && t >= -epsilon;
            }
        }
    }
}
