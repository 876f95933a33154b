// Stand-in for DbfColumn (outside library not served by any registry): one column of a table
// opened by DbfFile.
namespace SocialExplorer.IO.FastDBF
{
    public class DbfColumn
    {
        internal DbfColumn(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
