// Stand-in for DbfHeader (outside library not served by any registry): the columns and the
// record count of a table opened by DbfFile.
using System.Collections.Generic;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfHeader
    {
        private readonly List<DbfColumn> _columns;

        internal DbfHeader(List<DbfColumn> columns, uint recordCount)
        {
            _columns = columns;
            RecordCount = recordCount;
        }

        public int ColumnCount => _columns.Count;

        public uint RecordCount { get; }

        public DbfColumn this[int index] => _columns[index];
    }
}
