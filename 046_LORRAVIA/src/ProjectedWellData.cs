/*
 * Holds two plain data carriers and one converter. LinearRegion2D groups a left and right 2D line
 * with triangles and boundary lines, and its isShared flag records which constructor built it.
 * ConvertedBorehole turns a borehole's layer thicknesses into explicit 3D start and end points by
 * walking down from the top location along the borehole direction, so each layer begins where the
 * previous one ended.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dallatix;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class LinearRegion2D
    {
        public bool isShared;
        public Point2D point;
        public Tuple<Point2D, Point2D> leftLine;
        public Tuple<Point2D, Point2D> rightLine;
        public List<List<Point3D>> triangles;
        public List<Tuple<Point2D, Point2D>> boundaryLines;

        /// <summary>
        /// Region without a shared point: point stays null and isShared is false.
        /// </summary>
        public LinearRegion2D(Tuple<Point2D, Point2D> l, Tuple<Point2D, Point2D> r, List<List<Point3D>> t,
            List<Tuple<Point2D, Point2D>> closest)
        {
            leftLine = l;
            rightLine = r;
            point = null;
            triangles = t;
            boundaryLines = closest;
            isShared = false;
        }

        /// <summary>
        /// Region built around a shared point c, which is the only case where isShared is true.
        /// </summary>
        public LinearRegion2D(Tuple<Point2D, Point2D> l, Tuple<Point2D, Point2D> r, Point2D c,
            List<List<Point3D>> t, List<Tuple<Point2D, Point2D>> closest)
        {
            leftLine = l;
            rightLine = r;
            point = c;
            triangles = t;
            boundaryLines = closest;
            isShared = true;
        }
    }

    internal class ConvertedBoreholeLayerData
    {
        public PropertyData mat;
        public Point3D start;
        public Point3D end;

        public ConvertedBoreholeLayerData(PropertyData m, Point3D s, Point3D e)
        {
            mat = m;
            start = s;
            end = e;
        }
    }

    internal class ConvertedBorehole
    {
        public int numLayers;
        public List<ConvertedBoreholeLayerData> layers;

        /// <summary>
        /// Example: top (0,0,10), direction (0,0,-2) and thicknesses 3 then 2 give layers 10→7 and
        /// 7→5.
        /// </summary>
        public ConvertedBorehole(BoreholeData borehole)
        {
            numLayers = borehole.BoreholeLayers.Count;
            layers = new List<ConvertedBoreholeLayerData>(numLayers);

            Point3D point = borehole.TopLocation;
            Vector3D direction = borehole.Direction.toVector();
            // Normalizing makes Thickness a true distance along the borehole, whatever the length
            // of the stored direction.
            direction.Normalize();

            foreach (var layer in borehole.BoreholeLayers)
            {
                PropertyData mat = layer.Material;
                // Each top is built as a new Point3D from the running position instead of reusing
                // the previous layer's bottom object.
                Point3D top = new Point3D(point.X, point.Y, point.Z);
                Point3D bottom = top + layer.Thickness * direction;
                layers.Add(new ConvertedBoreholeLayerData(mat, top, bottom));
                point = bottom;
            }
        }
    }
}
