/*
 * Holds the result of an automatic material assignment on a grid, and writes it to or rebuilds it
 * from a serial hierarchical object. ToSerialObject and FromSerialObject walk the fields in one
 * fixed order. Each collection helper writes either a header string, then a count, then the
 * entries, or a single marker string when the collection is null. The stream is read purely by
 * position. Any change to one side's order or format must be made on the other side too.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rocfall3
{
    public class AutoAssignedMaterialRegionData : PropertyData
    {
        public const string FILELABEL = "AutoAssignedMaterialRegionData";

        /// <summary>
        /// Indexed as [row][column]. The writer walks GridHeight rows of GridWidth entries, so each
        /// row must hold at least GridWidth items when written.
        /// </summary>
        public List<List<int>> ClusterIndexGrid { get; set; }
        /// <summary>
        /// Pairs where either side is negative are written with -1 and dropped on reading, so they
        /// do not survive a round trip.
        /// </summary>
        public Dictionary<int, int> ClusterIdxToMatNum {  get; set; }
        /// <summary>
        /// Entries with a negative key, or with a null or empty ID, are dropped on reading.
        /// </summary>
        public Dictionary<int, string> MatNumToMatID { get; set; }
        public int GridWidth { get; set; }
        public int GridHeight { get; set; }
        public int Segments { get; set; }
        public int Blur {  get; set; }
        public int Superpixels {  get; set; }
        /// <summary>
        /// Positional list. Null and empty IDs both come back as null, and the length and order are
        /// kept.
        /// </summary>
        public List<string> AssignedMatID {  get; set; }
        public Dictionary<int, Color> AvgColors { get; set; }
        public int ColorMode { get; set; }

        /// <summary>
        /// Stores the given collections by reference, not as copies, so the caller's later changes
        /// to them show up in this object.
        /// </summary>
        public AutoAssignedMaterialRegionData(List<List<int>> clusterIndexGrid, Dictionary<int, int> clusterIdxToMatNum, 
            Dictionary<int, string> matNumToMatID, int gridWidth, int gridHeight, int segments, int blur, int superpixels,
            List<string> assignedMatID, Dictionary<int, Color> avgColors, int colorMode) 
            : base("Auto Assigned Material Data", null)
        {
            FileLabel = FILELABEL;

            ClusterIndexGrid = clusterIndexGrid; 
            ClusterIdxToMatNum = clusterIdxToMatNum; 
            MatNumToMatID = matNumToMatID; 
            GridWidth = gridWidth; 
            GridHeight = gridHeight;
            Segments = segments;
            Blur = blur;
            Superpixels = superpixels;
            AssignedMatID = assignedMatID;
            AvgColors = avgColors;
            ColorMode = colorMode;
        }

        /// <summary>
        /// Rebuilds an instance from a stream written by ToSerialObject. A collection whose block
        /// is the marker keeps its default of null.
        /// </summary>
        public AutoAssignedMaterialRegionData(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) 
            : base("Auto Assigned Material Data", null)
        {
            FromSerialObject(shObject, shDoc);
        }

        /// <summary>
        /// The read order in FromSerialObject must match this one exactly: grid, the two maps,
        /// width and height, the three integer parameters, the ID list, the colors, then the color
        /// mode. Returns the same element it was given.
        /// </summary>
        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            writeClusterIndexGrid(shObject, shDoc);
            writeClusterIdxToMatNum(shObject, shDoc);
            writeMatNumToMatID(shObject, shDoc);
            // The sizes come after the grid even though the grid block already used them. The
            // reader rebuilds rows from the counts stored inside the grid block and reads these
            // two values separately.
            shObject.Write(GridWidth);
            shObject.Write(GridHeight);

            shObject.Write(Segments);
            shObject.Write(Blur);
            shObject.Write(Superpixels);

            writeAssignedMatID(shObject, shDoc);
            writeAvgColors(shObject, shDoc);
            shObject.Write(ColorMode);

            return shObject;
        }

        public void FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Reading an int where a string was written, or the reverse, misaligns every later
            // field.
            readClusterIndexGrid(shObject, shDoc);
            readClusterIdxToMatNum(shObject, shDoc);
            readMatNumToMatID(shObject, shDoc);
            GridWidth = shObject.ReadInt32();
            GridHeight = shObject.ReadInt32();
            Segments = shObject.ReadInt32();
            Blur = shObject.ReadInt32();
            Superpixels = shObject.ReadInt32();

            readAssignedMatID(shObject, shDoc);
            readAvgColors(shObject, shDoc);
            ColorMode = shObject.ReadInt32();
        }

        /// <summary>
        /// Example: with GridHeight 2 and GridWidth 3, the block is the header, 2, then 3 followed
        /// by three indices, then 3 followed by three more. A null grid or a negative size writes
        /// only the marker.
        /// </summary>
        protected void writeClusterIndexGrid(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;

            if (ClusterIndexGrid == null || GridWidth < 0 || GridHeight < 0)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            shObject.Write(nameof(ClusterIndexGrid)); // Header
            shObject.Write(GridHeight); // Also the length of the List<List<int>> on the next line
            // Loop bounds come from GridHeight and GridWidth, not from the list counts, so entries
            // past GridWidth in a row are not written.
            for (int i = 0; i < GridHeight; i++)
            {
                shObject.Write(GridWidth); // Length of ClusterIndexGrid[i] below.
                for (int j = 0; j < GridWidth; j++)
                {
                    int sourceClusterIndex = ClusterIndexGrid[i][j];
                    // A negative index is written as -1.
                    shObject.Write(sourceClusterIndex < 0 ? -1 : sourceClusterIndex);
                }
            }
        }

        /// <summary>
        /// The header is only compared with the marker, and any other string is accepted without
        /// checking its text. On the marker, ClusterIndexGrid is left as it was.
        /// </summary>
        protected void readClusterIndexGrid(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;

            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                return;
            }

            int numRows = shObject.ReadInt32(); // Row Length, also List<List<int>> Length
            ClusterIndexGrid = new List<List<int>>();
            for (int i = 0; i < numRows; i++)
            {
                int numCols = shObject.ReadInt32(); // Col Length
                ClusterIndexGrid.Add(new List<int>());
                for (int j = 0; j < numCols; j++)
                {
                    int clusterIndex = shObject.ReadInt32();
                    // A -1 entry is stored as is, so every row keeps numCols entries in place.
                    ClusterIndexGrid[i].Add(clusterIndex);
                }
            }
        }

        /// <summary>
        /// The count includes pairs with negative parts. The reader therefore consumes exactly
        /// Count pairs and stays aligned even though it drops some of them.
        /// </summary>
        protected void writeClusterIdxToMatNum(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (ClusterIdxToMatNum == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            shObject.Write(nameof(ClusterIdxToMatNum));
            shObject.Write(ClusterIdxToMatNum.Count);

            foreach (var vp in ClusterIdxToMatNum)
            {
                int index = vp.Key;
                int matNum = vp.Value;
                // A negative key is written as -1, and that pair is skipped on reading.
                shObject.Write(index < 0 ? -1 : index);
                shObject.Write(matNum < 0 ? -1 : matNum);
            }
        }

        protected void readClusterIdxToMatNum(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                return;
            }

            int dictLength = shObject.ReadInt32();
            ClusterIdxToMatNum = new Dictionary<int, int>(dictLength);
            for (int i = 0; i < dictLength; i++)
            {
                int index = shObject.ReadInt32();
                int matNum = shObject.ReadInt32();

                // Example: a stored pair (-1, 4) or (7, -1) is read and discarded. A repeated key
                // keeps the first value read.
                if (index != -1 && matNum != -1 && !ClusterIdxToMatNum.ContainsKey(index))
                {
                    ClusterIdxToMatNum.Add(index, matNum);
                }
            }
        }

        /// <summary>
        /// Same layout as the cluster map, with a string per pair. A null or empty ID is written as
        /// the marker string.
        /// </summary>
        protected void writeMatNumToMatID(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (MatNumToMatID == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            shObject.Write(nameof(MatNumToMatID));
            shObject.Write(MatNumToMatID.Count);

            foreach (var vp in MatNumToMatID)
            {
                int index = vp.Key;
                string matID = vp.Value;
                shObject.Write(index < 0 ? -1 : index);
                shObject.Write((string.IsNullOrEmpty(matID) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : matID));
            }
        }

        protected void readMatNumToMatID(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                return;
            }

            int dictLength = shObject.ReadInt32();
            MatNumToMatID = new Dictionary<int, string>(dictLength);
            for (int i = 0; i < dictLength; i++)
            {
                int index = shObject.ReadInt32();
                string matID = shObject.ReadString();
                // An empty-string ID was written as the marker, so that entry is dropped here and
                // does not round-trip.
                if (index != -1 && matID != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" && !MatNumToMatID.ContainsKey(index))
                {
                    MatNumToMatID.Add(index, matID);
                }
            }
        }


        protected void writeAssignedMatID(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (AssignedMatID == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            shObject.Write(nameof(AssignedMatID));
            shObject.Write(AssignedMatID.Count);

            for (int i = 0; i < AssignedMatID.Count; i++)
            {
                string matID = AssignedMatID[i];
                shObject.Write(string.IsNullOrEmpty(matID) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : matID);
            }
        }

        protected void readAssignedMatID(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                return;
            }

            int idCount = shObject.ReadInt32();
            AssignedMatID = new List<string>(idCount);

            for (int i = 0; i < idCount; i++)
            {
                string matID = shObject.ReadString();
                // Marker entries come back as null, so later IDs keep their positions.
                AssignedMatID.Add(matID != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? matID : null);
            }
        }

        /// <summary>
        /// Each entry is a key followed by alpha, red, green and blue. The conditional expressions
        /// have type int, so every channel is written as an int, matching ReadInt32 in
        /// readAvgColors.
        /// </summary>
        protected void writeAvgColors(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (AvgColors == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            shObject.Write(nameof(AvgColors));
            shObject.Write(AvgColors.Count);

            foreach (var vp in AvgColors)
            {
                int index = vp.Key;
                Color color = vp.Value;
                byte a = color.A;
                byte r = color.R;
                byte g = color.G;
                byte b = color.B;

                shObject.Write(index < 0 ? -1 : index);
                shObject.Write((a >= 0 && a <= 255) ? a : -1);
                shObject.Write((r >= 0 && r <= 255) ? r : -1);
                shObject.Write((g >= 0 && g <= 255) ? g : -1);
                shObject.Write((b >= 0 && b <= 255) ? b : -1);
            }
        }

        protected void readAvgColors(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                return;
            }

            int dictLength = shObject.ReadInt32();
            AvgColors = new Dictionary<int, Color>(dictLength);
            for (int i = 0; i < dictLength; i++)
            {
                int index = shObject.ReadInt32();
                int a = shObject.ReadInt32();
                int r = shObject.ReadInt32();
                int g = shObject.ReadInt32();
                int b = shObject.ReadInt32();

                // A kept channel must lie in 0 to 255, or Color.FromArgb throws. A repeated key
                // keeps the first color read.
                if (index != -1 && a != -1 && r != -1 && g != -1 && b != -1 && !AvgColors.ContainsKey(index))
                {
                    AvgColors.Add(index, Color.FromArgb(a, r, g, b));
                }
            }
        }

        /// <summary>
        /// Nothing changes unless other is an AutoAssignedMaterialRegionData. Collections are
        /// assigned by reference, so afterwards both objects share the same grid, maps, list and
        /// colors.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            AutoAssignedMaterialRegionData source = other as AutoAssignedMaterialRegionData;
            if (source != null)
            {
                copyPropertyDataFrom(source);

                GridWidth = source.GridWidth;
                GridHeight = source.GridHeight;
                MatNumToMatID = source.MatNumToMatID;
                ClusterIndexGrid = source.ClusterIndexGrid;
                ClusterIdxToMatNum = source.ClusterIdxToMatNum;
                Segments = source.Segments;
                Blur = source.Blur;
                Superpixels = source.Superpixels;
                AssignedMatID = source.AssignedMatID;
                AvgColors = source.AvgColors;
                ColorMode = source.ColorMode;
            }
        }
    }
}
