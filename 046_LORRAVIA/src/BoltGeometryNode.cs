/*
 * Represents one group of bolts on a geometry piece, taking its settings from its parent bolt
 * operation. Bolt start points come from the base node. Each bolt's direction is worked out from
 * the face piece it sits on, and its end point is the start plus the length along that direction.
 * An optional BoltMapping, built by InitBoltMapping only when every boundary sub-entity is a face,
 * can move the reported start points; without it the stored starts are returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Represents a bolt.
    /// </summary>
    public class BoltGeometryNode : PointCloudPatternGeometryNode, IBoltNode
    {
        private BoltMapping _boltMapping;

        #region constructors
        public BoltGeometryNode(string uid, string name, PropertyApplicatorNode parent,
            System.Tuple<Entity, EntityLevel, List<int>> appliedGeometry,
            bool initializeLater)
            : base(uid, name, parent, appliedGeometry, initializeLater)
        {
            this.FileLabel = "BoltGeometryNode";
            this.Role = CAD3DGraph.BOLT_ROLE;
        }

        public BoltGeometryNode(
            string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on,
            List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent,
            List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToFace,
            bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, parent,
                startLocations, endLocations, boltToFace, initializeLater)
        {
            this.FileLabel = "BoltGeometryNode";
            this.Role = CAD3DGraph.BOLT_ROLE;
        }
        #endregion

        /// <summary>
        /// Null whenever the parent is not a BoltOperationNode; in that case the setter does
        /// nothing.
        /// </summary>
        public virtual BoltApplicationProperties BoltAppProps
        {
            get
            {
                if (this.ParentOperation == null || !(this.ParentOperation is BoltOperationNode))
                    return null;
                return (this.ParentOperation as BoltOperationNode).BoltAppProps;
            }
            set
            {
                if (this.ParentOperation != null &&
                    this.ParentOperation is BoltOperationNode)
                    (this.ParentOperation as BoltOperationNode).BoltAppProps = value;
            }
        }

        /// <summary>
        /// Dictionary providing 2D bolt index -> 3D volume piece index
        /// </summary>
        public IReadOnlyList<int> BoltIndexToPieceIndex { get { return _element_index_to_piece_index; } }

        /// <summary>
        /// Get the end location of the bolt.
        /// null if the index is not valid.
        /// </summary>
        public Point3D GetEndLocation(int bidx)
        {
            // End is start plus length times direction, e.g. start (0,0,0), direction (0,0,1) and
            // length 2 give (0,0,2). A zero direction, which the static GetDirection returns when
            // the settings are null, leaves the result null, so Length is read only when settings
            // exist.
            Point3D retval = null;
            if (StartLocations != null &&
                bidx >= 0 &&
                StartLocations.Count > bidx &&
                StartLocations[bidx] != null)
            {
                var start = StartLocations[bidx];
                var dir = GetDirection(bidx);
                if ((dir != null) && !dir.IsZero)
                {
                    var len = BoltAppProps.Length;
                    retval = start + len * dir;
                }
            }
            return retval;
        }

        /// <summary>
        /// Get the direction of the bolt.
        /// ZERO vector if the index is not valid.
        /// </summary>
        public Vector3D GetDirection(int bidx)
        {
            // Pieces are taken from the parent only if it is a PropertyApplicatorNode; otherwise
            // null is passed and a zero vector results.
            var pcs = (ParentOperation as PropertyApplicatorNode)?.SubEntityPieces;
            return GetDirection(bidx, StartLocations, pcs, BoltIndexToPieceIndex, BoltAppProps);
        }

        /// <summary>
        /// Given the bolt index, bolt start location list, piece list, 
        /// piece index list and bolt property, perform the following:
        /// - check input validity
        /// - get start location of the bolt
        /// - find which face the the bolt resides
        /// - call the implementation to get the direction
        /// - return result.
        /// </summary>
        public static Vector3D GetDirection(int bidx,
            IReadOnlyList<Point3D> bid2loc, IList<EntityPiece> pcs, IReadOnlyList<int> bid2pcid, BoltApplicationProperties prop)
        {
            if (bid2loc != null && pcs != null && pcs.Count != 0
                && bid2pcid != null && prop != null
                && bid2loc.IsValidReadOnlyCollectionIndex(bidx))
            {
                Point3D start = bid2loc[bidx];
                if (start != null)
                {
                    // Pattern bolts look up their piece through bid2pcid; if that index is out of
                    // range, piece 0 is used, as for a single bolt.
                    int pc_idx = (prop.IsPattern && bid2pcid.IsValidReadOnlyCollectionIndex(bidx)) //If not a pattern then the pcs will only have 1 entity fornow
                        ? bid2pcid[bidx]
                        : 0;
                    if (pcs.IsValidIndex(pc_idx))
                    {
                        EntityPiece pc = pcs[pc_idx];
                        if (pc != null) // This check is prob overkill
                            return GetDirection(prop, pc, start);
                    }
                }
            }
            // Every failed check ends here with a zero vector, never null.
            return new Vector3D(0, 0, 0);
        }

        public BoltData BoltProperty => (ParentOperation as BoltOperationNode)?.AppliedProperty as BoltData;

        public BoundaryApplicationDuration Duration => (ParentOperation as PropertyApplicatorNode)?.Duration;

        public int BoltCount => StartLocations?.Count ?? 0;

        public int BoltInvalidAndValidCount => this.BoltCount;

        /// <summary>
        /// Every index from 0 to BoltCount-1 is reported as valid, matching
        /// BoltInvalidAndValidCount.
        /// </summary>
        public IEnumerable<int> GetValidBoltIdxs()
        {
            return (Enumerable.Range(0, this.BoltCount));
        }

        public bool IsBoltHeadOnBoundary(int bidx)
        {
            return true;
        }

        /// <summary>
        /// Returns null for an out-of-range index. With a mapping, the start is passed to
        /// BoltMapping.Query with the bolt's direction and length; if the query reports failure,
        /// the stored start is returned.
        /// </summary>
        public Point3D StartLocation(int bidx)
        {
            if (bidx < 0 || StartLocations.Count <= bidx)
                return null;
            Point3D retval = StartLocations[bidx];

            if (_boltMapping != null)
            {
                var dir = GetDirection(bidx);
                var dist = BoltAppProps.Length;
                retval = GetBoltMapping(retval, dir, dist);
            }

            return retval;
        }

        public double GetLength(int bolt_idx)
        {
            return BoltAppProps.Length;
        }

        public (string, int) GetAssociatedFaceID(int bidx)
        {
            // Maps the bolt to its face piece and returns the UID of that piece's owning node
            // together with its RefID.
            var face_idx = BoltIndexToPieceIndex[bidx];
            var face = ((this.ParentOperation as BoltOperationNode).SubEntityPieces[face_idx]);
            return (face.ViewIndependentNode.UID, face.RefID);
        }

        public void InitBoltMapping(CAD3DGraph _geom_graph)
        {
            List<EntityPiece> sbp;
            List<int> sbidx2pcidx;
            _geomGraph.GetSubentitiesOnBoundary(this, out sbp, out sbidx2pcidx);

            // A mapping is built only when there is at least one boundary sub-entity and all of
            // them are faces; otherwise any earlier mapping is kept.
            if (sbp == null || sbp.Count == 0 || sbp.Any(sub => sub.EntityLevel != EntityLevel.FACE))
                return;
            _boltMapping = new BoltMapping(sbp);
        }

        private Point3D GetBoltMapping(Point3D pt, Vector3D v, double d)
        {
            if (_boltMapping == null)
                return pt;

            var (t, ret) = _boltMapping.Query(pt, v, d);
            if (t)
                return ret;
            else
                return pt;
        }

        /// <summary>
        /// Explicit implementation exposing the base UID through IBoltNode.
        /// </summary>
        string IBoltNode.UID => base.UID;
    }
}
