/*
 * Writes the anchor and geotextile sections of a compute file through the shared writer fw,
 * reading leaves of the project's model graph. write_anchor_geometry writes one numbered line per
 * bolt ray, with both end points shifted by the global offset, an optional RSPile rotation and a
 * material number taken from the bolt's position in usedAnchors. It then writes a UID table for
 * the non-imported bolts. write_geosynthetics writes four-corner records with per-edge anchored
 * flags, using the same material numbering. Two private enums give fixed numeric codes for 2D and
 * 3D interpolation methods.
 */
using System;
using System.Windows;
using LORRAVIA;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ObjectList = System.Collections.Generic.IEnumerable<object>;
using System.Linq;
using devDept.Eyeshot;

using LORRAVIA.Bolts;

namespace Slide3
{
	public partial class Slide3DComputeFileWriter 
	{
        private void write_anchor_geometry()
        {
     

            // Both lists come from the same leaf set, filtered by node type; when both are empty
            // the whole section, header included, is left out.
            List<SlideBoltGeometryNode> sbgn = project.SlideModelGraph.getLeaves(false).OfType<SlideBoltGeometryNode>().ToList();
            List<ImportedBoltGeometryNode> import_bgn = project.SlideModelGraph.getLeaves(false).OfType<ImportedBoltGeometryNode>().ToList();
            //get the anchor geometry out....

            if (sbgn.Count == 0 && import_bgn.Count == 0)
                return;
            fw.WriteLine("anchors:");

            // The counter is shared by both loops, so numbering is continuous: two slide bolts
            // with 2 and 3 rays use indices 1 to 5, and the first imported ray gets 6.
            int ray_index = 1;
            foreach (SlideBoltGeometryNode bgn in sbgn)
            {
                // Bolt type and material are read from the properties applied at the first stage
                // only.
                var bolt_data = ( bgn.AppliedProperties[project.Stages[0]] ) as SlideBoltData;
                if (bolt_data.BoltType == BoltType.GEOTEXTILE) { continue; }
                // FindIndex returns -1 when no used anchor has this ID, which gives "anchor0";
                // otherwise the position plus one, so the third entry gives "anchor3".
                var m = " material: anchor" + (usedAnchors.FindIndex(b => b.ID == bolt_data.ID) + 1).ToString();
                bool is_rspile = bolt_data.BoltType == BoltType.RSPILE;
                var rspr = bgn.SlideBoltAppProps.RSPileRotation;

                //NOTE that we have merged centerline and geometry graphs, so each bgn has access to multiple rays...
                for (int i = 0; i < bgn.StartLocations.Count; i++)
                {
                    var pt1 = bgn.StartLocations[i] + project.GeomGraph.GlobalOffset;
                    // The start at index i pairs with GetEndLocation(i), and the same offset is
                    // added to both ends.
                    var pt2 = bgn.GetEndLocation(i) + project.GeomGraph.GlobalOffset;

					// Coordinates use the current culture's ToString, which Persister.SaveComputeFile
					// sets to the invariant culture, so the decimal separator is a point everywhere.
					var s = ray_index.ToString();
					s = s + " x1: " + pt1.X.ToString() + " y1: " + pt1.Y.ToString() + " z1: " + pt1.Z.ToString();
					s = s + " x2: " + pt2.X.ToString() + " y2: " + pt2.Y.ToString() + " z2: " + pt2.Z.ToString();
                    if (is_rspile)
					    s = s+ " rspile_rotation: " + rspr.ToString();
                    s = s + m;
                    fw.WriteLine( s );
                    ray_index++;
                }
            }

            foreach (ImportedBoltGeometryNode bgn in import_bgn)
            {
                // Imported bolts whose data is not SlideBoltData are skipped and use no ray index.
                var bolt_data = bgn.Property.ImportedBoltData as SlideBoltData;
                if (bolt_data == null) { 
                    continue;
                }
                if (bolt_data.BoltType == BoltType.GEOTEXTILE) {
                    continue;
                }
                var m = " material: anchor" + (usedAnchors.FindIndex(b => b.ID == bolt_data.ID) + 1).ToString();
                bool is_rspile = bolt_data.BoltType == BoltType.RSPILE;
                foreach (ImportedBoltGeometryData geo_data in bgn.BoltGeometryDataList)
                {
                    var pt1 = geo_data.Start + project.GeomGraph.GlobalOffset;
                    var pt2 = geo_data.End + project.GeomGraph.GlobalOffset;

                    var s = ray_index.ToString();
                    s = s + " x1: " + pt1.X.ToString() + " y1: " + pt1.Y.ToString() + " z1: " + pt1.Z.ToString();
                    s = s + " x2: " + pt2.X.ToString() + " y2: " + pt2.Y.ToString() + " z2: " + pt2.Z.ToString();
                    if (is_rspile)
                        s = s + " rspile_rotation: " + 0;
                    s = s + m;
                    fw.WriteLine(s);
                    ray_index++;
                }
            }
            

            fw.WriteLine("");

            fw.WriteLine("anchor UIDs:");
            // The count covers the SlideBoltGeometryNodes written in the anchors list, and
            // leaves out imported bolts entirely.
            List<SlideBoltGeometryNode> listed_anchors = sbgn.Where(b => (b.AppliedProperties[project.Stages[0]] as SlideBoltData).BoltType != BoltType.GEOTEXTILE).ToList();
            int n_anchors = listed_anchors.Count;
            fw.WriteLine(" num: " + n_anchors.ToString());

            int i_anchor = 1;
            foreach (SlideBoltGeometryNode bgn in listed_anchors)
            {
                // Each entry holds a running number, the node's ray count and its UID; the ray
                // count equals the number of lines this node added to the anchors list.
                fw.WriteLine(" " + i_anchor.ToString() + ": " + bgn.StartLocations.Count.ToString() + ", " + bgn.UID);
                i_anchor++;
            }
            fw.WriteLine("");
        }

		private void write_geosynthetics()
		{
			List<SlideGeosyntheticNode> geons = project.SlideModelGraph.getLeaves(false).OfType<SlideGeosyntheticNode>().ToList();
			if ( geons.Count == 0 )
				return;

			fw.WriteLine("geotextiles:");

			int geon_index = 1;
			foreach (SlideGeosyntheticNode gn in geons)
			{
				var pt1 = gn.Pt1 + project.GeomGraph.GlobalOffset;;
				var pt2 = gn.Pt2 + project.GeomGraph.GlobalOffset;;
				var pt3 = gn.Pt3 + project.GeomGraph.GlobalOffset;;
				var pt4 = gn.Pt4 + project.GeomGraph.GlobalOffset;;
				// The material is found with IndexOf on the property object itself, not by ID, but
				// it uses the same numbering as the bolts; a property not in the list gives
				// "anchor0".
				var m = " material: anchor" + (usedAnchors.IndexOf(gn.CurrentProperty) + 1).ToString();

				var s = geon_index.ToString();
				s = s + " x1: " + pt1.X.ToString() + " y1: " + pt1.Y.ToString() + " z1: " + pt1.Z.ToString();
				s = s + " x2: " + pt2.X.ToString() + " y2: " + pt2.Y.ToString() + " z2: " + pt2.Z.ToString();
				s = s + " x3: " + pt3.X.ToString() + " y3: " + pt3.Y.ToString() + " z3: " + pt3.Z.ToString();
				s = s + " x4: " + pt4.X.ToString() + " y4: " + pt4.Y.ToString() + " z4: " + pt4.Z.ToString();
				// The four edge flags are written as a bracketed 1/0 list, e.g. " is_anchored:
				// [1,0,0,1]".
				s = s + " is_anchored: [" + (gn.Seg1Anchored ? 1 : 0).ToString();
				s = s + "," + (gn.Seg2Anchored ? 1 : 0).ToString();
				s = s + "," + (gn.Seg3Anchored ? 1 : 0).ToString();
				s = s + "," + (gn.Seg4Anchored ? 1 : 0).ToString() + "]";
				s = s + m;
				fw.WriteLine(s);
				geon_index++;
			}
			fw.WriteLine("");
		}

		/// <summary>
		/// Each member has an explicit number, so these codes do not depend on declaration order;
		/// SL2D_NOMETHOD is -1.
		/// </summary>
		private enum InterpolationType2D
		{
			SL2D_NOMETHOD = -1,
			SL2D_THINPLATESPLINE = 0,
			SL2D_CHUGH = 1,
			SL2D_ORIGINALCHUGH = 2,
			SL2D_TINTRIANGULATION = 3,
			SL2D_INVERSEDISTANCE = 4,
			SL2D_LINEARBYELEVATION = 5,
			SL2D_KRIGING = 6,
			SL2D_HYBRID = 7,
		}

		private enum InterpolationType3D
		{
			SL3D_THIN_PLATE_SPLINE = 0,
			SL3D_HARDYS_MULTIQUADRIC = 1,
			SL3D_INVERSE_DISTANCE = 2,
			SL3D_KRIGING = 3,
			SL3D_HYBRID = 4,
		}
    } // class Slide3DComputeFileWriter
} // namespace Slide3
