/*
 * Finds imported bolts that fail the project's validity check, highlights them in a red temporary
 * preview and removes them through one undoable action. TryDetectInvalidBoltsInNodes runs first
 * and produces one InvalidBoltsResult for each node that has invalid bolts. The constructor sorts
 * these into nodes to delete outright and nodes whose bolt list is cut down to its valid bolts,
 * then starts the preview. DoRemoval runs the removal asynchronously, and CleanUpPreview ends the
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;
using LORRAVIA.Bolts;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    /// <summary>
    /// This class handles:
    /// <list type="number">
    /// <item>Detecting invalid imported bolts in the selected nodes</item>
    /// <item>Removing invalid imported bolts</item>
    /// </list>
    /// </summary>
    public class RemoveInvalidBoltsVM : DialogViewModelBase
    {
        public override string DefaultTitle => "Remove Invalid Bolts";

        private readonly CAD3DProject _proj;
        private readonly IEnumerable<ImportedBoltGeometryNode> _selectedNodes;

        private readonly List<ImportedBoltGeometryData> _allInvalidBolts = new();

        /// <summary>
        /// Nodes that keep some bolts, each paired with the bolts that remain.
        /// </summary>
        private readonly List<UndoableSnappedBoltResults> _removedResults = new();
        /// <summary>
        /// Nodes in which every bolt is invalid; these are deleted instead of being left empty.
        /// </summary>
        private readonly List<ImportedBoltGeometryNode> _boltsNodesToRemove = new();
        private const float PREVIEW_BOLTS_ENTITY_LINE_WEIGHT = 8f;

        private static readonly (string, string) SingularForms = ("bolt", "was");
        private static readonly (string, string) PluralForms = ("bolts", "were");
        private static readonly Color HIGHLIGHT_COLOR = Color.Red;
        /// <summary>
        /// "$1 invalid bolt(s) were(was) found."
        /// </summary>
        public string InvalidBoltsNumberMessage { get; private set; }
        /// <summary>
        /// True only when a preview was started, which happens only if at least one invalid bolt
        /// exists.
        /// </summary>
        public bool Previewed = true;

        public RemoveInvalidBoltsVM(CAD3DProject proj,
            IEnumerable<InvalidBoltsResult> invalidResults,
            IEnumerable<ImportedBoltGeometryNode> boltsNodes)
        {
            _proj = proj;
            _selectedNodes = boltsNodes;
            foreach (var result in invalidResults)
            {
                if (result.NoValidBolts)
                    _boltsNodesToRemove.Add(result.BoltsNode); // for empty result, remove the bolts node
                else
                    _removedResults.Add(new UndoableSnappedBoltResults(result.BoltsNode, result.ValidBolts)); // remove invalid bolts

                _allInvalidBolts.AddRange(result.InvalidBolts);
            }

            InvalidBoltsNumberMessage = FormatInvalidBoltsMessage(_allInvalidBolts.Count());

            this.Previewed = _allInvalidBolts.Any();
            if (this.Previewed)
            {
                this.StartPreview();
            }
        }

        private static string FormatInvalidBoltsMessage(int invalidBoltsNum)
        {
            // 1 gives "1 invalid bolt was found."; 0 and 3 give "0 invalid bolts were found." and
            // "3 invalid bolts were found."
            var pluralOrNot = invalidBoltsNum == 1 ? SingularForms : PluralForms;
            return $"{invalidBoltsNum} invalid {pluralOrNot.Item1} {pluralOrNot.Item2} found.";
        }


        public void DoRemoval()
        {
            // Note that the ORDER of the actions is important
            var snapBoltsAction = new SnapBoltsAction(_removedResults, "Remove Invalid Bolts");

            // The deletion is attached as a post action of the bolt replacement, so both run, and
            // are undone, as one step.
            if (_boltsNodesToRemove.Any())
            {
                var deleteBoltNodesAction = _proj.GeomGraph.DeleteMultipleNodesAction(_boltsNodesToRemove);
                snapBoltsAction.PostActions.Add(deleteBoltNodesAction);
            }

            _proj.UndoRedoManager.DoActionAsync(snapBoltsAction, _proj.LongActionHandler, null, null, "Removing invalid bolts");
        }

        /// <summary>
        ///  Return invalid bolt results among multiple <param name="boltsNodes"> bolts nodes.</param>
        /// </summary>
        public static bool TryDetectInvalidBoltsInNodes(
            CAD3DProject project,
            IEnumerable<ImportedBoltGeometryNode> boltsNodes,
            out List<InvalidBoltsResult> invalidBolts,
            out string errorMsg)
        {
            // When the method returns false, invalidBolts may still hold results for nodes checked
            // earlier.
            errorMsg = string.Empty;
            invalidBolts = new List<InvalidBoltsResult>();

            BoltsValidityCheck validityCheck;

            try
            {
                // One validity check object serves all nodes. The first node it cannot validate
                // stops the loop, and the check's log becomes the error message.
                validityCheck = new BoltsValidityCheck(project);

                foreach (var node in boltsNodes)
                {
                    if (!validityCheck.TryValidateBolts(node.BoltGeometryDataList, out List<bool> validities))
                    {
                        errorMsg = validityCheck.Log;
                        return false;
                    }
                    var validIdxs = GetInvalidBoltIndices(validities);
                    // Nodes with no invalid bolts get no result.
                    if (validIdxs.Any())
                    {
                        invalidBolts.Add(new InvalidBoltsResult(node, validIdxs));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during checking becomes a false return carrying its message.
                errorMsg = e.Message;
                return false;
            }

            return true;
        }

        #region Helper methods ----------------------------------------
        /// <summary>
        /// Returns the positions of the false entries: [true, false, false] gives {1, 2}.
        /// </summary>
        private static HashSet<int> GetInvalidBoltIndices(List<bool> validities)
        {
            var invalidIndices = new HashSet<int>();
            int idx = 0;
            foreach (var validity in validities)
            {
                if (!validity)
                {
                    invalidIndices.Add(idx);
                }
                idx++;
            }
            return invalidIndices;
        }

        #endregion

        #region Cross-referenced code

        public void StartPreview()
        {
            // Deselects the nodes being checked, then draws all invalid bolts as one red static
            // entity with thick lines and large head points on the temporary geometry.
            foreach (var selectedNode in this._selectedNodes)
                selectedNode.IsSelected = false;

            var tempBolts = StaticBoltsCollectionEntityCreator.CreateStaticBoltsCollectionEntity(
                this._allInvalidBolts, HIGHLIGHT_COLOR, PREVIEW_BOLTS_ENTITY_LINE_WEIGHT);

            tempBolts.BoltHeadPointSize = 20f;

            var entitiesForPreview = new List<Tuple<Entity, string, PropertyData, LabelModel>>()
            {
                new(tempBolts, "Preview Invalid Bolts", null, null),
            };

            var tempGeomNodePreviewAction = new PreviewTemporaryGeometryAction(_proj.GeomGraph.TemporaryGeom, entitiesForPreview,
                _proj.GeomGraph.TemporaryGeom.GeometryPool, null)
            {
                PreviewNodeCreator = new PreviewSnappingBoltsNodeCreator()
            };

            _proj.GeomGraph.TemporaryGeom.SetPreview(tempGeomNodePreviewAction, false, false, out _);
        }

        public void CleanUpPreview()
        {
            _proj.GeomGraph.TemporaryGeom.EndPreview();
        }
        #endregion
    }

    /// <summary>
    /// A helper class that attaches invalid bolts indices to the <see cref="ImportedBoltGeometryData"/> of an <see cref="ImportedBoltGeometryNode"/>.
    /// </summary>
    public class InvalidBoltsResult
    {
        private readonly HashSet<int> _invalidBoltIndices;

        public InvalidBoltsResult(ImportedBoltGeometryNode boltsNode, HashSet<int> invalidBoltsIndices)
        {
            BoltsNode = boltsNode;
            _invalidBoltIndices = invalidBoltsIndices;
        }

        public ImportedBoltGeometryNode BoltsNode { get; }

        /// <summary>
        /// Evaluated lazily against the node's current bolt list each time it is enumerated: 4
        /// bolts with the invalid set {1, 3} yield bolts 0 and 2.
        /// </summary>
        public IEnumerable<ImportedBoltGeometryData> ValidBolts
        {
            get
            {
                int idx = 0;
                foreach (var g in BoltsNode.BoltGeometryDataList)
                {
                    if (!_invalidBoltIndices.Contains(idx))
                    {
                        yield return g;
                    }
                    idx++;
                }
            }
        }

        public IEnumerable<ImportedBoltGeometryData> InvalidBolts
        {
            get
            {
                // Yields bolts in the set's enumeration order, and throws if an index no longer
                // fits the node's bolt list.
                foreach (var idx in _invalidBoltIndices)
                {
                    if (!BoltsNode.BoltGeometryDataList.IsValidIndex(idx))
                        throw new InvalidOperationException("The invalid bolt index is out of range");

                    yield return BoltsNode.BoltGeometryDataList[idx];
                }
            }
        }
        /// <summary>
        /// The set holds distinct indices, so if its size equals the bolt count and it passes the
        /// index check, it covers every bolt: 3 bolts with {0, 1, 2} give true, and with {0, 2}
        /// give false.
        /// </summary>
        public bool NoValidBolts => BoltsNode.BoltGeometryDataList.ValidIndex(_invalidBoltIndices.ToArray())
            && _invalidBoltIndices.Count() == BoltsNode.BoltGeometryDataList.Count();
    }
}
