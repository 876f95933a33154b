using devDept.Geometry;
using Dallatix.RTree;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// This class will be used to resolve overlaps between multiple entities.
    /// It does this by creating a Bounding Box around every single entity, and then
    /// crosschecking whether any object is overlapping another.
    /// </summary>
    public class EntityOverlapResolver
    {
        /// <summary>
        /// All Entity Centres
        /// </summary>
        protected RTree<int> _entityCentresSpatialMap = new RTree<int>();

        /// <summary>
        /// All entities being cross-checked
        /// </summary>
        protected Dictionary<int, OverlappableEntityIdentifier> _allEntities =
            new Dictionary<int, OverlappableEntityIdentifier>();

        #region Public_Methods

        /// <summary>
        /// Adds an Entity to the Entity Overlap Resolver to cross-check for overlaps later on
        /// </summary>
        /// <param name="entity"></param>
        public virtual void AddEntity(OverlappableEntityIdentifier entity)
        {
            // A null rect means the entity is silently skipped and never indexed.
            var rect = RTreeUtility.PointToRect(entity.Centre, entity.BoundingBoxSize);
            if (rect != null)
            {
                // Keys start at the current count and move past any key still in the dictionary.
                var id = _allEntities.Count;
                while (_allEntities.ContainsKey(id)) id++;
                _entityCentresSpatialMap.Add(rect, id);
                _allEntities.Add(id, entity);
            }
        }

        /// <summary>
        /// Adds a range of entities to be stored by the EntityOverlapResolver for future Cross Checking
        /// </summary>
        public virtual void AddEntityRange(IList<OverlappableEntityIdentifier> entities)
        {
            foreach (var overlapEntity in entities)
            {
                AddEntity(overlapEntity);
            }
        }

        /// <summary>
        /// Delete elements that are inside the Delete Volume
        /// </summary>
        /// <param name="deleteVolumeCentre"></param>
        /// <param name="deleteVolumeSize"></param>
        public virtual void RemoveEntities(Point3D deleteVolumeCentre, double deleteVolumeSize)
        {
            // Bound the query to Delete Volume
            var deleteZone = RTreeUtility.PointToRect(deleteVolumeCentre, deleteVolumeSize);

            // Give the query back the delete zone to see which points indices are inside
            var entityIds_toDelete = _entityCentresSpatialMap.Contains(deleteZone);
            // Each hit is removed from both the dictionary and the tree; the tree rect is rebuilt
            // from the stored centre and size so it matches the one inserted.
            for (var i = 0; i < entityIds_toDelete.Count; i++)
            {
                var delete_Id = entityIds_toDelete[i];
                var entityRemoved =
                    RTreeUtility.PointToRect(_allEntities[delete_Id].Centre, _allEntities[delete_Id].BoundingBoxSize);

                // Remove the entity that have been picked up in the deletion zone.
                _allEntities.Remove(delete_Id);
                _entityCentresSpatialMap.Delete(entityRemoved, delete_Id);
            }
        }

        /// <summary>
        /// Removes an entity with the given centre from RTree
        /// </summary>
        /// <param name="entityCentre"> Centre point location of the entity to remove</param>
        /// <param name="tol"> Tolerance</param>
        public void RemoveEntity(Point3D entityCentre, double tol = 0.000001)
        {
            // Remove a node in the tree
            var rect = RTreeUtility.PointToRect(entityCentre, tol);
            // Assumes at least one hit; only the first match is removed even if several boxes
            // cover the point.
            var node = _entityCentresSpatialMap.Intersects(rect);
            var storedRect = RTreeUtility.PointToRect(_allEntities[node[0]].Centre, _allEntities[node[0]].BoundingBoxSize);
            _entityCentresSpatialMap.Delete(storedRect, node[0]);
            _allEntities.Remove(node[0]);
        }

        public void ClearEntities()
        {
            // The tree is replaced rather than emptied, so callers holding the old tree keep its
            // contents.
            _entityCentresSpatialMap = new RTree<int>();
            _allEntities.Clear();
        }

        /// <summary>
        /// Detect overlaps in entities
        /// </summary>
        /// <param name="searchEntity"></param>
        /// <returns></returns>
        public List<OverlappableEntityIdentifier> FindOverlappingEntities(OverlappableEntityIdentifier searchEntity)
        {
            // Stays null when the tree returns null, so callers must check before iterating.
            List<OverlappableEntityIdentifier> overlaps = null;
            // Bound the query to the search entity's bounding box
            var rect = RTreeUtility.PointToRect(searchEntity.Centre, searchEntity.BoundingBoxSize);

            // Find the indices of entities intersecting the search box
            var entityIds_overlaps = _entityCentresSpatialMap.Intersects(rect);
            if (entityIds_overlaps != null)
            {
                overlaps = new List<OverlappableEntityIdentifier>(entityIds_overlaps.Count);
                foreach (var entity_id in entityIds_overlaps)
                {
                    overlaps.Add(_allEntities[entity_id]);
                }
            }

            return overlaps;
        }

        /// <summary>
        /// Gets entities which are spatial independent
        /// </summary>
        public List<OverlappableEntityIdentifier> GetReducedEntities()
        {
            var entitiesToReturn = new List<OverlappableEntityIdentifier>();
            foreach (var entity in _allEntities.Values)
            {
                // An entity already marked resolved was swallowed by an earlier representative and
                // is not returned.
                if (!entity.IsResolved)
                {
                    // The size is grown by 1e-6 so boxes that only touch, such as two of size 2
                    // centred 2 apart, still count as overlapping.
                    var safetyBox = new OverlappableEntityIdentifier(entity.Centre, entity.BoundingBoxSize + 0.000001,
                        entity.Owner);
                    var overlappedEntities = FindOverlappingEntities(safetyBox);
                    foreach (var overlappedEntity in overlappedEntities)
                    {
                        // This also marks the entity itself, since its own box always intersects
                        // the search box.
                        overlappedEntity.IsResolved = true;
                    }

                    // The first unresolved entity met in dictionary order becomes the
                    // representative of its cluster.
                    entitiesToReturn.Add(entity);
                }
            }

            return entitiesToReturn;
        }

        /// <summary>
        /// Detects overlaps between multiple entity bounding boxes, and designates entities in the Entity
        /// Overlap resolver as spatial independent and dependent in the Entity list
        /// </summary>
        public void ResolveEntityOverlaps()
        {
            // Resolved flags are never reset here, so a second call returns nothing until entities
            // are re-added.
            var spatiallyIndependentEntities = GetReducedEntities();
            foreach (var overlap in spatiallyIndependentEntities)
            {
                // Only representatives are cleared; overlapped owners keep whatever flag they
                // already had.
                overlap.Owner.IsGeometryOverlapping = false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Any object that is meant to be inserted into the entity overlap will have these details associated with it
    /// </summary>
    public class OverlappableEntityIdentifier
    {
        internal bool IsResolved; // To mark if overlapping items have ben found

        public Point3D Centre { get; private set; } // Centre of identifying Entity

        public double BoundingBoxSize { get; private set; } // Size of bounding box of entity

        public IOverlapResolvableNode Owner { get; private set; } // The Object

        public OverlappableEntityIdentifier(Point3D centre, double boundingBoxSize,
            IOverlapResolvableNode owner)
        {
            this.Centre = centre;
            this.BoundingBoxSize = boundingBoxSize;
            IsResolved = false;
            Owner = owner;
        }
    }
}
