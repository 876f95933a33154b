/*
 * Carries a bolt-entry change: the kind of operation and the affected (index, entry) pairs.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA.Bolts
{
    public class ImportedBoltPropertyChangedEventArgs : EventArgs
    {
        public enum OperationEnum { ADD_BOLTS, REMOVE_BOLTS, CHANGE_PROPERTIES }
        /// <summary>
        /// Item1 is the entry's key in the raising node's BoltEntries; for REMOVE_BOLTS those keys
        /// are already gone when the event fires.
        /// </summary>
        public IEnumerable<(int, PreviewImportedBoltEntry)> UpdatedBolts { get; }
        public OperationEnum Operation { get; }

        public ImportedBoltPropertyChangedEventArgs(IEnumerable<(int, PreviewImportedBoltEntry)> updatedBolts,
            OperationEnum operationType)
        {
            this.UpdatedBolts = updatedBolts;
            this.Operation = operationType;
        }
    }
}
