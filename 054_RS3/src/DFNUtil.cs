using System.Collections.Generic;
using System.Linq;

using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Serialization;
using devDept.Geometry;

using LORRAVIA;
using DFN3DModel;
using Tooler;
using System;
using System.IO;
using System.Linq.Expressions;

namespace RS3
{
    public class DFNUtil
    {
        /// <summary>
        /// Offsets shorter than this count as no move, and the mesh is left where it is.
        /// </summary>
        public static double PlacementTol { get; private set; } = 1e-6; // use to check location chagne

        /// <summary>
        /// Maps clip steps onto the progress range left above the worker's last reported value.
        /// </summary>
        private class ProgressReporter
        {
            private RFCBackgroundWorker _bw;
            private int _offset;
            // clip
            private int _itr;
            private int _num_itr;

            public ProgressReporter(RFCBackgroundWorker bw, int num_itr)
            {
                // Overwritten two lines below; num_itr is used as given.
                _num_itr    = 1;
                _bw         = bw;
                _num_itr    = num_itr;
                // Progress starts from where the worker already stands, so this stage fills only
                // the rest of the bar.
                _offset     = bw?.LastProgress ?? 0;
            }

            public RFCBackgroundWorker bw { get { return _bw; } }

            public void ReportProgress(string msg, bool do_increment = false)
            {
                if (do_increment) _itr++;
                // Example: offset 20, itr 3 of 12 gives (80*0.25)+20 = 40. A num_itr of zero makes
                // the ratio infinite or NaN, and the conversion throws.
                int p = System.Convert.ToInt32( (100-_offset)*System.Convert.ToDouble(_itr)/System.Convert.ToDouble(_num_itr)  ) + _offset;
                _bw?.ReportProgress(p, msg);
            }
        } // end helper class

        /// <summary>
        /// Get a list of InterfaceData that are part of PropertyLibrary
        /// There must be at least 1 DFN interface which is initiatized in RS3Project
        /// </summary>
        public static List<InterfaceData> GetDFNProperties(ICAD3DProject proj)
        {
            // Keeps only interface properties; the order follows the library.
            return proj.PropertyLibrary.Where(p => p is InterfaceData).Cast<InterfaceData>().ToList();
        }

        /// <summary>
        /// Get a InterfaceData that are part of PropertyLibrary based on ID
        /// if not found, give the first in the list.
        /// return false in this case; true if found
        /// </summary>
        public static bool GetDFNPropertyFromID(ICAD3DProject proj, string id, out InterfaceData jprop)
        {
            List<InterfaceData> mylist = GetDFNProperties(proj);
            jprop = mylist.Find(m => m.ID == id);
            if (jprop == null)
            {
                // Falls back to the first interface property; this is still null when the library
                // holds none.
                jprop = mylist.FirstOrDefault();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the Model Root bounding box if it exists; or if we can use
        /// external surface mesh for this; otherwise, return the graph's box
        ///
        /// The Min, Max are in GLOBAL coords.
        /// </summary>
        public static void GetExternalOrDefaultBoundingBox(
            RS3Project proj,
            out Point3D bmin, out Point3D bmax)
        {
            // Defaults used when there is no graph or no nodes: a box from 0 to 10 on each axis.
            bmin = new Point3D(0, 0, 0);
            bmax = new Point3D(10, 10, 10);
            if (proj?.RS3ModelGraph == null) return;  // early exit

            // The external box is used as is, while the graph box below has the global offset
            // removed, so both come out in the same frame.
            if (proj.RS3ModelGraph.HasAnyExternalPiece
                && proj.RS3ModelGraph.External != null
                && proj.RS3ModelGraph.External.getAreAnyCleanEntities()
                )
            {
                bmin = proj.RS3ModelGraph.External.BoxMin;
                bmax = proj.RS3ModelGraph.External.BoxMax;
                return;
            }
            else if (proj.RS3ModelGraph.Nodes.Any())
            {
                // Cloned so that the subtraction cannot change the graph's own offset.
                Vector3D v = proj.RS3ModelGraph.GlobalOffset.Clone() as Vector3D;
                bmin = proj.RS3ModelGraph.BoxMin - v;
                bmax = proj.RS3ModelGraph.BoxMax - v;
            }
        }

        /// <summary>
        /// Get the required material volumes and control volumes to update/apply.
        ///
        /// These material volumes are used in the following cases
        /// ---a) control volumes[0] are empty
        /// ---b) to create control volumes by copying dfn over them.
        ///
        /// Control volumes with never clipped ... because they have no material volumes?
        /// We will catch this.
        ///
        /// </summary>
        public static void GetMaterialAndControlGeometryNodes(
            RS3Project proj, DFNApplicationSettings dfnsettings,
            out IReadOnlyList< GeometryNode> mvols,
            out IReadOnlyList<Tuple<GeometryNode, List< GeometryNode> >> cvols
            )
        {
            // A set, so a material ID listed twice adds its node only once.
            var _mvols = new HashSet<GeometryNode>();
            var _cvols = new List<Tuple<GeometryNode, List<GeometryNode> >>();

            if (proj?.RS3ModelGraph == null || dfnsettings == null)
            {
                mvols = new List<GeometryNode>();
                cvols = new List<Tuple<GeometryNode, List<GeometryNode>>>();
                return; // early exit
            }

            // 1. get default material volumes
            foreach (var id in dfnsettings.MaterialVolumesID2Name.Keys)
            {
                var n = proj.RS3ModelGraph.getNodeFromID(id);
                if (n == null) continue; // not found ... don't stop
                if (n is GeometryNode g) _mvols.Add(g);
            }

            // 2. control volumes and bound material names
            foreach (var c in dfnsettings.ControlVolumes)
            {
                var con = proj.RS3ModelGraph.getNodeFromID(c.ControlVolumeNodeID);
                if (con == null) continue;         // not found ... don't stop
                // Nodes that are not geometry are skipped.
                if (!(con is GeometryNode cvol)) continue; // early continue

                // build list of materials
                var _mnodes = new List<GeometryNode>();
                foreach (var mid in c.MaterialNodeIDs)
                {
                    var mn = proj.RS3ModelGraph.getNodeFromID(mid);
                    if (mn == null) continue; // not found ... don't stop
                    if (mn is GeometryNode mg) _mnodes.Add( mg );
                }

                // A control volume is still added when none of its materials resolve; it is then
                // cropped but gives no material pieces.
                _cvols.Add(Tuple.Create(cvol, _mnodes));
            }

            mvols = _mvols.ToList();
            cvols = _cvols;
        }

        /// <summary>
        /// This is the undo/redo action for the operation
        /// </summary>
        public static UndoableAction GetAddDFNAction(
            RS3Project proj,
            DFNApplicationSettings dfn_settings,
            IReadOnlyList<DFNData> dfn_data
            )
        {
            // The tool-data replacement runs as a pre-action of the add action, so undo and redo
            // treat both as one operation.
            var add_dfn = new AddDFNAction(proj, dfn_settings, dfn_data);
            add_dfn.PreActions.Add(new ReplaceToolDataAction(proj, dfn_settings.DFN));
            return add_dfn;
        }

        /// <summary>
        /// Get the default DFN for the library
        ///
        /// If the project does not have a library defined, return a set with 1 DFN with
        /// 0 stochastic models.
        ///
        /// If the project has defined any DFN in the library, simply returns that and let
        /// user to select. This assumes default values for verticals in extrapolation.
        /// </summary>
        public static IList<DFNSetModel> GetDefaultDFNSets(RS3Project proj)
        {
            var sets = new List<DFNSetModel>();

            if (proj?.DFNLibrary == null)
                return sets; // empty

            // initialize a DFN to use
            if (!proj.DFNLibrary.Any())
            {
                // Must run before DFNSetModel is built below.
                DFN3DModel.Aux.Unlock();

                Point3D boxMin, boxMax;
                DFNUtil.GetExternalOrDefaultBoundingBox(proj, out boxMin, out boxMax);

                List<InterfaceData> jprops = DFNUtil.GetDFNProperties(proj);
                System.Drawing.Color use_color
                    = ColourManagement.ConvertColour(jprops.First().Colour);
                var setModel = new DFNSetModel( "DFN", jprops.First().ID, use_color, boxMin, boxMax);
                sets.Add(setModel);
            }
            else
            {
                // A copy of the library list, so changes to the returned list do not touch the
                // project.
                sets = proj.DFNLibrary.ToList();
            }
            return sets;
        }

        /// <summary>
        /// Extrapolate the extends of a DFN set we are about to use
        /// according to a certain algorithm setting.
        /// </summary>
        /// <param name="dfn_to_adapt">DFN Set that has a DFNItems</param>
        public static bool GetExtendedDFNData(
            DFNSetModel dfn_to_adapt,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols,
            out IReadOnlyList<DFNData> dfnData,
            ILongActionHandler wk,
            bool doClipToBox = false)
        {
            // bounding box from clipping/controleviedents and defaults

            var dnfitems = dfn_to_adapt.DFNItems;

            var dfnlist = new List<DFNData>();
            // nothing to clip, use as is entirely
            if (!dnfitems.Any() || (!mvols.Any() && !cvol_mvols.Any()))
            {
                // Returns false with an empty list when there is nothing to bound the DFN to.
                dfnData = dfnlist.AsReadOnly();
                return false;
            }

            // determine size to clip / to use as DFN isosurface
            var cvols = cvol_mvols.Select(c => c.Item1).ToList();
            Point3D boxmin, boxmax;
            GetExtents(mvols, cvols, out boxmin, out boxmax);
            // The box is the union of all material and control volume boxes, without their
            // material children.
            return GetExtendedDFNData(dfn_to_adapt, boxmin, boxmax, out dfnData, wk, doClipToBox);
        }

        public static bool IsPlacementTrivial(Point3D p, Point3D q, double tol = 1e-12)
        {
            return Point3D.Distance(p, q) < tol;
        }

        public static IReadOnlyList<DFNData> ApplyPlacement(
            IReadOnlyList<DFNData> dfn_data,
            Point3D refPt,
            Point3D newLocation)
        {
            // An empty input is returned as is, not copied.
            if (!dfn_data.Any()) return dfn_data;

            var dfns = new List<DFNData>();

            var trans = new Vector3D(refPt, newLocation);
            foreach (var d in dfn_data)
            {
                // Always starts from the unplaced mesh, so placing again never adds up moves.
                var m = d.DFNEntity.Clone() as Mesh;
                if (!IsPlacementTrivial(refPt, newLocation, PlacementTol))
                {
                    // Translated by newLocation minus refPt; for example ref (1,1,1) and location
                    // (4,1,1) moves the mesh by +3 in x.
                    m.Translate(trans);
                }
                // The copy also clones both meshes before the applied mesh is swapped in.
                var f = new DFNData(d);
                f.UpdateAppliedEntity(m);
                dfns.Add(f);
            }
            return dfns;
        }

        /// <summary>
        /// Determine the extents
        /// </summary>
        public static void GetExtents(IReadOnlyList<GeometryNode> mvols,
                                      IReadOnlyList<GeometryNode> cvols,
                                      out Point3D boxmin,
                                      out Point3D boxmax
                                      )
        {
            Point3D _boxmin = null, _boxmax = null;
            // clip to bounding box
            foreach (var r in mvols)
            {
                // Volumes without a clean entity add nothing to the box.
                if (r.CleanEntity != null)
                {
                    _boxmin = (_boxmin == null) ? r.BoxMin.Clone() as Point3D : DFN3DModel.Aux.GetMinComponents(_boxmin, r.BoxMin);
                    _boxmax = (_boxmax == null) ? r.BoxMax.Clone() as Point3D : DFN3DModel.Aux.GetMaxComponents(_boxmax, r.BoxMax);
                }
            }

            foreach ( var r in cvols )
            {
                if (r.CleanEntity != null)
                {
                    _boxmin = (_boxmin == null) ? r.BoxMin.Clone() as Point3D : DFN3DModel.Aux.GetMinComponents(_boxmin, r.BoxMin);
                    _boxmax = (_boxmax == null) ? r.BoxMax.Clone() as Point3D : DFN3DModel.Aux.GetMaxComponents(_boxmax, r.BoxMax);
                }
            }

            // With no usable volume both corners fall back to the origin, which gives a box of
            // zero size.
            boxmin = ( _boxmin == null ) ? Point3D.Origin : _boxmin;
            boxmax = ( _boxmax == null ) ? Point3D.Origin : _boxmax;
        }

        /// <summary>
        /// Returns the list of dfn used to replace the input one if clipping succeed; otherwise the
        /// input list. The return list can be have less number of DFN than input if no intersection
        /// is found between a stochastic and the source control/material volume.
        /// </summary>
        public static IReadOnlyList<DFNData> GetClippedDFN(
            IReadOnlyList<DFNData> dfn_data,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols,
            RFCBackgroundWorker bw
            )
        {
            if (!dfn_data.Any())
                return dfn_data;

            // Progress steps: every DFN tried against every material volume and every control
            // volume. The nested material clips are not counted here.
            int num_itr = dfn_data.Count * (mvols.Count + cvol_mvols.Count);
            ProgressReporter w = new ProgressReporter(bw, num_itr);

            var newdfn = new List<DFNData>();
            var clipped = new List<DFNData>();
            foreach (var d in dfn_data)
            {
                // On cancellation the empty newdfn list comes back, not the clipped items built so
                // far.
                if ((bw?.CancellationPending).GetValueOrDefault()) return newdfn; // early exit

                // Works on a clone so the stored applied mesh stays unchanged when cropping fails.
                var cc = ClipDFN(
                    d.DFNAppliedEntity.Clone() as Mesh, mvols, cvol_mvols, w, d.Name);

                if (cc.Any())
                {
                    // check for cancellation
                    if ((bw?.CancellationPending).GetValueOrDefault()) return newdfn; // early exit

                    // Several pieces are merged into one mesh for each DFN.
                    var cleaned = (cc.Count == 1) ? cc.First() : ConcatMeshes(cc);

                    // DFNs with no triangles left after cropping are dropped, so the output can be
                    // shorter than the input.
                    if (cleaned != null && cleaned.Triangles.Any() && cleaned.Vertices.Any())
                    {
                        var cDFN = new DFNData(d);
                        cDFN.UpdateAppliedEntity(cleaned);
                        clipped.Add(cDFN);
                    }
                    // otherwise, exclude this DFNData
                }
            }
            return clipped; // replaced by updated ones
        }

        /// <summary>
        /// Preprocess the DFN currently used:
        /// 1. set isosurface min max
        /// 2. clip to bounding box + control volumes + material volumes
        /// </summary>
        /// <param name="proj">Current project</param>
        /// <param name="dfn_settings">DFN to use</param>
        /// <param name="dfn_data">List of DFNData that represents the entities</param>
        /// <param name="bw">Background worker</param>
        /// <returns>Again a list of DFNData.</returns>
        public static IReadOnlyList<DFNData> PreProcessDFN(
            RS3Project proj,
            DFNApplicationSettings dfn_settings,
            IReadOnlyList<DFNData> dfn_data,
            RFCBackgroundWorker bw)
        {
            var ret = new List<DFNData>();

            // before, set the clipping/controlevolumen to be bound by this new DFN
            if ((bw?.CancellationPending).GetValueOrDefault())
                return ret; // exit early

            // Progress starts at 1 so the reporter's offset leaves the rest of the range for
            // clipping.
            bw?.ReportProgress(1, "Pre-processing DFN ...");

            // 1. initially, use DFN isosurface max min
            dfn_settings.DFN.DoClipToBoundingBox();

            // exit early
            if ((bw?.CancellationPending).GetValueOrDefault())
                return ret;

            // 1.1 Apply placement
            var loc = (dfn_settings.LocationSmCoords.Clone() as Point3D);
            // The box minimum after clipping to the bounding box is the anchor moved onto the
            // chosen location; the clip has to come first.
            var refPt = (dfn_settings.DFN.BoxMin.Clone() as Point3D);
            var placed = ApplyPlacement(dfn_data, refPt, loc);

            // exit early
            if ((bw?.CancellationPending).GetValueOrDefault())
                return ret;

            // 2. get control volumes and material volumes for which we are interested:
            GetMaterialAndControlGeometryNodes(proj, dfn_settings,  out var mvols, out var cvol_mvols);

            // Clipping works on the placed meshes, so volumes and fractures are in the same frame.
            return GetClippedDFN(placed, mvols, cvol_mvols, bw);
        }

        /// <summary>
        /// ExtendMin and  ExtendMax to adapt
        /// </summary>
        /// <param name="doClipToBox">true to use bmin...</param>
        /// <returns>
        /// true if successful; otherwise false and
        /// </returns>
        public static bool GetExtendedDFNData(DFNSetModel dfn_to_adapt,
                                                 Point3D bmin, Point3D bmax, // at global coords
                                                 out IReadOnlyList<DFNData> dfnData,
                                                 ILongActionHandler wk,
                                                 bool doClipToBox = false)
        {
            IReadOnlyList<DFNModel> dnfitems = dfn_to_adapt.DFNItems;

            var flist = new List<DFNData>();
            if ( !dnfitems.Any() )
            {
                dfnData = flist.AsReadOnly();
                return false;
            }

            // Extrapolation runs as a long action through wk; the flag below tracks
            // cancellation.
            bool isExtrapolationCancelled = false;
            // Any cancellation request marks the result as failed, but dfnData is still set from
            // the model.
            wk.SetupLongAction("Extrapolating isosurface...", false, true, (s, e) => isExtrapolationCancelled = true);
            wk.DoLongAction((s, args) =>
            {
                dfn_to_adapt.SetBoundingBox(bmin, bmax, doClipToBox);
            }, null);

            // Read after the run, so it holds the entities made by SetBoundingBox.
            dfnData = GetDFNEntities(dfn_to_adapt);
            return !isExtrapolationCancelled;
        }

        /// <summary>
        /// One DFNData for each tessellated entity of each DFN in the set (a cross-jointed DFN
        /// gives one for each property its joint sets carry); both meshes are copies.
        /// </summary>
        private static IReadOnlyList<DFNData> GetDFNEntities(DFNSetModel dfn_set)
        {
            var flist = new List<DFNData>();
            foreach (var dfn in dfn_set.DFNItems)
            {
                foreach (var e in dfn.GetTessellatedEntities())
                {
                    var id = new DFNToolModelID(dfn.DFNSetID, dfn.ID, GetDFNParts(dfn, e.Item2));
                    flist.Add(new DFNData(id, dfn.Name, e.Item2, e.Item1.Clone() as Mesh, e.Item1.Clone() as Mesh));
                }
            }
            return flist.AsReadOnly();
        }

        /// <summary>
        /// The joint sets a mesh of the DFN holds: a cross-jointed DFN merges the sets that share
        /// a property into one mesh, so these are the sets whose property is the mesh's.
        /// </summary>
        private static IReadOnlyList<DFNModel.DFNPartType> GetDFNParts(DFNModel dfn, string propID)
        {
            var parts = new List<DFNModel.DFNPartType>();
            if (dfn is CrossJointedDFNModel cj)
            {
                if (cj.BeddingPropertyID == propID) parts.Add(DFNModel.DFNPartType.Bedding);
                if (cj.CrossJoint1PropertyID == propID) parts.Add(DFNModel.DFNPartType.CrossJoint1);
                if (cj.CrossJoint2PropertyID == propID) parts.Add(DFNModel.DFNPartType.CrossJoint2);
            }
            else
            {
                parts.Add(DFNModel.DFNPartType.Joints);
            }
            return parts;
        }

        /// <summary>
        /// Main function to clip the dfn
        /// </summary>
        private static IList<Mesh> ClipDFN(
            Mesh dfn_entity,
            IReadOnlyList<GeometryNode> mvols,
            IReadOnlyList<Tuple<GeometryNode, List<GeometryNode>>> cvol_mvols,
            ProgressReporter w,
            string dfn_name
            )
        {
            var meshes = new List<Mesh>();
            var to_crop = new List<Mesh>();
            foreach ( var r in mvols )
            {
                // early exit
                if (w?.bw?.CancellationPending == true) return meshes;

                // Reports without moving forward; the counter goes up only when a crop succeeds.
                w.ReportProgress($"Cropping {dfn_name} with {r.Name} ...");
                // Material volumes crop the full DFN on their own; each success adds one piece.
                if (DoClipping( r?.Entity?.Clone() as Mesh, dfn_entity, out var wip, w?.bw))
                {
                    w.ReportProgress($"Cropping {dfn_name} with {r.Name} ...", true);
                    to_crop.Add(wip);
                }
            }

            foreach (var cm in cvol_mvols)
            {
                // early exit
                if (w?.bw?.CancellationPending == true) return meshes;

                // The control crop comes first and its result is then cropped again by each bound
                // material.
                w?.ReportProgress($"Cropping {dfn_name} with {cm.Item1.Name} ...");
                Mesh cc;
                if (DoClipping(cm.Item1?.Entity?.Clone() as Mesh, dfn_entity, out cc, w?.bw))
                {
                    w?.ReportProgress($"Cropping {dfn_name} with {cm.Item1.Name} ...", true);
                    var mvols2 = cm.Item2;
                    if (mvols2.Any())
                    {
                        foreach (var v in mvols2)
                        {
                            // early exit
                            if (w?.bw?.CancellationPending == true) return meshes;

                            w?.ReportProgress($"Material-clip DFN ..");
                            Mesh roc;
                            // Each material gets its own clone of the control crop; the control
                            // crop alone is never added to the output.
                            if (DoClipping(v?.Entity?.Clone() as Mesh, cc.Clone() as Mesh, out roc, w?.bw))
                                to_crop.Add(roc);
                        }
                    }
                }
            }
            return to_crop;
        }

        /// <summary>
        ///
        ///  1. Do clipping with Surface cropping algorithm
        ///  2. Removes the unused vertices and remap triangles indices
        ///  3. Update AppliedMesh property
        /// </summary>
        /// <param name="bw">can be null</param>
        private static bool DoClipping (
            Mesh bounding_vol,
            Mesh geometry_to_crop,
            out Mesh geometry_cropped,
            RFCBackgroundWorker bw
            )
        {
            geometry_cropped = null;
            // Invalid or missing input gives false with a null output, and no exception.
            if (bounding_vol is null || !bounding_vol.IsValid()) return false;
            if (geometry_to_crop is null ||  !geometry_to_crop.IsValid()) return false;

            try
            {
                //fail to clip cracks or dfn can be inside the control volumes with fractures plan crossing the edge of control volume
                //check it is good practise to identify the containment ( centroids are inside of not)
                // to select correct surface child but also save the orphan dfn volume out of any control volume.

                if (!Geometer.SurfaceCropping(
                    bounding_vol, geometry_to_crop,
                    out geometry_cropped, bw, 32)
                    )
                {
                    geometry_cropped = null;
                    return false;
                }
            }
            catch (Exception)
            {
                geometry_cropped = null;
                return false;
            }

            // too expensive.. but okay..
            geometry_cropped = RemoveUnusedVertices(geometry_cropped);
            return true;
        }

        /// <summary>
        /// append meshes to one.
        /// This is useful after selecting multiple crops from one mesh
        /// </summary>
        private static Mesh ConcatMeshes(IList<Mesh> ms)
        {
            // concatenate them together
            int nverts = 0, ntris=0;
            foreach (var m in ms)
            {
                nverts += m.Vertices.Count();
                ntris  += m.Triangles.Count();
            }
            List<Point3D> _vs = new List<Point3D>(nverts);
            List<IndexTriangle> _fs = new List<IndexTriangle>(ntris);

            foreach (var m in ms)
            {
                // Each mesh's indices move by the number of vertices already added; for example,
                // with 5 vertices added, triangle (0,1,2) becomes (5,6,7).
                int offset = _vs.Count;
                _vs.AddRange(m.Vertices);

                // remap indices
                var fs = new List<IndexTriangle>();
                foreach (var f in m.Triangles)
                {
                    fs.Add(new IndexTriangle(
                           f.V1 + offset,
                           f.V2 + offset,
                           f.V3 + offset
                        ));
                }
                _fs.AddRange(fs);
            }

            var res = new Mesh(0, 0, Mesh.natureType.Plain);
            res.Vertices = _vs.ToArray();
            res.Triangles = _fs.ToArray();
            return res;
        }

        /// <summary>
        /// Remap triangles f such that only the points used in f are present
        /// then warpped into a list specified by newVs
        /// </summary>
        private static Mesh RemoveUnusedVertices(Mesh m)
        {
            // mapping from the old index to new index
            var mapping = new Dictionary<int, int>();
            var newVs = new List<Point3D>(m.Vertices.Count());
            var newFs = new List<IndexTriangle>(m.Triangles.Count());

            foreach (var f in m.Triangles)
            {
                // Null triangles are skipped.
                if (f == null) continue; // early continue

                var newVidx = new List<int>();
                var old_vids = f.ToArray();
                foreach (var v in old_vids)
                {
                    if (!mapping.ContainsKey(v))
                    {
                        // New indices follow the order vertices are first used, so the output
                        // order can differ from the source.
                        mapping[v] = newVs.Count;
                        newVs.Add( m.Vertices[v].Clone() as Point3D );
                    }

                    newVidx.Add(mapping[v]);
                }

                // Only the first three indices make the new triangle.
                if (newVidx.Count() >= 3)
                {
                    newFs.Add(new IndexTriangle(newVidx[0], newVidx[1], newVidx[2]));
                }
            }

            var res = new Mesh(0, 0, Mesh.natureType.Plain);
            res.Vertices = newVs.ToArray();
            res.Triangles = newFs.ToArray();
            return res;
        }
    } // end class DFNUtil
} // end namespace RS3
