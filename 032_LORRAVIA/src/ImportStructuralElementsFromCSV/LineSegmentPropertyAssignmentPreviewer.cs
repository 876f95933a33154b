using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Drives line segment preview via <see cref="TemporaryGeometry"/>.
    /// Parses <see cref="LineSegmentStructuralElementGeometry"/> rows, then updates the existing preview node through
    /// <see cref="PreviewLineSegmentStructuralElementGeometryNode.OnSetValidateEntries"/> /
    /// <see cref="PreviewLineSegmentStructuralElementGeometryNode.OnInvalidateEntries"/>.
    /// </summary>
    public class LineSegmentPropertyAssignmentPreviewer
    {
        private readonly TemporaryGeometry _tempGeom;

        /// <summary>Last full parse (same order as data grid rows).</summary>
        private List<LineSegmentStructuralElementGeometry> _geometryList;

        private PreviewLineSegmentStructuralElementGeometryNode _previewNode;

        public LineSegmentPropertyAssignmentPreviewer(TemporaryGeometry tempGeom)
        {
            // A temporary geometry host is required; every preview call goes through it.
            _tempGeom = tempGeom ?? throw new ArgumentNullException(nameof(tempGeom));
        }

        public bool Contains(int rowIndex)
        {
            return _previewNode != null && _previewNode.Entries.ContainsKey(rowIndex);
        }

        public bool StartPreview(LineSegmentRowPropCollection dataRows,
                                LineSegmentGeometryDefinitionType geometryType,
                                LineSegmentStructuralElementForImport structuralElementType)
        {
            // No data grid yet: clear bookkeeping.
            if (dataRows == null)
            {
                // With no data grid, no preview node is created. Later add, invalidate and change
                // calls are ignored until a preview starts.
                _geometryList = new List<LineSegmentStructuralElementGeometry>();
                return false;
            }

            _geometryList = new List<LineSegmentStructuralElementGeometry>(dataRows.Count);
            var entryList = new PreviewLineSegmentEntry[dataRows.Count];
            for (var i = 0; i < dataRows.Count; i++)
            {
                var r = dataRows[i];
                // Every row is parsed and stored, even invalid ones, so _geometryList positions
                // match row indices. AddNewEntries relies on this.
                var geom = LineSegmentFromRowParser.Parse(r, geometryType);
                _geometryList.Add(geom);
                var selectedProp = r.PropertyComboData?.SelectedData as PropertyData;
                // A row gets a preview entry only when it parses, is fully valid and has a
                // PropertyData selected. Otherwise its slot stays null, which keeps the array
                // aligned with the rows.
                var includeStructuralEntry =
                    geom != null && r.IsRowValid && selectedProp != null;
                entryList[i] = includeStructuralEntry
                    ? new PreviewLineSegmentEntry(geom, selectedProp)
                    : null;
            }

            var action = new PreviewLineSegmentStructuralElementAction(
                _tempGeom,
                entryList,
                false,
                structuralElementType);

            _tempGeom.SetPreview(action, false, false, out var newPreviewNodeList);

            // Only the first line segment preview node returned is kept. If there is none,
            // StartPreview returns false and the incremental calls do nothing.
            _previewNode = newPreviewNodeList?.OfType<PreviewLineSegmentStructuralElementGeometryNode>()
                .FirstOrDefault();
            return _previewNode != null;
        }

        /// <summary>Add preview entries for rows with newly assigned properties using the incremental API.</summary>
        public void AddNewEntries(IReadOnlyList<(int RowIndex, PropertyData Property)> indexPropertyList)
        {
            if (indexPropertyList == null || indexPropertyList.Count == 0)
                return;

            // Ignore when the preview has not been started yet.
            if (_previewNode == null || _geometryList == null)
                return;

            var additions = new List<(int RowIndex, PreviewLineSegmentEntry PreviewEntry)>();
            foreach (var (rowIndex, property) in indexPropertyList)
            {
                if (property == null)
                    continue;
                // Indices outside the last full parse are skipped, for example rows added after
                // StartPreview.
                if (rowIndex < 0 || rowIndex >= _geometryList.Count)
                    continue;
                // The stored geometry comes from StartPreview. Edits to a row's geometry made
                // afterwards are not seen here until the preview is restarted.
                var geom = _geometryList[rowIndex];
                if (geom == null)
                    continue;

                additions.Add((rowIndex, new PreviewLineSegmentEntry(geom, property)));
            }

            if (additions.Count == 0)
                return;

            _previewNode.OnSetValidateEntries(additions);
        }

        /// <summary>Remove preview when a row becomes invalid using the invalidate API.</summary>
        public void NullifyEntries(IReadOnlyList<int> indices)
        {
            if (indices == null || indices.Count == 0)
                return;
            // Ignore when the preview has not been started yet.
            if (_previewNode == null)
                return;

            _previewNode.OnInvalidateEntries(indices);
        }

        /// <summary>
        /// Update the preview node for existing entries when the property of those entries changes.
        /// </summary>
        public void ChangePropertyOnEntries(PropertyData property, IReadOnlyList<int> indices)
        {
            if (property == null || indices == null || indices.Count == 0)
                return;

            if (_previewNode == null)
                return;

            _previewNode.OnChangePropertyOnEntries(property, indices);
        }

        public void EndPreview()
        {
            _tempGeom.EndPreview();
        }
    }
}
