/*
 * Builds joint elements for joint-surface geometry on a tetrahedral mesh, stage by stage.
 * Initialize must run first: it gathers jointable parts from joint-surface leaves and groups them
 * by stage. ConstructElements then creates one element for each joint face of the parts installed
 * at the given stage and files it under that stage. Elements that are written are buffered as
 * active, and ElementsToRemove pulls them out once their removal stage arrives. Serialization
 * records a version label that JointElement reads back to know which fields exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EntityOperators;
using EntityOperators.Map;

using devDept.Eyeshot.Entities;
using devDept.Geometry;


using Mesh3DInterop;

using LORRAVIA;

using UnitParsingConverter;

namespace LORRAVIA
{
    public class JointElementGenerator : ISerialHierarchicalConvertible
    {
        public EntityOperators.Map.KeyedList<Stage, JointElement> Stage2NewJointElements { get; private set; }

        /// <summary>
        /// Rebuilt on every get, grouping all new elements across stages by their uID.
        /// </summary>
        public EntityOperators.Map.KeyedList<string, JointElement> UID2JointElements
        {
            get
            {
                if (Stage2NewJointElements == null)
                    return null;

                EntityOperators.Map.KeyedList<string, JointElement> uID2JointElements = new EntityOperators.Map.KeyedList<string, JointElement>();

                foreach (KeyValuePair<Stage, List<JointElement>> s2ns in Stage2NewJointElements)
                {
                    foreach (JointElement je in s2ns.Value)
                    {
                        uID2JointElements.Add(je.uID, je);
                    }
                }

                return uID2JointElements;
            }
        }

        /// <summary>
        /// Lists each element under every stage recorded in its NodeIDUpdates, so one element can
        /// appear under several stages. Returns null if any element has no update dictionary.
        /// </summary>
        public EntityOperators.Map.KeyedList<Stage, JointElement> Stage2UpdatedJointElements
        {
            get
            {
                if (Stage2NewJointElements == null)
                    return null;

                EntityOperators.Map.KeyedList<Stage, JointElement> stage2UpdatedJointElement = new EntityOperators.Map.KeyedList<Stage, JointElement>();

                foreach (JointElement je in Stage2NewJointElements.SelectMany(kv => kv.Value).WhereInstanced())
                {
                    if (je.NodeIDUpdates == null)
                        return null;

                    foreach (Stage s in je.NodeIDUpdates.Keys)
                    {
                        stage2UpdatedJointElement.Add(s, je);
                    }
                }

                return stage2UpdatedJointElement;
            }
        }

        public JointElementGenerator(IStagedProject proj, CAD3DGraph g, Mesher3D m, StagedSolidJointer s)
        {            
            _proj = proj;
            _g = g;
            _m = m;
            _s = s;
        }

        /// <summary>
        /// When there is no joint geometry this returns true without creating the stage map or the
        /// written-element set.
        /// </summary>
        public bool Initialize()
        {
            IEnumerable<GeometryNode> jointgs = jointGeometries;

            if (!IsValid || jointgs == null)
                return false;

            if (!jointgs.Any())
            {
                return true;
            }

            Stage2NewJointElements = new EntityOperators.Map.KeyedList<Stage, JointElement>();
            _writtenElements = new HashSet<JointElement>();
            _uID2GeometryNode = _g?.UID2ExternalVolumeLeafNode();

            // Fails if the UID-to-leaf map is unavailable or if collecting or stage-grouping the
            // jointed parts fails.
            return _uID2GeometryNode != null && SolidJointerBase.GetJointedParts(jointgs.OfType<IJointable>(), _m, _proj, _g, out IEnumerable<JointablePart> jps) && 
                   StagedSolidJointer.Stage2Parts(jps, out _stage2Parts);
        }

        public bool ConstructElements(Stage stage, StagedJointTracker sjt)
        {
            IEnumerable<GeometryNode> jointgs = jointGeometries;

            // Joint geometry with no grouped parts means Initialize did not succeed, so
            // construction is refused.
            if (!IsValid || jointgs == null || sjt == null || (_stage2Parts == null && jointgs.Any()))
                return false;

            // A stage with no parts is a successful no-op.
            if (!jointgs.Any() || !_stage2Parts.TryGetValue(stage, out List<JointablePart> jps) || !jps.Any())
            {
                return true;
            }

            // Keeps only parts installed at this exact stage, grouped by UID, which becomes each
            // element's uID.
            KeyedList<string, JointablePart> uID2Parts = new KeyedList<string, JointablePart>();
            foreach (JointablePart jp in jps)
            {
                if (jp.InstallStage != stage)
                {
                    continue;
                }
                uID2Parts.Add(jp.UID, jp);
            }

            foreach (var uID2part in uID2Parts)
            {
                foreach (JointablePart jp in uID2part.Value)
                {
                    foreach (var fg in jp.FaceGeometry)
                    {
                        // Item3 holds the faces as node-id lists; Item2 becomes the element's
                        // subEntityIdx.
                        foreach (List<int> nids in fg.Item3)
                        {
                            // Any failure returns false at once. Elements already added for
                            // earlier faces stay in Stage2NewJointElements.
                            if (!sjt.GetFacesOfJoint(nids, _m,
                                                     out Tuple<int, List<int>> f4es, out Tuple<int, List<int>> f4eo))
                            {
                                return false;
                            }

                            // The face normal is taken from the first three face nodes.
                            if (!Geometer.GetNormal(_m.Nodes[nids[0]], _m.Nodes[nids[1]], _m.Nodes[nids[2]],
                                                    out Vector3D jn,
                                                    normalize: true))
                            {
                                return false;
                            }

                            Point3D c4en = _m.GetElementCentre(f4es.Item1);
                            if (c4en == null)
                            {
                                return false;
                            }

                            // Points from the first face node to the attached element's centre. A
                            // zero vector means the orientation cannot be decided.
                            Vector3D n2c = new Vector3D(_m.Nodes[nids[0]], c4en);
                            if (n2c.IsZero)
                            {
                                return false;
                            }
                            n2c.Normalize();

                            // A negative dot means the normal points away from the attached
                            // element. In that case all three node lists go through ReverseFace
                            // together so they keep a common ordering.
                            bool ri = Vector3D.Dot(jn, n2c) < 0;

                            // The attached element's id becomes eID. The joint face goes to
                            // Unjointed, the opposite solid's face to nIDs, and the attached
                            // solid's face to jIDs.
                            JointElement je = new JointElement(f4es.Item1,
                                uID2part.Key,
                                fg.Item2,
                                ri ? TetrahedralMesher.ReverseFace(nids) : nids,
                                ri ? TetrahedralMesher.ReverseFace(f4eo.Item2) : f4eo.Item2,
                                ri ? TetrahedralMesher.ReverseFace(f4es.Item2) : f4es.Item2,
                                jp.InstallStage,
                                jp.RemovalStage);

                            Stage2NewJointElements.Add(jp.InstallStage, je);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false before Initialize, for null, or when the element is already buffered.
        /// </summary>
        public bool BufferWrittenElements(JointElement je) => _writtenElements != null && je != null && _writtenElements.Add(je);

        public IEnumerable<JointElement> ActiveJointElements => _writtenElements;

        /// <summary>
        /// Removes from the active set every element whose remove_stage is s. The set is copied
        /// first because it is modified during the loop.
        /// </summary>
        public bool ElementsToRemove(Stage s, out List<JointElement> jes)
        {
            jes = null;

            if (_writtenElements == null || s == null)
            {
                return false;
            }

            jes = new List<JointElement>();

            foreach (JointElement je in _writtenElements.WhereInstanced().ToArray())
            {
                if (je.remove_stage == s)
                {
                    jes.Add(je);
                    _writtenElements.Remove(je);
                }
            }
            return true;
        }

        /// <summary>
        /// Only leaves with the joint-surface role that implement IStrictlyJointable count as joint
        /// geometry.
        /// </summary>
        protected IEnumerable<GeometryNode> jointGeometries => _g?.getExternalGeometryLeaves()?.Where(gn => CAD3DGraph.JOINTSURFACE_ROLE.Equals(gn?.Role) && gn is IStrictlyJointable);

        protected Dictionary<string, GeometryNode> _uID2GeometryNode;
        protected EntityOperators.Map.KeyedList<Stage, JointablePart> _stage2Parts;
        protected HashSet<JointElement> _writtenElements;

        private IStagedProject _proj;
        private CAD3DGraph _g;
        private Mesher3D _m;
        private StagedSolidJointer _s;

        #region Ser/des IO

        public bool IsValid => _s != null && _proj?.Stages != null && _m?.FaceNodeIDs_To_AdjElementIDs != null && _g != null;

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null)
                return shObject;

            // Version 1.0 tells JointElement.fromSerialObject to read Unjointed and the per-stage
            // updates.
            shDoc.addVersionMetadata("RFC_JOINT_ELEMENT_VERSION_LABEL", 1.0, "F3");

            if (Stage2NewJointElements == null)
            {
                shObject.Write(0);
                return shObject;
            }

            shObject.Write(Stage2NewJointElements.Count);
            foreach(var s2je in Stage2NewJointElements)
            {
                shObject.WriteStringExtension(s2je.Key.UID);

                // The count covers only non-null elements and must match the number of elements
                // serialized after it.
                shObject.Write(s2je.Value == null ? 0 : s2je.Value.Count(je => je != null));
                foreach (JointElement je in s2je.Value.WhereInstanced())
                {                    
                    je.toSerialObject(shObject, shDoc);
                }
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null)
                return;

            Stage2NewJointElements = new EntityOperators.Map.KeyedList<Stage, JointElement>();

            int nstage = shObject.ReadInt32();
            if (nstage == 0)
                return;

            for (int i = 0; i < nstage; i++)
            {
                // Stage UIDs are resolved through _proj, so the generator must be constructed with
                // the same project.
                var s = _proj.GetStage(shObject.ReadStringExtension());

                List<JointElement> jes = new List<JointElement>();
                for (int j = 0, n = shObject.ReadInt32(); j < n; j++)
                {
                    // Each element gets the project so it can resolve its own stage UIDs while
                    // reading.
                    JointElement je = new JointElement(_proj);
                    je.fromSerialObject(shObject, shDoc);
                    jes.Add(je);
                }

                Stage2NewJointElements.Add(s, jes);
            }

        }

        #endregion

        public enum Result
        {
            Success,
            Error,
            Skip
        }
    }	
}
