using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dallatix.RTree;
using devDept.Eyeshot.Entities;
using JointNode = LORRAVIA.SolidElementJointer.JointNode;
using devDept.Geometry;
namespace LORRAVIA
{
    /// <summary>
    /// One instance serves one staged project, CAD graph, mesher and solid jointer for its whole
    /// life, and holds the only copy of the generated support elements. It implements
    /// ISerialHierarchicalConvertible so those elements are saved with the project and restored
    /// without regenerating them.
    /// </summary>
    public class SupportElementGenerator :  ISerialHierarchicalConvertible
    {
        #region Public

        /// <summary>
        /// Stores the shared collaborators, creates its own interface jointer and subscribes to
        /// graph-level events. All four element maps start empty, so no support element exists
        /// until ConstructSupportElements runs or one of the fromSerialObject overloads fills the
        /// maps.
        /// </summary>
        public SupportElementGenerator(IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, Mesher3D fem3D, StagedSolidJointer sJointer)
        {
            _staged_project = staged_proj;
            _geometry_graph = cad_geometry_graph;
            _m3D = fem3D;
            _solidJointer = sJointer;
            // The interface jointer is owned here and shares the staged project.
            // ConstructSupportElements and InitializeInterfaceNodes reset it, and liner
            // construction and numbering read from it.
            _interfaceJointer = new LinerInterfaceJointer(_staged_project);
            // Only the graph-wide events are hooked here. Handlers on individual support nodes and
            // their properties are added later, when a node first gets elements or when its entry
            // is loaded.
            _geometry_graph.GeometryNodesCollectionChanged += geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended += geometry_graph_PropertyChangedExtended;
            // The maps start with no entries, and the deserializers replace them with new
            // dictionaries. A reference taken earlier from one of the public read-only properties
            // then still points at the old dictionary.
            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>();
        }

        /// <summary>
        /// Removes every handler that the constructor, attach, the builders and the deserializers
        /// add: the two graph events, plus, for each UID still in the graph, the node's
        /// PropertyChanged and the PropertyChanged of the property applied by its parent operation.
        /// UIDs whose node has left the graph are skipped, since there is nothing left to unhook.
        /// The element maps themselves are kept, so a later attach can restore the same handlers.
        /// </summary>
        public void detach()
        {
            _geometry_graph.GeometryNodesCollectionChanged -= geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended -= geometry_graph_PropertyChangedExtended;
            // The map keys are the only record of which nodes were hooked, so the unhooking
            // follows the maps rather than the graph's leaves.
            foreach (var prev in _linerUID_To_linerElements)
            {
                if (_geometry_graph.hasNode(prev.Key))
                {
                    // The casts assume that each key in this map belongs to a LinerGeometryNode
                    // whose parent is a PropertyApplicatorNode, which is how
                    // constructLinerElements and the readers fill the map.
                    var lnr = _geometry_graph.getNodeFromID(prev.Key) as LinerGeometryNode;
                    lnr.PropertyChanged -= liner_PropertyChanged;
                    (lnr.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= liner_PropertyChanged;
                }
            }

            foreach (var prev in _boltUID_To_boltElements)
            {
                if (_geometry_graph.hasNode(prev.Key))
                {
                    var bolt = _geometry_graph.getNodeFromID(prev.Key) as BoltGeometryNode;
                    bolt.PropertyChanged -= bolt_PropertyChanged;
                    (bolt.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= bolt_PropertyChanged;
                }
            }
            foreach( var prev in _pfpUID_To_pfpElements)
            {
                if(_geometry_graph.hasNode(prev.Key))
                {
                    var pile = _geometry_graph.getNodeFromID(prev.Key) as PFPGeometryNode;
                    pile.PropertyChanged -= pfp_PropertyChanged;
                    (pile.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= pfp_PropertyChanged;
                }
            }

          


            foreach (var prev in _beamUID_To_beamElements)
            {
               
                if (_geometry_graph.hasNode(prev.Key))
                {
                    var beam = _geometry_graph.getNodeFromID(prev.Key) as BeamGeometryNode;
                    beam.PropertyChanged -= beam_PropertyChanged;
                    (beam.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= beam_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Mirror of detach: it hooks the graph events and every per-node and per-property handler
        /// for UIDs still in the graph. Calling it twice without a detach in between subscribes
        /// each handler twice, and each event then queues the same node twice. The HashSet queues
        /// absorb the duplicate, but the handlers still run twice.
        /// </summary>
        public void attach()
        {
            _geometry_graph.GeometryNodesCollectionChanged += geometryNodes_CollectionChanged;
            _geometry_graph.PropertyChangedExtended += geometry_graph_PropertyChangedExtended;
            foreach (var prev in _linerUID_To_linerElements)
            {
                if (_geometry_graph.hasNode(prev.Key))
                {
                    var lnr = _geometry_graph.getNodeFromID(prev.Key) as LinerGeometryNode;
                    lnr.PropertyChanged += liner_PropertyChanged;
                    (lnr.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += liner_PropertyChanged;
                }
            }

            foreach (var prev in _boltUID_To_boltElements)
            {
                if (_geometry_graph.hasNode(prev.Key))
                {
                    var bolt = _geometry_graph.getNodeFromID(prev.Key) as BoltGeometryNode;
                    bolt.PropertyChanged += bolt_PropertyChanged;
                    (bolt.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += bolt_PropertyChanged;
                }
            }

            foreach (var prev in _pfpUID_To_pfpElements)
            {
                if (_geometry_graph.hasNode(prev.Key))
                {
                    var pile = _geometry_graph.getNodeFromID(prev.Key) as PFPGeometryNode;
                    pile.PropertyChanged += pfp_PropertyChanged;
                    (pile.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += pfp_PropertyChanged;
                }
            }


            foreach (var prev in _beamUID_To_beamElements)
            {

                if (_geometry_graph.hasNode(prev.Key))
                {
                    var beam = _geometry_graph.getNodeFromID(prev.Key) as BeamGeometryNode;
                    beam.PropertyChanged += beam_PropertyChanged;
                    (beam.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += beam_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Writes a header tag, then four sections in fixed order: liners, bolts, PFP, beams. Each
        /// section is a UID count, then for each UID the UID, its element count and, for each
        /// element, a type tag followed by that element's own data. A flag string and, if set, the
        /// interface jointer data come last. Example: one liner with two layer elements writes
        /// "HasSupportElements", 1, uid, 2, "LinerLayerElement", data, "LinerLayerElement", data.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The binary reader checks this tag and rewinds when it is absent. The hierarchical
            // reader consumes it without checking.
            shObject.Write("HasSupportElements");
            shObject.Write(_linerUID_To_linerElements.Count);
            foreach (var lning in _linerUID_To_linerElements)
            {
                var lnrUID = lning.Key;
                var lnrElements = lning.Value;
                shObject.Write(lnrUID);
                // Both readers size their element loops from this count and read exactly one type
                // tag per element.
                shObject.Write(lnrElements.Count);
                foreach (var elem in lnrElements)
                {
                    // The tag written here is the string the readers match to choose the concrete
                    // class to construct, so renaming a tag breaks loading of saved files.
                    if (elem is LinerElement)
                    {
                        shObject.Write("LinerLayerElement");
                        elem.toSerialObject(shObject, shDoc);
                    }
                    else if (elem is LinerInterfaceElement)
                    {
                        shObject.Write("LinerInterfaceElement");
                        elem.toSerialObject(shObject, shDoc);
                    }
                }
            }

            // Bolt elements are tagged by their concrete class. Other IBoltElement classes get no
            // tag and no data.
            shObject.Write(_boltUID_To_boltElements.Count);
            foreach (var bolting in _boltUID_To_boltElements)
            {
                var boltUID = bolting.Key;
                var boltElements = bolting.Value;
                shObject.Write(boltUID);
                shObject.Write(boltElements.Count);
                foreach (var elem in boltElements)
                {
                    if (elem is BoltElement)
                    {
                        shObject.Write("BoltElement");
                    }
                    else if (elem is BoltInterfaceElement)
                    {
                        shObject.Write("BoltInterfaceElement");
                    }
                    else if (elem is BoltCrossingElement)
                    {
                        shObject.Write("BoltCrossingElement");
                    }
                    else
                    {
                        // An element of any other class is passed over without writing anything.
                        continue;
                    }
                    elem.toSerialObject(shObject, shDoc);
                }
            }
            // PFP elements use the pile/forepole tag strings, which both readers match exactly.
            shObject.Write(_pfpUID_To_pfpElements.Count);
            foreach( var piling in _pfpUID_To_pfpElements)
            {
                var pileUID = piling.Key;
                var pileElements = piling.Value;
                shObject.Write(pileUID);
                shObject.Write(pileElements.Count);
                foreach (var elem in pileElements)
                {
                    if(elem is PFPElement)
                    {
                        shObject.Write("PileForepoleElement");
                    }
                    else if( elem is PFPInterfaceElement)
                    {
                        shObject.Write("PileForepoleInterfaceElement");
                    }
                    else if( elem is PFPConnectionElement)
                    {

                        shObject.Write("PileForepoleConnectionElement");
                    }
                    else
                    {
                        continue;
                    }
                    elem.toSerialObject(shObject, shDoc);
                }
            }
            // Beam lists hold only BeamElement, so the single tag identifies the entry and the
            // reader always constructs a BeamElement.
            shObject.Write(_beamUID_To_beamElements.Count);
            foreach(var beaming in _beamUID_To_beamElements)
            {
                var beamUID = beaming.Key;
                var beam_elements = beaming.Value;
                shObject.Write(beamUID);
                shObject.Write(beam_elements.Count);
                foreach(var elem in beam_elements)
                {
                    // Null entries are passed over; only non-null beams are tagged and written.
                    if( elem != null)
                    {
                        shObject.Write("BeamElement");
                        elem.toSerialObject(shObject, shDoc);
                    }
                    
                }

            }
            // The flag lets the hierarchical reader decide whether jointer data follows without
            // relying on version numbers.
            shObject.Write((_interfaceJointer == null) ? "NoInterfaces" : "IsInterfacable");
            if (_interfaceJointer != null)
            {
                _interfaceJointer.toSerialObject(shObject, shDoc);
            }

            return shObject;
        }

        /// <summary>
        /// Rebuilds all four maps from the layout toSerialObject writes, replacing the previous
        /// maps. For liners, bolts and PFP supports, entries whose UID is no longer a graph node
        /// are still read in full, which keeps the stream aligned, but are then dropped. Kept
        /// entries get their property-change handlers hooked. If any loaded liner element reports
        /// itself incomplete, every liner leaf is queued for regeneration. The method ends by
        /// rebuilding the face lookup, so liner numbering and connection searches see the loaded
        /// liners.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Consumes the header tag without checking it; this overload expects a stream written
            // by toSerialObject.
            shObject.ReadString();
            // Turns true at the first incomplete liner element and stays true for the rest of the
            // read; the check is skipped once it is set.
            var needFullTriangulation = false;
            var linerCount = shObject.ReadInt32();
            // A new dictionary replaces the old one instead of clearing it, so earlier references
            // keep the previous contents.
            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>(linerCount);
            for (int i = 0; i < linerCount; i++)
            {
                var lnrUID = shObject.ReadString();
                var linerElementCount = shObject.ReadInt32();
                var lnrElements = new List<ILiningElement>(linerElementCount);
                for (int j = 0; j < linerElementCount; j++)
                {
                    var typeName = shObject.ReadString();
                    // Only the two known liner tags create an element. Each element reads its own
                    // data right after its tag, as toSerialObject wrote it.
                    ILiningElement lnrElem = null;
                    if (typeName == "LinerLayerElement")
                    {
                        lnrElem = new LinerElement(_staged_project);
                        lnrElem.fromSerialObject(shObject, shDoc);
                    }
                    else if (typeName == "LinerInterfaceElement")
                    {
                        lnrElem = new LinerInterfaceElement(_staged_project);
                        lnrElem.fromSerialObject(shObject, shDoc);
                    }
                    lnrElements.Add(lnrElem);
                    // IsComplete is asked of every loaded liner element until one fails; one
                    // incomplete element is enough to force a full liner rebuild on the next
                    // construction.
                    if (!needFullTriangulation && !lnrElem.IsComplete())
                    {
                        needFullTriangulation = true;
                    }
                }
                // The elements for this UID are already read, so dropping a UID whose node is gone
                // still leaves the reader at the start of the next entry.
                if (_geometry_graph.hasNode(lnrUID))
                {
                    _linerUID_To_linerElements.Add(lnrUID, lnrElements);
                    var lnr = _geometry_graph.getNodeFromID(lnrUID) as LinerGeometryNode;
                    // The cast yields null for a node of another type. That UID still keeps its
                    // elements, but it gets no handlers.
                    if (lnr != null)
                    {
                        lnr.PropertyChanged += liner_PropertyChanged;
                        (lnr.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += liner_PropertyChanged;
                    }
                }
            }
            if (needFullTriangulation)
            {
                // Queues every liner leaf, and separately every liner with a joint, so the next
                // ConstructSupportElements rebuilds them from the mesh instead of using partial
                // data. A non-empty _regenInterfaceNodes also makes RegenAllJointing true.
                _regenLinerNodes = new HashSet<LinerGeometryNode>(_geometry_graph.getLeaves(false).OfType<LinerGeometryNode>());
                _regenInterfaceNodes = new HashSet<GeometryNode>(_geometry_graph.getLeaves(false).OfType<LinerGeometryNode>().Where(n => (n != null) && n.HasJoint));
            }
            var boltCount = shObject.ReadInt32();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>(boltCount);
            for (int k = 0; k < boltCount; k++)
            {
                var boltUID = shObject.ReadString();
                var boltElementCount = shObject.ReadInt32();
                var boltElements = new List<IBoltElement>(boltElementCount);
                for (int l = 0; l < boltElementCount; l++)
                {

                    var typeName = shObject.ReadString();
                    IBoltElement bElem = null;
                    if (typeName == "BoltElement")
                    {
                        bElem = new BoltElement(_staged_project);
                    }
                    else if (typeName == "BoltInterfaceElement")
                    {
                        bElem = new BoltInterfaceElement(_staged_project);
                    }
                    else if (typeName == "BoltCrossingElement")
                    {
                        bElem = new BoltCrossingElement(_staged_project);
                    }
                    else
                    {
                        // An unrecognised tag reads no element data and adds nothing; the loop
                        // moves on to the next tag.
                        continue;
                    }

                    // Each bolt element reads its own fields right after its tag, in the order the
                    // writer produced them.
                    bElem.fromSerialObject(shObject, shDoc);
                    boltElements.Add(bElem);
                   
                   
                }
                if (_geometry_graph.hasNode(boltUID))
                {
                    _boltUID_To_boltElements.Add(boltUID, boltElements);
                    var bgn = _geometry_graph.getNodeFromID(boltUID) as BoltGeometryNode;
                    if (bgn != null)
                    {
                        bgn.PropertyChanged += bolt_PropertyChanged;
                        (bgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += bolt_PropertyChanged;
                    }
                }
            }
            // PFP supports follow the same pattern as bolts: tag, construct, read, and keep only
            // UIDs still in the graph.
            var pileCount = shObject.ReadInt32();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>(pileCount);
            for(int l = 0; l < pileCount; l++)
            {

                var pileUID = shObject.ReadString();
                var pileElementCount = shObject.ReadInt32();
                var pileElements = new List<IPFPElement>(pileElementCount);
                for(int m = 0; m < pileElementCount; m++)
                {

                    var typeName = shObject.ReadString();
                    IPFPElement pElem = null;
                    if (typeName == "PileForepoleElement")
                    {
                        pElem = new PFPElement(_staged_project);
                    }
                    else if (typeName == "PileForepoleInterfaceElement")
                    {
                        pElem = new PFPInterfaceElement(_staged_project);
                    }
                    else if (typeName == "PileForepoleConnectionElement")
                    {
                        pElem = new PFPConnectionElement(_staged_project);
                    }
                    else
                    {
                        continue;
                    }

                    pElem.fromSerialObject(shObject, shDoc);
                    pileElements.Add(pElem);

                  

                }
                if (_geometry_graph.hasNode(pileUID))
                {
                    _pfpUID_To_pfpElements.Add(pileUID, pileElements);
                    var pgn = _geometry_graph.getNodeFromID(pileUID) as PFPGeometryNode;
                    if( pgn != null)
                    {
                        pgn.PropertyChanged += pfp_PropertyChanged;
                        (pgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += pfp_PropertyChanged;
                    }
                }

            }
            // The beam section follows the PFP section directly; its count gives the number of
            // beam UIDs.
            var numBeamingNodes = shObject.ReadInt32();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>(numBeamingNodes);
            for (int i = 0; i < numBeamingNodes; i++)
            {
                var beamUID = shObject.ReadString();
                var beamElementCount = shObject.ReadInt32();
                var beam_elements = new List<BeamElement>(beamElementCount);
                for (int l = 0; l < beamElementCount; l++)
                {
                   
                    // The tag is read only to move past it; every entry is built as a BeamElement.
                    var typeName = shObject.ReadString();
                    BeamElement bElem = new BeamElement(_staged_project);
                    bElem.fromSerialObject(shObject, shDoc);
                    beam_elements.Add(bElem);


                }

                // Here the UID is added without a hasNode check. Handlers are hooked only when the
                // UID resolves to a BeamGeometryNode.
                _beamUID_To_beamElements.Add(beamUID, beam_elements);
                var bgn = _geometry_graph.getNodeFromID(beamUID) as BeamGeometryNode;
                if (bgn != null)
                {
                    bgn.PropertyChanged += beam_PropertyChanged;
                    (bgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += beam_PropertyChanged;
                }
            }

          

            // Jointer data is read only when the writer recorded that an interface jointer
            // existed.
            var interfaceFlag = shObject.ReadString();
            if (interfaceFlag == "IsInterfacable")
            {
                _interfaceJointer.fromSerialObject(shObject, shDoc);
            }
            // Rebuilds _face_to_linerElement from the liners just loaded; GetLinerElementNumber
            // and the connection searches read only that lookup.
            construct_support_accessors();
        }

        /// <summary>
        /// Passes through the interface jointer's log text.
        /// </summary>
        public string Log
        {
            get
            {
                return _interfaceJointer.Log;
            }
        }

        /// <summary>
        /// Reads the raw binary layout. If the first string is not the header tag, the stream
        /// position is restored and the maps are left unchanged, so the caller can go on reading
        /// what follows. Unlike the hierarchical reader, every UID is kept whether or not its node
        /// is still in the graph, and no completeness check queues regeneration. Interface jointer
        /// data is read only for version 2.009 or later.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Saved so that a stream without support data can be rewound to exactly where it was.
            var stream_pos = reader.BaseStream.Position;
            var header = reader.ReadString();
            if (header != "HasSupportElements")
            {
                // Rewinding leaves the tag string unread, so the caller reads the next item from
                // the same position it would have used without this call.
                reader.BaseStream.Position = stream_pos;
                return;     // Remain an empty support element generator
            }
            // After the header, the layout matches toSerialObject: count, then UID, element count
            // and tagged elements for each entry.
            var linerCount = reader.ReadInt32();
            _linerUID_To_linerElements = new Dictionary<string, IList<ILiningElement>>(linerCount);
            Dictionary<string, object> state;
            for (int i = 0; i < linerCount; i++)
            {
                var lnrUID = reader.ReadString();
                var linerElementCount = reader.ReadInt32();
                var lnrElements = new List<ILiningElement>(linerElementCount);
                for (int j = 0; j < linerElementCount; j++)
                {
                   
                    var typeName = reader.ReadString();
                    ILiningElement lnrElem = null;
                    if (typeName == "LinerLayerElement")
                    {
                        lnrElem = new LinerElement(_staged_project);
                        lnrElem.fromSerialObject(reader, version, idToObjectMap);
                    }
                    else if (typeName == "LinerInterfaceElement")
                    {
                        lnrElem = new LinerInterfaceElement(_staged_project);
                        lnrElem.fromSerialObject(reader, version, idToObjectMap);
                    }
                    // Every read slot adds an entry, including the null left by an unknown tag.
                    lnrElements.Add(lnrElem);
                }


                // Added without checking hasNode, so a UID whose node is gone still gets an entry,
                // with no handlers.
                _linerUID_To_linerElements.Add(lnrUID, lnrElements);
                var lnr = _geometry_graph.getNodeFromID(lnrUID) as LinerGeometryNode;
                if (lnr != null)
                {
                    lnr.PropertyChanged += liner_PropertyChanged;
                    (lnr.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += liner_PropertyChanged;
                }
               
            }
            // Bolt elements are read against a new, empty state dictionary instead of
            // idToObjectMap.
            state = new Dictionary<string, object>();
            var boltCount = reader.ReadInt32();
            _boltUID_To_boltElements = new Dictionary<string, IList<IBoltElement>>(boltCount);
            for (int k = 0; k < boltCount; k++)
            {
                var boltUID = reader.ReadString();
                var boltElementCount = reader.ReadInt32();
                var boltElements = new List<IBoltElement>(boltElementCount);
                for (int l = 0; l < boltElementCount; l++)
                {
                   

                    var typeName = reader.ReadString();
                    IBoltElement bElem = null;
                    if (typeName == "BoltElement")
                    {
                        bElem = new BoltElement(_staged_project);
                    }
                    else if (typeName == "BoltInterfaceElement")
                    {
                        bElem = new BoltInterfaceElement(_staged_project);
                    }
                    else if (typeName == "BoltCrossingElement")
                    {
                        bElem = new BoltCrossingElement(_staged_project);
                    }
                    else
                    {
                        continue;
                    }

                    // Each bolt element reads its fields with the version and the state dictionary
                    // created just before the bolt section.
                    bElem.fromSerialObject(reader, version, state);
                    boltElements.Add(bElem);
                }


                _boltUID_To_boltElements.Add(boltUID, boltElements);
                var bgn = _geometry_graph.getNodeFromID(boltUID) as BoltGeometryNode;
                if (bgn != null)
                {
                    bgn.PropertyChanged += bolt_PropertyChanged;
                    (bgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += bolt_PropertyChanged;
                }
               
            }
            // PFP elements get another new state dictionary, and the beam section below reuses
            // this same one.
            state = new Dictionary<string, object>();
            var pileCount = reader.ReadInt32();
            _pfpUID_To_pfpElements = new Dictionary<string, IList<IPFPElement>>(pileCount);
            for(int l = 0; l < pileCount; l++)
            {
                var pileUID = reader.ReadString();

                var pileElementCount = reader.ReadInt32();
                var pileElements = new List<IPFPElement>(pileElementCount);
                for(int m = 0; m < pileElementCount; m++)
                {
                   
                    var typeName = reader.ReadString();
                    IPFPElement pElem = null;
                    if( typeName == "PileForepoleElement")
                    {
                        pElem = new PFPElement(_staged_project);
                    }
                    else if( typeName == "PileForepoleInterfaceElement")
                    {
                        pElem = new PFPInterfaceElement(_staged_project);
                    }
                    else if( typeName == "PileForepoleConnectionElement")
                    {
                        pElem = new PFPConnectionElement(_staged_project);
                    }
                    else
                    {
                        continue;
                    }

                    pElem.fromSerialObject(reader, version, state);
                    pileElements.Add(pElem);
                  
                }

                _pfpUID_To_pfpElements.Add(pileUID, pileElements);
                var pgn = _geometry_graph.getNodeFromID(pileUID) as PFPGeometryNode;
                if( pgn != null)
                {
                    pgn.PropertyChanged += pfp_PropertyChanged;
                    (pgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += pfp_PropertyChanged;
                }
            }
            // The beam section follows the PFP section directly, with the same count, UID and
            // tagged-element layout.
            var numBeamingNodes = reader.ReadInt32();
            _beamUID_To_beamElements = new Dictionary<string, IList<BeamElement>>(numBeamingNodes);
            for (int i = 0; i < numBeamingNodes; i++)
            {
                var beamUID = reader.ReadString();
                var beamElementCount = reader.ReadInt32();
                var beam_elements = new List<BeamElement>(beamElementCount);
                for (int l = 0; l < beamElementCount; l++)
                {

                    var typeName = reader.ReadString();
                    BeamElement bElem = new BeamElement(_staged_project);
                    // Reads with the PFP section's state dictionary, since no new one is created
                    // for beams.
                    bElem.fromSerialObject(reader, version, state);
                    beam_elements.Add(bElem);


                }

                _beamUID_To_beamElements.Add(beamUID, beam_elements);
                var bgn = _geometry_graph.getNodeFromID(beamUID) as BeamGeometryNode;
                if (bgn != null)
                {
                    bgn.PropertyChanged += beam_PropertyChanged;
                    (bgn.ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged += beam_PropertyChanged;
                }


            }

            // Streams older than version 2.009 carry no jointer data, so the jointer keeps its
            // current state for them.
            if (2.009 <= version && _interfaceJointer != null)
            {
                _interfaceJointer.fromSerialObject(reader, version, idToObjectMap);
            }
            // As in the other reader, the face lookup is rebuilt last so it reflects the loaded
            // liners.
            construct_support_accessors();
        }

        /// <summary>
        /// Returns the live dictionary as a read-only view, not a copy. Later changes made by the
        /// builders show through, but a deserialization replaces the field, and a view taken before
        /// that keeps showing the old dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, IList<ILiningElement>> LinerUID_To_LinerElements
        {
            get
            {
                return _linerUID_To_linerElements;
            }
        }

        /// <summary>
        /// Live view of bolt elements for each bolt UID, in the order the builders append them:
        /// bodies, then interfaces, then crossings.
        /// </summary>
        public IReadOnlyDictionary<string, IList<IBoltElement>> BoltUID_To_BoltElements
        {
            get
            {
                return _boltUID_To_boltElements;
            }
        }

        /// <summary>
        /// Live view of PFP elements for each node UID. update_pile_connectivity regroups each list
        /// by pID.
        /// </summary>
        public IReadOnlyDictionary<string, IList<IPFPElement>> PFPUID_To_PFPElements
        {
            get
            {
                return _pfpUID_To_pfpElements;
            }
        }

        /// <summary>
        /// Live view of beam elements for each beam UID.
        /// </summary>
        public IReadOnlyDictionary<string, IList<BeamElement>> BeamUID_To_BeamElements
        {
            get
            {
                return _beamUID_To_beamElements;
            }
        }



        // Nodes are indexed 0..... However, we want ELEMENT ids to start after the majority of the
        // mesher ids
        public int NumberInterfaceNodesAndElements(LinerGeometryNode lnr, LiningData liner_prop, int layer_i, Stage s, int nID_begin)
        {
            // Numbers this liner's interface nodes for one layer and stage through the interface
            // jointer, starting at nID_begin, and returns the next free ID. A liner with no
            // elements, or whose property has no interface, returns nID_begin unchanged. It then
            // rewrites nIDs on every element of that layer installed exactly at stage s, mapping
            // each internal node to the node the solver uses: mesher nodes as they are, solid
            // joint nodes, interface joint nodes, or nothing.
            var nID = nID_begin;
            var lnr_uid = lnr.UID;
            if (!_linerUID_To_linerElements.ContainsKey(lnr_uid) || !liner_prop.HasInterface)
            {
                return nID;
            }
            // Only the jointer assigns new IDs; the loop below only remaps element connectivity
            // and does not change nID.
            nID = _interfaceJointer.NumberInterfaceNodes(lnr_uid, layer_i, s, nID);

            // Elements don't need to be numbered, but their connectivity does.
            // Numbering Interface Nodes does not include the addition of elements in support of those nodes.

            var install_stage = (lnr.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
            // The parent operation's install and removal stages limit which interface layer counts
            // as the last active one at stage s.
            var remove_stage = (lnr.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
            // last_active_if_layer is compared with layer_i below to decide whether a node now
            // belongs to the solid side.
            var last_active_if_layer = liner_prop.GetLastActiveInterfaceLayer(s, install_stage, remove_stage);
            foreach (var e in _linerUID_To_linerElements[lnr_uid])
            {
                // Elements of other layers, or installed at another stage, keep their current
                // nIDs; each stage's call updates only its own elements.
                if ((e.layer != layer_i) || (e.install_stage != s))
                {
                    continue;
                }
                // Interface elements list their begin face followed by their end face. With 6
                // internal IDs, indices 0 to 2 are the begin face and 3 to 5 the end face, and
                // whhalf is 3. For liner layer elements, whalf only feeds the tests below, which
                // apply to interface elements.
                var whalf = e.nIDs_internal.Count / 2;
                // Mesher node count at call time. Internal IDs at or above it were not made by the
                // mesher.
                var liner_mesh_nodes_n = _m3D.Nodes.Count;

                var nodes = new List<int>();
                for (int j = 0; j < e.nIDs_internal.Count; j++)
                {
                    // nIDs_internal keeps the construction-time IDs, so repeated numbering passes
                    // always start from the same input.
                    var internal_nID = e.nIDs_internal[j];

                    // Nodes from the Mesher3D should remain intact.
                    if (_m3D.IsMeshNode(internal_nID))
                    {
                        nodes.Add(internal_nID);
                        continue;
                    }

                    // A liner layer on the solid and beyond the last active interface maps onto
                    // solid nodes. Example: last active interface layer 1, layer_i 2, isOnSolid
                    // true gives true.
                    bool isAfter_Deactivation_or_EndAttachment = ((e is LinerElement) &&
                                                                  (last_active_if_layer < layer_i) &&
                                                                  (e as LinerElement).isOnSolid);
                    // The end face (second half) of the last active interface also maps onto solid
                    // nodes when the element is flagged as an end interface.
                    bool isLast_Active_Interface_And_EndAttachment = ((e is LinerInterfaceElement) &&
                                                                       (layer_i == last_active_if_layer) &&
                                                                       (j >= whalf) &&
                                                                       (e as LinerInterfaceElement).isEndInterface);

                    // Interface-element nodes outside the mesher range were created for interfaces
                    // and must be resolved through the interface jointer.
                    bool isFloatingInterfaceNode = ((e is LinerInterfaceElement) && (internal_nID >= liner_mesh_nodes_n));

                    // -1 means nothing is added for this position.
                    var nID_to_add = -1;
                    if (isAfter_Deactivation_or_EndAttachment || isLast_Active_Interface_And_EndAttachment)
                    {
                        // Liner is now the face of a solid element. 
                        nID_to_add = (_solidJointer.Mesher.IsMeshNode(internal_nID)) ?
                            _solidJointer.GetActiveJointNode(lnr_uid, e.nIDs_internal[j], s) :
                            internal_nID;
                        // The solid joint ID is replaced by its global joint ID when the interface
                        // jointer's local map knows it. Otherwise the value from the step above is
                        // kept.
                        if ((_interfaceJointer.LocalJID2SolidJointNode != null) &&
                        _interfaceJointer.LocalJID2SolidJointNode.TryGetValue(nID_to_add, out var solid_j))
                        {
                            nID_to_add = solid_j.GlobalJID;
                        }
                    }
                    else
                    {
                        // A null jointNode after the lookups below means the node is still
                        // unjointed.
                        JointNode jNode = null;
                        if (isFloatingInterfaceNode)
                        {
                            if (j < whalf)
                            {
                                // The nID is from the 'begin' face (which should have been jointed by the last active interface layer).
                                var last_layer = _interfaceJointer.GetPreviousInterfaceLayer(lnr_uid, layer_i);
                                // The previous interface layer's joint nodes are looked up with
                                // the current stage.
                                jNode = _interfaceJointer.GetActiveJointNode(lnr_uid, last_layer, internal_nID, s);
                            }
                            else
                            {
                                // The nID is from the 'end' face.
                                jNode = _interfaceJointer.GetActiveJointNode(lnr_uid, layer_i, internal_nID, s);
                            }
                        }
                        else
                        {
                            // Finds the nearest interface layer before layer_i; an interface
                            // element uses its own layer instead.
                            _interfaceJointer.IsAfterInterface(lnr_uid, layer_i, s, out var nearest_before_if_layer);
                            nearest_before_if_layer = (e is LinerInterfaceElement) ? layer_i : nearest_before_if_layer;
                            // Without an interface at that layer, no joint node is looked up and
                            // the node stays as it is below.
                            if (liner_prop.IsInterface(nearest_before_if_layer))
                            {
                                jNode = _interfaceJointer.GetActiveJointNode(lnr_uid, nearest_before_if_layer, internal_nID, s);
                            }
                            
                        }
                        if (jNode == null)
                        {
                            // Means that the node is floating--not yet involved in jointing with a solid element.
                            nodes.Add(internal_nID);
                            continue;
                        }
                        // Joint nodes with negative IDs or IDs inside the mesher range add nothing
                        // for this position.
                        if ((jNode.nID < 0) || (jNode.nID < _m3D.Nodes.Count()))
                        {
                            // means that the jointing node doesn't require the creation of an interface node.
                            continue;
                        }
                        // Otherwise the interface joint node's ID replaces the internal one.
                        nID_to_add = jNode.nID;
                    }
                    if (nID_to_add != -1)
                    {
                        nodes.Add(nID_to_add);
                    }
                }

                // Do an update.
                e.nIDs = new List<int>(nodes);

            }
            // The returned value comes only from the jointer's numbering above; the remapping loop
            // does not advance it.
            return nID;
        }

        /// <summary>
        /// Pass-through to the interface jointer: the joint nodes it created for this liner, layer
        /// and stage.
        /// </summary>
        public IReadOnlyList<JointNode> GetNewInterfaceNodes(string lnr_uid, int layer_i, Stage s)
        {
            return _interfaceJointer.GetNewInterfaceNodes(lnr_uid, layer_i, s);
        }

        /// <summary>
        /// Pass-through to the interface jointer's list of added interface nodes.
        /// </summary>
        public IReadOnlyList<JointNode> GetAddedInterfaceNodes()
        {
            return _interfaceJointer.GetAddedInterfaceNodes();
        }

        /// <summary>
        /// True when a jointing reset is pending or any of the four regen sets holds a node.
        /// Callers can use it to decide whether ConstructSupportElements has work to do.
        /// </summary>
        public bool RegenSupportElements
        {
            get
            {
                // Evaluating RegenAllJointing queries the graph each time, so this property is not
                // a plain flag read.
                return RegenAllJointing ||
                    _regenLinerNodes.Any() || _regenBoltNodes.Any() ||
                    _regenPFPNodes.Any() || _regenBeamNodes.Any();
            }
        }
        

        /// <summary>
        /// Queues every support leaf of each kind and every jointed liner, and sets
        /// _regenAllSupports. ConstructSupportElements then skips update_connectivity unless some
        /// liner was queued, which happens here whenever the graph has at least one liner leaf.
        /// </summary>
        public void SetRegenAllSupports()
        {
            // A little overkill here, even if we set RegenAllJointing to true...
            _regenInterfaceNodes = new HashSet<GeometryNode>(_geometry_graph.getLeaves(false).OfType<LinerGeometryNode>().Where(n => (n != null) && n.HasJoint));
            // The sets are replaced rather than added to, so nodes already queued but no longer
            // leaves drop out of the queue.
            _regenLinerNodes = new HashSet<LinerGeometryNode>(_geometry_graph.getLeaves(false).OfType<LinerGeometryNode>());
            _regenBoltNodes = new HashSet<BoltGeometryNode>(_geometry_graph.getLeaves(false).OfType<BoltGeometryNode>());
            _regenPFPNodes = new HashSet<PFPGeometryNode>(_geometry_graph.getLeaves(false).OfType<PFPGeometryNode>().ToList());
            _regenBeamNodes = new HashSet<BeamGeometryNode>(_geometry_graph.getLeaves(false).OfType<BeamGeometryNode>().ToList());
            // Read once by the next ConstructSupportElements and reset at its end.
            _regenAllSupports = true;
        }

        /// <summary>
        /// Parsed as (any strictly jointable node AND NOT PatchFix_SupportElementsUpToDate) OR
        /// pending interface nodes. While jointable nodes exist, it stays true until a caller sets
        /// the PatchFix flag; otherwise it is true only while _regenInterfaceNodes is non-empty.
        /// </summary>
        public bool RegenAllJointing
        {
            get
            {
                // _regenInterfaceNodes is cleared by ConstructSupportElements, so the second half
                // turns false after each construction unless events queue more.
                return _geometry_graph.AnyIStrictlyJointableNode() && !PatchFix_SupportElementsUpToDate ||
                    (_regenInterfaceNodes != null && _regenInterfaceNodes.Any());
            }
        }

        /// <summary>
        /// When set, the next ConstructSupportElements joints the solid mesh first and then clears
        /// this flag, so each request runs solid jointing once.
        /// </summary>
        public bool AllowJointingMesh { get; set; }
        /// <summary>
        /// Set by callers only. While it is false and jointable nodes exist, RegenAllJointing stays
        /// true and each construction rebuilds every liner.
        /// </summary>
        public bool PatchFix_SupportElementsUpToDate { get; set; }

        /// <summary>
        /// Drains the pending regen sets in a fixed order and rebuilds the affected elements.
        /// Returns false with errmsg only when solid jointing fails; nothing else has been changed
        /// then, and all queues stay as they were. After a true return every regen set and
        /// _regenAllSupports are cleared.
        /// </summary>
        public bool ConstructSupportElements(out string errmsg)
        {
            errmsg = "";
            // Captured before the liner set is cleared below, because it later decides whether
            // connectivity is refreshed.
            var add_new_liner_elements = _regenLinerNodes.Any();
            // Captured now because clearing _regenInterfaceNodes below can change
            // RegenAllJointing.
            bool reset_liner_interface_lib = RegenAllJointing;
            // If we're regenerating all jointing, then we need to make sure the solids are also jointed.
            if (AllowJointingMesh)
            {
                // On failure AllowJointingMesh stays set, so the next call tries the jointing
                // again.
                if (!_solidJointer.JointMesh())
                {
                    errmsg = "Error jointing the mesh";
                    return false;
                }
                AllowJointingMesh = false;
            }

            // Interface joint IDs restart just after the largest solid joint ID, so the two ID
            // ranges do not mix. Example: MaxJID() 500 gives a start of 501.
            _interfaceJointer.Clear(_solidJointer.MaxJID() + 1);
            // Refreshes the local-to-solid joint map that NumberInterfaceNodesAndElements reads.
            _interfaceJointer.UpdateLocalJID2SolidJointNode(_solidJointer);
            
            // From here on the interface part of RegenAllJointing is false; only the
            // jointable-node part can keep it true.
            _regenInterfaceNodes.Clear();

            
            // With a jointing reset, every liner leaf is rebuilt in sorted order, queued or not.
            // Otherwise only the queued liners are rebuilt, in set order.
            if (reset_liner_interface_lib)
            {
                // This is to make sure that the nID placement in ConstructFaceAdjacency doesn't
                // get messed up.  Liners should be constructed first, then Bolts. Similarly
                // we want to lesser liners (the ones that are directly on the solid face) get numbered ids
                // BEFORE the Interface nodes are mapped/numbered.
               
                var remakeList = new List<LinerGeometryNode>(new HashSet<LinerGeometryNode>(_geometry_graph.getLeaves(false).OfType<LinerGeometryNode>()));
                // Orders liners by start stage, earliest first. For equal starts the one that ends
                // later comes first, and equal intervals compare as 0. Example: A (1 to 5), B (1
                // to 3), C (2 to 4) sort as A, B, C, because A and B tie on start and A ends
                // later.
                remakeList.Sort((g1, g2) =>
               {
                   // StageIntervals.get_stages reads each liner's start and end stages for the
                   // comparison.
                   StageIntervals.get_stages(g1, out var start1, out var end1);
                   StageIntervals.get_stages(g2, out var start2, out var end2);
                   // lessThanOrEqual after a failed lessThan means the two starts are equal, so
                   // the end stages break the tie.
                   if (_staged_project.lessThan(start1, start2))
                   {
                       return -1;
                   }
                   if (_staged_project.lessThanOrEqual(start1, start2))
                   {
                       if (_staged_project.lessThan(end1, end2))
                       {
                           return 1;
                       }
                       if (_staged_project.lessThanOrEqual(end1, end2))
                       {
                           return 0;
                       }
                       return -1;
                   }
                   return 1;
               }
               );
                foreach (var lnr in remakeList)
                {
                    // Each call clears and refills that liner's list, so liners rebuilt earlier in
                    // the list are not affected.
                    constructLinerElements(lnr);
                }
                // Queued liners were covered by the full rebuild, so the queue is simply emptied.
                _regenLinerNodes.Clear();
                // The face lookup must be current before bolts and PFP supports below search for
                // liners at their heads.
                construct_support_accessors();
            }
            else if(_regenLinerNodes.Any())
            {
                // Only liners queued by events are rebuilt; the others keep their elements and
                // numbering.
                foreach (var lnr in _regenLinerNodes)
                {
                    constructLinerElements(lnr);
                }
                _regenLinerNodes.Clear();
                construct_support_accessors();
            }

            // Bolts are built after liners so constructBoltConnectivity finds the current liner
            // elements through the face lookup.
            if (_regenBoltNodes.Any())
            {
                foreach (var bgn in _regenBoltNodes)
                {
                    constructBoltElements(bgn);
                }
                _regenBoltNodes.Clear();
            }

            // PFP head connections also search the face lookup, so they come after the liners as
            // well.
            if( _regenPFPNodes.Any())
            {
                foreach (var pgn in _regenPFPNodes)
                {
                    constructPFPElements(pgn);
                }
                _regenPFPNodes.Clear();
            }

            // Beams do not read liners; they are rebuilt last only because that is where their
            // queue is drained.
            if( _regenBeamNodes.Any())
            {
                foreach (var bmgn in _regenBeamNodes)
                {
                    constructBeamElements(bmgn);
                }
                _regenBeamNodes.Clear();
            }

            // Connections of bolts and PFP supports that were not rebuilt can point at old liner
            // elements, so they are refreshed unless a full-support rebuild ran with no liner
            // queued.
            if (!_regenAllSupports || add_new_liner_elements)
            {
                update_connectivity();
            }

            // Resetting here limits the skip of update_connectivity to the call right after
            // SetRegenAllSupports.
            _regenAllSupports = false;

           
            return true;
        }

        /// <summary>
        /// Clears the interface jointer's node numbers before a new numbering pass with
        /// NumberInterfaceNodesAndElements. It does nothing when there is no jointer.
        /// </summary>
        public void InitializeInterfaceNodes()
        {
            

            if (_interfaceJointer == null)
                return;

            _interfaceJointer.ClearNodeNumbers();
        }

        /// <summary>
        /// Returns the eID of the liner element with the given uID on a face, matching the face by
        /// its sorted corner IDs. Returns -1 when the lookup has not been built, the face has no
        /// liner, or no element on it has that uID. Example: a face [8,3,5,...] with 3 corners per
        /// face is looked up as [3,5,8].
        /// </summary>
        public int GetLinerElementNumber(List<int> face_id, string liner_element_uid)
        {
           

            // Builds a new sorted corner list; the lookup's comparer matches it to the stored key.
            var face_identifier = get_face_identifier(face_id);
            if ((_face_to_linerElement == null) || !_face_to_linerElement.ContainsKey(face_identifier))
            {
                return -1;
            }
            // When several elements on one face share a uID, the first one added wins.
            var linerElem = _face_to_linerElement[face_identifier].Find(l => l.uID == liner_element_uid);
            if (linerElem != null)
            {
                return linerElem.eID;
            }
            return -1;
        }


        #endregion

        #region Private

        // This is a lookup key that marks the face by its sorted corner node indices,
        // used to find the associated liner elements.
        private IReadOnlyList<int> get_face_identifier(List<int> support_face)
        {
            // Only the first NumCornersPerFace entries are used; later entries are left out.
            // Sorting makes the key independent of winding. Example: with 3 corners,
            // [9,4,7,20,21,22] becomes [4,7,9].
            int num_corner_per_face = _m3D.NumCornersPerFace;

            // GetRange copies the corners into a new list, so sorting does not reorder the
            // caller's face. A list shorter than the corner count makes GetRange throw.
            List<int> f = support_face.GetRange(0, num_corner_per_face);
            f.Sort();
            return f;

        }

        /// <summary>
        /// This rebuilds the face-to-liner lookup that bolt and pile connections use. It must run
        /// after liner elements change and before update_connectivity or any doesLinerExist call.
        /// When there are no liner elements, the lookup is cleared.
        /// </summary>
        private void construct_support_accessors()
        {
            // The lookup is discarded first, so with no liners it stays null and
            // GetLinerElementNumber and doesLinerExist report not found.
            _face_to_linerElement = null;
            if (_linerUID_To_linerElements.Any())
            {
                // create the liner element accessor data
                _face_to_linerElement = new Dictionary<IReadOnlyList<int>, List<ILiningElement>>(new Mesher3D.IntOrderEqualityComparer());
                foreach (var pair in _linerUID_To_linerElements)
                {
                    var liner_elements = pair.Value;
                    foreach (var liner_element in liner_elements)
                    {
                        // Keyed by the unjointed node IDs, so the key stays the mesh face after
                        // NumberInterfaceNodesAndElements rewrites nIDs with joint IDs.
                        var face_identifier = get_face_identifier(liner_element.nIDs_unjointed);
                        // Both liner layer and liner interface elements share one list per face;
                        // doesLinerExist later separates them by type.
                        if (liner_element is LinerElement || liner_element is LinerInterfaceElement)
                        {
                            if (_face_to_linerElement.ContainsKey(face_identifier))
                            {
                                _face_to_linerElement[face_identifier].Add(liner_element);
                            }
                            else
                            {
                                _face_to_linerElement.Add(face_identifier, new List<ILiningElement> { liner_element });
                            }
                        }                      

                    }
                }
            }

           
        }

        // We want to make a submesh consisting of all GeometryLinedFace in the FacetMesh
        private Mesh construct_facet_mesh()
        {
            // With no mesher or an empty one the result is null. _facet_mesh then stays null, and
            // the bolt, PFP and beam-data handlers queue nothing.
            if (_m3D == null || _m3D.IsEmpty())
            {
                return null;
            }
            // Node positions are cloned, so the triangle mesh shares no point objects with the
            // mesher.
            var nodes = new List<Point3D>(_m3D.Nodes.Count);
            var triangles = new List<IndexTriangle>(_m3D.Elements.Count);

            foreach (var p in _m3D.Nodes)
            {
                nodes.Add(p.Clone() as Point3D);
            }
            // Each element is triangulated in element order. discretizeLinearSupport recovers an
            // element ID as TriangleIndex / NumTrianglesPerElement, which only works if every
            // element yields exactly that many triangles. Example: 4 triangles per element,
            // triangle 13 belongs to element 3.
            for (int eid = 0; eid < _m3D.Elements.Count(); eid++)
            {
                foreach (var t in _m3D.GetElementTriangulation(eid))
                {
                    triangles.Add(new IndexTriangle(t.Item1, t.Item2, t.Item3));
                }
            }

            // Triangle indices here equal the positions appended above, which is what the
            // element-ID division depends on.
            var fmsh = new Mesh(nodes, triangles);
            // Regen prepares the mesh before the octree is built below.
            fmsh.Regen(0);

            // This needs to be called to constuct the Octree.
            fmsh.BuildOctree(1000);

            // Built once per mesh; the _facet_mesh getter keeps the result in _facet_m3D.
            return fmsh;
        }

        // for each component, split into pieces...
        private void constructLinerElements(LinerGeometryNode lnr)
        {
            // Rebuilds every element of one liner. Existing elements are cleared in place, the
            // liner's mesh faces are collected for each sub-entity, the jointer prepares
            // interfaces, and then each composition layer produces one element per face for each
            // stage interval from IsAfterInterface. The list object is kept, so earlier views of
            // the map see the new contents.
            if (_linerUID_To_linerElements.ContainsKey(lnr.UID))
            {
                _linerUID_To_linerElements[lnr.UID].Clear();
            }

            // Assumes the parent is a LinerOperationNode whose applied property is LiningData;
            // other parents would give a null prop.
            var prop = (lnr.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;

           
            // The parent operation's stage window; each layer derives its own install and removal
            // stages from it.
            var cInstallStage = (lnr.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
            var cRemoveStage = (lnr.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
            
            // We want to collect all faces on a GeometryLinedFace that have NOT YET been 
            // taken by a geometry node above it (or higher priority) .
            _m3D.GetFacesAndNormalsOn(lnr,
                out var facesPerEntity,  
                out var normalsPerEntity, 
                out var triangle_side_IDs,
                out var subEntityDescriptors);

            // Deform the normal to match the offset pile.
            normalsPerEntity = normalsPerEntity.ConvertAll(
                delegate (Vector3D n)
                {
                    // Every normal goes through the liner node's orientNormal, and all later side
                    // tests and winding checks use the result.
                    return lnr.orientNormal(n);
                });
           
            // make sure we have constructed any interface nodes
            _interfaceJointer.ConstructInterfaces(lnr, facesPerEntity, _solidJointer);

            // Set only when this liner had no map entry, so the handlers at the end are hooked
            // once per new liner.
            var isNewLiner = false;
            // Layers are handled in composition order. The layer index becomes each element's
            // layer and is compared with interface layer indices during numbering.
            for (int layer_i = 0; layer_i < prop.Composition.Count; layer_i++)
            {
                var litem = prop.Composition[layer_i];
                var liStageDuration = litem.InstallationStage(cInstallStage,cRemoveStage);
                var liRemoveDuration = litem.RemovalStage(cInstallStage,cRemoveStage);
                // a negative index means this layer is not attached to its previous layer.
                prop.IsAfterInterface(layer_i, cInstallStage, cRemoveStage, out var isAfterIfLayers);
                // A liner layer is emitted once for each (interface-layer index, install, remove)
                // triple from IsAfterInterface; each triple replaces the layer's own stages.
                if (litem.Item is LinerLayerData)
                {
                    foreach (var if_layer_stage_pair in isAfterIfLayers)
                    {
                        var if_layer_idx = if_layer_stage_pair.Item1;
                        // A negative interface-layer index means the layer lies directly on the
                        // solid rather than on a prior interface.
                        var is_connected_to_prior_if = if_layer_idx >= 0;
                        liStageDuration = if_layer_stage_pair.Item2;
                        liRemoveDuration = if_layer_stage_pair.Item3;
                        // facesPerEntity, normalsPerEntity and triangle_side_IDs are parallel:
                        // entry faces_i of each describes the same sub-entity.
                        for (int faces_i = 0; faces_i < facesPerEntity.Count(); faces_i++)
                        {
                            var faces = facesPerEntity[faces_i];
                            var tri_side_id = triangle_side_IDs[faces_i];
                            var face_normal = normalsPerEntity[faces_i];

                            foreach (var face in faces)
                            {
                                // A face has one adjacent element on the outer boundary and two
                                // inside the mesh.
                                var adj_elemIDs = _m3D.FaceNodeIDs_To_AdjElementIDs[face];
                                // Picks the adjacent element on the normal's side. With a single
                                // neighbour, First and Last are the same element.
                                var eID = isElementOnSide(face,adj_elemIDs.First(), face_normal) ? adj_elemIDs.First() : adj_elemIDs.Last();

                                bool is_next_interface_active = true;
                                List<int> installing_nIDs = null;
                                // A layer connected to a prior interface starts from that
                                // interface's nodes. Otherwise, or when the jointer returns none,
                                // the plain face nodes are used.
                                if ((_solidJointer != null) && is_connected_to_prior_if)
                                {
                                    installing_nIDs = _interfaceJointer.GetInterface(lnr.UID, if_layer_idx, face, out is_next_interface_active);
                                }
                                // installing_nIDs still incorporates 'interface' mesh nodes, not solid interface nodes.
                                var surface_nIDs = new List<int>((installing_nIDs == null || !installing_nIDs.Any()) ? face : installing_nIDs);
                                // The unjointed copy keeps the mesh face;
                                // construct_support_accessors keys the face lookup on it.
                                var unjointed_nIDs = new List<int>(face);
                                // we reverse the face ordering to maintain the desired normal of the liner surface
                                var chk_normal = _m3D.Nodes[face[0]];
                                var chk_normal2 = _m3D.Nodes[face[1]];
                                var chk_normal3 = _m3D.Nodes[face[2]];
                                var chk_n = new Vector3D(chk_normal, chk_normal2, chk_normal3);
                                chk_n.Normalize();
                                // The normal from the first three face nodes is compared with the
                                // oriented face normal. If the dot product is negative, both node
                                // lists are reversed so the element's winding agrees with the
                                // liner normal.
                                if (Vector3D.Dot(chk_n, face_normal) < 0)
                                {
                                    surface_nIDs = _m3D.ReverseFaceNodeOrder(surface_nIDs).ToList();
                                    unjointed_nIDs = _m3D.ReverseFaceNodeOrder(unjointed_nIDs).ToList();
                                }
                                // Last interface layer still active at this layer's install stage;
                                // the attachment test below compares it with layer_i.
                                var last_active_if_layer = prop.GetLastActiveInterfaceLayer(liStageDuration, cInstallStage, cRemoveStage);
                                // Simplifies to: not connected to a prior interface, or the last
                                // active interface is below this layer. Example: layer 2 with last
                                // active interface 1 is attached to the solid.
                                var isLinerAttachedToSolid = (!is_connected_to_prior_if ||
                                                            (is_connected_to_prior_if &&
                                                              (last_active_if_layer < layer_i)));

                                var removeStage = liRemoveDuration;
                                // With auto-removal, if every adjacent solid element is excavated
                                // within the layer's window, removal moves to the latest of their
                                // first excavation stages (see isAutoRemoved).
                                if (lnr.LinerAppProp.AutoRemoveInExcavated)
                                {
                                    var autoRemovalStage = removeStage;
                                    var is_auto_removed = isAutoRemoved(adj_elemIDs, liStageDuration, removeStage, out autoRemovalStage);
                                   removeStage = is_auto_removed ? autoRemovalStage : removeStage;

                                }

                                // The element stores both jointed and unjointed node lists.
                                // NumberInterfaceNodesAndElements later replaces its nIDs without
                                // touching the unjointed copy.
                                var liner_element = new LinerElement(
                                    surface_nIDs,
                                    layer_i,
                                    eID,
                                    liStageDuration,
                                    removeStage,
                                    tri_side_id,
                                    face_normal,
                                    is_connected_to_prior_if,
                                    isLinerAttachedToSolid,
                                    unjointed_nIDs
                                    );
                                 
                                // if we haven't constructed it yet, then add this new node and a delegate for when its property/location changes
                                if (_linerUID_To_linerElements.ContainsKey(lnr.UID))
                                {
                                    // just add onto the stack
                                    _linerUID_To_linerElements[lnr.UID].Add(liner_element);
                                }
                                else
                                {
                                    // add to the stack and register for updates
                                    isNewLiner = true;
                                    // The first element for a new liner creates the entry, and
                                    // isNewLiner tells the end of the method to hook handlers.
                                    _linerUID_To_linerElements.Add(lnr.UID, new List<ILiningElement> { liner_element });
                                }
                            }
                        }
                    }
                }
                else if (litem.Item is InterfaceData)
                {
                    // Interface layers are also emitted once per stage triple, and once per face
                    // within each triple.
                    foreach (var if_layer_stage_pair in isAfterIfLayers)
                    {
                        var if_layer_idx = if_layer_stage_pair.Item1;
                        for (int faces_i = 0; faces_i < facesPerEntity.Count(); faces_i++)
                        {
                            // A negative index marks the first interface, which sits directly on
                            // the solid face; later interfaces start from the previous layer's
                            // nodes.
                            var is_isNotFirst = if_layer_idx >= 0;
                            liStageDuration = if_layer_stage_pair.Item2;
                            liRemoveDuration = if_layer_stage_pair.Item3;
                            var faces = facesPerEntity[faces_i];
                            var tri_side_id = triangle_side_IDs[faces_i];
                            var face_descriptor = subEntityDescriptors[faces_i];
                            var face_normal = normalsPerEntity[faces_i];

                            foreach (var face in faces)
                            {

                                var adj_elemIDs = _m3D.FaceNodeIDs_To_AdjElementIDs[face];
                                var eID = isElementOnSide(face, adj_elemIDs.First(), face_normal) ? adj_elemIDs.First() : adj_elemIDs.Last();

                                bool is_next_interface_active = true;
                                // Second-surface nodes of this interface layer.
                                // is_next_interface_active reports whether a following interface
                                // layer is active.
                                var installing_nIDs = _interfaceJointer.GetInterface(lnr.UID, layer_i, face, out is_next_interface_active);

                                // Later interfaces start from the previous interface's nodes; the
                                // first starts from the face.
                                var i_nIDs = (is_isNotFirst) ?
                                    _interfaceJointer.GetInterfacePrevious(lnr.UID, layer_i, face) :
                                    face;
                                // We always want to order the face nodes so as to generate a proper normal for the interface
                                // Liner elements were constructing first, so they'll be numbered first, too.
                                var i_unjointed_nIDs = new List<int>(face);
                                // Three states: true or false follow is_next_interface_active, and
                                // null marks an end interface (is_end_interface below).
                                bool? is_second_surface = is_next_interface_active;
                                var isLastActiveInterface = prop.IsLastActiveInterface(layer_i, cInstallStage, cRemoveStage);
                                // The element choice and end-interface test below apply only when
                                // a following interface is active or this is the last active one.
                                if (is_next_interface_active || isLastActiveInterface)
                                {
                                    // On layer 0 with two neighbours, eID switches to the
                                    // neighbour that was not picked by the side test above.
                                    if ((adj_elemIDs.Count() == 2) && (layer_i == 0))
                                    {
                                        // its the first if layer.                                
                                        var alternateIntervals = adj_elemIDs.ToList().Except(new List<int> { eID }).ToList();
                                        eID = alternateIntervals.First();
                                    }
                                    else if (adj_elemIDs.Count() < 2)   // its a bulky3d element, or the last if_layer
                                    {
                                        // With a single neighbour, the interface becomes an end
                                        // interface when that neighbour is behind the normal on
                                        // the last composition layer, or in front of it on layer
                                        // 0.
                                        if ((!isElementOnSide(face, adj_elemIDs.First(), face_normal) && layer_i == prop.Composition.Count() - 1) ||
                                            (isElementOnSide(face, eID, face_normal) && layer_i == 0))
                                        {
                                            is_second_surface = null;
                                        }
                                    }
                                }
                                // Captured before the attached-to-liner override below, which only
                                // sets false and so cannot make a non-null value null.
                                var is_end_interface = !is_second_surface.HasValue;

                                // the first interface layer faces the opposite way
                                var if_normal = face_normal.Clone() as Vector3D;
                                // The first interface's normal is flipped before the winding
                                // check, so its node order is checked against the opposite
                                // direction.
                                if (!is_isNotFirst)
                                {
                                    if_normal.Negate();
                                }
                                var chk_normal = _m3D.Nodes[face[0]];
                                var chk_normal2 = _m3D.Nodes[face[1]];
                                var chk_normal3 = _m3D.Nodes[face[2]];
                                var chk_n = new Vector3D(chk_normal, chk_normal2, chk_normal3);
                                chk_n.Normalize();
                                // The same winding test as for liner layers; all three node lists
                                // are reversed together so their halves stay aligned.
                                if (Vector3D.Dot(chk_n, if_normal) < 0)
                                {
                                    installing_nIDs = _m3D.ReverseFaceNodeOrder(installing_nIDs).ToList();
                                    i_nIDs = _m3D.ReverseFaceNodeOrder(i_nIDs).ToList();
                                    i_unjointed_nIDs = _m3D.ReverseFaceNodeOrder(i_unjointed_nIDs).ToList();
                                }
                                // The interface node list is the first surface followed by the
                                // second, which is the half split NumberInterfaceNodesAndElements
                                // uses through whalf.
                                var if_nIDs = new List<int>(i_nIDs);
                                if_nIDs.AddRange(installing_nIDs);
                                // An interface attached to a liner never counts as a second
                                // surface, which also skips the excavation search below.
                                if (prop.IsInterfaceAttachedToLiner(layer_i, cInstallStage, cRemoveStage))
                                {
                                    is_second_surface = false;
                                }

                                var faceRemoveStage = liRemoveDuration;
                                // A second-surface interface ends at the first stage in [install,
                                // remove) where the adjacent solid's geometry node has
                                // ExcavationMaterial; otherwise it keeps liRemoveDuration. Only
                                // stages with an explicit property entry are checked. Example:
                                // install 2, remove 6, ExcavationMaterial applied at stage 4 gives
                                // removal 4.
                                if (is_second_surface == true)
                                {
                                    // find the first excavation of the adjacent solid
                                    Stage foundRemovalStage = null;
                                    // An element with no geometry UID, or one whose node is
                                    // missing or not a GeometryNode, skips the search, and the
                                    // interface keeps its layer removal stage.
                                    if( _m3D.ElementID_To_GeometryUID.ContainsKey(eID))
                                    { 
                                        var elemGeomUID = _m3D.ElementID_To_GeometryUID[eID];
                                        var solidElemGeomNode = _geometry_graph.getNodeFromID(elemGeomUID);
                                        if( solidElemGeomNode != null && solidElemGeomNode is GeometryNode)
                                        {
                                            var appliedProps = (solidElemGeomNode as GeometryNode).AppliedProperties;
                                            
                                            // Steps stage by stage with next() and stops before
                                            // the layer's removal stage.
                                            for( var search = liStageDuration; _staged_project.lessThan(search, liRemoveDuration); search = _staged_project.next(search))
                                            {
                                                if(appliedProps.ContainsKey(search))
                                                {
                                                    if( appliedProps[search] is ExcavationMaterial)
                                                    {
                                                        foundRemovalStage = search;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    if(foundRemovalStage != null)
                                    {
                                        faceRemoveStage = foundRemovalStage;
                                    }
                                }
                                else
                                {
                                    // Other interfaces use the same auto-removal rule as liner
                                    // layers, which requires every adjacent element to be
                                    // excavated.
                                    if (lnr.LinerAppProp.AutoRemoveInExcavated)
                                    {
                                        var autoStage = liRemoveDuration;
                                        var is_auto_removed = isAutoRemoved(adj_elemIDs, liStageDuration, liRemoveDuration, out autoStage);
                                        faceRemoveStage = is_auto_removed ? autoStage : faceRemoveStage;
                                    }
                                }

                                // Stores the begin/end node list, the layer, the chosen solid
                                // element, its stages and flags; NumberInterfaceNodesAndElements
                                // reads isEndInterface and the node halves.
                                var liner_element = new LinerInterfaceElement(
                                    if_nIDs,
                                    layer_i,
                                    eID,
                                    liStageDuration,
                                    faceRemoveStage,
                                    tri_side_id,
                                    if_normal,
                                    is_next_interface_active,
                                    is_isNotFirst,
                                    is_end_interface,
                                    i_unjointed_nIDs
                                    );

                                // if we haven't constructed it yet, then add this new node and a delegate for when its property/location changes
                                if (_linerUID_To_linerElements.ContainsKey(lnr.UID))
                                {
                                    // just add onto the stack
                                    _linerUID_To_linerElements[lnr.UID].Add(liner_element);
                                }
                                else
                                {
                                    // add to the stack and register for updates
                                    isNewLiner = true;
                                    _linerUID_To_linerElements.Add(lnr.UID, new List<ILiningElement> { liner_element });
                                }
                            }
                        }
                    }
                }
            }

            // Handlers are hooked once for a liner first seen here; both the node and its
            // LiningData report to liner_PropertyChanged.
            if (isNewLiner)
            {
                lnr.PropertyChanged += liner_PropertyChanged;
                prop.PropertyChanged += liner_PropertyChanged;
            }
        }

        /// <summary>
        /// Rebuilds every element of one bolt node. For each start location it finds the mesh faces
        /// of the sub-entity the bolt starts on, optionally snaps the start through BoltMapping,
        /// cuts the bolt line into per-element pieces with discretizeLinearSupport, builds bodies
        /// and interfaces according to the bolt type, and finally adds the head crossing elements.
        /// A start whose line misses the mesh, or whose point or direction is unusable, produces
        /// nothing.
        /// </summary>
        private void constructBoltElements(BoltGeometryNode bgn)
        {
            // Clearing in place keeps the list object, so constructBoltConnectivity and later
            // additions all go into the same list.
            if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
            {
                _boltUID_To_boltElements[bgn.UID].Clear();
            }

            // Assumes the parent is a BoltOperationNode carrying BoltData.
            var prop = (bgn.ParentOperation as BoltOperationNode).AppliedProperty as BoltData;

            // Install and removal stages shared by every element of this bolt node unless
            // auto-removal shortens them.
            var boltingDuration = (bgn.ParentOperation as PropertyApplicatorNode).Duration;

           
            // Boundary sub-entities of the bolt node and their start locations, used only to build
            // the BoltMapping below.
            _geometry_graph.GetSubentitiesOnBoundary(
                bgn,
                out var subEntityDescriptors, 
                out var subentity_startLocations);


            var bolt_mapping = new BoltMapping(subEntityDescriptors);
            var isMapped = true;
            // Without descriptors the mapping is not queried and start locations are used as
            // stored.
            if (subEntityDescriptors == null || subEntityDescriptors.Count == 0)
            {
                isMapped = false;
            }

            // Faces and their R-tree are cached for each (node UID, RefID), so bolts sharing a
            // sub-entity build the tree once per call.
            var cache_faces = new Dictionary<(string, int), Tuple<List<List<int>>, RTree<int>>>();
            var isNewBolt = false;
            for (int i = 0; i < bgn.StartLocations.Count; i++)
            {
                // Each bolt start belongs to a sub-entity piece of the parent operation; that
                // piece gives the surface normal and the face set to search.
                var pieceIndex = bgn.BoltIndexToPieceIndex[i];
                var piece = (bgn.ParentOperation as BoltOperationNode).SubEntityPieces[pieceIndex];
                // The normal is cloned before normalising so the piece's own vector is not
                // changed.
                var clonedNorm = (piece.GetNormal() as Vector3D).Clone() as Vector3D;
                clonedNorm.Normalize();
                var subentityTuple = (piece.ViewIndependentNode.UID, piece.RefID);
                List<List<int>> faces = new List<List<int>>();
                RTree<int> faceRTree = new RTree<int>();
                // If the sub-entity has no faces in the mesher, empty faces and an empty tree are
                // used, and the head-face correction then has nothing to match.
                if (cache_faces.ContainsKey(subentityTuple))
                {
                    faces = cache_faces[subentityTuple].Item1;
                    faceRTree = cache_faces[subentityTuple].Item2;
                }
                else if (_m3D.FaceID_To_FaceNodeIDs.ContainsKey(subentityTuple))
                {
                    faces = _m3D.FaceID_To_FaceNodeIDs[subentityTuple];
                    faceRTree = GetFaceRTree(faces);
                    cache_faces[subentityTuple] = Tuple.Create(faces, faceRTree);
                }                

                // Cloned, because a snap below may replace it and the node's stored start must
                // stay as it was.
                var l_pt = ((bgn.StartLocations[i]) as Point3D).Clone() as Point3D;
                var dir = bgn.GetDirection(i);
                if (isMapped)
                {
                    // Query returns a found flag and a point; when found, the start is replaced by
                    // that point.
                    var closeStart = bolt_mapping.Query(l_pt, clonedNorm, 3);
                    if (closeStart.Item1)
                    {
                        l_pt = closeStart.Item2 as Point3D;
                    }
                }
                // A missing start or a missing or zero direction skips this bolt index without
                // creating any element.
                if (dir == null || dir.IsZero || l_pt == null)
                    continue;
               
                var length = bgn.BoltAppProps.Length;
                // The end point is start + direction × length. Example: start (0,0,0), direction
                // (1,0,0), length 4 gives (4,0,0).
                var r_pt = l_pt + dir * length;
                var r_inputBolt = new Tuple<Point3D, Point3D>(
                    (l_pt as Point3D).Clone() as Point3D,
                    (r_pt as Point3D).Clone() as Point3D);
                // Normalised direction from start to end; it is passed to
                // constructBoltConnectivity and used for tieback bond points.
                var boltDir = new Vector3D(r_inputBolt.Item1, r_inputBolt.Item2);
                boltDir.Normalize();

                // bolt_head_cnx is the lexographically ordered node IDs of the bolt head connection to a face...

                List<int> bolt_head_cnx = new List<int>();
                List<int> element_cnx = new List<int>();
                List<List<Point3D>> boltIntersection_pts = new List<List<Point3D>>();
                // On success the outputs are parallel per-piece lists: element_cnx[k] is the mesh
                // element of piece k, and boltIntersection_pts[k] holds its end points.
                if (discretizeLinearSupport(r_inputBolt, faces, faceRTree, 
                    clonedNorm, boltingDuration,
                    out bolt_head_cnx, out element_cnx, out boltIntersection_pts))
                {
                    // With mid-side nodes each piece gets its midpoint appended as a third point,
                    // so pieces become [start, end, mid].
                    if (_m3D.HasMidSideNodes)
                    {
                        for(int ei = 0; ei < boltIntersection_pts.Count; ei++)
                        {
                            var ei_pts = boltIntersection_pts[ei];
                            var mid_point = (ei_pts.First() + ei_pts.Last()) / 2.0;
                            boltIntersection_pts[ei].Add(mid_point);
                        }
                    }
                    BoltElement bolt_element_first = null;
                    // A fully bonded bolt is a single BoltElement from the first piece's start to
                    // the last piece's end, spanning all crossed elements in element_cnx.
                    if (prop.BoltType == BoltType.FULLY_BONDED)
                    {
                        var element_bolt_pts = new List<Point3D>();
                        var first_pt = boltIntersection_pts.First()[0];
                        var last_pt = boltIntersection_pts.Last()[1];
                        element_bolt_pts.Add(first_pt);
                        element_bolt_pts.Add(last_pt);

                        // Removal is the bolting removal stage, or with auto-removal the earliest
                        // excavation among all crossed elements within the duration.
                        var bolt_stage_duration = boltingDuration.RemovalStage;
                        if (bgn.BoltAppProps.AutoRemoveInExcavated)
                        {
                            isExcavatedInDuration(element_cnx, boltingDuration, out bolt_stage_duration);
                        }
                        var bolt_element = new BoltElement(
                                    i,
                                    element_cnx,
                                    element_bolt_pts,
                                    boltingDuration.InstallationStage,
                                    bolt_stage_duration);
                        // The first element for this UID creates the entry, and isNewBolt triggers
                        // handler hookup at the end.
                        if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                        {
                            // just add onto the stack
                            _boltUID_To_boltElements[bgn.UID].Add(bolt_element);
                        }
                        else
                        {
                            // add to the stack and register for updates
                            isNewBolt = true;
                            var bolt_elements = new List<IBoltElement>();
                            bolt_elements.Add(bolt_element);
                            _boltUID_To_boltElements.Add(bgn.UID, bolt_elements);
                        }
                    }
                    else if (prop.BoltType == BoltType.TIEBACK_BOLT)
                    {
                        // Tieback bolts are processed from the far end back to the head. Bond end
                        // points lie primaryBondLength or secondaryBondLength back from r_pt.
                        // Example: length 10 with primary bond 4 puts primaryBondEndPt 4 from the
                        // far end and 6 from the head. A bond length of 0 or less leaves that bond
                        // point null.
                        var boltLength = l_pt.DistanceTo(r_pt);
                        var boltProps = prop.BoltTypeProps as IBoltStagableBondLength;
                        var primaryBondLength = boltProps.GetPrimaryBondLength(boltLength);
                        var secondaryBondLength = boltProps.GetSecondaryBondLength(boltLength);
                        var primaryBondEndPt = primaryBondLength > 0 ? r_pt - primaryBondLength * boltDir : null;
                        var secondaryBondEndPt = secondaryBondLength > 0 ? r_pt - secondaryBondLength * boltDir : null;
                        // Points from the far end toward the head; the dot products below are
                        // measured along it.
                        var backwardsDir = new Vector3D(r_pt, l_pt);
                        // Reversing the list and swapping each piece's first two points makes
                        // every piece start at its end nearer r_pt; a midpoint stays third.
                        boltIntersection_pts.Reverse();
                        if (_m3D.HasMidSideNodes)
                        {
                            boltIntersection_pts =
                                boltIntersection_pts.Select(
                                    (b) =>
                                    {
                                        return new List<Point3D>(2){b[1], b[0], b[2]};
                                    })
                                .ToList();
                        }
                        else
                        {
                            boltIntersection_pts = boltIntersection_pts.Select((b) => { return new List<Point3D>(2) { b[1], b[0] }; }).ToList();
                        }

                        // element_cnx is reversed as well so it stays parallel to the reversed
                        // pieces.
                        element_cnx.Reverse();
                        var bolt_stack_element = new List<BoltElement>();
                        
                        var bolt_interface_stack_element = new List<BoltInterfaceElement>();
                        // Each piece is checked against the primary bond point first, then the
                        // secondary one; once a bond point has been used it is set to null, and
                        // later pieces fall through to the next branch.
                        for (int element_i = 0; element_i < boltIntersection_pts.Count();element_i++)
                        {
                            var pts = boltIntersection_pts[element_i];
                            // Each piece belongs to one element, so each BoltElement gets a
                            // one-entry element list.
                            var eIDs = new List<int>(1) { element_cnx[element_i] };
                            var bolt_stage_duration = boltingDuration.RemovalStage;
                            if(bgn.BoltAppProps.AutoRemoveInExcavated)
                            {
                                isExcavatedInDuration(eIDs, boltingDuration, out bolt_stage_duration);
                            }
                            if (primaryBondEndPt != null)
                            {
                                var discr_pt2primaryBond = new Vector3D(pts[0], primaryBondEndPt);
                                var discr_pt2primaryBondB = new Vector3D(pts[1], primaryBondEndPt);

                                // prod is the dot of (bond end − piece start) with the backwards
                                // direction, and prod2 the same for the piece end. Positive means
                                // the bond end lies further toward the head. Values within
                                // boltLength × 1e-8 snap to 0; for length 10 that is 1e-7.
                                var prod = Vector3D.Dot(discr_pt2primaryBond, backwardsDir);
                                var prod2 = Vector3D.Dot(discr_pt2primaryBondB, backwardsDir);
                                if (Math.Abs(prod) < boltLength*1e-8)
                                {
                                    prod = 0;
                                }
                                if (Math.Abs(prod2) < boltLength*1e-8)
                                {
                                    prod2 = 0;
                                }
                                // A bond end at this piece's start clears primaryBondEndPt, so
                                // later pieces use the secondary-bond or plain branch.
                                if (prod == 0)
                                {
                                    // primaryBondEndPt is coincident with an intersection point on the boundary
                                    primaryBondEndPt = null;
                                }
                                else if (prod > 0 && prod2 >= 0)
                                {
                                    // all primaryBond element
                                    Mesher3D.swap_edge_pts(pts);
                                    // The whole piece lies inside the primary bond, so its
                                    // interface is active from bolt installation.
                                    var bolt_element = new BoltElement(
                                    i,
                                    eIDs,
                                    pts,
                                    boltingDuration.InstallationStage,
                                    bolt_stage_duration);
                                    bolt_stack_element.Add(bolt_element);
                                    var bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        boltingDuration.InstallationStage);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);

                                    // A bond end exactly at the piece end clears the bond point so
                                    // the next piece is tested against the secondary bond.
                                    if (prod2 == 0)
                                    {
                                        // primaryBond element
                                        primaryBondEndPt = null;
                                    }
                                }
                                else if (prod > 0 && prod2 < 0)
                                {
                                    // partial primary bond element.
                                    var primaryElPts = new List<Point3D>();
                                    // The bond end falls inside this piece, so the piece is split
                                    // at primaryBondEndPt into a far part and a near part, each
                                    // with its own BoltElement for the same element.
                                    primaryElPts.Add((pts[0] as Point3D).Clone() as Point3D);
                                    primaryElPts.Add((primaryBondEndPt as Point3D).Clone() as Point3D);
                                    if (_m3D.HasMidSideNodes)
                                    {
                                        // With mid-side nodes each split part gets its own
                                        // midpoint as a third point, as whole pieces did.
                                        var endBond = (primaryElPts[0] + primaryElPts[1]) / 2.0;
                                        primaryElPts.Add(endBond);
                                    }

                                    var primaryingIntersectionPts = new List<Point3D>();
                                    primaryingIntersectionPts.Add((primaryBondEndPt as Point3D).Clone() as Point3D);
                                    primaryingIntersectionPts.Add(pts[1]);
                                    if (_m3D.HasMidSideNodes)
                                    {
                                        var endBond = (primaryingIntersectionPts[0] + primaryingIntersectionPts[1]) / 2.0;
                                        primaryingIntersectionPts.Add(endBond);
                                    }

                                    Mesher3D.swap_edge_pts(primaryElPts);
                                    
                                    var bolt_element = new BoltElement(
                                        i,
                                        eIDs,
                                        primaryElPts,
                                        boltingDuration.InstallationStage,
                                        bolt_stage_duration);
                                    // The far part is bonded from installation, so its interface
                                    // starts at the bolt's install stage.
                                    bolt_stack_element.Add(bolt_element);
                                    var bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        boltingDuration.InstallationStage);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);

                                        Mesher3D.swap_edge_pts(primaryingIntersectionPts);
                                        bolt_element = new BoltElement(
                                        i,
                                        eIDs,
                                        primaryingIntersectionPts,
                                        boltingDuration.InstallationStage,
                                        bolt_stage_duration);
                                       
                                    bolt_stack_element.Add(bolt_element);
                                    // The near part's interface starts boltProps.Installation
                                    // stages after bolt installation when a secondary bond exists,
                                    // and at Stage.AFTER_LAST otherwise.
                                    var stage_for_interface = boltProps.IsSecondaryBondLength? 
                                            _staged_project.plus(boltingDuration.InstallationStage,
                                            boltProps.Installation) : Stage.AFTER_LAST;
                                    bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        stage_for_interface);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);
                                    // first element will be the head connection 
                                    primaryBondEndPt = null;
                                }


                            }
                            else if(secondaryBondEndPt != null)
                            {
                                // Same split test as the primary bond, against the secondary bond
                                // point.
                                var discr_pt2primaryBond = new Vector3D(pts[0], secondaryBondEndPt);
                                var discr_pt2primaryBondB = new Vector3D(pts[1], secondaryBondEndPt);

                                var prod = Vector3D.Dot(discr_pt2primaryBond, backwardsDir);
                                var prod2 = Vector3D.Dot(discr_pt2primaryBondB, backwardsDir);
                                // On the last piece, a slightly negative prod2 (above −0.0001 ×
                                // boltLength) counts as reaching the bond end. For length 10 that
                                // threshold is −0.001.
                                if( element_i == boltIntersection_pts.Count -1 )
                                {
                                    if( prod2 < 0 && prod2 > -0.0001 * boltLength)
                                    {
                                        prod2 = 0;
                                    }
                                }
                                // Pieces inside the secondary bond get interfaces that start
                                // boltProps.Installation stages after bolt installation.
                                var liner_installation_stage = _staged_project.plus(boltingDuration.InstallationStage,
                                            boltProps.Installation);
                                if (prod == 0)
                                {
                                    // primaryBondEndPt is coincident with an intersection point on the boundary
                                    secondaryBondEndPt = null;
                                }
                                else if (prod > 0 && prod2 >= 0)
                                {
                                    // all primaryBond element
                                    Mesher3D.swap_edge_pts(pts);
                                    var bolt_element = new BoltElement(
                                    i,
                                    eIDs,
                                    pts,
                                    boltingDuration.InstallationStage,
                                    bolt_stage_duration);
                                    bolt_stack_element.Add(bolt_element);
                                    var bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        liner_installation_stage);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);

                                    // A secondary bond ending exactly at the piece end is used up,
                                    // so the next pieces take the plain branch.
                                    if (prod2 == 0)
                                    {
                                        // primaryBond element
                                        secondaryBondEndPt = null;
                                    }
                                }
                                else if (prod > 0 && prod2 < 0)
                                {
                                    // partial secondary bond element.

                                    var primaryBondPts = new List<Point3D>();

                                    // The split pieces are cloned from the piece start and the
                                    // bond point, so the stored bond point is not shared with the
                                    // elements.
                                    primaryBondPts.Add(((Point3D)pts[0]).Clone() as Point3D);
                                    primaryBondPts.Add(((Point3D)secondaryBondEndPt).Clone() as Point3D);
                                    if (_m3D.HasMidSideNodes)
                                    {
                                        var mid_point = (primaryBondPts[0] + primaryBondPts[1]) / 2.0;
                                        primaryBondPts.Add(mid_point);
                                    }

                                    var secondaryEndInterfaceBondPts = new List<Point3D>();
                                    secondaryEndInterfaceBondPts.Add(((Point3D)secondaryBondEndPt).Clone() as Point3D);
                                    secondaryEndInterfaceBondPts.Add(pts[1]);
                                    if (_m3D.HasMidSideNodes)
                                    {
                                        var mid_point = (secondaryEndInterfaceBondPts[0] + secondaryEndInterfaceBondPts[1]) / 2.0;
                                        secondaryEndInterfaceBondPts.Add(mid_point);
                                    }

                                    Mesher3D.swap_edge_pts(primaryBondPts);
                                    var bolt_element = new BoltElement(
                                        i,
                                        eIDs, 
                                        primaryBondPts,
                                        boltingDuration.InstallationStage,
                                        bolt_stage_duration);
                                    bolt_stack_element.Add(bolt_element);
                                    var bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        liner_installation_stage);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);

                                    Mesher3D.swap_edge_pts(secondaryEndInterfaceBondPts);
                                    bolt_element = new BoltElement(
                                        i,
                                        eIDs, 
                                        secondaryEndInterfaceBondPts,
                                        boltingDuration.InstallationStage,
                                        bolt_stage_duration);
                                    
                                    bolt_stack_element.Add(bolt_element);
                                    // The part beyond the secondary bond gets an interface staged
                                    // at Stage.AFTER_LAST, like unbonded pieces.
                                    bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                        Stage.AFTER_LAST);
                                    bolt_interface_stack_element.Add(bolt_stack_interface_element);
                                    secondaryBondEndPt = null;

                                }


                            }
                            else
                            {
                                // Beyond both bond ends the piece is free, and its interface is
                                // given Stage.AFTER_LAST.
                                Mesher3D.swap_edge_pts(pts);
                                var bolt_element = new BoltElement(
                                    i,
                                    eIDs,
                                    pts,
                                    boltingDuration.InstallationStage,
                                    bolt_stage_duration);
                                bolt_stack_element.Add(bolt_element);
                                var bolt_stack_interface_element = new BoltInterfaceElement(bolt_element,
                                    Stage.AFTER_LAST);
                                bolt_interface_stack_element.Add(bolt_stack_interface_element);
                            }
                           
                        }
                        if(bolt_stack_element.Any())
                        {
                            // Elements were collected from the far end; reversing puts them head
                            // first, and the first becomes bolt_element_first for the head
                            // crossing.
                            bolt_stack_element.Reverse();
                            foreach (var b_elem in bolt_stack_element)
                            {

                                // Compares by reference with the first element after the reversal;
                                // only that one is kept for the head connection.
                                if (b_elem == bolt_stack_element.First())
                                {
                                    bolt_element_first = b_elem;
                                }
                                if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                                {
                                    // just add onto the stack
                                    _boltUID_To_boltElements[bgn.UID].Add(b_elem);
                                }
                                else
                                {
                                    // add to the stack and register for updates
                                    isNewBolt = true;
                                    var bolt_elements = new List<IBoltElement>();
                                    bolt_elements.Add(b_elem);
                                    _boltUID_To_boltElements.Add(bgn.UID, bolt_elements);
                                }

                            }
                        }
                        if (bolt_interface_stack_element.Any())
                        {
                            // Interfaces are reversed the same way so they follow their bodies in
                            // head-to-end order.
                            bolt_interface_stack_element.Reverse();
                            bolt_interface_stack_element.ForEach(
                                (b_interface) =>
                                {
                                    // The entry exists whenever this list is non-empty, because
                                    // every branch that adds an interface also adds a body, and
                                    // bodies create the entry above.
                                    _boltUID_To_boltElements[bgn.UID].Add(b_interface);
                                }
                            );
                        }

                    }
                    else
                    {
                        // Other bolt types get one BoltElement per piece in head-to-end order, and
                        // each also gets an interface with a null stage.
                        var bolt_interface_stack_element = new List<BoltInterfaceElement>();
                        foreach (var pts in boltIntersection_pts)
                        {
                            // IndexOf finds this piece's own position, since every piece is a
                            // separate list, keeping element_cnx and the pieces paired.
                            var eIDs = new List<int>(1) { element_cnx[boltIntersection_pts.IndexOf(pts)] };
                            var bolt_stage_duration = boltingDuration.RemovalStage;
                            if(bgn.BoltAppProps.AutoRemoveInExcavated)
                            {
                                isExcavatedInDuration(eIDs, boltingDuration, out bolt_stage_duration);
                            }
                            var bolt_element = new BoltElement(
                            i,
                            eIDs,
                            pts,
                            boltingDuration.InstallationStage,
                            bolt_stage_duration);
                            if (_boltUID_To_boltElements.ContainsKey(bgn.UID))
                            {
                                // just add onto the stack
                                _boltUID_To_boltElements[bgn.UID].Add(bolt_element);
                            }
                            else
                            {
                                // add to the stack and register for updates
                                isNewBolt = true;
                                var bolt_elements = new List<IBoltElement>();
                                bolt_elements.Add(bolt_element);
                                _boltUID_To_boltElements.Add(bgn.UID, bolt_elements);
                            }
                            // The first piece's element is the one the head crossing attaches to.
                            if (pts == boltIntersection_pts.First())
                            {
                                bolt_element_first = bolt_element;
                            }
                            if (prop.BoltType != BoltType.FULLY_BONDED)
                            {
                                var b_interface = new BoltInterfaceElement(
                                    bolt_element,
                                    null);
                                bolt_interface_stack_element.Add(b_interface);
                            }
                        }
                        if (bolt_interface_stack_element.Any())
                        {
                            bolt_interface_stack_element.ForEach(
                                (b_interface) => {
                                    _boltUID_To_boltElements[bgn.UID].Add(b_interface);
                                }
                            );
                        }
                    }

                    var bolt_head_elemIDs = new List<int>(1);
                    // The head element is the first crossed element, except for tiebacks: their
                    // element_cnx was reversed, so the head is the last entry.
                    if (prop.BoltType != BoltType.TIEBACK_BOLT)
                    {
                        bolt_head_elemIDs.Add(element_cnx.First());
                    }
                    else
                    {
                        bolt_head_elemIDs.Add(element_cnx.Last());
                    }
                    // The head connection's window ends at the bolt removal, or earlier if the
                    // head element is excavated within the duration.
                    var head_stage_duration = boltingDuration.RemovalStage;
                    if(bgn.BoltAppProps.AutoRemoveInExcavated)
                    {
                        isExcavatedInDuration(bolt_head_elemIDs, boltingDuration, out head_stage_duration);
                    }
                    // Head crossings are appended after bodies and interfaces;
                    // update_bolt_connectivity later rebuilds only these crossing elements.
                    constructBoltConnectivity(
                        prop,
                        bgn,
                        boltDir,
                        bolt_head_cnx,
                        bolt_element_first,
                        boltingDuration,head_stage_duration);
                }
            }
            
            // do delegation to whether the bolt element is attached to a face attached to others.
            if (isNewBolt)
            {
                // Hooked once for a bolt node first seen here, so later node or BoltData changes
                // queue this bolt again.
                bgn.PropertyChanged += bolt_PropertyChanged;
                prop.PropertyChanged += bolt_PropertyChanged;
            }

        }

        private void constructPFPElements(PFPGeometryNode pgn)
        {
            // Rebuilds one PFP node's elements. Each start/end pair is cut into per-element
            // PFPElements by discretizeLinearSupport. Every piece gets an INDIVIDUAL interface at
            // its begin, the last piece of a pile also gets a zero-stiffness SPRING at its end,
            // and the head piece gets connection elements to liners found on its head face unless
            // the connection type is FREE.
            if (PFPUID_To_PFPElements.ContainsKey(pgn.UID))
            {
                _pfpUID_To_pfpElements[pgn.UID].Clear();
            }

            // Assumes the parent is a PFPOperationNode carrying PFPData.
            var prop = (pgn.ParentOperation as PFPOperationNode).AppliedProperty as PFPData;
            var duration = (pgn.ParentOperation as PFPOperationNode).Duration;

            var cache_faces = new Dictionary<(string, int), Tuple<List<List<int>>, RTree<int>>>();
            // Tracks whether this PFP node got a new map entry, which decides whether handlers are
            // hooked at the end.
            var isNewBolt = false;
            for(int i = 0; i < pgn.StartLocations.Count; i++)
            {
                var pieceIndex = pgn.PFPIndexToPieceIndex[i];
                var piece = (pgn.ParentOperation as PFPOperationNode).SubEntityPieces[pieceIndex];
                var clonedNorm = (piece.GetNormal() as Vector3D).Clone() as Vector3D;
                clonedNorm.Normalize();
                var subentityTuple = (piece.ViewIndependentNode.UID, piece.RefID);
                List<List<int>> faces = new List<List<int>>();
                RTree<int> faceRTree = new RTree<int>();
                if (cache_faces.ContainsKey(subentityTuple))
                {
                    faces = cache_faces[subentityTuple].Item1;
                    faceRTree = cache_faces[subentityTuple].Item2;
                }
                else if (_m3D.FaceID_To_FaceNodeIDs.ContainsKey(subentityTuple))
                {
                    faces = _m3D.FaceID_To_FaceNodeIDs[subentityTuple];
                    faceRTree = GetFaceRTree(faces);
                    cache_faces[subentityTuple] = Tuple.Create(faces, faceRTree);
                }

                // Unlike bolts, the line runs exactly between the stored start and end locations,
                // with no snapping and no length applied.
                var inputPile = new Tuple<Point3D, Point3D>(
                    pgn.StartLocations[i],
                    pgn.EndLocations[i]);
                Vector3D boltDir = new Vector3D(inputPile.Item1, inputPile.Item2);
                boltDir.Normalize();

                List<int> pile_head_connection_ordering = new List<int>();
                List<int> pile_element_connection_ordering = new List<int>();
                List<List<Point3D>> pileIntersection_pts = new List<List<Point3D>>();
                // The head face comes back in pile_head_connection_ordering and the per-piece
                // elements in pile_element_connection_ordering, parallel to the pieces.
                if (discretizeLinearSupport(inputPile, faces, faceRTree, clonedNorm, duration, out pile_head_connection_ordering, out pile_element_connection_ordering, out pileIntersection_pts))
                {
                    if( _m3D.HasMidSideNodes)
                    {
                        for(int idx = 0; idx < pileIntersection_pts.Count; idx++)
                        {
                            var pts = pileIntersection_pts[idx];
                            // With mid-side nodes each piece gets its midpoint as a third point.
                            var midPtPts = (pts.First() + pts.Last()) / 2.0;
                            pileIntersection_pts[idx].Add(midPtPts);
                        }
                    }

                    IList<PFPConnectionElement> pile_cnxs = new List<PFPConnectionElement>();
                    List<PFPInterfaceElement> pile_interfaces = new List<PFPInterfaceElement>();
                    for( int ptNum = 0; ptNum < pileIntersection_pts.Count(); ptNum++)
                    {

                        var pts = pileIntersection_pts[ptNum];
                        var eIDs = new List<int>(1) { pile_element_connection_ordering[pileIntersection_pts.IndexOf(pts)] };
                        // With auto-removal a piece ends at its element's first excavation within
                        // the duration, if earlier than the operation's removal.
                        var pileStage = duration.RemovalStage;
                        if(pgn.PFPAppProps.AutoRemoveInExcavated)
                        {
                            isExcavatedInDuration(eIDs, duration, out pileStage);
                        }
                        var pileELement = new PFPElement(
                        i,
                        eIDs,
                        pts,
                        duration.InstallationStage,
                        pileStage);

                        PFPInterfaceElement pileInterface;

                        if(_pfpUID_To_pfpElements.ContainsKey(pgn.UID))
                        {
                            _pfpUID_To_pfpElements[pgn.UID].Add(pileELement);
                        }
                        else
                        {
                            isNewBolt = true;
                            var p_elements = new List<IPFPElement>();
                            p_elements.Add(pileELement);
                            _pfpUID_To_pfpElements.Add(pgn.UID, p_elements);
                            
                        }
                        // Every piece gets a begin-location INDIVIDUAL interface; -1 is passed in
                        // the stiffness position.
                        pileInterface = new PFPInterfaceElement(
                                     pileELement,
                                     PFPInterfaceElement.PFPInterfaceType.INDIVIDUAL,
                                     -1,
                                     PFPInterfaceElement.PFPSpringLocation.BEGIN);
                       
                        pile_interfaces.Add(pileInterface);
                        // The spring is added only on the last piece, and only when the data marks
                        // the support as a pile.
                        if ((ptNum == pileIntersection_pts.Count() - 1) && prop.IsPile)
                        {
                            double stiffness = 0;
                            PFPInterfaceElement pileSpring = new PFPInterfaceElement(
                                pileELement,
                                PFPInterfaceElement.PFPInterfaceType.SPRING,
                                stiffness,
                                PFPInterfaceElement.PFPSpringLocation.END);
                            pile_interfaces.Add(pileSpring);
                        }
                            // we want a connection element for the head of the pile regardless--if the 
                            // head of the pile is floating, then these connections do nothing (physically) to restrain it.
                            // Any pile can have a head attachment to pile caps (and so on), so we add it anyway.
                            if ((ptNum == 0) &&
                                (prop.Connection != ConnectionType.FREE))
                            {
                                // we only check a connection at the head of the pile
                                var linerUID = NoLinerUID;
                                // Liners are searched on the head face over the window from
                                // installation to this piece's removal.
                                var linerStageDuration = new BoundaryApplicationDuration(
                                    duration.InstallationStage, pileStage);
                                if (doesLinerExist(
                                    pile_head_connection_ordering,
                                    linerStageDuration,
                                    boltDir,
                                    prop.LiningConnection,
                                    out List<ILiningElement> lnr_elements,
                                    out List<Tuple<LinerInterfaceElement,BoundaryApplicationDuration>> if_elements))
                                {
                                    foreach (var lnr_item in lnr_elements)
                                    {
                                        linerUID = lnr_item.uID;
                                        // Each connection ends at the earlier of the liner's
                                        // removal and the pile's removal. pileStage is the same
                                        // for every liner.
                                        var cnxStage = _staged_project.lessThan(lnr_item.remove_stage, pileStage) ?
                                                    lnr_item.remove_stage : pileStage;
                                        // One connection per liner found, each ending at the
                                        // earlier of the liner's and the pile's removal.
                                        pile_cnxs.Add(
                                            new PFPConnectionElement(
                                                pileELement, linerUID, pile_head_connection_ordering,
                                                lnr_item.install_stage, cnxStage));
                                    }
                            
                                }

                            }
                    }
                    // Interfaces and connections are appended after all of this start's
                    // PFPElements, so each start contributes bodies, then interfaces, then
                    // connections.
                    if( pile_interfaces.Any())
                    {
                        pile_interfaces.ForEach(
                            (p_interface) =>
                            {
                                _pfpUID_To_pfpElements[pgn.UID].Add(p_interface);
                            }
                            );
                    }
                    if (pile_cnxs.Any())
                    {
                        _pfpUID_To_pfpElements[pgn.UID].AddRange(pile_cnxs);
                    }
                }
            }
            // Both the node and its PFPData report to pfp_PropertyChanged once hooked.
            if(isNewBolt)
            {
                pgn.PropertyChanged += pfp_PropertyChanged;
                prop.PropertyChanged += pfp_PropertyChanged;
            }
        }

        private void constructBeamElements(BeamGeometryNode bmgn)
        {
            // Rebuilds one beam node. Only mesh-conforming beams produce elements, one for each
            // mesh edge from GetEdgesAndNormalsOn, and each copies its node positions and keeps
            // the edge node IDs. A non-conforming beam, or a failed edge query, leaves the entry
            // cleared, or absent if it never existed.
            if(_beamUID_To_beamElements.ContainsKey(bmgn.UID))
            {
                _beamUID_To_beamElements[bmgn.UID].Clear();
            }

            var prop = (bmgn.ParentOperation as BeamOperationNode).AppliedProperty as BeamData;
            var duration = (bmgn.ParentOperation as BeamOperationNode).Duration;

            var isNewBeam = false;
            // Runs once, with i = 0, which becomes every element's index.
            for(int i = 0; i < 1; i++)
            {
                // can only have 1 beam elements per pair...
                if (prop.MeshConforming && _m3D.GetEdgesAndNormalsOn(
                        bmgn,
                        out var facesPerEntity,
                        out var normalsPerEntity
                        ))
                {
                    
                    var beamType = BeamElement.BeamElementType.MESHCONFORMING;
                    // facesPerEntity and normalsPerEntity are parallel, so each edge list pairs
                    // with one normal.
                    for (int faces_i = 0; faces_i < facesPerEntity.Count(); faces_i++)
                    { 
                        var faces = facesPerEntity[faces_i];

                        var face_normal = normalsPerEntity[faces_i];

                        
                        foreach (var face in faces)
                        {
                            List<Point3D> beam_nodes = new List<Point3D>(face.Count);
                            // Positions are cloned so beam elements share no point objects with
                            // the mesher.
                            face.ForEach((node_i) => { beam_nodes.Add(((Point3D)_m3D.Nodes[node_i]).Clone() as Point3D);});
                            var beamElement = new BeamElement(
                                beamType,
                                i,
                                beam_nodes,
                                face,
                                duration.InstallationStage,
                                duration.RemovalStage,
                                face_normal);
                            // The first element for a new beam creates the entry and sets
                            // isNewBeam, so handlers are hooked once.
                            if (_beamUID_To_beamElements.ContainsKey(bmgn.UID))
                            {
                                _beamUID_To_beamElements[bmgn.UID].Add(beamElement);
                            }
                            else
                            {
                                isNewBeam = true;
                                _beamUID_To_beamElements.Add(bmgn.UID, new List<BeamElement>() { beamElement });
                            }

                        }
                    }
                }
            }
            if(isNewBeam)
            {
                bmgn.PropertyChanged += beam_PropertyChanged;
                prop.PropertyChanged += beam_PropertyChanged;
            }
        }

        /// <summary>
        /// True when the bolt's type properties enable attached face plates or joint shear; a type
        /// implementing neither interface counts as false. Bolts without either get no crossing
        /// elements.
        /// </summary>
        private bool hasBoltConnectingElements(BoltData bolt_prop)
        {
            var isAttachedFacePlate = (bolt_prop.BoltTypeProps is IBoltFacePlate) ? (bolt_prop.BoltTypeProps as IBoltFacePlate).IsAttachedFacePlates : false;
            var isAttachedJointShear = (bolt_prop.BoltTypeProps is IBoltJointShear) ? (bolt_prop.BoltTypeProps as IBoltJointShear).IsJointShear : false;
            return (isAttachedFacePlate || isAttachedJointShear);
        }

        /// <summary>
        /// Adds the crossing elements at one bolt head: a HINGE crossing for face plates, tied to
        /// the first liner found on the head face or to NoLinerUID when there is none, and one BCJ
        /// crossing per interface interval for joint shear. The bolt's map entry must already
        /// exist, since both kinds are appended to it.
        /// </summary>
        private void constructBoltConnectivity(BoltData bolt_prop, BoltGeometryNode bgn, Vector3D v, List<int> bolt_head_cnx, BoltElement bolt_element_first, BoundaryApplicationDuration duration, Stage rm_stage)
        {
            // bolt to liner connections...
            if (!_boltUID_To_boltElements.ContainsKey(bgn.UID))
            {
                // Without an entry there is no list to append to; constructBoltElements creates
                // the entry before calling here.
                return;
            }
            if (!hasBoltConnectingElements(bolt_prop))
            {
                return;
            }
            // Both flags are read again here, because hasBoltConnectingElements only returns their
            // OR.
            var isAttachedFacePlate = (bolt_prop.BoltTypeProps is IBoltFacePlate) ? (bolt_prop.BoltTypeProps as IBoltFacePlate).IsAttachedFacePlates : false;
            var isAttachedJointShear = (bolt_prop.BoltTypeProps is IBoltJointShear) ? (bolt_prop.BoltTypeProps as IBoltJointShear).IsJointShear : false;


            // make a 'no_liner' string...
            var bolting_duration = new BoundaryApplicationDuration(duration.InstallationStage, rm_stage);
            // Always FIRST_LINER_AT_INSTALL for bolts, so only a liner installed at or before the
            // bolt head's window counts.
            var liner_exists = doesLinerExist(
                bolt_head_cnx, 
                bolting_duration, 
                v, 
                LiningConnectionType.FIRST_LINER_AT_INSTALL,
                out List<ILiningElement> lnr_elements,
                out List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> if_elements);
            if (isAttachedFacePlate)
            {
                var crossingType = BoltCrossingElement.BoltCrossingType.HINGE;
                var linerUID = NoLinerUID;
                // Without a liner the hinge spans the bolt's install stage to rm_stage and names
                // NoLinerUID.
                var linerBoltCnx = new BoltCrossingElement(
                    crossingType,
                    bolt_element_first,
                    v,
                    linerUID,
                    bolt_head_cnx,
                    bolt_element_first.install_stage,
                    rm_stage);
                if (liner_exists)
                {
                    var liner_elem = lnr_elements.First();
                    linerUID = liner_elem.uID;

                    // With a liner the hinge ends at the earlier of the liner's and the bolt's
                    // removal. Example: liner removed at 5, bolt at 7 gives 5.
                    var stage = _staged_project.lessThan(liner_elem.remove_stage, rm_stage) ?
                        liner_elem.remove_stage : rm_stage;
                    linerBoltCnx = new BoltCrossingElement(
                        crossingType,
                        bolt_element_first,
                        v,
                        linerUID,
                        bolt_head_cnx,
                        bolt_element_first.install_stage,
                        stage);
                }
              _boltUID_To_boltElements[bgn.UID].Add(linerBoltCnx);

            }


            // You may have multiple linings attached to a solid.
            var global_if_liner_connection = false;
            // Joint-shear crossings need both a liner and at least one interface interval from
            // doesLinerExist.
            var is_connecting_interface = (liner_exists && 
                                           (if_elements != null) &&
                                           if_elements.Any()) ||
                                           global_if_liner_connection;
            
            
            if (isAttachedJointShear && is_connecting_interface)
            {
                foreach (var if_layer_n_stages in if_elements)
                {
                    // To prevent zero duration interface connections, we need to check 
                    // that the bolting stage overlap the stages of the interface. The first 
                    // and last interface, for example, will not have stages outside of 
                    // liner="Installing" and liner="Removing", respectively.
                    var installStage = _staged_project.lessThan(duration.InstallationStage, if_layer_n_stages.Item2.InstallationStage) ? 
                        if_layer_n_stages.Item2.InstallationStage : duration.InstallationStage;
                    // Each crossing spans the overlap of the bolt window and the interface
                    // interval: the later start and the earlier end. Example: bolt 2 to 8,
                    // interface 4 to 6 gives 4 to 6.
                    var removalStage = _staged_project.lessThan(if_layer_n_stages.Item2.RemovalStage, rm_stage) ?
                        if_layer_n_stages.Item2.RemovalStage : rm_stage;
                    var crossingType = BoltCrossingElement.BoltCrossingType.BCJ;
                    var linerUID = if_layer_n_stages.Item1.uID;
                    var linerBoltCnx = new BoltCrossingElement(
                                    crossingType,
                                    bolt_element_first,
                                    v,
                                    linerUID,
                                    bolt_head_cnx,
                                    installStage,
                                    removalStage);
                    // One BCJ crossing per interval, each naming the interface element's uID as
                    // its liner.
                    _boltUID_To_boltElements[bgn.UID].Add(linerBoltCnx);
                }

            }
        }

        private void update_connectivity()
        {
            // Re-runs head connections for every bolt and PFP leaf in the graph, so crossings and
            // connections point at the current liner elements.
            var bolts = _geometry_graph.getLeaves(false).OfType<BoltGeometryNode>().ToList();
            var piles = _geometry_graph.getLeaves(false).OfType<PFPGeometryNode>().ToList();
            if( bolts.Any() || piles.Any())
            {
               foreach( var bgn in bolts)
                {
                    update_bolt_connectivity(bgn);
                }
               
                foreach( var pgn in piles)
                {
                    update_pile_connectivity(pgn);
                }
            }
        }

        private void update_bolt_connectivity(BoltGeometryNode bgn)
        {
            // Drops this bolt's crossing elements and rebuilds one set for each distinct bID from
            // data kept on an old crossing: head face, first body element, direction and removal
            // stage. Bolts with no connection features, or with no entry, are left alone. A bolt
            // with no crossings ends up with the same bodies and no crossings.
            if (_boltUID_To_boltElements.Any())
            {
                var prop = (bgn.ParentOperation as BoltOperationNode).AppliedProperty as BoltData;
                var duration = (bgn.ParentOperation as PropertyApplicatorNode).Duration;
                if (!hasBoltConnectingElements(prop))
                {
                    return;
                }
                // A bolt with no entry has nothing to reconnect. The surrounding Any() only checks
                // that some bolt has elements.
                if (!_boltUID_To_boltElements.ContainsKey(bgn.UID))
                {
                    return;
                }
                // Split before the reset below, because the reset replaces the map entry.
                var boltCxns = _boltUID_To_boltElements[bgn.UID]
                    .Where(b => b is BoltCrossingElement)
                    .ToList();
                var boltBodies = _boltUID_To_boltElements[bgn.UID]
                    .Where(b => !(b is BoltCrossingElement))
                    .ToList();

                // reset the current bolt elements to just the bolt_body_ones...
                _boltUID_To_boltElements[bgn.UID] = boltBodies;

                // A head with a hinge and BCJ crossings has several crossings with the same bID.
                // Only the first is used, since each rebuild adds every crossing kind for that
                // head.
                var unique_bid = new HashSet<int>();
                foreach (var item in boltCxns)
                {
                    if (item is BoltCrossingElement && !unique_bid.Contains(item.bID))
                    {
                        var bolt_head_cnx = (item as BoltCrossingElement).face_cnx;
                        var bolt_element_first = (item as BoltCrossingElement).bolt_element;
                        // The bolt's own direction is used, as when the crossing was first built.
                        Vector3D v = (item as BoltCrossingElement).bolt_dir.Clone() as Vector3D;
                        // The old crossing's removal stage becomes the end of the new window, and
                        // its stored direction is reused.
                        constructBoltConnectivity(
                            prop,
                            bgn,
                            v,
                            bolt_head_cnx,
                            bolt_element_first,
                            duration, item.remove_stage);
                        unique_bid.Add(item.bID);
                    }
                }
            }
        }

        private void update_pile_connectivity(PFPGeometryNode pgn)
        {
            // Regroups this PFP node's elements by pID and replaces each group's connection
            // elements with ones found against the current liners; groups with no connection are
            // kept as they are. GroupBy keeps first-appearance order, so the flattened list keeps
            // each pID's elements together.
            if(_pfpUID_To_pfpElements.Any())
            {
                var prop = (pgn.ParentOperation as PFPOperationNode).AppliedProperty as PFPData;
                var duration = (pgn.ParentOperation as PFPOperationNode).Duration;
                // FREE supports never got connections, so there is nothing to refresh.
                if (prop.Connection == ConnectionType.FREE)
                {
                    return;
                }
                if (!_pfpUID_To_pfpElements.ContainsKey(pgn.UID))
                {
                    return;
                }
                // reset the current pfp elements to exclude connections...
                var pfpCxns = _pfpUID_To_pfpElements[pgn.UID].GroupBy(p => p.pID).Select(q => q.ToList()).ToList();
                foreach (var cxns in pfpCxns)
                {
                    // Only groups that already had a connection are refreshed; a head with no
                    // liner at first build stays without one.
                    if(cxns.Any(p=> (p is PFPConnectionElement)))
                    {
                        // The first connection in the group supplies the head face, the body
                        // element and the element list for the excavation check.
                        var pfpCnx = cxns.First(p => (p is PFPConnectionElement)) as PFPConnectionElement;

                        // Direction from this pID's start to end location, as used when it was
                        // first built.
                        Vector3D v = new Vector3D(
                            pgn.StartLocations[pfpCnx.pID],
                            pgn.EndLocations[pfpCnx.pID]);
                        v.Normalize();
                        var rm_stage = duration.RemovalStage;
                        if(pgn.PFPAppProps.AutoRemoveInExcavated)
                        {
                            // With auto-removal the window ends at the earliest excavation of the
                            // elements stored on the connection.
                            isExcavatedInDuration(pfpCnx.e_cxn, duration, out rm_stage);
                        }
                        IList<PFPConnectionElement> pile_cnxs = new List<PFPConnectionElement>();
                        var linerUID = NoLinerUID;
                        BoundaryApplicationDuration linerDuration = new BoundaryApplicationDuration(duration.InstallationStage, rm_stage);
                        
                        // The search uses the support's own LiningConnection type, unlike bolts,
                        // which always use FIRST_LINER_AT_INSTALL.
                        if (doesLinerExist(
                            pfpCnx.face_cnx,
                            linerDuration,
                            v,
                            prop.LiningConnection,
                            out List<ILiningElement> lnr_elements,
                            out List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> if_elements))
                        {
                            foreach (var lnr_item in lnr_elements)
                            {
                                linerUID = lnr_item.uID;
                                var cnxStage = _staged_project.lessThan(lnr_item.remove_stage, rm_stage) ?
                                            lnr_item.remove_stage : rm_stage;
                                pile_cnxs.Add(
                                    new PFPConnectionElement(
                                        pfpCnx.pfp_element, linerUID, pfpCnx.face_cnx,
                                        lnr_item.install_stage, cnxStage));
                            }

                        }
                        
                        // Old connections are removed only after the new ones are found; if none
                        // are found the group ends up with no connection.
                        cxns.RemoveAll(p => (p is PFPConnectionElement));
                        cxns.AddRange(pile_cnxs);


                    }
                }
                // Writes back a new flattened list in place of the old one.
                _pfpUID_To_pfpElements[pgn.UID] = pfpCxns.SelectMany(x => x).ToList();

            }
        }

        // This is called recursively for bulky3d materials.  So,
        // we check all the elements that are attached to the face of a given element.
        // We want to check that the parent is not excavated on a different interval.
        // The first 'non-excavated' element will be found.
        // It is possible that the expected_GeometryNode overshoots the parent
        // if its stages overlap prior/subsequent ones.
        private bool doesLinerExist(
            List<int> face,
            BoundaryApplicationDuration duration, 
            Vector3D direction, 
            LiningConnectionType lctype,
            out List<ILiningElement> liner_cnx,
            out List<Tuple<LinerInterfaceElement, BoundaryApplicationDuration>> interface_cnx_duration)
        {
            // Finds the liner elements on a face (matched by sorted corners) that are active for
            // the given window, and the interface elements beyond the chosen liner in the
            // support's direction. Returns false when the face has no entry or no liner qualifies.
            // Both outputs stay null on every false return, and interface_cnx_duration is also
            // null on a true return when no interface qualifies.
            liner_cnx = null;
            interface_cnx_duration = null;
            var face_identifier = get_face_identifier(face);
            if (_face_to_linerElement == null ||
                !_face_to_linerElement.Any() ||
                !_face_to_linerElement.ContainsKey(face_identifier))
            {
                return false;
            }
            StageIntervals stage_intvl = new StageIntervals(_staged_project);
            var attached_liners = new List<LinerElement>(_face_to_linerElement[face_identifier].Count);
            var attached_interfaces = new List<LinerInterfaceElement>(_face_to_linerElement[face_identifier].Count);
            foreach (var lnr in _face_to_linerElement[face_identifier])
            {
                // FIRST_LINER_AT_INSTALL takes liners installed no later than the support and with
                // install before removal. ALL_LINERS takes liners whose interval overlaps the
                // support's. Any other type collects no liners.
                if(lnr is LinerElement && lctype == LiningConnectionType.FIRST_LINER_AT_INSTALL)
                {
                    if( _staged_project.lessThanOrEqual(lnr.install_stage, duration.InstallationStage) &&
                        _staged_project.lessThan(lnr.install_stage, lnr.remove_stage))
                    {
                        attached_liners.Add(lnr as LinerElement);
                    }
                }
                if( lnr is LinerElement && lctype == LiningConnectionType.ALL_LINERS)
                {
                    if( stage_intvl.DoStagesOverlap(
                        duration.InstallationStage, duration.RemovalStage,
                        lnr.install_stage, lnr.remove_stage))
                    {
                        attached_liners.Add(lnr as LinerElement);
                    }
                }

                // Interfaces are collected by overlap for every connection type.
                if (lnr is LinerInterfaceElement)
                {
                    if( stage_intvl.DoStagesOverlap(
                        duration.InstallationStage, duration.RemovalStage,
                        lnr.install_stage, lnr.remove_stage))
                    {
                        attached_interfaces.Add(lnr as LinerInterfaceElement);
                    }
                }

            }
            if (!attached_liners.Any())
            {
                return false;
            }

            // sort for ascending layer
            attached_liners.Sort((x,y)=> { return x.layer.CompareTo(y.layer);});
            // After sorting by layer, the lowest layer's normal decides direction. A support
            // pointing along it (positive dot) connects to the lowest layer, otherwise to the
            // highest.
            var normal = attached_liners.First().normal;
            if (lctype == LiningConnectionType.ALL_LINERS)
            {
                // ALL_LINERS returns every qualifying liner, lowest layer first.
                liner_cnx = attached_liners.Cast<ILiningElement>().ToList();
            }
            else
            {
                var nearest_layer = (Vector3D.Dot(normal, direction) > 0.0) ?
                attached_liners.First() : attached_liners.Last();
                liner_cnx = new List<ILiningElement>(1) { nearest_layer };

            }
            if (!attached_interfaces.Any())
            {
                return true;
            }
            // The interfaces counted lie beyond that layer in the support's direction: higher
            // layers when along the normal, lower layers nearest first otherwise. Example: chosen
            // layer 1 along the normal, with interfaces on layers 0, 2 and 3, keeps 2 and 3.
            var last_layer = liner_cnx.First().layer;
            var attachedIFs = new List<LinerInterfaceElement>();
            if (Vector3D.Dot(normal, direction) > 0.0)
            {
                 attachedIFs =
                attached_interfaces
                .Where((i) =>
                {
                    return i.layer > last_layer;
                })
                .ToList();
            }
            else
            {
                attachedIFs =
                               attached_interfaces
                               .Where((i) =>
                               {
                                   return i.layer < last_layer;
                               })
                               .ToList();
                // Reversed so the interface nearest the chosen liner comes first.
                attachedIFs.Reverse();

            }
            if (!attachedIFs.Any())
            {
                // no attached if_elements...
                return true;
            }

            // The interface stages are merged into stage_intvl.UniqueIntervals. For each interval
            // the first qualifying interface is used, and consecutive intervals served by the same
            // interface merge into one entry with a later removal. Example: intervals 2 to 4 and 4
            // to 6, both served by interface A, give one entry for A from 2 to 6.
            foreach (var item in attachedIFs)
            {
                stage_intvl.AddStaging(item.install_stage, item.remove_stage);
            }
            interface_cnx_duration = new List<Tuple<LinerInterfaceElement,BoundaryApplicationDuration>>();
            foreach (var intval in stage_intvl.UniqueIntervals)
            {
                var nx = (attachedIFs.Where((i) => { return stage_intvl.DoStagesOverlap(intval.Item1, intval.Item2, i.install_stage, i.remove_stage); })).ToList();
                var nxn = nx.FirstOrDefault();
                if (nxn != null)
                {
                    // do not add it twice--liner_constructor rarely doubles up on the interface elements.
                    if (!interface_cnx_duration.Any() || (nxn != interface_cnx_duration.Last().Item1))
                    {
                        interface_cnx_duration.Add(Tuple.Create(nxn, new BoundaryApplicationDuration(intval.Item1, intval.Item2)));
                    }
                    else if (nxn == interface_cnx_duration.Last().Item1)
                    {
                        // Extends the existing tuple's duration in place instead of adding a
                        // second entry.
                        interface_cnx_duration.Last().Item2.RemovalStage = intval.Item2;
                    }
                    // Ok, we're not considering the case where we want DIFFERENT interface elements attached 
                    // at separate intervals.  Since all interface elements will share the stage settings, the import
                    // of the stage descriptors is limited.
                }
            }

            return true;
        }

        // answers whether anything is being sampled--excavation or otherwise
        private bool discretizeLinearSupport(
            Tuple<Point3D, Point3D> geometry, 
            List<List<int>> faces, RTree<int> faceRTree, Vector3D pNormal,
            BoundaryApplicationDuration duration,
            out List<int> support_head_cnx, out List<int> support_element_cxn, out List<List<Point3D>> support_intersection_pts)
        {
            // Cuts a support line into per-element pieces using the triangulated mesh; the first
            // read of _facet_mesh builds it. Returns false when the line misses the mesh, the
            // start cannot be placed on the surface, or a piece cannot be given an element. On
            // success the element and point lists are parallel, and support_head_cnx holds the
            // head face's node IDs.
            var fmsh = _facet_mesh;

            // Maps a hit triangle index to a corrected head face, filled only when the first
            // triangle does not touch the start's own faces.
            var bolt_face_element = new Dictionary<int, List<int>>();
            support_head_cnx = new List<int>();
            support_element_cxn = new List<int>();
            support_intersection_pts = new List<List<Point3D>>();
            var geom1 = ((Point3D)geometry.Item1).Clone() as Point3D;
            var geom2 = ((Point3D)geometry.Item2).Clone() as Point3D;
            // bufferL is 1/1000 of the line length; a 5 m line gets 0.005 m. The query segment is
            // extended by it at both ends, and its square is the distance threshold used below.
            var bufferL = geom1.DistanceTo(geom2) / 1000.0;
            Vector3D v = new Vector3D(geom1, geom2);
            v.Normalize();
            var seg1 = new Segment3D(geom1 - bufferL * v, geom2 + bufferL * v);
            var allHit = new List<HitTriangle>(fmsh.FindClosestTriangle(null, seg1));
            if (!allHit.Any())
            {
                // Means there was no excavation in the direction given.
                // THIS IS DROPPING INPUT:
                return false;
            }
            // Finds the hit nearest the start and drops hits before it in list order; the
            // remaining hits are taken to run along the line from the start.
            var hitI = new Tuple<int, double>(-1, double.MaxValue);
            for (int all_hit_i = 0; all_hit_i < allHit.Count(); all_hit_i++)
            {
                var dist = Point3D.DistanceSquared(allHit[all_hit_i].IntersectionPoint, geom1);
                if( hitI.Item1 < 0 || dist < hitI.Item2)
                {
                    hitI = new Tuple<int, double>(all_hit_i, dist);
                }
            }
            if (hitI.Item1 < allHit.Count() && hitI.Item1 >= 0)
            {
                allHit = new List<HitTriangle>(allHit.GetRange(hitI.Item1, allHit.Count() - hitI.Item1));

            }
            // No usable hit leaves nothing to cut, so the line is rejected.
            if (hitI.Item1 < 0 || !allHit.Any())
                return false;

            var firstHit = allHit.First().TriangleIndex;
            var firstTri = (fmsh.Triangles[firstHit] as IndexTriangle).Clone() as IndexTriangle;
            var pts_bounding_1st_tri = new Point3D[3] {
                    (fmsh.Vertices[firstTri.V1] as Point2D).Clone() as Point3D,
                    (fmsh.Vertices[firstTri.V2] as Point2D).Clone() as Point3D,
                    (fmsh.Vertices[firstTri.V3] as Point2D).Clone() as Point3D
                    };
            // If the corners of the first hit triangle do not each touch a face of the start's
            // sub-entity, the nearest sub-entity face to the start is stored as this triangle's
            // head face.
            if (!IsFaceAttachmentOK(pts_bounding_1st_tri, faces, faceRTree))
            {
                List<int> faceToRespArr = CorrectFaceAttachment(geom1, faces, faceRTree);
                if (faceToRespArr.Any())
                {
                    bolt_face_element[firstHit] = faceToRespArr;
                }
            }

            // Squared distance: a hit counts as at the start when it lies within bufferL of it.
            var thresh = bufferL * bufferL;

            // face corrections: 
            if (Point3D.DistanceSquared(allHit.First().IntersectionPoint, geom1) > thresh)
            {
                // possibility: the bolt is normal to the face, but the bolt is in the center of a triangle, and not near a vertex...
                var orthogonal_pull_dir = v.Clone() as Vector3D;
                // When the first hit is more than bufferL from the start, sideways segments of
                // length 2 × bufferL through the start are tried along two directions
                // perpendicular to the line. The first that hits within bufferL is inserted as the
                // first hit; if neither does, the line is rejected.
                orthogonal_pull_dir.PerpendicularTo(v);
                orthogonal_pull_dir.Normalize();
                var bitangent_pull_dir = Vector3D.Cross(v, orthogonal_pull_dir);
                bitangent_pull_dir.Normalize();
                var pull_options = new List<Vector3D>();
                pull_options.Add(orthogonal_pull_dir);
                pull_options.Add(bitangent_pull_dir);
                var pull_success = false;
                foreach (var pull in pull_options)
                {
                    var left = geom1 - bufferL * pull;
                    var right = geom1 + bufferL * pull;
                    var segTangent = new Segment3D(left, right);
                    var allHitT = fmsh.FindClosestTriangle(null, segTangent);
                    if (allHitT.Any() &&  Point3D.DistanceSquared(allHitT.First().IntersectionPoint, geom1) <= thresh)
                    {
                        allHit.Insert(0, allHitT.First());
                        pull_success = true;
                        break;
                    }
                }
                if (!pull_success)
                {
                    return false;
                }
            }

            // In order to identify which element a given bolt (or supporting entity crosses) we need to know which GeometryNode it is crossing.
            // In some cases, the metal bolt is tangential to the geometry element.
            // The tangential point makes identifying the actual supported element ambiguous.
            // By setting the element identification tangentially, we create duplicate bolt elements within the same element--not good.
            var intersection_groups = new List<List<HitTriangle>>();
            // Hits closer than 1e-9 in squared distance (about 3e-5 apart) join one group, as at a
            // shared edge or vertex. Example: hits at 0, 0, 2 and 5 along the line form groups
            // {0,0}, {2} and {5}.
            if (allHit.Count == 1)
            {

                intersection_groups.Add((new List<HitTriangle> { allHit.First() }));
            }
            else
            {
                int prev = 0;
                for (int hit_i = 1; hit_i < allHit.Count(); hit_i++)
                {
                    var prev_i_pt = allHit[prev].IntersectionPoint;
                    var curr_i_pt = allHit[hit_i].IntersectionPoint;
                    if (Point3D.DistanceSquared(prev_i_pt, curr_i_pt) < 1e-9)
                    {
                        if (!intersection_groups.Any())
                        {
                            intersection_groups.Add(new List<HitTriangle> { allHit[prev], allHit[hit_i] });
                        }
                        else
                        {
                            (intersection_groups.Last()).Add(allHit[hit_i]);
                        }
                    }
                    else
                    {
                        // we separate into another group.
                        if (!intersection_groups.Any())
                        {
                            intersection_groups.Add(new List<HitTriangle> { allHit[prev] });
                            intersection_groups.Add(new List<HitTriangle> { allHit[hit_i] });
                        }
                        else
                        {
                            intersection_groups.Add(new List<HitTriangle> { allHit[hit_i] });
                        }
                    }
                    // prev trails hit_i by one, so each hit is compared with the hit just before
                    // it.
                    prev++;
                }
            }
            // One crossing point: the piece runs from that point to the line end, in the element
            // of the hit triangle or a neighbour containing the piece's midpoint.
            if (intersection_groups.Count() == 1)
            {

                var bt = intersection_groups[0].First();
                var p0 = (bt.IntersectionPoint as Point3D).Clone() as Point3D;
                var p1 = (geom2 as Point3D).Clone() as Point3D;
                // Element from triangle index by floor division, matching construct_facet_mesh's
                // element-ordered triangles.
                var eID = Convert.ToInt32(Math.Floor((double)(bt.TriangleIndex) / (double)(_m3D.NumTrianglesPerElement)));
                var pMidP0P1 = (p0 + p1) / 2.0;
                if (!_m3D.IsInsideElement(eID, pMidP0P1) && !isInsideNeighbouringElement(ref eID, pMidP0P1))
                {
                    return false;
                }
                var triangle_id = bt.TriangleIndex;
                var tri = (fmsh.Triangles[triangle_id] as IndexTriangle).Clone() as IndexTriangle;
                support_head_cnx = !bolt_face_element.ContainsKey(triangle_id) ?
                    new List<int> { tri.V1, tri.V2, tri.V3 } :
                    bolt_face_element[triangle_id];

                support_element_cxn.Add(eID);
                support_intersection_pts.Add(new List<Point3D>(2) { p0, p1 });
                return true;
            }
            else
            {
                // Each pair of consecutive groups bounds one piece. Its element comes from the
                // left group's triangles: first one that contains the midpoint, then the last one,
                // then a neighbour containing it, then the candidate excavated latest. A piece
                // left with eID −1 is skipped.
                for (int analyzed = 0; analyzed < intersection_groups.Count() - 1; analyzed++)
                {
                    var leftP = intersection_groups[analyzed].First().IntersectionPoint;
                    var rightP = intersection_groups[analyzed + 1].First().IntersectionPoint;
                    var eID = -1;
                    var group_element_cnxn = intersection_groups[analyzed].Select((tk) => { return Convert.ToInt32(Math.Floor((double)(tk.TriangleIndex) / (double)(_m3D.NumTrianglesPerElement))); }).ToList();
                    if (group_element_cnxn.Any())
                    {
                        eID = group_element_cnxn.First();
                        var pMidLeftRight = (leftP + rightP) / 2.0;
                        
                        if (!_m3D.IsInsideElement(eID, pMidLeftRight))
                        {
                            if (group_element_cnxn.Count() > 1 && _m3D.IsInsideElement(group_element_cnxn.Last(), pMidLeftRight))
                            {
                                eID = group_element_cnxn.Last();
                            }
                            else if (!isInsideNeighbouringElement(ref eID, pMidLeftRight) && !getLastExcavatedNeighbouringElement(ref eID, group_element_cnxn,duration.InstallationStage, duration.RemovalStage))
                            {
                                eID = -1;
                            }
                        }
                    }
                    if (eID >= 0)
                    {
                        // The head face is taken from the first group, so support_head_cnx is set
                        // only if the first piece gets an element.
                        if (analyzed == 0)
                        {
                            // first bolt body element ordering should be attached to head cnections...
                            var triangle_id = intersection_groups[analyzed].First().TriangleIndex;
                            var tri = (fmsh.Triangles[triangle_id] as IndexTriangle).Clone() as IndexTriangle;
                            support_head_cnx = !bolt_face_element.ContainsKey(triangle_id) ?
                                new List<int> { tri.V1, tri.V2, tri.V3 } :
                                bolt_face_element[triangle_id];
                        }
                        support_element_cxn.Add(eID);
                        support_intersection_pts.Add(new List<Point3D>(2) { leftP, rightP });
                    }
                }

                // take care of the final interval.
                var outP0 = geom1;
                // The final piece starts at the last group. If that point lies within 0.1 ×
                // bufferL of the end (remove_duplicates_tol = 0.01 × bufferL²), it snaps to the
                // end.
                var outP1 = intersection_groups.Any() ? intersection_groups.Last().Last().IntersectionPoint : geom2;
                var remove_duplicates_tol = 0.01 * thresh;
                if (Point3D.DistanceSquared(outP1, geom2) < remove_duplicates_tol)
                {
                    outP1 = geom2;
                }
                // If the last crossing is nearer the start than the end is, a closing piece from
                // it to the end is added, in an element of the last group other than the previous
                // piece's, if one exists.
                if (Point3D.DistanceSquared(outP0, outP1) < Point3D.DistanceSquared(outP0, geom2))
                {
                    var groupCxns = new List<int>(1) { support_element_cxn.Last() };
                    var filteredCnxs = (intersection_groups.Last().Select((tk) => { return Convert.ToInt32(Math.Floor((double)(tk.TriangleIndex) / (double)(_m3D.NumTrianglesPerElement))); }).ToList())
                        .Except(groupCxns).ToList();
                    var elemOut = filteredCnxs.Any() ? filteredCnxs.First() : groupCxns.First();
                    var exitPtMidP = (outP1 + geom2) / 2.0;
                    if (!_m3D.IsInsideElement(elemOut, exitPtMidP) &&
                        !isInsideNeighbouringElement(ref elemOut, exitPtMidP) &&
                        !getLastExcavatedNeighbouringElement(ref elemOut, filteredCnxs, duration.InstallationStage, duration.RemovalStage))
                    {
                        elemOut = -1;
                    }
                    if (elemOut < 0)
                    {
                        return false;
                    }
                    support_element_cxn.Add(elemOut);
                    support_intersection_pts.Add(new List<Point3D>(2) { outP1, geom2 });
                }
                else if (support_intersection_pts.Any())
                {
                    // Otherwise the last piece is redrawn from its own start to exactly geom2,
                    // unless the two points coincide.
                    var last_left = (support_intersection_pts.Last().First() as Point3D).Clone() as Point3D;
                    var cleared_geom2 = (geom2 as Point3D).Clone() as Point3D;
                    if (Point3D.DistanceSquared(last_left, cleared_geom2) > 1e-9)
                    {
                        support_intersection_pts[support_intersection_pts.Count() - 1] = new List<Point3D>(2) { last_left, cleared_geom2 };
                    }
                }
                else
                {
                    // When no piece was built between groups, the whole stretch from the start to
                    // the last crossing becomes one piece, in the first hit's element or a
                    // neighbour containing its midpoint.
                    var eID = Convert.ToInt32(Math.Floor((double)(allHit.First().TriangleIndex) / (double)(_m3D.NumTrianglesPerElement)));
                    var pMidOutP0outP1 = (outP0 + outP1) / 2.0;
                    if (!_m3D.IsInsideElement(eID, pMidOutP0outP1) && !isInsideNeighbouringElement(ref eID, pMidOutP0outP1))
                    {
                        return false;
                    }
                    support_element_cxn.Add(eID);
                    support_intersection_pts.Add(new List<Point3D>(2) { outP0, outP1 });

                }
                return true;
            }


        }

        /// <summary>
        /// Searches the elements connected to ej for one containing p. On success ej becomes that
        /// neighbour and true is returned; otherwise ej is left unchanged.
        /// </summary>
        private bool isInsideNeighbouringElement(ref int ej, Point3D p)
        {
            var neighbours = _m3D.GetElementsConnectedToElement(ej);
            if( neighbours == null)
            {
                return false;
            }
            foreach( var neighbour in neighbours)
            {
                if( _m3D.IsInsideElement(neighbour,p))
                {
                    ej = neighbour;
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Picks, among ej and the given candidates, the element whose first excavation within s_in
        /// to s_out is latest, writes it to ej and returns true whenever the list is non-null.
        /// Example: ej first excavated at 3 and candidates at 5 and 4 makes ej the one excavated at
        /// 5.
        /// </summary>
        private bool getLastExcavatedNeighbouringElement(ref int ej, IList<int> neighbours, Stage s_in, Stage s_out)
        {
            if( neighbours == null)
            {
                return false;
            }

            var id = ej;
            var removalStage = getFirstExcavationStage(id, s_in, s_out);
            foreach(var neighbour in neighbours)
            {
                var neighbourRemovalStage = getFirstExcavationStage(neighbour, s_in, s_out);
                if(_staged_project.lessThan(removalStage, neighbourRemovalStage))
                {
                    id = neighbour;
                    removalStage = neighbourRemovalStage;
                }
            }
            ej = id;
            return true;
        }


        /// <summary>
        /// Maps a mesh element to its geometry node and asks that node for its first excavated
        /// stage between s_in and s_out. Returns null when the node is gone or is not a
        /// geometry-role GeometryNode.
        /// </summary>
        public Stage getFirstExcavationStage(int n, Stage s_in, Stage s_out)
        {
            var gUID = _m3D.ElementID_To_GeometryUID[n];
            if (!_geometry_graph.hasNode(gUID))
            {
                return null;
            }
            var node = _geometry_graph.getNodeFromID(gUID);
            if (!( node is GeometryNode) || !CAD3DGraph.IsGeometryRole(node.Role) )
            {
                return null;
            }
            return (node as GeometryNode).get_first_excavated_stage(_staged_project, s_in, s_out);

        }

        // Find any GeometryNode given a list of element IDs, and return the first excavation to 
        // remove a GeometryNode in this staged project's constraints.
        private bool isExcavatedInDuration(IList<int> eIDs, BoundaryApplicationDuration duration, out Stage removal_stage)
        {
            // Removal becomes the earliest excavation stage among the listed elements found
            // excavated within the duration, starting from the duration's own removal; returns
            // whether any was. Elements with no geometry mapping are ignored. Example: removal 9,
            // with elements excavated at 6 and 4, gives 4.
            var isExcavated = false;
            var newRemovalStage = duration.RemovalStage;
            foreach (var eid in eIDs)
            {
                if(_m3D.ElementID_To_GeometryUID.ContainsKey(eid))
                {
                    var geomUID = _m3D.ElementID_To_GeometryUID[eid];
                    var elemGeomNode = (_geometry_graph.getNodeFromID(geomUID) as GeometryNode);
                    if( elemGeomNode != null && duration.IsVolumeExcavatedInDuration(elemGeomNode, _staged_project, out var exStage))
                    {
                        newRemovalStage = _staged_project.lessThanOrEqual(exStage, newRemovalStage) ? exStage : newRemovalStage;
                        isExcavated = true;
                    }
                }
            }
            removal_stage = newRemovalStage;

            return isExcavated;
        }

        private bool isAutoRemoved(IList<int> eIDs, Stage cInstallStage, Stage cRemoveStage, out Stage autoRemoveStage)
        {
            // Auto-removal applies only when every element has an explicit ExcavationMaterial
            // entry in [install, remove). The result is then the latest of their first such
            // stages. Example: neighbours first excavated at 3 and 5 give 5; if one neighbour has
            // none, the result is false with cRemoveStage.
            autoRemoveStage = cRemoveStage;
            var autoremoveStages = new List<Stage>();
            foreach (var id in eIDs)
            {
                if(_m3D.ElementID_To_GeometryUID.ContainsKey(id))
                {
                    var geomUID = _m3D.ElementID_To_GeometryUID[id];
                    var geometry = _geometry_graph.getNodeFromID(geomUID);
                    if( geometry != null && geometry is GeometryNode)
                    {
                        var stgdPropMap = (geometry as GeometryNode).AppliedProperties;
                        for( var stg = cInstallStage; _staged_project.lessThan(stg, cRemoveStage); stg = _staged_project.next(stg))
                        {
                            if( stgdPropMap.ContainsKey(stg) &&
                                stgdPropMap[stg] is ExcavationMaterial)
                            {
                                autoremoveStages.Add(stg);
                                break;
                            }
                        }
                    }
                }
            }
            // Compares counts: each element adds at most one stage, so equal counts mean every
            // element was excavated.
            if( autoremoveStages.Count() == eIDs.Count())
            {
                autoremoveStages.Sort(
                    (x, y) =>
                    {
                        return (_staged_project.lessThan(x, y)) ? -1 :
                            (_staged_project.lessThanOrEqual(x, y) ? 0 : 1);
                    });
                autoRemoveStage = autoremoveStages.Last();
                return true;

            }
            return false;
        }

        
        /// <summary>
        /// Tests whether the element's centre lies on the normal's side of the face: the vector
        /// from the face centroid (the mean of its node positions) to the element centre must have
        /// a positive dot with the normal. The caller's normal is normalised in place.
        /// </summary>
        private bool isElementOnSide(List<int> face, int eID, Vector3D normal)
        {
            Point3D elemCentre = _m3D.GetElementCentre(eID);
            Point3D faceCentre = new Point3D(0.0, 0.0, 0.0);
            foreach (var corner in face)
            {
                faceCentre += (_m3D.Nodes[corner] as Point3D);
            }
            // Max(1, …) keeps an empty face from dividing by zero.
            faceCentre /= (double)(Math.Max(1, face.Count()));
            Vector3D elemOut = new Vector3D(faceCentre, elemCentre);
            elemOut.Normalize();
            normal.Normalize();
            return (Vector3D.Dot(elemOut, normal) > 0.0);
        }

        /// <summary>
        /// Indexes each face by the bounding box of its first three nodes and stores the face's
        /// list index as the value. The rectangle takes x and y bounds before z bounds, the same
        /// order as every other Rectangle here.
        /// </summary>
        private RTree<int> GetFaceRTree(List<List<int>> faces)
        {
            RTree<int> tree = new RTree<int>();

            var nodes = _m3D.Nodes as IReadOnlyList<Point3D>;
            for (int face_n = 0; face_n < faces.Count; face_n++)
            {
                var face = faces[face_n];
                var min_vtx = new Point3D();
                var max_vtx = new Point3D();
                Utility.ComputeBoundingBox(new List<Point3D>() { nodes[face[0]], nodes[face[1]], nodes[face[2]] }, out min_vtx, out max_vtx);
                var r2 = new Dallatix.RTree.Rectangle(min_vtx.X, min_vtx.Y, max_vtx.X, max_vtx.Y, min_vtx.Z, max_vtx.Z);
                tree.Add(r2, face_n);
            }
            return tree;
        }

        /// <summary>
        /// Checks that every triangle corner lies inside the R-tree box of some face, using a cube
        /// of half-size shortestEdge / 10000 around it. Example: a shortest edge of 0.5 gives a
        /// half-size of 0.00005.
        /// </summary>
        private bool IsFaceAttachmentOK(Point3D[] face_attachment, List<List<int>> faces, RTree<int> fTree)
        {

            double minDist = -1.0;
            for (int i = 0; i < face_attachment.Count(); i++)
            {
                var d = face_attachment[i].DistanceTo(face_attachment[(i + 1) % face_attachment.Count()]);
                minDist = (minDist < 0) ? d : (Math.Min(d, minDist));
            }
            double minDist100Th = minDist / 10000.0;
            foreach (var fa_pt in face_attachment)
            {
                Point3D left = fa_pt - new Point3D(minDist100Th, minDist100Th, minDist100Th);
                Point3D right = fa_pt + new Point3D(minDist100Th, minDist100Th, minDist100Th);
                var r2 = new Dallatix.RTree.Rectangle(left.X, left.Y, right.X, right.Y, left.Z, right.Z);
                var hit_faces = fTree.Intersects(r2);
                if (!hit_faces.Any())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Grows a cube around the start point in 25 equal steps up to the diagonal of the box
        /// covering the tree and the point. At the first step where some candidate face lies within
        /// the step size of the point, the closest such face is returned. Example: diagonal 50
        /// gives steps 2, 4, …, 50. Returns an empty list when there are no faces or nothing is
        /// found.
        /// </summary>
        private List<int> CorrectFaceAttachment(Point3D lpt, List<List<int>> faces, RTree<int> fTree)
        {
            var when_opened_lpt = (lpt as Point3D).Clone() as Point3D;
            if (!faces.Any())
            {
                return new List<int>();
            }
            var bounds = fTree.getBounds();
            var maxBounds = bounds.getMaximumArray();
            var minBounds = bounds.getMinimumArray();
            Point3D min_vtx = new Point3D();
            Point3D max_vtx = new Point3D();
            Utility.BoundingBox(new List<Point3D>() { new Point3D(minBounds), new Point3D(maxBounds), when_opened_lpt }, out min_vtx, out max_vtx);
            var diag_dist = min_vtx.DistanceTo(max_vtx);
            var nadir_increment = 25;
            var minFoundDist = -1.0;
            var correspondingFace_IndexInto_FacesWColliding = -1;
            var exactly_FoundCorresponding_Face = false;
            for (int exp = 1; exp <= nadir_increment; exp++)
            {
                var increment = exp * diag_dist / nadir_increment;
                Point3D faceCheck_left = when_opened_lpt - new Point3D(increment, increment, increment);
                Point3D faceCheck_right = when_opened_lpt + new Point3D(increment, increment, increment);
                var boundbox = new Dallatix.RTree.Rectangle(faceCheck_left.X, faceCheck_left.Y, faceCheck_right.X, faceCheck_right.Y, faceCheck_left.Z, faceCheck_right.Z);
                var candidate_faces = fTree.Intersects(boundbox);
                if (candidate_faces.Any())
                {
                    foreach (var candidate_face_index in candidate_faces)
                    {

                        var face_pts = faces[candidate_face_index];
                        var triangle_candidate = new IndexTriangle(face_pts[0], face_pts[1], face_pts[2]);
                        var distp_pt_origPt = FindDistanceFromTriangle(triangle_candidate, lpt, out var intersect_pt);
                        // Compared with the current half-size, so faces inside the cube but
                        // farther than the step are left for a later step.
                        if (distp_pt_origPt.Item1 <= increment)
                        {
                            if (minFoundDist < 0 || distp_pt_origPt.Item1 < minFoundDist)
                            {
                                correspondingFace_IndexInto_FacesWColliding = candidate_face_index;
                                minFoundDist = distp_pt_origPt.Item1;
                                exactly_FoundCorresponding_Face = true;
                            }
                        }
                    }

                }
                if (exactly_FoundCorresponding_Face)
                {
                    break;
                }
            }

            if (!exactly_FoundCorresponding_Face)
            {
                return new List<int>();
            }
            // Returns the list stored in faces itself, not a copy.
            return faces[correspondingFace_IndexInto_FacesWColliding];
        }


        /// <summary>
        /// Returns a distance pair and a nearest point q. If the point's projection falls inside
        /// the triangle, both distances are the distance to the face and q is p itself. Otherwise q
        /// is the closest point on the nearest edge, Item1 is its distance, and Item2 is the
        /// second-smallest edge distance, or Item1 again when the first edge is nearest.
        /// </summary>
        private Tuple<double, double> FindDistanceFromTriangle(IndexTriangle triangle, Point3D p, out Point3D q)
        {
            _ReminderMsg = true;
            var faceDef = _m3D.Nodes as IReadOnlyList<Point3D>;
            double minDist;

            if (IsClosestToTriangleFace(faceDef[triangle.V1], faceDef[triangle.V2], faceDef[triangle.V3], p, out minDist))
            {
                q = p;
                return Tuple.Create(minDist, minDist);
            }
            else
            {


                var edge12 = new Segment3D(faceDef[triangle.V1], faceDef[triangle.V2]);
                var edge23 = new Segment3D(faceDef[triangle.V2], faceDef[triangle.V3]);
                var edge31 = new Segment3D(faceDef[triangle.V3], faceDef[triangle.V1]);
                var cp12 = edge12.PointAt(edge12.ClosestPointTo(p));
                var cp23 = edge23.PointAt(edge23.ClosestPointTo(p));
                var cp31 = edge31.PointAt(edge31.ClosestPointTo(p));
                var p12 = cp12.DistanceTo(p);
                var p23 = cp23.DistanceTo(p);
                var p31 = cp31.DistanceTo(p);
                var minDist_ = p12;
                var maxDist_ = p12;
                q = cp12;
                // Ties go to the first edge, then the second, because of the strict and non-strict
                // comparisons.
                if (p23 < minDist_ && p23 <= p31)
                {
                    minDist_ = p23;
                    maxDist_ = Math.Min(p12, p31);
                    q = cp23;
                }
                else if (p31 < minDist_ && p31 <= p23)
                {
                    minDist_ = p31;
                    maxDist_ = Math.Min(p12, p23);
                    q = cp31;
                }
                return Tuple.Create(minDist_, maxDist_);
            }
        }

        // Calculate distance between triangle (ABC) and point (p). We know that the point's
        // perpendicular projection is within the triangle's face already.
        // Check whether the segment p to p' where p' is the reflection
        // of triangle plane, the closest the triangle pt.
        private bool IsClosestToTriangleFace(Point3D a, Point3D b, Point3D c, Point3D p, out double dist)
        {

            // Projects the triangle and point into the triangle's plane and checks containment
            // there. If inside, the segment from p to its mirror image across the plane is
            // hit-tested against a one-triangle mesh, and dist is the distance to the hit. A point
            // on the plane gives a zero-length segment and dist 0. An exception, no containment or
            // no hit gives false with dist double.MaxValue.
            try
            {
                var plane = new Plane(a, b, c);
                var a2Dret = plane.Project(a);
                var b2Dret = plane.Project(b);
                var c2Dret = plane.Project(c);
                var p2Dret = plane.Project(p);
                if (Utility.PointInTriangle(p2Dret.X, p2Dret.Y, a2Dret.X, a2Dret.Y, b2Dret.X, b2Dret.Y, c2Dret.X, c2Dret.Y))
                {
                    var p3 = plane.Reflect(p);
                    var seg = new Segment3D(p, p3);
                    if (seg.Length <= 0)
                    {
                        dist = 0;
                        return true;
                    }
                    IList<HitTriangle> triHit = (new Mesh(
                      new Point3D[] { a, b, c }, new IndexTriangle[] { new IndexTriangle(0, 1, 2) })).FindClosestTriangle(null, seg);
                    if (triHit.Any())
                    {
                        var pt_on_tri = triHit.First().IntersectionPoint;
                        dist = p.DistanceTo(pt_on_tri);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                dist = double.MaxValue;
                return false;
            }
            dist = double.MaxValue;
            return false;

        }


        /// <summary>
        /// Ignored while the graph is dormant. Added support-role nodes are only queued by kind.
        /// Removed ones lose their elements, queue entries and handlers at once, and removing a
        /// liner also rebuilds the face lookup so connection searches stop finding its elements.
        /// Other collection actions are ignored.
        /// </summary>
        private void geometryNodes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(_geometry_graph.IsDormant)
            {
                return;
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems == null || e.NewItems.Count <= 0)
                    return;

                foreach (var item in e.NewItems)
                {
                    if(item is BoundaryApplicationGeometryNode && CAD3DGraph.IsSupportRole((item as BoundaryApplicationGeometryNode).Role))
                    {
                        var bcgn = item as BoundaryApplicationGeometryNode;
                        if ( bcgn is LinerGeometryNode)
                        {
                            _regenLinerNodes.Add(bcgn as LinerGeometryNode);
                            // A liner with interfaces is also queued for interface regeneration,
                            // which makes RegenAllJointing true.
                            if ((((bcgn.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData)).HasInterface)
                            {
                                _regenInterfaceNodes.Add(bcgn);
                            }
                        }
                        else if (bcgn is BoltGeometryNode)
                        {
                            _regenBoltNodes.Add(bcgn as BoltGeometryNode);
                        }
                        else if (bcgn is PFPGeometryNode)
                        {
                            _regenPFPNodes.Add(bcgn as PFPGeometryNode);
                        }
                        else if (bcgn is BeamGeometryNode)
                        {
                            _regenBeamNodes.Add(bcgn as BeamGeometryNode);
                        }
                    }
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems == null || e.OldItems.Count <= 0)
                    return;

                var linerRemoved = false;
                foreach (var item in e.OldItems)
                {
                    if( item is BoundaryApplicationGeometryNode && CAD3DGraph.IsSupportRole((item as BoundaryApplicationGeometryNode).Role))
                    {
                        var remove_me = item as BoundaryApplicationGeometryNode;
                        if (remove_me is LinerGeometryNode)
                        {
                            // The entry is removed immediately, not deferred to the next
                            // construction.
                            if (_linerUID_To_linerElements.ContainsKey(remove_me.UID))
                            {
                                _linerUID_To_linerElements.Remove(remove_me.UID);
                            }
                            _regenLinerNodes.Remove(remove_me as LinerGeometryNode);
                            _regenInterfaceNodes.Remove(remove_me);
                            linerRemoved = true;
                            (remove_me as LinerGeometryNode).PropertyChanged -= liner_PropertyChanged;
                            ((remove_me as LinerGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= liner_PropertyChanged;
                        }
                        else if (remove_me is BoltGeometryNode)
                        {
                            if (_boltUID_To_boltElements.ContainsKey(remove_me.UID))
                            {
                                _boltUID_To_boltElements.Remove(remove_me.UID);
                            }
                            _regenBoltNodes.Remove(remove_me as BoltGeometryNode);
                            (remove_me as BoltGeometryNode).PropertyChanged -= bolt_PropertyChanged;
                            ((remove_me as BoltGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= bolt_PropertyChanged;
                        }
                        else if(remove_me is PFPGeometryNode)
                        {
                            if(_pfpUID_To_pfpElements.ContainsKey(remove_me.UID))
                            {
                                _pfpUID_To_pfpElements.Remove(remove_me.UID);
                            }
                            _regenPFPNodes.Remove(remove_me as PFPGeometryNode);
                            (remove_me as PFPGeometryNode).PropertyChanged -= pfp_PropertyChanged;
                            ((remove_me as PFPGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= pfp_PropertyChanged;
                        }
                        else if( remove_me is BeamGeometryNode)
                        {
                            if( _beamUID_To_beamElements.ContainsKey(remove_me.UID))
                            {
                                _beamUID_To_beamElements.Remove(remove_me.UID);
                            }
                            _regenBeamNodes.Remove(remove_me as BeamGeometryNode);
                            (remove_me as BeamGeometryNode).PropertyChanged -= beam_PropertyChanged;
                            ((remove_me as BeamGeometryNode).ParentOperation as PropertyApplicatorNode).AppliedProperty.PropertyChanged -= beam_PropertyChanged;
                        }
                    }
                }
                // Only liner removal changes the face lookup; bolts, PFP supports and beams do not
                // feed it.
                if (linerRemoved)
                {
                    construct_support_accessors();
                }
            }
        }

        private void geometry_graph_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Any geometry node switching between ExcavationMaterial and another material queues
            // every support through SetRegenAllSupports; other property changes do nothing here.
            if (args.PropertyName == "GeometryNodeAppliedProperty")
            {
                var old_value = args.Properties[args.PropertyName].Item1;
                var new_value = args.Properties[args.PropertyName].Item2;

                // We are only worried about if the User converts from excavation into a solid material or vice/versa.
                if ((old_value is ExcavationMaterial && new_value is MaterialProperty && !(new_value is ExcavationMaterial)) ||
                    (old_value is MaterialProperty && !(old_value is ExcavationMaterial) && new_value is ExcavationMaterial))
                {
                    SetRegenAllSupports();

                }
            }
        }

        /// <summary>
        /// Two kinds of sender arrive here. The liner node itself, on an AppliedProperties change,
        /// queues that liner. Its LiningData, on any change, queues every liner whose LiningData
        /// has the same ID. Liners with interfaces are also queued for interface regeneration.
        /// </summary>
        private void liner_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Other property names from the node are ignored.
            if (args.PropertyName == "AppliedProperties" && sender is LinerGeometryNode)
            {
                // the liner property has changed...  Need to change ALL liners of it's type.
                foreach (var liner_elems in _linerUID_To_linerElements)
                {
                    if (_geometry_graph.hasNode(liner_elems.Key))
                    {
                        var liner_node = _geometry_graph.getNodeFromID(liner_elems.Key) as LinerGeometryNode;
                        // Note that only the grouping at hand is important to update.
                        if (liner_node.UID == (sender as LinerGeometryNode).UID)
                        {
                            _regenLinerNodes.Add(liner_node);
                            if (((liner_node.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData).HasInterface)
                            {
                                _regenInterfaceNodes.Add(liner_node);
                            }   
                        }
                        
                    }
                }
            }
            else if (sender is LiningData)
            {
                foreach (var liner_elems in _linerUID_To_linerElements)
                {
                    if (_geometry_graph.hasNode(liner_elems.Key))
                    {
                        var liner_node = _geometry_graph.getNodeFromID(liner_elems.Key) as LinerGeometryNode;
                        var liner_prop = (liner_node.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;
                        var liner_data = sender as LiningData;
                        // Matches by ID, so liners sharing one lining definition are all rebuilt.
                        if (liner_prop.ID == liner_data.ID)
                        {
                            _regenLinerNodes.Add(liner_node);
                            if(liner_data.HasInterface)
                            {
                                _regenInterfaceNodes.Add(liner_node);
                            }
                        }
                    }
                }

            }
        }

        private void bolt_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Same pattern as the liner handler. A bolt is queued only if _facet_mesh is non-null,
            // and reading that property builds the facet mesh on first use, so a missing or empty
            // mesher queues nothing.
            if ((args.PropertyName == "BoltAppProps" || args.PropertyName == "AppliedProperties") &&
                sender is BoltGeometryNode)
            {
                // the mother has changed...
                foreach (var belems in _boltUID_To_boltElements)
                {
                    if (_geometry_graph.hasNode(belems.Key))
                    {
                        var bolt_node = _geometry_graph.getNodeFromID(belems.Key) as BoltGeometryNode;
                        if (bolt_node.UID == (sender as BoltGeometryNode).UID && _facet_mesh != null)
                        {
                            _regenBoltNodes.Add(bolt_node);
                        }
                    }
                }
            }
            else if (sender is BoltData)
            {
                foreach (var belems in _boltUID_To_boltElements)
                {
                    if (_geometry_graph.hasNode(belems.Key))
                    {
                        var bolt_node = _geometry_graph.getNodeFromID(belems.Key) as BoltGeometryNode;
                        var bolt_prop = (bolt_node.ParentOperation as BoltOperationNode).AppliedProperty as BoltData;
                        if ((sender as BoltData).ID == bolt_prop.ID && _facet_mesh != null)
                        {
                            _regenBoltNodes.Add(bolt_node);
                        }
                    }
                }

            }
        }

        private void pfp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Same pattern for PFP nodes and PFPData, including the facet-mesh test.
            if((args.PropertyName == "PFPAppProps" || args.PropertyName == "AppliedProperties") && sender is PFPGeometryNode )
            {
                foreach( var pElems in _pfpUID_To_pfpElements)
                {
                    if( _geometry_graph.hasNode(pElems.Key))
                    {
                        var pile_node = _geometry_graph.getNodeFromID(pElems.Key) as PFPGeometryNode;
                        if(pile_node.UID == (sender as PFPGeometryNode).UID && _facet_mesh != null)
                        {
                            _regenPFPNodes.Add(pile_node);
                        }
                    }
                }
            }
            else if(sender is PFPData)
            {
                foreach (var pElems in _pfpUID_To_pfpElements)
                {
                    if (_geometry_graph.hasNode(pElems.Key))
                    {
                        var pile_node = _geometry_graph.getNodeFromID(pElems.Key) as PFPGeometryNode;
                        var pile_prop = (pile_node.ParentOperation as PFPOperationNode).AppliedProperty as PFPData;
                        var pFP_prop = sender as PFPData;
                        if(pile_prop.ID == pFP_prop.ID && _facet_mesh != null)
                        {
                            _regenPFPNodes.Add(pile_node);
                        }
                    }
                }
            }
        }

      
        private void beam_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The node branch queues a beam without the facet-mesh test; the BeamData branch keeps
            // it.
            if (( args.PropertyName == "BeamAppProps" || args.PropertyName == "AppliedProperties") && sender is BeamGeometryNode)
            {
                foreach( var bElems in _beamUID_To_beamElements)
                {
                    if(_geometry_graph.hasNode(bElems.Key))
                    {
                        var beam_node = _geometry_graph.getNodeFromID(bElems.Key) as BeamGeometryNode;
                        if(beam_node.UID == (sender as BeamGeometryNode).UID)
                        {
                            _regenBeamNodes.Add(beam_node);
                        }
                    }
                }
            }
            else if(sender is BeamData)
            {
                foreach (var bElems in _beamUID_To_beamElements)
                {
                    if (_geometry_graph.hasNode(bElems.Key))
                    {
                        var beam_node = _geometry_graph.getNodeFromID(bElems.Key) as BeamGeometryNode;
                        var beam_prop = (beam_node.ParentOperation as BeamOperationNode).AppliedProperty as BeamData;
                        var beam_data = sender as BeamData;
                        if (beam_prop.ID == beam_data.ID && _facet_mesh != null)
                        {
                            _regenBeamNodes.Add(beam_node);
                        }
                    }
                }
            }
        }

        // on the fly...

        private Mesh _facet_mesh
        {
            // Built on first read from the current mesher and kept in _facet_m3D. It stays null,
            // and is tried again on the next read, while the mesher is missing or empty.
            get
            {
                if (_facet_m3D == null)
                {
                    _facet_m3D = construct_facet_mesh();
                }
                return _facet_m3D;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Supplies the stage ordering and arithmetic (lessThan, next, plus) used for every stage
        /// comparison.
        /// </summary>
        private IStagedProject _staged_project;

        private CAD3DGraph _geometry_graph;
        private Mesher3D _m3D;
        private StagedSolidJointer _solidJointer;
        
        /// <summary>
        /// Map from support node UID to its elements. Builders clear and refill these lists in
        /// place; deserializers replace the whole dictionaries.
        /// </summary>
        private Dictionary<string, IList<ILiningElement>> _linerUID_To_linerElements;
        private Dictionary<string, IList<IBoltElement>> _boltUID_To_boltElements;
        private Dictionary<string, IList<IPFPElement>> _pfpUID_To_pfpElements;
        private Dictionary<string, IList<BeamElement>> _beamUID_To_beamElements;

        /// <summary>
        /// Triangulated copy of the mesher, built on demand by _facet_mesh.
        /// </summary>
        private Mesh _facet_m3D;

        // This handles caching for support elements
        private Dictionary<IReadOnlyList<int>, List<ILiningElement>> _face_to_linerElement;
        // Example:  We have planar shotcrete applied to 126 faces.  When we modify the construct of a shotcrete layer, we do not
        // want to regeneration ALL shotcrete elements...
        public const string NoLinerUID = "none";

        /// <summary>
        /// Set by SetRegenAllSupports and reset at the end of each ConstructSupportElements.
        /// </summary>
        private bool _regenAllSupports = false;
        /// <summary>
        /// Liners whose interfaces need re-jointing; a non-empty set makes RegenAllJointing true.
        /// </summary>
        private HashSet<GeometryNode> _regenInterfaceNodes = new HashSet<GeometryNode>();
        /// <summary>
        /// Pending rebuilds for each kind, filled by event handlers and drained by
        /// ConstructSupportElements; a HashSet keeps a node queued once however many events arrive.
        /// </summary>
        private HashSet<LinerGeometryNode> _regenLinerNodes = new HashSet<LinerGeometryNode>();
        private HashSet<BoltGeometryNode> _regenBoltNodes = new HashSet<BoltGeometryNode>();
        private HashSet<PFPGeometryNode> _regenPFPNodes = new HashSet<PFPGeometryNode>();
        private HashSet<BeamGeometryNode> _regenBeamNodes = new HashSet<BeamGeometryNode>();

        /// <summary>
        /// Owned interface jointer, created in the constructor.
        /// </summary>
        private LinerInterfaceJointer _interfaceJointer;
        private bool _ReminderMsg;
        #endregion
    }
}
