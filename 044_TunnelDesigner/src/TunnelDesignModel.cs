/*
 * Holds one tunnel design as an ordered list of sequence models, by default a geometry model and a
 * material collection, tied to a staged CAD project whose stage events it subscribes to. Saving
 * writes each sequence as a chunk labelled with its FileLabel or type name. Loading rebuilds the
 * list by creating a model for each known label and letting that model read its chunk. Typed
 * accessors find the geometry, profile, path, material and test sequences, and GetMeshableGeometry
 * flattens the material collection into entities with volume and region indices for meshing.
 * Copies deep-clone every sequence with the new design as parent.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Media;
using System.Collections.Specialized;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace TunnelDesigner
{
    public class TunnelDesignModel : PropertyData
    {

        /// <summary>
        /// Creates the default geometry and material sequences, then subscribes to the project's
        /// stage events. The handlers here do nothing and are there for subclasses.
        /// </summary>
        public TunnelDesignModel(ICAD3DStagedProject project, string name, Color colour) : base(name, colour, "TunnelSequence", project)
        {
            CADStagedProject = project;

            Initialize();

            CADStagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            CADStagedProject.Stages.CollectionChanged += OnStagesChanged;

        }

        /// <summary>
        /// copyProperties sets CADStagedProject and the stage event subscriptions from other's
        /// project; the project argument is passed only to the base constructor.
        /// </summary>
        public TunnelDesignModel(TunnelDesignModel other, ICAD3DStagedProject project, bool cloneID = false) : base(other, project, cloneID)
        {
            copyProperties(other);      
        }

        /// <summary>
        /// A copy in the same project; with clone the copy keeps the design's ID.
        /// </summary>
        public TunnelDesignModel(TunnelDesignModel other, bool clone) : this(other, other.CADStagedProject, clone)
        {
        }

        public ICAD3DStagedProject CADStagedProject { get; private set; }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            
            xData.Item("TunnelSequenceID", "");
            xData.Item("_SequencingCount", 0);


            // The list is emptied first, so a saved design without a SequenceDataTypeList loads
            // with no sequences, and typed accessors such as Geometry then throw.
            _Sequences.Clear();
            XObjectElement seqList = xData.ObjectElement("SequenceDataTypeList");
            if (seqList != null)
            {
                foreach (XObjectElement c in seqList.ObjectElements())
                {
                    SequenceModel seq = null;
                    // These labels must match the ValueType that toXML writes, which is the
                    // model's FileLabel or its type name. A chunk with any other label is skipped.
                    switch (c.ValueType)
                    {
                        case "TunnelGeometryDataHeader":
                            // Each model is created empty with this design as its parent, then
                            // reads its own chunk.
                            seq = new TunnelGeometryModel("", this);
                            break;
                        case "MaterialCollectionModel":
                            seq = new MaterialCollectionModel("", this);
                            break;
                        case "TestCollectionModel":
                            seq = new TestCollectionModel("", this);
                            break;
                        default:
                            break;
                    }
                    if (seq != null)
                    {
                        seq.fromXML(c, xDoc);
                        _Sequences.Add(seq);
                    }
                }
            }


            isInUse = xData.Item("isInUse", isInUse);
            SmallFeatureTol = xData.Item("SmallFeatureTol", SmallFeatureTol);

        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("TunnelSequenceID", ID);
            xData.Item("_SequencingCount", _Sequences.Count);

            XObjectElement seqList = new XObjectElement("SequenceDataTypeList", typeof(List<SequenceModel>));
            foreach (SequenceModel model in _Sequences)
            {
                Type modelType = model.GetType();
                XObjectElement seqData = new XObjectElement("SequenceDataChunk", modelType);

                // The label chosen here is the value fromXML switches on when loading.
                if (model.FileLabel == "")
                    seqData.ValueType = model.GetType().ToString();
                else
                    seqData.ValueType = model.FileLabel;
                seqList.Add(model.toXML(seqData, xDoc));
            }

            xData.Add(seqList);



            xData.Item("isInUse", isInUse);
            xData.Item("SmallFeatureTol", SmallFeatureTol);


            return xData;
        }

        /// <summary>
        /// Lists each material volume or region that has 3D geometry as a tuple: its first 3D
        /// entity, its default material active from before the first stage to after the last, the
        /// volume's name, and the region name. region_to_volume runs parallel to e, one entry per
        /// tuple, holding the volume index, the volume's child count and the region index.
        /// </summary>
        public void GetMeshableGeometry(out IList<Tuple<Entity, Tuple<PropertyData, Stage, Stage>, String, String>> e, out List<TunnelSequenceAuxilaryData> region_to_volume)
        {
            e = new List<Tuple<Entity, Tuple<PropertyData, Stage, Stage>, String, String>>();

            MaterialCollectionModel materials = Materials;

            region_to_volume = new List<TunnelSequenceAuxilaryData>();
            // A missing or empty material collection returns both lists empty.
            if (materials == null || !materials.Sequences.Any()) { return; }         

            int vol_indx = 0;
            foreach (SequenceModel model in materials.Sequences)
            {
                if (!model.Sequences.Any())
                {
                    // A volume without regions counts only if it is a MaterialSequenceModel with
                    // geometry. The continue also skips the vol_indx increment, so a skipped
                    // volume takes no index.
                    if (model.Geometry3D == null || !model.Geometry3D.Any() || !(model is MaterialSequenceModel)) { continue; }
                    var mat = model as MaterialSequenceModel;
                    var addMeshTuple = Tuple.Create(mat.Geometry3D.First(), Tuple.Create(mat.DefaultMaterial as PropertyData, Stage.BEFORE_FIRST, Stage.AFTER_LAST), model.Name, "");
                    e.Add(addMeshTuple );
                    region_to_volume.Add(new TunnelSequenceAuxilaryData(vol_indx, 0, 0));
                }
                else
                {
                    // Example: volume A (no regions, with geometry) and volume B (three regions,
                    // two of them MaterialModel with geometry) give three tuples with auxiliary
                    // data (0,0,0), (1,3,0) and (1,3,1). reg_indx counts only the accepted
                    // regions, while the middle value is B's full child count.
                    int reg_indx = 0;
                    foreach (SequenceModel region in model.Sequences)
                    {
                        if (region.Geometry3D != null && region.Geometry3D.Any() && (region is MaterialModel))
                        {
                            var mat = region as MaterialModel;
                            var addMeshTuple = Tuple.Create(mat.Geometry3D.First(), Tuple.Create(mat.DefaultMaterial as PropertyData, Stage.BEFORE_FIRST, Stage.AFTER_LAST), model.Name, mat.Name);
                            e.Add(addMeshTuple);
                            region_to_volume.Add(new TunnelSequenceAuxilaryData(vol_indx, model.Sequences.Count, reg_indx));
                            reg_indx++;
                        }
                    }
                }
                // Every volume with regions reaches this line even when none of its regions
                // qualifies, so such a volume still uses up an index.
                vol_indx++;
            }


        }

        public override void copyProperties(PropertyData other)
        {
            // Any other PropertyData type leaves this design unchanged.
            if (!(other is TunnelDesignModel)) { return; }
            var o = other as TunnelDesignModel;
            CADStagedProject = o.CADStagedProject;

            if (CADStagedProject != null)
            {
                CADStagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                CADStagedProject.Stages.CollectionChanged += OnStagesChanged;
            }

            _Sequences = new System.Collections.Generic.List<SequenceModel>(o.Sequences.Count);

            // Sequence names start afresh rather than being copied.
            SequenceNames = new NameUtility();

            foreach (var m in o.Sequences)
            {
                // Each sequence is deep-cloned with this design as its parent, so the copy shares
                // no sequence objects with other.
                var newmodel = m.DeepClone(this) as SequenceModel;
                _Sequences.Add(newmodel);
            }

            // The dictionary is new but holds the same key and value pairs; PropertyLibrary below
            // is kept as the same reference.
            SelectedGeometryNodes = new Dictionary<string, GeometryNode>(o.SelectedGeometryNodes);

            isInUse = o.isInUse;
            SmallFeatureTol = o.SmallFeatureTol;
            PropertyLibrary = o.PropertyLibrary;

        }

        public NameUtility SequenceNames { get; private set; }

        /// <summary>
        /// A read-only view over the live list, so it reflects later additions and removals.
        /// </summary>
        public IReadOnlyList<SequenceModel> Sequences { get { return _Sequences.AsReadOnly(); } }

        public IDictionary<string, GeometryNode> SelectedGeometryNodes { get; protected set; }

        /// <summary>
        /// First throws when no sequence matches. Initialize supplies the geometry and material
        /// collections, but Loads, Supports and Tests exist only once added or loaded, and they
        /// return null when the matching sequence is not a TestCollectionModel.
        /// </summary>
        public TunnelGeometryModel Geometry { get { return Sequences.First(s => s is TunnelGeometryModel) as TunnelGeometryModel; } }

        /// <summary>
        /// Profile and Path search the geometry model's children, so they also need Geometry to
        /// exist.
        /// </summary>
        public ProfileGeometryModel Profile { get { return Geometry.Sequences.First(s => s is ProfileGeometryModel) as ProfileGeometryModel; } }

        public PathGeometryModel Path { get { return Geometry.Sequences.First(s => s is PathGeometryModel) as PathGeometryModel; } }

        public MaterialCollectionModel Materials { get { return Sequences.First(s => s is MaterialCollectionModel) as MaterialCollectionModel; } }

        public TestCollectionModel Loads { get { return Sequences.First(s => s.Type == SequenceType.LOADS) as TestCollectionModel; } }

        public TestCollectionModel Supports { get { return Sequences.First(s => s.Type == SequenceType.SUPPORTS) as TestCollectionModel; } }

        public TestCollectionModel Tests { get { return Sequences.First(s => s.Type == SequenceType.TEST) as TestCollectionModel; } }

        public void RemoveSequenceModel(SequenceModel model) { _Sequences.Remove(model); }

        public void AddSequenceModel(SequenceModel model) { _Sequences.Add(model); }

        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }
        private static Color[] _DEFAULT_COLOURS = new Color[4] {
            Color.FromArgb(255, 232, 69, 4),
            Color.FromArgb(255, 206, 113, 16),
            Color.FromArgb(255, 195, 152, 21),
            Color.FromArgb(255, 114, 44, 16)
        };

        public static double BLEND_MAX_FACTOR { get { return 0.7; } }

        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        /// <summary>
        /// Removes every top-level sequence that has no children, unless its Type is GEOMETRY or
        /// MATERIAL.
        /// </summary>
        public void RemoveEmptyCollections()
        {
            List<SequenceModel> removeModels = new List<SequenceModel>();
            foreach(SequenceModel seq in Sequences)
            {
                if(seq.Type != SequenceType.GEOMETRY && seq.Type != SequenceType.MATERIAL)
                {
                    if(!seq.Sequences.Any()) { removeModels.Add(seq); }
                }
            }

            // Removal happens after the loop because Sequences wraps _Sequences, and changing the
            // list while enumerating it would throw.
            foreach(var r in removeModels) { _Sequences.Remove(r); }
        }


        public bool isInUse { get; set; }

        /// <summary>
        /// Faces and pieces of the support geometry closer than this to the excavation surface
        /// count as lying on it when supports are applied.
        /// </summary>
        public double SmallFeatureTol { get; set; } = 0.01;

        /// <summary>
        /// Read from the project each time rather than stored.
        /// </summary>
        public Units Units { get { return CADStagedProject.Units; } }

        /// <summary>
        /// The properties the designer offers for this design; set by the designer, not saved.
        /// </summary>
        public TunnelPropertyData PropertyLibrary { get; private set; }

        public void SetPropertyLibrary(TunnelPropertyData props) { PropertyLibrary = props; }

        /// <summary>
        /// Takes over the other design's ID, so this design replaces it in a library.
        /// </summary>
        public void CloneID(TunnelDesignModel other) { ID = other.ID; }

        /// <summary>
        /// Takes over the other design's name, colour and content.
        /// </summary>
        public void CopyTunnel(TunnelDesignModel other)
        {
            // The ID stays as it is; CloneID copies it separately.
            Name = other.Name;
            Colour = other.Colour;
            copyProperties(other);
        }

        /// <summary>
        /// Empties the profile and the path, then drops child-less collections other than geometry
        /// and material. This needs a geometry model with a profile and a path; otherwise First
        /// throws.
        /// </summary>
        public void Clear()
        {
            Profile.Clear();
            Path.Clear();
            RemoveEmptyCollections();
        }

        protected virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args) { }

        protected virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args) { }

        /// <summary>
        /// Runs only from the project constructor. The copy constructor gets the list, the names
        /// and the node dictionary from copyProperties instead.
        /// </summary>
        private void Initialize()
        {
            FileLabel = "TunnelDesign";
            _Sequences = new System.Collections.Generic.List<SequenceModel>();
            SequenceNames = new NameUtility();
            SelectedGeometryNodes = new Dictionary<string, GeometryNode>();
            _Sequences.Add(new TunnelGeometryModel("Geometry", this));
            _Sequences.Add(new MaterialCollectionModel("Excavations", this));
        }

        /// <summary>
        /// Saving writes one chunk per entry, in this list's order.
        /// </summary>
        protected System.Collections.Generic.List<SequenceModel> _Sequences;
    }
}
