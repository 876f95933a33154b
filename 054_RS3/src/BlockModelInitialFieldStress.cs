using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using BlockModel;
using Dallatix;
using LORRAVIA;
using Serilog;

namespace RS3
{
    /// <summary>
    /// Specifically for getting material, block model stats; i.e. block model mode things, minus the editing
    /// </summary>
    internal static class BlockModelInitialFieldStress
    {
        /// <summary>
        /// For checking if it's okay to assign initial gravity stresses based on unit weight specified in block model.
        /// True if there exists a block model that has unit weight and other block material stuff and
        /// false if not.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="usedBlockMaterials"></param>
        /// <param name="isBlockMaterialApplied"></param>
        /// <returns></returns>
        public static bool IsBlockModelUnitWeightApplicable(RS3Project proj, IList<MaterialData> usedBlockMaterials, bool isBlockMaterialApplied)
        {
            // usedBlockMaterials is not null-checked, so a null list throws here when the project
            // does have block models.
            return ((proj?.PropertyFunctions?.HasBlockModels() ?? false) && usedBlockMaterials.Any() && isBlockMaterialApplied);
        }


        /// <summary>
        /// Indicates is block model is constant field stress (i.e. uses unit weights) at the position of the given element center.
        /// i.e. block model exists and currently using block mode material, and this block model is not overridden by any child block model.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="element_ctr"></param>
        /// <param name="assigned_mat"></param>
        /// <param name="blk_material"></param>
        /// <returns></returns>
        public static bool IsBlockModelConstantFieldStress(RS3Project proj, Point3D element_ctr, MaterialData assigned_mat, out MaterialData blk_material)
        {
            blk_material = null;
            BlockModelNew bm = proj?.PropertyFunctions?.BlockModelFunction?.BlockModelNew;

            // Only materials tied to a block model (MASTER or CHILD) can take a block model
            // stress. NONE and a missing block model return false.
            if (proj == null || bm == null || assigned_mat == null || assigned_mat.BlockType == MaterialData.BlockModelType.NONE)
            {
                return false;
            }

            if (assigned_mat.BlockType == MaterialData.BlockModelType.MASTER)
            {
                //use a specific material from block model if custom block stress is enabled
                bool valid = GetApplicableBlockMaterial(proj, element_ctr, out MaterialData test_blk_material);
                // A MASTER material falls back to itself when no block material applies, so this
                // branch gives a non-null result whenever it is reached.
                blk_material = valid && IsUseBlockModeCustomStress(test_blk_material) ? test_blk_material : assigned_mat;
            }
            else if (assigned_mat.BlockType == MaterialData.BlockModelType.CHILD)
            {
                bool valid = GetApplicableBlockMaterial(proj, element_ctr, out MaterialData test_blk_material);
                // A CHILD material has no fallback, so it yields a material only when the block
                // lookup succeeds and custom stress is enabled.
                blk_material = valid && IsUseBlockModeCustomStress(test_blk_material) ? test_blk_material : null;
            }
            else
            {
                return false;
            }

            return blk_material != null;
        }

        /// <summary>
        /// Fixed at false, so the block material is never picked. MASTER therefore always returns
        /// assigned_mat and CHILD always returns false.
        /// </summary>
        private static bool IsUseBlockModeCustomStress(MaterialData m)
        {
            //for now, it will always return false because apparently RS2 doesn't have such feature (but we do!)
            return false;
        }


        private static bool GetApplicableBlockMaterial(RS3Project proj, Point3D element_ctr, out MaterialData blk_mat)
        {
            blk_mat = null;
            BlockModelNew bm = proj?.PropertyFunctions?.BlockModelFunction?.BlockModelNew;

            //get coordinates and material
            BlockModelCoordinateSystem coordsys = bm?.Coordinates as BlockModelCoordinateSystem;
            if (coordsys == null)
            {
                return false;
            }

            MaterialExample blk_material = bm?.TryGetDataType(RS3BlockModelDataTypeNamesSingleton.Instance.Material) as MaterialExample;
            if (blk_material == null)
            {
                return false;
            }

            // The element centre is in local model space; adding the global offset moves it into
            // block model world coordinates before the grid lookup.
            Point3D model_global_coords = element_ctr + proj?.GeomGraph?.GlobalOffset ?? new Point3D(0, 0, 0);
            (int, int, int) index = coordsys.WorldToIndex((model_global_coords.X, model_global_coords.Y, model_global_coords.Z));
            if (blk_material.TryGetValue(ref index, out string mat_id))//returns valid id
            {
                blk_mat = proj?.PropertyLibrary?.FirstOrDefault(p => p is MaterialData m && m.ID == mat_id) as MaterialData;
                return blk_mat != null;
            }
            // When the centre's own block holds no material, the nearest of the 26 neighbouring
            // blocks is tried instead.
            if (TryGetAdjacentBlockMaterial(bm, model_global_coords, out string mID))//returns valid adjacent id
            {
                blk_mat = proj?.PropertyLibrary?.FirstOrDefault(p => p is MaterialData m && m.ID == mID) as MaterialData;
                return blk_mat != null;
            }
            return false;
        }

        private static bool TryGetAdjacentBlockMaterial(BlockModelNew bm, Point3D pt, out string mID)
        {
            mID = string.Empty;
            MaterialExample mats = bm.TryGetDataType(RS3BlockModelDataTypeNamesSingleton.Instance.Material) as MaterialExample;
            if (mats == null)
            {
                return false;
            }

            (int, int, int) nnb_st;
            // Short-circuits, so the material lookup runs only when a neighbour index was found
            // inside the model's query.
            return GetNearestAdjacentBlock(bm, pt, out nnb_st) && mats.TryGetValue(ref nnb_st, out mID);
        }


        /// <summary>
        /// Does gravity stress, in MPa and for single stage (so only if 1 unit weight and 1 water unit weight)
        /// for given boundary points.
        /// </summary>
        /// <param name="proj"></param>
        /// <param name="gns"></param>
        /// <param name="location"></param>
        /// <param name="stage_idx"></param>
        /// <param name="sig_v"></param>
        /// <param name="totaldepth"></param>
        public static void DoGravityStress(RS3Project proj, IList<GeometryNode> gns, StressLocation location, int stage_idx, out double sig_v, out double totaldepth)
        {
            sig_v = 0;
            totaldepth = 0;

            // Any missing input leaves both outputs at zero rather than throwing.
            if (proj?.Stages == null || location?.BoundaryDistance?.Reverse == null)
            {
                return;
            }

            BlockModelNew bm = proj?.PropertyFunctions?.BlockModelFunction?.BlockModelNew;
            StatsHavingBlockModelDataTypeTest bm_uwt = bm?.TryGetDataType(RS3BlockModelDataTypeNamesSingleton.Instance.UnitWeight) as StatsHavingBlockModelDataTypeTest;
            MaterialExample bm_material = bm?.TryGetDataType(RS3BlockModelDataTypeNamesSingleton.Instance.Material) as MaterialExample;

            // Without a block model material layer, nothing at all is summed, including layers
            // whose material has BlockType NONE.
            if (bm_material == null)
            {
                return;
            }

            //get the materials library
            List<MaterialData> mat_lib = proj?.PropertyLibrary?.OfType<MaterialData>().ToList();

            BlockInMasterMaterialValidator master_blk_val = new BlockInMasterMaterialValidator(bm_uwt, bm_material, mat_lib);

            Vector3D global_offset = proj?.GeomGraph?.GlobalOffset ?? new Vector3D(0, 0, 0);

            // The cast gives indexed access; stage_idx is not range-checked, so an out-of-range
            // value throws.
            Stage s = ((IReadOnlyList<Stage>)proj.Stages)[stage_idx];

            foreach (var depths in location.BoundaryDistance.Reverse.Select(v => v.Key))
            {
                foreach (var gn_idx in location.BoundaryDistance.Reverse[depths])
                {
                    // gns is indexed by the stored node index, so it must be the same list that
                    // BoundaryDistance was built against.
                    MaterialData m = gns[gn_idx].AppliedProperties[s] as MaterialData;
                    if (m != null && m.is_unitweight_applicable)
                    {
                        // Each key holds the two boundary distances of one layer crossing; their
                        // absolute difference is that layer's thickness whatever the order. For
                        // example, (12, 5) gives 7.
                        double depth = Math.Abs(depths.Item2 - depths.Item1);

                        if (m.BlockType == MaterialData.BlockModelType.NONE)
                        {
                            double uwt = GetUnitWeight(m);
                            // A uniform layer adds thickness times unit weight. For example, 7 ×
                            // 0.027 = 0.189.
                            sig_v += depth * uwt;
                            totaldepth += depth;
                        }
                        else if (m.BlockType == MaterialData.BlockModelType.MASTER)
                        {
                            double gravity_stress;
                            bool valid_gravity_stress = GetBlockGravityStress(bm, m, location.Centre, global_offset, depths, master_blk_val, out gravity_stress);
                            if (valid_gravity_stress)
                            {
                                // A block model layer adds its own summed stress, but totaldepth
                                // still grows by the full layer thickness, even where part of that
                                // stress came from fallbacks.
                                sig_v += gravity_stress;
                                totaldepth += depth;
                            }
                        }
                        else//child block
                        {
                            //ignore child block
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get gravity stress involving block model (in MPa).
        /// This is done by processing each (block model) block in the boundary points found by the caller.
        /// You give the depth in the boundary with respect to any block model block size.
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="assigned_mat"></param>
        /// <param name="element_ctr"></param>
        /// <param name="global_offset"></param>
        /// <param name="distance"></param>
        /// <param name="blk"></param>
        /// <param name="sv"></param>
        /// <returns></returns>
        static bool GetBlockGravityStress(BlockModelNew bm, MaterialData assigned_mat, Point3D element_ctr, Vector3D global_offset, Tuple<double, double> distance, IBlockValidator blk, out double sv)
        {
            sv = 0;

            BlockModelCoordinateSystem coordsys;

            if (bm != null)
            {
                coordsys = bm.Coordinates as BlockModelCoordinateSystem;
                if (coordsys == null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // The search starts at the lower boundary distance, raised along +Z from the element
            // centre in world coordinates.
            Point3D model_global_coords = element_ctr + global_offset + distance.Item1 * Vector3D.AxisZ;

            //this assumes assigned_mat is a master block block model block.
            double uwtAboveMaster = GetUnitWeight(assigned_mat);

            // The overlap with each block is limited to this thickness, so a single layer never
            // adds more depth than its own span.
            double dist_boundary = Math.Abs(distance.Item2 - distance.Item1);

            (int, int, int) index = coordsys.WorldToIndex((model_global_coords.X, model_global_coords.Y, model_global_coords.Z));

            double depth_accounted = 0;

            if (blk.IsValid(index))//model overlaps coordinate above strength calculation point
            {
                if (!blk.TryGetUnitWeight(index, out double sigma))
                {
                    // A block with no usable unit weight takes the master material's unit weight
                    // instead.
                    sigma = uwtAboveMaster;
                }
                // Negative unit weights are clamped to zero so that no block lowers the stress.
                sigma = Math.Max(sigma, 0);

                //get bounding box corners, to get the partial size within the coordinate
                Point3D corner_min;
                Point3D corner_max;

                BlockModelUtils.GetBlockCorners(bm, index, out corner_min, out corner_max);
                // Only the part of the starting block above the start point counts. For example, a
                // block top at 10, a start at 8.5 and a thickness of 4 give 1.5.
                depth_accounted = Math.Min(corner_max.Z - model_global_coords.Z, dist_boundary);
                sv += sigma * depth_accounted;
                // Moves one block up the index so that the loop below continues from the next
                // block.
                index.Item3 += 1;//next search block index above currnet blkLocFrom
            }
            else
            {
                //return if nearest block is above search block
                if (TryGetNearestBlockAbove(bm, blk, model_global_coords, dist_boundary, out (int, int, int) nearestIdx))
                {
                    if (!TryGetAdjacentBlockUnitWeight(bm, blk, model_global_coords, out double nearestblockuwt))
                    {
                        nearestblockuwt = uwtAboveMaster;
                    }
                    nearestblockuwt = Math.Max(nearestblockuwt, 0);

                    //get bounding box corners, to get the partial size within the coordinate
                    Point3D corner_min;
                    Point3D corner_max;

                    BlockModelUtils.GetBlockCorners(bm, nearestIdx, out corner_min, out corner_max);
                    // Counts the gap from the start point up to the bottom of the found block,
                    // capped at the layer thickness.
                    depth_accounted = Math.Min(corner_min.Z - model_global_coords.Z, dist_boundary);
                    // The index is moved to nearestIdx here, so the loop below goes on from
                    // the found block.
                    sv += nearestblockuwt * depth_accounted;
                    index = nearestIdx;
                }
                else
                {
                    if (!TryGetAdjacentBlockUnitWeight(bm, blk, model_global_coords, out double nearestblockuwt))
                    {
                        nearestblockuwt = uwtAboveMaster;
                    }
                    nearestblockuwt = Math.Max(nearestblockuwt, 0);
                    // When no block lies above within the layer, the whole thickness uses one
                    // fallback unit weight and the method returns straight away.
                    sv += nearestblockuwt * dist_boundary;
                    return true;
                }
            }

            double zsize = coordsys.ZSize;
            // A zero or negative block height would keep the loop below from ever reaching
            // dist_boundary.
            if (zsize <= 0)
            {
                return false;
            }

            //specific for z model, because block can be wider than the boundary,
            //coordsys.WorldToIndex(...) simply returns 1block index which may be wider!
            while (depth_accounted < dist_boundary)
            {
                //read the unit weight. RS2 gets unit weight from TOP block given WC
                if (!blk.TryGetUnitWeight(index, out double sigma))
                {
                    sigma = uwtAboveMaster;
                }
                sigma = Math.Max(sigma, 0);

                //get amount of z extus is used in sv using one model block
                double used_block_sz = (depth_accounted + zsize < dist_boundary) ? zsize : dist_boundary - depth_accounted;//min not used as we need to take into account the sign too!
                sv += sigma * used_block_sz;

                //search block goes downwards here
                index.Item3 += 1;

                //increment querying depth and exit if it will reach current element depth 
                depth_accounted += zsize;

            }

            return true;
        }

        static double GetUnitWeight(MaterialData m)
        {
            // A material whose unit weight doesn't apply counts as zero, and negative values are
            // clamped to zero.
            double result = m.is_unitweight_applicable ? m.InitialConditions.UnitWeightToUse() : 0;
            result = Math.Max(result, 0);
            return result;
        }

        static bool TryGetNearestBlockAbove(BlockModelNew bm, IBlockValidator blk, Point3D pt, double depth, out (int, int, int) nearest_blk_idx)
        {
            nearest_blk_idx = new ValueTuple<int, int, int>(-1, -1, -1);

            //if point is above block model, ignore
            Point3D corner_min;
            Point3D corner_max;
            BlockModelUtils.GetBlockModelCorners(bm, out corner_min, out corner_max);

            // A point above the whole model has no block above it.
            if (pt.Z > corner_max.Z)
            {
                return false;
            }

            (int, int, int) rinx = bm.Coordinates.WorldToIndex((pt.X, pt.Y, pt.Z));
            (int, int, int) max_index_range = bm.GetBoundingMinMax().Item2;
            // The search stops once a block starts at or above the top of the layer.
            double pt_top_z = pt.Z + depth;

            // Moves up one block at a time within the model's index range and returns the first
            // block that the validator accepts.
            while (rinx.Item3 <= max_index_range.Item3)
            {
                if (blk.IsValid(rinx))
                {
                    nearest_blk_idx = rinx;
                    return true;
                }
                rinx.Item3 += 1;

                BlockModelUtils.GetBlockCorners(bm, rinx, out corner_min, out corner_max);
                if (pt_top_z <= corner_min.Z)
                {
                    return false;
                }
            }
            return false;
        }

        static bool TryGetAdjacentBlockUnitWeight(BlockModelNew bm, IBlockValidator blk, Point3D pt, out double uwt)
        {
            uwt = -1;
            (int, int, int) nnb_st;
            return GetNearestAdjacentBlock(bm, pt, out nnb_st) && blk.IsValid(nnb_st) && blk.TryGetUnitWeight(nnb_st, out uwt);
        }


        static bool GetNearestAdjacentBlock(BlockModelNew bm, Point3D pt, out (int, int, int) nearest_blk_idx)
        {
            nearest_blk_idx = new ValueTuple<int, int, int>(-1, -1, -1);

            (int, int, int) idx = bm.Coordinates.WorldToIndex((pt.X, pt.Y, pt.Z));

            Point3D btm_corner;
            Point3D top_corner;
            if (!BlockModelUtils.GetBlockCorners(bm, idx, out btm_corner, out top_corner))
                return false;

            // Distance from the point to each face of its own block. A neighbour on a given side
            // is as far away as that face, and zero along an axis where it is not offset.
            double top_corner_to_pt_x = Math.Abs(btm_corner.X - pt.X);
            double bot_corner_to_pt_x = Math.Abs(top_corner.X - pt.X);

            double top_corner_to_pt_y = Math.Abs(btm_corner.Y - pt.Y);
            double bot_corner_to_pt_y = Math.Abs(top_corner.Y - pt.Y);

            double top_corner_to_pt_z = Math.Abs(btm_corner.Z - pt.Z);
            double bot_corner_to_pt_z = Math.Abs(top_corner.Z - pt.Z);

            List<(double, (int, int, int))> distidx = new List<(double, (int, int, int))>();
            IEnumerable<int> xyzcombo = Enumerable.Range(-1, 3);
            foreach (int dix in xyzcombo)
            {
                double diffx = (dix == -1) ? top_corner_to_pt_x : ((dix == 0) ? 0 : bot_corner_to_pt_x);
                foreach (int diy in xyzcombo)
                {
                    double diffy = (diy == -1) ? top_corner_to_pt_y : ((diy == 0) ? 0 : bot_corner_to_pt_y);
                    foreach (int diz in xyzcombo)
                    {
                        double diffz = (diz == -1) ? top_corner_to_pt_z : ((diz == 0) ? 0 : bot_corner_to_pt_z);
                        // The point's own block is left out, which gives the 26 neighbours.
                        if (!(dix == 0 && diy == 0 && diz == 0))
                        {
                            //get only surrounding but not center/overlapping block indices
                            double dist = diffx * diffx + diffy * diffy + diffz * diffz;
                            distidx.Add((dist, (idx.Item1 + dix, idx.Item2 + diy, idx.Item3 + diz)));
                        }
                    }
                }
            }

            //searching in order of nearest distance
            distidx.Sort();
            foreach (var v in distidx)
            {
                (int, int, int) idxi = v.Item2;
                // Index arithmetic can leave the model, so each candidate must still be inside the
                // query before it is accepted.
                if (bm.IsIndexInQuery(ref idxi))
                {
                    nearest_blk_idx = idxi;
                    return true;
                }
            }
            return false;
        }



        interface IBlockValidator
        {
            bool IsValid((int, int, int) idx);
            bool TryGetUnitWeight((int, int, int) idx, out double uwt);
        }

        class BlockInMasterMaterialValidator : IBlockValidator
        {
            StatsHavingBlockModelDataTypeTest _uwts;
            MaterialExample _blkmats;
            IList<MaterialData> _matLib;

            public BlockInMasterMaterialValidator(StatsHavingBlockModelDataTypeTest uwts, MaterialExample mats, IList<MaterialData> matLib)
            {
                _uwts = uwts;
                _blkmats = mats;
                _matLib = matLib;
            }

            public bool IsValid((int, int, int) idx)
            {
                // With no material layer, no index counts as valid.
                return _blkmats?.IsIndexInQuery(ref idx) ?? false;
            }

            public bool TryGetUnitWeight((int, int, int) idx, out double uwt)
            {
                uwt = -1;
                if (!IsValid(idx))
                {
                    return false;
                }

                // The returned bool is ignored; a failed lookup leaves an id that matches no
                // library material, so this returns false.
                _blkmats.TryGetValue(ref idx, out string id);
                MaterialData blk = _matLib?.FirstOrDefault(m => m.ID == id);
                if (blk == null || blk.InitialConditions == null)
                {
                    return false;
                }

                // This unit weight may be negative; callers clamp it to zero.
                uwt = blk.InitialConditions.UnitWeightToUse();

                return true;
            }
        }

        class BlockInChildMaterialValidator : IBlockValidator
        {
            StatsHavingBlockModelDataTypeTest _uwts;
            MaterialExample _blkmats;
            MaterialData _mat;

            public BlockInChildMaterialValidator(StatsHavingBlockModelDataTypeTest uwts, MaterialExample mats, MaterialData mat)
            {
                _uwts = uwts;
                _blkmats = mats;
                _mat = mat;
            }

            public bool IsValid((int, int, int) idx)
            {
                // Always false, so TryGetUnitWeight never succeeds for this class.
                return false;
            }

            public bool TryGetUnitWeight((int, int, int) idx, out double uwt)
            {
                uwt = -1;
                if (_mat == null || !IsValid(idx))
                {
                    return false;
                }

                uwt = _mat.InitialConditions.UnitWeightToUse();

                return true;
            }
        }
    }

}
