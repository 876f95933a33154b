/*
 * Holds a node's bolt list from before snapping and after, so either can be written back. The
 * before list is copied from the node in the constructor, so the object must be created before the
 * node's bolts change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace LORRAVIA.Bolts
{
    public class UndoableSnappedBoltResults
    {
        public ImportedBoltGeometryNode BoltNode { get; }

        public List<ImportedBoltGeometryData> BoltsBeforeSnapping { get; }
        public List<ImportedBoltGeometryData> SnappedBolts { get; } = new List<ImportedBoltGeometryData>();

        public UndoableSnappedBoltResults(ImportedBoltGeometryNode node)
        {
            BoltNode = node;
            BoltsBeforeSnapping = BoltNode.BoltGeometryDataList.ToList();
        }

        public UndoableSnappedBoltResults(ImportedBoltGeometryNode node, IEnumerable<ImportedBoltGeometryData> snapped) : this( node)
        {
            SnappedBolts = snapped.ToList();
        }


        public void ApplySnappedBolts()
        {
            SetBoltsInNode(SnappedBolts);
        }

        public void ApplyBoltsBeforeSnapping()
        {
            SetBoltsInNode(BoltsBeforeSnapping);
        }


        void SetBoltsInNode(IEnumerable<ImportedBoltGeometryData> bolts)
        {
            // Assigns a fresh collection each time, so later edits to the node's list do not alter
            // the stored before and after lists.
            BoltNode.BoltGeometryDataList = new ObservableCollection<ImportedBoltGeometryData>(bolts);
        }
    }
}
