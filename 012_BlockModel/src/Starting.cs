/*
 * Maps integer block indices of a voxel block model to points in continuous space and answers
 * neighbourhood questions about them. NamedBlockPositions holds fixed offsets from a block's
 * index, such as the centroid, the face centres and the corners, and ApplyToIndex adds one of them
 * to an index. BlockCorner adds a sign per axis, which it uses to test which of the eight blocks
 * meeting at a corner are in a query and to pull the corner inward by a ratio. NamedBlockFaces
 * ties each of the six faces to its centre, its four corners, a flag bit and a neighbour offset,
 * and NamedBlockFacesList packs a set of faces into those bits. NumericPerMaterialQuery gathers
 * the min, max and mean of a numeric value over blocks of one material, and VoxelizeExternalAction
 * adds a voxelize operation node to a CAD graph.
 */
using LORRAVIA;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BlockModel
{
    /// <summary>
    /// Graph action whose node wraps a voxelize operation over the given voxelized geometries; the
    /// base is built with the graph and two null arguments.
    /// </summary>
    public class VoxelizeExternalAction : PartitionExternalAction
    {
        /// <summary>
        /// Voxelized geometries as given to the constructor, passed to the operation that addNode
        /// creates.
        /// </summary>
        protected IEnumerable<VoxelizedMeshGeometry> _voxelized;

        public VoxelizeExternalAction(LORRAVIA.CAD3DGraph graph, IEnumerable<VoxelizedMeshGeometry> voxelized)
            : base(graph, null, null)
        {
            _voxelized = voxelized;
        }
        
        /// <summary>
        /// Refreshes the geometry arguments first, so both the operation and the graph node receive
        /// the current GeomArgs. It then builds the operation with a fresh GUID string as its id
        /// and returns true only when the graph hands back a node.
        /// </summary>
        protected override bool addNode()
        {
            updateGeomArgs();
            VoxelizeExternalOperation op = null;
            // op is assigned inside the lambda given to RunOnGUIIfPossible and read on the next
            // line; if the lambda has not run by then, op is still null when it is passed to the
            // graph.
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => op = new VoxelizeExternalOperation(System.Guid.NewGuid().ToString(), "<voxelize>", _graph, _voxelized, this.GeomArgs, this.Worker)), this.Worker);
            this._op = this._graph.addGeomProcOperationNode(op, this.GeomArgs, this.Worker);
            return this._op != null;
        }
    }

    /// <summary>
    /// Named point of a unit block, stored as an offset from the block's integer index: index (i,
    /// j, k) is the block centre, and each face lies half a unit away along its axis.
    /// </summary>
    public class NamedBlockPositions
    {
        /// <summary>
        /// Offset in block units added to the index; every instance built here uses components of 0
        /// or ±0.5.
        /// </summary>
        readonly (double I, double J, double K) shift;

        /// <summary>
        /// One of the eight block corners. Besides its ±0.5 offset, each corner keeps a sign per
        /// axis telling on which side of the block it lies, which locates the seven other blocks
        /// sharing it.
        /// </summary>
        public class BlockCorner : NamedBlockPositions
        {
            public static readonly BlockCorner IPJPKP = new BlockCorner((0.5, 0.5, 0.5), 1, 1, 1);
            public static readonly BlockCorner IPJPKN = new BlockCorner((0.5, 0.5, -0.5), 1, 1, -1);
            public static readonly BlockCorner IPJNKP = new BlockCorner((0.5, -0.5, 0.5), 1, -1, 1);
            public static readonly BlockCorner IPJNKN = new BlockCorner((0.5, -0.5, -0.5), 1, -1, -1);
            public static readonly BlockCorner INJPKP = new BlockCorner((-0.5, 0.5, 0.5), -1, 1, 1);
            public static readonly BlockCorner INJPKN = new BlockCorner((-0.5, 0.5, -0.5), -1, 1, -1);
            public static readonly BlockCorner INJNKP = new BlockCorner((-0.5, -0.5, 0.5), -1, -1, 1);
            public static readonly BlockCorner INJNKN = new BlockCorner((-0.5, -0.5, -0.5), -1, -1, -1);

            readonly int IAdjacency;
            readonly int JAdjacency;
            readonly int KAdjacency;

            protected BlockCorner((double I, double J, double K) shift, int IAdjacency, int JAdjacency, int KAdjacency)
                : base(shift)
            {
                this.IAdjacency = IAdjacency;
                this.JAdjacency = JAdjacency;
                this.KAdjacency = KAdjacency;
            }

            [Flags]
            public enum BlockSAdjacentToCornerInclusion : Byte
            {
                None = 0,
                All = 0b1111_1111,

                IPJPKP = 0b0000_0001,
                IPJPKN = 0b0000_0010,
                IPJNKP = 0b0000_0100,
                IPJNKN = 0b0000_1000,

                INJPKP = 0b0001_0000,
                INJPKN = 0b0010_0000,
                INJNKP = 0b0100_0000,
                INJNKN = 0b1000_0000,

                IPBlocks = 0b0000_1111,
                INBlocks = 0b1111_0000,

                JPBlocks = 0b0011_0011,
                JNBlocks = 0b1100_1100,

                KPBlocks = 0b0101_0101,
                KNBlocks = 0b1010_1010,
            }

            /// <summary>
            /// Tests each of the eight blocks sharing this corner against the query. On each axis
            /// the pair is the block itself and its neighbour in the adjacency direction, ordered
            /// low then high, so the block's own bit depends on the corner. For IPJPKP the block
            /// sits at offset (0,0,0), the N side on every axis, and so sets INJNKN.
            /// </summary>
            private BlockSAdjacentToCornerInclusion BuildAdjacencyIncludsion(IIndexableBlockModelQuery query, (int I, int J, int K) block)
            {
                BlockSAdjacentToCornerInclusion adjacency = BlockSAdjacentToCornerInclusion.None;

                int k = KAdjacency == -1 ? -1 : 0;
                int kP = KAdjacency == 1 ? 1 : 0;

                int j = JAdjacency == -1 ? -1 : 0;
                int jP = JAdjacency == 1 ? 1 : 0;

                int i = IAdjacency == -1 ? -1 : 0;
                int iP = IAdjacency == 1 ? 1 : 0;


                if (query.IsIndexInQuery(Add(block, (iP, jP, kP))))
                    adjacency |= BlockSAdjacentToCornerInclusion.IPJPKP;

                if (query.IsIndexInQuery(Add(block, (iP, jP, k))))
                    adjacency |= BlockSAdjacentToCornerInclusion.IPJPKN;

                if (query.IsIndexInQuery(Add(block, (iP, j, kP))))
                    adjacency |= BlockSAdjacentToCornerInclusion.IPJNKP;

                if (query.IsIndexInQuery(Add(block, (iP, j, k))))
                    adjacency |= BlockSAdjacentToCornerInclusion.IPJNKN;

                if (query.IsIndexInQuery(Add(block, (i, jP, kP))))
                    adjacency |= BlockSAdjacentToCornerInclusion.INJPKP;

                if (query.IsIndexInQuery(Add(block, (i, jP, k))))
                    adjacency |= BlockSAdjacentToCornerInclusion.INJPKN;

                if (query.IsIndexInQuery(Add(block, (i, j, kP))))
                    adjacency |= BlockSAdjacentToCornerInclusion.INJNKP;

                if (query.IsIndexInQuery(Add(block, (i, j, k))))
                    adjacency |= BlockSAdjacentToCornerInclusion.INJNKN;

                return adjacency;
            }

            /// <summary>
            /// Moves the corner by inshiftRatioOfBlockSize along each axis toward the side where
            /// the filled blocks are. Example: block (2,3,4), corner IPJPKP, ratio 0.1, with only
            /// the block itself in the query. The adjacency is INJNKN, each axis reports negative,
            /// and the result is (2.4, 3.4, 4.4).
            /// </summary>
            public (double I, double J, double K) GetInshiftedCorner(double inshiftRatioOfBlockSize,
                IIndexableBlockModelQuery query,
                (int I, int J, int K) block
                )
            {
                BlockSAdjacentToCornerInclusion adjacency = BuildAdjacencyIncludsion(query, block);


                // Each face type is -1, 0 or +1 and serves directly as a shift direction, or it is
                // 2 for nonManifold, which is replaced below.
                int i = (int)CheckIFaceType(adjacency);
                int j = (int)CheckJFaceType(adjacency);
                int k = (int)CheckKFaceType(adjacency);

                // When differing pairs disagree on which side is filled, no single side wins, so
                // the corner moves toward the block's own centre, opposite to its adjacency sign.
                i = i == (int)FaceType.nonManifold ? -IAdjacency : i;
                j = j == (int)FaceType.nonManifold ? -JAdjacency : j;
                k = k == (int)FaceType.nonManifold ? -KAdjacency : k;

                var inShift = ApplyToIndex(block);
                return (inShift.I + inshiftRatioOfBlockSize * i, inShift.J + inshiftRatioOfBlockSize * j, inShift.K + inshiftRatioOfBlockSize * k);
            }

            /// <summary>
            /// The values double as shift directions in GetInshiftedCorner: negative is -1, none 0
            /// and positive 1, while nonManifold is 2 and must be replaced before use.
            /// </summary>
            public enum FaceType
            {
                negative = -1,
                none,
                positive,
                nonManifold,
            }

            /// <summary>
            /// True when any block bit selected by the mask is set.
            /// </summary>
            public static bool HasBlockInMaskFace(BlockSAdjacentToCornerInclusion adjacency, BlockSAdjacentToCornerInclusion mask)
                => (mask & adjacency) != 0;

            /// <summary>
            /// The offset is the distance in bits between each positive-side block and its
            /// negative-side partner on that axis: 4 for I, 2 for J and 1 for K.
            /// </summary>
            public static FaceType CheckIFaceType(BlockSAdjacentToCornerInclusion adjacency)
                => CheckFaceTypeFromMaskAndOffset(adjacency, BlockSAdjacentToCornerInclusion.IPBlocks, 4);
            public static FaceType CheckJFaceType(BlockSAdjacentToCornerInclusion adjacency)
                => CheckFaceTypeFromMaskAndOffset(adjacency, BlockSAdjacentToCornerInclusion.JPBlocks, 2);
            public static FaceType CheckKFaceType(BlockSAdjacentToCornerInclusion adjacency)
                => CheckFaceTypeFromMaskAndOffset(adjacency, BlockSAdjacentToCornerInclusion.KPBlocks, 1);

            /// <summary>
            /// Compares each pair of blocks straddling the plane through the corner on one axis.
            /// none: every pair is either both present or both absent, so no surface lies on that
            /// plane. negative: in every differing pair the lower block is the present one.
            /// positive: the higher block is. nonManifold: the differing pairs disagree.
            /// </summary>
            private static FaceType CheckFaceTypeFromMaskAndOffset(BlockSAdjacentToCornerInclusion adjacency, BlockSAdjacentToCornerInclusion positiveMask, byte offsetToShift)
            {
                // Moves each positive-side bit onto the position of its negative-side partner;
                // only bits that land on negative positions are used, and the cast to the byte
                // enum drops bits pushed past bit 7.
                var shifted = (BlockSAdjacentToCornerInclusion)((byte)adjacency << offsetToShift);
                var XOrRemainder = (byte)shifted ^ (byte)adjacency;
                var maskNegated = ~positiveMask;
                var remainderMaskedToHalf = (BlockSAdjacentToCornerInclusion)(XOrRemainder & (byte)maskNegated);
                if (!HasBlockInMaskFace((BlockSAdjacentToCornerInclusion)XOrRemainder, maskNegated))
                    return FaceType.none;

                // At those positions adjacency holds the lower block of each differing pair and
                // shifted holds the higher one; because each pair differs, exactly one of the two
                // is set per bit.
                if ((adjacency & remainderMaskedToHalf) == remainderMaskedToHalf)
                    return FaceType.negative;
                else if ((shifted & remainderMaskedToHalf) == remainderMaskedToHalf)
                    return FaceType.positive;
                else return FaceType.nonManifold;
            }
        }

        /// <summary>
        /// The six face centres, positive axes first.
        /// </summary>
        public static IEnumerable<NamedBlockPositions> FaceCenters { get { yield return IPositive; yield return JPositive; yield return KPositive; yield return INegative; yield return JNegative; yield return KNegative; } }
        public static IEnumerable<NamedBlockPositions> Corners { get { yield return BlockCorner.IPJPKP; yield return BlockCorner.IPJPKN; yield return BlockCorner.IPJNKP; yield return BlockCorner.IPJNKN; yield return BlockCorner.INJPKP; yield return BlockCorner.INJPKN; yield return BlockCorner.INJNKP; yield return BlockCorner.INJNKN; } }
        /// <summary>
        /// The twelve cube edges as corner pairs whose corners differ on exactly one axis: four on
        /// the K-negative face, four running along K, and four on the K-positive face.
        /// </summary>
        public static IEnumerable<Tuple<NamedBlockPositions, NamedBlockPositions>> Edges
        {
            get
            {
                yield return INJNKN_IPJNKN;
                yield return IPJNKN_IPJPKN;
                yield return IPJPKN_INJPKN;
                yield return INJPKN_INJNKN;
                yield return INJNKN_INJNKP;
                yield return INJPKN_INJPKP;
                yield return IPJNKN_IPJNKP;
                yield return IPJPKN_IPJPKP;
                yield return INJNKP_IPJNKP;
                yield return IPJNKP_IPJPKP;
                yield return IPJPKP_INJPKP;
                yield return INJPKP_INJNKP;
            }
        }


        /// <summary>
        /// Block centre, the index itself.
        /// </summary>
        public static readonly NamedBlockPositions Centeroid = new NamedBlockPositions((0, 0, 0));
        public static readonly NamedBlockPositions IPositive = new NamedBlockPositions((0.5, 0, 0));
        public static readonly NamedBlockPositions JPositive = new NamedBlockPositions((0, 0.5, 0));
        public static readonly NamedBlockPositions KPositive = new NamedBlockPositions((0, 0, 0.5));
        public static readonly NamedBlockPositions INegative = new NamedBlockPositions((-0.5, 0, 0));
        public static readonly NamedBlockPositions JNegative = new NamedBlockPositions((0, -0.5, 0));
        public static readonly NamedBlockPositions KNegative = new NamedBlockPositions((0, 0, -0.5));

        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJNKN_IPJNKN =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJNKN, BlockCorner.IPJNKN);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJNKN_IPJPKN =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJNKN, BlockCorner.IPJPKN);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJPKN_INJPKN =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJPKN, BlockCorner.INJPKN);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJPKN_INJNKN =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJPKN, BlockCorner.INJNKN);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJNKN_INJNKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJNKN, BlockCorner.INJNKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJPKN_INJPKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJPKN, BlockCorner.INJPKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJNKN_IPJNKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJNKN, BlockCorner.IPJNKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJPKN_IPJPKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJPKN, BlockCorner.IPJPKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJNKP_IPJNKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJNKP, BlockCorner.IPJNKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJNKP_IPJPKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJNKP, BlockCorner.IPJPKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> IPJPKP_INJPKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.IPJPKP, BlockCorner.INJPKP);
        public static readonly Tuple<NamedBlockPositions, NamedBlockPositions> INJPKP_INJNKP =
            new Tuple<NamedBlockPositions, NamedBlockPositions>(BlockCorner.INJPKP, BlockCorner.INJNKP);

        /// <summary>
        /// The four corners lying on each face, that is, those sharing the face's sign on its axis;
        /// NamedBlockFaces uses them.
        /// </summary>
        public static IEnumerable<BlockCorner> CornersIPositive { get { yield return BlockCorner.IPJPKP; yield return BlockCorner.IPJPKN; yield return BlockCorner.IPJNKP; yield return BlockCorner.IPJNKN; } }
        public static IEnumerable<BlockCorner> CornersJPositive { get { yield return BlockCorner.IPJPKP; yield return BlockCorner.IPJPKN; yield return BlockCorner.INJPKP; yield return BlockCorner.INJPKN; } }
        public static IEnumerable<BlockCorner> CornersKPositive { get { yield return BlockCorner.IPJPKP; yield return BlockCorner.IPJNKP; yield return BlockCorner.INJPKP; yield return BlockCorner.INJNKP; } }

        public static IEnumerable<BlockCorner> CornersINegative { get { yield return BlockCorner.INJPKP; yield return BlockCorner.INJPKN; yield return BlockCorner.INJNKP; yield return BlockCorner.INJNKN; } }
        public static IEnumerable<BlockCorner> CornersJNegative { get { yield return BlockCorner.IPJNKP; yield return BlockCorner.IPJNKN; yield return BlockCorner.INJNKP; yield return BlockCorner.INJNKN; } }
        public static IEnumerable<BlockCorner> CornersKNegative { get { yield return BlockCorner.IPJPKN; yield return BlockCorner.IPJNKN; yield return BlockCorner.INJPKN; yield return BlockCorner.INJNKN; } }


        protected NamedBlockPositions((double I, double J, double K) shift)
        {
            this.shift = shift;
        }

        /// <summary>
        /// Converts an integer index to the actual location in space of this named position of the block.
        /// </summary>
        public (double I, double J, Double K) ApplyToIndex((int I, int J, int K) ijk)
            => Add(Undiscritize(ijk), shift);

        /// <summary>
        /// The integer index is converted to doubles without change, so index (i, j, k) is the
        /// block centre in space.
        /// </summary>
        private static (double I, double J, Double K) Undiscritize((int I, int J, int K) ijk)
            => (ijk.I, ijk.J, ijk.K);

        private static (double I, double J, Double K) Add((double I, double J, Double K) point1, (double I, double J, Double K) point2) =>
            (
                point1.I + point2.I,
                point1.J + point2.J,
                point1.K + point2.K
            );
        /// <summary>
        /// Integer overload used for the neighbour indices in BuildAdjacencyIncludsion.
        /// </summary>
        private static (int I, int J, int K) Add((int I, int J, int K) point1, (int I, int J, int K) point2) =>
        (
            point1.I + point2.I,
            point1.J + point2.J,
            point1.K + point2.K
        );
    }

    /// <summary>
    /// One of the six block faces: its centre, its four corners, its bit in blockFaceFlag and the
    /// unit offset to the block across it.
    /// </summary>
    public class NamedBlockFaces
    {
        /// <summary>
        /// Fixed order IPos, JPos, KPos, INeg, JNeg, KNeg; NamedBlockFacesList enumerates in this
        /// order.
        /// </summary>
        public static IEnumerable<NamedBlockFaces> Faces { get { yield return IPositiveFace; yield return JPositiveFace; yield return KPositiveFace; yield return INegativeFace; yield return JNegativeFace; yield return KNegativeFace; } }
        public static readonly NamedBlockFaces IPositiveFace = new NamedBlockFaces(NamedBlockPositions.IPositive, NamedBlockPositions.CornersIPositive, blockFaceFlag.IPos, (1, 0, 0));
        public static readonly NamedBlockFaces JPositiveFace = new NamedBlockFaces(NamedBlockPositions.JPositive, NamedBlockPositions.CornersJPositive, blockFaceFlag.JPos, (0, 1, 0));
        public static readonly NamedBlockFaces KPositiveFace = new NamedBlockFaces(NamedBlockPositions.KPositive, NamedBlockPositions.CornersKPositive, blockFaceFlag.KPos, (0, 0, 1));

        public static readonly NamedBlockFaces INegativeFace = new NamedBlockFaces(NamedBlockPositions.INegative, NamedBlockPositions.CornersINegative, blockFaceFlag.INeg, (-1, 0, 0));
        public static readonly NamedBlockFaces JNegativeFace = new NamedBlockFaces(NamedBlockPositions.JNegative, NamedBlockPositions.CornersJNegative, blockFaceFlag.JNeg, (0, -1, 0));
        public static readonly NamedBlockFaces KNegativeFace = new NamedBlockFaces(NamedBlockPositions.KNegative, NamedBlockPositions.CornersKNegative, blockFaceFlag.KNeg, (0, 0, -1));

        /// <summary>
        /// One bit per face, so any set of faces fits in one byte.
        /// </summary>
        [Flags]
        public enum blockFaceFlag : byte
        {
            IPos = 0x01,
            JPos = 0x02,
            KPos = 0x04,
            INeg = 0x08,
            JNeg = 0x10,
            KNeg = 0x20,

            None = 0x00
        }

        readonly NamedBlockPositions center;
        readonly IEnumerable<NamedBlockPositions.BlockCorner> corners;
        readonly blockFaceFlag enumFlag;
        /// <summary>
        /// Unit step to the neighbouring block through this face, also returned as the outward
        /// integer normal.
        /// </summary>
        readonly (int I, int J, int K) nextIndex;

        protected NamedBlockFaces(NamedBlockPositions center, IEnumerable<NamedBlockPositions.BlockCorner> corners, blockFaceFlag flag, (int I, int J, int K) nextIndex)
        {
            this.center = center;
            this.corners = corners;
            this.enumFlag = flag;
            this.nextIndex = nextIndex;
        }

        public (double I, double J, Double K) GetFaceCenter((int I, int J, int K) ijk) => center.ApplyToIndex(ijk);
        /// <summary>
        /// Corner points in space for block ijk, in the order of the face's corner list. Example:
        /// IPositiveFace of block (0,0,0) starts with (0.5, 0.5, 0.5).
        /// </summary>
        public IEnumerable<(double I, double J, Double K)> GetFaceCorners((int I, int J, int K) ijk)
        {
            foreach (var corner in corners)
                yield return corner.ApplyToIndex(ijk);
        }

        public IEnumerable<NamedBlockPositions.BlockCorner> GetFaceCorners()
        {
            return corners;
        }

        private static (int I, int J, int K) Add((int I, int J, int K) point1, (int I, int J, int K) point2) =>
            (
                point1.I + point2.I,
                point1.J + point2.J,
                point1.K + point2.K
            );
        /// <summary>
        /// Example: KNegativeFace of block (2,3,4) gives (2,3,3).
        /// </summary>
        public (int I, int J, int K) GetIndexAdjacentToFace((int I, int J, int K) ijk)
            => Add(ijk, nextIndex);

        public (int I, int J, int K) GetIntegerFaceNormalVector()
            => nextIndex;

        /// <summary>
        /// Set of faces kept only as OR-ed flag bits, so duplicates collapse and the input order is
        /// lost.
        /// </summary>
        public class NamedBlockFacesList : IEnumerable<NamedBlockFaces>
        {
            readonly blockFaceFlag faceFlag;

            public NamedBlockFacesList(params NamedBlockFaces[] faces)
            {
                for (int i = 0; i < faces.Length; i++)
                    faceFlag |= faces[i].enumFlag;
            }
            public NamedBlockFacesList(IEnumerable<NamedBlockFaces> faces)
            {
                foreach (var face in faces)
                    faceFlag |= face.enumFlag;
            }

            /// <summary>
            /// False for an empty list.
            /// </summary>
            public bool Any() => faceFlag != 0;
            public bool HasFace(NamedBlockFaces face)
                => faceFlag.HasFlag(face.enumFlag);
            
            /// <summary>
            /// Filters Faces by the stored bits, so faces come out in Faces order no matter what
            /// order they were given in.
            /// </summary>
            public IEnumerator<NamedBlockFaces> GetEnumerator()
            {
                return Faces.Where(x => faceFlag.HasFlag(x.enumFlag)).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Faces.Where(x => faceFlag.HasFlag(x.enumFlag)).GetEnumerator();
            }
        }
    }

    /// <summary>
    /// Minimum, maximum and mean of a numeric value over the blocks of allBlocks whose material
    /// equals one name.
    /// </summary>
    public class NumericPerMaterialQuery : IContineousNumericValueHavingBlockModelQuery
    {
        double _min;
        double _max;
        double _avg;
        /// <summary>
        /// Set once Compute has run; the constructor runs it, so the checks in the accessors find
        /// it already set.
        /// </summary>
        bool _initialized;

        readonly IBlockModelQuery intersectionOfBoth;
        readonly IValueHavingBlockModelQuery<double> numericQuery;
        readonly IValueHavingBlockModelQuery<string> materialQuery;
        readonly string materialNameToQueryFor;

        public bool IsQueryValid { get; private set; } = true;

        public NumericPerMaterialQuery(IBlockModelQuery allBlocks, IValueHavingBlockModelQuery<double> numericQuery,
            IValueHavingBlockModelQuery<string> materialQuery, string materialNameToQueryFor)
        {
            // intersectionOfBoth holds allBlocks as given; the material and numeric filters are
            // applied per index in Compute.
            this.intersectionOfBoth = allBlocks;
            this.numericQuery = numericQuery;
            this.materialQuery = materialQuery;
            this.materialNameToQueryFor = materialNameToQueryFor;

            Compute();
        }

        private void Compute()
        {
            // Starting at the extremes lets the first value replace both bounds.
            _min = double.MaxValue;
            _max = double.MinValue;
            double sum = 0;
            int count = 0;
            foreach (var index in intersectionOfBoth.IndicesInQuery())
            {
                // A block counts only if it has a material equal to the name (string ==, which is
                // ordinal and case-sensitive) and also a numeric value; all other blocks are
                // skipped. Example: values 2, 4 and 9 give min 2, max 9 and mean 5.
                if (materialQuery.TryGetValue(index, out var material))
                    if (material == materialNameToQueryFor)
                        if (numericQuery.TryGetValue(index, out var numericValue))
                        {
                            _min = Math.Min(_min, numericValue);
                            _max = Math.Max(_max, numericValue);
                            sum += numericValue;
                            count++;
                        }
            }
            // With no matching block, every statistic becomes NaN and the query is marked invalid,
            // instead of keeping MaxValue and MinValue or dividing by zero.
            if (count == 0)
            {
                _min = double.NaN;
                _max = double.NaN;
                _avg = double.NaN;
                IsQueryValid = false;
            }
            else
                _avg = sum / count;

            _initialized = true;
        }

        /// <summary>
        /// Returns the cached result; Compute runs here only if it has not run yet.
        /// </summary>
        public double max()
        {
            if (!_initialized) Compute();
            return _max;
        }

        public double mean()
        {
            if (!_initialized) Compute();
            return _avg;
        }

        public double min()
        {
            if (!_initialized) Compute();
            return _min;
        }
    }
}
