/*
 * Writes stage-dependent sections of the compute input file through the shared writer fw: joint
 * tractions, discharge sections and per-element stresses. It also holds helpers that read the
 * shared project, femsh and ssrAreas. One decides whether an interface material uses SSR. Others
 * test whether groundwater or dynamic boundary conditions qualify, and BoundaryOnSide maps
 * boundary nodes onto joint-duplicated nodes through a StagedJointTracker.
 * OrderAnisotropicStrength orders anisotropic materials, and ComputeFileStudyRegion runs
 * point-in-region tests. initialize_joint_traction_processor must run before write_joint_traction,
 * which throws while the _jtp processor is null.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using LORRAVIA;
using RFCCollections;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RS3;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Averages the given nodes into a centroid and tests it against every SSR area's Mesh or
        /// Solid. The role of the first area alone decides which side counts. The result is true
        /// only when jmat.ApplySSR is also set.
        /// </summary>
        private bool use_SSR_Elastic_Interface_Material(InterfaceData jmat, IList<int> nidx)
        {
            // An empty node list returns here, before the centroid step would divide by a zero
            // count.
            if (nidx.Count <= 0) return false;
            bool ret = false;

            // A null material, SRF switched off or no SSR areas all leave ret false.
            if (jmat != null && project.SSRSetting.SRF_is_on && ssrAreas.Any())
            {
                Point3D c = new Point3D(0, 0, 0);

                foreach (int i in nidx)
                {
                    c += femsh.Nodes[i];
                }

                // The centroid is the plain average, e.g. nodes at (0,0,0) and (2,0,0) give
                // (1,0,0).
                c /= nidx.Count();

                // Now we have the centroid, check if it is inside a ssr area
                bool isInASSRArea = false;

                foreach (GeometryNode a in ssrAreas)
                {
                    // Entities that are neither Mesh nor Solid never count as containing the
                    // centroid.
                    if (a.CleanEntity is Mesh && (a.CleanEntity as Mesh).IsPointInside(c) || a.CleanEntity is Solid && (a.CleanEntity as Solid).IsPointInside(c))
                    {
                        isInASSRArea = true;
                        break;
                    }
                }

                // With a first area of SSR_AREA_ROLE, ret becomes true when the centroid is
                // outside every area. With SSR_EXCLUDE_AREA_ROLE, it becomes true when the
                // centroid is inside one.
                if (isInASSRArea && ssrAreas.First().Role == CAD3DGraph.SSR_EXCLUDE_AREA_ROLE
                    || !isInASSRArea && ssrAreas.First().Role == CAD3DGraph.SSR_AREA_ROLE)
                {
                    if (jmat.ApplySSR) ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Must be called before write_joint_traction, which throws JointTractionWriterException
        /// while _jtp is null.
        /// </summary>
        private void initialize_joint_traction_processor()
        {
            _jtp = JointTractionProcessor.Create(project);
        }

        /// <summary>
        /// Gathers lines for tractions being removed, then for tractions being added in stage s. It
        /// writes a "tractions:" block only when at least one line was produced.
        /// </summary>
        private void write_joint_traction(Stage s)
        {
            // Formats one node's traction as mu times the normal, with the sign flipped when
            // negate is set. E.g. offset 2, mu 0.5, normal (0,0,1), negate true gives tz2: -0.5. A
            // null normal returns null.
            string pressure_on_node(int offset, double mu, Vector3D normal, bool negate)
            {
                if (normal == null) return null;
                string res = "";
                res += "tx" + offset + ": " + (mu * normal.X * (negate ? -1.0 : 1.0)) + " ";
                res += "ty" + offset + ": " + (mu * normal.Y * (negate ? -1.0 : 1.0)) + " ";
                res += "tz" + offset + ": " + (mu * normal.Z * (negate ? -1.0 : 1.0)) + " ";
                return res;
            }

            // Builds the node count, the node ids and then per-node tractions for one face. It
            // returns null when the lists are missing or differ in length, or when any node's
            // traction text is null.
            string pressure_on_face(IList<int> nids_, IList<double> mu_, Vector3D normal, bool negate)
            {
                if (nids_ == null || mu_ == null || nids_.Count != mu_.Count) return null;
                string res = "numnodes: " + nids_.Count;
                res += " n: ";

                foreach (int n in nids_)
                {
                    // Node ids are written 1-based.
                    res += (n + 1) + " ";
                }

                for (int i = 0; i < nids_.Count; ++i)
                {
                    // Offsets restart at 1 for each face, so the two lines of one element both
                    // number their nodes from 1.
                    string p = pressure_on_node(i + 1, mu_[i], normal, negate);
                    if (string.IsNullOrEmpty(p)) return null;
                    res += p;
                }

                return res;
            }

            // Produces two lines for one joint element: Item1 nodes with negate, and Item2 nodes
            // with the opposite sign. Both faces share one normal and the same mu values scaled by
            // factor, so they receive equal and opposite tractions.
            string[] pressure_per_element(JointTraction jt, double factor, bool negate)
            {
                //nidx_onpos, nidx_onneg, mus, normal
                /*
                tractions:
                e: 0 numnodes: 8 n: 40 tx1: 0 ty1: 0 tz1: -1 tx2: 0 ty2: 0 tz2: -1 tx3: 0 ty3: 0 tz3: -1 tx4: 0 ty4: 0 tz4: -1 n: 8 tx5: 0 ty5: 0 tz5: 1 tx6: 0 ty6: 0 tz6: 1 tx7: 0 ty7: 0 tz7: 1 tx8: 0 ty8: 0 tz8: 1
                */
                if (jt?.NIDJIDMu == null) return null;

                // The element id is written 1-based, and both returned lines start with this
                // prefix.
                string line_positive = "e: " + (jt.ElementID + 1);
                double[] muses = jt.NIDJIDMu.Select(tri => tri.Item3 * factor).ToArray();
                // If every scaled mu is effectively zero, e.g. factor 0, the element is skipped
                // rather than writing zero tractions.
                if (muses.All(v => Math.Abs(v) < 1e-12)) return null;

                int[] nidsneg = jt.NIDJIDMu.Select(tri => tri.Item1).ToArray();
                int[] nidspos = jt.NIDJIDMu.Select(tri => tri.Item2).ToArray();

                string line1 = pressure_on_face(nidsneg, muses, jt.Normal, negate);
                // The second face gets !negate, the opposite sign to the first.
                string line2 = pressure_on_face(nidspos, muses, jt.Normal, !negate);

                if (string.IsNullOrEmpty(line1) || string.IsNullOrEmpty(line2)) return null;

                return new[] { line_positive + " " + line1, line_positive + " " + line2 };
            }

            // The processor, the groundwater settings and the stage are all required before any
            // output.
            if (_jtp == null || project?.GWSetting == null || s == null)
            {
                throw new JointTractionWriterException();
            }

            // negate is passed as !isNPWC, so with the cutoff off the Item1 face gets negated
            // components.
            bool isNPWC = project.GWSetting.IsNegativePorePressureCutoff;
            List<string> ret = new List<string>();
            // Removals are gathered before additions, so removal lines always come first in the
            // block.
            var jointTractionsToRemove = _jtp.Remove();

            if (jointTractionsToRemove != null && jointTractionsToRemove.Any())
            {
                foreach (JointTraction jt in jointTractionsToRemove)
                {
                    // in stage (s), remove the previously applied traction
                    var lines = pressure_per_element(jt, jt.AppliedFactorAtRemoval, !isNPWC);
                    if (lines != null && lines.Any()) ret.AddRange(lines);
                }
            }

            var jointTractionsToAdd = _jtp.TractionsToAdd(s);

            if (jointTractionsToAdd != null && jointTractionsToAdd.Any())
            {
                foreach (JointTraction jt in jointTractionsToAdd)
                {
                    // in stage (s), add effective stress
                    var lines = pressure_per_element(jt, jt.DeltaStageFactor, !isNPWC);
                    if (lines != null && lines.Any()) ret.AddRange(lines);
                }
            }

            // When nothing was gathered, no header or blank line is written.
            if (ret.Any())
            {
                fw.WriteLine("tractions:");
                foreach (string l in ret)
                {
                    fw.WriteLine(l);
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Writes discharge sections only for the first stage and only for transient or
        /// steady-state groundwater methods. Each section gets a plane line followed by one line
        /// per element.
        /// </summary>
        private void write_dischargeSections(Stage s)
        {
            RS3Project rs3 = project;
            if (s != rs3.Stages.First()) return;
            if (rs3.GWSetting.Method != GWMethod.GW_TRANSIENT && rs3.GWSetting.Method != GWMethod.GW_STEADYSTATE) return;
            IMesh3D _femsh = femsh;
            if (_femsh.DischargeElements == null) return;

            // Each returned entry carries a group ID in Item2 and its list of sections in Item3.
            var dischargeSections = _femsh.DischargeElements.createAndStoreDischargeSectionElements();
            int totalSections = 0;
            // Sections are counted across all groups, so the header total matches the number of
            // SectionID lines written below.
            for (int i = 0; i < dischargeSections.Count(); i++)
            {
                totalSections += dischargeSections[i].Item3.Count();
            }

            // Without any section, nothing is written, not even the header.
            if (totalSections < 1) return;

            fw.WriteLine("Discharge Sections:");
            fw.WriteLine("Total_Number_of_Sections: " + totalSections);

            for (int i = 0; i < dischargeSections.Count(); i++)
            {
                int groupID = dischargeSections[i].Item2;

                for (int j = 0; j < dischargeSections[i].Item3.Count(); j++)
                {
                    Tuple<int, List<int>, PlaneEquation, double> section = dischargeSections[i].Item3[j];

                    int sectionFaceID = section.Item1;
                    var elementIDs = section.Item2;
                    var plane = section.Item3;
                    double areaRatio = section.Item4;

                    // The plane coefficients X, Y, Z and D are written as a, b, c and d.
                    fw.WriteLine("SectionID: " + sectionFaceID + "\t" + "a: " + plane.X + "\t" + "b: " + plane.Y + "\t" 
                        + "c: " + plane.Z + "\t" + "d: " + plane.D + "\t" + "Number_of_Elements: " + elementIDs.Count()
                        + "\t" + "GroupID: " + groupID);

                    foreach (int elementID in elementIDs)
                    {
                        // Every element of a section is written with that section's single area
                        // ratio.
                        fw.WriteLine("ElementID: " + elementID + "\tAreaRatio: " + areaRatio);
                    }
                }
            }

            // A blank line ends the block.
            fw.WriteLine("");
        }

        /// <summary>
        /// For each field_stress entry it takes the first calculation whose StageID equals the
        /// stage index, and writes it with the entry's position plus 1 as the element id.
        /// </summary>
        private void write_stresses(List<NodeData> field_stress, Stage stage)
        {
            RS3Project rs3 = project;
            if (rs3?.Stages == null) throw new Exception("Error referencing the project stages");
            if (field_stress == null) throw new Exception("There is an error in determining field stress of the model");
            // getIndex gives the stage's index, which is compared with StageID below.
            int stg = rs3.getIndex(stage);

            List<Tuple<int, StressComponents>> calcs = new List<Tuple<int, StressComponents>>();
            for (int i = 0; i < field_stress.Count; ++i)
            {
                // Only the first matching calculation per entry is used.
                var zz = field_stress[i].Calculations.Where(v => v.StageID == stg);
                if (zz.Any())
                {
                    calcs.Add(new Tuple<int, StressComponents>(i, zz.First()));
                }
            }

            // The header appears only when some entry matched, but the trailing blank line below
            // is written either way.
            if (calcs.Any())
            {
                fw.WriteLine("stresses:");
            }

            // For gravity field stress with effective stress ratio, it writes vertical stress,
            // ratios, locked-in values and the H1 and vertical-stress vectors instead of the six
            // components, then returns early.
            if (rs3.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY && (rs3.FldStress.StressSource as GravityFieldStress).UseEffectiveStressRatio == true)
            {
                foreach (var kv in calcs)
                {
                    int eid = kv.Item1 + 1;
                    StressComponents sc = kv.Item2;
                    // Locked-in values are written negated.
                    if (!sc.StageReset) fw.WriteLine("e: " + eid + " szz: " + sc.sigzz + " k1: " + sc.kh1 + " k2: " + sc.kh2 + " lock1: " + (-sc.lockedIn1) + " lock2: " + (-sc.lockedIn2) + " vx: " + sc.H1Vector.X + " vy: " + sc.H1Vector.Y + " vz: " + sc.H1Vector.Z + " gx: " + sc.VerticalStress.X + " gy: " + sc.VerticalStress.Y + " gz: " + sc.VerticalStress.Z);
                    else fw.WriteLine("e: " + eid + " sxx: " + 0.0 + " syy: " + 0.0 + " szz: " + 0.0 + " syz: " + 0.0 + " sxz: " + 0.0 + " sxy: " + 0.0);
                }
                fw.WriteLine();
                return;
            }

            foreach (var kv in calcs)
            {
                int eid = kv.Item1 + 1;
                StressComponents sc = kv.Item2;
                if (!sc.StageReset) fw.WriteLine("e: " + eid + " sxx: " + sc.sigxx + " syy: " + sc.sigyy + " szz: " + sc.sigzz + " syz: " + sc.sigyz + " sxz: " + sc.sigxz + " sxy: " + sc.sigxy);
                else fw.WriteLine("e: " + eid + " sxx: " + 0.0 + " syy: " + 0.0 + " szz: " + 0.0 + " syz: " + 0.0 + " sxz: " + 0.0 + " sxy: " + 0.0);
            }

            fw.WriteLine();
        }

        private static readonly double veryLargeDouble = 1e+307;

        /// <summary>
        /// True only for an end node whose parent operation is a PropertyApplicatorNode applying
        /// GWBCData that IsSeepageInfiltration accepts.
        /// </summary>
        private bool IsSeepageInfiltrationEndNode(GWBCGeometryNode bc)
        {
            if (bc.IsEndNode())
            {
                GWBCData gwbc = (bc.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData;
                if (gwbc != null)
                {
                    return IsSeepageInfiltration(gwbc);
                }
            }

            return false;
        }

        /// <summary>
        /// True only when the applied DynamicBCData is Absorb or Transmit and its installation
        /// stage is dynamic. A missing applicator or data gives false.
        /// </summary>
        internal static bool IsActiveDynamicAbsorbOrTransmitBC(DynamicBCGeometryNode d)
        {
            PropertyApplicatorNode applicator = d.ParentOperation as PropertyApplicatorNode;
            if (applicator == null) return false;

            DynamicBCData dbc = applicator.AppliedProperty as DynamicBCData;
            if (dbc == null) return false;

            bool isAbsorbOrTransmit = dbc.type == DynamicBCType.Absorb || dbc.type == DynamicBCType.Transmit;
            bool isDynamicStage = RS3Stage.IsStageDynamic(applicator.Duration.InstallationStage);
            return isAbsorbOrTransmit & isDynamicStage;
        }

        /// <summary>
        /// For a boundary face, edge or vertex, finds the connected elements whose geometry belongs
        /// to the base geometries. Each element's boundary nodes are replaced by the tracker's
        /// active joint nodes, and one node list is returned per distinct node set.
        /// </summary>
        internal class BoundaryOnSide
        {
            private IMesher3D _FEMesh;
            private HashSet<string> _BaseGeometryUIDs;
            private StagedJointTracker _SJT;

            /// <summary>
            /// A class that determines the correct nodes based on element boundaries
            /// </summary>
            /// <param name="femsh"></param>
            /// <param name="baseGeometryNodesUID"></param>
            /// <param name="sjt"></param>
            public BoundaryOnSide(IMesher3D femsh, IEnumerable<string> baseGeometryNodesUID, StagedJointTracker sjt)
            {
                _FEMesh = femsh;
                // The UIDs are copied into a HashSet so each element's membership test is a
                // lookup.
                _BaseGeometryUIDs = new HashSet<string>(baseGeometryNodesUID);
                _SJT = sjt;
            }

            /// <summary>
            /// Returns an empty list when no element touches the face.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByFace(List<int> face_nids)
            {
                // is any tet element connected to this face?
                IReadOnlyList<int> eids = _FEMesh.GetElementsConnectedToFace(face_nids);
                if(eids == null || !eids.Any()) return new List<List<int>>();

                return GetNodesOnSide(eids, face_nids);
            }

            /// <summary>
            /// Returns the side node lists rearranged into the order of oriented_nids. E.g. face
            /// [5,6,7], oriented [7,5,6] and candidate [15,16,17] give [17,15,16], because each
            /// face node's value is placed at that node's position in oriented_nids.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByOrientedFace(List<int> face_nids, List<int> oriented_nids)
            {
                // first turn to dictionary with fast lookup
                Dictionary<int, int> lookup_dict = new Dictionary<int, int>();

                for (int i = 0; i < oriented_nids.Count; ++i)
                {
                    // A duplicated id in oriented_nids keeps its last position.
                    lookup_dict[oriented_nids[i]] = i;
                }

                // this identifies all the candidate face_nids (including possibly the original face_nids too)
                IList<List<int>> surrounding = GetNodesOnSideOfElementByFace(face_nids);
                var tbr = new List<List<int>>();

                foreach(List<int> ef_nids in surrounding)
                {
                    // Candidates with a different node count are dropped.
                    if (ef_nids.Count != oriented_nids.Count) continue;

                    // ensure we arrange the list the same as the input order
                    var reordered = Enumerable.Repeat(-1, ef_nids.Count).ToList();

                    for (int i = 0; i < ef_nids.Count; ++i)
                    {
                        int nid = face_nids[i]; // the node on face set

                        // A face node absent from oriented_nids discards the whole candidate.
                        if (!lookup_dict.ContainsKey(nid))
                        {
                            reordered = null;
                            break;
                        }

                        int j = lookup_dict[nid];
                        reordered[j] = ef_nids[i];
                    }

                    if(reordered != null)
                    {
                        tbr.Add(reordered);
                    }
                }

                return tbr;
            }

            /// <summary>
            /// Uses only elements on boundary faces connected to the edge, unlike the face version.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByEdge(List<int> edge_nids)
            {
                // is any tet element connected to this edge?
                IReadOnlyList<int> eids = _FEMesh.GetElementsOnBoundaryFacesConnectedToEdge(edge_nids);
                if (eids == null || !eids.Any()) return new List<List<int>>();

                return GetNodesOnSide(eids, edge_nids);

            }

            /// <summary>
            /// Flattens the per-set results, so a vertex shared by elements on both sides of a
            /// joint yields both its own id and the joint node id.
            /// </summary>
            public IList<int> GetNodesOnSideOfElementByVertex(int nid)
            {
                IReadOnlyList<int> eids = _FEMesh.GetElementsConnectedToNode(nid);
                if (eids == null || !eids.Any()) return new List<int>();

                var tmp = GetNodesOnSide(eids, new List<int>() { nid });
                return tmp.SelectMany(n => n).ToList();
            }

            /// <summary>
            /// Keeps elements whose geometry node UID is in the base set. The returned query is
            /// lazy and is evaluated again when the caller enumerates it.
            /// </summary>
            public IEnumerable<int> GetElementOnSide(IReadOnlyList<int> eids)
            {
                var tbr = eids.Where(e => _BaseGeometryUIDs.Contains(_FEMesh.GetGeometryNodeUID(e)));
                if (!tbr.Any())
                {
                    return new List<int>();
                }
                return tbr;
            }

            /// <summary>
            /// For each kept element, each boundary node is swapped for the tracker's active solid
            /// joint node for that (node, element) pair when one exists. When two elements give the
            /// same set, the later list replaces the earlier one.
            /// </summary>
            private IList<List<int>> GetNodesOnSide(IReadOnlyList<int> eids, IList<int> bdy_nids)
            {
                // want to match on face
                var dict = new Dictionary<HashSet<int>, List<int>>( new HashSetEqualityComparer<int>() );

                foreach (int eid in GetElementOnSide(eids))
                {
                    // get the side node id that is connected to the element
                    var nids = bdy_nids.Select(nid =>
                    {
                        int eidjmat;
                        // With no tracker, node ids pass through unchanged.
                        if (_SJT != null && _SJT.GetActiveSolidJointNode((nid, eid), out eidjmat))
                        {
                            return eidjmat;
                        }
                        return nid;
                    }).ToList();

                    // must make nid unique
                    var newKey = nids.ToHashSet();
                    dict[newKey] = nids;
                }

                return dict.Values.ToList();
            }

            /// <summary>
            /// compare hashsets ignoring order of elements
            /// </summary>
            /// <typeparam name="T"></typeparam>
            private class HashSetEqualityComparer<T> : EqualityComparer<HashSet<T>>
            {
                /// <summary>
                /// Returns false when either set is null, even when both are. It then compares
                /// members position by position in enumeration order. Each ElementAt call walks the
                /// set from its start, so the cost grows with the square of the size.
                /// </summary>
                public override bool Equals(HashSet<T> h1, HashSet<T> h2)
                {
                    if (h1 == null || h2 == null) return false;
                    if (h1.Count != h2.Count) return false;
                    for (int i = 0; i < h1.Count; ++i)
                    {
                        if (!h1.ElementAt(i).Equals(h2.ElementAt(i))) return false;
                    }
                    return true;
                }

                /// <summary>
                /// Sums the member hashes, so any enumeration order of the same members gives the
                /// same value. In the default unchecked context the sum wraps on overflow.
                /// </summary>
                public override int GetHashCode(HashSet<T> h)
                {
                    int n = 0;
                    foreach (T t in h)
                    {
                        n += t.GetHashCode();
                    }
                    return n;
                }
            }
        }

        /// <summary>
        /// This class takes in a dictionary of anisotropic functions dependent with unique identifiers, and contain the ability to compare different materials with
        /// anisotropic strengths. 
        /// </summary>
        private class OrderAnisotropicStrength : IComparer<MaterialData>
        {
            private List<MaterialData> _baseMaterials;
            private IReadOnlyDictionary<string, GeneralizedAnisotropicStrengthFunction> _anisotropic_functions;

            public OrderAnisotropicStrength(IReadOnlyDictionary<string, GeneralizedAnisotropicStrengthFunction> anisotropic_functions, List<MaterialData> baseMaterials)
            {
                _anisotropic_functions = anisotropic_functions;
                _baseMaterials = baseMaterials;
            }

            /// <summary>
            /// Compare two materials with material type MaterialStrengthType.GENERALIZED_ANISOTROPIC with each other and determine which should
            /// be ordered higher based on their base material functions
            /// </summary>
            /// <param name="a"></param>
            /// <param name="b"></param>
            /// <returns></returns>
            public int Compare(MaterialData a, MaterialData b)
            {
                // Any pair that is not both generalized anisotropic compares equal.
                if (a.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC || b.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                {
                    return 0;
                }

                GeneralizedAnisotropicStrength as_ = a.Strength as GeneralizedAnisotropicStrength;
                GeneralizedAnisotropicStrength bs_ = b.Strength as GeneralizedAnisotropicStrength;

                // If either selected function id is unknown, a is ranked after b, whichever one is
                // missing.
                if (!_anisotropic_functions.ContainsKey(as_.SelectedFunctionID) || !_anisotropic_functions.ContainsKey(bs_.SelectedFunctionID))
                {
                    return 1;
                }

                // Find returns null when no base material has the function's BaseMaterialID.
                MaterialData amat = _baseMaterials.Find(m_ => m_.ID == _anisotropic_functions[as_.SelectedFunctionID].BaseMaterialID);
                MaterialData bmat = _baseMaterials.Find(m_ => m_.ID == _anisotropic_functions[bs_.SelectedFunctionID].BaseMaterialID);

                // A material whose base is itself generalized anisotropic sorts after one whose
                // base is not. E.g. A with an anisotropic base and B with a plain base gives 1, so
                // B comes first.
                if (amat.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC && bmat.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                {
                    return 1;
                }

                if (amat.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC && bmat.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                {
                    return -1;
                }

                return 0;
            }
        }


        /// <summary>
        /// The first constructor stores one material as both ExplicitData and Data. The second
        /// keeps the explicit material apart, puts the extra elastic material in Data and sets
        /// IsExtraElasticMaterial.
        /// </summary>
        public struct SolidMaterialEntry
        {
            public SolidMaterialEntry(int id, string name, MaterialData data)
            {
                ID = id;
                Name = name;
                ExplicitData = data;
                // Data equals ExplicitData here, so readers of Data get the material itself.
                Data = data;
                IsExtraElasticMaterial = false;
            }

            public SolidMaterialEntry(int id, string name, MaterialData explicitData, MaterialData extraElasticData)
            {
                ID = id;
                Name = name;
                ExplicitData = explicitData;
                // Here Data holds the extra elastic material, not the explicit one.
                Data = extraElasticData;
                IsExtraElasticMaterial = true;
            }

            public int ID { get; private set; }
            public string Name { get; private set; }
            public MaterialData ExplicitData { get; private set; }
            public MaterialData Data { get; private set; }
            public bool IsExtraElasticMaterial { get; private set; }
        }

        /// <summary>
        /// Tests sets of points against the Mesh or Solid held by a GeometryNode, both strictly
        /// inside and inside-or-on.
        /// </summary>
        public class ComputeFileStudyRegion
        {
            public ComputeFileStudyRegion(RS3Project proj)
            {
                RS3Proj = proj;
            }

            protected RS3Project RS3Proj { get; private set; }
            /// <summary>
            /// Read from the project on every access; null when the project is null.
            /// </summary>
            protected IMesh3D Msh { get { return RS3Proj?.GetFEMesh; } }

            /// <summary>
            /// This function checks whether the given list of points lie strictly in the closed region enclosed by n
            /// The centroid of the points is checked first to cheaply rule out points outside the region.
            /// Then check the points supplied all lie strictly within the region.
            /// </summary>
            /// <param name="n">The geometry defining the region</param>
            /// <param name="pts">A list of points.</param>
            /// <returns>True if all points are strictly within the region. False otherwise</returns>
            protected bool IsStrictlyInsideRegionClosed(LORRAVIA.GeometryNode n, IReadOnlyList<Point3D> pts)
            {
                Point3D c = new Point3D(0, 0, 0);
                foreach (Point3D pt in pts)
                {
                    c += pt;
                }
                c /= pts.Count();

                // The centroid test rejects cheaply before every point is checked.
                if (!IsInsideOrOnRegion(n, c)) return false;

                // Points on the boundary pass, because the per-point test is IsInsideOrOnRegion.
                return IsAllInsideRegion(n, pts);
            }

            /// <summary>
            /// This function checks whether the given list of points lie strictly in the closed region enclosed by n
            /// </summary>
            /// <param name="n">The geometry defining the region</param>
            /// <param name="pts">A list of points.</param>
            /// <returns>True if all points are strictly within the region. False otherwise</returns>
            protected bool IsAllInsideRegion(LORRAVIA.GeometryNode n, IReadOnlyList<Point3D> pts)
            {
                // A node without a clean entity contains nothing.
                if (n.CleanEntity == null) return false;

                return pts.All(p => IsInsideOrOnRegion(n, p));
            }

            /// <summary>
            /// This function checks whether the given list of points lie in the open region enclosed by n
            /// </summary>
            /// <param name="n">The geometry defining the region</param>
            /// <param name="pts">A list of points.</param>
            /// <returns>True if the centroid lies in the region or any point is strictly within it. False otherwise</returns>
            protected bool IsStrictlyInsideRegionOpen(LORRAVIA.GeometryNode n, IReadOnlyList<Point3D> pts)
            {
                Point3D c = new Point3D(0, 0, 0);
                foreach (Point3D pt in pts)
                {
                    c += pt;
                }
                c /= pts.Count();

                // True when the centroid is inside or on the region, or when at least one point is
                // strictly inside.
                return IsInsideOrOnRegion(n, c) || IsAnyStrictlyInsideRegion(n, pts);
            }

            /// <summary>
            /// This function checks whether the given list of points lie strictlt in the open region enclosed by n
            /// </summary>
            /// <param name="n">The geometry defining the region</param>
            /// <param name="pts">A list of points.</param>
            /// <returns>True if any points are strictly within the region. False otherwise</returns>
            protected bool IsAnyStrictlyInsideRegion(LORRAVIA.GeometryNode n, IReadOnlyList<Point3D> pts)
            {
                // A node without a clean entity contains nothing.
                if (n.CleanEntity == null) return false;

                return pts.Any(p => IsStrictlyInsideRegion(n, p));
            }

            /// <summary>
            /// Tests whether pt is inside or on the region represented by n
            /// </summary>
            /// <param name="n"></param>
            /// <param name="pt"></param>
            /// <returns></returns>
            protected bool IsInsideOrOnRegion(LORRAVIA.GeometryNode n, Point3D pt)
            {
                // Null nodes or entities, and entity types other than Mesh and Solid, return
                // false.
                if (n == null || n.CleanEntity == null || !(n.CleanEntity is Mesh) && !(n.CleanEntity is Solid)) return false;

                // A Solid is converted to a mesh on every call, so the All and Any loops above
                // convert once per point.
                Mesh m = n.CleanEntity as Solid != null ? (n.CleanEntity as Solid).ConvertToMesh(true) : n.CleanEntity as Mesh;
                // Any containment result other than the enum's default value counts as inside or
                // on.
                return m != null && Geometer.InsideMesh(pt, m, -1.0) != default(LORRAVIA.GeometricContainment);
            }

            /// <summary>
            /// Tests whether pt is strictly inside the region represented by n
            /// </summary>
            /// <param name="n"></param>
            /// <param name="pt"></param>
            /// <returns></returns>
            protected bool IsStrictlyInsideRegion(LORRAVIA.GeometryNode n, Point3D pt)
            {
                if (n == null || n.CleanEntity == null || !(n.CleanEntity is Mesh) && !(n.CleanEntity is Solid)) return false;

                Mesh m = n.CleanEntity as Solid != null ? (n.CleanEntity as Solid).ConvertToMesh(true) : n.CleanEntity as Mesh;
                // Only INTERIOR counts, so points on the boundary are rejected here.
                return m != null && Geometer.InsideMesh(pt, m, -1.0) == LORRAVIA.GeometricContainment.INTERIOR;
            }
        }
    }
}
