/*
 * Supplies contour values for ProcessContour by sampling a stress grid interpolator at each
 * triangle corner. When a reference stage is given, the reference stage's value at the same point
 * is subtracted, so the contour shows the change between the two stages. The constructor turns off
 * the final contour update. The mesh it creates draws filled contours, with outlines when the view
 * shows contour lines.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Linq;

namespace LORRAVIA.Contour
{
    public class GDEContourMeshInterpolatorResultsProcessor : AbstractGDEContourMeshProcessor
    {
        private readonly StressGridBoxInterpolator _interpolator;
        private readonly Stage _referenceStage;
        private readonly Stage _currentStage;
        private readonly StressGridBoxFieldPointNode _stressGridBox;
        private readonly CAD3DProject _proj;

        public GDEContourMeshInterpolatorResultsProcessor(StressGridBoxInterpolator interpolator, 
                                                          Stage reference_stage,
                                                          Stage current_stage,
                                                          StressGridBoxFieldPointNode stress_grid_box,
                                                          CAD3DProject proj)
        {
            // ProcessContour will therefore return the mesh without calling UpdateContours on it.
            _doUpdateContours = false;
            _ = interpolator ?? throw new ArgumentNullException("Null parameters.");

            _interpolator = interpolator;

            // The current stage, grid box and project are required and stored only for difference
            // mode; without a reference stage they stay null and raw interpolated values are
            // returned.
            if (!(reference_stage is null))
            {
                _ = current_stage ?? throw new ArgumentNullException("Null parameters.");
                _ = stress_grid_box ?? throw new ArgumentNullException("Null parameters.");
                _ = proj ?? throw new ArgumentNullException("Null parameters.");

                _referenceStage = reference_stage;
                _currentStage = current_stage;
                _stressGridBox = stress_grid_box;
                _proj = proj;
            }
        }

        protected override LORRAVIAContourMesh createMesh(CADProjectViewContext view_context)
        {
            return new LORRAVIAContourMesh(view_context, null, null)
            {
                DrawMode = view_context.CADViewContext.ShowContourLines
                    ? ContourDrawMode.FILLED_OUTLINES
                    : ContourDrawMode.POLYGONS,
                DrawContours = true,
            };
        }

        /// <summary>
        /// Always reports all results found, so no triangle is dropped here. The current values
        /// must be read before the interpolator is switched to the reference stage, and
        /// StageToInterpolate is set back to the current stage afterwards for the next triangle.
        /// Example: a current value of 12.0 and a reference value of 5.0 at a corner give 7.0.
        /// </summary>
        protected override double[] GetTriangleValuesFromResults(IndexTriangle triangle, Point3D[] triangle_points, out bool found_all_results)
        {
            found_all_results = true;

            double[] values = GetInterpolatedValues(triangle_points);

            if (!(_referenceStage is null))
            {
                _interpolator.InitializeInterpolationForStage(_stressGridBox.UID, _proj, _referenceStage);

                _interpolator.StageToInterpolate = _referenceStage;

                values = SubductInterpolatedValues(values, triangle_points);

                _interpolator.StageToInterpolate = _currentStage;
            }

            return values;
        }

        private double[] GetInterpolatedValues(Point3D[] triangle_points)
        {
            double[] values = Enumerable.Repeat(0.0, triangle_points.Length).ToArray();
            for (int i = 0; i < triangle_points.Length; ++i)
            {
                values[i] = _interpolator.InterpolateAtPoint(triangle_points[i]);
            }

            return values;
        }

        /// <summary>
        /// Subtracts in place and returns the same array it was given.
        /// </summary>
        private double[] SubductInterpolatedValues(double[] values, Point3D[] triangle_points)
        {
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] -= _interpolator.InterpolateAtPoint(triangle_points[i]);
            }

            return values;
        }
    }
}
