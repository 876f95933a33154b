/*
 * Converts points between world space and a block grid that is rotated about the vertical Z axis
 * and scaled per axis by the block size. World-to-block rotates by the negated angle in the XY
 * plane and then divides by block size. Block-to-world multiplies by block size and then rotates
 * by the positive angle, so each direction undoes the other in reverse order. Indices come from
 * rounding block-model coordinates, and the trigonometry and reciprocals are computed once in the
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace BlockModel
{
    public class BlockModelCoordinateSystem : IBlockModelCoordinateSystem, IBlockModelCoordinateSystemNamedWithNamedBlockPositions
    {
        protected readonly double radiansAroundVerticalWhenLookingDown;
        /// <summary>
        /// Cosine and sine of the negated angle, used for the world-to-block rotation; the Negative
        /// pair below holds the unnegated angle for the way back.
        /// </summary>
        protected readonly double cosRotations;
        protected readonly double sinRotations;

        protected readonly double cosRotationsNegative;
        protected readonly double sinRotationsNegative;

        /// <summary>
        /// scale holds the reciprocals of the block size for world-to-block, while scaleInverse
        /// holds the block size itself, which the size properties expose.
        /// </summary>
        protected readonly (double X, double Y, double Z) scale;
        protected readonly (double X, double Y, double Z) scaleInverse;
        public BlockModelCoordinateSystem(double radiansAroundVerticalWhenLookingDown, (double xs, double ys, double zs) blockSize)
        {
            this.radiansAroundVerticalWhenLookingDown = radiansAroundVerticalWhenLookingDown;
            cosRotations = Math.Cos(-1 * radiansAroundVerticalWhenLookingDown);
            sinRotations = Math.Sin(-1 * radiansAroundVerticalWhenLookingDown);
            cosRotationsNegative = Math.Cos(radiansAroundVerticalWhenLookingDown);
            sinRotationsNegative = Math.Sin(radiansAroundVerticalWhenLookingDown);
            scaleInverse = blockSize;
            // Under double arithmetic a zero size component divides to infinity here.
            scale = (1/blockSize.xs, 1/blockSize.ys, 1/blockSize.zs);
        }
        public double RadiansAroundVerticalWhenLookingDown => radiansAroundVerticalWhenLookingDown;

        public double XSize => scaleInverse.X;

        public double YSize => scaleInverse.Y;

        public double ZSize => scaleInverse.Z;

        protected static (double X, double Y, double Z) Scale(in (double X, double Y, double Z) input, in (double X, double Y, double Z) scale)
        {
            var (x, y, z) = input;
            var (XScale, YScale, ZScale) = scale;
            
            var xnew = x*XScale;
            var ynew = y*YScale;
            var znew = z*ZScale;
            return (xnew, ynew, znew);
        }
        /// <summary>
        /// Rotates in the XY plane by the angle whose cosine and sine are given, leaving Z as is.
        /// With the world-to-block pair for a quarter turn (cos 0, sin -1), (1,0,z) becomes
        /// (0,-1,z).
        /// </summary>
        protected static (double X, double Y, double Z) Rotate(in (double X, double Y, double Z) input, in double cosOfRotation, in double sinOfRotation)
        {
            var (x, y, z) = input;
            

            double xnew = x * cosOfRotation - y * sinOfRotation;
            double ynew = x * sinOfRotation + y * cosOfRotation;
            double znew = z;
            return (xnew, ynew, znew);
        }
        /// <summary>
        /// With angle 0 and block size (10,10,5), world (25,14,7) maps to (2.5,1.4,1.4).
        /// </summary>
        public  virtual (double X, double Y, double Z) WorldToBlockModelSpace(in (double X, double Y, double Z) worldSpace)
        {
            var scaledDown = Rotate(in worldSpace, in cosRotations, in sinRotations);
            return Scale(in scaledDown, in scale);
        }

        public virtual (double X, double Y, double Z) BlockModelSpaceToWorldSpace(in (double X, double Y, double Z) BlockModelSpace)
        {
            var notScaled =  Scale(in BlockModelSpace, in scaleInverse);
            return Rotate(in notScaled, in cosRotationsNegative, in sinRotationsNegative);
        }

        /// <summary>
        /// Goes through the virtual WorldToBlockModelSpace, so an override changes the resulting
        /// index too.
        /// </summary>
        public  (int i, int j, int k) WorldToIndex(in (double X, double Y, double Z) worldSpace)
        {
            var BlockModelSpace = WorldToBlockModelSpace(in worldSpace);
            return BlockModelSpaceToIndex(in BlockModelSpace);
        }

        /// <summary>
        /// Block centres sit on whole numbers. Math.Round sends halves to the even neighbour, so
        /// 2.5 gives 2 and 3.5 gives 4, and (2.5,1.4,1.4) becomes (2,1,1).
        /// </summary>
        public  (int i, int j, int k) BlockModelSpaceToIndex(in (double X, double Y, double Z) BlockModelSpace)
        {
            var BlockModelIndex = (
            i: (int)Math.Round(BlockModelSpace.X),
            j: (int)Math.Round(BlockModelSpace.Y),
            k: (int)Math.Round(BlockModelSpace.Z)
            );
            return BlockModelIndex;
        }

        

        /// <summary>
        /// ApplyToIndex turns the integer index into a block-model-space point chosen by the
        /// position, which is then scaled up and rotated back to world space.
        /// </summary>
        public (double X, double Y, double Z) IndexToWorldPosition((int i, int j, int k) ijk, in NamedBlockPositions position)
        {
            var bmSpace = position.ApplyToIndex(ijk);
            return BlockModelSpaceToWorldSpace(in bmSpace);
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is converted until it is enumerated. Each
        /// enumeration converts one point per position, in the order given.
        /// </summary>
        public IEnumerable<(double X, double Y, double Z)> IndexToWorldPositions((int i, int j, int k) ijk, IEnumerable<NamedBlockPositions> positions)
        {
            foreach (var position in positions)
            {
                var bmSpace = position.ApplyToIndex(ijk);
                yield return BlockModelSpaceToWorldSpace(in bmSpace);
            }
        }

        (double X, double Y, double Z) IBlockModelCoordinateSystemNamedWithNamedBlockPositions.IndexToWorldPosition((int i, int j, int k) ijk, in NamedBlockPositions position)
        {
            // The explicit interface members forward to the public methods, so callers through
            // either interface get the same results.
            return IndexToWorldPosition(ijk, in position);
        }

        (int i, int j, int k) IBlockModelCoordinateSystem.WorldToIndex(in (double X, double Y, double Z) worldSpace)
        {
            return WorldToIndex(in worldSpace);
        }

        (int i, int j, int k) IBlockModelCoordinateSystem.BlockModelSpaceToIndex(in (double X, double Y, double Z) BlockModelSpace)
        {
            return BlockModelSpaceToIndex(in BlockModelSpace);
        }
    }
}
