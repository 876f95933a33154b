using System;
using System.Collections.Generic;
using devDept.Geometry;
using EvviVik;

namespace LORRAVIA
{
    /// <summary>
    /// Interpolates one result value at a point inside the stress grid box, using the eight grid
    /// nodes around it. Subclasses pick the data source and decide which values count as missing.
    /// </summary>
    public abstract class StressGridBoxInterpolator : IInterpolator<double, Point3D>
    {
        public ulong DataTypeToInterpolate { get; set; }
        public Stage StageToInterpolate { get; set; }

        protected StressGridBoxFieldPointNode _stressGridBox;
        protected Transformation _undoTransformation;
        protected PrimitiveBoxParameters _stressGridBoxParams;
        protected double _dx;
        protected double _dy;
        protected double _dz;
        protected int _gridSpacingYZ;

        public abstract bool InterpolationIsInitializedForStage(Stage currentStage);

        public StressGridBoxInterpolator(StressGridBoxFieldPointNode stressGridBox)
        {
            UpdateStressGridBoxInterpolator(stressGridBox);
        }

        /// <summary>
        /// Does nothing and always returns true, because the grid box is set up through
        /// InitializeInterpolationForStage.
        /// </summary>
        public bool InitializeInterpolation(List<Point3D> points, List<double> values)
        {
            return true;
        }

        /// <summary>
        /// Must run again whenever the box's transform, corners or grid counts change, since the
        /// cached spacings, inverse transform and stride all come from them.
        /// </summary>
        public void UpdateStressGridBoxInterpolator(StressGridBoxFieldPointNode stressGridBox)
        {
            _stressGridBox = stressGridBox;
            _undoTransformation = _stressGridBox.getTransformationMatrix();
            _undoTransformation.Invert();

            _stressGridBoxParams = stressGridBox.BoxParameters;

            // Spacing between nodes along each axis. A grid count of 1 divides by zero and gives
            // an infinite or NaN spacing. Example: corners at 0 and 10 with 6 nodes give a spacing
            // of 2.
            _dx = (_stressGridBoxParams.Corner1.X - _stressGridBoxParams.Corner0.X) / (_stressGridBox.GridSpacingX - 1);
            _dy = (_stressGridBoxParams.Corner1.Y - _stressGridBoxParams.Corner0.Y) / (_stressGridBox.GridSpacingY - 1);
            _dz = (_stressGridBoxParams.Corner1.Z - _stressGridBoxParams.Corner0.Z) / (_stressGridBox.GridSpacingZ - 1);

            // Stride of one x step in the flat node list, which is stored x-major, then y, then z.
            // Example: 4 by 5 nodes in y and z give a stride of 20.
            _gridSpacingYZ = _stressGridBox.GridSpacingY * _stressGridBox.GridSpacingZ;
        }

        public double InterpolateAtPoint(Point3D point)
        {
            // only interpolate if initial checkes are passed - each interpolation type has individual checks 
            if (initialCheckPassed())
            {
                // transform to container space
                Point3D transformedPoint = point.Clone() as Point3D;
                // Both the point and the node positions are taken back into the box's local axes,
                // so the cell lookup below can use plain axis-aligned division.
                transformedPoint.TransformBy(_undoTransformation);

                //get the indexes of the 8 closest bounding points:
                int ix0 = (int)Math.Abs((transformedPoint.X - _stressGridBoxParams.Corner0.X) / _dx);
                // A point exactly on the far face lands on the last node index. Stepping back one
                // keeps the cell's +1 neighbour inside the grid.
                if (ix0 == _stressGridBox.GridSpacingX - 1)
                {
                    // set the beginning to be one less than the end if we are at the the end of the box. 
                    ix0--;
                }

                int iy0 = (int)Math.Abs((transformedPoint.Y - _stressGridBoxParams.Corner0.Y) / _dy);
                if (iy0 == _stressGridBox.GridSpacingY - 1)
                {
                    // set the beginning to be one less than the end if we are at the the end of the box. 
                    iy0--;
                }

                int iz0 = (int)Math.Abs((transformedPoint.Z - _stressGridBoxParams.Corner0.Z) / _dz);
                if (iz0 == _stressGridBox.GridSpacingZ - 1)
                {
                    // set the beginning to be one less than the end if we are at the the end of the box. 
                    iz0--;
                }

                int ixgy_offset = ix0 * _gridSpacingYZ;
                int ixgyplusone_offset = (ix0 + 1) * _gridSpacingYZ;

                int iygz_offset = iy0 * _stressGridBox.GridSpacingZ;
                int iyplusonegz_offset = (iy0 + 1) * _stressGridBox.GridSpacingZ;

                // The eight cell corners in order (x,y,z) = 000,001,010,011,100,101,110,111.
                // trilin_interp receives them in this order, with corner 0 and corner 7 as
                // opposite extremes.
                int[] cornerIds = new int[]{
                ixgy_offset + iygz_offset +iz0, ixgy_offset + iygz_offset + iz0 + 1, ixgy_offset + iyplusonegz_offset + iz0, ixgy_offset + iyplusonegz_offset + iz0 + 1,
                ixgyplusone_offset + iygz_offset +iz0, ixgyplusone_offset + iygz_offset + iz0 + 1, ixgyplusone_offset + iyplusonegz_offset + iz0, ixgyplusone_offset + iyplusonegz_offset + iz0 + 1
                };
                Point3D[] boundingPoints = new Point3D[8];

                // retrieve and transform boundingPoints
                for (int i = 0; i < 8; i++)
                {
                    boundingPoints[i] = _stressGridBox.CleanFieldPoints[cornerIds[i]].Clone() as Point3D;
                    boundingPoints[i].TransformBy(_undoTransformation);
                }

                // Weighting for shepard method - withweightings defined by 1/distance^2 
                double totalDist = 0.0;
                double[] dist = new double[8];
                double[] value = new double[8];

                // keep track of nan/null values 
                bool allValuesAvailable = true;

                for (int i = 0; i < 8; i++)
                {
                    dist[i] = Point3D.DistanceSquared(boundingPoints[i], transformedPoint);
                    // Squared distances within the tolerance count as an exact hit. That node's
                    // value is returned directly, which avoids dividing by zero.
                    bool exactPointMatch = dist[i].IsEqualTo(0.0, 0.00000001490116119385f);

                    // Inverse squared distance is the Shepard weight. Example: a node 2 away gets
                    // a weight of 0.25.
                    dist[i] = exactPointMatch == false ? 1 / dist[i] : 0;

                    // check there is result available
                    if (pointResultAvailable(cornerIds[i]))
                    {
                        value[i] = getPointResult(cornerIds[i]);

                        // if one of the 8 bounding point values fall on a null_value, interpolation is no longer possible.
                        if (!isNullValue(value[i]))
                        {
                            // An exact hit on a node that has a null value does not return early.
                            // The interpolation carries on with the remaining nodes.
                            if (exactPointMatch == true)
                            {
                                return value[i];
                            }
                            totalDist += dist[i];
                        }
                        else
                        {
                            allValuesAvailable = false;
                        }
                    }
                    else
                    {
                        allValuesAvailable = false;
                        value[i] = Double.NaN;
                    }
                }

                // No usable node contributed any weight, so the result is NaN rather than a
                // division by zero.
                if (totalDist == 0.0)
                {
                    return Double.NaN;
                }

                //try trilinear if all values available (assuming 3D grid)
                if (allValuesAvailable)
                {
                    return Interpolator.trilin_interp(transformedPoint, value[0], value[1], value[2], value[3], value[4], value[5],
                        value[6], value[7], boundingPoints[0], boundingPoints[7]);
                }
                else
                {
                    //fallback method - shepard averaging
                    double interpValue = 0.0;
                    for (int i = 0; i < 8; i++)
                    {
                        if (!isNullValue(value[i]))
                        {
                            // Nodes that have no result hold NaN and fail this test only if
                            // isNullValue treats NaN as null. Otherwise NaN passes through into
                            // the sum.
                            interpValue += value[i] * (dist[i] / totalDist);
                        }
                    }

                    return interpValue;
                }
            }

            return Double.NaN;
        }

        #region abstract methods

        public abstract void InitializeInterpolationForStage(string uid, CAD3DProject project, Stage currentStage);

        protected abstract bool initialCheckPassed();
        protected abstract bool pointResultAvailable(int index);
        protected abstract double getPointResult(int index);
        protected abstract bool isNullValue(double val);

        #endregion

    }
}
