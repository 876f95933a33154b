/*
 * Represents one piece of geometry carrying a liner property and answers joint queries for it.
 * Lining data and the install and removal stages are always read through the parent operation,
 * cast to LinerOperationNode or PropertyApplicatorNode. When that cast or a lookup fails, the
 * queries fall back to false, null or Stage.AFTER_LAST. orientNormal reverses normals unless
 * FlipLinerOrientation is set. GetJointedParts gathers a stage interval for each interface item in
 * the lining composition and asks the mesher for faces and normals. It then emits one
 * JointablePart per contiguous interval, and all of them share the same sorted face geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// This has three attributes:
    /// - OriginalEntity (devDept.Eyeshot.Entities.Entity) is read from geometry files and may be the result of CAD translation
    /// - CleanEntity (devDept.Eyeshot.Entities.Entity) is the clean version of the entity, and is calculated
    /// - AppliedGeometry<devDept.Eyeshot.Entities.Entity, EntityPiece>, which has fields
    /// --- AppliedGeometry<>.entity is CleanEntity, and
    /// --- AppliedGeometry<>.piece is the input OriginalEntity with subset of entity removed.
    /// All use IndexList to identify.
    /// CleanEntity may be empty and EntityPiece.piece (original entity with a piece of it removed, to match up with CleanEntity) may be empty.
    /// </summary>
    public class LinerGeometryNode : BoundaryApplicationGeometryNode, IJointable, IJointDuration
    {
        /// <summary>
        /// Both constructors assign this, and orientNormal dereferences it.
        /// </summary>
        public LinerApplicationProperties LinerAppProp;

        #region constructors
        /// <summary>
        /// Builds the node from a parent operation and one applied-geometry tuple. The parent's
        /// flags are not copied, so LinerAppProp starts with its defaults.
        /// </summary>
        public LinerGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<devDept.Eyeshot.Entities.Entity, EntityLevel, List<int>> applied_geometry,
                                 bool initializeLater) :
            base(uid, name, parent, applied_geometry, true, initializeLater)
        {
            base.FileLabel = "LinerGeometryNode";
            // After this check AppliedOn is either FACE or NONE.
            if (AppliedOn != EntityLevel.FACE)
            {
                AppliedOn = EntityLevel.NONE;
            }
            LinerAppProp = new LinerApplicationProperties();

            // Role is set only in this constructor. The other constructor leaves it to the base.
            Role = CAD3DGraph.LINER_ROLE;
        }

        /// <summary>
        /// Builds the node from explicit entities and a graph. The two flags seed LinerAppProp.
        /// This constructor neither restricts AppliedOn nor sets Role.
        /// </summary>
        public LinerGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEntity, devDept.Eyeshot.Entities.Entity cleanEntity, EntityLevel applied_on, List<int> idx,
                                 LabelModel label, CAD3DGraph graph, bool fliporientation, bool autorm, bool initializeLater) :
            base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, true, initializeLater)
        {
            base.FileLabel = "LinerGeometryNode";
            LinerAppProp = new LinerApplicationProperties(fliporientation,
                                                          autorm);
        }
        #endregion

        #region overridden from GeomGraphSGNode
        /// <summary>
        /// Get the outward normal from the pieces of the entity on which the LinerGeometryNode is applied.
        /// </summary>
        /// <param name="piece"></param>
        /// <returns></returns>
        public devDept.Geometry.Vector3D getOrientation(EntityPiece piece)
        {
            // The normal is normalized here and again in orientNormal, and the second pass leaves
            // a unit vector unchanged.
            var normal = piece.GetNormal();
            normal.Normalize();
            return orientNormal(normal);
        }

        /// <summary>
        /// Returns a normalized copy of v that is reversed by default and kept as is when
        /// FlipLinerOrientation is true. v itself is left untouched. For example, (0,0,2) gives
        /// (0,0,-1) without flip and (0,0,1) with flip.
        /// </summary>
        public devDept.Geometry.Vector3D orientNormal(devDept.Geometry.Vector3D v)
        {
            var orient = new devDept.Geometry.Vector3D(v.X, v.Y, v.Z);
            if (!LinerAppProp.FlipLinerOrientation)
            {
                orient.Negate();
            }
            orient.Normalize();
            return orient;
        }

        /// <summary>
        /// Null when the parent is not a LinerOperationNode or its property is not LiningData.
        /// </summary>
        public LiningData LiningProperty => (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;

        public BoundaryApplicationDuration Duration => (ParentOperation as PropertyApplicatorNode)?.Duration;
        #endregion

        #region IJointable
        /// <summary>
        /// True only when lining data exists and reports HasInterface. The composition is not
        /// checked here.
        /// </summary>
        public bool HasJoint
        {
            get
            {
                var liningData = (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
                return liningData != null && liningData.HasInterface;
            }
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no composition or no interface.
        /// The result is a lazy filter over composition items whose Item is InterfaceData.
        /// </summary>
        public IEnumerable<InterfaceData> GetInterfaceData()
        {
            var liningData = (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
            if (liningData?.Composition != null && liningData.HasInterface)
            {
                return liningData.Composition.Select(c => c.Item).OfType<InterfaceData>();
            }
            return null;
        }

        /// <summary>
        /// Both duration stages must exist, and the lining must have a composition and an
        /// interface. Otherwise the result is AFTER_LAST, and the removal stage is required even
        /// though only the installation stage is returned.
        /// </summary>
        public Stage JointInstallStage
        {
            get
            {
                var joint = (ParentOperation as PropertyApplicatorNode)?.Duration?.InstallationStage;
                var edge = (ParentOperation as PropertyApplicatorNode)?.Duration?.RemovalStage;
                if (joint == null || edge == null) return Stage.AFTER_LAST;

                var liningData = (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
                if (liningData?.Composition == null || !liningData.HasInterface) return Stage.AFTER_LAST;

                return joint;
            }
        }

        /// <summary>
        /// Uses the same guards as JointInstallStage but returns the removal stage.
        /// </summary>
        public Stage JointRemovalStage
        {
            get
            {
                var joint = (ParentOperation as PropertyApplicatorNode)?.Duration?.InstallationStage;
                var edge = (ParentOperation as PropertyApplicatorNode)?.Duration?.RemovalStage;
                if (joint == null || edge == null) return Stage.AFTER_LAST;

                var liningData = (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
                if (liningData?.Composition == null || !liningData.HasInterface) return Stage.AFTER_LAST;

                return edge;
            }
        }

        public bool GetJointedParts(IMesher3D m3d, IStagedProject proj, EntityOperators.Map.KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated, out List<JointablePart> parts)
        {
            // parts remains null on every early false return.
            parts = null;
            if (m3d == null || proj == null || !HasJoint) return false;

            var lining = (ParentOperation as LinerOperationNode)?.AppliedProperty as LiningData;
            var installStage = (ParentOperation as PropertyApplicatorNode)?.Duration?.InstallationStage;
            var removalStage = (ParentOperation as PropertyApplicatorNode)?.Duration?.RemovalStage;
            if (lining == null || installStage == null || removalStage == null) return false;

            // Each interface item derives its own install and removal pair from the operation's
            // duration, and the pairs are accumulated here. Non-interface items add nothing.
            StageIntervals jointIntervals = new StageIntervals(proj);
            {
                for (int i = 0; i < lining.Composition.Count; ++i)
                {
                    var item = lining.Composition[i];
                    if (item.Item is InterfaceData)
                    {
                        var jointInstall = item.InstallationStage(installStage, removalStage);
                        var jointRemoval = item.RemovalStage(installStage, removalStage);

                        jointIntervals.AddStaging(jointInstall, jointRemoval);
                    }
                }
            }

            // If no interval exists, the method stops before querying the mesher.
            if (jointIntervals.ContiguousIntervals == null || jointIntervals.ContiguousIntervals.Count == 0) return false;

            // A mesher failure or an empty face list ends the query with false.
            if (!m3d.GetFacesAndNormalsOn(this,
                                          out List<List<List<int>>> faces, out var normals, out var surfaceCreationOrder,
                                          out var facetypes_uids_indices)
                || faces.Count == 0) return false;

            // Normals are re-oriented with the same rule as getOrientation, so a flip setting
            // reaches the parts.
            normals = normals.ConvertAll(n => orientNormal(n));

            // Entries are paired by position i, so faces and normals must be at least as long as
            // facetypes_uids_indices.
            var face_geometry = new List<Tuple<string, int, List<List<int>>, devDept.Geometry.Vector3D>>(facetypes_uids_indices.Count);
            for (var i = 0; i < facetypes_uids_indices.Count; ++i)
            {
                face_geometry.Add(new Tuple<string, int, List<List<int>>, devDept.Geometry.Vector3D>(facetypes_uids_indices[i].Item1, facetypes_uids_indices[i].Item2, faces[i], normals[i]));
            }
            // The tuple comparison orders first by the string and then by the int.
            face_geometry.Sort();

            // Every part carries this node's UID and the same face_geometry list instance. Only
            // the stage pair differs between parts.
            parts = jointIntervals.ContiguousIntervals.Select(s => new JointablePart()
            {
                UID = UID,
                InstallStage = s.Item1,
                RemovalStage = s.Item2,
                FaceGeometry = face_geometry
            }).ToList();

            // True when at least one contiguous interval produced a part.
            return parts.Any();
        }
        #endregion
    }
}
