/*
 * Turns a tunnel design into excavation geometry. perform tessellates each meshable piece and
 * moves it by the placement and the trend and plunge rotations. It adds stages when the design's
 * staging runs past the project's stage list, then makes one excavation child node per mesh with
 * per-stage materials before the application delegate applies boundary conditions. Saved
 * attachments are held in string-keyed maps, and BuildDictionaries rebuilds them into node-keyed
 * maps on the delegate, so that call needs the referenced nodes to be in the model graph. Two
 * undoable actions swap the library's unused tunnel designs and add or remove the operation node.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using TunnelDesigner;

using Point3D = devDept.Geometry.Point3D;

namespace RS3
{
    /// <summary>
    /// contains tunnel definition and builds intermediate geometry nodes and operation nodes
    /// </summary>
    public partial class TunnelSequenceOperationNode : OperationNode, IPropagatable
    {
        /// <summary>
        /// perform reads this design's geometry, material staging and boundary-condition sequences,
        /// and GetModel returns the same instance.
        /// </summary>
        private TunnelDesignModel _TunnelDesign;

        private RS3Project _proj;

        /// <summary>
        /// Holds the node-keyed maps that the getters expose. Both constructors and every perform
        /// call replace it with a new instance.
        /// </summary>
        private TunnelApplicationDelegate tunnelApplicationHelpers;

        /// <summary>
        /// Keys are operation node UIDs and values are sequence IDs. BuildDictionaries resolves
        /// both sides, searching only inside collection sequences of the design.
        /// </summary>
        private Dictionary<string, string> operations_attached = new Dictionary<string, string>(); //(operations, tools)

        /// <summary>
        /// Keyed by operation node UID. BuildDictionaries hands these same objects to the delegate
        /// for each key that still resolves to an operation node.
        /// </summary>
        private Dictionary<string, ReapplicationFlat> reapplications_attached = new Dictionary<string, ReapplicationFlat>();

        /// <summary>
        /// represents node uid with entity references required to rebuild the beam surface
        /// </summary>
        private Dictionary<string, BeamAuxRefs> beamsbs = new Dictionary<string, BeamAuxRefs>();

        /// <summary>
        /// UIDs of the stages that perform appended to the project because the design's staging
        /// needed more stages after the install stage than existed.
        /// </summary>
        private List<string> aux_stages = new List<string>();


        /// <summary>
        /// TunnelSequenceOperationNode Constructor
        /// </summary>
        public TunnelSequenceOperationNode(string uid, string name, TunnelDesignModel ts, CAD3DNode parent, RS3Project proj, TunnelApplicationSettings application_data) : base(uid, name, proj.RS3ModelGraph)
        {
            // Appends with += so that whatever node type text the base constructor set is kept as
            // a prefix.
            NodeType += "TunnelSequenceOperationNode";
            FileLabel = "TunnelSequenceOperationNode";
            if (parent != null)
            {
                addParent(parent);
            }
            _TunnelDesign = ts;
            _proj = proj;
            _application_data = application_data;

            tunnelApplicationHelpers = new TunnelApplicationDelegate(_proj, _application_data);
        }

        /// <summary>
        /// Used when restoring saved state: the saved maps and stage list replace the empty
        /// defaults by reference, and the delegate is created again here after the chained
        /// constructor made one.
        /// </summary>
        public TunnelSequenceOperationNode(string uid, string name, TunnelDesignModel ts, CAD3DNode parent, RS3Project proj, TunnelApplicationSettings application_data, Dictionary<string, string> app, Dictionary<string, ReapplicationFlat> reapp, Dictionary<string, BeamAuxRefs> beamsbs_, List<string> stages) : this(uid, name, ts, parent, proj, application_data)
        {
            operations_attached = app;
            reapplications_attached = reapp;
            beamsbs = beamsbs_;

            tunnelApplicationHelpers = new TunnelApplicationDelegate(_proj, _application_data);

            aux_stages = stages;
        }

        public TunnelApplicationSettings _application_data { get; private set; }

        /// <summary>
        /// AsReadOnly wraps the live list, so stages appended by later perform calls show through
        /// this view.
        /// </summary>
        public IReadOnlyList<string> GetAuxiliaryStages()
        {
            return aux_stages.AsReadOnly();
        }

        /// <summary>
        /// Resolves the saved string-keyed attachments to live nodes on the current delegate.
        /// Operation UIDs are looked up in the project's model graph, and entries whose node is
        /// missing or is not an operation node are dropped. Beam entity UIDs are looked up in the
        /// passed map instead, and an absent UID skips only that piece while the rest of the beam
        /// entry is kept.
        /// </summary>
        public void BuildDictionaries(IDNodeMap nodes_mightNotContainYourNode)
        {
            RS3Project _proj = this._proj;

            //build base surface operations from file
            tunnelApplicationHelpers.operation_to_model = new Dictionary<OperationNode, TestSequenceModel>();
            foreach (var item in operations_attached)
            {
                TestSequenceModel BCS_asModel = null;

                // Only collection sequences are searched, so a top-level sequence carrying the ID
                // is never matched.
                List<SequenceModel> collections = _TunnelDesign?.Sequences?.Where(s => s is TestCollectionModel)?.ToList(); //if sequence is a collection, first find collection
                if (collections == null)
                    collections = new List<SequenceModel>();
                // Only the first collection holding the ID is used, and a second collection with
                // the same ID is never examined.
                List<SequenceModel> lsm = collections?
                    .FirstOrDefault(s => (s?.Sequences?.Where(k => k.ID == item.Value)?.Any()) ?? false)?.Sequences? //if it contains token, give filtered list as sub-sequence
                    .Where(k => k.ID == item.Value).ToList(); //filter list for tools (should be unique)
                if (lsm == null)
                    lsm = new List<SequenceModel>();
                // Exactly one match of type TestSequenceModel is needed; duplicate IDs make the
                // entry be skipped.
                if (lsm.Count() == 1 && lsm.First() is TestSequenceModel)
                {
                    BCS_asModel = lsm.First() as TestSequenceModel;

                    OperationNode ON = null;

                    // The key is the operation node's UID. An entry whose node is no longer in the
                    // graph is left out of the map.
                    CAD3DNode ConOutput = _proj.RS3ModelGraph.getNodeFromID(item.Key);
                    if (ConOutput != null && ConOutput is OperationNode)
                    {
                        ON = ConOutput as OperationNode;
                        tunnelApplicationHelpers.operation_to_model[ON] = BCS_asModel;
                    }
                }
            }


            tunnelApplicationHelpers.operation_to_region = new Dictionary<OperationNode, ReapplicationFlat>();
            foreach (var item in reapplications_attached)
            {
                OperationNode ON = null;

                CAD3DNode ConOutput = _proj.RS3ModelGraph.getNodeFromID(item.Key);
                if (ConOutput != null && ConOutput is OperationNode)
                {
                    ON = ConOutput as OperationNode;
                    var asd = item.Value;
                    tunnelApplicationHelpers.operation_to_region[ON] = asd;
                }
            }

            tunnelApplicationHelpers.beam_subs = new Dictionary<OperationNode, BeamAux>();
            //build beam support operations from file
            foreach (var item in beamsbs)
            {
                OperationNode ON = null;

                CAD3DNode ConOutput = _proj.RS3ModelGraph.getNodeFromID(item.Key);
                if (ConOutput != null && ConOutput is OperationNode)
                {
                    ON = ConOutput as OperationNode;


                    // The saved surface list is reused as is; only the entity references have to
                    // be turned back into pieces.
                    List<Region> surfs = item.Value.surfs;
                    List<Tuple<string, int, EntityLevel>> ers = item.Value.ents_refs;
                    List<EntityPiece> eps = new List<EntityPiece>();
                    foreach (var item2 in ers)
                    {
                        var ent_level = item2.Item3;
                        var id = item2.Item2;
                        var item2_uid = item2.Item1;
                        GeometryNode ent_node = null;

                        // This looks in the passed map rather than the model graph, and a UID
                        // missing from the map drops just this piece.
                        if (nodes_mightNotContainYourNode.TryGetValue(item2_uid, out CAD3DNode t))
                        {
                            ent_node = (t as GeometryNode);
                        }
                        else
                        {
                            continue;
                        }

                        // The saved tuple order is (UID, ID, level), while EntityPiece takes the
                        // node, then the level, then the ID.
                        EntityPiece ep = new EntityPiece(ent_node, ent_level, id);
                        eps.Add(ep);
                    }
                    tunnelApplicationHelpers.beam_subs[ON] = new BeamAux() { ents = eps, surfs = surfs };
                }
            }
        }

        public TunnelDesignModel GetModel()
        {
            return _TunnelDesign;
        }

        /// <summary>
        /// log string passed along by sub-operations of the calculation chain (BeamSupport, Bolting, WireMesh, etc.)
        /// </summary>
        public string Log { get; set; }

        /// <summary>
        /// Tessellates the meshable volumes (or their regions) of the tunnel design: one mesh per
        /// piece, named "volume" or "volume: region", with the piece's region and sequence record
        /// at the same index. A piece that gives no mesh is left out with its record.
        /// </summary>
        private void GetTessellatedEntities(TunnelDesignModel design, double tolerance, out IList<Mesh> meshes, out IList<string> names, out List<TunnelSequenceAuxilaryData> tsec)
        {
            // The outputs start empty, so a null design yields three empty lists, which perform
            // reports as nothing to construct.
            meshes = new List<Mesh>();
            names = new List<string>();
            tsec = new List<TunnelSequenceAuxilaryData>();
            if (design == null)
            {
                return;
            }

            // A piece's index in pieces also indexes its record in region_to_volume. Adding the
            // mesh, its name and that record together keeps the three lists aligned when a piece
            // is skipped.
            design.GetMeshableGeometry(out var pieces, out var region_to_volume);
            for (int i = 0; i < pieces.Count; i++)
            {
                Mesh mesh = LORRAVIA.Geometer.ConvertToMesh(pieces[i].Item1, tolerance);
                if (mesh == null)
                {
                    continue;
                }
                meshes.Add(mesh);
                names.Add(string.IsNullOrEmpty(pieces[i].Item4) ? pieces[i].Item3 : pieces[i].Item3 + ": " + pieces[i].Item4);
                tsec.Add(region_to_volume[i]);
            }
        }

        /// <summary>
        /// should an external node be set in the project
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="_placement"></param>
        /// <param name="_orientation"></param>
        /// <param name="_p_ref"></param>
        private void AddExternal(IList<Mesh> ms, Point3D _placement, LinearDirection _orientation, Point3D _p_ref)
        {
            // Does nothing once the project already has an external region.
            if (_proj.RS3ModelGraph.External != null)
                return;

            // The bounds start inverted so that the first vertex sets them.
            Point3D minExternal = new Point3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            Point3D maxExternal = new Point3D(Double.MinValue, Double.MinValue, Double.MinValue);

            for (int i = 0; i < ms.Count; i++)
            {
                var parentMesh = ms[i];
                if (parentMesh.BoxMax == null)
                {
                    parentMesh.Regen(0);
                }
                foreach (var item in parentMesh.Vertices)
                {
                    minExternal.X = Math.Min(minExternal.X, item.X);
                    minExternal.Y = Math.Min(minExternal.Y, item.Y);
                    minExternal.Z = Math.Min(minExternal.Z, item.Z);

                    maxExternal.X = Math.Max(maxExternal.X, item.X);
                    maxExternal.Y = Math.Max(maxExternal.Y, item.Y);
                    maxExternal.Z = Math.Max(maxExternal.Z, item.Z);
                }
            }

            // Only the two bounding corners get the same translation and trend and plunge
            // rotations that perform applies to the meshes. The box is then built axis-aligned,
            // with absolute coordinate differences of the moved corners as its size and the moved
            // minimum corner as its origin.
            maxExternal.TransformBy(new Translation(_placement.X, _placement.Y, _placement.Z));
            maxExternal.TransformBy(new Rotation(_orientation.Trend, Vector3D.AxisZ, _p_ref));
            maxExternal.TransformBy(new Rotation(_orientation.Plunge, Vector3D.AxisX, _p_ref));

            minExternal.TransformBy(new Translation(_placement.X, _placement.Y, _placement.Z));
            minExternal.TransformBy(new Rotation(_orientation.Trend, Vector3D.AxisZ, _p_ref));
            minExternal.TransformBy(new Rotation(_orientation.Plunge, Vector3D.AxisX, _p_ref));

            var topoExternal = Mesh.CreateBox(Math.Abs(maxExternal.X - minExternal.X), Math.Abs(maxExternal.Y - minExternal.Y), Math.Abs(maxExternal.Z - minExternal.Z));
            topoExternal.Translate(minExternal.X, minExternal.Y, minExternal.Z);

            topoExternal.Regen(0);
            // Scaled by 3 about its centre. For example, a 10 × 4 × 6 extent becomes a 30 × 12 ×
            // 18 block with the same centre.
            topoExternal.Scale((topoExternal.BoxMax + topoExternal.BoxMin) / 2, 3);
            // The first material in the library is used for the external block.
            var res = _proj.RS3ModelGraph.addPrimitive(topoExternal, topoExternal.Clone() as Entity, "External", "Geology", _proj.MaterialsLibrary.Cast<MaterialData>().ToList().First(), true, false);

            _proj.RS3ModelGraph.setExternal(res);
            return;
        }

        /// <summary>
        /// perform the operation
        /// </summary>
        public override bool perform()
        {            
            // Rebuilds every child from scratch on each call. success becomes true only after at
            // least one mesh has become a child node. Any exception ends the run with its message
            // in Log and false returned.
            bool success = false;

            this.clearChildren();
            Log = "";

            // Paired with endLongNodeListOperation after the try/catch. The catch takes every
            // exception, so a failure inside the try still reaches the closing call.
            _proj.GeomGraph.beginLongNodeListOperation();

            // A new delegate is made on every run, so node-keyed maps filled by an earlier
            // BuildDictionaries call are not carried over to it.
            tunnelApplicationHelpers = new TunnelApplicationDelegate(_proj, _application_data);
                                
            Stage install_stage = _application_data.install_stage;

            Point3D _placement = _application_data.placement;
            LinearDirection _orientation = _application_data.orientation;
            Point3D _p_ref = _application_data.ref_point;            

            // ToDictionary throws if two library materials share an ID.
            var dict_materials = _proj.MaterialsLibrary.Cast<MaterialData>().ToDictionary(m => m.ID);

            try
            {
                double tolerance = 0.1;  //output of NowayOut precision (is actually a little harsher than 0.1, but whatever use that)                
                this.GetTessellatedEntities(_TunnelDesign, tolerance, out IList<Mesh> meshes, out IList<string> names, out List<TunnelSequenceAuxilaryData> tsec);

                //stop everything from running if their is nothing to run
                if (meshes == null || !meshes.Any() || meshes.Count != names.Count)
                {
                    Log = "No tunnel sequence to construct";
                    success = false;
                }
                else
                {
                    //find max stage of tunnel sequence in file
                    int max_stage = 0;
                    for (int i = 0; i < _TunnelDesign.Materials.MaterialSequences.Count; i++)
                    {
                        for (int j = 0; j < _TunnelDesign.Materials.MaterialSequences[i].MaterialSequence.Count; j++)
                        {
                            foreach (var mat_seq in _TunnelDesign.Materials.MaterialSequences[i].MaterialSequence[j].Staging)
                            {
                                max_stage = Math.Max(mat_seq.Item1, max_stage);
                            }
                        }
                    }
                    max_stage = Math.Max(TunnelApplicationDelegate.GetMaxStageFromBC(_TunnelDesign), max_stage);

                    //if the first tunnel stage operation is not the chosen install_stage, add enough tunnel stages for the max_stage M
                    int install_stage_orig_i = _proj.getIndex(install_stage);
                    for (int i = 0; i < (max_stage + 1); i++)
                    {
                        int stage_to_add = install_stage_orig_i + i;
                        if (stage_to_add >= _proj.Stages.Count)
                        {
                            RS3Stage newStage = new RS3Stage("Tunnel Stage" + (i + 1).ToString());
                            aux_stages.Add(newStage.UID);
                            _proj.addStageAtIndex(newStage, stage_to_add);
                        }
                    }

                    for (int i = 0; i < meshes.Count; i++)
                    {
                        // The mesh is translated by the placement before both rotations about the
                        // reference point. The order matters because the rotations pivot about
                        // that fixed point, and the moved geometry is then copied into a new Mesh
                        // for the child.
                        var mesh = meshes[i];
                        mesh.Translate(_placement.X, _placement.Y, _placement.Z);
                        mesh.Rotate(_orientation.Trend, Vector3D.AxisZ, _p_ref);
                        mesh.Rotate(_orientation.Plunge, Vector3D.AxisX, _p_ref);
                        var m2 = new Mesh(mesh.Vertices, mesh.Triangles);

                        string next_operation_name = _TunnelDesign.Name + ": " + names[i];

                        TunnelGeometryNode tsNode = new TunnelGeometryNode(Guid.NewGuid().ToString(), next_operation_name, m2, null, this, _proj.GeomGraph, true, false);

                        tsNode.Role = CAD3DGraph.EXCAVATION_ROLE;

                        tsNode.updateOriginalEntityFromClean(false);

                        // The record's region ID selects the material sequence, and its sequence
                        // ID selects the pre-material sequence inside it.
                        int material_seq = tsec[i].region_id_;
                        int pmt_seq = tsec[i].sequence_id_;

                        // When the region has no pre-material sequences, there is no staging, and
                        // the region's own default material is applied to every stage.
                        bool is_pre_material_sequence_present = _TunnelDesign.Materials.MaterialSequences[material_seq].MaterialSequence.Any();

                        List<Tuple<int, string>> _stage_id_map = is_pre_material_sequence_present ? this._TunnelDesign.Materials.MaterialSequences[material_seq].MaterialSequence[pmt_seq].Staging : new List<Tuple<int, string>>();

                        MaterialProperty _defaultMaterial = is_pre_material_sequence_present ? this._TunnelDesign.Materials.MaterialSequences[material_seq].MaterialSequence[pmt_seq].DefaultMaterial : this._TunnelDesign.Materials.MaterialSequences[material_seq].DefaultMaterial;


                        tsNode.ApplyPropertyForAllStages(_defaultMaterial);

                        // A material ID that is neither the excavated material nor in the library
                        // leaves that stage as the default or an earlier entry set it.
                        for (int j = 0; j < _stage_id_map.Count; j++)
                        {
                            //find stage num, and figure out if we are excavating this index or a material after it
                            int pc_i = _stage_id_map[j].Item1;
                            string mat = _stage_id_map[j].Item2;

                            // Offsets are shifted by the install stage index. The stage-adding
                            // loop above made sure indices up to the largest material offset
                            // exist.
                            var pc_stage = _proj.Stages[pc_i + install_stage_orig_i];
                            if (mat == _proj.ExcavatedMaterialOb().ID)
                            {
                                tsNode.ApplyProperty(pc_stage, _proj.ExcavatedMaterialOb());
                            }
                            else if (dict_materials.ContainsKey(mat))
                            {
                                tsNode.ApplyProperty(pc_stage, dict_materials[mat]);
                            }
                        }

                        this.addChild(tsNode);

                        // The mesh index i is passed with the whole tsec list, which is indexed in
                        // step with meshes.
                        tunnelApplicationHelpers.ApplyBC(tsNode, i, _TunnelDesign, is_pre_material_sequence_present, tsec);

                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log = e.Message;
                success = false;
            }
            _proj.GeomGraph.endLongNodeListOperation();
            return success;
        }

        public TunnelDesignModel GetTunnelPropertyCopy()
        {
            TunnelDesignModel TunnelCopy = new TunnelDesignModel(this._TunnelDesign, false);

            string tunnelname = TunnelCopy.Name;
            TunnelCopy.Name = tunnelname;

            return TunnelCopy;
        }

        /// <summary>
        /// ReadOnlyDictionary wraps the delegate's current map without copying, so the result
        /// reflects whichever delegate the last constructor or perform call created.
        /// </summary>
        public ReadOnlyDictionary<OperationNode, TestSequenceModel> getOperationToModel()
        {
            return new ReadOnlyDictionary<OperationNode, TestSequenceModel>(tunnelApplicationHelpers.operation_to_model);
        }

        public ReadOnlyDictionary<OperationNode, ReapplicationFlat> getOperationToRegion()
        {
            return new ReadOnlyDictionary<OperationNode, ReapplicationFlat>(tunnelApplicationHelpers.operation_to_region);
        }

        public ReadOnlyDictionary<OperationNode, BeamAux> getBeamFaces()
        {
            return new ReadOnlyDictionary<OperationNode, BeamAux>(tunnelApplicationHelpers.beam_subs);
        }

        public int GetRegionIDForGeometryNode(List<CAD3DNode> parents)
        {
            return -1;
        }

        /// <summary>
        /// Falls back to a new default settings object when nothing is stored or no placement is
        /// set, leaving the stored settings unchanged.
        /// </summary>
        public TunnelApplicationSettings GetPlamentSettings()
        {
            if (_application_data == null || _application_data.placement == null)
                return new TunnelApplicationSettings();

            return _application_data;
        }

        public bool CanPropagate()
        {
            return true;
        }
    }//end TunnelSequenceOperationNode



    /// <summary>
    /// Create a new tunnel sequence or update an existing one
    /// </summary>
    public class UpdateTunnelSequencesAction : UndoableAction
    {
        private RS3Project _proj;
        private IReadOnlyList<TunnelDesignModel> _newTunnelSequences;
        private IList<TunnelDesignModel> _oldTunnelSequences;

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateTunnelSequencesAction(RS3Project proj, IReadOnlyList<TunnelDesignModel> tunnelSeqs) : base("Define Tunnel Sequence")
        {
            // The designs not in use are captured when the action is built, so Do removes that
            // same snapshot and Undo restores it.
            _proj = proj;
            _newTunnelSequences = tunnelSeqs;

            //Get the old tunnel sequences that are not currently in use
            _oldTunnelSequences = _proj.TunnelDesignLibrary.Where(i => !i.isInUse).ToList();

            this.Log = "";
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }//end constructor

        /// <summary>
        /// Perform
        /// </summary>
        public override bool Do()
        {
            // Every remove and add runs even after an earlier one fails; the result is the AND of
            // all of them.
            bool success = true;

            //remove old
            foreach (var thing in _oldTunnelSequences)
                success &= _proj.RemoveToolData(thing);

            //add new
            foreach (var thing in _newTunnelSequences)
                success &= _proj.AddToolData(thing);

            return success;
        }//end Do

        /// <summary>
        /// undo
        /// </summary>
        public override bool Undo()
        {
            // Reverses Do: the new designs are removed first, then the captured old ones are added
            // back, again running every step.
            bool success = true;

            this.Log = "";

            //remove new
            foreach (var thing in _newTunnelSequences)
                success &= _proj.RemoveToolData(thing);

            //add old
            foreach (var thing in _oldTunnelSequences)
                success &= _proj.AddToolData(thing);

            return success;

        }//end Undo
    }//end UpdateTunnelSequencesAction



    /// <summary>
    /// Create a new tunnel sequence or update an existing one
    /// </summary>
    public class CreateTunnelSequenceAction : UndoableAction, IAsyncAction
    {
        private RFCBackgroundWorker _bw;
        private RS3Project _proj;

        private TunnelDesignModel _selectedTS;

        private TunnelSequenceOperationNode _newTSOperation;
        private TunnelApplicationSettings _app_settings;

        public RFCBackgroundWorker Worker { get => _bw; set => _bw = value; }

        public CreateTunnelSequenceAction(RS3Project proj, TunnelDesignModel selectedTS, TunnelApplicationSettings app_settings) : base("Define Tunnel Sequence")
        {
            _proj = proj;
            _newTSOperation = null;
            _selectedTS = selectedTS;
            _app_settings = app_settings;

            this.Log = "";
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }//end CreateTunnelSequenceAction()

        public override bool Do()
        {
            // The first run builds the operation through the model graph inside RunOnGUIIfPossible
            // with the worker. Redo runs re-add the kept node instead of building a new one.
            bool success = false;
            this.Log = "";

            if (_newTSOperation == null)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    _newTSOperation = _proj.RS3ModelGraph.addTunnelDesign(_selectedTS, _app_settings, out string calc_log);
                }, _bw);//we pass out the log from this Action, so we dont pass the calculation report back

                success = _newTSOperation != null;
            }
            else
            {  //if we are re-doing add the same TSOperation back into the project
                // A parentless node is re-added itself, and a node with one parent is re-added
                // through that parent. With two or more parents nothing is added and the redo
                // reports failure.
                if (_newTSOperation.Parents == null || !_newTSOperation.Parents.Any())
                {
                    success = _proj.RS3ModelGraph.addExistingNode(_newTSOperation);
                }
                else if (_newTSOperation.Parents.Count == 1)
                {
                    success = _proj.RS3ModelGraph.addExistingNode(_newTSOperation.Parents.First());
                }
                if (!success)
                {
                    this.Log = "Unable to add tunnel sequence operation";
                }
            }

            return success;
        }//end Do

        /// <summary>
        /// undo
        /// </summary>
        public override bool Undo()
        {
            // Expects Do to have set the node. Only the node's own subtree, or that of its single
            // geometry parent, is removed; any other parent layout leaves the graph untouched and
            // returns false.
            bool success = false;
            this.Log = "";

            if (_newTSOperation.Parents == null || !_newTSOperation.Parents.Any())
            {
                success = _proj.RS3ModelGraph.removeSubTreeFromGraph(_newTSOperation);
            }
            else if (_newTSOperation.Parents.Count == 1 && _newTSOperation.Parents.First() is GeometryNode)
            {
                success = _proj.RS3ModelGraph.removeSubTreeFromGraph(_newTSOperation.Parents.First() as GeometryNode);
            }

            if (!success)
            {
                this.Log = "Failed to remove Tunnel Sequence";
            }

            return success;
        }//end Undo
    }//end CreateTunnelSequenceAction
}
