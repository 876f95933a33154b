/*
 * Drives a dialog that removes invalid line segments from geometry nodes. The static
 * TryDetectInvalidLineSegmentsInNodes runs a validity checker over each node and returns one
 * InvalidLineSegmentsResult for each node that has a failing segment. The constructor takes those
 * results and sorts nodes into ones that lose every segment and ones that keep their valid
 * segments, then highlights all invalid segments in a temporary preview. DoRemoval applies both
 * changes through the project's undo/redo manager. CleanUpPreview ends the preview, and nothing in
 * this class calls it.
 */
using System.Collections.Generic;
using System.Linq;
using static LORRAVIA.ImportStructuralElementsFromCSV.PreviewedLineSegmentsCollectionEntity;
using System.Drawing;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ViewModel.ImportStructuralElementsFromCSV
{
    public class RemoveInvalidLineSegmentsVM : DialogViewModelBase
    {
        // preview data
        public bool Previewed = true;

        // other data
        private readonly List<LineSegmentStructuralElementGeometry> _allInvalidSegments = new List<LineSegmentStructuralElementGeometry>();
        /// <summary>
        /// Nodes that keep some segments, each paired with its valid segments and handed to
        /// SnapLineSegmentsAction in DoRemoval.
        /// </summary>
        private readonly List<UndoableSnappedLineSegmentResults> _removedResults = new List<UndoableSnappedLineSegmentResults>();
        /// <summary>
        /// Nodes whose every segment is invalid; these are deleted as a post action rather than
        /// trimmed.
        /// </summary>
        private readonly List<LineSegmentStructuralElementGeometryNode> _nodesToRemove = new List<LineSegmentStructuralElementGeometryNode>();
        // constants
        private static readonly Color HIGHLIGHT_COLOR = Color.Red;
        /// <summary>
        /// Used both as the entity's line weight and as the preview action's weight argument.
        /// </summary>
        private const float PREVIEW_LINE_SEGMENTS_ENTITY_LINE_WEIGHT = 8;    // in pixels

        private readonly string _actionName;
        private readonly string _longActionDescription;
        private readonly string _messageFormat;
        private readonly CAD3DProject _proj;
        private readonly IEnumerable<LineSegmentStructuralElementGeometryNode> _selectedNodes;
        private readonly IPreviewGeometryNodeCreatable _previewNodeCreator;


        /// <summary>
        /// Every argument is checked: proj and previewNodeCreator when they are assigned, the rest
        /// below, and empty strings are rejected just like nulls.
        /// </summary>
        public RemoveInvalidLineSegmentsVM(CAD3DProject proj, IEnumerable<InvalidLineSegmentsResult> invalidResults,
            IEnumerable<LineSegmentStructuralElementGeometryNode> selectedNodes, string defaultTitle, string actionName, string longActionDescription, string messageFormat,
            IPreviewGeometryNodeCreatable previewNodeCreator)
        {
            _proj = proj ?? throw new System.ArgumentNullException(nameof(proj));
            _selectedNodes = selectedNodes;
            _previewNodeCreator = previewNodeCreator ?? throw new System.ArgumentNullException(nameof(previewNodeCreator));

            if (invalidResults == null) throw new System.ArgumentNullException(nameof(invalidResults));
            if (selectedNodes == null) throw new System.ArgumentNullException(nameof(selectedNodes));
            if (string.IsNullOrEmpty(defaultTitle)) throw new System.ArgumentException("Default title must be non-empty.", nameof(defaultTitle));
            if (string.IsNullOrEmpty(actionName)) throw new System.ArgumentException("Action name must be non-empty.", nameof(actionName));
            if (string.IsNullOrEmpty(longActionDescription)) throw new System.ArgumentException("Long action description must be non-empty.", nameof(longActionDescription));
            if (string.IsNullOrEmpty(messageFormat)) throw new System.ArgumentException("Message format must be non-empty.", nameof(messageFormat));

            DefaultTitleValue = defaultTitle;
            _actionName = actionName;
            _longActionDescription = longActionDescription;
            _messageFormat = messageFormat;

            int totalInvalid = 0;
            foreach (var result in invalidResults)
            {
                // A node in which every segment is invalid is deleted. For example, 3 segments
                // with invalid {0,1,2} are removed, while invalid {1} keeps segments 0 and 2.
                if (result.NoValidSegments)
                {
                    _nodesToRemove.Add(result.Node);
                }
                else
                {
                    _removedResults.Add(new UndoableSnappedLineSegmentResults(result.Node, result.ValidSegments));
                }
                // InvalidSegments throws ArgumentOutOfRangeException for an index outside the
                // node's list, so such a result stops construction here.
                _allInvalidSegments.AddRange(result.InvalidSegments);
                totalInvalid += result.InvalidCount;
            }

            // The total fills placeholder {0}; for example, two nodes with 1 and 3 invalid
            // segments give 4.
            InvalidCountMessage = string.Format(_messageFormat, totalInvalid);
            // With no invalid segments, no preview is started and Previewed stays false.
            Previewed = _allInvalidSegments.Any();

            if (Previewed)
            {
                StartPreview();
            }
        }

        public override string DefaultTitle => DefaultTitleValue;
        internal string DefaultTitleValue { get; }

        public string InvalidCountMessage { get; }

        /// <summary>
        /// Does the removal via a snap lines action.
        /// </summary>
        public void DoRemoval()
        {
            // Trimmed nodes go to the snap action. Deletion is queued as a post action only when
            // some node lost all of its segments, so an empty delete is never added.
            var action = new SnapLineSegmentsAction(_removedResults, _actionName);
            if (_nodesToRemove.Any())
            {
                action.PostActions.Add(_proj.GeomGraph.DeleteMultipleNodesAction(_nodesToRemove));
            }
            // Runs asynchronously through the project's long action handler, passing the long
            // description.
            _proj.UndoRedoManager.DoActionAsync(action,
                _proj.LongActionHandler, null, null, _longActionDescription);
        }


        /// <summary>
        /// Checks the validity of all line segments that are contained in the given enumerable of nodes.
        /// Output is one result for each node that contains invalid line segments.
        /// Return true if there were no errors, else returns false and errorMsg contains an error message.
        /// Caller is expected to call this method with a valid checker class
        /// </summary>
        public static bool TryDetectInvalidLineSegmentsInNodes(LineSegmentStructuralElementValidityCheck checker,
            IEnumerable<LineSegmentStructuralElementGeometryNode> nodes,
            out List<InvalidLineSegmentsResult> invalidResults, out string errorMsg)
        {
            errorMsg = string.Empty;
            invalidResults = new List<InvalidLineSegmentsResult>();

            if (checker == null)
            {
                errorMsg = $"Checker is null.";
                return false;
            }
            if (nodes == null)
            {
                errorMsg = $"Nodes enumerable is null.";
                return false;
            }

            // Filled by each TryValidateLineSegments call. Its indices are taken as indices into
            // GeometryDataList, which InvalidLineSegmentsResult relies on.
            List<bool> validities = default;
            try
            {
                foreach (var node in nodes)
                {
                    // Null nodes are skipped, not reported.
                    if(node == null)
                    {
                        continue;
                    }

                    // A checker failure aborts the whole scan and returns false with the checker's
                    // Log. Results gathered before that point stay in invalidResults.
                    if (!checker.TryValidateLineSegments(node.GeometryDataList, out validities))
                    {
                        errorMsg = checker.Log;
                        return false;
                    }
                    var invalidIndices = GetInvalidIndices(validities);
                    // A node whose segments are all valid gives no result, so an all-valid input
                    // returns true with an empty list.
                    if (invalidIndices.Any())
                    {
                        invalidResults.Add(new InvalidLineSegmentsResult(node, invalidIndices));
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception raised while enumerating or checking becomes a false return
                // carrying its message.
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gets the indices of the false values in the list of validities.
        /// </summary>
        private static HashSet<int> GetInvalidIndices(List<bool> validities)
        {
            // For validities [true, false, false] this returns {1, 2}; an empty list gives an
            // empty set.
            var invalidIndices = new HashSet<int>();
            for (int i = 0; i < validities.Count; i++)
            {
                if (!validities[i])
                {
                    invalidIndices.Add(i);
                }
            }
            return invalidIndices;
        }

        #region PreviewInvalidLineSegmentSnaps
        public void StartPreview()
        {
            foreach (var node in _selectedNodes)
            {
                // Deselects the given nodes before the red preview is drawn.
                node.IsSelected = false;
            }

            // Invalid segments from all nodes are drawn together as one red collection entity.
            var collectionEntity = CreateFromSegments(_allInvalidSegments, HIGHLIGHT_COLOR, PREVIEW_LINE_SEGMENTS_ENTITY_LINE_WEIGHT);
            // The preview holds a single entry: the entity with a caption, no property and no
            // label.
            var addedObjects = new List<System.Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> { new System.Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>(collectionEntity, "Preview Invalid Line Segments", null, null) };

            var action = new PreviewTemporaryGeometryAction(_proj.GeomGraph.TemporaryGeom, addedObjects, _proj.GeomGraph.TemporaryGeom.GeometryPool, null,
                                                                        false, null, false, false, 0.15,
                                                                        true, PREVIEW_LINE_SEGMENTS_ENTITY_LINE_WEIGHT);
            // The node creator is attached before the action is handed to SetPreview.
            action.PreviewNodeCreator = _previewNodeCreator;
            _proj.GeomGraph.TemporaryGeom.SetPreview(action, false, false, out _);
        }

        public void CleanUpPreview()
        {
            // Ends the temporary geometry preview but does not restore the selection that
            // StartPreview cleared.
            _proj.GeomGraph.TemporaryGeom.EndPreview();
        }
        #endregion
    }
}
