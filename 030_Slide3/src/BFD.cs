/*
 * Reads bolt force diagram results from an indexed binary reader and attaches them to the bolt
 * nodes of a CAD graph. read_bolt_force_diagrams first rebuilds the per-bolt list from the "bolt
 * ids" section (UIDs, then start and end points). It then fills each bolt's samples from the "bolt
 * force diagram" section, matching them to bolts by position. The assign and update methods walk
 * every SlideBoltGeometryNode and give each of its start locations the first stored result whose
 * UID matches and whose end points fall within a squared-distance tolerance. Reading must
 * therefore come before assignment, since both work on the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// One sample of a bolt force diagram. The default constructor marks the point as unset with
    /// MaxValue coordinates and sets mode 1, which is SL_ANCHOR_UNKNOWNMODE.
    /// </summary>
    public class BFDPoint
    {
        public Point3D	pt;		// the coordinate of a point
        public int		mode;	// the failure mode  
        public double	force;	// force;  0 to imax
        public BFDPoint()
        {
            force = 0.0;
            pt = new Point3D(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            mode = 1;
        }

        /// <summary>
        /// Reads the point (shifted by offset through Results.read_point), then force, then mode;
        /// this order must match the order in the stream.
        /// </summary>
        public void read(LORRAVIA.BinIdxReader reader, Vector3D offset)
        {
            Results.read_point(reader, offset, out pt);
            reader.Read(out force); reader.Read(out mode);
        }
    };

    /// <summary>
    /// Result for one bolt instance: the UID and end points used to match it to graph geometry,
    /// plus its diagram samples in read order.
    /// </summary>
    public class SingleBoltResult
    {
        public string UID;
        public List<BFDPoint> bfd;
        public Point3D bolt_start;
        public Point3D bolt_end;

        internal SingleBoltResult()
        {
            UID = "";
            bfd = new List<BFDPoint>();
            bolt_start = new Point3D();
            bolt_end = new Point3D();
        }
    };

    public class BoltResults
    {
        /* the failure mode */
        public const int SL_ANCHOR_UNKNOWNMODE =1;
        /// <summary>
        /// Each mode is a distinct power of two from 1 to 128.
        /// </summary>
        public const int SL_ANCHOR_PULLOUT     =2;
        public const int SL_ANCHOR_TENSILE     =4;
        public const int SL_ANCHOR_STRIPPING   =8;
        public const int SL_ANCHOR_SHEAR      =16;				
        public const int SL_ANCHOR_USERDEFINED=32;				
        public const int SL_ANCHOR_COMPRESSION=64;
        public const int SL_ANCHOR_RSPILE     =128;

        private List<SingleBoltResult> bfd;

        /// <summary>
        /// Only exact single values match. A combined value such as 6 (pullout 2 plus tensile 4),
        /// or any other unlisted number, returns an empty string.
        /// </summary>
        public static string get_bolt_mode_name_from_mode(int mode)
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
                default: return "";
            }
        }

        public BoltResults() { bfd = new List<SingleBoltResult>(); }

        //assume we have sought to section by the parent "results".
        public void read_bolt_force_diagrams(LORRAVIA.BinIdxReader reader, Vector3D offset)
        {
            // Replaces the bolt list, so diagrams from an earlier read are dropped; the loop below
            // appends samples into these fresh entries.
            read_bolt_ids_and_geometry(reader, offset);
            
            //main part
            if (bfd.Count > 0 && reader.SeekToSection("bolt force diagram")) // bolt force diagrams
            {
                int count = 0;
                reader.Read(out count);
                // If the stored count differs from the number of bolt ids, no diagram is read and
                // every bolt keeps an empty list. Diagram i always goes to the bolt at index i.
                if (count == bfd.Count) // must be equal
                {
                    for (int i = 0; i < count; i++)
                    {
                        List<BFDPoint> b = bfd[i].bfd;
                        int n = 0; reader.Read(out n);
                        for (int j = 0; j < n; j++)
                        {
                            BFDPoint bfdp = new BFDPoint();
                            bfdp.read(reader, offset);
                            b.Add(bfdp);
                        }
                    }
                }
            }
        }

        internal void read_bolt_ids_and_geometry(LORRAVIA.BinIdxReader reader, Vector3D offset)
        {
            // Starts empty so that a missing "bolt ids" section leaves no bolts, and the diagram
            // read above is then skipped.
            bfd = new List<SingleBoltResult>();
            if (reader.SeekToSection("bolt ids")) // bolt ids
            {
                int count = 0;
                reader.Read(out count);
                for (int i = 0; i < count; i++)
                {
                    SingleBoltResult sbr = new SingleBoltResult();

                    reader.Read(out sbr.UID); 

                    bfd.Add(sbr);
                }
                // One start and end pair is read per bolt, in id order. If the subsection is
                // absent, the points keep their default Point3D values.
                if (reader.SeekToSubSection("bolt geometry"))
                {
                    for (int i = 0; i < count; i++)
                    {
                        SingleBoltResult sbr = bfd[i];
                        Results.read_point(reader, offset, out sbr.bolt_start);
                        Results.read_point(reader, offset, out sbr.bolt_end);
                    }
                }
            }
        }

        public void assign_bolt_force_diagram(LORRAVIA.CAD3DGraph graph)
        {
            var bolts = graph.Nodes.Where(x => x is SlideBoltGeometryNode).ToList();
            foreach (var bolt in bolts)
            {
                var slideBolt = bolt as SlideBoltGeometryNode;
                // Each start location is one bolt instance; GetEndLocation with the same index
                // gives its end.
                for (int i = 0; i < slideBolt.StartLocations.Count; i++)
                {
                    var start = slideBolt.StartLocations[i];
                    var end = slideBolt.GetEndLocation(i);
                    for (int j = 0; j < bfd.Count; j++)
                    {
                        if (slideBolt.UID == bfd[j].UID)
                        {
                            var st_dist = Point3D.DistanceSquared(start, bfd[j].bolt_start);
                            var end_dist = Point3D.DistanceSquared(end, bfd[j].bolt_end);
                            // Both squared distances must fall below the tolerance. For example,
                            // ends 0.0001 apart along one axis give 1E-08 and match, while ends
                            // 0.001 apart give 1E-06 and do not.
                            if (st_dist < 1.490116119385E-08 && end_dist < 1.490116119385E-08)
                            {
                                slideBolt.AddNewBoltForceDiagram(start, bfd[j]);
                                // A location takes at most one result: the first match in list
                                // order.
                                break;
                            }
                        }
                    }
                }
                // The view is refreshed once per bolt, after all its locations have been handled.
                slideBolt.UpdateBoltForceDiagramView();
            }
        }

        public void update_bolt_force_diagrams_for_specific_slip_surface(LORRAVIA.CAD3DGraph graph, SurfaceResults results)
        {
            var pfd = results.rspile_bfd;
            // With no slip-surface results the method returns before clearing, so the diagrams
            // already on the bolts stay.
            if (results.rspile_bfd.Count == 0) return; // no updates due to no bolt contributions.      
            var bolts = graph.Nodes.Where(x => x is SlideBoltGeometryNode).ToList();
            foreach (var bolt in bolts)
            {
                var slideBolt = bolt as SlideBoltGeometryNode;
                // Only this method clears diagrams; assign_bolt_force_diagram just adds to them.
                slideBolt.ClearBoltForceDiagrams();
                for (int i = 0; i < slideBolt.StartLocations.Count; i++)
                {
                    var start = slideBolt.StartLocations[i];
                    var end = slideBolt.GetEndLocation(i);
                    for (int j = 0; j < pfd.Count; j++)
                    {
                        if (slideBolt.UID == pfd[j].UID)
                        {
                            var st_dist = Point3D.DistanceSquared(start, pfd[j].bolt_start);
                            var end_dist = Point3D.DistanceSquared(end, pfd[j].bolt_end);
                            if (st_dist < 1.490116119385E-08 && end_dist < 1.490116119385E-08)
                            {
                                slideBolt.AddNewBoltForceDiagram(start, pfd[j]);
                                break;
                            }
                        }
                    }
                }
                slideBolt.UpdateBoltForceDiagramView();
            }
            // The stored results are then added on top without clearing. Each bolt therefore ends
            // up with both its matching slip-surface results and its matching stored results, and
            // its view is refreshed a second time.
            assign_bolt_force_diagram(graph);
        }

    };
}
