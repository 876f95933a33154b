namespace Slide3
{
    /// <summary>
    /// One column of the grid the sliding mass is divided into. Only active columns lie in the
    /// sliding mass. corners holds the centre (index 0) and the four corners (1 to 4, counter
    /// clockwise from the lower left); base_blockid is the index of the material at the column
    /// base in the used properties, or -1 when none.
    /// </summary>
    public class ColumnInfo
    {
        public bool m_isActive;
        public int base_blockid = -1;
        public ColumnCorners[] corners = new ColumnCorners[5];
    }
}
