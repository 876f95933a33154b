/*
 * Keeps a boundary application's definition as an ordered list of attachments to polyline nodes,
 * and keeps that list valid as those polylines change. It subscribes once per attached node to
 * geometry, reset and intersection-remap events, and turns them into its own
 * ApplicationGeometryChanged and ApplicationMustBeDeleted events. When an intersecting polyline
 * remaps its intersections, the attachments are first translated back to base-segment terms using
 * the old intersections. They are then re-expressed against the new intersection vertices, filled
 * in so that consecutive attachments on one polyline cover every vertex between them, and stripped
 * of consecutive duplicates. Construction goes through a GluePoly that exists only between
 * BeginApplicationConstruction (or an edit) and FinishApplicationConstruction, and
 * PointBoundaryApplication uses it to attach a single point.
 */
using RFCJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /* When creating a new subclass, create new constructor(BoundaryApplication other) for copy constuctor and pass other appropriately into the base
     * Override CopyFrom(BoundaryApplication other) for any new fields to maintain correct listeners for any backup that is done
     * Must implement Clone override
     * */

    [RuntimeType]
    public abstract class BoundaryApplication : ICloneable
    {
        /// <summary>
        /// True from BeginApplicationConstruction or BeginApplicationEdit until
        /// FinishApplicationConstruction; while it is set, BoundaryConstruction holds the live
        /// GluePoly, and GetAttachedPoints reads from it instead of from the attachments.
        /// </summary>
        protected bool _isConstructing = false;
        public bool IsConstructing { get => _isConstructing; }
        /// <summary>
        /// Nodes whose events this instance is currently subscribed to; the set makes subscription
        /// happen once per node even when several attachments share a node, and clearAttachedNodes
        /// unsubscribes exactly these.
        /// </summary>
        readonly HashSet<Polyline2DNode> _attachedNodes = new HashSet<Polyline2DNode>();

        /// <summary>
        /// Order matters: the remap code walks consecutive pairs and fills the vertices between
        /// them. After loading, each attachment needs RelinkProject before its node can be used.
        /// </summary>
        [RFCJson.Serializable]
        protected List<BoundaryPointAttachment> _boundaryAttachments = new List<BoundaryPointAttachment>();
        /// <summary>
        /// Non-null only during construction or editing; FinishApplicationConstruction sets it back
        /// to null.
        /// </summary>
        public GluePoly BoundaryConstruction = null;

        /// <summary>
        /// Raised when an attached node's geometry changes and after an intersection remap has
        /// rewritten the attachments.
        /// </summary>
        public RFCGenericEventHandler ApplicationGeometryChanged;
        /// <summary>
        /// Raised when any attached polyline raises PolylineReset; this class only signals and does
        /// not remove itself.
        /// </summary>
        public RFCGenericEventHandler ApplicationMustBeDeleted;

        /// <summary>
        /// Stored so they can be hooked onto each new GluePoly in initializeBoundaryConstruction;
        /// set them with SetConstructionPointSetListeners before construction starts.
        /// </summary>
        RFCGenericEventHandler _firstPointSetListener;
        RFCGenericEventHandler _secondPointSetListener;

        protected ICAD2DStagedProject _project = null;
        /// <summary>
        /// The project supplies the database and vertex connections that
        /// initializeBoundaryConstruction needs, so an instance from the parameterless constructor
        /// cannot start construction until RelinkProject or CopyFrom provides a project.
        /// </summary>
        public BoundaryApplication(ICAD2DStagedProject project) { _project = project; }
        /// <summary>
        /// All copying goes through the virtual CopyFrom, so a subclass override runs here as well.
        /// </summary>
        public BoundaryApplication(BoundaryApplication other) { CopyFrom(other); }
        protected BoundaryApplication() { }

        /// <summary>
        /// Used after loading or when moving to another project: each attachment resolves its saved
        /// node UID against the project's database. Listeners are not re-attached here;
        /// resetListenersForAttachedNodes does that.
        /// </summary>
        public void RelinkProject(ICAD2DStagedProject project)
        {
            _project = project;
            foreach(var attachment in _boundaryAttachments)
            {
                attachment.RelinkProject(project);
            }
        }

        /// <summary>
        /// Makes this instance mirror other: it drops current subscriptions and adopts other's
        /// project only if this one has none. Other's attachments are relinked before cloning so
        /// their nodes are resolved, and the deep clone keeps later in-place edits from touching
        /// other. This instance keeps its own construction listeners wherever other has none.
        /// </summary>
        public virtual void CopyFrom(BoundaryApplication other)
        {
            //clear existing attachments so no duplicates are put in if using this on a reference object
            clearAttachedNodes();

            //keep project same (since slightly different use case until can actually duplicate objects fully)
            if (_project == null && other._project != null) { _project = other._project; }

            foreach(var attachment in other._boundaryAttachments)
            {
                attachment.RelinkProject(_project);
            }
            _boundaryAttachments = CollectionUtil.DeepClone(other._boundaryAttachments);

            _firstPointSetListener = other._firstPointSetListener != null ? other._firstPointSetListener : _firstPointSetListener;
            _secondPointSetListener = other._secondPointSetListener != null ? other._secondPointSetListener : _secondPointSetListener;
            // Subscriptions follow the copied attachments; without this step a copy would not
            // react to changes in the nodes it points at.
            resetListenersForAttachedNodes();
        }

        protected void initializeBoundaryConstruction()
        {
            // Requires _project to be set.
            BoundaryConstruction = new GluePoly(_project.Database, _project.VertexConnections);
            BoundaryConstruction.FirstPointSet += _firstPointSetListener;
            BoundaryConstruction.SecondPointSet += _secondPointSetListener;
            // Both handlers are added before BeginPolyConstruction, so they are in place for any
            // point-set event raised from then on.
            BoundaryConstruction.BeginPolyConstruction();
        }

        /// <summary>
        /// The flag switches GetAttachedPoints over to reading BoundaryConstruction.
        /// </summary>
        public void BeginApplicationConstruction()
        {
            _isConstructing = true;
            initializeBoundaryConstruction();
        }

        /// <summary>
        /// Overrides turn the GluePoly result into attachments and must read BoundaryConstruction
        /// before calling this base, which discards it.
        /// </summary>
        public virtual void FinishApplicationConstruction()
        {
            _isConstructing = false;
            BoundaryConstruction = null;
        }

        /// <summary>
        /// Only affects GluePolys created afterwards; one already held in BoundaryConstruction
        /// keeps the handlers it was given.
        /// </summary>
        public void SetConstructionPointSetListeners(RFCGenericEventHandler firstPointSetListener, RFCGenericEventHandler secondPointSetListener)
        {
            _firstPointSetListener = firstPointSetListener;
            _secondPointSetListener = secondPointSetListener;
        }

        public abstract object Clone();
        /// <summary>
        /// The PointBoundaryApplication override shown does not read editingFirstPoint.
        /// </summary>
        public abstract void BeginApplicationEdit(bool editingFirstPoint);

        /// <summary>
        /// Classifies pointToCheck against segment segmentIndex of poly. If the point equals the
        /// segment's start or end vertex, vertexIndex is that vertex and the percent stays 0.
        /// Otherwise vertexIndex is -1 and the percent is the distance from the start divided by
        /// the segment length. Distance is used rather than a projection, so the point is taken to
        /// lie on the segment.
        /// </summary>
        protected void getSegmentInfo(LORRAVIA2DPoint pointToCheck, int segmentIndex, Polyline2D poly, out int vertexIndex, out double percentAlongLength)
        {
            percentAlongLength = 0;
            vertexIndex = -1;
            if(poly.GetVertex(segmentIndex) == pointToCheck)
            {
                vertexIndex = segmentIndex;
                return;
            }
            else if(poly.GetVertex(segmentIndex + 1) == pointToCheck)
            {
                vertexIndex = segmentIndex + 1;
                return;
            }

            //if reached here, is mid-segment
            var segmentStart = poly.GetVertex(segmentIndex);
            var wholeSegmentVector = new LORRAVIA2DVector(segmentStart, poly.GetVertex(segmentIndex + 1));
            var segmentVecToPointToCheck = new LORRAVIA2DVector(segmentStart, pointToCheck);
            // 1 - (L - d)/L reduces to d/L; for a segment of length 10 and a point 4 from its
            // start, 1 - 6/10 = 0.4.
            percentAlongLength = 1 - (wholeSegmentVector.Length() - segmentVecToPointToCheck.Length()) / wholeSegmentVector.Length();
        }

        /// <summary>
        /// Removes the three handlers that attachListenerForNode adds; run it before the
        /// attachments are replaced so that nodes no longer referenced stop raising this instance's
        /// events.
        /// </summary>
        protected void clearAttachedNodes()
        {
            //de-attach listener
            foreach (Polyline2DNode node in _attachedNodes)
            {
                node.NodeGeometryChanged -= onAttachedNodeGeometryChanged;
                node.Polyline.PolylineReset -= onAttachedPolylineReset;
                if (node.Polyline is Intersecting2DPolyline intersectingPoly)
                {
                    intersectingPoly.IntersectionRemap -= onAttachedIntersectionRemap;
                }
            }
            _attachedNodes.Clear();
        }

        /// <summary>
        /// Rebuilds subscriptions from scratch, so nodes no longer referenced lose their handlers
        /// and each node still referenced gets exactly one set.
        /// </summary>
        protected void resetListenersForAttachedNodes()
        {
            clearAttachedNodes();

            foreach (var attachment in _boundaryAttachments)
            {
                Polyline2DNode nodeForAttachment = attachment.GetNodeForAttachment();
                attachListenerForNode(nodeForAttachment);
            }
        }

        protected void attachListenerForNode(Polyline2DNode node)
        {
            // HashSet.Add returns false for a node already present, so shared nodes are not
            // subscribed twice and one unsubscribe in clearAttachedNodes is enough.
            if (_attachedNodes.Add(node))
            {
                node.NodeGeometryChanged += onAttachedNodeGeometryChanged;
                node.Polyline.PolylineReset += onAttachedPolylineReset;
                // Only intersecting polylines raise IntersectionRemap, which drives the translate
                // and apply pass below.
                if (node.Polyline is Intersecting2DPolyline intersectingPoly)
                {
                    intersectingPoly.IntersectionRemap += onAttachedIntersectionRemap;
                }
            }
        }

        /// <summary>
        /// A reset on any attached polyline asks listeners to delete the whole application; nothing
        /// here tries to repair the attachments.
        /// </summary>
        protected void onAttachedPolylineReset(object sender)
        {
            ApplicationMustBeDeleted?.Invoke();
        }

        protected void onAttachedNodeGeometryChanged()
        {
            ApplicationGeometryChanged?.Invoke();
        }

        /// <summary>
        /// Order matters: the attachments are first rewritten to base-polyline indices with the old
        /// intersection layout and only then re-expanded with the new layout; reversing the two
        /// steps would read indices against the wrong layout. Listeners hear about the change only
        /// after both steps.
        /// </summary>
        protected void onAttachedIntersectionRemap(object sender, Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> oldIntersections, Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> newIntersections)
        {
            translateToBaseAttachments(sender, oldIntersections);
            applyToIntersectionsFromBase(sender, newIntersections);
            ApplicationGeometryChanged?.Invoke();
        }

        /// <summary>
        /// Returns true at the first attachment whose node is missing from the given set; an empty
        /// attachment list gives false.
        /// </summary>
        public bool AnyAttachmentsToDeletedNodes(HashSet<Polyline2DNode> currentPolylinesInDatabase)
        {
            foreach(var attachment in _boundaryAttachments)
            {
                if (!currentPolylinesInDatabase.Contains(attachment.GetNodeForAttachment()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites attachments on the sender from current indices (base points interleaved with
        /// old intersection points) to base-polyline indices. Attachments are grouped into runs
        /// lying on one base segment, and each run is cut down to its first and last attachment
        /// before these are converted. Attachments on other polylines pass through unchanged, and
        /// nothing happens unless sender is an Intersecting2DPolyline.
        /// </summary>
        protected void translateToBaseAttachments(object sender, Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> oldIntersections)
        {
            if (sender is Intersecting2DPolyline poly)
            {
                // currentIndexToBase maps each current vertex index to the base segment that owns
                // it. Example: 3 base points with old intersections {0: [0.5]} give current
                // indices 0 and 1 -> base 0, 2 -> 1 and 3 -> 2, and ranges 0:(0,2), 1:(2,3),
                // 2:(3,4).
                var currentIndexToBase = new Dictionary<int, int>();
                var baseSegmentsToRange = new Dictionary<int, Tuple<int, int>>(oldIntersections.Count);
                {
                    int count = 0;
                    for (int i = 0; i < poly.BasePoints.Count; i++)
                    {
                        currentIndexToBase[count] = i;

                        //base start index
                        int rangeStart = count++;

                        //intersections
                        if (oldIntersections.TryGetValue(i, out var intersections))
                        {
                            foreach (var _ in intersections)
                            {
                                currentIndexToBase[count++] = i;
                            }
                        }

                        //base end index
                        baseSegmentsToRange[i] = new Tuple<int, int>(rangeStart, count);
                    }
                }

                // Inclusive at both ends, so a vertex on a shared base point fits either
                // neighbouring segment.
                bool isIndexInSegmentRange(int segment, int index)
                {
                    return index <= baseSegmentsToRange[segment].Item2 && index >= baseSegmentsToRange[segment].Item1;
                }
                // True only for base points; intersection vertices lie strictly inside a range.
                bool isIndexAtEndOfSegmentRange(int segment, int index)
                {
                    return index == baseSegmentsToRange[segment].Item1 || index == baseSegmentsToRange[segment].Item2;
                }

                //split up the attachments into pieces based on poly/node of attachment and range based on the original base segments' indices
                var attachmentPieces = new List<Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>>>();
                // A piece is (node, base segment index or -1 for an attachment on another
                // polyline, its attachments in order).
                Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>> currentPiece = null;
                {
                    for (int i = 0; i < _boundaryAttachments.Count; i++)
                    {
                        var attachment = _boundaryAttachments[i];
                        var attachmentNode = attachment.GetNodeForAttachment();
                        // Only attachments whose node's Polyline is the sender are regrouped.
                        if (attachmentNode.Polyline == sender)
                        {
                            int currentIndex = attachment.getIndexForAttachment();
                            // Picks the base segment for a piece that starts at this attachment.
                            // For a vertex attachment followed by one on the same node whose base
                            // index is one lower, the boundary runs backwards, so the segment
                            // ending at this vertex is used (current base 3, next base 2 gives
                            // segment 2). In every other case the current base index is used.
                            int getIndexForNextPiece()
                            {
                                int baseIndexForCurrent = currentIndexToBase[currentIndex];
                                //get what next index in base should be if the next piece shares an attachment
                                //if a shared item is a vertex, then (base index of next - base index of current) should be 1, 0, or -1
                                if (i == _boundaryAttachments.Count - 1) //at the last one
                                {
                                    return baseIndexForCurrent;
                                }
                                else if (attachment is BoundaryVertexAttachment)
                                {
                                    var otherAttachment = _boundaryAttachments[i + 1];
                                    if (attachmentNode == otherAttachment.GetNodeForAttachment())
                                    {
                                        int baseIndexOfOther = currentIndexToBase[otherAttachment.getIndexForAttachment()];
                                        if (baseIndexForCurrent == baseIndexOfOther)
                                        {
                                            return baseIndexForCurrent;
                                        }
                                        else if (baseIndexForCurrent == baseIndexOfOther + 1)
                                        {
                                            return baseIndexForCurrent - 1;
                                        }
                                        //if not one of the above, fall through to return base index of current
                                        return baseIndexForCurrent;
                                    }
                                    else //no
                                    {
                                        return baseIndexForCurrent;
                                    }
                                }
                                else //no
                                {
                                    return baseIndexForCurrent;
                                }
                            }

                            //if on the node we expect
                            if (currentPiece != null)
                            {
                                // Attachments inside the current piece's range join it. A vertex
                                // attachment on a range end also closes the piece and starts the
                                // next one, so that vertex belongs to both pieces and links them.
                                if (isIndexInSegmentRange(currentPiece.Item2, currentIndex))
                                {
                                    currentPiece.Item3.Add(attachment);

                                    if (attachment is BoundaryVertexAttachment && isIndexAtEndOfSegmentRange(currentPiece.Item2, currentIndex))
                                    {
                                        completeCurrentPiece();
                                        currentPiece = new Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>>(attachmentNode,
                                                                                                                     getIndexForNextPiece(),
                                                                                                                     new List<BoundaryPointAttachment>() { attachment });
                                    }
                                }
                                else //not in range of segment
                                {
                                    completeCurrentPiece();
                                    currentPiece = new Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>>(attachmentNode,
                                                                                                                 getIndexForNextPiece(),
                                                                                                                 new List<BoundaryPointAttachment>() { attachment });
                                }
                            }
                            else //no current piece
                            {
                                currentPiece = new Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>>(attachmentNode,
                                                                                                             getIndexForNextPiece(),
                                                                                                             new List<BoundaryPointAttachment>() { attachment });
                            }
                        }
                        else //not on the node we expected
                        {
                            // An attachment on another polyline ends the current run and becomes
                            // its own piece with -1, which keeps the list's original order.
                            completeCurrentPiece();
                            attachmentPieces.Add(new Tuple<Polyline2DNode, int, List<BoundaryPointAttachment>>(attachmentNode,
                                                                                                               -1,
                                                                                                               new List<BoundaryPointAttachment>() { attachment }));
                        }
                    }
                    //complete last piece
                    completeCurrentPiece();

                    // The local function captures currentPiece, so one call both stores and clears
                    // the shared variable.
                    void completeCurrentPiece()
                    {
                        if (currentPiece != null) { attachmentPieces.Add(currentPiece); }
                        currentPiece = null;
                    }
                }
                //convert each attachment piece to reference new segments, then roll that up into a list of the new attachments, which will serve as the new sequence for this application
                var newAttachments = new List<BoundaryPointAttachment>();
                {
                    // Converts one attachment to base terms for base segment index. A vertex at a
                    // range end becomes a vertex at its base index. Example: with range (0,2) and
                    // intersections [0.5], current vertex 1 becomes segment 0 at 0.5.
                    BoundaryPointAttachment getConvertedAttachment(BoundaryPointAttachment attachment, int index)
                    {
                        //operating under the mindset of: if the expectation is these attachments are being moved to a new polyline, you expect one to be a vertex and one to be its mid-segment counterpart
                        //otherwise expect it to be dropped shortly after this conversion completes
                        if (attachment is BoundaryVertexAttachment asVertex)
                        {
                            if (isIndexAtEndOfSegmentRange(index, asVertex.Vertex.Item2))
                            {
                                //expect original to then be on a vertex
                                return new BoundaryVertexAttachment(new Tuple<Polyline2DNode, int>(asVertex.Vertex.Item1, currentIndexToBase[asVertex.Vertex.Item2]));
                            }
                            else
                            {
                                //convert vertex to point on segment
                                int newIndex = asVertex.Vertex.Item2 - baseSegmentsToRange[index].Item1;
                                if (oldIntersections.TryGetValue(index, out var intersections))
                                {
                                    // The first index after the range start is intersection 0,
                                    // hence the minus one.
                                    int intersectionIndex = newIndex - 1;
                                    var newAttachment = new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(asVertex.Vertex.Item1, index),
                                                                                             intersections[intersectionIndex].Item1);
                                    return newAttachment;
                                }
                                else
                                {
                                    //probably intersecting with a segment that will be removed
                                    return attachment;
                                }
                            }
                        }
                        else if (attachment is BoundaryPointOnSegmentAttachment asSegment)
                        {
                            //convert old segment ordinal to the intersection one between the two vertices
                            int newSegmentIndex = asSegment.Segment.Item2 - baseSegmentsToRange[index].Item1;
                            // newSegmentIndex is the sub-segment inside the base segment; the
                            // attachment itself is switched to the base segment index.
                            asSegment.Segment = new Tuple<Polyline2DNode, int>(asSegment.Segment.Item1, index);

                            if (oldIntersections.TryGetValue(index, out var intersections))
                            {
                                //convert percent from when percent was over this whole old base segment, to percent over this new intersection segment
                                int lesserIndex = newSegmentIndex - 1;
                                // Sub-segment k runs from intersection k-1 (or 0) to intersection
                                // k (or 1), and the old percent is mapped linearly into that span.
                                // Example: with intersections [0.5], sub-segment 1 at 0.5 gives
                                // lower 0.5, upper 1, and 0.5*0.5+0.5 = 0.75.
                                double lowerPercent = lesserIndex >= 0 ? intersections[lesserIndex].Item1 : 0;
                                int greaterIndex = lesserIndex + 1;
                                double upperPercent = greaterIndex < intersections.Count && greaterIndex >= 0 ? intersections[greaterIndex].Item1 : 1;

                                double oldPercent = asSegment.PercentDistanceAlongSegment;
                                asSegment.PercentDistanceAlongSegment = (oldPercent * (upperPercent - lowerPercent)) + lowerPercent;
                            }
                            return attachment; //not recreating since it's a reference object, so can modify the member objects freely
                        }

                        return attachment;
                    }

                    // Only the first and last attachment of each piece survive; interior vertices
                    // are dropped here and recreated later by completeAttachments.
                    foreach (var piece in attachmentPieces)
                    {
                        if (piece.Item2 == -1)
                        {
                            //on another polyline, so keep as is
                            newAttachments.Add(piece.Item3.First());
                        }
                        else
                        {
                            newAttachments.Add(getConvertedAttachment(piece.Item3.First(), piece.Item2));
                            if (piece.Item3.Count > 1)
                            {
                                newAttachments.Add(getConvertedAttachment(piece.Item3.Last(), piece.Item2));
                            }
                        }
                    }
                }
                // The list is replaced before cleanUpDefinition so that it can remove consecutive
                // duplicates, such as a shared vertex that ends one piece and starts the next.
                _boundaryAttachments = newAttachments;
                cleanUpDefinition(); //cleanUp after node deletions
            }
        }

        /// <summary>
        /// Re-expresses base-indexed attachments on the sender against the new layout, in which
        /// each base point is followed by the new intersection points of its segment. Vertex
        /// attachments move to their base point's new index. A point on a base segment lands on the
        /// sub-segment containing its percent, or becomes a vertex when it exactly equals an
        /// intersection's percent. A null newIntersections leaves the attachments in base terms.
        /// </summary>
        protected void applyToIntersectionsFromBase(object sender, Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> newIntersections)
        {
            // Rescales a percent over the whole base segment to one over [minPercent, maxPercent];
            // for example, 0.5 between 0.25 and 0.75 gives 0.5.
            double newPercentFromEndPointPercents(double minPercent, double maxPercent, double basePercent)
            {
                return (basePercent - minPercent) / (maxPercent - minPercent);
            }

            if (newIntersections != null)
            {
                if (sender is Intersecting2DPolyline poly)
                {
                    int newPointsCount = 0;
                    // Keys are base point indices and values are their indices in the new layout.
                    // Example: 3 base points with new intersections {1: [0.25, 0.75]} give 0->0,
                    // 1->1 and 2->4, since indices 2 and 3 go to the two intersections.
                    var newPointToBaseMap = new Dictionary<int, int>();
                    {
                        for (int i = 0; i < poly.BasePoints.Count; i++)
                        {
                            newPointToBaseMap[i] = newPointsCount++;
                            if (newIntersections.TryGetValue(i, out var intersections))
                            {
                                newPointsCount += intersections.Count;
                            }
                        }
                    }

                    var basePointRemap = new Dictionary<int, int>(); //from point ordinal count to base ordinal count
                    var newAttachmentPoints = new List<BoundaryPointAttachment>(_boundaryAttachments.Count);
                    for (int i = 0; i < _boundaryAttachments.Count; i++)
                    {
                        var attachment = _boundaryAttachments[i];
                        var attachmentNode = attachment.GetNodeForAttachment();
                        if (attachmentNode.Polyline == sender)
                        {
                            if (attachment is BoundaryVertexAttachment asVertex)
                            {
                                //remap the vertex to its new index
                                int itemIndex = asVertex.Vertex.Item2;
                                // Vertex attachments hold base indices at this point, so one
                                // lookup gives the new index.
                                int indexInNewBase = newPointToBaseMap[itemIndex];
                                basePointRemap[indexInNewBase] = itemIndex;
                                newAttachmentPoints.Add(new BoundaryVertexAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, indexInNewBase)));
                            }
                            else if (attachment is BoundaryPointOnSegmentAttachment asPointOn)
                            {
                                // This is a base segment index, which is the key newIntersections
                                // uses.
                                int segmentIndex = asPointOn.Segment.Item2;
                                double percentAlongSegment = asPointOn.PercentDistanceAlongSegment;
                                if (newIntersections.TryGetValue(segmentIndex, out var intersections))
                                {
                                    for (int j = 0; j < intersections.Count; j++)
                                    {
                                        var intersection = intersections[j];

                                        // An exact match means the point now sits on intersection
                                        // vertex j, which is j+1 places after the segment's base
                                        // point.
                                        if(intersection.Item1 == asPointOn.PercentDistanceAlongSegment)
                                        {
                                            int atIndex = newPointToBaseMap[segmentIndex] + j + 1;
                                            basePointRemap[atIndex] = segmentIndex;
                                            newAttachmentPoints.Add(new BoundaryVertexAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, atIndex)));
                                            break;
                                        }
                                        else if(j == 0 && intersection.Item1 > percentAlongSegment)
                                        {
                                            //insert attachment before
                                            double newPercent = newPercentFromEndPointPercents(0, intersection.Item1, percentAlongSegment);
                                            // Before the first intersection, the point stays on
                                            // the sub-segment that starts at the base point
                                            // itself; 0.1 before an intersection at 0.4 becomes
                                            // 0.25.
                                            int atIndex = newPointToBaseMap[segmentIndex];
                                            basePointRemap[atIndex] = segmentIndex;
                                            newAttachmentPoints.Add(new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, atIndex), newPercent));
                                            break;
                                        }
                                        else if (intersection.Item1 < percentAlongSegment && j == intersections.Count - 1)
                                        {
                                            //insert attachment after
                                            double newPercent = newPercentFromEndPointPercents(intersection.Item1, 1, percentAlongSegment);
                                            // After the last intersection, the sub-segment starts
                                            // at intersection j, so its index is j+1 past the base
                                            // point.
                                            int atIndex = newPointToBaseMap[segmentIndex] + j + 1;
                                            basePointRemap[atIndex] = segmentIndex;
                                            newAttachmentPoints.Add(new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, atIndex), newPercent));
                                            break;
                                        }
                                        else
                                        {
                                            // Between intersections j and j+1: with [0.25, 0.75]
                                            // and percent 0.5 on base segment 1, the index is
                                            // 1+0+1 = 2 and the percent is (0.5-0.25)/0.5 = 0.5.
                                            var nextIntersection = intersections[j + 1];
                                            if(intersection.Item1 < percentAlongSegment && nextIntersection.Item1 > percentAlongSegment )
                                            {
                                                double newPercent = newPercentFromEndPointPercents(intersection.Item1, nextIntersection.Item1, percentAlongSegment);
                                                int atIndex = newPointToBaseMap[segmentIndex] + j + 1;
                                                basePointRemap[atIndex] = segmentIndex;
                                                newAttachmentPoints.Add(new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, atIndex), newPercent));
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no intersections on the segment, the sub-segment is the
                                    // whole segment, so only the index moves and the percent
                                    // stays.
                                    int atIndex = newPointToBaseMap[segmentIndex];
                                    basePointRemap[atIndex] = segmentIndex;
                                    newAttachmentPoints.Add(new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, atIndex), asPointOn.PercentDistanceAlongSegment));
                                }
                            }
                        }
                        else
                        {
                            //add it in since it's on another polyline, so don't worry about the changes happening to the sender
                            newAttachmentPoints.Add(attachment);
                        }
                    }
                    //set all the new attachment points to the new list now so that the rest of this code can check which polylines make sense between vertices from change to new order
                    _boundaryAttachments = newAttachmentPoints;

                    //update the connections between old vertices with new intersection vertices accordingly
                    completeAttachments(newPointToBaseMap, basePointRemap, poly);
                }
            }
        }

        /// <summary>
        /// Walks consecutive attachment pairs and, when both are on the same node of the
        /// intersecting polyline, inserts a vertex attachment for every index strictly between
        /// them. The call in applyToIntersectionsFromBase passes its base-to-new map first and its
        /// new-to-base map second. It ends with cleanUpDefinition.
        /// </summary>
        protected void completeAttachments(Dictionary<int, int> basePointRemap, Dictionary<int, int> newPointToBaseMap, Intersecting2DPolyline intersectingPolyline)
        {
            var completedAttachments = new List<BoundaryPointAttachment>();
            // The last attachment has no successor and is appended after the loop; Last() needs
            // the list to be non-empty.
            for (int i = 0; i < _boundaryAttachments.Count - 1; i++)
            {
                var attachment = _boundaryAttachments[i];
                completedAttachments.Add(attachment);

                Polyline2DNode attachmentNode = attachment.GetNodeForAttachment();
                if (attachmentNode.Polyline == intersectingPolyline)
                {
                    var nextAttachment = _boundaryAttachments[i + 1];
                    if (attachmentNode == nextAttachment.GetNodeForAttachment()) //if these are on the same polyline, need to ensure every segment in between is attached
                    {
                        int indexOfCurrAttachment = attachment.getIndexForAttachment();
                        int nextAttachmentIndex = nextAttachment.getIndexForAttachment();
                        
                        //if poly is polygon and wrapped around the point count well, need to remap appropriately to keep logic below correct
                        if(intersectingPolyline.IsPolygon && Math.Abs(newPointToBaseMap[indexOfCurrAttachment] - newPointToBaseMap[nextAttachmentIndex]) > 1)
                        {
                            // For a polygon pair that spans the wrap, the current index is
                            // replaced by the new index of the base point at the other end (the
                            // last base point for base 0, the first for the last). This keeps the
                            // fill below from walking the long way around.
                            int pointCountMinus1 = intersectingPolyline.BasePoints.Count - 1;
                            if(newPointToBaseMap[indexOfCurrAttachment] == 0) //at base 0 == end - 1
                            {
                                indexOfCurrAttachment = basePointRemap[pointCountMinus1];
                            }
                            else if (newPointToBaseMap[indexOfCurrAttachment] == pointCountMinus1)
                            {
                                indexOfCurrAttachment = basePointRemap[0];
                            }
                        }

                        // Direction follows the indices, so fills run backwards when the boundary
                        // traverses the polyline in reverse.
                        int increment = nextAttachmentIndex > indexOfCurrAttachment ? 1 : -1;

                        // Exclusive of nextAttachmentIndex, because the next attachment itself is
                        // added on the following iteration.
                        bool inRangeToAdd(int index)
                        {
                            if (increment == 1)
                            {
                                return index < nextAttachmentIndex;
                            }
                            return index > nextAttachmentIndex;
                        }

                        // A segment attachment with index k lies after vertex k, so moving forward
                        // the end is raised to k+1 to include vertex k; inRangeToAdd sees the new
                        // value because it captures the variable. Example: vertex 2 followed by a
                        // point on segment 4 adds vertices 3 and 4.
                        if (nextAttachment is BoundaryPointOnSegmentAttachment && increment == 1) nextAttachmentIndex++;

                        //for all in between of which there are guaranteed to be at least one, add completeAttachment inbetween
                        for (int j = indexOfCurrAttachment + increment; inRangeToAdd(j); j += increment)
                        {
                            completedAttachments.Add(new BoundaryVertexAttachment(new Tuple<Polyline2DNode, int>(attachmentNode, j)));
                        }
                    }
                }
            }

            //add in the final attachment
            completedAttachments.Add(_boundaryAttachments.Last());

            _boundaryAttachments = completedAttachments;
            cleanUpDefinition(); //cleanUp after node deletions
        }

        /// <summary>
        /// Removes each attachment that IsEqualTo the one before it, so runs collapse to one.
        /// Removals are collected first because the list cannot change while foreach enumerates it.
        /// For both attachment types shown, IsEqualTo(null) is false, so the first entry is kept.
        /// </summary>
        protected void cleanUpDefinition()
        {
            var attachmentsToDelete = new List<BoundaryPointAttachment>();
            BoundaryPointAttachment last = null;
            foreach (var attachment in _boundaryAttachments)
            {
                if (attachment.IsEqualTo(last))
                {
                    attachmentsToDelete.Add(attachment);
                }
                last = attachment;
            }

            foreach (var attachment in attachmentsToDelete)
            {
                _boundaryAttachments.Remove(attachment);
            }
        }

        /// <summary>
        /// Call before discarding an application so attached nodes stop raising its events.
        /// </summary>
        public void DisconnectListeners()
        {
            clearAttachedNodes();
        }
    }

    /// <summary>
    /// A boundary application whose construction and editing use only the GluePoly's first point.
    /// </summary>
    public class PointBoundaryApplication : BoundaryApplication
    {
        public PointBoundaryApplication(ICAD2DStagedProject project) : base(project) { }
        public PointBoundaryApplication(BoundaryApplication other) : base(other) { }
        public PointBoundaryApplication() { }

        /// <summary>
        /// Goes through the copy constructor, so the clone gets deep-cloned attachments and its own
        /// subscriptions.
        /// </summary>
        public override object Clone()
        {
            return new PointBoundaryApplication(this);
        }

        /// <summary>
        /// Replaces the attachments with one taken from the GluePoly's first point: a vertex
        /// attachment when the point equals an end of the picked segment, otherwise a point on that
        /// segment at its percent. Subscriptions are rebuilt before the base call discards
        /// BoundaryConstruction, which this method reads.
        /// </summary>
        public override void FinishApplicationConstruction()
        {
            _boundaryAttachments.Clear();
            var attachmentVertex = BoundaryConstruction.FirstPointNode;
            int segmentIndex = BoundaryConstruction.FirstPointSegmentIndex;
            getSegmentInfo(BoundaryConstruction.FirstPoint, segmentIndex, attachmentVertex.Polyline, out var vertexIndex, out double percentAlongLength);
            if (vertexIndex >= 0)
            {
                _boundaryAttachments.Add(new BoundaryVertexAttachment(new Tuple<Polyline2DNode, int>(attachmentVertex, vertexIndex)));
            }
            else
            {
                _boundaryAttachments.Add(new BoundaryPointOnSegmentAttachment(new Tuple<Polyline2DNode, int>(attachmentVertex, segmentIndex), percentAlongLength));
            }
            resetListenersForAttachedNodes();
            base.FinishApplicationConstruction();
        }

        /// <summary>
        /// Starts a new GluePoly seeded with the position of the current first attachment; this
        /// needs at least one attachment.
        /// </summary>
        public override void BeginApplicationEdit(bool editingFirstPoint)
        {
            _isConstructing = true;
            initializeBoundaryConstruction();
            var firstAttachment = _boundaryAttachments.First();
            BoundaryConstruction.SetFirstPointTemp(firstAttachment.GetVertex());
        }

        /// <summary>
        /// Replaces the whole definition with one vertex and rebuilds the subscriptions.
        /// </summary>
        public void SetOnVertex(Tuple<Polyline2DNode, int> vertexToAttach)
        {
            _boundaryAttachments.Clear();
            _boundaryAttachments.Add(new BoundaryVertexAttachment(vertexToAttach));
            resetListenersForAttachedNodes();
        }

        /// <summary>
        /// Appends without clearing, so repeated calls build up several points; only the new node
        /// is subscribed, and a node that is already subscribed is skipped.
        /// </summary>
        public void AttachToVertex(Tuple<Polyline2DNode, int> vertexToAttach)
        {
            _boundaryAttachments.Add(new BoundaryVertexAttachment(vertexToAttach));
            attachListenerForNode(vertexToAttach.Item1);
        }

        /// <summary>
        /// While constructing, returns null until a first point has been picked and then that point
        /// alone. Otherwise Select computes positions lazily each time the result is enumerated, so
        /// they follow the nodes' current geometry.
        /// </summary>
        public IEnumerable<LORRAVIA2DPoint> GetAttachedPoints()
        {
            if (_isConstructing)
            {
                if (BoundaryConstruction.FirstPoint == null)
                {
                    return null;
                }
                return new List<LORRAVIA2DPoint>() { BoundaryConstruction.FirstPoint };
            }
            else
            {
                return _boundaryAttachments.Select(va => va.GetVertex());
            }
        }
    }
}
