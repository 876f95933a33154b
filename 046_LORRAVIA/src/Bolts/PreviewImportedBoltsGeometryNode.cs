/*
 * Holds imported bolts in a preview graph node, keyed by their position in the original import
 * array. Three mutators change properties, add entries or remove entries. Each first checks the
 * indices against BoltEntries, then applies the change, then raises BoltPropertyChanged with the
 * affected pairs and the operation kind. TotalBoltsNum keeps the original array length and does
 * not follow adds or removals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace LORRAVIA.Bolts
{
    public class PreviewImportedBoltsGeometryNode : PrimitiveGeomNode
    {
        /// <summary>
        /// Keys are indices into the import array, and null slots leave gaps: an array [a, null, c]
        /// gives keys 0 and 2.
        /// </summary>
        public Dictionary<int, PreviewImportedBoltEntry> BoltEntries { get; }
        /// <summary>
        /// A public delegate field rather than an event; handlers run after the dictionary has
        /// already changed.
        /// </summary>
        public EventHandler<ImportedBoltPropertyChangedEventArgs> BoltPropertyChanged;
        public int TotalBoltsNum { get; }
        private const string BOLT_ENTRY_INDEX_INVALID_EXCEPTION_MESSAGE
            = "It has invalid Bolt entry index.";

        public PreviewImportedBoltsGeometryNode(string uid, string name, PreviewImportedBoltEntry[] importedBoltEntries, LabelModel label,
            CAD3DGraph graph, bool requiresSubEntities, bool initializeLater)
            : base(uid, name, null, null, label, graph, requiresSubEntities, initializeLater, null, null,
                null)
        {
            NodeType += "Prim";
            FileLabel = "PrimitiveGeomNode";
            Role = CAD3DGraph.PREVIEW_ROLE;

            BoltEntries = new Dictionary<int, PreviewImportedBoltEntry>();
            for (var i = 0; i < importedBoltEntries.Length; i++)
            {
                //Initialize to null is also fine
                if (importedBoltEntries[i] != null)
                {
                    this.BoltEntries.Add(i, importedBoltEntries[i]);
                }
            }

            this.TotalBoltsNum = importedBoltEntries.Length;
        }

        public void OnChangeBoltPropertyOnEntries(BoltData newBoltProp, IEnumerable<int> entryIndices)
        {
            // All indices are validated before anything is changed, so one bad index leaves every
            // entry untouched; the null-property check comes second.
            if (entryIndices.Any(idx => !BoltEntries.ContainsKey(idx)))
            {
                throw new ArgumentException(BOLT_ENTRY_INDEX_INVALID_EXCEPTION_MESSAGE);
            }

            if (newBoltProp == null)
            {
                throw new ArgumentNullException("Bolt property cannot be null.");
            }

            foreach (var idx in entryIndices)
            {
                // Entries added through OnSetValidateBoltEntries may be null, so this guard is
                // needed.
                if (BoltEntries[idx] != null)
                {
                    BoltEntries[idx].BoltProperty = newBoltProp;
                }
                //if not exist, skip updating
            }

            // entryIndices is enumerated three times, so a lazy sequence must give the same
            // indices each time; duplicate indices appear twice in the event.
            var updatedBolts = entryIndices.Select(idx => (idx, BoltEntries[idx])).ToArray();
            this.OnBoltEntriesUpdated(updatedBolts, ImportedBoltPropertyChangedEventArgs.OperationEnum.CHANGE_PROPERTIES);
        }

        public void OnSetValidateBoltEntries(IEnumerable<(int, PreviewImportedBoltEntry)> entriesToSet)
        {
            // This is the reverse check: every index must be absent. A duplicate inside
            // entriesToSet makes Add throw partway, keeping earlier additions and raising no
            // event.
            if (entriesToSet.Any(pair => this.BoltEntries.ContainsKey(pair.Item1)))
            {
                throw new ArgumentException(BOLT_ENTRY_INDEX_INVALID_EXCEPTION_MESSAGE);
            }

            foreach (var (entryIdx, entry) in entriesToSet)
            {
                this.BoltEntries.Add(entryIdx, entry);
            }

            OnBoltEntriesUpdated(entriesToSet.ToArray(), ImportedBoltPropertyChangedEventArgs.OperationEnum.ADD_BOLTS);
        }

        public void OnInvalidateBoltEntries(IEnumerable<int> invalidatedEntryIndices)
        {
            if (invalidatedEntryIndices.Any(idx => !this.BoltEntries.ContainsKey(idx)))
            {
                throw new ArgumentException(BOLT_ENTRY_INDEX_INVALID_EXCEPTION_MESSAGE);
            }

            // Pairs are captured before removal so the event still carries the removed entries.
            var removedPair = invalidatedEntryIndices.Select(idx => (idx, this.BoltEntries[idx])).ToArray();
            foreach (var idx in invalidatedEntryIndices)
            {
                BoltEntries.Remove(idx);
            }
            OnBoltEntriesUpdated(removedPair, ImportedBoltPropertyChangedEventArgs.OperationEnum.REMOVE_BOLTS);
        }

        private void OnBoltEntriesUpdated(IEnumerable<(int, PreviewImportedBoltEntry)> updatedBolts, ImportedBoltPropertyChangedEventArgs.OperationEnum operation)
        {
            var args = new ImportedBoltPropertyChangedEventArgs(updatedBolts, operation);
            // Does nothing when there are no handlers.
            BoltPropertyChanged?.Invoke(this, args);
        }
    }
}
