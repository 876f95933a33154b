/*
 * Reads bolt results from an indexed binary reader and attaches force diagrams to bolt nodes in
 * the graph. read_bolt_force_diagrams first reads the bolt ids with their start and end points. It
 * then reads the per-bolt force diagram points, keeping them only when the bolt count matches.
 * assign_bolt_force_diagram matches each bolt of every BoltForceDiagramGeometryNode to a result by
 * UID and end points, then refreshes each node's view. All points have the global offset
 * subtracted as they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    public class BFDPoint
    {
        public Point3D pt; // in scaled coordinated already.
        public int mode;
        public double force;
        public BFDPoint()
        {
            force = 0;
            // Until it is read, the point sits at double.MaxValue in every coordinate and the mode
            // is DEFAULT.
            pt = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            mode = DEFAULT;
        }

        public void read(BinIdxReader reader, Vector3D offset)
        {
            // Stream order is point, then force, then mode.
            read_point(reader, offset, out pt);
            reader.Read(out force);
            reader.Read(out mode);
        }

        public static void read_point(BinIdxReader reader, Vector3D globalOffset, out Point3D pt)
        {
            // Correctly offending off of the offset in space since the coordinates are in global.
            pt = new Point3D();
            double _t;
            reader.Read(out _t);
            pt.X = _t;
            reader.Read(out _t);
            pt.Y = _t;
            reader.Read(out _t);
            pt.Z = _t;
            // For example, X 1005 with an offset X of 1000 gives 5.
            pt = pt - globalOffset;
        }

        const int DEFAULT = 1;
    }

    public class SingleBoltResult
    {
        public string UID;
        public List<BFDPoint> bfd;
        public Point3D bolt_start;
        public Point3D bolt_end;
        public SingleBoltResult()
        {
            UID = "";
            bfd = new List<BFDPoint>();
            bolt_start = new Point3D();
            bolt_end = new Point3D();
        }
    }


    public class BoltResults
    {
        protected List<SingleBoltResult> bfd = new List<SingleBoltResult>();

        /// <summary>
        /// Matches one exact mode value. The constants are single bits, so a value combining two of
        /// them, or any unknown value, returns an empty string.
        /// </summary>
        static public string get_bolt_mode_name_from_mode(int mode)
        {
            switch (mode)
            {
                case SL_ANCHOR_UNKNOWNMODE: return "Unknown mode";
                case SL_ANCHOR_PULLOUT: return "Pullout";
                case SL_ANCHOR_TENSILE: return "Tensile";
                case SL_ANCHOR_STRIPPING: return "Stripping";
                case SL_ANCHOR_SHEAR: return "Shear";
                case SL_ANCHOR_USERDEFINED: return "User defined";
                case SL_ANCHOR_COMPRESSION: return "Compression";
                case SL_ANCHOR_RSPILE: return "RSPile";
                case SL_ANCHOR_SIMPLEFORCE: return "Simple Force";
                default: return "";
            }
        }

        public void read_bolt_force_diagrams(BinIdxReader reader, Vector3D offset)
        {
            read_bolt_ids_and_geometry(reader, offset);

            // Diagrams are read only after ids were found; if the stored count differs from the
            // number of ids, no diagram points are attached.
            if (bfd.Count > 0 && reader.SeekToSection("bolt force diagram"))
            {
                int num_bolts = 0;
                reader.Read(out num_bolts);
                if (num_bolts == bfd.Count)
                {
                    for (int i = 0; i < num_bolts; ++i)
                    {
                        var pts = bfd[i].bfd;
                        int npts = 0;
                        reader.Read(out npts);
                        // Capacity is preset from the stored count before the points are added.
                        pts.Capacity = npts;
                        for (int j = 0; j < npts; ++j)
                        {
                            BFDPoint bp = new BFDPoint();
                            bp.read(reader, offset);
                            pts.Add(bp);
                        }
                    }
                }
            }
        }

        internal void read_bolt_ids_and_geometry(BinIdxReader reader, Vector3D offset)
        {
            // Previous results are discarded, so a missing ids section leaves the list empty.
            bfd = new List<SingleBoltResult>();
            if (reader.SeekToSection("bolt ids"))
            {
                int num_bolts = 0;
                reader.Read(out num_bolts);
                bfd.Capacity = num_bolts;
                for (int i = 0; i < num_bolts; ++i)
                {
                    SingleBoltResult sbr = new SingleBoltResult();
                    reader.Read(out sbr.UID);
                    bfd.Add(sbr);
                }

                // Geometry points are read in the same order as the ids, giving each result its
                // start and end.
                if (reader.SeekToSubSection("bolt geometry"))
                {
                    for (int i = 0; i < num_bolts; ++i)
                    {
                        var sbr = bfd[i];
                        BFDPoint.read_point(reader, offset, out sbr.bolt_start);
                        BFDPoint.read_point(reader, offset, out sbr.bolt_end);
                    }
                }
            }
        }


        public void assign_bolt_force_diagram(CAD3DGraph graph)
        {
            foreach (var n in graph.Nodes.Where(x => x is BoltForceDiagramGeometryNode).ToList())
            {
                BoltForceDiagramGeometryNode bfd_node = n as BoltForceDiagramGeometryNode;
                // Every bolt in the node shares the node's UID, so the end points decide which
                // result belongs to which bolt.
                for (int i = 0; i < bfd_node.StartLocations.Count; ++i)
                {
                    var start = bfd_node.StartLocations[i];
                    var end = bfd_node.GetEndLocation(i);
                    for (int j = 0; j < bfd.Count; ++j)
                    {
                        if (bfd_node.UID == bfd[j].UID)
                        {
                            var d_0 = Point3D.DistanceSquared(start, this.bfd[j].bolt_start);
                            var d_1 = Point3D.DistanceSquared(end, this.bfd[j].bolt_end);

                            // Both ends must lie within the fixed squared-distance tolerance; e.g.
                            // a start off by 0.0001 on one axis gives 1e-8 and passes. The first
                            // match wins.
                            if (d_0 < 1.49011611938477E-08 &&
                                d_1 < 1.49011611938477E-08)
                            {
                                bfd_node.AddNewBoltForceDiagram(start, this.bfd[j]);
                                break;
                            }
                        }
                    }
                }

                // The view is refreshed once per node after all its bolts are checked, even when
                // none matched.
                bfd_node.UpdateBoltForceDiagramView();
            }
        }

        // taken from geometry.h
        public const int SL_ANCHOR_UNKNOWNMODE = 0x00000001;
        public const int SL_ANCHOR_PULLOUT = 0x00000002;
        public const int SL_ANCHOR_TENSILE = 0x00000004;
        public const int SL_ANCHOR_STRIPPING = 0x00000008;
        public const int SL_ANCHOR_SHEAR = 0x00000010;
        public const int SL_ANCHOR_USERDEFINED = 0x00000020;
        public const int SL_ANCHOR_COMPRESSION = 0x00000040;
        public const int SL_ANCHOR_RSPILE = 0x00000080;
        public const int SL_ANCHOR_SIMPLEFORCE = 0x00000100;
    }
}
