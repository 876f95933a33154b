/*
 * Reads 2D geometry from a text DXF file, joins it into polylines per layer, and holds routines
 * that format DXF output text through outString. Reading works in layers. ReadString pulls lines
 * and Dxfposition finds the next entity marker. The Scan methods pull group values, and
 * Dxfreadline turns LINE, POINT, POLYLINE, LWPOLYLINE, ARC and CIRCLE entities into one straight
 * segment per call, with LWpts and POLYFLAG carrying state between calls. P2DxfplineNew reads all
 * segments after ENTITIES, chains those whose ends meet on the same layer, then returns one chain
 * per call using DXFFLAG as a cursor, and ReadLayers drives it. The writers emit header, tables,
 * entities and closing markers, mapping coordinates through Dxfcoords and colors through
 * GetAutocadColorIndex or Dxfcolormap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using System.Windows.Documents.DocumentStructures;
using System.Windows.Media;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// One instance reads one file in sequence; POLYFLAG, LWpts, DXFFLAG and the Dxfreadline_*
    /// fields survive between calls, so what a read returns depends on the calls made before it.
    /// </summary>
    public class DxfBase
    {
        /// <summary>
        /// Pending points of the current arc, circle, lightweight polyline or bulge arc.
        /// Dxfreadline returns LWpts[0] to LWpts[1] as one segment and removes the front point, so
        /// k points yield k-1 segments.
        /// </summary>
        protected List<LORRAVIA2DPoint> LWpts = new List<LORRAVIA2DPoint>();

        /// <summary>
        /// Entity kinds returned by Dxfposition; ERROR (0) is what it returns at end of input, and
        /// callers test for zero.
        /// </summary>
        protected const int ERROR = 0;
        protected const int POLYLIN = 1;
        protected const int LINE = 2;
        protected const int VERTEX = 3;
        protected const int SEQEND = 4;
        protected const int CLOSEDPLINE = 5;
        protected const int LWPOLYLINE = 6;
        protected const int DXFPOINT = 7;
        protected const int ARC = 8;
        protected const int CIRCLE = 9;

        /// <summary>
        /// DXF group codes matched against the code line of each pair. LAYER_GROUP_CODE also serves
        /// as the character count given to stringCompare, so layer names are compared on their
        /// first 8 characters.
        /// </summary>
        protected const int LAYER_GROUP_CODE = 8;
        protected const int BULGE_CODE = 42;
        protected const int COLOR_CODE = 62;
        protected const int LW_NUM_CODE = 90;
        protected const int CLOSE_CODE = 70;
        protected const int X_CODE = 10;
        protected const int Y_CODE = 20;
        protected const int Z_CODE = 30;
        protected const int RADIUS_CODE = 40;
        protected const int START_ANGLE_CODE = 50;
        protected const int END_ANGLE_CODE = 51;

        /// <summary>
        /// When false, DxfPositionEntities neither rewinds nor searches for ENTITIES and reports
        /// success, so reading carries on from the current position.
        /// </summary>
        public bool bReadingFile { get; set; } = true;

        /// <summary>
        /// Reading state: 0 between entities, 1 inside a POLYLINE's VERTEX to SEQEND run, 2 while
        /// LWpts still holds points from an LWPOLYLINE, ARC or CIRCLE. Dxfposition reacts to
        /// VERTEX, SEQEND, group 70 and group 42 only while it is non-zero.
        /// </summary>
        int POLYFLAG;
        /// <summary>
        /// Set by LWScan when group 70 is odd; Dxfreadline then appends the first point so the last
        /// segment returns to the start.
        /// </summary>
        bool LWclosed;
        /// <summary>
        /// Layer reported for segments drained from LWpts; the scanners reset it to "0" before
        /// reading, so an entity without group 8 ends up on layer "0".
        /// </summary>
        string LWlayer;
        /// <summary>
        /// Layer of the POLYLINE being read, reused for every VERTEX segment because vertices are
        /// not scanned for a layer of their own.
        /// </summary>
        string Polylayer;

        /// <summary>
        /// Number of segments each arc or bulge is split into; a circle uses twice this many.
        /// </summary>
        int m_dxf_arcdiscretizations;
        /// <summary>
        /// Base tolerance for joining segment ends; GetEpsilon scales it by coordinate size.
        /// </summary>
        double m_dxf_epsilon;

        /// <summary>
        /// Cursor into the chains built by P2DxfplineNew: the index of the next chain to return,
        /// set back to 0 once all are handed out. It starts at 0, which lets the first reset call
        /// build the chains.
        /// </summary>
        int DXFFLAG;
        /// <summary>
        /// closeflag records the closed bit of the current POLYLINE; bulgeflag means LWpts holds an
        /// arc for the current vertex segment; seqendflag marks that arc as the closing segment, so
        /// POLYFLAG drops to 0 once it is drained.
        /// </summary>
        bool Dxfreadline_closeflag;
        bool Dxfreadline_bulgeflag;
        bool Dxfreadline_seqendflag;
        /// <summary>
        /// Dxfreadline_x/y hold the last vertex returned, which starts the next POLYLINE segment;
        /// Dxfreadline_xa/ya hold the first vertex so a closed polyline can return to it.
        /// </summary>
        double Dxfreadline_x;
        double Dxfreadline_y;
        double Dxfreadline_xa;
        double Dxfreadline_ya;

        /// <summary>
        /// Coordinate transform used by Dxfcoords: source origin, target origin and per-axis scale.
        /// With these initial values the mapping is the identity.
        /// </summary>
        private double[] first_dxf_file_fxyz = new double[3];
        private double[] first_dxf_file_dxfxyz = new double[3];
        private double[] first_dxf_file_scalexyz = { 1.0, 1.0, 1.0 };

        /// <summary>
        /// Reader over the input file; LWScan uses its peek to look at a code line without
        /// consuming it.
        /// </summary>
        private PeekingStreamReader reader;

        /// <summary>
        /// Opens the file read-only with FileShare.ReadWrite, so other handles may keep it open for
        /// reading or writing. The stream stays open until CloseFile. Defaults are 48 arc segments
        /// and a base tolerance of 1e-8.
        /// </summary>
        public DxfBase(String fileName)
        {
            POLYFLAG = 0;
            m_dxf_arcdiscretizations = 48;
            m_dxf_epsilon = 0.00000001;
            LWlayer = string.Empty;
            Polylayer = string.Empty;
            Dxfreadline_x = Dxfreadline_y = Dxfreadline_xa = Dxfreadline_ya = 0;

            reader = new PeekingStreamReader(
                Alphaleonis.Win32.Filesystem.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>
        /// Releases the file opened by the constructor.
        /// </summary>
        public void CloseFile()
        {
            reader?.Close();
        }

        /// <summary>
        /// Buffered text must be dropped before seeking; otherwise the next ReadLine would return
        /// lines from the old position still held in the reader's buffer.
        /// </summary>
        protected void rewind()
        {
            reader?.DiscardBufferedData();
            reader?.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Returns false at end of input, when ReadLine gives null. On a read exception it also
        /// returns false and sets val to an empty string. Callers treat false as the end of the
        /// data.
        /// </summary>
        protected bool ReadString(out string val)
        {
            try
            {
                val = reader.ReadLine();
                if (val == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                val = "";
                return false;
            }
        }

        /// <summary>
        /// Same contract as ReadString, but the line stays available; PopPeekedString must be
        /// called to consume it.
        /// </summary>
        protected bool PeekReadString(out string val)
        {
            try
            {
                val = reader.PeekReadLine();
                if (val == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                val = "";
                return false;
            }
        }

        /// <summary>
        /// Drops the line last seen through PeekReadString; LWScan does this before reading the
        /// value line that follows.
        /// </summary>
        protected void PopPeekedString()
        {
            reader?.PopPeekedLine();
        }

        /// <summary>
        /// Compares only the first numChars characters. If either string is shorter than that, the
        /// whole strings are compared. With numChars 8, the layers "0" and "0" match, and
        /// "OUTLINE_A" and "OUTLINE_B" also match.
        /// </summary>
        protected int stringCompare(string str1, string str2, int numChars)
        {
            // Shorter names fall back to a full comparison, so "0" and "01" differ even though
            // both are under 8 characters.
            if (str1.Length < numChars || str2.Length < numChars)
            {
                return str1.CompareTo(str2);
            }

            return str1.Substring(0, numChars).CompareTo(str2.Substring(0, numChars));
        }

        /// <summary>
        /// Adds every chained polyline to layers, each tagged with its layer name and black. The
        /// first loop steps the cursor through all chains until P2DxfplineNew returns false. That
        /// wraps DXFFLAG to 0 and, because reset is false by then, keeps the stored chains. The
        /// second loop walks them again from the start and adds each non-empty one. The method
        /// always returns true.
        /// </summary>
        public bool ReadLayers(List<SimpleDXF.DxfLayer> layers)
        {
            List<double> polygon = new List<double>();
            string layerName = "";
            int segmentCount = 0;
            int closed = 0;
            bool reset = true;
            int color = -1;
            while (P2DxfplineNew(ref polygon, ref segmentCount, ref layerName, ref closed, reset, ref color))
            {
                reset = false;
            }

            // Second pass over the stored chains; each call returns the next chain until the
            // cursor wraps to 0.
            while (P2DxfplineNew(ref polygon, ref segmentCount, ref layerName, ref closed, reset, ref color)
            )
            {
                // polygon holds flat x,y pairs, so a chain from a single segment has four values.
                if (polygon.Count >= 1)
                {
                    // Copied because polygon is the chain list stored inside this object, and the
                    // final reset call clears the last such list in place.
                    SimpleDXF.DxfLayer layer = new SimpleDXF.DxfLayer(
                        layerName, new List<double>(polygon), System.Windows.Media.Colors.Black);
                    layers.Add(layer);
                }
            }

            return true;
        }

        /// <summary>
        /// Working storage for P2DxfplineNew, indexed in parallel. m_x1 to m_y2, m_layerarray,
        /// colors and m_flag describe each non-zero-length segment. m_plinearray, m_numarray,
        /// m_closearray, m_layerid and colors2 describe each finished chain.
        /// </summary>
        private List<string> m_layerarray { get; set; }
        private List<string> m_layerid { get; set; }
        private List<double> m_x1 { get; set; }
        private List<double> m_y1 { get; set; }
        private List<double> m_x2 { get; set; }
        private List<double> m_y2 { get; set; }
        private List<double> m_pline { get; set; }
        private List<int> m_flag { get; set; }
        private List<int> m_numarray { get; set; }
        private List<int> m_closearray { get; set; }
        private List<List<double>> m_plinearray { get; set; }

        private List<int> colors { get; set; }
        private List<int> colors2 { get; set; }

        /// <summary>
        /// With reset and cursor 0, rewinds to ENTITIES, reads every segment through Dxfreadline
        /// and chains them. On every call it then returns the chain at the cursor and advances it.
        /// rpline is a flat x,y list, rnum the segment count and rclosed 1 when the ends meet. Once
        /// all chains are returned it gives false, sets the cursor to 0, and clears the working
        /// lists only when reset is true.
        /// </summary>
        protected bool P2DxfplineNew(ref List<double> rpline, ref int rnum, ref string rlayer,
            ref int rclosed, bool reset, ref int color)
        {
            int i, j;
            double epsadj = 0.0;
            double xx, yy, xa, ya;

            double x1 = 0.0;
            double x2 = 0.0;
            double y1 = 0.0;
            double y2 = 0.0;
            double x, y, xa2, ya2;
            string layer = "";
            string str;
            color = -1;

            // New lists are created only on reset. Calls without reset use lists from an earlier
            // reset call, so the first call on an instance needs reset true.
            if (reset)
            {
                m_layerarray = new List<string>(100);
                m_layerid = new List<string>(100);
                m_x1 = new List<double>(100);
                m_y1 = new List<double>(100);
                m_x2 = new List<double>(100);
                m_y2 = new List<double>(100);
                m_pline = new List<double>(100);
                m_flag = new List<int>(100);
                m_numarray = new List<int>(100);
                m_closearray = new List<int>(100);
                m_plinearray = new List<List<double>>(100);
                colors = new List<int>(100);
                colors2 = new List<int>(100);
            }

            // Go to first instance of ENTITIES
            if ((DXFFLAG == 0) && reset)
            {
                // If ENTITIES is not found, nothing is read and the chain lists stay empty, so the
                // hand-out step below returns false.
                if (DxfPositionEntities())
                {
                    // First step - get all line segments
                    i = 0;
                    epsadj = 0.0;
                    // Dxfreadline returns 0 at end of input; each non-zero return is one segment.
                    while (Dxfreadline(ref x1, ref y1,
                               ref x2, ref y2, ref layer, ref color) !=
                           0)
                    {
                        // Segments whose two ends are exactly equal, such as POINT entities, are
                        // dropped here.
                        if ((x1 != x2) || (y1 != y2))
                        {
                            // no zero length segment
                            i++;
                            m_x1.Add(x1);
                            m_y1.Add(y1);
                            m_x2.Add(x2);
                            m_y2.Add(y2);
                            colors.Add(color);
                            // get epsilon
                            xx = GetEpsilon(x1, y1, x2, y2);
                            if (xx > epsadj)
                            {
                                epsadj = xx;
                            }

                            m_layerarray.Add(layer);
                            m_flag.Add(0);
                        }
                    }

                    // Each segment not yet used seeds a new chain; m_flag marks segments as used,
                    // so each joins at most one chain.
                    for (j = 0; j < i; j++)
                    {
                        // have to use flags because sometimes slivers are around and might not trigger!
                        if (m_flag[j] == 0)
                        {
                            // A new list per chain, since m_plinearray keeps a reference to each
                            // one.
                            m_pline = new List<double>(100);
                            int n = 1;
                            m_pline.Add(m_x1[j]);
                            m_pline.Add(m_y1[j]);
                            m_pline.Add(m_x2[j]);
                            m_pline.Add(m_y2[j]);
                            // xa,ya is the open tail end and xa2,ya2 the open head end of the
                            // chain.
                            xa = m_x2[j];
                            ya = m_y2[j];
                            xa2 = m_x1[j];
                            ya2 = m_y1[j];
                            layer = m_layerarray[j];
                            m_flag[j] = 1;
                            int FLAGEND1 = 1;
                            int FLAGEND2 = 1;
                            // Repeats full passes while the previous pass grew either end, so
                            // segments listed before the one that made a join are still found.
                            // Example: A (0,0)-(1,0), B (1,0)-(1,1), C (1,1)-(0,0) on one layer.
                            // Seeded with A, B's start meets tail (1,0) and appends (1,1). C's
                            // start meets the new tail and appends (0,0). Head and tail now meet,
                            // so the scan stops with n = 3 and a closed chain.
                            while ((FLAGEND1 == 1) || (FLAGEND2 == 1))
                            {
                                FLAGEND1 = 0;
                                FLAGEND2 = 0;
                                for (int k = 0; k < i; k++)
                                {
                                    if (m_flag[k] == 0)
                                    {
                                        // Only segments in the same direction join here: a start
                                        // meeting the tail extends the tail, and an end meeting
                                        // the head extends the head. Layers must match on their
                                        // first 8 characters.
                                        if (BCGeometry.PointsEqual(m_x1[k], m_y1[k], xa, ya,
                                                epsadj) &&
                                            (stringCompare(layer, m_layerarray[k],
                                                LAYER_GROUP_CODE) == 0))
                                        {
                                            n++;
                                            m_pline.Add(m_x2[k]);
                                            m_pline.Add(m_y2[k]);
                                            ya = m_y2[k];
                                            xa = m_x2[k];
                                            m_flag[k] = 1;
                                            FLAGEND1 = 1;
                                            color = colors[k];
                                        }
                                        else if (BCGeometry.PointsEqual(m_x2[k], m_y2[k], xa2, ya2,
                                                     epsadj) &&
                                                 (stringCompare(layer, m_layerarray[k],
                                                     LAYER_GROUP_CODE) == 0))
                                        {
                                            n++;
                                            // Y is inserted before X so that, after both inserts,
                                            // the list starts with the new x,y pair.
                                            m_pline.Insert(0, m_y1[k]);
                                            m_pline.Insert(0, m_x1[k]);
                                            ya2 = m_y1[k];
                                            xa2 = m_x1[k];
                                            m_flag[k] = 1;
                                            FLAGEND2 = 1;
                                        }

                                        // Head meeting tail means the chain is closed. The break
                                        // ends this pass, and the cleared flags end the outer
                                        // loop.
                                        if ( BCGeometry.PointsEqual(xa2, ya2, xa, ya, epsadj) )
                                        {
                                            // closed
                                            FLAGEND1 = 0;
                                            FLAGEND2 = 0;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // For segments already used, color takes that segment's
                                        // color as the scan passes over it, so the chain's
                                        // recorded color follows the last segment the scan
                                        // touched.
                                        color = colors[k];
                                    }
                                }
                            }

                            // Only for open chains on layers starting with EXTERNAL (first 8
                            // characters) are reversed segments also joined. An end meeting the
                            // tail appends that segment's start, and a start meeting the head
                            // prepends its end.
                            if ((n > 1) && (stringCompare(layer,
                                                "EXTERNAL", LAYER_GROUP_CODE) ==
                                            0) &&
                                !BCGeometry.PointsEqual(xa2, ya2, xa, ya, epsadj))
                            {
                                FLAGEND1 = 1;
                                FLAGEND2 = 1;
                                while ((FLAGEND1 == 1) || (FLAGEND2 == 1))
                                {
                                    FLAGEND1 = 0;
                                    FLAGEND2 = 0;
                                    for (int k = 0; k < i; k++)
                                    {
                                        if (m_flag[k] == 0)
                                        {
                                            if (BCGeometry.PointsEqual(m_x2[k], m_y2[k],
                                                    xa, ya, epsadj) &&
                                                (stringCompare(layer, m_layerarray[k], 8) ==
                                                 0))
                                            {
                                                n++;
                                                m_pline.Add(m_x1[k]);
                                                m_pline.Add(m_y1[k]);
                                                ya = m_y1[k];
                                                xa = m_x1[k];
                                                m_flag[k] = 1;
                                                FLAGEND1 = 1;
                                                color = colors[k];
                                            }
                                            else if (
                                                BCGeometry.PointsEqual(m_x1[k], m_y1[k],
                                                    xa2, ya2, epsadj) &&
                                                (stringCompare(layer, m_layerarray[k],
                                                    LAYER_GROUP_CODE) == 0))
                                            {
                                                n++;
                                                m_pline.Insert(0, m_y2[k]);
                                                m_pline.Insert(0, m_x2[k]);
                                                ya2 = m_y2[k];
                                                xa2 = m_x2[k];
                                                m_flag[k] = 1;
                                                FLAGEND2 = 1;
                                            }

                                            if (BCGeometry.PointsEqual(xa2, ya2, xa, ya,
                                                    epsadj))
                                            {
                                                FLAGEND1 = 0;
                                                FLAGEND2 = 0;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Chain records are appended in parallel so one cursor index reads all
                            // of them.
                            m_numarray.Add(n);
                            m_plinearray.Add(m_pline);
                            colors2.Add(color);
                            m_layerid.Add(layer);
                            // n > 1 keeps a single short segment, whose ends lie within the
                            // tolerance, from counting as closed.
                            if (BCGeometry.PointsEqual(xa2, ya2, xa, ya, epsadj) && (n > 1))
                            {
                                m_closearray.Add(1);
                            }
                            else
                            {
                                m_closearray.Add(0);
                            }
                        }
                    }
                }
            }

            // Hands out the chain at the cursor; rpline receives the stored list itself, not a
            // copy.
            if (m_plinearray.Count > DXFFLAG)
            {
                try {
                    color = colors2[DXFFLAG];
                    rpline = m_plinearray[DXFFLAG];
                    rnum = m_numarray[DXFFLAG];
                    rlayer = m_layerid[DXFFLAG];
                    rclosed = m_closearray[DXFFLAG];
                    DXFFLAG++;
                    return true;
                } catch
                {
                  return false;
                }
            }
            else
            {
                // All chains returned: the cursor wraps to 0 so the next call starts over. With
                // reset, the working lists are emptied; clearing m_pline empties the last chain's
                // list, which a caller may still hold through rpline.
                DXFFLAG = 0;
                if (reset)
                {
                    m_x1.Clear();
                    m_y1.Clear();
                    m_x2.Clear();
                    m_y2.Clear();
                    m_flag.Clear();
                    m_numarray.Clear();
                    m_closearray.Clear();
                    m_pline.Clear();
                    m_plinearray.Clear();
                    m_layerarray.Clear();
                    m_layerid.Clear();
                }

                return false;
            }
        }

        /// <summary>
        /// int.Parse accepts the leading spaces DXF writes before group codes, such as "  0". On
        /// failure val is int.MaxValue, which matches no group code, so unparsable lines fall
        /// through every check.
        /// </summary>
        protected bool scanf_int(string str, out int val)
        {
            try
            {
                val = int.Parse(str);
                return true;
            }
            catch
            {
                val = int.MaxValue;
                return false;
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same under any system locale. On failure val is
        /// double.MaxValue, and callers mostly ignore the return value.
        /// </summary>
        protected bool scanf_double(string str, out double val)
        {
            try
            {
                val = double.Parse(str, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                val = double.MaxValue;
                return false;
            }
        }

        /// <summary>
        /// Reads code/value pairs until a recognized entity start and returns its kind, or 0 at end
        /// of input. Unlisted entity names are passed over with all their pairs. While POLYFLAG is
        /// non-zero it also stops at VERTEX and SEQEND, returns CLOSEDPLINE for an odd group 70,
        /// and stores group 42 in bulge. Since Scancoord leaves a vertex's later fields unread, its
        /// bulge is picked up while finding the next VERTEX.
        /// </summary>
        protected int Dxfposition(out double bulge)
        {
            double x1 = 0.0;
            double x2 = 0.0;
            double y1 = 0.0;
            double y2 = 0.0;

            bulge = 0;
            // Lines are read in pairs, so the stream must stay aligned, with a code line on every
            // first read.
            while ((reader != null) && ReadString(out string str) && ReadString(out string str2))
            {
                scanf_int(str, out int code);
                str = "";
                // Entity names are compared exactly, so a name in other case or with trailing
                // spaces is not recognized and its entity is skipped.
                if (code == 0 && (str2.CompareTo("LINE") == 0))
                {
                    return (LINE);
                }

                if (code == 0 && (str2.CompareTo("POLYLINE") == 0))
                {
                    return (POLYLIN);
                }

                if (code == 0 && (str2.CompareTo("LWPOLYLINE") == 0))
                {
                    return (LWPOLYLINE);
                }

                if (code == 0 && (str2.CompareTo("ARC") == 0))
                {
                    return (ARC);
                }

                if (code == 0 && (str2.CompareTo("CIRCLE") == 0))
                {
                    return (CIRCLE);
                }

                if (code == 0 && (str2.CompareTo("POINT") == 0))
                {
                    return (DXFPOINT);
                }

                // Odd means bit 1 is set: 1 or 129 mark the polyline closed, 0 or 128 do not.
                if ((code == CLOSE_CODE) && (POLYFLAG != 0)) // Group code
                {
                    scanf_int(str2, out int color);
                    if (color % 2 != 0)
                    {
                        return (CLOSEDPLINE);
                    }
                }
                else if ((code == BULGE_CODE) && (POLYFLAG != 0)) // Group code
                {
                    // The bulge does not stop the scan; it continues to the next VERTEX or SEQEND,
                    // which is returned along with it.
                    scanf_double(str2, out bulge);
                }
                else if ((code == 0) && (str2.CompareTo("VERTEX") == 0) && (POLYFLAG != 0))
                {
                    return (VERTEX);
                }
                else if ((code == 0) && (str2.CompareTo("SEQEND") == 0) && (POLYFLAG != 0))
                {
                    return (SEQEND);
                }
            }

            return (0);
        }

        /// <summary>
        /// Rewinds and reads pairs until a 0/SECTION pair followed directly by 2/ENTITIES, leaving
        /// the reader just after the section name. Returns false if the file has no ENTITIES
        /// section.
        /// </summary>
        protected bool DxfPositionEntities()
        {
            if (bReadingFile)
            {
                rewind();
                if (reader != null)
                {
                    // Pairs are read two lines at a time; a SECTION start triggers reading one
                    // more pair for its name.
                    while ((reader != null) && ReadString(out string str) &&
                           ReadString(out string str2))
                    {
                        if (scanf_int(str, out int code) && (code == 0) &&
                            (str2.CompareTo("SECTION") == 0))
                        {
                            if ((reader != null) && ReadString(out str) &&
                                ReadString(out str2) && scanf_int(str, out code) &&
                                (code == 2))
                            {
                                // Other sections, such as HEADER or TABLES, are passed over and
                                // the search goes on.
                                if (str2.CompareTo("ENTITIES") == 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }

            // NO WAY TO REWIND THIS STUFF, SO WE CANT TELL NOT TO SKIP TO ENTITIES WHICH MAY
            // CONTAIN MULTIPLE LAYER DATA!!
            return true;
        }

        /// <summary>
        /// Returns one straight segment per call in x1..y2, with its layer and color, and 1;
        /// returns 0 at end of input. Multi-point entities spread over calls, their points parked
        /// in LWpts or the POLYLINE fields while POLYFLAG makes the next call continue them.
        /// Example: an LWPOLYLINE of four straight points gives three calls. Each takes
        /// LWpts[0]-LWpts[1] and drops the front point, then POLYFLAG returns to 0.
        /// </summary>
        protected int Dxfreadline(ref double x1, ref double y1, ref double x2, ref double y2,
            ref string layer, ref int color)
        {
            int f = 0;
            double bulge = 0.0;

            if (POLYFLAG == 0)
            {
                f = Dxfposition(out bulge);
                if (f == 0)
                {
                    return 0;
                }
                if (f == LINE)
                {
                    // Layer first, then the start X/Y, picking up any color before them, then
                    // codes 11/21 for the end; Z and other codes are skipped.
                    layer = this.Scanlayer();
                    x1 = Scancoord(X_CODE, ref color);
                    y1 = Scancoord(Y_CODE);
                    x2 = Scancoord(11);
                    y2 = Scancoord(21);
                }
                else if (f == DXFPOINT)
                {
                    // A point becomes a zero-length segment, which P2DxfplineNew discards.
                    layer = this.Scanlayer();
                    x1 = Scancoord(X_CODE, ref color);
                    y1 = Scancoord(Y_CODE);
                    x2 = x1;
                    y2 = y1;
                }
                else if (f == LWPOLYLINE) /* Lightweight polyline entity */
                {
                    // After LWScan, the reader sits on the next entity's 0 line, which the peek
                    // left unread.
                    LWScan(ref color);
                    if (LWpts.Count > 1)
                    {
                        // Reported on the layer LWScan read, or "0" if it had none.
                        POLYFLAG = 2;
                        layer = LWlayer;
                        x1 = LWpts[0].X;
                        y1 = LWpts[0].Y;
                        x2 = LWpts[1].X;
                        y2 = LWpts[1].Y;
                        // For a closed outline the first point is appended before the front is
                        // removed, adding a final segment back to the start.
                        if (LWclosed == true)
                        {
                            LWpts.Add(new LORRAVIA2DPoint(x1, y1));
                        }

                        LWpts.RemoveAt(0);
                        // One point left means the outline is used up; otherwise POLYFLAG 2 makes
                        // later calls take the remaining pieces without reading the file.
                        if (LWpts.Count <= 1)
                        {
                            POLYFLAG = 0; /* In case there existed only one point in polyline */
                        }
                        else
                        {
                            POLYFLAG = 2;
                        }
                    }
                }
                else if (f == ARC) /* Arc entity */
                {
                    // Drained like an LWPOLYLINE; ArcScan leaves LWclosed false, so the arc's two
                    // ends are not joined.
                    ArcScan(ref color);
                    if (LWpts.Count > 1)
                    {
                        POLYFLAG = 2;
                        layer = LWlayer;
                        x1 = LWpts[0].X;
                        y1 = LWpts[0].Y;
                        x2 = LWpts[1].X;
                        y2 = LWpts[1].Y;
                        if (LWclosed == true)
                        {
                            LWpts.Add(new LORRAVIA2DPoint(x1, y1));
                        }

                        LWpts.RemoveAt(0);
                        if (LWpts.Count <= 1)
                        {
                            POLYFLAG = 0;
                        }
                        else
                        {
                            POLYFLAG = 2;
                        }
                    }
                }
                else if (f == CIRCLE)
                {
                    // The circle's points already start and end at the same place, and CircleScan
                    // leaves LWclosed false, so no closing point is appended.
                    CircleScan(ref color);
                    if (LWpts.Count > 1)
                    {
                        POLYFLAG = 2;
                        layer = LWlayer;
                        x1 = LWpts[0].X;
                        y1 = LWpts[0].Y;
                        x2 = LWpts[1].X;
                        y2 = LWpts[1].Y;
                        if (LWclosed == true)
                        {
                            LWpts.Add(new LORRAVIA2DPoint(x1, y1));
                        }

                        LWpts.RemoveAt(0);
                        if (LWpts.Count <= 1)
                        {
                            POLYFLAG = 0;
                        }
                        else
                        {
                            POLYFLAG = 2;
                        }
                    }
                }
                else if (f == POLYLIN) /* Polyline entity */
                {
                    // Polyline mode is entered before scanning so that Dxfposition honours VERTEX,
                    // SEQEND, group 70 and group 42.
                    POLYFLAG = 1;

                    /* Get the layer name which the vertices and no others should follow */
                    layer = this.Scanlayer();
                    this.Polylayer = layer;

                    /* Look for first vertex or end of sequence */
                    f = Dxfposition(out bulge);

                    /* Check for closed polyline flag bit (1) */
                    Dxfreadline_closeflag = false;
                    // Group 70 precedes the first VERTEX; an odd value is reported as CLOSEDPLINE,
                    // and the search then continues to the vertex.
                    if (f == CLOSEDPLINE)
                    {
                        Dxfreadline_closeflag = true;
                        f = Dxfposition(out bulge);
                    }

                    // The first vertex is the segment start; color codes before its coordinates
                    // update color.
                    if (f == VERTEX)
                    {
                        x1 = Scancoord(X_CODE, ref color);
                        y1 = Scancoord(Y_CODE, ref color);
                    }

                    /* Its possible that there are no points associated with the polyline
                   but the polyline would still be closed */
                    f = Dxfposition(out double bulge1);
                    // Input ending before a second vertex ends reading, and POLYFLAG goes back to
                    // 0.
                    if (f == 0)
                    {
                        POLYFLAG = 0;
                        return 0;
                    }
                    if (f == VERTEX)
                    {
                        x2 = Scancoord(X_CODE, ref color);
                        y2 = Scancoord(Y_CODE, ref color);
                    }

                    // Remember the segment end as the next start, and the first vertex for
                    // closing.
                    Dxfreadline_x = x2;
                    Dxfreadline_y = y2;
                    Dxfreadline_xa = x1; // first point
                    Dxfreadline_ya = y1;
                    // Any non-zero bulge is turned into an arc. A zero bulge leaves
                    // the segment straight.
                    if (bulge1 != 0)
                    {
                        /* Points were kept, so a polyline should be created there */
                        CreateBulgePolyline(x1, y1, x2, y2, bulge1);
                        // The arc's pieces are reported on the polyline's layer.
                        this.LWlayer = layer;
                        Dxfreadline_bulgeflag = true;
                        /* Grab 2nd pair of points from newly created bulge polyline */
                        x1 = LWpts[0].X;
                        y1 = LWpts[0].Y;
                        Dxfreadline_x = x2 = LWpts[1].X;
                        Dxfreadline_y = y2 = LWpts[1].Y;

                        /* Remove first pair + point closer */
                        LWpts.RemoveAt(0);
                        // With the default 48 segments, 48 points remain here, so the arc
                        // continues on later calls.
                        if (LWpts.Count <= 1)
                        {
                            /* Finished with arc portition, remove flags */
                            this.LWlayer = "0";
                            LWpts.Clear();
                            Dxfreadline_bulgeflag = false;
                        }
                    }
                }
            } /* POLYFLAG == 0 */
            else if (POLYFLAG == 1) /* inside polyline */
            {
                // A pending bulge arc is drained before any more vertices are read.
                if (Dxfreadline_bulgeflag == false)
                {
                    /* Get coordinates and layer from dxf file */
                    f = Dxfposition(out double bulge1);

                    /* If bulge is present, we will need to create a polyline segment */
                    if (f == VERTEX)
                    {
                        // The segment runs from the previous vertex to this one.
                        layer = Polylayer;
                        x2 = Scancoord(10);
                        y2 = Scancoord(20);
                        x1 = Dxfreadline_x;
                        y1 = Dxfreadline_y;
                        Dxfreadline_x = x2;
                        Dxfreadline_y = y2;
                        // The bulge found while searching for this vertex came from the previous
                        // vertex's fields, so it curves this segment.
                        if (bulge1 != 0)
                        {
                            /* Points were kept, so a polyline should be created there */
                            CreateBulgePolyline(x1, y1, x2, y2, bulge1);
                            this.LWlayer = layer;
                            Dxfreadline_bulgeflag = true;
                        }
                    }
                    else if (f == SEQEND)
                    {
                        // SEQEND leaves polyline mode; a closed polyline returns one more segment,
                        // from the last vertex back to the first.
                        POLYFLAG = 0;
                        /* read to EOLY layer */
                        layer = Polylayer;
                        Polylayer = string.Empty;
                        if (Dxfreadline_closeflag == true)
                        {
                            x1 = Dxfreadline_x;
                            y1 = Dxfreadline_y;
                            x2 = Dxfreadline_xa;
                            y2 = Dxfreadline_ya;

                            /* Points were kept, so a polyline should be created there */
                            if (bulge1 != 0)
                            {
                                // A bulge found before SEQEND curves the closing segment. POLYFLAG
                                // stays 1, and seqendflag makes the drain below drop it to 0 when
                                // the arc is used up.
                                CreateBulgePolyline(x1, y1, x2, y2, bulge1);
                                this.LWlayer = layer;

                                Dxfreadline_bulgeflag = true;
                                Dxfreadline_seqendflag = true;
                                POLYFLAG = 1;
                            }
                        }
                        else
                        {
                            // call yourself again at the END OF THE FILE
                            return Dxfreadline(ref x1, ref y1, ref x2, ref y2, ref layer,
                                                     ref color);
                        }
                    }
                    else if (f == 0)
                    {
                        // Input ended inside a polyline.
                        POLYFLAG = 0;
                        return 0;
                    }
                }

                // Returns the next arc piece, either one just created above or one left over from
                // an earlier call.
                if (Dxfreadline_bulgeflag)
                {
                    layer = LWlayer;
                    x1 = LWpts[0].X;
                    y1 = LWpts[0].Y;
                    Dxfreadline_x = x2 = LWpts[1].X;
                    Dxfreadline_y = y2 = LWpts[1].Y;

                    /* Remove first pair + point closer */
                    LWpts.RemoveAt(0);
                    if (LWpts.Count <= 1)
                    {
                        /* Finished with arc portition, remove flags */
                        this.LWlayer = "0";
                        LWpts.Clear();
                        Dxfreadline_bulgeflag = false;
                        if (Dxfreadline_seqendflag == true)
                        {
                            POLYFLAG = 0;
                            Dxfreadline_seqendflag = false;
                        }
                    }
                }
            }
            else // if POLYFLAG == 2, resulted from an arc/circle or lw-polyline type
            {
                // POLYFLAG 2 is set only while LWpts holds at least two points, so both indexes
                // exist here.
                layer = LWlayer;
                x1 = LWpts[0].X;
                y1 = LWpts[0].Y;
                x2 = LWpts[1].X;
                y2 = LWpts[1].Y;

                /* Remove first pair + point closer */
                LWpts.RemoveAt(0);
                if (LWpts.Count <= 1)
                {
                    /* Finished with arc portition, remove flags */
                    POLYFLAG = 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Replaces LWpts with the arc from (x1,y1) to (x2,y2) for the given bulge, split into
        /// m_dxf_arcdiscretizations segments. That is n+1 points including both ends, 49 by
        /// default. n+1 entries are read from the generator's output.
        /// </summary>
        protected void CreateBulgePolyline(double x1, double y1, double x2, double y2, double bulge)
        {
            LORRAVIA2DPoint p1 = new LORRAVIA2DPoint();
            LORRAVIA2DPoint p2 = new LORRAVIA2DPoint();
            p1.Set(x1, y1);
            p2.Set(x2, y2);

            LWpts.Clear();

            List<LORRAVIA2DPoint> temp_points = new List<LORRAVIA2DPoint>();

            int n = this.m_dxf_arcdiscretizations;
            BCGeometry.GenerateArcFromBulge(p1, p2, bulge, n, temp_points);

            // Create LW Polyline to read later
            // This should be smarter, but must operate on LWpts this way to conform with
            // ARC and CIRCLE methods
            for (int i = 0; i <= n; i++)
            {
                LWpts.Add(new LORRAVIA2DPoint(temp_points[i].X, temp_points[i].Y));
            }
        }

        /// <summary>
        /// Reads the ARC's pairs until its end angle (51). If center X and Y, radius, start angle
        /// and end angle were all seen, it fills LWpts with n+1 points from
        /// GenerateArcFromCenterAngles. Only group 51 or end of input ends the loop, so pairs after
        /// 51 remain for the next Dxfposition call. If any of the five values is absent, LWpts
        /// stays empty.
        /// </summary>
        protected void ArcScan(ref int color)
        {
            double _x = 0.0;
            double _y = 0.0;
            double _r = 0.0;
            double _startAngle = 0.0;
            double _endAngle = 0.0;

            string layer;
            bool readOn = true;

            int code;
            string str, str2;
            LORRAVIA2DPoint center = new LORRAVIA2DPoint();

            double[] inArray = new double[5];
            bool[] arrChk = new bool[5];

            int i;
            int numArcPts;
            double[] outArray;
            LORRAVIA2DPoint[] arcPointArr;
            LORRAVIA2DPoint p;
            List<LORRAVIA2DPoint> temp_points = new List<LORRAVIA2DPoint>();

            // Reset before reading so that an absent layer or a failed scan leaves no points from
            // the previous entity.
            this.LWclosed = false;
            this.LWlayer = "0"; /* Default layer if nothing is supplied */
            LWpts.Clear();

            while (readOn)
            {
                if (!this.ReadString(out str))
                {
                    readOn = false;
                    continue;
                }

                scanf_int(str, out code);
                str = "";

                if (!this.ReadString(out str2))
                {
                    readOn = false;
                    continue;
                }

                switch (code)
                {
                    case LAYER_GROUP_CODE:
                        LWlayer = str2;
                        break;
                    case X_CODE:
                        scanf_double(str2, out _x);
                        arrChk[0] = true;
                        break;
                    case Y_CODE:
                        scanf_double(str2, out _y);
                        arrChk[1] = true;
                        break;
                    case RADIUS_CODE:
                        scanf_double(str2, out _r);
                        arrChk[2] = true;
                        break;
                    case END_ANGLE_CODE:
                        scanf_double(str2, out _endAngle);
                        arrChk[4] = true;
                        /* Got last piece of information which we need. */
                        readOn = false;
                        break;
                    case START_ANGLE_CODE:
                        scanf_double(str2, out _startAngle);
                        arrChk[3] = true;
                        break;
                    case COLOR_CODE:
                        scanf_int(str2, out color);
                        break;
                }
            }

            // arrChk order: x, y, radius, start angle, end angle.
            bool bListComplete = true;
            for (i = 0; i < 5; i++)
            {
                if (!arrChk[i])
                {
                    bListComplete = false;
                    break;
                }
            }

            if (bListComplete)
            {
                center.Set(_x, _y);

                // n segments need n+1 points, 49 by default.
                numArcPts = this.m_dxf_arcdiscretizations + 1;
                BCGeometry.GenerateArcFromCenterAngles(center, _r, _startAngle,
                    _endAngle, numArcPts - 1, temp_points);

                LWpts.Clear();
                LWpts.Capacity = numArcPts;
                for (i = 0; i < numArcPts; i++)
                {
                    LWpts.Add(new LORRAVIA2DPoint(temp_points[i].X, temp_points[i].Y));
                }
            }
        }

        /// <summary>
        /// Reads pairs until the radius (40), so X and Y count only if they come before it; Z (30)
        /// is ignored. It then builds a closed ring of 2n+1 points, 97 by default, through
        /// GenerateArcFrom3Points.
        /// </summary>
        protected void CircleScan(ref int color)
        {
            double _x = 0.0;
            double _y = 0.0;
            double _r = 0.0;

            string layer;
            bool readOn = true;

            int code;
            string str, str2;
            LORRAVIA2DPoint center = new LORRAVIA2DPoint();

            double[] array = new double[3];
            bool[] values = new bool[3];

            int i, numArcPts;
            LORRAVIA2DPoint[] pPoints;
            List<LORRAVIA2DPoint> temp_points = new List<LORRAVIA2DPoint>();

            this.LWclosed = false;
            this.LWlayer = "0"; /* Default layer if nothing is supplied */
            this.LWpts.Clear();

            while (readOn)
            {
                if (!this.ReadString(out str))
                {
                    readOn = false;
                    continue;
                }

                scanf_int(str, out code);

                if (!this.ReadString(out str2))
                {
                    readOn = false;
                    continue;
                }

                switch (code)
                {
                    case LAYER_GROUP_CODE:
                        // A later group 8 replaces an earlier one.
                        LWlayer = str2;
                        break;
                    case X_CODE:
                        scanf_double(str2, out _x);
                        values[0] = true;
                        break;
                    case Y_CODE:
                        scanf_double(str2, out _y);
                        values[1] = true;
                        break;
                    case RADIUS_CODE:
                        scanf_double(str2, out _r);
                        values[2] = true;
                        // Stop at the radius; the entity's later pairs are skipped by the next
                        // Dxfposition.
                        readOn = false;
                        break;
                    case COLOR_CODE:
                        scanf_int(str2, out color);
                        break;
                }
            }

            bool bListComplete = true;
            for (i = 0; i < 3; i++)
            {
                if (!values[i])
                {
                    bListComplete = false;
                    break;
                }
            }

            if (bListComplete)
            {
                center.Set(_x, _y);
                // Twice the arc count plus one: 2·48+1 = 97 points by default.
                numArcPts = 2 * this.m_dxf_arcdiscretizations + 1;

                pPoints = new LORRAVIA2DPoint[3];
                // The points right of the center, left of it, and right again define a full turn
                // of radius _r.
                pPoints[0] = new LORRAVIA2DPoint(center.X + _r, center.Y);
                pPoints[1] = new LORRAVIA2DPoint(center.X - _r, center.Y);
                pPoints[2] = new LORRAVIA2DPoint(center.X + _r, center.Y);
                BCGeometry.GenerateArcFrom3Points(pPoints, numArcPts, temp_points);

                this.LWpts.Clear();
                this.LWpts.Capacity = numArcPts;
                for (i = 0; i < numArcPts; i++)
                {
                    LWpts.Add(new LORRAVIA2DPoint(temp_points[i].X, temp_points[i].Y));
                }
            }
        }

        /// <summary>
        /// Reads the LWPOLYLINE's pairs up to the next code-0 line, which is only peeked so
        /// Dxfposition still sees it. Each vertex point is added when its Y (20) arrives, using the
        /// X last seen. A bulge (42) follows its vertex and curves the segment to the next one, so
        /// its interior points are inserted at that vertex's Y. A bulge on the last vertex of a
        /// closed outline is handled after the loop.
        /// </summary>
        protected void LWScan(ref int color)
        {
            double _x = 0.0;
            double _y = 0.0;
            double _bulge = 0.0;
            bool readOn = true;

            int code, code2;
            string str, str2;

            bool bBulge = false;
            int vertexCount;

            LWclosed = false;
            LWlayer = "0"; /* Default layer if nothing is supplied */
            LWpts.Clear();

            while (readOn)
            {
                // The code line is peeked: a 0 means the next entity starts here and must stay
                // unread.
                if (!PeekReadString(out str2))
                {
                    readOn = false;
                    continue;
                }
                // An unparsable code line gives int.MaxValue, not 0, so it is consumed like any
                // other pair.
                scanf_int(str2, out code);
                if (code == 0)
                {
                    readOn = false;
                    continue;
                }
                else
                {
                    // Consume that peeked data
                    this.PopPeekedString();
                    this.ReadString(out str);
                }

                switch (code)
                {
                    case LAYER_GROUP_CODE:
                        // str is the value line of this pair, read after the peeked code was
                        // popped.
                        LWlayer = str;
                        break;
                    case X_CODE:
                        scanf_double(str, out _x);
                        break;
                    case Y_CODE:
                        scanf_double(str, out _y);
                        // A pending bulge is applied between the last stored point and this
                        // vertex.
                        if (bBulge)
                        {
                            bBulge = false;
                            LORRAVIA2DPoint p1 = new LORRAVIA2DPoint(), p2;
                            p2 = new LORRAVIA2DPoint();
                            // A ptIndex below 0 skips the arc, so a bulge with no earlier point
                            // adds nothing.
                            int ptIndex = LWpts.UpperBound<LORRAVIA2DPoint>();
                            if (ptIndex >= 0)
                            {
                                p1.Set(LWpts[ptIndex].X, LWpts[ptIndex].Y);
                                p2.Set(_x, _y);
                                List<LORRAVIA2DPoint> temp_points = new List<LORRAVIA2DPoint>();

                                int n = this.m_dxf_arcdiscretizations;
                                BCGeometry.GenerateArcFromBulge(p1, p2, _bulge, n, temp_points);

                                // Only interior points 1..n-1 are added; the start is already
                                // stored and the end is added just below. With n = 48 this inserts
                                // 47 points, giving 48 segments for the bulge.
                                for (int j = 1; j < n; j++)
                                {
                                    LWpts.Add(new LORRAVIA2DPoint(temp_points[j].X, temp_points[j].Y));
                                }
                            }
                        }

                        // Every vertex adds its own point, with or without a bulge.
                        LWpts.Add(new LORRAVIA2DPoint(_x, _y));
                        break;
                    case COLOR_CODE:
                        scanf_int(str, out color);
                        break;
                    case BULGE_CODE:
                        scanf_double(str, out _bulge);
                        // The flag stays set until the next vertex's Y consumes it.
                        bBulge = true;
                        break;
                    case LW_NUM_CODE:
                        scanf_int(str, out vertexCount);
                        break;
                    case CLOSE_CODE:
                        scanf_int(str, out code2);
                        // Bit 1 of group 70 marks a closed outline; Dxfreadline then appends the
                        // first point.
                        if (code2 % 2 != 0)
                        {
                            LWclosed = true;
                        }

                        break;
                }
            }

            // A bulge still pending here belonged to the last vertex; on a closed outline it
            // curves the closing segment back to the first point.
            if ((LWclosed == true) & (bBulge == true) && (_bulge != 0))
            {
                LORRAVIA2DPoint p1, p2;
                p1 = new LORRAVIA2DPoint();
                p2 = new LORRAVIA2DPoint();
                bBulge = false;
                int ptIndex = LWpts.UpperBound<LORRAVIA2DPoint>();
                if (ptIndex >= 3) // greater than 2
                {
                    // Only interior points are added; Dxfreadline appends the first point again as
                    // the closing end.
                    p1.Set(LWpts[ptIndex].X, LWpts[ptIndex].Y);
                    p2.Set(LWpts[0].X, LWpts[0].Y);

                    List<LORRAVIA2DPoint> temp_points = new List<LORRAVIA2DPoint>();

                    int n = this.m_dxf_arcdiscretizations;
                    BCGeometry.GenerateArcFromBulge(p1, p2, _bulge, n, temp_points);

                    // Fewer than n+1 generated points leaves the closing segment straight.
                    if (temp_points.Count <= n)
                    {
                        return;
                    }

                    for (int j = 1; j < n; j++)
                    {
                        // Do not add first end point, because it already exists
                        LWpts.Add(new LORRAVIA2DPoint(temp_points[j].X, temp_points[j].Y));
                    }
                }
            }
        }

        /// <summary>
        /// Skips pairs until the wanted group code and returns its value as a double, capturing any
        /// color (62) passed on the way. The matching value line is consumed too. Returns
        /// BAD_RETURN_VAL, -1e30, if input ends first. Example: pairs 62/3 then 10/1.5 give 1.5 for
        /// code 10 and set color to 3.
        /// </summary>
        protected double Scancoord(int code, ref int color)
        {
            double ret;
            int readCode;
            string str, str2;

            if ((reader == null) || (!this.ReadString(out str)))
            {
                return BAD_RETURN_VAL;
            }

            scanf_int(str, out readCode);
            str = "";

            // When the code does not match, its value line is read and the next code line is
            // taken.
            while (readCode != code)
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_RETURN_VAL;
                }

                if (readCode == COLOR_CODE)
                {
                    scanf_int(str2, out color);
                }

                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_RETURN_VAL;
                }

                scanf_int(str, out readCode);
                str = "";
            }

            if (readCode == code)
            {
                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_RETURN_VAL;
                }

                // An unparsable value yields double.MaxValue from scanf_double.
                scanf_double(str, out ret);
                str = "";
            }
            else
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_RETURN_VAL;
                }

                ret = BAD_RETURN_VAL;
            }

            return (ret);
        }

        /// <summary>
        /// Same as the overload above without color tracking; any 62 passed here is skipped.
        /// </summary>
        protected double Scancoord(int code)
        {
            double ret;
            int readCode;
            string str, str2;

            if ((reader == null) || (!this.ReadString(out str)))
            {
                return BAD_RETURN_VAL;
            }

            scanf_int(str, out readCode);
            str = "";

            while (readCode != code)
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_RETURN_VAL;
                }

                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_RETURN_VAL;
                }

                scanf_int(str, out readCode);
                str = "";
            }

            if (readCode == code)
            {
                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_RETURN_VAL;
                }

                scanf_double(str, out ret);
                str = "";
            }
            else
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_RETURN_VAL;
                }

                ret = BAD_RETURN_VAL;
            }

            return (ret);
        }

        /// <summary>
        /// Integer form: skips pairs until the code and parses its value as an int. Returns -1 if
        /// input ends first, and int.MaxValue when the value does not parse.
        /// </summary>
        protected int ScancoordDecimal(int code)
        {
            int ret;
            int readCode;
            string str, str2;

            if ((reader == null) || (!this.ReadString(out str)))
            {
                return BAD_INT_RETURN_VAL;
            }

            scanf_int(str, out readCode);
            str = "";
            while (readCode != code)
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_INT_RETURN_VAL;
                }

                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_INT_RETURN_VAL;
                }

                scanf_int(str, out readCode);
                str = "";
            }

            if (readCode == code)
            {
                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return BAD_INT_RETURN_VAL;
                }

                scanf_int(str, out ret);
                str = "";
            }
            else
            {
                if (!this.ReadString(out str2))
                {
                    return BAD_INT_RETURN_VAL;
                }

                ret = BAD_INT_RETURN_VAL;
            }

            return (ret);
        }

        /// <summary>
        /// Skips pairs until group 8 and returns its value, the layer name; returns an empty string
        /// if input ends first. Pairs before the layer are consumed without use.
        /// </summary>
        protected string Scanlayer()
        {
            int readCode = 99999;
            string str = "";
            string str2 = "";
            string xx = "";

            if ((reader == null) || (!this.ReadString(out str2)))
            {
                return xx;
            }

            scanf_int(str2, out readCode);
            str2 = "";
            // Pairs with other codes are read and discarded two lines at a time.
            while (readCode != LAYER_GROUP_CODE)
            {
                if (!this.ReadString(out str))
                {
                    return xx;
                }

                if ((reader == null) || (!this.ReadString(out str2)))
                {
                    return xx;
                }

                scanf_int(str2, out readCode);
                str2 = "";
            }

            if (readCode == LAYER_GROUP_CODE)
            {
                if ((reader == null) || (!this.ReadString(out str)))
                {
                    return xx;
                }

                return (str);
            }
            else
            {
                this.ReadString(out str);
            }

            return (xx);
        }

        /// <summary>
        /// Maps the color to the nearest indexed color, then writes without the 16-entry remap.
        /// </summary>
        protected int P2Dxflineout(double x1, double y1, double z1, double x2, double y2, double z2,
            double width, Color color, ref string layer)
        {
            int acadColor = GetAutocadColorIndex(color);
            return P2Dxflineout(x1, y1, z1, x2, y2, z2, width, acadColor, ref layer, false);
        }

        /// <summary>
        /// Every writer below emits its DXF text one piece at a time through this method.
        /// </summary>
        protected void outString(string val)
        {
            ;
        }

        /// <summary>
        /// With width 0 or less, writes a LINE, or 3DLINE when the Z values differ, with 10/20/30
        /// for the start and 11/21/31 for the end. A positive width writes a two-vertex POLYLINE
        /// instead, 2D at z1 or 3D with both Z values. map_colors passes the color through
        /// Dxfcolormap. Returns 1 for a line, or Dxfplineout's 0 for a polyline.
        /// </summary>
        private int P2Dxflineout(double x1, double y1, double z1, double x2, double y2, double z2,
            double width, int color, ref string layer, bool map_colors)
        {
            double[] array = new double[6];
            var cxCol = 1;

            // A positive width needs a polyline to carry it, so only zero or negative widths write
            // a line entity.
            if (width <= 0.0)
            {
                outString("  0\n");
                if (z1 == z2)
                {
                    outString("LINE\n");
                }
                else
                {
                    outString("3DLINE\n");
                }

                outString("  8\n");
                string str = string.Format("{0}\n", layer);
                outString(str);
                outString(string.Format(" {0}\n", COLOR_CODE));
                if (map_colors == true)
                {
                    str = string.Format("{0}\n", Dxfcolormap(color));
                }
                else
                {
                    str = string.Format("{0}\n", color);
                }

                outString(str);
                outString(string.Format(" {0}\n", X_CODE));
                str = string.Format("{0}\n", Dxfcoords(x1, 0));
                outString(str);
                outString(" 20\n");
                outString(" 20\n");
                str = string.Format("{0}\n", Dxfcoords(y1, 1));
                outString(str);
                outString(string.Format(" {0}\n", Z_CODE));
                str = string.Format("{0}\n", Dxfcoords(z1, 2));
                outString(str);
                outString(" 11\n");
                str = string.Format("{0}\n", Dxfcoords(x2, 0));
                outString(str);
                outString(" 21\n");
                str = string.Format("{0}\n", Dxfcoords(y2, 1));
                outString(str);
                outString(" 31\n");
                str = string.Format("{0}\n", Dxfcoords(z2, 2));
                outString(str);
                return (1);
            }
            else
            {
                // For a 2D line the array holds x,y pairs and the elevation is passed separately;
                // for 3D it holds x,y,z triples, and zflag tells Dxfplineout to read them.
                if (z1 == z2)
                {
                    array[0] = x1;
                    array[1] = y1;
                    array[2] = x2;
                    array[3] = y2;
                    if (map_colors == true)
                    {
                        cxCol = Dxfcolormap(color);
                    }
                    else
                    {
                        cxCol = color;
                    }

                    return (Dxfplineout(array, 2, cxCol, layer, false, z1, width, width));
                }
                else
                {
                    array[0] = x1;
                    array[1] = y1;
                    array[2] = z1;
                    array[3] = x2;
                    array[4] = y2;
                    array[5] = z2;

                    if (map_colors == true)
                    {
                        cxCol = Dxfcolormap(color);
                    }
                    else
                    {
                        cxCol = color;
                    }

                    return (Dxfplineout(array, 2, cxCol, layer, true, 0.0, width, width));
                }
            }
        }

        /// <summary>
        /// Nearest indexed color, then the integer overload.
        /// </summary>
        protected int Dxfplineout(double[] polygon, int numpts, Color color, string layer,
            bool zflag, double zelev, double width1, double width2)
        {
            int acadColor = GetAutocadColorIndex(color);
            return this.Dxfplineout(polygon, numpts, acadColor, layer, zflag, zelev, width1, width2);
        }

        /// <summary>
        /// Writes a POLYLINE header, one VERTEX per point and a SEQEND, all on the given layer and
        /// color. polygon is read with stride 2 (x,y), or stride 3 (x,y,z) when zflag is set. 3D
        /// output also writes 70=8 on the header and 70=32 on each vertex, the DXF flags for a 3D
        /// polyline. Fewer than two points writes nothing. Returns 0.
        /// </summary>
        protected int Dxfplineout(double[] polygon, int numpts, int color, string layer,
            bool zflag, double zelev, double width1, double width2)
        {
            double delta_add;
            double cc = -1.0;

            string str;

            // Check for completeness of line segment
            if ((width1 < 0.0) && (width2 >= 0.0))
            {
                cc = width2;
            }

            if (numpts <= 1)
            {
                return (0);
            }

            // Per-vertex width step. Example: width1 1, width2 3 and three points give delta_add
            // 1. With unit scale, vertex 0 gets 40 = 1 and 41 = 2, and vertex 1 gets 40 = 2 and 41
            // = 3.
            delta_add = (Math.Abs(width2) - Math.Abs(width1)) / (numpts - 1);

            outString("  0\n");
            outString("POLYLINE\n");
            outString("  8\n");
            outString(string.Format("{0}\n", layer));

            outString(string.Format(" {0}\n", COLOR_CODE));
            // AUTOCAD recognizes 256 colors
            str = string.Format("{0}\n", color);
            outString(str);
            outString(string.Format(" {0}\n", RADIUS_CODE));
            // Header widths are halved and multiplied by the sum of the X and Y scales, so they
            // scale by the average; with unit scale a width of 2 is written as 2.
            str = string.Format("{0}\n",
                Math.Abs(width1) * 0.5 *
                (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
            outString(str);
            outString(" 41\n");
            // The end width uses |width2|, or |width1| in bulge mode.
            str = string.Format("{0}\n", ((cc < 0.0) ? Math.Abs(width2) : Math.Abs(width1)) * 0.5 *
                                         (first_dxf_file_scalexyz[0] +
                                          first_dxf_file_scalexyz[1]));
            outString(str);
            // 66 = 1 announces that VERTEX records follow.
            outString(" 66\n");
            outString("     1\n");
            if (zflag == true)
            {
                outString(" 70\n");
                outString("     8\n");
            }

            int j; // keeps track of where I am in array
            if (zflag == true)
            {
                j = 3;
            }
            else
            {
                j = 2;
            }

            // One VERTEX per point, each repeating the layer and color.
            for (int i = 0; i < numpts; i++)
            {
                outString("  0\n");
                outString("VERTEX\n");
                outString("  8\n");
                str = string.Format("{0}\n", layer);
                outString(str);
                outString(" 62\n" /* COLOR_CODE */);
                // AUTOCAD recognizes 256 colors
                str = string.Format("{0}\n", color);
                outString(str);

                if ((width1 != width2) && (cc < 0.0))
                {
                    // Start
                    outString(" 40\n" /* RADIUS_CODE */);
                    str = string.Format("{0}\n",
                        Math.Abs(width1) + i * delta_add * 0.5 *
                        (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                    outString(str);
                    outString(" 41\n");
                    str = string.Format("{0}\n",
                        Math.Abs(width1) + (i + 1) * delta_add * 0.5 *
                        (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                    outString(str);
                }

                // In bulge mode every vertex carries the same bulge value, width2.
                if (cc >= 0.0)
                {
                    outString(" 42\n" /* BULGE_CODE */);
                    str = string.Format("{0}\n", cc);
                    outString(str);
                }

                if (zflag == true)
                {
                    outString(" 70\n");
                    outString("    32\n");
                }

                outString(" 10\n" /* X_CODE */);
                // Index j*i is the first value of point i: stride 2 gives 0, 2, 4 and so on,
                // stride 3 gives 0, 3, 6 and so on.
                str = string.Format("{0}\n", Dxfcoords(polygon[j * i], 0));
                outString(str);
                outString(" 20\n" /* Y_CODE */);
                str = string.Format("{0}\n", Dxfcoords(polygon[j * i + 1], 1));
                outString(str);
                // Z is written for every vertex: from the array in 3D mode, otherwise zelev.
                outString(" 30\n" /* Z_CODE */);
                if (zflag == true)
                {
                    str = string.Format("{0}\n", Dxfcoords(polygon[j * i + 2], 2));
                    outString(str);
                }
                else
                {
                    str = string.Format("{0}\n", Dxfcoords(zelev, 2));
                    outString(str);
                }
            }

            // SEQEND closes the vertex run and repeats the layer.
            outString("  0\n");
            outString("SEQEND\n");
            outString("  8\n");
            str = string.Format("{0}\n", layer);
            outString(str);
            return (0);
        }

        /// <summary>
        /// List form for 2D points: the same POLYLINE, VERTEX and SEQEND output at elevation zelev,
        /// with the color mapped to the nearest index. The header also carries a point 0,0,zelev
        /// that holds the elevation. Width and bulge rules match the array overload.
        /// </summary>
        protected int Dxfplineout(List<LORRAVIA2DPoint> array_of_pts, Color color, string layer,
            double zelev, double width1, double width2)
        {
            double cc = -1.0;
            string str;
            int acadColor = GetAutocadColorIndex(color);

            // Check for completeness of line segment
            if ((width1 < 0.0) && (width2 >= 0.0))
                cc = width2;

            // Fewer than two points writes nothing.
            int numpts = array_of_pts.Count;
            if (numpts <= 1)
                return 0;

            // Same width step as the array overload; after the check above numpts-1 is at least 1.
            double delta_add = (Math.Abs(width2) - Math.Abs(width1)) / (numpts - 1);

            outString("  0\n");
            outString("POLYLINE\n");
            outString("  8\n");
            str = string.Format("{0}\n", layer);
            outString(str);

            outString(" 10\n" /* X_CODE */);
            outString("0.0\n");
            outString(" 20\n" /* Y_CODE */);
            outString("0.0\n");
            outString(" 30\n" /* Z_CODE */);
            str = string.Format("{0}\n", Dxfcoords(zelev, 2));
            outString(str);
            outString(" 62\n" /* COLOR_CODE */);
            // AUTOCAD recognizes 256 colors
            str = string.Format("{0}\n", acadColor);
            outString(str);
            outString(" 40\n" /* RADIUS_CODE */);
            str = string.Format("{0}\n",
                Math.Abs(width1) * 0.5 *
                (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
            outString(str);
            // The header end width is |width2| normally and |width1| in bulge mode.
            if (cc < 0.0)
            {
                outString(" 41\n");
                str = string.Format("{0}\n",
                    Math.Abs(width2) * 0.5 *
                    (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                outString(str);
            }
            else
            {
                outString(" 41\n");
                str = string.Format("{0}\n",
                    Math.Abs(width1) * 0.5 *
                    (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                outString(str);
            }

            outString(" 66\n");
            outString("     1\n");

            for (int i = 0; i < numpts; i++)
            {
                outString("  0\n");
                outString("VERTEX\n");
                outString("  8\n");
                str = string.Format("{0}\n", layer);
                outString(str);
                outString(" 62\n"/* COLOR_CODE */);
                // AUTOCAD recognizes 256 colors
                str = string.Format("{0}\n", acadColor);
                outString(str);
                if ((width1 != width2) && (cc < 0.0))
                {
                    // Start
                    outString(" 40\n" /* RADIUS_CODE */);
                    str = string.Format("{0}\n",
                        Math.Abs(width1) + i * delta_add * 0.5 *
                        (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                    outString(str);
                    outString(" 41\n");
                    str = string.Format("{0}\n",
                        Math.Abs(width1) + (i + 1) * delta_add * 0.5 *
                        (first_dxf_file_scalexyz[0] + first_dxf_file_scalexyz[1]));
                    outString(str);
                }

                if (cc >= 0.0)
                {
                    outString(" 42\n" /* BULGE_CODE */);
                    str = string.Format("{0}\n", cc);
                    outString(str);
                }

                outString(" 10\n" /* X_CODE */);
                str = string.Format("{0}\n",
                    Dxfcoords(array_of_pts[i].X, 0));
                outString(str);
                outString(" 20\n" /* Y_CODE */);
                str = string.Format("{0}\n",
                    Dxfcoords(array_of_pts[i].Y, 1));
                outString(str);
                outString(" 30\n" /* Z_CODE */);
                str = string.Format("{0}\n", Dxfcoords(zelev, 2));
                outString(str);
            }

            outString("  0\n");
            outString("SEQEND\n");
            outString("  8\n");
            str = string.Format("{0}\n", layer);
            outString(str);
            return (0);
        }

        /// <summary>
        /// Writes a HEADER section with the drawing extents $EXTMIN and $EXTMAX from the given
        /// corners; a Z left at double.MaxValue is written as 0.0, so 2D callers can omit it.
        /// Output goes header, tables, Dxfstartentity, the entity writers, then Dxfileclose.
        /// </summary>
        protected void Dxfwriteheader(double x1, double y1, double x2, double y2,
            double z1 = Double.MaxValue, double z2 = Double.MaxValue)
        {
            string str;
            outString("  0\n");
            outString("SECTION\n");
            outString("  2\n");
            outString("HEADER\n");
            outString("  9\n");
            outString("$EXTMIN\n");
            outString(string.Format(" {0}\n", X_CODE));
            str = string.Format("{0}\n", Dxfcoords(x1, 0));
            outString(str);
            outString(string.Format(" {0}\n", Y_CODE));
            str = string.Format("{0}\n", Dxfcoords(y1, 1));
            outString(str);
            outString(string.Format(" {0}\n", Z_CODE));
            // double.MaxValue is the default that marks an omitted Z.
            if (Double.MaxValue == z1)
            {
                outString("0.0\n");
            }
            else
            {
                str = string.Format("{0}\n", Dxfcoords(z1, 2));
                outString(str);
            }

            outString("  9\n");
            outString("$EXTMAX\n");
            outString(string.Format(" {0}\n", X_CODE));
            str = string.Format("{0}\n", Dxfcoords(x2, 0));
            outString(str);
            outString(string.Format(" {0}\n", Y_CODE));
            str = string.Format("{0}\n", Dxfcoords(y2, 1));
            outString(str);
            outString(string.Format(" {0}\n", Z_CODE));
            if (Double.MaxValue == z2)
            {
                outString("0.0\n");
            }
            else
            {
                str = string.Format("{0}\n", Dxfcoords(z2, 2));
                outString(str);
            }

            outString("  0\n");
            outString("ENDSEC\n");
        }

        /// <summary>
        /// Opens the ENTITIES section; Dxfileclose writes the ENDSEC that ends it, so entities are
        /// written between these two calls.
        /// </summary>
        protected void Dxfstartentity()
        {
            outString("  0\n");
            outString("SECTION\n");
            outString("  2\n");
            outString("ENTITIES\n");
        }

        /// <summary>
        /// Maps a coordinate for output as the target origin plus the offset from the source origin
        /// times the axis scale. coordtype 0, 1 or 2 selects X, Y or Z; any other value returns 0.
        /// Example: source origin 10, target origin 100 and scale 2 turn 15 into 100 + 5·2 = 110.
        /// </summary>
        protected double Dxfcoords(double coord, int coordtype)
        {
            switch (coordtype)
            {
                case 0:
                    return (first_dxf_file_dxfxyz[0] +
                            (coord - first_dxf_file_fxyz[0]) * first_dxf_file_scalexyz[0]);
                case 1:
                    return (first_dxf_file_dxfxyz[1] +
                            (coord - first_dxf_file_fxyz[1]) * first_dxf_file_scalexyz[1]);
                case 2:
                    return (first_dxf_file_dxfxyz[2] +
                            (coord - first_dxf_file_fxyz[2]) * first_dxf_file_scalexyz[2]);
                default:
                    break;
            }

            return (0);
        }

        /// <summary>
        /// Writes a TABLES section with one linetype, CONTINUOUS; one layer, "0" with color 7 and
        /// CONTINUOUS; and one text style, STANDARD. It ends with ENDSEC, so it goes before
        /// Dxfstartentity.
        /// </summary>
        protected void Dxfwritetable()
        {
            outString("  0\n");
            outString("SECTION\n");
            outString("  2\n");
            outString("TABLES\n");
            outString("  0\n");
            outString("TABLE\n");
            outString("  2\n");
            outString("LTYPE\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("     1\n");
            outString("  0\n");
            outString("LTYPE\n");
            outString("  2\n");
            outString("CONTINUOUS\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("    64\n");
            outString("  3\n");
            outString("Solid line\n");
            outString(" 72\n");
            outString("    65\n");
            outString(" 73\n");
            outString("     0\n");
            outString(string.Format(" {0}\n", RADIUS_CODE));
            outString("0.0\n");
            outString("  0\n");
            outString("ENDTAB\n");
            outString("  0\n");
            outString("TABLE\n");
            outString("  2\n");
            outString("LAYER\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("     2\n");
            outString("  0\n");
            outString("LAYER\n");
            outString("  2\n");
            outString("0\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("     0\n");
            outString(string.Format(" {0}\n", COLOR_CODE));
            outString("     7\n");
            outString("  6\n");
            outString("CONTINUOUS\n");
            outString("  0\n");
            outString("ENDTAB\n");
            outString("  0\n");
            outString("TABLE\n");
            outString("  2\n");
            outString("STYLE\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("     1\n");
            outString("  0\n");
            outString("STYLE\n");
            outString("  2\n");
            outString("STANDARD\n");
            outString(string.Format(" {0}\n", CLOSE_CODE));
            outString("     0\n");
            outString(string.Format(" {0}\n", RADIUS_CODE));
            outString("0.0\n");
            outString(" 41\n");
            outString("1.0\n");
            outString(string.Format(" {0}\n", START_ANGLE_CODE));
            outString("0.0\n");
            outString(" 71\n");
            outString("     0\n");
            outString(string.Format(" {0}\n", BULGE_CODE));
            outString("0.2\n");
            outString("  3\n");
            outString("txt\n");
            outString("  4\n");
            outString("\n");
            outString("  0\n");
            outString("ENDTAB\n");
            outString("  0\n");
            outString("ENDSEC\n");
        }

        /// <summary>
        /// Closes the ENTITIES section opened by Dxfstartentity and writes the EOF marker; the
        /// input reader stays open until CloseFile.
        /// </summary>
        protected void Dxfileclose()
        {
            outString("  0\n");
            outString("ENDSEC\n");
            outString("  0\n");
            outString("EOF\n");
        }

        /// <summary>
        /// Maps a color number through a fixed 16-entry table. Negative numbers are mirrored first,
        /// and anything outside 0..15 gives 7. Example: -3 becomes 3 and maps to colortable[3],
        /// which is 4; 20 gives 7.
        /// </summary>
        protected int Dxfcolormap(int fcolor)
        {
            int[] colortable = new int[16]
            {
                0, 5, 3, 4, 1, 6, 32, 8, 9, 5, 3, 4, 1, 6, 2, 7
            };

            if (fcolor < 0)
            {
                fcolor = -fcolor;
            }

            if ((fcolor >= 0) && (fcolor <= 15))
            {
                return colortable[fcolor];
            }
            else
            {
                return (7);
            }
        }

        /// <summary>
        /// Plain RGB triple for one entry of the indexed color table.
        /// </summary>
        private struct ACADRGB
        {
            public int r;
            public int g;
            public int b;

            public ACADRGB(int r_, int g_, int b_)
            {
                r = r_;
                g = g_;
                b = b_;
            }
        }

        /// <summary>
        /// Reference RGB value for each of the 256 color indices, in index order;
        /// GetAutocadColorIndex searches every entry.
        /// </summary>
        static ACADRGB[] aDefColors =
        {
            new ACADRGB(0, 0, 0), // 0 - black - bylayer
            new ACADRGB(255, 0, 0), // 1 - red
            new ACADRGB(255, 255, 0), // 2 - yellow
            new ACADRGB(0, 255, 0), // 3 - green
            new ACADRGB(0, 255, 255), // 4 - cyan
            new ACADRGB(0, 0, 255), // 5 - blue
            new ACADRGB(255, 0, 255), // 6 - magenta
            new ACADRGB(255, 255, 255), // 7 - white
            new ACADRGB(65, 65, 65), // 8 - grey
            new ACADRGB(128, 128, 128), // 9 - light grey
            new ACADRGB(255, 0, 0), // 10
            new ACADRGB(255, 170, 170), // 11
            new ACADRGB(189, 0, 0), // 12
            new ACADRGB(189, 126, 126), // 13
            new ACADRGB(129, 0, 0), // 14
            new ACADRGB(129, 86, 86), // 15
            new ACADRGB(104, 0, 0), // 16
            new ACADRGB(104, 69, 69), // 17
            new ACADRGB(79, 0, 0), // 18
            new ACADRGB(79, 53, 53), // 19
            new ACADRGB(255, 63, 0), // 20
            new ACADRGB(255, 191, 170), // 21
            new ACADRGB(189, 46, 0), // 22
            new ACADRGB(189, 141, 126), // 23
            new ACADRGB(129, 31, 0), // 24
            new ACADRGB(129, 96, 86), // 25
            new ACADRGB(104, 25, 0), // 26
            new ACADRGB(104, 78, 69), // 27
            new ACADRGB(79, 19, 0), // 28
            new ACADRGB(79, 59, 53), // 29
            new ACADRGB(255, 127, 0), // 30
            new ACADRGB(255, 212, 170), // 31
            new ACADRGB(189, 94, 0), // 32
            new ACADRGB(189, 157, 126), // 33
            new ACADRGB(129, 64, 0), // 34
            new ACADRGB(129, 107, 86), // 35
            new ACADRGB(104, 52, 0), // 36
            new ACADRGB(104, 86, 69), // 37
            new ACADRGB(79, 39, 0), // 38
            new ACADRGB(79, 66, 53), // 39
            new ACADRGB(255, 191, 0), // 40
            new ACADRGB(255, 234, 170), // 41
            new ACADRGB(189, 141, 0), // 42
            new ACADRGB(189, 173, 126), // 43
            new ACADRGB(129, 96, 0), // 44
            new ACADRGB(129, 118, 86), // 45
            new ACADRGB(104, 78, 0), // 46
            new ACADRGB(104, 95, 69), // 47
            new ACADRGB(79, 59, 0), // 48
            new ACADRGB(79, 73, 53), // 49
            new ACADRGB(255, 255, 0), // 50
            new ACADRGB(255, 255, 170), // 51
            new ACADRGB(189, 189, 0), // 52
            new ACADRGB(189, 189, 126), // 53
            new ACADRGB(129, 129, 0), // 54
            new ACADRGB(129, 129, 86), // 55
            new ACADRGB(104, 104, 0), // 56
            new ACADRGB(104, 104, 69), // 57
            new ACADRGB(79, 79, 0), // 58
            new ACADRGB(79, 79, 53), // 59
            new ACADRGB(191, 255, 0), // 60
            new ACADRGB(234, 255, 170), // 61
            new ACADRGB(141, 189, 0), // 62
            new ACADRGB(173, 189, 126), // 63
            new ACADRGB(96, 129, 0), // 64
            new ACADRGB(118, 129, 86), // 65
            new ACADRGB(78, 104, 0), // 66
            new ACADRGB(95, 104, 69), // 67
            new ACADRGB(59, 79, 0), // 68
            new ACADRGB(73, 79, 53), // 69
            new ACADRGB(127, 255, 0), // 70
            new ACADRGB(212, 255, 170), // 71
            new ACADRGB(94, 189, 0), // 72
            new ACADRGB(157, 189, 126), // 73
            new ACADRGB(64, 129, 0), // 74
            new ACADRGB(107, 129, 86), // 75
            new ACADRGB(52, 104, 0), // 76
            new ACADRGB(86, 104, 69), // 77
            new ACADRGB(39, 79, 0), // 78
            new ACADRGB(66, 79, 53), // 79
            new ACADRGB(63, 255, 0), // 80
            new ACADRGB(191, 255, 170), // 81
            new ACADRGB(46, 189, 0), // 82
            new ACADRGB(141, 189, 126), // 83
            new ACADRGB(31, 129, 0), // 84
            new ACADRGB(96, 129, 86), // 85
            new ACADRGB(25, 104, 0), // 86
            new ACADRGB(78, 104, 69), // 87
            new ACADRGB(19, 79, 0), // 88
            new ACADRGB(59, 79, 53), // 89
            new ACADRGB(0, 255, 0), // 90
            new ACADRGB(170, 255, 170), // 91
            new ACADRGB(0, 189, 0), // 92
            new ACADRGB(126, 189, 126), // 93
            new ACADRGB(0, 129, 0), // 94
            new ACADRGB(86, 129, 86), // 95
            new ACADRGB(0, 104, 0), // 96
            new ACADRGB(69, 104, 69), // 97
            new ACADRGB(0, 79, 0), // 98
            new ACADRGB(53, 79, 53), // 99
            new ACADRGB(0, 255, 63), // 100
            new ACADRGB(170, 255, 191), // 101
            new ACADRGB(0, 189, 46), // 102
            new ACADRGB(126, 189, 141), // 103
            new ACADRGB(0, 129, 31), // 104
            new ACADRGB(86, 129, 96), // 105
            new ACADRGB(0, 104, 25), // 106
            new ACADRGB(69, 104, 78), // 107
            new ACADRGB(0, 79, 19), // 108
            new ACADRGB(53, 79, 59), // 109
            new ACADRGB(0, 255, 127), // 110
            new ACADRGB(170, 255, 212), // 111
            new ACADRGB(0, 189, 94), // 112
            new ACADRGB(126, 189, 157), // 113
            new ACADRGB(0, 129, 64), // 114
            new ACADRGB(86, 129, 107), // 115
            new ACADRGB(0, 104, 52), // 116
            new ACADRGB(69, 104, 86), // 117
            new ACADRGB(0, 79, 39), // 118
            new ACADRGB(53, 79, 66), // 119
            new ACADRGB(0, 255, 191), // 120
            new ACADRGB(170, 255, 234), // 121
            new ACADRGB(0, 189, 141), // 122
            new ACADRGB(126, 189, 173), // 123
            new ACADRGB(0, 129, 96), // 124
            new ACADRGB(86, 129, 118), // 125
            new ACADRGB(0, 104, 78), // 126
            new ACADRGB(69, 104, 95), // 127
            new ACADRGB(0, 79, 59), // 128
            new ACADRGB(53, 79, 73), // 129
            new ACADRGB(0, 255, 255), // 130
            new ACADRGB(170, 255, 255), // 131
            new ACADRGB(0, 189, 189), // 132
            new ACADRGB(126, 189, 189), // 133
            new ACADRGB(0, 129, 129), // 134
            new ACADRGB(86, 129, 129), // 135
            new ACADRGB(0, 104, 104), // 136
            new ACADRGB(69, 104, 104), // 137
            new ACADRGB(0, 79, 79), // 138
            new ACADRGB(53, 79, 79), // 139
            new ACADRGB(0, 191, 255), // 140
            new ACADRGB(170, 234, 255), // 141
            new ACADRGB(0, 141, 189), // 142
            new ACADRGB(126, 173, 189), // 143
            new ACADRGB(0, 96, 129), // 144
            new ACADRGB(86, 118, 129), // 145
            new ACADRGB(0, 78, 104), // 146
            new ACADRGB(69, 95, 104), // 147
            new ACADRGB(0, 59, 79), // 148
            new ACADRGB(53, 73, 79), // 149
            new ACADRGB(0, 127, 255), // 150
            new ACADRGB(170, 212, 255), // 151
            new ACADRGB(0, 94, 189), // 152
            new ACADRGB(126, 157, 189), // 153
            new ACADRGB(0, 64, 129), // 154
            new ACADRGB(86, 107, 129), // 155
            new ACADRGB(0, 52, 104), // 156
            new ACADRGB(69, 86, 104), // 157
            new ACADRGB(0, 39, 79), // 158
            new ACADRGB(53, 66, 79), // 159
            new ACADRGB(0, 63, 255), // 160
            new ACADRGB(170, 191, 255), // 161
            new ACADRGB(0, 46, 189), // 162
            new ACADRGB(126, 141, 189), // 163
            new ACADRGB(0, 31, 129), // 164
            new ACADRGB(86, 96, 129), // 165
            new ACADRGB(0, 25, 104), // 166
            new ACADRGB(69, 78, 104), // 167
            new ACADRGB(0, 19, 79), // 168
            new ACADRGB(53, 59, 79), // 169
            new ACADRGB(0, 0, 255), // 170
            new ACADRGB(170, 170, 255), // 171
            new ACADRGB(0, 0, 189), // 172
            new ACADRGB(126, 126, 189), // 173
            new ACADRGB(0, 0, 129), // 174
            new ACADRGB(86, 86, 129), // 175
            new ACADRGB(0, 0, 104), // 176
            new ACADRGB(69, 69, 104), // 177
            new ACADRGB(0, 0, 79), // 178
            new ACADRGB(53, 53, 79), // 179
            new ACADRGB(63, 0, 255), // 180
            new ACADRGB(191, 170, 255), // 181
            new ACADRGB(46, 0, 189), // 182
            new ACADRGB(141, 126, 189), // 183
            new ACADRGB(31, 0, 129), // 184
            new ACADRGB(96, 86, 129), // 185
            new ACADRGB(25, 0, 104), // 186
            new ACADRGB(78, 69, 104), // 187
            new ACADRGB(19, 0, 79), // 188
            new ACADRGB(59, 53, 79), // 189
            new ACADRGB(127, 0, 255), // 190
            new ACADRGB(212, 170, 255), // 191
            new ACADRGB(94, 0, 189), // 192
            new ACADRGB(157, 126, 189), // 193
            new ACADRGB(64, 0, 129), // 194
            new ACADRGB(107, 86, 129), // 195
            new ACADRGB(52, 0, 104), // 196
            new ACADRGB(86, 69, 104), // 197
            new ACADRGB(39, 0, 79), // 198
            new ACADRGB(66, 53, 79), // 199
            new ACADRGB(191, 0, 255), // 200
            new ACADRGB(234, 170, 255), // 201
            new ACADRGB(141, 0, 189), // 202
            new ACADRGB(173, 126, 189), // 203
            new ACADRGB(96, 0, 129), // 204
            new ACADRGB(118, 86, 129), // 205
            new ACADRGB(78, 0, 104), // 206
            new ACADRGB(95, 69, 104), // 207
            new ACADRGB(59, 0, 79), // 208
            new ACADRGB(73, 53, 79), // 209
            new ACADRGB(255, 0, 255), // 210
            new ACADRGB(255, 170, 255), // 211
            new ACADRGB(189, 0, 189), // 212
            new ACADRGB(189, 126, 189), // 213
            new ACADRGB(129, 0, 129), // 214
            new ACADRGB(129, 86, 129), // 215
            new ACADRGB(104, 0, 104), // 216
            new ACADRGB(104, 69, 104), // 217
            new ACADRGB(79, 0, 79), // 218
            new ACADRGB(79, 53, 79), // 219
            new ACADRGB(255, 0, 191), // 220
            new ACADRGB(255, 170, 234), // 221
            new ACADRGB(189, 0, 141), // 222
            new ACADRGB(189, 126, 173), // 223
            new ACADRGB(129, 0, 96), // 224
            new ACADRGB(129, 86, 118), // 225
            new ACADRGB(104, 0, 78), // 226
            new ACADRGB(104, 69, 95), // 227
            new ACADRGB(79, 0, 59), // 228
            new ACADRGB(79, 53, 73), // 229
            new ACADRGB(255, 0, 127), // 230
            new ACADRGB(255, 170, 212), // 231
            new ACADRGB(189, 0, 94), // 232
            new ACADRGB(189, 126, 157), // 233
            new ACADRGB(129, 0, 64), // 234
            new ACADRGB(129, 86, 107), // 235
            new ACADRGB(104, 0, 52), // 236
            new ACADRGB(104, 69, 86), // 237
            new ACADRGB(79, 0, 39), // 238
            new ACADRGB(79, 53, 66), // 239
            new ACADRGB(255, 0, 63), // 240
            new ACADRGB(255, 170, 191), // 241
            new ACADRGB(189, 0, 46), // 242
            new ACADRGB(189, 126, 141), // 243
            new ACADRGB(129, 0, 31), // 244
            new ACADRGB(129, 86, 96), // 245
            new ACADRGB(104, 0, 25), // 246
            new ACADRGB(104, 69, 78), // 247
            new ACADRGB(79, 0, 19), // 248
            new ACADRGB(79, 53, 59), // 249
            new ACADRGB(51, 51, 51), // 250
            new ACADRGB(80, 80, 80), // 251
            new ACADRGB(105, 105, 105), // 252
            new ACADRGB(130, 130, 130), // 253
            new ACADRGB(190, 190, 190), // 254
            new ACADRGB(255, 255, 255) // 255
        };

        /// <summary>
        /// Returns the index whose table RGB has the smallest squared distance to the color's R, G
        /// and B; alpha is ignored. Only a strictly smaller distance replaces the best, so ties
        /// keep the lower index: pure red (255,0,0), listed at both 1 and 10, gives 1. Distances
        /// are at most 3·255², well within int range.
        /// </summary>
        protected int GetAutocadColorIndex(Color col)
        {
            int r = -1;
            int minColorDist = int.MaxValue;
            int colorDist;

            int r1 = col.R;
            int g1 = col.G;
            int b1 = col.B;

            // All 256 entries are compared, including index 0.
            for (int i = 0; i < 256; i++)
            {
                int r_dist = aDefColors[i].r - r1;
                int g_dist = aDefColors[i].g - g1;
                int b_dist = aDefColors[i].b - b1;

                colorDist = r_dist * r_dist + g_dist * g_dist + b_dist * b_dist;
                if (colorDist < minColorDist)
                {
                    r = i;
                    minColorDist = colorDist;
                }
            }

            return r;
        }

        /// <summary>
        /// Nearest indexed color, then the integer overload.
        /// </summary>
        protected int Dxfcircleout(double x, double y, double z, double r, Color color, string layer)
        {
            int acadColor = GetAutocadColorIndex(color);
            return this.Dxfcircleout(x, y, z, r, acadColor, layer);
        }

        /// <summary>
        /// Writes a CIRCLE entity at the mapped center. The radius is scaled by the average of the
        /// X and Y scales, so scales 2 and 4 turn radius 1 into 3. Returns 1.
        /// </summary>
        protected int Dxfcircleout(double centrex, double centrey, double centrez, double radius,
            int color, string layer)
        {
            string str;

            outString("  0\n");
            outString("CIRCLE\n");
            outString("  8\n");
            str = string.Format("{0}\n", layer);
            outString(str);
            outString(string.Format(" {0}\n", COLOR_CODE));
            // AUTOCAD recognizes 256 colors
            str = string.Format("{0}\n", color);
            outString(str);
            outString(string.Format(" {0}\n", X_CODE));
            str = string.Format("{0}\n", Dxfcoords(centrex, 0));
            outString(str);
            outString(" 20\n");
            str = string.Format("{0}\n", Dxfcoords(centrey, 1));
            outString(str);
            outString(string.Format(" {0}\n", Z_CODE));
            str = string.Format("{0}\n", Dxfcoords(centrez, 2));
            outString(str);
            outString(string.Format(" {0}\n", RADIUS_CODE));
            str = string.Format("{0}\n",
                radius * 0.5 *
                (first_dxf_file_scalexyz[1] + first_dxf_file_scalexyz[0]));
            outString(str);
            return (1);
        }

        /// <summary>
        /// Nearest indexed color, then the integer overload.
        /// </summary>
        int Dxfpointout(double x, double y, double z, Color color, string layer)
        {
            int acadColor = GetAutocadColorIndex(color);
            return this.Dxfpointout(x, y, z, acadColor, layer);
        }

        /// <summary>
        /// Writes a POINT entity at the mapped coordinates with the given layer and color index;
        /// returns 1.
        /// </summary>
        int Dxfpointout(double centrex, double centrey, double centrez, int color, string layer)
        {
            string str;

            outString("  0\n");
            outString("POINT\n");
            outString("  8\n");
            str = string.Format("{0}\n", layer);
            outString(str);
            outString(string.Format(" {0}\n", COLOR_CODE));
            // AUTOCAD recognizes 256 colors
            str = string.Format("{0}\n", color);
            outString(str);
            outString(string.Format(" {0}\n", X_CODE));
            str = string.Format("{0}\n", Dxfcoords(centrex, 0));
            outString(str);
            outString(" 20\n");
            str = string.Format("{0}\n", Dxfcoords(centrey, 1));
            outString(str);
            outString(string.Format(" {0}\n", Z_CODE));
            str = string.Format("{0}\n", Dxfcoords(centrez, 2));
            outString(str);
            return (1);
        }

        /// <summary>
        /// Base tolerance for joining segment ends; it takes effect on the next reset call of
        /// P2DxfplineNew, where GetEpsilon reads it.
        /// </summary>
        protected void SetEpsilon(double neweps)
        {
            m_dxf_epsilon = neweps;
        }

        /// <summary>
        /// Segments per arc and bulge, and half the segment count of a circle, for entities read
        /// afterwards. With 12, an arc gives 13 points and a circle 25.
        /// </summary>
        protected void SetArcDisc(int numarcdisc)
        {
            m_dxf_arcdiscretizations = numarcdisc;
        }

        /// <summary>
        /// Returns the larger of the base tolerance and base × |coordinate| over the four
        /// coordinates, so tolerance grows with distance from the origin. Example: base 1e-8 with
        /// -500,000 as the largest coordinate gives 0.005. Coordinates smaller than 1 in size leave
        /// the base value.
        /// </summary>
        protected double GetEpsilon(double x1, double y1, double x2, double y2)
        {
            double epscopy = m_dxf_epsilon;
            // Each coordinate's share is made positive before it is compared.
            double temp_eps = x1 * m_dxf_epsilon;
            if (temp_eps < 0.0)
            {
                temp_eps = -temp_eps;
            }

            if (temp_eps > epscopy)
            {
                epscopy = temp_eps;
            }

            temp_eps = x2 * m_dxf_epsilon;
            if (temp_eps < 0.0)
            {
                temp_eps = -temp_eps;
            }

            if (temp_eps > epscopy)
            {
                epscopy = temp_eps;
            }

            temp_eps = y1 * m_dxf_epsilon;
            if (temp_eps < 0.0)
            {
                temp_eps = -temp_eps;
            }

            if (temp_eps > epscopy)
            {
                epscopy = temp_eps;
            }

            temp_eps = y2 * m_dxf_epsilon;
            if (temp_eps < 0.0)
            {
                temp_eps = -temp_eps;
            }

            if (temp_eps > epscopy)
            {
                epscopy = temp_eps;
            }

            return epscopy;
        }

        /// <summary>
        /// Returned by both Scancoord overloads when input ends before the wanted code is found.
        /// </summary>
        const double BAD_RETURN_VAL = -1e30;

        /// <summary>
        /// Returned by ScancoordDecimal under the same condition.
        /// </summary>
        const int BAD_INT_RETURN_VAL = -1;
    }
}
