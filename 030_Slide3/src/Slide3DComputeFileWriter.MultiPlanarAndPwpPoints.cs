/*
 * Writes sections of a compute-engine text input file: multi-planar surface settings, automatic
 * tension crack settings and pore-pressure point sets. Each method emits tab-indented "key: value"
 * lines. The first two methods receive the writer as a parameter, while the point-set writer uses
 * the shared fw field together with the project and the pwpPointSetNodes list. Model coordinates
 * are shifted by the geometry graph's global offset before they are written, so output positions
 * are in global coordinates.
 */
using System.IO;
using System.Linq;
using LORRAVIA;

namespace Slide3 {
    public partial class Slide3DComputeFileWriter {
        /// <summary>
        /// Units 0, 1 and 2 are indexed directly, so the list needs at least three entries or an
        /// index exception is thrown. The first two become joint sets J1 and J2, and the third is
        /// the basal plane, whose enabled flag comes from its is_checked.
        /// </summary>
        private void WriteMultiPlanarUserDefined(StreamWriter fw, MultiPlanarModel data) {
            // assume 3 units;
            MultiPlanarUnit unit1 = data.multiplanar_units[0];
            string unit1_name = unit_name(unit1);
            fw.WriteLine("\tJ1_material: " + GetSoilNumber(unit1_name));
            fw.WriteLine("\tJ1_normal_x: " + unit1.orientation.X);
            fw.WriteLine("\tJ1_normal_y: " + unit1.orientation.Y);
            fw.WriteLine("\tJ1_normal_z: " + unit1.orientation.Z);

            MultiPlanarUnit unit2 = data.multiplanar_units[1];
            string unit2_name = unit_name(unit2);
            fw.WriteLine("\tJ2_material: " + GetSoilNumber(unit2_name));
            fw.WriteLine("\tJ2_normal_x: " + unit2.orientation.X);
            fw.WriteLine("\tJ2_normal_y: " + unit2.orientation.Y);
            fw.WriteLine("\tJ2_normal_z: " + unit2.orientation.Z);

            var basal_unit = data.multiplanar_units[2];
            string basal_unit_name = unit_name(basal_unit);
            fw.WriteLine("\tJ_basal_enabled: " + YesNoString(basal_unit.is_checked));
            fw.WriteLine("\tJ_basal_material: " + GetSoilNumber(basal_unit_name));
            fw.WriteLine("\tJ_basal_normal_x: " + basal_unit.orientation.X);
            fw.WriteLine("\tJ_basal_normal_y: " + basal_unit.orientation.Y);
            fw.WriteLine("\tJ_basal_normal_z: " + basal_unit.orientation.Z);

            // Only the end point's X and Y and the basal point's Z are written, each with the
            // matching global offset added; for example, end_point.X 10 with offset X 500 writes
            // 510.
            fw.WriteLine("\tEndPoint_x: " + (data.end_point.X + project.GeomGraph.GlobalOffset.X));
            fw.WriteLine("\tEndPoint_y: " + (data.end_point.Y + project.GeomGraph.GlobalOffset.Y));
            fw.WriteLine("\tJ_basal_elevation: " + (data.basal_elevation.Z + project.GeomGraph.GlobalOffset.Z));
            fw.WriteLine("");
        }
        /// <summary>
        /// When CreateAutomatically is false, only the enable line is written. Otherwise the type
        /// is written as the enum's integer value, followed by the single fill field that matches
        /// it. Any other water level value writes no fill line, but the angle lines still follow.
        /// </summary>
        private void WriteAutomaticTensionCrackSettings(StreamWriter fw, TensionCrackData data) {
            fw.WriteLine("\tenable: " + (data.CreateAutomatically ? "1" : "0"));
            if (data.CreateAutomatically) {
                fw.WriteLine("\ttype: " + ((int)data.WaterLevelType).ToString());
                switch (data.WaterLevelType) {
                    case TensionCrackData.TensionCrackWaterLevel.PERCENT_FILLED:
                        fw.WriteLine("\tfill_pct: " + data.PercentFilled.ToString());
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.FILLED_TO_DEPTH:
                        fw.WriteLine("\tfill_depth: " + data.Depth.ToString());
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.FILLED_BELOW_ELEVATION:
                        fw.WriteLine("\tfill_elev: " + data.Elevation.ToString());
                        break;
                }
                fw.WriteLine("\tangle: " + data.ToleranceAngle.ToString());
                fw.WriteLine("\tmin_angle_sliding: " + data.MinSlidingAngle.ToString());
            }
        }

        private void write_pwp_point_sets() {
            fw.WriteLine("pwp point sets:");
            fw.WriteLine("\tnumsets: " + pwpPointSetNodes.Count().ToString());
            for (int i = 0; i < pwpPointSetNodes.Count(); ++i) {
                // Point set properties are read only from the first stage's applied properties.
                var point_set = pwpPointSetNodes[i].AppliedProperties[project.Stages.First()] as PWPPointSetData;
                int nInterpolationMethod = 0;
                if (point_set.Is3D) {
                    // The interpolation enum's integer value indexes the 3D or 2D mapping table to
                    // get the engine's code, so an index outside the table throws.
                    nInterpolationMethod = map_interpolation3D_to_engine[((int)point_set.InterpolationMethod)];
                } else {
                    nInterpolationMethod = map_interpolation2D_to_engine[((int)point_set.InterpolationMethod)];
                }

                // Sets are numbered from 1 in the output, while i counts from 0.
                fw.WriteLine("\t\tset: " + (i + 1).ToString());
                fw.WriteLine("\t\t\tdim: " + (point_set.Is3D ? 1 : 0).ToString());
                fw.WriteLine("\t\t\tinterp: " + nInterpolationMethod.ToString());
                fw.WriteLine("\t\t\ttype: " + point_set.Type.ToString());
                fw.WriteLine("\t\t\tnumpts: " + point_set.points.Count().ToString());
                if (!point_set.Is3D) {
                    // For 2D sets the second coordinate is Z on the XZ plane and Y otherwise, and
                    // its label changes to match. For example, XZ point (3, 0, 7) with value 2
                    // writes "1 x: 3 z: 7 v: 2".
                    bool XZ_plane = point_set.Plane2D_type == LORRAVIAInterpolation.Plane2DType.XZ;
                    for (int j = 0; j < point_set.points.Count; ++j) {
                        string line = string.Format("\t\t\t\t{0} x: {1} {2}: {3} v: {4}", j + 1, point_set.points[j].X, XZ_plane ? "z" : "y", XZ_plane ? point_set.points[j].Z : point_set.points[j].Y, point_set.points[j].CommonValue);
                        fw.WriteLine(line);
                    }
                } else {
                    for (int j = 0; j < point_set.points.Count; ++j) {
                        string line = string.Format("\t\t\t\t{0} x: {1} y: {2} z: {3}  v: {4}", j + 1, point_set.points[j].X, point_set.points[j].Y, point_set.points[j].Z, point_set.points[j].CommonValue);
                        fw.WriteLine(line);
                    }
                }

            }
            // The blank line ends the section.
            fw.WriteLine();
        }
    }
}
