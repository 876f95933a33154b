/*
 * Parses a DXF file in two passes. First, readPairs loads every code/value pair into memory. Then
 * Read walks that list and, at each group code 0 that starts a LAYER, LWPOLYLINE or POLYLINE,
 * hands the index to a reader. Each reader consumes the pairs of its entity and returns the index
 * of the next code 0 pair, so Read resumes exactly there without skipping or re-reading. Results
 * accumulate in Layers and Polylines, which Read clears first, so calling Read again replaces
 * them, and a malformed number throws from the parsers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SimpleDXF
{
    /// <summary>
    /// Reads the layers and polylines of an ASCII DXF file. A DXF file is a list of pairs of
    /// lines: a group code, then its value. Layers come from the LAYER table, polylines from the
    /// LWPOLYLINE and POLYLINE (with its VERTEX entities) entities; everything else is skipped.
    /// </summary>
    public class Document
    {
        private readonly string _fileName;

        public List<Layer> Layers { get; } = new List<Layer>();
        public List<Polyline> Polylines { get; } = new List<Polyline>();

        public Document(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Reads the file into Layers and Polylines, replacing what a previous Read found.
        /// </summary>
        public void Read()
        {
            Layers.Clear();
            Polylines.Clear();

            List<(int code, string value)> pairs = readPairs();
            int i = 0;
            while (i < pairs.Count)
            {
                // Pairs outside a recognised entity, such as the fields of skipped entities, are
                // passed over one at a time until the next code 0.
                if (pairs[i].code != 0)
                {
                    i++;
                    continue;
                }

                switch (pairs[i].value)
                {
                    case "LAYER":
                        i = readLayer(pairs, i + 1);
                        break;
                    case "LWPOLYLINE":
                        i = readLwPolyline(pairs, i + 1);
                        break;
                    case "POLYLINE":
                        i = readPolyline(pairs, i + 1);
                        break;
                    // Other code 0 markers, SEQEND among them, are stepped over; their fields then
                    // fall to the branch above.
                    default:
                        i++;
                        break;
                }
            }
        }

        private List<(int code, string value)> readPairs()
        {
            var pairs = new List<(int, string)>();
            using (var reader = new StreamReader(_fileName))
            {
                string codeLine;
                // Lines are taken two at a time. A trailing code line without a value ends the
                // read, and a pair whose code is not an integer is dropped along with both its
                // lines.
                while ((codeLine = reader.ReadLine()) != null)
                {
                    string value = reader.ReadLine();
                    if (value == null)
                    {
                        break;
                    }
                    if (int.TryParse(codeLine.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                    {
                        pairs.Add((code, value.Trim()));
                    }
                }
            }
            return pairs;
        }

        private static double number(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a LAYER table entry from i; returns the index of the next group code 0.
        /// </summary>
        private int readLayer(List<(int code, string value)> pairs, int i)
        {
            var layer = new Layer();
            // A table entry without a name is discarded, but its pairs are still consumed.
            bool hasName = false;
            for (; i < pairs.Count && pairs[i].code != 0; i++)
            {
                switch (pairs[i].code)
                {
                    case DxfHelper.LAYER_NAME_CODE:
                        layer.Name = pairs[i].value;
                        hasName = true;
                        break;
                    case DxfHelper.COLOR_CODE:
                        // A negative index marks a switched-off layer; taking the absolute value
                        // keeps its colour, e.g. -5 gives 5.
                        layer.ColorIndex = Math.Abs(int.Parse(pairs[i].value, CultureInfo.InvariantCulture));
                        break;
                }
            }
            if (hasName)
            {
                Layers.Add(layer);
            }
            return i;
        }

        private int readLwPolyline(List<(int code, string value)> pairs, int i)
        {
            var poly = new Polyline();
            // LWPOLYLINE lists each vertex as an X pair then a Y pair, and the vertex is added on
            // Y using the last X seen. So X 1, Y 2, bulge 0.5, X 3, Y 4 gives vertices (1,2) and
            // (3,4) with bulges 0.5 and 0.
            double x = 0.0;
            for (; i < pairs.Count && pairs[i].code != 0; i++)
            {
                switch (pairs[i].code)
                {
                    case DxfHelper.LAYER_GROUP_CODE:
                        poly.Layer = pairs[i].value;
                        break;
                    case DxfHelper.CLOSE_CODE:
                        // Only bit 1 of the flags means closed: 129 and 1 both close the polyline,
                        // 128 does not.
                        poly.IsClosed = (int.Parse(pairs[i].value, CultureInfo.InvariantCulture) & 1) != 0;
                        break;
                    case DxfHelper.X_CODE:
                        x = number(pairs[i].value);
                        break;
                    case DxfHelper.Y_CODE:
                        poly.AddVertex(x, number(pairs[i].value));
                        break;
                    case DxfHelper.BULGE_CODE:
                        poly.SetLastBulge(number(pairs[i].value));
                        break;
                }
            }
            // The polyline is kept even when it has no vertices.
            Polylines.Add(poly);
            return i;
        }

        /// <summary>
        /// Reads a POLYLINE header and its VERTEX entities up to SEQEND.
        /// </summary>
        private int readPolyline(List<(int code, string value)> pairs, int i)
        {
            var poly = new Polyline();
            // Header fields other than layer and flags, including its own coordinates, are
            // ignored.
            for (; i < pairs.Count && pairs[i].code != 0; i++)
            {
                switch (pairs[i].code)
                {
                    case DxfHelper.LAYER_GROUP_CODE:
                        poly.Layer = pairs[i].value;
                        break;
                    case DxfHelper.CLOSE_CODE:
                        poly.IsClosed = (int.Parse(pairs[i].value, CultureInfo.InvariantCulture) & 1) != 0;
                        break;
                }
            }

            // Each VERTEX starts with fresh zero values, so a missing coordinate or bulge reads as
            // 0. The loop stops at the first code 0 pair that is not a VERTEX, normally SEQEND,
            // and returns its index to Read.
            while (i < pairs.Count && pairs[i].code == 0 && pairs[i].value == "VERTEX")
            {
                double x = 0.0, y = 0.0, bulge = 0.0;
                for (i++; i < pairs.Count && pairs[i].code != 0; i++)
                {
                    switch (pairs[i].code)
                    {
                        case DxfHelper.X_CODE:
                            x = number(pairs[i].value);
                            break;
                        case DxfHelper.Y_CODE:
                            y = number(pairs[i].value);
                            break;
                        case DxfHelper.BULGE_CODE:
                            bulge = number(pairs[i].value);
                            break;
                    }
                }
                poly.AddVertex(x, y);
                poly.SetLastBulge(bulge);
            }

            Polylines.Add(poly);
            return i;
        }
    }
}
