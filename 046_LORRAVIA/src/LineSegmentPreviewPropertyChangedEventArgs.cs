/*
 * Event data for preview segment changes: which (index, entry) pairs were touched and by which
 * operation.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class LineSegmentPreviewPropertyChangedEventArgs : EventArgs
    {
        public IEnumerable<(int index, PreviewLineSegmentEntry entry)> UpdatedEntries { get; }
        public OperationEnum Operation { get; }

        public enum OperationEnum
        {
            ADD,
            REMOVE,
            CHANGE_PROPERTIES
        }

        public LineSegmentPreviewPropertyChangedEventArgs(IEnumerable<(int index, PreviewLineSegmentEntry entry)> updatedEntries, OperationEnum operation)
        {
            // A null collection becomes an empty array, so handlers can enumerate UpdatedEntries
            // without a null check.
            UpdatedEntries = updatedEntries ?? Array.Empty<(int index, PreviewLineSegmentEntry entry)>();
            Operation = operation;
        }
    }
}
