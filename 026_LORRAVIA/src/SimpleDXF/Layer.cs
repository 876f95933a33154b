namespace SimpleDXF
{
    /// <summary>
    /// An entry of the LAYER table of a DXF file. ColorIndex is the AutoCAD Color Index of the
    /// layer (group code 62), -1 when the entry gives none; a switched-off layer keeps its colour
    /// as a positive index.
    /// </summary>
    public class Layer
    {
        public string Name { get; set; } = "";
        public int ColorIndex { get; set; } = -1;
    }
}
