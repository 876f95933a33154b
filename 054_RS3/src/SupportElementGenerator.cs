namespace RS3
{
    using LORRAVIA;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Converts 3-d model into elements and nodes for finite element analysis using
    /// RS3
    /// </summary>
	public partial class SupportElementGenerator : ISerialHierarchicalConvertible
    {
        #region Fields
        /// <summary>
        /// Mapping of liner uids to liner elements
        /// </summary>
        private Dictionary<string, IList<ILiningElement>> _linerUID_To_linerElements;
        /// <summary>
        /// Mapping of bolt uids to bolt elements
        /// </summary>
        private Dictionary<string, IList<IBoltElement>> _boltUID_To_boltElements;
        /// <summary>
        /// Mapping of PFP uids to PFP elements
        /// </summary>
        private Dictionary<string, IList<IPFPElement>> _pfpUID_To_pfpElements;
        /// <summary>
        /// Mapping of beam uids to beam elements
        /// </summary>
        private Dictionary<string, IList<BeamElement>> _beamUID_To_beamElements;

        /// <see cref="IStagedProject"/>
        private IStagedProject _staged_project;

        /// <see cref="CAD3DGraph"/>
        private CAD3DGraph _geometry_graph;

        /// <see cref="Mesher3D"/>
        private Mesher3D _m3D;

        /// <summary>
        /// <see cref="StagedSolidJointer"/>
        /// </summary>
        private StagedSolidJointer _solidJointer;

        /// <summary>
        /// <see cref="LiningInterfaceJointer"/>
        /// </summary>
        private LiningInterfaceJointer _interfaceJointer;

        /// <summary>
        /// Nodes which nodal assignments of special support elements (e.g. liner 
        /// interface nodes, pfp rigid node connections, bolt head nodes) need to 
        /// be regenerated due to mesh regeneration.
        /// </summary>
        private HashSet<GeometryNode> _regenInterfaceNodes = new HashSet<GeometryNode>();

        /// <summary>
        /// Liner geometry nodes whose connectivities have changed due to (e.g. joint added / removed) to it
        /// </summary>
        private HashSet<LinerGeometryNode> _regenLinerNodes = new HashSet<LinerGeometryNode>();
        /// <summary>
        /// Bolt nodes whose connectivities have changed due to (e.g. joint added / removed) to it
        /// </summary>
        private HashSet<IBoltNode> _regenBoltNodes = new HashSet<IBoltNode>();
        /// <summary>
        /// PFPGeometrNodes which need to have special support elements (e.g, pfp rigid node connections) need to 
        /// be regenerated due to mesh regeneration.
        /// </summary>
        private HashSet<PFPGeometryNode> _regenPFPNodes = new HashSet<PFPGeometryNode>();
        /// <summary>
        /// Beam geometry nodes whose connectivities have changed due to (e.g. joint added / removed) to it
        /// </summary>
        private HashSet<BeamGeometryNode> _regenBeamNodes = new HashSet<BeamGeometryNode>();

        /// <summary>
        /// Mapping of faces to lining elements
        /// </summary>
        private Dictionary<IReadOnlyList<int>, List<ILiningElement>> _face_to_liningElement = new Dictionary<IReadOnlyList<int>, List<ILiningElement>>();

        /// <summary>
        /// Mapping of node ids to lining elements, grouped by string key
        /// </summary>
        private Dictionary<int, Dictionary<string, List<ILiningElement>>> _nids_to_liningElement = new Dictionary<int, Dictionary<string, List<ILiningElement>>>();

        /// <summary>
        /// Set elsewhere in this partial class; when true, every support is regenerated rather than
        /// only the queued nodes.
        /// </summary>
        private bool _regenAllSupports;

        /// <summary>
        /// Uid corresponding to no liner.
        /// </summary>
        public const string NoLinerUID = "none";

        #endregion // Fields

        #region Properties
        /// <summary>
        /// The version of this generator. Must be incremented if the generation procedures change.
        /// Versions:
        ///     1.0 - Before version label was introduced
        ///     1.1 - Increased density of interface beam connections for canti-supported liners,
        ///         Fixed mapping bug between guids and ids causing data contamination
        /// </summary>
        public Version GeneratorVersion { get; private set; } = new Version(0, 0, 0, 0);

        /// <summary>
        /// Transition flag that occurs when we know we have old liners to regenerate. After reading in the 
        /// generator, it will reset to false once it has completed loading in all the nodes.
        /// </summary>
        private bool _ReminderMsg = false;

        #endregion // Properties

        /// <summary>
        /// Constructor for SupportElementGenerator
        /// </summary>
        /// <param name="staged_proj"></param>
        /// <param name="cad_geometry_graph"></param>
        /// <param name="fem3D"></param>
        /// <param name="sJointer"></param>
        public SupportElementGenerator(IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, Mesher3D fem3D, 
            StagedSolidJointer sJointer)
        {
            _staged_project = staged_proj;
            _geometry_graph = cad_geometry_graph;
            _m3D = fem3D;

            _solidJointer = sJointer;
            // The interface jointer is built from the same project, mesher and solid jointer, so
            // it works on the same mesh as the supports.
            _interfaceJointer = new LiningInterfaceJointer(_staged_project, _m3D, _solidJointer);

            // Attach for change listeners
            _geometry_graph.GeometryNodesCollectionChanged += geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended += geometry_graph_PropertyChangedExtended;

            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>();
        }

        /// <summary>
        /// Detaches this support element generator
        /// </summary>
        public void detach()
        {
            // Detach from change listeners first
            _geometry_graph.GeometryNodesCollectionChanged -= geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended -= geometry_graph_PropertyChangedExtended;

            foreach (KeyValuePair<string, IList<ILiningElement>> pair in _linerUID_To_linerElements)
            {
                // Nodes deleted from the graph are skipped, because there is no live node left to
                // unsubscribe from.
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Detach listener from liner shape changes
                    LinerGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as LinerGeometryNode;
                    node.PropertyChanged -= liner_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).PropertyChanged -= liner_PropertyChanged;
                }
            }

            foreach (KeyValuePair<string, IList<IBoltElement>> pair in _boltUID_To_boltElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    CAD3DNode node = _geometry_graph.getNodeFromID(pair.Key);
                    node.PropertyChanged -= bolt_PropertyChanged;
                    // Only nodes that carry a bolt property get the second listener; other
                    // bolt-mapped nodes are watched for geometry changes only.
                    if (node is IBoltNode boltNode)
                    {
                        boltNode.BoltProperty.PropertyChanged -= bolt_PropertyChanged;
                    }
                }
            }

            foreach (KeyValuePair<string, IList<IPFPElement>> pair in _pfpUID_To_pfpElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Detach listener from pfp shape changes
                    PFPGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as PFPGeometryNode;
                    node.PropertyChanged -= pfp_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData).PropertyChanged -= pfp_PropertyChanged;
                }
            }

            foreach (KeyValuePair<string, IList<BeamElement>> pair in _beamUID_To_beamElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Detach listener from beam shape changes
                    BeamGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as BeamGeometryNode;
                    node.PropertyChanged -= beam_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData).PropertyChanged -= beam_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Attaches this support element generator
        /// </summary>
        public void attach()
        {
            // Attach for change listeners
            _geometry_graph.GeometryNodesCollectionChanged += geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended += geometry_graph_PropertyChangedExtended;

            foreach (KeyValuePair<string, IList<ILiningElement>> pair in _linerUID_To_linerElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Attach listener to whenever liner shape changes
                    LinerGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as LinerGeometryNode;
                    node.PropertyChanged += liner_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).PropertyChanged += liner_PropertyChanged;
                }
            }

            foreach (KeyValuePair<string, IList<IBoltElement>> pair in _boltUID_To_boltElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    CAD3DNode node = _geometry_graph.getNodeFromID(pair.Key);
                    node.PropertyChanged += bolt_PropertyChanged;
                    if (node is IBoltNode boltNode)
                    {
                        boltNode.BoltProperty.PropertyChanged += bolt_PropertyChanged;
                    }
                }
            }

            foreach (KeyValuePair<string, IList<IPFPElement>> pair in _pfpUID_To_pfpElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Attach listener to whenever pfp shape changes
                    PFPGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as PFPGeometryNode;
                    node.PropertyChanged += pfp_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData).PropertyChanged += pfp_PropertyChanged;
                }
            }

            foreach (KeyValuePair<string, IList<BeamElement>> pair in _beamUID_To_beamElements)
            {
                if (_geometry_graph.hasNode(pair.Key))
                {
                    // Attach listener to whenever beam shape changes
                    BeamGeometryNode node = _geometry_graph.getNodeFromID(pair.Key) as BeamGeometryNode;
                    node.PropertyChanged += beam_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData).PropertyChanged += beam_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Adds ISerializable data to the serial hierarchical object element
        /// </summary>
        /// <param name="shObject"></param>
        /// <param name="shDoc"></param>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write("HasSupportElements");

            // Generator Version
            shObject.Write(GeneratorVersion.ToString());

            // The count of uids is written before the entries, and the reader sizes its dictionary
            // from it and loops exactly that many times.
            shObject.Write(_linerUID_To_linerElements.Count);

            foreach (KeyValuePair<string, IList<ILiningElement>> liner_elem_pair in _linerUID_To_linerElements)
            {
                string liner_uid = liner_elem_pair.Key;
                IList<ILiningElement> elements = liner_elem_pair.Value;

                shObject.Write(liner_uid);
                shObject.Write(elements.Count);

                // For each liner element
                foreach (ILiningElement lining_element in elements)
                {
                    // Write type of element
                    if (lining_element is LinerElement)
                    {
                        shObject.Write("LinerLayerElement");

                        // Write element data
                        lining_element.toSerialObject(shObject, shDoc);
                    }
                    else if (lining_element is LinerInterfaceElement)
                    {
                        shObject.Write("LinerInterfaceElement");

                        // Write element data
                        lining_element.toSerialObject(shObject, shDoc);
                    }
                }
            }

            // Now write bolt elements
            shObject.Write(_boltUID_To_boltElements.Count);

            foreach (KeyValuePair<string, IList<IBoltElement>> bolt_elem_pair in _boltUID_To_boltElements)
            {
                string bolt_uid = bolt_elem_pair.Key;
                IList<IBoltElement> elements = bolt_elem_pair.Value;

                shObject.Write(bolt_uid);
                shObject.Write(elements.Count);

                // For each bolt element
                foreach (IBoltElement bolt_element in elements)
                {
                    // Write type of element
                    if (bolt_element is BoltElement)
                    {
                        shObject.Write("BoltElement");
                        
                    }
                    else if (bolt_element is BoltInterfaceElement)
                    {
                        shObject.Write("BoltInterfaceElement");                      
                    }
                    else if (bolt_element is BoltCrossingElement)
                    {
                        shObject.Write("BoltCrossingElement");                     
                    }
                    else
                        continue;

                    bolt_element.toSerialObject(shObject, shDoc);
                }
            }

            // Now write PFP elements
            shObject.Write(_pfpUID_To_pfpElements.Count);

            foreach (KeyValuePair<string, IList<IPFPElement>> pfp_elem_pair in _pfpUID_To_pfpElements)
            {
                string pfp_uid = pfp_elem_pair.Key;
                IList<IPFPElement> elements = pfp_elem_pair.Value;

                shObject.Write(pfp_uid);
                shObject.Write(elements.Count);

                // For each PFP element
                foreach (IPFPElement pfp_element in elements)
                {
                    // Write type of element
                    if (pfp_element is PFPElement)
                    {
                        shObject.Write("PileForepoleElement");
                    }
                    else if (pfp_element is PFPInterfaceElement)
                    {
                        shObject.Write("PileForepoleInterfaceElement");
                    }
                    else if (pfp_element is PFPConnectionElement)
                    {
                        shObject.Write("PileForepoleConnectionElement");
                    }
                    else
                        continue;

                    // Write PFP data
                    pfp_element.toSerialObject(shObject, shDoc);
                }
            }

            // Now write beam elements
            shObject.Write(_beamUID_To_beamElements.Count);

            foreach (KeyValuePair<string, IList<BeamElement>> beam_elem_pair in _beamUID_To_beamElements)
            {
                string beam_uid = beam_elem_pair.Key;
                IList<BeamElement> elements = beam_elem_pair.Value;

                shObject.Write(beam_uid);
                shObject.Write(elements.Count);

                // For each beam element
                foreach (BeamElement beam_element in elements)
                {
                    // Write type of element
                    if (beam_element is BeamElement)
                    {
                        shObject.Write("BeamElement");

                        // Write element data
                        beam_element.toSerialObject(shObject, shDoc);
                    }
                }
            }

            // The tag is always written so the reader can tell whether interface data follows. The
            // reader compares against "IsInterfacable" exactly.
            shObject.Write((_interfaceJointer == null) ? "NoInterfaces" : "IsInterfacable");
            if (_interfaceJointer != null)
                _interfaceJointer.toSerialObject(shObject, shDoc);

            return shObject;
        }

        /// <summary>
        /// Initializes this from a serial hierarchical object.
        /// </summary>
        /// <param name="shObject"></param>
        /// <param name="shDoc"></param>
		public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The first string is the "HasSupportElements" name tag written by toSerialObject. It
            // is read only to advance the stream.
            shObject.ReadString(); // throw away name
            double stagedSolidVersion = shDoc.getVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL");

            // The generator version string exists only in files whose staged solid jointer version
            // is above 1.001; reading it from an older file would consume the next field (the
            // liner count) as a string and misalign every read after it.
            if (1.001 < stagedSolidVersion)
            {
                // The generator version is only stored after 1.001
                string genVersion = shObject.ReadString();
                // Version parsing needs a dotted numeric string such as "1.1"; a malformed string
                // throws and aborts loading.
                GeneratorVersion = new Version(genVersion);
            }
            else
            {
                // Otherwise we use the default (0,0,0,0) which will be overwritten in the Document constructor afterwards 
                // anyway
            }

            // Flags that are set during the deserialization for handling migrations that are conditionally performed
            bool needsLinerRegen = false;   // Indicates we need to regenerate the supports

            // Read in liner properties
            int linerPropCount = shObject.ReadInt32();
            // The dictionary is replaced, not cleared, so entries and listeners from before
            // loading are no longer tracked and cannot be detached through it.
            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>(linerPropCount);
            for (int i = 0; i < linerPropCount; ++i)
            {
                string geometryUID = shObject.ReadString();

                int nelems = shObject.ReadInt32();
                List<ILiningElement> elements = new List<ILiningElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = shObject.ReadString();

                    ILiningElement element = null;

                    // An unrecognised liner tag leaves element null and reads no data; the null is
                    // kept out of the list.
                    if (type == "LinerLayerElement")
                    {
                        element = new LinerElement(_staged_project);
                        element.fromSerialObject(shObject, shDoc);
                    }
                    else if (type == "LinerInterfaceElement")
                    {
                        element = new LinerInterfaceElement(_staged_project);
                        element.fromSerialObject(shObject, shDoc);
                    }

                    // Add to collection
                    if (element != null)
                    {
                        elements.Add(element);
                        // One incomplete liner element is enough to mark every liner for
                        // regeneration. The flag is checked first so IsComplete is not evaluated
                        // again once a migration is known to be needed.
                        if(needsLinerRegen == false && element.IsComplete() == false)
                        {
                            // An element was incomplete, and we now need to regenerate.
                            needsLinerRegen = true;
                        }
                    }
                }

                // Only add to liners that exist as load identifiers will change between versions
                if (_geometry_graph.hasNode(geometryUID))
                {
                    _linerUID_To_linerElements.Add(geometryUID, elements);

                    // Attach listener to whenever liner shape changes
                    if (_geometry_graph.getNodeFromID(geometryUID) is LinerGeometryNode node)
                    {
                        node.PropertyChanged += liner_PropertyChanged;
                        ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).PropertyChanged += liner_PropertyChanged;
                    }
                }
            }

            // Redo all liners if any of them needed migration
            if (needsLinerRegen)
            {
                // Regeneration covers every liner leaf in the model, not only the liners with
                // incomplete elements. Interface nodes are queued only for liners that have a
                // joint, because only those carry interface elements to rebuild.
                _regenLinerNodes = new HashSet<LinerGeometryNode>(_geometry_graph.getModelLeaves().OfType<LinerGeometryNode>());
                _regenInterfaceNodes = new HashSet<GeometryNode>(_geometry_graph.getModelLeaves().OfType<LinerGeometryNode>().Where( n=> n is LinerGeometryNode && n.HasJoint));
            }

            // Now we read in the bolts
            int boltPropCount = shObject.ReadInt32();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>(boltPropCount);
            for (int i = 0; i < boltPropCount; ++i)
            {
                string geometryUID = shObject.ReadString();

                int nelems = shObject.ReadInt32();
                List<IBoltElement> elements = new List<IBoltElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = shObject.ReadString();

                    IBoltElement element = null;

                    if (type == "BoltElement")
                    {
                        element = new BoltElement(_staged_project);
                    }
                    else if (type == "BoltInterfaceElement")
                    {
                        element = new BoltInterfaceElement(_staged_project);
                    }
                    else if (type == "BoltCrossingElement")
                    {
                        element = new BoltCrossingElement(_staged_project);
                    }
                    else
                        continue;

                    element.fromSerialObject(shObject, shDoc);
                    elements.Add(element);
                }

                // Only add to bolts that exist as load identifiers will change between versions
                if (_geometry_graph.hasNode(geometryUID))
                {
                    _boltUID_To_boltElements.Add(geometryUID, elements);

                    // Attach listener to whenever bolt shape changes
                    CAD3DNode node = _geometry_graph.getNodeFromID(geometryUID);
                    if (node != null)
                    {
                        node.PropertyChanged += bolt_PropertyChanged;
                        if (node is IBoltNode boltNode)
                        {
                            boltNode.BoltProperty.PropertyChanged += bolt_PropertyChanged;
                        }
                    }
                }
            }

            // Now we read in the PFPs
            int pfpPropCount = shObject.ReadInt32();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>(pfpPropCount);
            for (int i = 0; i < pfpPropCount; ++i)
            {
                string geometryUID = shObject.ReadString();

                int nelems = shObject.ReadInt32();
                List<IPFPElement> elements = new List<IPFPElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = shObject.ReadString();

                    IPFPElement element = null;

                    if (type == "PileForepoleElement")
                    {
                        element = new PFPElement(_staged_project);
                    }
                    else if (type == "PileForepoleInterfaceElement")
                    {
                        element = new PFPInterfaceElement(_staged_project);
                    }
                    else if (type == "PileForepoleConnectionElement")
                    {
                        element = new PFPConnectionElement(_staged_project);
                    }
                    else
                        continue;

                    element.fromSerialObject(shObject, shDoc);
                    elements.Add(element);
                }

                // Only add to pfp's that exist as load identifiers will change between versions
                if (_geometry_graph.hasNode(geometryUID))
                {
                    _pfpUID_To_pfpElements.Add(geometryUID, elements);

                    // Attach listener to whenever pfp shape changes
                    if (_geometry_graph.getNodeFromID(geometryUID) is PFPGeometryNode node)
                    {
                        node.PropertyChanged += pfp_PropertyChanged;
                        ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData).PropertyChanged += pfp_PropertyChanged;
                    }
                }
            }

            // Now we read in the beams
            int beamPropCount = shObject.ReadInt32();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>(beamPropCount);
            for (int i = 0; i < beamPropCount; ++i)
            {
                string geometryUID = shObject.ReadString();

                int nelems = shObject.ReadInt32();
                List<BeamElement> elements = new List<BeamElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = shObject.ReadString();

                    // The type tag is read only to advance the stream. Every beam entry is rebuilt
                    // as a BeamElement whatever the tag says.
                    BeamElement element = new BeamElement(_staged_project);


                    element.fromSerialObject(shObject, shDoc);
                    elements.Add(element);
                }

                // Unlike liners, bolts and piles and forepoles, beam entries are added even when
                // the uid is not in the graph. Only the listener attachment depends on finding a
                // BeamGeometryNode.
                _beamUID_To_beamElements.Add(geometryUID, elements);

                // Attach listener to whenever beam shape changes
                if (_geometry_graph.getNodeFromID(geometryUID) is BeamGeometryNode node)
                {
                    node.PropertyChanged += beam_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData).PropertyChanged += beam_PropertyChanged;
                }
            }

            // Now actually read in the interfaces
            if (shObject.ReadString() == "IsInterfacable")
                _interfaceJointer.fromSerialObject(shObject, shDoc);

            // Constructing the support accessors must always be performed after the interfaces are imported 
            // since the interfaces manipulate the support elements lists
            construct_support_accessors();
        }

        #region Migrations

        /// <summary>
        /// Log in the interface jointer
        /// </summary>
        public string Log
        {
            get
            {
                // Throws if there is no interface jointer. The constructor always creates one.
                return _interfaceJointer.Log;
            }
        }

        public void SetVersion(Version v)
        {
            GeneratorVersion = v;
        }

        /// <summary>
        /// Intitializes this from a serial hierarchical object.
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        /// <param name="version">Document version</param>
		public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            long checkpoint = reader.BaseStream.Position;
            // Legacy files may have no support section at all. The stream position is saved first
            // so the tag read can be undone and the caller can read the next section from the same
            // place.
            if (reader.ReadString() != "HasSupportElements")
            {
                // if liners doesn't exist, rewind and leave.
                reader.BaseStream.Position = checkpoint;
                return;
            }

            // Read in liner properties
            int linerPropCount = reader.ReadInt32();
            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>(linerPropCount);
            for (int i = 0; i < linerPropCount; ++i)
            {
                string geometryUID = reader.ReadString();

                int nelems = reader.ReadInt32();
                List<ILiningElement> elements = new List<ILiningElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = reader.ReadString();

                    ILiningElement element = null;

                    if (type == "LinerLayerElement")
                    {
                        element = new LinerElement(_staged_project);
                        element.fromSerialObject(reader, version, idToObjectMap);
                    }
                    else if (type == "LinerInterfaceElement")
                    {
                        element = new LinerInterfaceElement(_staged_project);
                        element.fromSerialObject(reader, version, idToObjectMap);
                    }

                    // Add to collection
                    elements.Add(element);
                }

                _linerUID_To_linerElements.Add(geometryUID, elements);

                // Attach listener to whenever liner shape changes
                if (_geometry_graph.getNodeFromID(geometryUID) is LinerGeometryNode node)
                {
                    node.PropertyChanged += liner_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).PropertyChanged += liner_PropertyChanged;
                }
            }

            // Now we read in the bolts         
            Dictionary<string, object> childPropCache = new Dictionary<string, object>(); // Keep track of the pre-referenced objects
            int boltPropCount = reader.ReadInt32();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>(boltPropCount);
            for (int i = 0; i < boltPropCount; ++i)
            {
                string geometryUID = reader.ReadString();

                int nelems = reader.ReadInt32();
                List<IBoltElement> elements = new List<IBoltElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = reader.ReadString();

                    IBoltElement element = null;

                    if (type == "BoltElement")
                    {
                        element = new BoltElement(_staged_project);
                    }
                    else if (type == "BoltInterfaceElement")
                    {
                        element = new BoltInterfaceElement(_staged_project);
                    }
                    else if (type == "BoltCrossingElement")
                    {
                        element = new BoltCrossingElement(_staged_project);
                    }
                    else
                        continue;

                    element.fromSerialObject(reader, version, childPropCache);

                    elements.Add(element);
                }

                _boltUID_To_boltElements.Add(geometryUID, elements);

                // Attach listener to whenever bolt shape changes
                CAD3DNode node = _geometry_graph.getNodeFromID(geometryUID);
                if (node != null)
                {
                    node.PropertyChanged += bolt_PropertyChanged;
                    if (node is IBoltNode boltNode)
                    {
                        boltNode.BoltProperty.PropertyChanged += bolt_PropertyChanged;
                    }
                }
            }

            // Now we read in the PFPs
            Dictionary<string, object> pfpElementPropCache = new Dictionary<string, object>();
            int pfpPropCount = reader.ReadInt32();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>(pfpPropCount);
            for (int i = 0; i < pfpPropCount; ++i)
            {
                string geometryUID = reader.ReadString();

                int nelems = reader.ReadInt32();
                List<IPFPElement> elements = new List<IPFPElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = reader.ReadString();

                    IPFPElement element = null;

                    if (type == "PileForepoleElement")
                    {
                        element = new PFPElement(_staged_project);
                    }
                    else if (type == "PileForepoleInterfaceElement")
                    {
                        element = new PFPInterfaceElement(_staged_project);
                    }
                    else if (type == "PileForepoleConnectionElement")
                    {
                        element = new PFPConnectionElement(_staged_project);
                    }
                    else
                        continue;

                    element.fromSerialObject(reader, version, pfpElementPropCache);
                    elements.Add(element);
                }

                _pfpUID_To_pfpElements.Add(geometryUID, elements);

                // Attach listener to whenever pfp shape changes
                if (_geometry_graph.getNodeFromID(geometryUID) is PFPGeometryNode node)
                {
                    node.PropertyChanged += pfp_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as PFPData).PropertyChanged += pfp_PropertyChanged;
                }
            }

            // Now we read in the beams        
            int beamPropCount = reader.ReadInt32();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>(beamPropCount);
            for (int i = 0; i < beamPropCount; ++i)
            {
                string geometryUID = reader.ReadString();

                int nelems = reader.ReadInt32();
                List<BeamElement> elements = new List<BeamElement>(nelems);
                string type;
                for (int j = 0; j < nelems; ++j)
                {
                    type = reader.ReadString();

                    BeamElement element = new BeamElement(_staged_project);


                    // Beams reuse the pile and forepole cache, so objects cached while reading
                    // pile and forepole elements are visible to beam elements.
                    element.fromSerialObject(reader, version, pfpElementPropCache);
                    elements.Add(element);
                }

                _beamUID_To_beamElements.Add(geometryUID, elements);

                // Attach listener to whenever beam shape changes
                if (_geometry_graph.getNodeFromID(geometryUID) is BeamGeometryNode node)
                {
                    node.PropertyChanged += beam_PropertyChanged;
                    ((node.ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData).PropertyChanged += beam_PropertyChanged;
                }
            }

            // Read in the interfaces when the document version stores them
            if (2.009 <= version)
                if (_interfaceJointer != null)
                    _interfaceJointer.fromSerialObject(reader, version, idToObjectMap);

            // Constructing the support accessors must always be performed after the interfaces are imported 
            // since the interfaces manipulate the support elements lists
            construct_support_accessors();
        }
        #endregion


        #region API
        /// <summary>
        /// Maps liner uids to corresponding liner elements
        /// </summary>
        public IReadOnlyDictionary<string, IList<ILiningElement>> LinerUID_To_LinerElements
        {
            get
            {
                // The read-only view only stops callers from changing which uids are mapped. The
                // element lists it returns are the live lists and can still be modified.
                return _linerUID_To_linerElements;
            }
        }

        /// <summary>
        /// Maps bolt uids to corresponding bolt elements
        /// </summary>
        public IReadOnlyDictionary<string, IList<IBoltElement>> BoltUID_To_BoltElements
        {
            get
            {
                return _boltUID_To_boltElements;
            }
        }

        /// <summary>
        /// Maps PFP uids to corresponding PFP elements
        /// </summary>
        public IReadOnlyDictionary<string, IList<IPFPElement>> PFPUID_To_PFPElements
        {
            get
            {
                return _pfpUID_To_pfpElements;
            }
        }
        
        /// <summary>
        /// Maps beam uids to corresponding beam elements
        /// </summary>
        public IReadOnlyDictionary<string, IList<BeamElement>> BeamUID_To_BeamElements
        {
            get
            {
                return _beamUID_To_beamElements;
            }
        }
        #endregion
    }
}
