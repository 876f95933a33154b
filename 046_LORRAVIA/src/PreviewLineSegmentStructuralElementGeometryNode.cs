using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class PreviewLineSegmentStructuralElementGeometryNode : PrimitiveGeomNode, INonMeshableGeometryNode, ITaggable
    {
        /// <summary>
        /// Keyed by the position in the constructor's input array, so null slots leave gaps and a
        /// key can be absent while still below TotalSegmentsNum.
        /// </summary>
        public Dictionary<int, PreviewLineSegmentEntry> Entries { get; }

        /// <summary>
        /// Fixed at construction as the input array length, null slots included; adding or removing
        /// entries never changes it.
        /// </summary>
        public int TotalSegmentsNum { get; }

        /// <summary>
        /// Every value of the enum, taken once when the class is first used.
        /// </summary>
        public static readonly IReadOnlyCollection<LineSegmentStructuralElementForImport> ValidLineSegmentStructuralElementForImports =
            new List<LineSegmentStructuralElementForImport>(Enum.GetValues(typeof(LineSegmentStructuralElementForImport))
                .Cast<LineSegmentStructuralElementForImport>()).AsReadOnly();

        // Added the event to notify that the entry data in the "Entries" is changed.
        public EventHandler<LineSegmentPreviewPropertyChangedEventArgs> StructuralElementPreviewPropertyChanged;

        // A message appears when setting values for the preview entries, and validation of the entry index fails.
        private readonly string EntryIndexInvalidMessage;

        public PreviewLineSegmentStructuralElementGeometryNode(
            string uid,
            string name,
            LineSegmentStructuralElementForImport structuralElementType,
            PreviewLineSegmentEntry[] entries,
            LabelModel label,
            CAD3DGraph graph,
            bool requiresSubEntities,
            bool initializeLater
        ) : base(uid, name, null, null, label, graph, requiresSubEntities, initializeLater)
        {
            // Appends to whatever NodeType the base constructor set rather than replacing it.
            NodeType += "Prim";
            FileLabel = "PrimitiveGeomNode";
            
            // Always the non-selectable role here; the action that creates the node may overwrite
            // it afterwards.
            Role = CAD3DGraph.PREVIEW_ROLE;
            EntryIndexInvalidMessage = "Invalid entry index for preview " + structuralElementType.ToString() + ".";

            Entries = new Dictionary<int, PreviewLineSegmentEntry>();

            // A null array yields an empty node with TotalSegmentsNum of 0 instead of throwing.
            if (entries != null)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    // Null slots are skipped but still count towards TotalSegmentsNum, e.g. three
                    // slots with one null give two entries and a total of 3.
                    if (entries[i] != null)
                    {
                        Entries.Add(i, entries[i]);
                    }
                }
            }

            TotalSegmentsNum = entries != null ? entries.Length : 0;
        }

        /// <summary>
        /// Set to add or modify a collection of preview line segment entries.
        /// And, notify about LineSegmentStructuralElementEntryUpdate.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public void OnSetValidateEntries(IEnumerable<(int index, PreviewLineSegmentEntry entry)> entriesToSet)
        {
            if (entriesToSet == null) return;
            // Materialised once so the duplicate check, the adds and the event all see the same
            // sequence.
            var updatedEntries = entriesToSet.ToList();
            if (updatedEntries.Count == 0) return;

            // Check if any of the update target index is already registered in the Entries
            if (updatedEntries.Any(pair => Entries.ContainsKey(pair.index)))
            {
                throw new ArgumentException(EntryIndexInvalidMessage);
            }

            // Modify the entries
            foreach (var (index, entry) in updatedEntries)
            {
                Entries.Add(index, entry);
            }

            // Fired only after every entry is in place, so handlers see the final state.
            OnEntriesUpdated(updatedEntries, LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.ADD);
        }

        /// <summary>
        /// Set to remove a collection of preview line segment entries.
        /// And, notify about LineSegmentStructuralElementEntryUpdate.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public void OnInvalidateEntries(IEnumerable<int> indices)
        {
            // Null or empty input returns quietly and raises no event.
            if (indices == null) return;
            var indicesList = indices.ToList();
            if (indicesList.Count == 0) return;

            // Check if any of the target index is not registered in the Entries
            if (indicesList.Any(idx => !Entries.ContainsKey(idx)))
            {
                throw new ArgumentException(EntryIndexInvalidMessage);
            }

            // Captured before removal because handlers of a REMOVE event still need the removed
            // entries.
            var updatedEntries = indicesList.Select(idx => (idx, Entries[idx])).ToArray();

            // Remove the entries
            foreach (var i in indicesList)
            {
                Entries.Remove(i);
            }

            OnEntriesUpdated(updatedEntries, LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.REMOVE);
        }

        /// <summary>
        /// Set certain properties on entries indicated by the indices, NOT all the entries. And, notify about it.
        /// </summary>
        /// <param name="property">The target property type.</param>
        public void OnChangePropertyOnEntries(PropertyData property, IEnumerable<int> indices)
        {
            // Property is checked before indices, so a null property throws even when there is
            // nothing to change.
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (indices == null) return;
            var indicesList = indices.ToList();
            if (indicesList.Count == 0) return;

            // Check if any of the target index is not registered in the Entries
            if (indicesList.Any(idx => !Entries.ContainsKey(idx)))
            {
                throw new ArgumentException(EntryIndexInvalidMessage);
            }

            foreach (var idx in indicesList)
            {
                // Null values are skipped here but still reported in the event.
                if (Entries[idx] == null) continue;
                Entries[idx].Property = property;
            }

            // Built after the assignment so the event carries the updated entries.
            var updatedEntries = indicesList.Select(idx => (idx, Entries[idx])).ToArray();

            OnEntriesUpdated(updatedEntries, LineSegmentPreviewPropertyChangedEventArgs.OperationEnum.CHANGE_PROPERTIES);
        }

        private void OnEntriesUpdated(IEnumerable<(int index, PreviewLineSegmentEntry entry)> updatedEntries, LineSegmentPreviewPropertyChangedEventArgs.OperationEnum operation)
        {
            var args = new LineSegmentPreviewPropertyChangedEventArgs(updatedEntries, operation);
            // Handlers run synchronously on the caller's thread; an exception from one propagates
            // after Entries has already changed.
            StructuralElementPreviewPropertyChanged?.Invoke(this, args);
        }
    }
}
