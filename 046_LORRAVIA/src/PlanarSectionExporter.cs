/*
 * Lets derived classes compute, for a 2D bounding box and a requested point count, how many grid
 * points lie along X and Y and the spacing between them.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

using LORRAVIA;
using Dallatix;
using Mesh3DInterop;

namespace LORRAVIA
{
    public class PlanarSectionExporter
    {
        protected Stage _currentStage;

        protected void GetGridInfoFromBoundary(System.Windows.Point minPoint, System.Windows.Point maxPoint, int numPoints, out double lenX, out double lenY, out int numX, out int numY) {
            double wX = maxPoint.X - minPoint.X, wY = maxPoint.Y - minPoint.Y;

            lenY = 0.0;  lenX = 0.0; numX = 0; numY = 0;

            if (wY == 0) {
                numX = numPoints;
                if (numX != 1)
                    lenX = wX / (numX - 1);
            } else if (wX == 0) {
                numY = numPoints;
                if (numY != 1)
                    lenY = wY / (numY - 1);
            } else {
                // Columns over rows follow the box's aspect ratio, both truncated: a 4 by 2 box
                // with 50 points gives aRatio 2, numY 5, numX 10, lenX 4/9 and lenY 0.5.
                double aRatio = wX / wY;
                numY = (int)Math.Sqrt(numPoints / aRatio);
                numX = (int)(aRatio * numY);

                if (numX != 1)
                    lenX = wX / (numX - 1);
                if (numY != 1)
                    lenY = wY / (numY - 1);
            }
        }
    }
}
