/*
 * Keeps the part of a coloured triangle mesh that lies on one side of a closed shell, then repairs
 * it. Run calls preProc, RetriangulateAndIntersect and postProc in turn. RetriangulateAndIntersect
 * shifts the input points and shell by the offset, calls trim, hands trim's triangles, points and
 * colour map to the Repair built by getRepairer, and takes Repair's output as the result. trim
 * copies the input and calls MergeAndTrim, which may run the hybrid intersector and then calls
 * Trim to keep shell-coloured triangles plus the connected groups of other triangles whose
 * winding-number query points fall on the chosen side. PartitionSettings bundles the intersect,
 * remesh and tetra-mesh settings, and DebugInfo can capture meshes at the merge and trim stages.
 */
using System;
using System.Collections.Generic;
using EntityOperators.Map;
namespace CM2Util{
    using EntityOperators;
    using devDept.Geometry;
    using devDept.Eyeshot.Entities;
    using LORRAVIA;
    using IGLUtil;
    using devDept.Eyeshot;
    using System.Linq;
    using CM2Interop;
    using IGL_Interop;

    /// <summary>
    /// Inputs are the base IMTs and IPts plus Idx2Colr, ROI and PSet; a successful run leaves
    /// _omts, _opts and Colr2Idx holding the repaired result.
    /// </summary>
    public class VolumeSkin: CM2Base{
        /// <summary>
        /// Translation taken off IPts and ROI before processing and added back to the output points
        /// and ROI afterwards.
        /// </summary>
        protected Point3D _offset;
        /// <summary>
        /// Progress callback handed to MergeAndTrim and the repairer; Misc.Abort with it decides
        /// whether a stage stops early.
        /// </summary>
        protected Misc.UpdateProgressCallBack _pcb;
        public VolumeSkin(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int,int> idx2colr, PartitionSettings pset, Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null): base(mts, pts){
            Idx2Colr = idx2colr;
            PSet = pset;
            ROI = shell;
            _offset = offset;
            _pcb = pcb;
        }
        
        /// <summary>
        /// The &amp;&amp; chain short-circuits: a false preProc skips everything, and postProc runs
        /// only after RetriangulateAndIntersect succeeds.
        /// </summary>
        public override bool Run(Messenger msg = null){
            msg?.Update("Find Volumes...\n");
            return preProc() && RetriangulateAndIntersect(_offset) && postProc();
        }

        /// <summary>
        /// Hooks for subclasses; the defaults succeed without doing anything.
        /// </summary>
        protected virtual bool preProc(){return true;}
        protected virtual bool postProc(){return true;}

        public bool RetriangulateAndIntersect(Point3D offset = null, DebugInfo dbi = null){
            if (PSet == null){
                return false;
            }
            var msg = PSet.Msg;
            if (IMTs == null || IPts == null){
                msg?.Update("Data Error: null imts or ipts\n");
                return false;
            }
            // The second argument acts as a sign, -1 here and 1 on the way out, so every shift
            // below is paired with its reverse.
            TranslateIPts(offset, -1);
            ROI?.Translate(offset, -1);

            // On an early return after this point the input points and ROI are translated back by
            // +offset.
            if (!trim(out var nmts, out var npts, out var nifcs, dbi)){
                TranslateIPts(offset, 1);
                ROI?.Translate(offset, 1);
                return false;
            }
            
            var r = getRepairer(nmts, npts, nifcs, PSet, _pcb);
            if (r == null || !r.Run(msg)){
                TranslateIPts(offset, 1);
                ROI?.Translate(offset, 1);
                return false;
            }
            // The repairer's output replaces the result lists and the colour-to-index map;
            // Idx2Colr keeps the caller's map.
            _omts =  r.OMTs.ToList();
            _opts = r.OPts.ToList();
            Colr2Idx = r.Colr2Idx;
            
            // Output points get the offset added back so the result is in the caller's
            // coordinates, and ROI returns to where it started.
            TranslateOPts(offset, 1);
            ROI?.Translate(offset, 1);

            // Success also needs a non-empty result, so an empty repair output returns false even
            // when Repair.Run returned true.
            return (_omts != null && _omts.Count > 0) && (_opts != null && _opts.Count > 0);
        }

        /// <summary>
        /// Produces the merged, shell-trimmed triangles and points plus the colour map for the
        /// repairer; returns false when merging or reordering fails or the map does not line up
        /// with the triangles.
        /// </summary>
        protected virtual bool trim(out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> idx2colr, DebugInfo dbi = null){
            // Each triangle and point is rebuilt so MergeAndTrim gets its own objects and the
            // input collections are left as they are.
            omts = IMTs?.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3)).ToList(); 
            opts = IPts?.Select(pt => new Point3D(pt.X, pt.Y, pt.Z)).ToList(); //trim is going to change the data but only those that are actually involved in the trimming

            //first merge with shell colours
            idx2colr = Idx2Colr;
            // omts and opts are read as inputs before the out parameters overwrite the same
            // variables; the true argument keeps what lies inside ROI.
            if (!MergeAndTrim(ROI, omts, out omts, opts, out opts, Idx2Colr, out var nicm, PSet.ISet, true, PSet?.Msg, dbi, _pcb)){                
                return false;
            }

            //merge isn't infallible in regions where triangles are not unique. so any shared edges are copies.
            //what this does is to make sure that the mts have indices of triangles sharing with all other mts with same colour
            if (Misc.Abort(_pcb, 25, "Improving quality of merged geometry...")){return false;}
            // Reorders omts and returns nicm re-indexed to the new order; the third output is
            // discarded.
            if (!Intersect.OrderTrianglesByColour(omts, out omts, nicm, out nicm, out var _)){ 
                return false;
            }
            //the above func has now changed nicm to csubset because omts has changed
            var colr2idx = nicm?.InverseMap();
            idx2colr = colr2idx; //just to make it obvious idx2colr has changed in place
            // A null inverse, or a map whose Count differs from the triangle count, fails trim,
            // and RetriangulateAndIntersect then shifts points and ROI back and returns false.
            return colr2idx != null && omts.Count == idx2colr.Count;
        }


        /// <summary>
        /// Overridable factory for the repair stage; the default builds a Repair from the given
        /// mesh data with PSet and a null fifth argument.
        /// </summary>
        protected virtual Repair getRepairer(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, PartitionSettings pset, Misc.UpdateProgressCallBack pcb = null){
            return new Repair(mts, pts, idx2colr, PSet, null, pcb);
        }

        /// <summary>
        /// Optional snapshots of intermediate meshes: MergeAndTrim fills Merged and UpdatedShell,
        /// Trim fills Trimmed. Each one is a deep copy, so later edits to the working lists do not
        /// change it.
        /// </summary>
        public class DebugInfo{
            public enum Type{Merged, Trimmed, UpdatedShell}
            public Mesh Merged;
            public Mesh Trimmed;
            public Mesh UpdatedShell;

            /// <summary>
            /// Snapshots only the triangles whose colour is in colrs, collecting their indices
            /// through colr2idx into a set; colours absent from the map add nothing, and a null map
            /// or colour list leaves the snapshot unchanged.
            /// </summary>
            public void Define(Type type, IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> colr2idx, IEnumerable<int> colrs){
                if (colr2idx == null || colrs == null){
                    return;
                }
                var trimidxs = new HashSet<int>();
                foreach(var colr in colrs){
                    if (colr2idx.TryGetValue(colr, out var fcs) && fcs != null){
                        foreach(var fc in fcs){
                            trimidxs.Add(fc);
                        }
                    }
                }
                // All points are passed, so the snapshot may hold vertices that no selected
                // triangle uses.
                Define(type, mts?.SubSet(trimidxs), pts);
            }

            /// <summary>
            /// Overwrites the snapshot for the given stage; a null or empty mesh stores null.
            /// </summary>
            public void Define(Type type, IList<IndexTriangle> mts, IList<Point3D> pts){
                switch(type){
                    case Type.Merged:
                        Merged = copy(mts, pts);
                        break;
                    case Type.Trimmed:
                        Trimmed = copy(mts, pts);
                        break;
                    case Type.UpdatedShell:
                        UpdatedShell = copy(mts, pts);
                        break;
                    default:
                        break;
                }
            }
            
            private Mesh copy(IList<IndexTriangle> mts, IList<Point3D> pts){ 
                // Clones every point and every triangle, the latter through IndexLine.Clone, so
                // the Mesh shares no objects with the working lists; null or empty input gives
                // null.
                return (mts?.Count > 0 && pts?.Count > 0) ? new Mesh(pts.Select(pt => (Point3D)pt.Clone()).ToArray(), mts.Select(mt => (IndexTriangle)((IndexLine)mt).Clone()).ToArray()): null;
            }
        }
        
        public PartitionSettings PSet{get; protected set;}
        public Shell ROI{get; protected set;} //roi = region of interest. used for post intersection hausdorff check, and to discard geometries which are outside the handed shell.

        /// <summary>
        /// ISet drives intersection in MergeAndTrim, RSet and TSet travel with PSet to the
        /// repairer, and Msg carries progress text; Msg is not serialised.
        /// </summary>
        public class PartitionSettings: ISerialHierarchicalConvertible{
            public enum Quality{
                [DescriptionWithFileLabel("Default", "Default")]Default,
                [DescriptionWithFileLabel("Low", "Low")]Low,
                [DescriptionWithFileLabel("High", "High")]High,
                [DescriptionWithFileLabel("Custom", "Custom")]Custom,
            }
            
            /// <summary>
            /// Sentinel written in place of a section name when that settings object is null;
            /// writer and reader compare against the same constant.
            /// </summary>
            private const string NULLSTRING = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

            public Messenger Msg;


            /// <summary>
            /// Backing value for SizeOfPartitionSpace; fromSerialObject writes it directly, so
            /// reading it back does not call RSet.SetMinH.
            /// </summary>
            private double _size_of_partition_space;

            /// <summary>
            /// Each settings object is built from the given one and then gets a new CM2 engine;
            /// Configure and EnableInterrupt come after because EnableInterrupt reaches through to
            /// those engines.
            /// </summary>
            public PartitionSettings(Quality q = Quality.Custom, IntersectSettings iset = null, RemeshSettings rset = null, TetraSettings tset = null, bool enable_interrupt = false){
                ISet = new IntersectSettings(iset); ISet.Intersector = new CM2IntersectCLI();
                RSet = new RemeshSettings(rset); RSet.Remesher = new CM2RemeshCLI();
                TSet = new TetraSettings(tset); TSet.TetraMesher = new CM2TetMeshCLI();
                Configure(q);
                EnableInterrupt(enable_interrupt);
            }

            public void Configure(Quality q){
                // Custom leaves every setting as supplied; the other qualities first configure
                // ISet for Once mode and then set the fields below.
                if (q != Quality.Custom){
                    ISet.Configure(IntersectSettings.Mode.Once);
                }
                
                // The presets differ only in DiscardUnresolved, feature preservation and strict
                // tetra meshing: Low discards unresolved intersections, High uses high feature
                // preservation with strict meshing, Default sits between.
                switch(q){
                    case Quality.Default:
                        ISet.DiscardUnresolved = false;
                        RSet.M = RemeshSettings.Mode.Full;
                        RSet.FP = RemeshSettings.FeaturePreservation.Medium;
                        TSet.Strict = false;
                        ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Low;
                        break;
                    case Quality.High:
                        ISet.DiscardUnresolved = false;
                        RSet.M = RemeshSettings.Mode.Full;
                        RSet.FP = RemeshSettings.FeaturePreservation.High;
                        TSet.Strict = true;
                        ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Low;
                        break;
                    case Quality.Low:
                        ISet.DiscardUnresolved = true;
                        RSet.M = RemeshSettings.Mode.Full;
                        RSet.FP = RemeshSettings.FeaturePreservation.Low;
                        TSet.Strict = false;
                        ISet.ToleranceOption = IntersectSettings.ToleranceOptions.Low;
                        break;
                    default:
                        break;
                }
            }

            public IntersectSettings ISet{get; private set;}
            public RemeshSettings RSet{get; private set;}
            public TetraSettings TSet{get; private set;}
            /// <summary>
            /// Forwards the flag to each engine; a null settings object or engine is skipped.
            /// </summary>
            public virtual void EnableInterrupt(bool b = true){
                ISet?.Intersector?.EnableInterrupt(b);
                RSet?.Remesher?.EnableInterrupt(b);
                TSet?.TetraMesher?.EnableInterrupt(b);
            }

            public double SizeOfPartitionSpace{
                get{return _size_of_partition_space;}
                // Setting the size also sets RSet's minimum through SetMinH.
                set{
                    _size_of_partition_space = value;
                    RSet?.SetMinH(value);
                }
            }

        /* ISerialConvertible */
            public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc){
                // Layout is the size as a double, then for ISet, RSet and TSet in that order
                // either the sentinel or the section name followed by a nested object;
                // fromSerialObject reads in exactly this order, so both must change together.
                shObject.Write(_size_of_partition_space);
                if (ISet == null){
                    shObject.Write(NULLSTRING);
                }
                else{
                    shObject.Write("ISet");
                    var has = shObject.beginWriteNewObject("ISet");
                    ISet.toSerialObject(has, shDoc);
                    shObject.endWriteNewObject();
                }
                if (RSet == null){
                    shObject.Write(NULLSTRING);
                }
                else{
                    shObject.Write("RSet");
                    var has = shObject.beginWriteNewObject("RSet");
                    RSet.toSerialObject(has, shDoc);
                    shObject.endWriteNewObject();
                }
                if (TSet == null){
                    shObject.Write(NULLSTRING);
                }
                else{
                    shObject.Write("TSet");
                    var has = shObject.beginWriteNewObject("TSet");
                    TSet.toSerialObject(has, shDoc);
                    shObject.endWriteNewObject();
                }
                return shObject;
            }

            public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc){
                _size_of_partition_space = shObject.ReadDouble();
                // Any string other than the sentinel is taken as the marker before the named
                // nested object.
                if (shObject.ReadString() == NULLSTRING){
                    ISet = null;
                }
                else{
                    ISet = new IntersectSettings();
                    var has = shObject.ReadObjectElement("ISet");
                    ISet.fromSerialObject(has, shDoc);
                }
                if (shObject.ReadString() == NULLSTRING){
                    RSet = null;
                }
                else{
                    RSet = new RemeshSettings();
                    var has = shObject.ReadObjectElement("RSet");
                    RSet.fromSerialObject(has, shDoc);
                }
                if (shObject.ReadString() == NULLSTRING){
                    TSet = null;
                }
                else{
                    TSet = new TetraSettings();
                    var has = shObject.ReadObjectElement("TSet");
                    TSet.fromSerialObject(has, shDoc);
                }
            }
        }

        /// <summary>
        /// Optionally intersects the coloured triangles, then trims them against the shell. On the
        /// path without intersection ofcs is the inverse of ifcs, and Trim treats it as a
        /// colour-to-index map.
        /// </summary>
        public static bool MergeAndTrim(Shell shell, IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts, KeyedHashset<int, int> ifcs, out KeyedHashset<int, int> ofcs, IntersectSettings iset, bool is_inside = true, Messenger msg = null, DebugInfo dbi = null, Misc.UpdateProgressCallBack pcb = null){
            Misc.DefaultOutput(out omts, out opts, out ofcs, out var resolved, out var unresolved);
            // With no settings, or Run false, nothing is intersected: the outputs are new lists
            // holding the same triangle and point objects.
            if (iset == null || !iset.Run){
                omts = imts?.ToList();
                opts = ipts?.ToList();                
                ofcs = ifcs?.InverseMap();
            }
            else{
                if (Misc.Abort(pcb, 5, "Merging...")){return false;}
                // MaxTol on the caller's iset is set to 1e-3 for the hybrid run, and the saved
                // copy is written back after the run succeeds.
                var isetcopy = new IntersectSettings(iset);
                var tol = 1e-3;
                iset.MaxTol = tol;
                if (!Intersect.RunHybrid(imts, out omts, ipts, out opts, ifcs, out ofcs, iset, out unresolved, out resolved, msg, true, pcb)){
                    return false;
                }
                iset.Copy(isetcopy);
            }

            // Both snapshots come before trimming; UpdatedShell holds only triangles carrying
            // shell colours and is skipped when shell is null.
            dbi?.Define(DebugInfo.Type.Merged, omts, opts);
            dbi?.Define(DebugInfo.Type.UpdatedShell, omts, opts, ofcs, shell?.Colrs);
            
            // Without a shell nothing is trimmed, and any non-empty merge result counts as
            // success.
            if (shell == null){
                msg?.Update("Warning: null shell\n");
                return omts?.Count > 0 && opts?.Count > 0;
            }
            if (Misc.Abort(pcb, -1, "Discarding geometries outside of volume...")){return false;}

            // The merged lists are read as inputs before Trim replaces the same variables through
            // its out parameters.
            return Trim(shell, omts, out omts, opts, out opts, ofcs, out ofcs, is_inside, msg, dbi);
        }

        /// <summary>
        /// Keeps each triangle with a shell colour, plus each connected group of other-coloured
        /// triangles whose query points lie on the requested side of the shell (inside when
        /// is_inside is true). Returns the kept triangles, only the vertices they use, and a
        /// colour-to-index map for the result.
        /// </summary>
        public static bool Trim(Shell shell, IList<IndexTriangle> imts, out List<IndexTriangle> omts, IList<Point3D> ipts, out List<Point3D> opts, KeyedHashset<int, int> colr2idx_in, out KeyedHashset<int, int> colr2idx_out, bool is_inside = true, Messenger msg = null, DebugInfo dbi = null){
            // Outputs start null, so the validation failures below return nothing.
            omts = null;
            opts = null;
            colr2idx_out = null;
            msg?.Update("__Trimming__\n");

            if (shell == null || !shell.IsValid()){
                msg?.Update("Data Error: invalid shell\n");
                return false;                
            }
            if (imts == null || ipts == null){
                msg?.Update("Data Error: null imts or ipts\n");
                return false;
            }
            if (colr2idx_in == null){
                msg?.Update("Data Error: null colr2idx_in or shell_colrs found\n");
                return false;
            }

            // Selects the triangles carrying shell colours and builds colr2idx_out for them; these
            // start the output list.
            if (!Misc.SubSet(imts, out var opmts, colr2idx_in, out colr2idx_out, shell.Colrs, out var _)){
                msg?.Update("Data Error: cannot find subset of imts from shell.Colrs");
                return false;
            }
            
            // Maps each shell-coloured triangle index to its colour; only its keys are used, to
            // pick out the shell triangles for edge collection.
            var opmtidx2idx = new KeyedHashset<int,int>(0);
            foreach (var colr in shell.Colrs)
            {
                if (colr2idx_in.TryGetValue(colr, out var opfcs)){
                    foreach(var opfc in opfcs){
                        opmtidx2idx.Add(opfc, colr);
                    }
                }
            }
            // Edges of the shell-coloured triangles, given to FindDisjoint when splitting the
            // remaining triangles into groups.
            var es = MeshUtility.Edge.UniqueEdges(imts.SubSet(opmtidx2idx.Select(kv => kv.Key)));
            if (es == null){
                msg?.Update("Error: null es from subset\n");
                return false;
            }
            // Indices of triangles with a non-shell colour; a triangle with several such colours
            // appears more than once, hence Distinct below.
            var nullcolrs = new List<int>();
            foreach(var colr in colr2idx_in.Keys.Except(shell.Colrs)){
                if (colr2idx_in.TryGetValue(colr, out var fcs)){
                    nullcolrs.AddRange(fcs);
                }
            }

            // dmts holds groups of triangle indices into imts; query points are derived per group
            // and each group is kept or dropped as a whole.
            MeshUtility.Tri.FindDisjoint(imts, out var dmts, nullcolrs.Distinct(), es);
            if (dmts == null){
                msg?.Update("Error: null disjoint mts\n");
                return false;
            }
            // Triangle index to colours, so each colour of a kept triangle is recorded against its
            // new index.
            var idx2colr_in = Misc.IdxToColour(colr2idx_in);
            if (idx2colr_in == null){
                return false;
            }
            
            //override opmts with the opmts found from resolved
            omts = opmts;

            //GET THE WN SUBSETS FOR EACH SHELL AND MERGE

            //make wns
            if (!WindingNumberBaseExtension.UID2WN<Boolean.IsInsideVolumeCheck>(shell.Meshes.Select((m, index) => new Tuple<Mesh, string>(m, index.ToString())), out var uid2wn, WindingNumberBase.Topology.Closed)){
                msg?.Update("Error constructing uid to wn map");
                return false;
            }

            if (!WindingNumberBaseExtension.DetermineQueryPoints(dmts, imts, ipts, out var cps)){
                return false;
            }

            if (!WindingNumberBaseExtension.CreateQueryData(cps, out var qd)){
                return false;
            }

            // Indices of groups found on the requested side of any shell mesh; the set stops a
            // group found by several meshes from being added twice.
            var oopmtidxs = new HashSet<int>();
            foreach(var km in uid2wn){
                foreach(var wn in km.Value.WhereInstanced()){ //special handle 
                    // A failed run or query in any winding-number object fails the whole trim.
                    if (!wn.Run(qd) || !wn.QueryPointsOf(is_inside ? WindingNumberBase.Side.Inside : WindingNumberBase.Side.Outside, out var qps)){
                        return false;
                    }

                    foreach(var qp in qps){
                        oopmtidxs.Add(qp);
                    }
                }
            }

            // Kept triangles are appended after the shell triangles, so each new index is its
            // position in omts. With 4 triangles already in omts and a kept group [7, 9] where
            // triangle 7 has colour 2, triangle 7 becomes index 4 and colr2idx_out gains 2 to 4,
            // then triangle 9 becomes 5.
            foreach(var djmts in dmts.SubSet(oopmtidxs)){
                if (djmts == null || djmts.Count == 0){
                    msg?.Update("null or zero mts from dmts\n");
                    continue;
                }
                var count = omts.Count;
                foreach(var opmt in djmts){
                    // A triangle with no colour entry is dropped and does not advance count.
                    if (idx2colr_in.TryGetValue(opmt, out var colrs)){
                        foreach(var colr in colrs){
                            colr2idx_out.Add(colr, count);
                        }
                        omts.Add(imts[opmt]);
                        count++;
                    }
                }
            }
            
            //output data printing
            dbi?.Define(DebugInfo.Type.Trimmed, omts, ipts);
            // Drops points no kept triangle uses and returns the triangles against the compacted
            // point list; opts is set only here.
            if (Filter.FilterOutUnusedVertices(omts, ipts, out omts, out opts, out var _)){
                return true;
            }
            return false;
        }
    }
}
