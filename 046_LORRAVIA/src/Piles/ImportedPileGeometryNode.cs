using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA.Piles
{
    /// <summary>
    /// ImportedPileGeometryNode represents the piles graph node used to pull information from when defining
    /// the PFP element.
    /// </summary>
    public class ImportedPileGeometryNode : LineSegmentStructuralElementGeometryNode, IPFPNode, IBFPNode, INonMeshableGeometryNode, ITaggable
    {
        /// <summary>
        /// Volume part of the sentinel face id, paired with -1 when a pile head meets no face.
        /// </summary>
        public const string UnknownAssociatedVolume = "Unknown";

        /// <summary>
        /// Runs inside the base call so a null property throws ArgumentNullException before the
        /// base constructor dereferences it.
        /// </summary>
        private static ImportedPileProperty RequireProperty(ImportedPileProperty property)
        {
            return property ?? throw new ArgumentNullException(nameof(property));
        }

        // Keyed by the validated geometry index (i.e. index in GeometryDataList / TotalSegmentsNum space).
        private readonly Dictionary<int, PileElementDependentData> _supportElementAssociatedDataByIndex =
            new Dictionary<int, PileElementDependentData>();

        /// <summary>
        /// False until a build or restore fills the cache; it is reset to false at the start of
        /// every build.
        /// </summary>
        private bool _elementAssociationBuilt;

        public ImportedPileGeometryNode(
            string uid,
            string name,
            CAD3DGraph graph,
            List<LineSegmentStructuralElementGeometry> geometryDataList,
            ImportedPileProperty property,
            PFPApplicationProperties pfpAppProps)
                : base(
                    uid,
                    name,
                    graph,
                    geometryDataList,
                    RequireProperty(property).StagingSettings.InstallStage,
                    RequireProperty(property).StagingSettings.RemovalStage,
                    RequireProperty(property).ImportedPileData)
        {
            // Checked only after the base constructor has already received the list.
            if (geometryDataList == null)
            {
                throw new ArgumentNullException(nameof(geometryDataList));
            }

            if (pfpAppProps == null)
            {
                throw new ArgumentNullException(nameof(pfpAppProps));
            }

            Property = property;
            _pfpAppProps = pfpAppProps;

            FileLabel = "ImportedPileGeometryNode";
            Role = CAD3DGraph.PILE_ROLE;
        }

        /// <summary>
        /// Restore-flow constructor. Pre-populates the per-element cache from previously serialised
        /// (faceId, externalId) pairs, skipping the expensive mesh build/transform/intersection
        /// pipeline at load time. The externalId must correspond to a node already added to the
        /// graph; otherwise the cached element yields a stale ID downstream.
        ///
        /// supportElementsInfo entries must be indexed in the validated-space (i.e. GeometryIndex
        /// increments only on successful creation, matching how SupportElementAssociatedData is keyed
        /// in BuildSupportElementAssociatedInfo).
        ///
        /// After this constructor returns, ElementAssociationBuilt is true and subsequent calls to
        /// BuildSupportElementAssociatedInfo with a non-null externalMeshContext will recompute and
        /// overwrite the cache as usual.
        /// </summary>
        public ImportedPileGeometryNode(
            string uid,
            string name,
            CAD3DGraph graph,
            List<LineSegmentStructuralElementGeometry> geometryDataList,
            ImportedPileProperty property,
            PFPApplicationProperties pfpAppProps,
            IEnumerable<SupportElementAssociatedInfo> supportElementsInfo)
            : this(uid, name, graph, geometryDataList, property, pfpAppProps)
        {
            // A null supportElementsInfo throws here. A duplicate GeometryIndex makes Add throw,
            // and an index outside GeometryDataList throws out of range.
            foreach (var info in supportElementsInfo)
            {
                _supportElementAssociatedDataByIndex.Add(
                    info.GeometryIndex,
                    new PileElementDependentData(GeometryDataList[info.GeometryIndex], info.ExternalId, info.FaceId));
            }

            // Set even when supportElementsInfo is empty, so a restore with no piles still counts
            // as built.
            _elementAssociationBuilt = true;
        }

        /// <summary>
        /// Owned flat regardless of ImportedPileData.StagingSettingIndex. The two are always in
        /// sync via ImportedPileParameterSelectionModel.ApplyConfiguration, which is the only
        /// place a new Property value is constructed for an existing imported pile.
        /// </summary>
        public ImportedPileProperty Property { get; }

        /// <summary>
        /// Comes from the overridden Property, NOT from ImportedPileData.StagingSettingIndex.
        /// Imported piles deliberately do not use the indexed staging dictionary — the flat
        /// Property.StagingSettings is the canonical run-time source. The index in the underlying
        /// PFPData only matters at the project descriptor-load decode boundary, where it picks a
        /// dictionary key to populate that flat Property.
        /// </summary>
        public override StagingSettings StagingSettings => Property.StagingSettings;

        /// <summary>
        /// Shortcut to the same object Property holds, so it follows any replacement of
        /// ImportedPileData inside Property.
        /// </summary>
        public PFPData PFPProperty => Property.ImportedPileData;

        private PFPApplicationProperties _pfpAppProps;

        public PFPApplicationProperties PFPAppProps
        {
            get => _pfpAppProps;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(PFPAppProps));
                }

                // Reassigning the same instance is a no-op; no change notification is raised
                // either way.
                if (!ReferenceEquals(_pfpAppProps, value))
                {
                    _pfpAppProps = value;
                }
            }
        }

        /// <summary>
        /// Read through Property on each access rather than cached.
        /// </summary>
        public BoundaryApplicationDuration Duration => Property.StagingSettings.Duration;

        /// <summary>
        /// Counts only piles that passed validation; PFPInvalidAndValidCount counts every segment.
        /// </summary>
        public int PFPCount => _supportElementAssociatedDataByIndex.Count;

        public int PFPInvalidAndValidCount => GeometryDataList.Count;

        public IEnumerable<int> GetValidPFPIdxs()
        {
            // A live view of the cache keys, so a later build changes what callers enumerate.
            return _supportElementAssociatedDataByIndex.Keys;
        }

        /// <summary>
        /// Clears and rebuilds the per-element cache: every segment that passes the validity check
        /// gets its intersections with the checker's concatenated mesh and its associated head face.
        /// </summary>
        /// <returns>The indices in validated space (i.e. GeometryIndex) that hold associated data after the build.</returns>
        public IEnumerable<int> BuildSupportElementAssociatedInfo(
            ExternalVolumeMeshContext externalMeshContext,
            PilesValidityCheck checker)
        {
            // Clean out the old related values
            _supportElementAssociatedDataByIndex.Clear();
            // The cache is cleared before the preconditions are checked, so a failed build leaves
            // it empty and unbuilt rather than stale.
            _elementAssociationBuilt = false;

            // Check fundamentals are fine for build
            if (!externalMeshContext.TryGetEssentials(out Mesh externalVolumeMesh, out ConcatenatedMesh concatenatedMesh, out List<GeometryNode> associated, out string pfpUid)) return _supportElementAssociatedDataByIndex.Keys;

            // Check initial validation fine, set validity cache
            if (!checker.TryValidateLineSegments(GeometryDataList, out List<bool> validities)) return _supportElementAssociatedDataByIndex.Keys;

            // Loop over the elements
            for (int gi = 0; gi < validities.Count && gi < GeometryDataList.Count; gi++)
            {
                // Invalid piles get no entry, so keys keep their original segment indices with
                // gaps, e.g. validities [true, false, true] give keys 0 and 2.
                if (!validities[gi]) continue;
                LineSegmentStructuralElementGeometry elem = GeometryDataList[gi];

                // Get intersections for the new element with the current mesh
                IReadOnlyList<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult> intersections = LineSegmentConcatenatedMeshIntersectionFinder.FindIntersections(elem, checker.ConcatenatedMesh, true, true);

                // Set the new intersections
                _supportElementAssociatedDataByIndex.Add(gi, new PileElementDependentData(elem, intersections));
            }

            _elementAssociationBuilt = true;
            // Returns the live key view, also on the early exits above, where it is empty.
            return _supportElementAssociatedDataByIndex.Keys;
        }

        public bool ElementAssociationBuilt => _elementAssociationBuilt;

        public (string, int) GetAssociatedFaceID(int pfp_idx)
        {
            // Returns (UnknownAssociatedVolume, -1) when the pile head met no face.
            return GetCreatableDataOrThrow(pfp_idx).HeadAssociatedFaceID;
        }

        public Point3D StartLocation(int pfp_idx)
        {
            return GetCreatableDataOrThrow(pfp_idx).Segment.Start;
        }

        public Point3D EndLocation(int pfp_idx)
        {
            return GetCreatableDataOrThrow(pfp_idx).Segment.End;
        }

        public Vector3D GetDirection(int pfp_idx)
        {
            return GetCreatableDataOrThrow(pfp_idx).Segment.Direction;
        }

        public double GetLength(int pfp_idx)
        {
            return GetCreatableDataOrThrow(pfp_idx).Segment.Length;
        }

        /// <summary>
        /// Throws for any index without cached data, which covers both invalid piles and calls made
        /// before a build.
        /// </summary>
        private PileElementDependentData GetCreatableDataOrThrow(int pfp_idx)
        {
            if (!_supportElementAssociatedDataByIndex.TryGetValue(pfp_idx, out var data))
            {
                throw new ArgumentException(string.Format("Pile index at {0} is not valid to create a pile element", pfp_idx));
            }

            return data;
        }

        public void AttachOperation(OperationNode node)
        {
            attachOperation(node);
        }

        public void DetachOperation(OperationNode node)
        {
            detachOperation(node);
        }

        public bool IsPFPValid()
        {
            // True when at least one pile has cached data, e.g. after a restore with one entry.
            return _supportElementAssociatedDataByIndex.Count > 0;
        }

        /// <summary>
        /// Explicit implementations route IBFPNode callers to the base node's identity.
        /// </summary>
        string IBFPNode.UID
        {
            get
            {
                return base.UID;
            }
        }

        string IBFPNode.Name
        {
            get
            {
                return base.Name;
            }
        }

        /// <summary>
        /// This class is used as a cache, to compliment the underlying data saved on the runtime and/or desc files
        /// </summary>
        private class PileElementDependentData
        {
            public LineSegmentStructuralElementGeometry Segment { get; }
            public IReadOnlyList<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult> Intersections { get; }

            private readonly (string, int) _headAssociatedFaceID;

            // Stable identity of the associated face: (volume external UID, face id within that volume's mesh).
            // Sentinel when there are no intersections at the head: (UnknownAssociatedVolume, -1).
            public (string, int) HeadAssociatedFaceID => _headAssociatedFaceID;

            public PileElementDependentData(LineSegmentStructuralElementGeometry segment, IReadOnlyList<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult> intersections)
            {
                Segment = segment ?? throw new ArgumentNullException(nameof(segment));
                Intersections = intersections ?? Array.Empty<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult>();
                _headAssociatedFaceID = ResolveHeadAssociatedFaceID(Intersections);
            }

            /// <summary>
            /// Restore-flow constructor (usually from serialised data from Project descriptor to graph)
            /// </summary>
            public PileElementDependentData(LineSegmentStructuralElementGeometry segment, string associatedExternalUID, int associatedFaceID)
            {
                Segment = segment ?? throw new ArgumentNullException(nameof(segment));
                // No intersections are kept on restore; only the serialised face id survives.
                Intersections = Array.Empty<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult>();
                _headAssociatedFaceID = (associatedExternalUID, associatedFaceID);
            }

            private static (string, int) ResolveHeadAssociatedFaceID(IReadOnlyList<LineSegmentConcatenatedMeshIntersectionFinder.IntersectionResult> intersections)
            {
                if (intersections == null || intersections.Count == 0)
                {
                    return (UnknownAssociatedVolume, -1);
                }

                // The head face is read from the first intersection result only.
                var headFaceIds = intersections[0].FaceIds;
                if (headFaceIds == null || headFaceIds.Count == 0)
                {
                    return (UnknownAssociatedVolume, -1);
                }

                // The first face id of that result wins when several are listed.
                return headFaceIds[0];
            }
        }
    }
}
