using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA.Bolts
{
    public class PreviewEditImportedBoltsGeometryNode : PrimitiveGeomNode
    {
        /// <summary>
        /// Raised by hand after each edit, because the collection's own change handling is turned
        /// off during the edit. Senders receive BoltEntries.
        /// </summary>
        public EventHandler<NotifyCollectionChangedEventArgs> BoltEntriesCollectionChanged;

        public DelayedObservableCollection<ImportedBoltGeometryData> BoltEntries { get; }
        public ImportedBoltProperty PreviewProperty { get; }
        public ImportedBoltGeometryNode BoundBoltsNode { get; }

        public PreviewEditImportedBoltsGeometryNode(string uid, string name, IEnumerable<ImportedBoltGeometryData> boltEntriesToPreview, 
            ImportedBoltProperty propertyToPreview, ImportedBoltGeometryNode boundBoltsNode,
            LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater) : base(uid, name, null, null, label, graph, requiresSubEntities, initializeLater)
        {
            NodeType += "Prim";
            FileLabel = nameof(PrimitiveGeomNode);
            Role = CAD3DGraph.PREVIEW_ROLE;
            BoltEntries = new DelayedObservableCollection<ImportedBoltGeometryData>(boltEntriesToPreview);
            // The property is cloned, so preview edits do not touch the property of the bound
            // node.
            PreviewProperty = propertyToPreview.Clone() as ImportedBoltProperty;
            BoundBoltsNode = boundBoltsNode;
        }

        /// <summary>
        /// Append new bolt entries (which should be assumed all as valid ones)
        /// to the bolt entries collection
        /// </summary>
        /// <param name="newBoltEntries"></param>
        public void OnAppendNewBoltEntries(IEnumerable<ImportedBoltGeometryData> newBoltEntries)
        {
            BoltEntries.DisableHandleCollectionChanged();
            var beforeAppendCount = BoltEntries.Count;
            var newBoltEntriesList = newBoltEntries.ToList();
            BoltEntries.AddRange(newBoltEntriesList);
            BoltEntries.EnableHandleCollectionChanged();

            // A single Add event covers the whole batch and starts at the old count, instead of
            // one event per item.
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newBoltEntriesList, beforeAppendCount);
            BoltEntriesCollectionChanged?.Invoke(this.BoltEntries, e);
        }

        public void OnInsertNewBoltEntry(int idxToInsert, ImportedBoltGeometryData newBoltEntry)
        {
            // Count itself is allowed, which appends at the end.
            if (idxToInsert < 0 || idxToInsert > BoltEntries.Count)
            {
                throw new ArgumentException(INDEX_OUT_OF_RANGE_MESSAGE);
            }

            BoltEntries.DisableHandleCollectionChanged();
            BoltEntries.Insert(idxToInsert, newBoltEntry);
            BoltEntries.EnableHandleCollectionChanged();

            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newBoltEntry, idxToInsert);
            BoltEntriesCollectionChanged?.Invoke(this.BoltEntries, e);
        }

        /// <summary>
        /// Remove the bolt entries at the given indices
        /// from the bolt entries collection
        /// </summary>
        /// <param name="toDelete"></param>
        public void OnDeleteBoltEntries(IEnumerable<int> toDelete)
        {
            // The collection is rebuilt from the kept entries. Indices that are duplicated or out
            // of range in toDelete have no effect, but the Remove event still carries toDelete as
            // given.
            var valids = Enumerable.Range(0, BoltEntries.Count).Except(toDelete)
                .Where(idx => IndexValid(idx, BoltEntries.Count)).Select(idx => BoltEntries[idx]).ToArray();

            BoltEntries.DisableHandleCollectionChanged();
            BoltEntries.Clear();
            BoltEntries.AddRange(valids);
            BoltEntries.EnableHandleCollectionChanged();

            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, toDelete);
            BoltEntriesCollectionChanged?.Invoke(this.BoltEntries, e);
        }

        public void OnSetBoltEntry(int idx, ImportedBoltGeometryData boltEntry)
        {
            if (!IndexValid(idx, BoltEntries.Count))
            {
                throw new ArgumentException(INDEX_OUT_OF_RANGE_MESSAGE);
            }

            BoltEntries.DisableHandleCollectionChanged();
            var originalBoltEntry = BoltEntries[idx];
            BoltEntries[idx] = boltEntry;
            BoltEntries.EnableHandleCollectionChanged();

            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, boltEntry, originalBoltEntry, idx);
            BoltEntriesCollectionChanged?.Invoke(this.BoltEntries, e);
        }

        const string INDEX_OUT_OF_RANGE_MESSAGE = "Target index is out of range";
        private static bool IndexValid(int idx, int collectionSize)
        {
            return idx >= 0 && idx < collectionSize;
        }
    }
}
