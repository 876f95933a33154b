/*
 * Holds a list of blocks with optional parameters, copies models through a binary round trip, and
 * infers a rotated regular grid from block centroids. BlockModel<TBlock> and
 * BlockModelWithMaterial write a string marker before each optional section, NullString when it is
 * absent. Their Deserialize methods must read back in the exact order Serialize writes, base part
 * first, and Clone and CopyTo rely on this by serializing into a MemoryStream and deserializing
 * into a new model. BlockModelCoordinateEstimator gets the XY rotation from an oriented bounding
 * rectangle and moves the points into that rectangle's frame. It takes the smallest spacing from
 * the first point as block size and derives an origin offset, grid counts and extents, which
 * Validate then checks the points against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EntityOperators;
using EntityOperators.Map;
using devDept.Geometry;
using System.Linq;

namespace BlockModel
{
    /// <summary>
    /// Pairs a block with one of its six sides; IsShared is a plain mutable flag that the
    /// constructor leaves false.
    /// </summary>
    public class Facing
    {
        /// <summary>
        /// The order of these values matches the output of GetFacePoints and the iteration in
        /// GetTriangles().
        /// </summary>
        public enum Option { PlusI, PlusJ, PlusK, MinusI, MinusJ, MinusK }
        public readonly BaseBlock Source;
        public readonly Option Side;
        public bool IsShared;

        public Facing(BaseBlock block, Option side)
        {
            Source = block;
            Side = side;
        }
    }

    public class Origin
    {
        /// <summary>
        /// Written and read as three doubles; a null writer or reader makes either method do
        /// nothing.
        /// </summary>
        public (double X, double Y, double Z) Location = (0, 0, 0);

        public virtual void Serialize(BinaryWriter w)
        {
            if (w == null)
                return;

            w.Write(Location.X);
            w.Write(Location.Y);
            w.Write(Location.Z);
        }

        public virtual void Deserialize(BinaryReader r)
        {
            if (r == null)
                return;

            Location.X = r.ReadDouble();
            Location.Y = r.ReadDouble();
            Location.Z = r.ReadDouble();
        }
    }

    public class BlockModel<TBlock> : ICloneable where TBlock : BaseBlock, new()
    {
        public BlockModel(int cap = -1)
        {
            // A negative cap gives a list with default capacity, any other value preallocates that
            // many slots.
            Blocks = cap < 0 ? new List<TBlock>() : new List<TBlock>(cap);
        }

        public List<TBlock> Blocks { get; private set; }
     
        public IBlockModelParameters Parameters { get; set; }

        public void SetBlockSize((double X, double Y, double Z) size)
        {
            // Because Size is a tuple field, the component assignments change each block itself; a
            // null Blocks list skips the loop.
            Blocks?.ForEach(block => {
                block.Size.X = size.X;
                block.Size.Y = size.Y;
                block.Size.Z = size.Z;
            });
        }
        public virtual void Serialize(BinaryWriter w)
        {
            if (w == null)
                return;

            // Block section: the NullString marker alone, or the "Blocks" marker, the count and
            // each block in list order.
            if (Blocks == null)
            {
                w.Write(NullString);
            }
            else
            {
                w.Write("Blocks");
                w.Write(Blocks.Count);
                foreach (var block in Blocks)
                    block.Serialize(w);
            }

                    // Parameter section: NullString or the implementing type's full name, so
                    // Deserialize can create the type by reflection before it reads that type's
                    // data.
                    if(Parameters == null)
                    {
                        w.Write(NullString);
                    }
                    else
                    {
                        w.Write(Parameters.GetType().FullName);
                        Parameters.Serialize(w);
                    }

        }

        public virtual void Deserialize(BinaryReader r)
        {
            if (r == null)
                return;

            string nextString;
            // Any marker other than NullString is taken as a block section; on NullString, Blocks
            // keeps whatever list it already had.
            if (!(nextString = r.ReadString()).Equals(NullString))
            {
                int count = r.ReadInt32();
                Blocks = new List<TBlock>(count);
                for (int i = 0; i < count; i++)
                {
                    // The new() constraint on TBlock lets each block be created empty and then
                    // fill itself from the stream.
                    TBlock block = new TBlock();
                    block.Deserialize(r);
                    Blocks.Add(block);
                }
            }

            string ParameterType = r.ReadString();

                    // Type.GetType with a full name but no assembly name resolves only types in
                    // the calling assembly or the core library; when no IBlockModelParameters type
                    // is found, nothing more is read and Parameters keeps its value.
                    Type ParamsType = Type.GetType(ParameterType);
                    if (ParamsType != null && typeof(IBlockModelParameters).IsAssignableFrom(ParamsType))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor on the
                        // named type.
                        object instance = Activator.CreateInstance(ParamsType);
                        if (instance != null)
                        {
                            IBlockModelParameters parms = instance as IBlockModelParameters;
                            if (parms != null)
                            {
                                parms.Deserialize(r);
                                Parameters = parms;
                            }
                        }
                    }
        }
        /// <summary>
        /// Returns false for null or empty input, an exception while building the rectangle, no
        /// axes, or axes all shorter than the tolerance; obr can still be set when false is
        /// returned.
        /// </summary>
        public static bool EstimateRotationInXY(IEnumerable<Point3D> pts, out OrientedBoundingRect obr, out double rad, double is_zero_tolerance = 1e-9)
        {
            obr = null;
            rad = double.NaN;
            if (pts == null || !pts.Any())
            {
                return false;
            }

            try
            {
                obr = new OrientedBoundingRect(pts.ToArray());
            }
            catch (Exception)
            {
                return false;
            }

            var axes = obr.GetAxis();
            if (axes == null || !axes.Any())
            {
                return false;
            }

            foreach (var axis in axes)
            {
                // The angle is taken from the first axis whose length is over the tolerance.
                if (!(CustomVector.AbsDist(axis.AsPoint, Point2D.Origin) < is_zero_tolerance))
                {
                    // The angle is that of the axis projected into the XY plane, in radians.
                    rad = new Vector3D(axis.X, axis.Y, 0.0).AngleInXY;
                    break;
                }
            }
            return !double.IsNaN(rad);
        }

        public virtual object Clone()
        {
            // Capacity is sized from this model, though Deserialize replaces the list whenever a
            // block section is read.
            BlockModel<TBlock> model = new BlockModel<TBlock>(this.Blocks == null ? 0 : this.Blocks.Count);
            this.CopyTo(model);
            return model;
        }
        public void CopyTo(BlockModel<TBlock> model)
        {
            if (model == null)
                return;

            // The target receives new block instances read from bytes that this model's Serialize
            // wrote, through the target's own virtual Deserialize; when Blocks is null,
            // copyToStream returns null and the target is left as it was.
            using (var stream = this.copyToStream())
            {
                model.readFromStream(stream);
            }
        }
        protected MemoryStream copyToStream()
        {
            if (Blocks == null) return null;
            // The initial capacity is one default block's size times the count; e.g. 48-byte
            // BaseBlocks and 100 blocks start at 4800 bytes, and the stream grows past that for
            // the markers and parameters.
            MemoryStream outputStream = new MemoryStream((int) sizeOfBlock() * Blocks.Count);
            BinaryWriter output_writer = new BinaryWriter(outputStream);
            Serialize(output_writer);
            if (outputStream.Length > 0)
            {
                // Rewinding makes the reader start at the first marker rather than at the end of
                // what was written.
                outputStream.Seek(0, SeekOrigin.Begin);
            }
            return outputStream;
        }
        protected void readFromStream(MemoryStream stream)
        {
            if (stream != null)
            {
                this.Deserialize(new BinaryReader(stream));
            }
        }

        protected long sizeOfBlock()
        {
            // Measures how many bytes a default TBlock writes, which sets the capacity estimate
            // above.
            BinaryWriter nullWriter = new BinaryWriter(new MemoryStream());
            (new TBlock()).Serialize(nullWriter);
            return nullWriter.BaseStream.Length;
        }

        /// <summary>
        /// Marker written in place of any absent section and compared against on reading.
        /// </summary>
        public const string NullString = "NULL";
    }
    public class BlockModelWithMaterial: BlockModel<MaterialBlock>
    {
        /// <summary>
        /// The default cap of 0 preallocates an empty list, unlike the base default of -1.
        /// </summary>
        public BlockModelWithMaterial(int cap = 0)
            : base(cap)
        {
        }

        public Dictionary<string,short> MaterialIDToIndex;

        public KeyedList<string, MaterialBlock> MaterialToBlocks
        {
            get
            {
                // Rebuilt on every read by adding each current block under its Material, so it
                // always reflects Blocks at that moment.
                KeyedList<string, MaterialBlock> bydesign = new KeyedList<string, MaterialBlock>();

                foreach (MaterialBlock b in Blocks)
                {
                    bydesign.Add(b.Material, b);
                }
                return bydesign;
            }
        }

        public override void Serialize(BinaryWriter w)
        {
            base.Serialize(w);
            if (w == null)
                return;
            // Material section, after both base sections: marker, count, then each key as a string
            // and each value as a 16-bit integer.
            if(MaterialIDToIndex == null)
            {
                w.Write(NullString);
            }
            else
            {
                w.Write("MaterialIDToIndex");
                w.Write(MaterialIDToIndex.Count);
                foreach (var pair in this.MaterialIDToIndex)
                {
                    w.Write(pair.Key);
                    w.Write(pair.Value);
                }
            }
        }

        public override void Deserialize(BinaryReader r)
        {
            // The map is read only after the base sections, matching the order Serialize writes
            // them.
            base.Deserialize(r);
            if (r == null)
                return;

            string nextString;
            if (!(nextString = r.ReadString()).Equals(NullString))
            {
                int count = r.ReadInt32();
                MaterialIDToIndex = new Dictionary<string, short>(count);
                for (int i = 0; i < count; i++)
                {
                    string k = r.ReadString();
                    short v = r.ReadInt16();
                    MaterialIDToIndex[k] = v;
                }
            }
        }

        public override object Clone()
        {
            // Creating the derived type matters: CopyTo calls the target's Deserialize, and a
            // plain BlockModel<MaterialBlock> would not read the material map that this Serialize
            // writes.
            BlockModelWithMaterial model = new BlockModelWithMaterial(this.Blocks == null ? 0 : this.Blocks.Count);
            this.CopyTo(model);
            return model;
        }
    }

    public static class BlockModelCoordinateEstimator
    {
        public static Boolean Estimate(IList<Point3D> points, ref BlockModelParameters param,out BlockModelCoordinateSystemWithOffset coordSys, double eps = 0.001)
        {
            // coordSys stays null only when the rotation cannot be found; otherwise it is set even
            // when the parameter fit below returns false.
            coordSys = null;
            Point3D AAcoordMin, AAcoordMax;
            // The axis-aligned box of the original points supplies the world minimum used later
            // for the origin offset.
            Utility.BoundingBox(points, out AAcoordMin, out AAcoordMax);

            OrientedBoundingRect obr;
            double rad;
            //rotation stuff
            if (!EstimateRotationInXY(points, out obr, out rad))
            {
                return false;
            }

            var mat = obr.Transformation.Clone() as Transformation; //Converts the points into the OBR coordinate system
                                                                    //(so that any z-rotation offsets are removed)
            List<Point3D> transPtsList = new List<Point3D>(points.Count);

            // Only the clone is inverted, so obr.Transformation is unchanged for
            // EstimateParameters, which applies it forward.
            mat.Invert();
            foreach (var toTransform in points)
            {
                // Each point is copied before TransformBy so the caller's points are not moved.
                var pt = new Point3D(toTransform.X, toTransform.Y, toTransform.Z);
                pt.TransformBy(mat);
                transPtsList.Add(pt);
            }

            (double x, double y, double z) minDimensions;
            coordSys = EstimateFromPoints(transPtsList, AAcoordMin, rad, eps, out minDimensions);


            /*
             * This section of code estimates the parameter of the loaded block model based on the size of
             * the minimum block and the total measured size of the model.
             */
            return EstimateParameters(ref param, transPtsList, minDimensions.x, minDimensions.y, minDimensions.z, obr, eps);
        }

        public static BlockModelCoordinateSystemWithOffset EstimateFromPoints(IList<Point3D> pointsTransformed, Point3D bBoxMin, double rad, double eps, out (double min_dx, double min_dy, double min_dz) minDimensions)
        {
            /*
             * Used to ensure that the method for estimating the coordinate system returns a large
             * non-zero value if it finds a zero for the non-desired dimension (the case of a block with no AA translation in Z).
             */
            double find_min_above_eps(double test, double current)
            {
                // Differences at or below eps are ignored, so points sharing the base point's
                // coordinate never produce a zero block size.
                return (test > eps) ? Math.Min(test, current) : current;
            };

            /*
             * Iterates through the transformed list of points (transformed to the OBR coordinate system) and finds a small minimum dimension for each axis
             */

            var basePoint = pointsTransformed.First();
            // Sizes start at MaxValue; if every point matches the base point within eps on an
            // axis, that axis keeps MaxValue.
            double min_dx = Double.MaxValue;
            double min_dy = Double.MaxValue;
            double min_dz = Double.MaxValue;
            foreach (var pt in pointsTransformed)
            {
                // Only distances to the first point count, not all pairs; base x 5 with others at
                // 15 and 25 gives 10, while others at 25 and 45 give 20.
                min_dx = find_min_above_eps(Math.Abs(pt.X - basePoint.X), min_dx);
                min_dy = find_min_above_eps(Math.Abs(pt.Y - basePoint.Y), min_dy);
                min_dz = find_min_above_eps(Math.Abs(pt.Z - basePoint.Z), min_dz);
            }

            /*
             * Determines the block model coordinate system based on the OBR rotation in the XY plane and
             * the general block size. The size may be incorrect for models with large blocks, but 
             * for blocks of a comparable size and smaller to the overall model or if the model has
             * multiple non-standard blocks, the dimensions would be incorrect.
             */
            var coordSys = new BlockModelCoordinateSystem(rad, (min_dx, min_dy, min_dz));

            var bbMin = (bBoxMin.X, bBoxMin.Y, bBoxMin.Z);
            // The world box minimum is passed through WorldToIndex and then back through
            // IndexToWorldPosition for that index's centroid.
            var bbMinIndex = coordSys.WorldToIndex(bbMin);
            var bbMinCalc = coordSys.IndexToWorldPosition(bbMinIndex, NamedBlockPositions.Centeroid);

            minDimensions = (min_dx, min_dy, min_dz);
            // The offset is that centroid minus the box minimum; e.g. a centroid of (12,7,3)
            // against a minimum of (10,5,1) gives (2,2,2).
            var resultOffset = (bbMinCalc.X -bBoxMin.X, bbMinCalc.Y - bBoxMin.Y, bbMinCalc.Z - bBoxMin.Z);
            return new BlockModelCoordinateSystemWithOffset(rad, (min_dx, min_dy, min_dz), resultOffset);
        }

        /// <summary>
        /// Standalone form of the same pipeline that returns only the coordinate system, or null
        /// when no rotation can be estimated.
        /// </summary>
        public static BlockModelCoordinateSystemWithOffset EstimateFromPoints(IList<Point3D> points, double eps = 0.001)
        {
            /*
             * Used to ensure that the method for estimating the coordinate system returns a large
             * non-zero value if it finds a zero for the non-desired dimension (the case of a block with no AA translation in Z).
             */
            double find_min_above_eps(double test, double current)
            {
                return (test > eps) ? Math.Min(test, current) : current;
            };

            Point3D AAcoordMin, AAcoordMax;
            Utility.BoundingBox(points, out AAcoordMin, out AAcoordMax);

            /*
             * Finds the Object Bounding Rectangle in order to determine the Z-rotation around the Vertical axis
             */
            OrientedBoundingRect obr;
            double rad;
            if (!EstimateRotationInXY(points, out obr, out rad))
            {
                return null;
            }

            /*
             * Creats a transformation of the matrix in order to move the points into the correct coordinate system.
             * This is done in order to re-orient the block responding to the rotation developed by the OBR, because
             * we are looking for minimum block dimensions in X, Y, and Z, with the OBR, we can establish an arbitrary
             * axis development. (There were cases where the dimension would always be found as a halted minimum because there
             * would be no actual block dimension in that axis).
             */
            var mat = obr.Transformation.Clone() as Transformation; //Converts the points into the OBR coordinate system
                                                                    //(so that any z-rotation offsets are removed)
            List<Point3D> transPtsList = new List<Point3D>(points.Count);

            mat.Invert();
            foreach (var toTransform in points)
            {
                var pt = new Point3D(toTransform.X, toTransform.Y, toTransform.Z);
                pt.TransformBy(mat);
                transPtsList.Add(pt);
            }

            /*
             * Iterates through the transformed list of points (transformed to the OBR coordinate system) and finds a small minimum dimension for each axis
             */

            var basePoint = transPtsList.First();
            double min_dx = Double.MaxValue;
            double min_dy = Double.MaxValue;
            double min_dz = Double.MaxValue;

            // The same spacing rule as the overload above: the smallest difference from the first
            // point above eps, per axis.
            foreach (var pt in transPtsList)
            {
                min_dx = find_min_above_eps(Math.Abs(pt.X - basePoint.X), min_dx);
                min_dy = find_min_above_eps(Math.Abs(pt.Y - basePoint.Y), min_dy);
                min_dz = find_min_above_eps(Math.Abs(pt.Z - basePoint.Z), min_dz);
            }

            /*
             * Determines the block model coordinate system based on the OBR rotation in the XY plane and
             * the general block size. The size may be incorrect for models with large blocks, but 
             * for blocks of a comparable size and smaller to the overall model or if the model has
             * multiple non-standard blocks, the dimensions would be incorrect.
             */
            var coordSys = new BlockModelCoordinateSystem(rad, (min_dx, min_dy, min_dz));

            var bbMin = (AAcoordMin.X, AAcoordMin.Y, AAcoordMin.Z);
            var bbMinIndex = coordSys.WorldToIndex(bbMin);
            var bbMinCalc = coordSys.IndexToWorldPosition(bbMinIndex, NamedBlockPositions.Centeroid);

            // The offset is derived exactly as in the first overload, from the untransformed
            // axis-aligned minimum.
            var resultOffset = (bbMinCalc.X - AAcoordMin.X, bbMinCalc.Y - AAcoordMin.Y, bbMinCalc.Z - AAcoordMin.Z);
            var blockModelCoordSystem = new BlockModelCoordinateSystemWithOffset(rad, (min_dx, min_dy, min_dz),resultOffset);
            return blockModelCoordSystem;
        }

        /*
         * Method used to estimate the rotation of the OBR in order to correct the point
         */    
        static bool EstimateRotationInXY(IEnumerable<Point3D> pts, out OrientedBoundingRect obr, out double rad, double is_zero_tolerance = 1e-9)
        {
            // Follows the same rules as the public EstimateRotationInXY of BlockModel<TBlock>.
            obr = null;
            rad = Double.NaN;
            if (pts == null || !pts.Any())
            {
                return false;
            }

            // only cares about X-Y plane for now

            try
            {
                obr = new OrientedBoundingRect(pts.ToArray());
            }
            catch (Exception)
            {
                return false;
            }

            var axes = obr.GetAxis();
            if (axes == null || !axes.Any())
            {
                return false;
            }

            foreach (var axis in axes)
            {
                if (!(CustomVector.AbsDist(axis.AsPoint, Point2D.Origin) < is_zero_tolerance))
                {
                    rad = new Vector3D(axis.X, axis.Y, 0).AngleInXY;
                    break;
                }
            }

            return !(Double.IsNaN(rad));
        }

        static double dist((double x, double y, double z) a, (double x, double y, double z) b)
        {
            // Plain Euclidean distance between two points.
            var x = Math.Abs(a.x - b.x);
            var y = Math.Abs(a.y - b.y);
            var z = Math.Abs(a.z - b.z);
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public static Boolean Validate(IEnumerable<Point3D> locations, BlockModelCoordinateSystemWithOffset coords,out String err_msg, out BlockModelParameters.eBlockModelVerificationStatus status, double eps = 0.001)
        {
            err_msg = "";
            status = BlockModelParameters.eBlockModelVerificationStatus.WRONG;

            // Fails at once with WRONG status when there is nothing to check.
            if (locations == null || !locations.Any())
            {
                err_msg = "The location of the blocks is missing. The block model was not read correctly";
                return false;
            }
            int err = 0;
            // Grid indices already taken; a second location mapping to an index that has been seen
            // counts one error and skips the distance test.
            HashSet<(int x, int y, int z)> seen = new HashSet<(int x, int y, int z)>(locations.Count());
            foreach (var loc in locations)
            {
                (int x, int y, int z) idx = coords.WorldToIndex((loc.X, loc.Y, loc.Z));
                if (seen.Contains(idx))
                {
                    ++err;
                    continue;
                }
                seen.Add(idx);

                (double px, double py, double pz) processed = coords.IndexToWorldPosition(idx, NamedBlockPositions.Centeroid);
                var dist = BlockModelCoordinateEstimator.dist(processed, (loc.X, loc.Y, loc.Z));
                // A location whose own grid centroid lies more than eps away counts as one error,
                // so err never exceeds the number of locations.
                if (dist > eps)
                {
                    ++err;
                }
            }
            var valid = err == 0;
            // Status from the error count; e.g. 2 errors among 10 locations gives PARTIAL and
            // "2/10 blocks do not conform to the parameters".
            if (err == locations.Count())
            {
                status = BlockModelParameters.eBlockModelVerificationStatus.WRONG;
                err_msg = "No blocks conform to the entered values";
            }
            else if(err == 0)
            {
                status = BlockModelParameters.eBlockModelVerificationStatus.VERIFIED;
                err_msg = $"All {locations.Count()} blocks conform to the parameters.";
            }
            else
            {
                status = BlockModelParameters.eBlockModelVerificationStatus.PARTIAL;
                err_msg = $"{err}/{locations.Count()} blocks do not conform to the parameters";
            }
            // True only when every location matched a distinct grid centroid.
            return valid;
        }
        public static Boolean EstimateParameters(ref BlockModelParameters param, IList<Point3D> points, double min_di, double min_dj, double min_dk, OrientedBoundingRect obr, double eps)
        {
            Point3D limitOfMin, limitOfMax;
            Utility.BoundingBox(points, out limitOfMin, out limitOfMax);


            // The spacings found by EstimateFromPoints become the minimum block sizes.
            param.MinBlockSizeI = min_di;
            param.MinBlockSizeJ = min_dj;
            param.MinBlockSizeK = min_dk;


            // Centroid spans cover one block fewer than the model, so one block is added; e.g.
            // centroids at 0, 10 and 20 span 20, plus 10 gives 30.
            param.ModelSizeI = obr.Size.X + min_di;
            param.ModelSizeJ = obr.Size.Y + min_dj;
            // K uses the Z range of the given points rather than the rectangle, which only covers
            // X and Y.
            param.ModelSizeK = limitOfMax.Z - limitOfMin.Z + min_dk;


            Point2D movedLimitMin2D = limitOfMin;
            Point2D movedLimitMax2D = limitOfMax;

            // When called from Estimate, the points are in the rectangle's frame, so applying
            // obr.Transformation maps the box limits back to world X and Y; Z is taken from the
            // box directly.
            movedLimitMin2D.TransformBy(obr.Transformation);
            movedLimitMax2D.TransformBy(obr.Transformation);

            param.MinCentroidX = movedLimitMin2D.X;
            param.MinCentroidY = movedLimitMin2D.Y;
            param.MinCentroidZ = limitOfMin.Z;

            param.MaxCentroidX = movedLimitMax2D.X;
            param.MaxCentroidY = movedLimitMax2D.Y;
            param.MaxCentroidZ = limitOfMax.Z;

            (double x, double y, double z) cornerMin = BlockModelParameters.CalculateLocation((movedLimitMin2D.X, movedLimitMin2D.Y, limitOfMin.Z), param.VectorI, param.VectorJ, param.VectorK, (-min_di / 2, -min_dj / 2, -min_dk / 2), (1, 1, 1));
            // The corner arguments shift the minimum centroid by minus half a minimum block on
            // each axis, and the maximum by plus half.
            param.MinCornerX = cornerMin.x;
            param.MinCornerY = cornerMin.y;
            param.MinCornerZ = cornerMin.z;
            
            
            (double x, double y, double z) cornerMax = BlockModelParameters.CalculateLocation((movedLimitMax2D.X, movedLimitMax2D.Y, limitOfMax.Z), param.VectorI, param.VectorJ, param.VectorK, (min_di / 2, min_dj / 2, min_dk / 2), (1, 1, 1));
           
            param.MaxCornerX = cornerMax.x;
            param.MaxCornerY = cornerMax.y;
            param.MaxCornerZ = cornerMax.z;

           
            // The cast truncates, so the next integer is tried too; e.g. a size of 29.9999 with
            // blocks of 10 gives 2, but 3 blocks fit within 0.0001.
            int numBlocksI = (int)(param.ModelSizeI / param.MinBlockSizeI);
            int numBlocksJ = (int)(param.ModelSizeJ / param.MinBlockSizeJ);
            int numBlocksK = (int)(param.ModelSizeK / param.MinBlockSizeK);

            int second_numBlocksI = numBlocksI + 1;
            var second_numBlocksJ = numBlocksJ + 1;
            var second_numBlocksK = numBlocksK + 1;


            var error1_I = get_abs_err_of_model_length(param.ModelSizeI, min_di, numBlocksI);

            double get_abs_err_of_model_length(double total_length, double length_of_block, double num_blocks)
            {
                 return Math.Abs(total_length - length_of_block * num_blocks);
            }

            var error2_I = get_abs_err_of_model_length(param.ModelSizeI, min_di, second_numBlocksI);

            var error1_J = get_abs_err_of_model_length(param.ModelSizeJ, min_dj, numBlocksJ);
            
            var error2_J = get_abs_err_of_model_length(param.ModelSizeJ, min_dj, second_numBlocksJ);

            var error1_K = get_abs_err_of_model_length(param.ModelSizeK, min_dk, numBlocksK);

            var error2_K = get_abs_err_of_model_length(param.ModelSizeK, min_dk, second_numBlocksK);

            var best_totalI_error = error1_I < error2_I ? error1_I : error2_I;
            var best_totalJ_error = error1_J < error2_J ? error1_J : error2_J;
            var best_totalK_error = error1_K < error2_K ? error1_K : error2_K;

            // Each axis keeps the count whose total length is closer to the model size; a tie goes
            // to the larger count.
            param.NumBlocksI = error1_I < error2_I ? numBlocksI : second_numBlocksI;
            param.NumBlocksJ = error1_J < error2_J ? numBlocksJ : second_numBlocksJ;
            param.NumBlocksK = error1_K < error2_K ? numBlocksK : second_numBlocksK;

            // Succeeds only when all three axes fit within eps; a model flat in Z has min_dk
            // MaxValue, giving NumBlocksK 1 with zero error.
            return best_totalI_error < eps && best_totalJ_error < eps && best_totalK_error < eps;
        }
    }

    /// <summary>
    /// Coordinate system whose world positions are shifted by a fixed offset, the one found by the
    /// estimator.
    /// </summary>
    public class BlockModelCoordinateSystemWithOffset : BlockModelCoordinateSystem
    {
        protected readonly (double, double, double) originOffset;
        public BlockModelCoordinateSystemWithOffset(double radiansAroundVerticalWhenLookingDown, (double x, double y, double z) blockSize, (double x, double y, double z) originOffset) : base(radiansAroundVerticalWhenLookingDown, blockSize) {
            this.originOffset = originOffset;
                                                                                                    }
        public (double, double, double) OriginOffset
        {
            get { return originOffset; }
        }

        public override (double X, double Y, double Z) BlockModelSpaceToWorldSpace(in (double X, double Y, double Z) BlockModelSpace)
        {
            (double px, double py, double pz) = base.BlockModelSpaceToWorldSpace(in BlockModelSpace);
            // Subtracts the offset after the base conversion; e.g. a base result of (12,7,3) with
            // offset (2,2,2) becomes (10,5,1).
            return (px - originOffset.Item1, py - originOffset.Item2, pz - originOffset.Item3);
        }

        public override (double X, double Y, double Z) WorldToBlockModelSpace(in (double X, double Y, double Z) worldSpace)
        {
            (double px, double py, double pz) toCalc = (worldSpace.X + originOffset.Item1, worldSpace.Y + originOffset.Item2, worldSpace.Z + originOffset.Item3);
            // Adds the offset before the base conversion, undoing the shift made in
            // BlockModelSpaceToWorldSpace, so a round trip returns the starting point.
            return base.WorldToBlockModelSpace(in toCalc);
        }

    }
}
