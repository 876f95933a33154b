/*
 * Summarises unsnapped bolts for one node: its name, the node's bolt count at construction and the
 * unsnapped count. UnsnappedBolts is set only by the constructor that takes the bolts and stays
 * null with the count-only one.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Bolts
{
    public class UnsnappedBoltsByNode
    {
        private readonly ImportedBoltGeometryNode _node;
        public string NodeName => _node.Name;
        public int TotalBoltsNum { get; }
        public int UnsnappedBoltsNum { get; }
        public IEnumerable<ImportedBoltGeometryData> UnsnappedBolts { get; } 

        public UnsnappedBoltsByNode(ImportedBoltGeometryNode node, int unsnappedBoltsNum) 
        {
            _node = node;
            TotalBoltsNum = node.BoltGeometryDataList.Count;
            UnsnappedBoltsNum = unsnappedBoltsNum;
        }

        public UnsnappedBoltsByNode(ImportedBoltGeometryNode node, IEnumerable<ImportedBoltGeometryData> unsnappedBolts) : this(node, unsnappedBolts.Count())
        {
            UnsnappedBolts = unsnappedBolts;
        }
    }
}
