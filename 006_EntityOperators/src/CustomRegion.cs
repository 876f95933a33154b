/*
 * Splits regions with polyline dividers. DivideRegion cuts one region once, DividedRegions repeats
 * that over a work queue until no divider splits any piece further, and PlanarRegions runs the
 * division on vertices passed through the region's plane and maps the pieces back onto that plane.
 * Vertices collects the linearized points of every contour.
 */
using EyeshotExtensions;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityOperators
{
    public static class CustomRegion
    {
        /// <summary>
        /// Vertices of all contours are concatenated into one list with no marker between contours.
        /// A null region gives null, and a contour whose ToLinearPath is null is skipped.
        /// </summary>
        public static List<Point3D> Vertices(Region input)
        {
            List<Point3D> vertices = null;

            if (input != null)
            {
                vertices = new List<Point3D>();

                foreach (ICurve contour in input.ContourList)
                {
                    LinearPath linearized = contour.ToLinearPath();

                    if (linearized != null)
                    {
                        vertices.AddRange(linearized.Vertices);
                    }
                }
            }

            return vertices;
        }


        /// <summary>
        /// A closed divider returns the part of the region outside it (Difference) followed by the
        /// part inside (Intersection). An open divider is passed to Region.Trim once as given and
        /// once reversed, collecting the pieces each successful trim reports.
        /// </summary>
        public static List<Region> DivideRegion(Region input, LinearPath divider)
        {
            List<Region> output = null;

            if (input != null && divider != null)
            {
                output = new List<Region>();

                if (divider.IsClosedICurve())
                {
                    Region cutter = new Region(divider);

                    Region[] cut_out = Region.Difference(input, cutter);

                    if (cut_out != null)
                    {
                        output.AddRange(cut_out);
                    }

                    Region[] sectioned = Region.Intersection(input, cutter);

                    if (sectioned != null)
                    {
                        output.AddRange(sectioned);
                    }
                }
                else
                {
                    // The reversal runs on a clone, so the caller's divider keeps its direction.
                    LinearPath divider_reversed = (LinearPath)divider.Clone();

                    divider_reversed.Reverse();

                    Region[] trimmed_1 = null;

                    if (Region.Trim(input, new List<devDept.Eyeshot.Entities.ICurve>() { divider }, out trimmed_1))
                    {
                        output.AddRange(trimmed_1);
                    }

                    Region[] trimmed_2 = null;

                    if (Region.Trim(input, new List<devDept.Eyeshot.Entities.ICurve>() { divider_reversed }, out trimmed_2))
                    {
                        output.AddRange(trimmed_2);
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// A region that some divider splits into two or more pieces is dropped, and its pieces are
        /// queued. Each returned region is one for which every divider yields fewer than two
        /// pieces. A null input or null divider list gives null.
        /// </summary>
        public static List<Region> DividedRegions(Region input, List<LinearPath> dividers)
        {
            if (input == null || dividers == null)
            {
                return null;
            }

            // The queue is shared with the local divided function, which pushes new pieces onto it
            // while the loop below drains it.
            Queue<Region> to_process = new Queue<Region>();
            

            // Returns true as soon as one divider yields two or more pieces. Later dividers are then applied
            // only to those pieces, not to this region.
            bool divided(Region to_divide)
            {
                if (to_divide == null)
                {
                    return false;
                }

                foreach(LinearPath divider in dividers)
                {
                    List<Region> subregion = DivideRegion(to_divide, divider);

                    // A single resulting piece counts as no division, so the next divider is
                    // tried.
                    if (subregion != null && subregion.Count > 1)
                    {

                        foreach (Region new_region in subregion)
                        {
                            to_process.Enqueue(new_region);
                        }

                        return true;
                    }
                }
                
                return false;
            }

            to_process.Enqueue(input);

            List<Region> output = new List<Region>();

            while(to_process.Count > 0)
            {
                Region next = to_process.Dequeue();

                // The region is added only when it was not divided, so only the final pieces that
                // no divider cuts are returned. The pieces a divided region produced are queued and
                // handled in later passes.
                if(!divided(next))
                {
                    output.Add(next);
                }
            }

            return output;
        }

        /// <summary>
        /// Make the whole Region completely planar before dividing it.
        /// </summary>
        public static List<Region> PlanarRegions(Region input, List<LinearPath> dividers)
        {
            List<Region> output = null;

            if (input != null && dividers != null)
            {
                Plane plane = input.Plane;

                // A region without a plane gives null.
                if (plane == null)
                {
                    return output;
                }

                // The contours and dividers go through the same plane.ProjectedPoint3Ds step, so
                // the division works on the contours and dividers in one matching coordinate form.
                Region holed_back = new Region(input.ContourList
                    .Select((contour) => contour.ToLinearPath(false))
                    .Select(path => new LinearPath(plane.ProjectedPoint3Ds(path.Vertices)))
                    .Select(path => (ICurve)path).ToList());

                var projected_dividers = dividers
                    .Select(path => new LinearPath(plane.ProjectedPoint3Ds(path.Vertices))).ToList();

                List<Region> holed_back_divided = DividedRegions(holed_back, projected_dividers);

                if (holed_back_divided != null)
                {
                    output = new List<Region>();

                    foreach (Region holed_back_region in holed_back_divided)
                    {
                        var holed_back_contours = holed_back_region.ContourList
                            .Select((contour) => contour.ToLinearPath(false)).ToList();
                        List<ICurve> region_curves = new List<ICurve>();

                        foreach (var contour in holed_back_contours)
                        {
                            List<Point3D> points = new List<Point3D>();

                            foreach (var p in contour.Vertices)
                            {
                                // X and Y of each divided vertex are read as 2D coordinates in the
                                // plane, with Z dropped, and plane.PointAt places them back in 3D
                                // on that plane.
                                points.Add(plane.PointAt(new Point2D(p.X, p.Y)));
                            }
                            // Only paths with more than three vertices are kept; a path of exactly
                            // three vertices is dropped.
                            if (points.Count > 3)
                            {
                                region_curves.Add(new LinearPath(points));
                            }
                        }

                        Region region = new Region(region_curves);
                        output.Add(region);
                    }
                }
            }

            return output;
        }
    }
}
