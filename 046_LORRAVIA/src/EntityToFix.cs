using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Deswik.Duf;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    /// <summary>
    /// Holds both the original and all the preliminary fix versions for an entity. After all the fixes are done, and the
    /// fixed entities saved out to disk, the original entities (and their triangle colors) are saved out to disk too.
    /// The rationale behind this includes the selection of the best fix; a human being can then decide which fix is
    /// is the best one if they want to.
    /// </summary>
    public class EntityToFix
    {
        public const String OriginalGoemetryKey = "OriginalGeometry";
        public const String OriginalDiameterKey = "OriginalDiameter";
        public const String CurrentGoemetryKey = "CurrentGeometry";
        public const String CurrentVerticesToTrianglesMapKey = "CurrentVerticesToTrianglesMap";
        public const String ENTITY_TO_FIX_VERSION_LABEL = "ENTITY_TO_FIX_VERSION";
        public const Double  ENTITY_TO_FIX_VERSION = 1;

        /// <summary>
        /// With a null geometry neither key is set, so the original and current getters return
        /// null.
        /// </summary>
        public EntityToFix(devDept.Eyeshot.Entities.Entity originalGeometry, String role)
        {
            // Cache of values derived at run time, keyed by the constants above; only the fields
            // handled in toSerialObject are persisted.
            TransientBuffer = new Dictionary<String, Object>();
            if (originalGeometry != null)
            {
                TransientBuffer.Add(OriginalGoemetryKey, originalGeometry);
                TransientBuffer.Add(CurrentGoemetryKey, originalGeometry);
            }
            Role = role;
        }

        public Dictionary<String, Object> TransientBuffer { get; private set; }

        public devDept.Eyeshot.Entities.Entity getOriginalGeometry()
        {
            devDept.Eyeshot.Entities.Entity retVal = null;
            if (TransientBuffer.TryGetValue(OriginalGoemetryKey, out var retValUncast))
            {
                retVal = (devDept.Eyeshot.Entities.Entity)retValUncast;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only for a valid diameter. The first computed result, even NaN, is cached,
        /// so a mesh is measured at most once.
        /// </summary>
        public bool getOriginalDiameter(out Double diameter)
        {
            bool retVal = false;
            diameter = Double.NaN;
            if (TransientBuffer.TryGetValue(OriginalDiameterKey, out var diameterUncast))
            {
                diameter = (Double)diameterUncast;
                retVal = ApproximateExcavationDiameter.getIsValidDiameter(diameter);
            }
            else
            {
                devDept.Eyeshot.Entities.Mesh mesh = getOriginalGeometry() as devDept.Eyeshot.Entities.Mesh;
                if (mesh != null)
                { 
                    ApproximateExcavationDiameter approximateDiameter = new ApproximateExcavationDiameter(mesh.Vertices, mesh.Triangles, true);
                    if (approximateDiameter.getIsValidDiameter())
                    {
                        diameter = approximateDiameter.getApproximateDiameter();
                        retVal = true;
                    }
                    // Cached even when invalid, so later calls fall into the first branch and
                    // recheck validity instead of measuring again.
                    TransientBuffer.Add(OriginalDiameterKey, diameter);
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Call after FixedEntity changes: current geometry falls back to the original and the
        /// vertex map is dropped, because it was built from the old mesh.
        /// </summary>
        public void updateCurrentGeometry()
        {
            if (this.FixedEntity == null)
            {
                if (TransientBuffer.TryGetValue(OriginalGoemetryKey, out var origUncast))
                {
                    TransientBuffer[CurrentGoemetryKey] = origUncast;
                }
            }
            else
            {
                TransientBuffer[CurrentGoemetryKey] = this.FixedEntity;
            }
            TransientBuffer.Remove(CurrentVerticesToTrianglesMapKey);
        }

        public devDept.Eyeshot.Entities.Entity getCurrentGeometry()
        {
            devDept.Eyeshot.Entities.Entity retVal = null;
            if (TransientBuffer.TryGetValue(CurrentGoemetryKey, out var retValUncast))
            {
                retVal =  (devDept.Eyeshot.Entities.Entity)retValUncast;
            }
            return retVal;
        }

        /// <summary>
        /// Maps each vertex index to the triangles that use it, built lazily and cached. For
        /// example, triangles 0=(1,2,3) and 1=(3,4,1) give 1→{0,1}, 3→{0,1}, 2→{0}, 4→{1}. Returns
        /// null when the current geometry is not a Mesh.
        /// </summary>
        public Dictionary<int, HashSet<int>> getCurrentVerticesToTrianglesMap()
        {
            Dictionary<int, HashSet<int>> retVal = null;
            if (TransientBuffer.TryGetValue(CurrentVerticesToTrianglesMapKey, out var retValUncast))
            {
                retVal = (Dictionary<int, HashSet<int>>)retValUncast;
            }
            else
            {
                devDept.Eyeshot.Entities.Mesh mesh = getCurrentGeometry() as devDept.Eyeshot.Entities.Mesh;
                if (mesh != null)
                {
                    retVal = new Dictionary<int, HashSet<int>>();
                    for (int i = 0; i < mesh.Triangles.Length; i++)
                    {
                        int[] vertIndices = new int[] { mesh.Triangles[i].V1, mesh.Triangles[i].V2, mesh.Triangles[i].V3 };
                        foreach (int vertIndex in vertIndices)
                        {
                            if (!retVal.TryGetValue(vertIndex, out HashSet<int> tmp))
                            {
                                tmp = new HashSet<int>();
                                retVal.Add(vertIndex, tmp);
                            }
                            // A triangle that repeats a vertex is added once, because the value is
                            // a set.
                            tmp.Add(i);
                        }
                    }
                    TransientBuffer.Add(CurrentVerticesToTrianglesMapKey, retVal);
                }
            }
            return retVal;
        }

        public String ID { get; set; }

        /// <summary>
        /// Either Geology, Excavation, or Workspace
        /// </summary>
        public String Role { get; set; }
        public String Name { get; set; }

        public List<HashSet<ItemToFix>> ItemsToFix { get; set; }
        public devDept.Eyeshot.Entities.Entity FixedEntity { get; set; }

        /// <summary>
        /// For recording id numbers created by Gocad when it creates a new mesh object after fixing.
        /// </summary>
        public String FixedID { get; set; }

        /// <summary>
        /// Checks the FixedID string to see if its been set, or not.
        /// </summary>
        public bool hasValidFixedID()
        {
            // A FixedID equal to ID counts as not set, because it would still name the unfixed
            // object.
            return ((FixedID != null) && (FixedID != ID));
        }

        /// <summary>
        /// For recording Gocad object property names created when it creates a new mesh object after fixing.
        /// </summary>
        public String FixedName { get; set; }

        /// <summary>
        /// This function takes an existing partitioning on a HashSet (represented as a new HashSet<HashSet<ElementType>>),
        /// and sees if any of the sets can be merged together using grouping methods provided. If several sets appear to be
        /// disjoint, but share elements that are being used in the grouping methods, or they are supposed to be connected
        /// to other sets, this function checks whether the original set can be reduced with no loss of data (exactly the same)
        /// and it then does it.
        /// </summary>
        /// <typeparam name="ElementType"></typeparam>
        /// <param name="set"></param>
        public static void collapseAdjacentSets<ElementType>(ref HashSet<HashSet<ElementType>> sets, Func<ElementType, HashSet<int>> getVerticesForElement)
        {
            // Set indices below refer to positions in this snapshot, because the sets are cleared
            // before they are rebuilt.
            HashSet<ElementType>[] setArray = sets.ToArray();
            KeyedList<int, int> vertexToSets = new KeyedList<int, int>();
            for (int i = 0; i < setArray.Length; i++)
            {
                foreach (ElementType element in setArray[i])
                {
                    HashSet<int> vertices = getVerticesForElement(element);
                    if (vertices != null)
                    {
                        foreach (int vert in vertices)
                        {
                            vertexToSets.Add(vert, i);
                        }
                    }
                }
            }

            // Every pair of sets that share a vertex becomes a graph edge. A vertex in k sets adds
            // k(k-1)/2 edges; sets {a,b} and {b,c} sharing vertex 7 give edge (0,1).
            List<(int, int)> disjointSetsEdges = new List<(int, int)>();
            foreach (List<int> connected_sets in vertexToSets.Values)
            {
                for (int i = 0; i < connected_sets.Count; i++)
                {
                    for (int j = i + 1; j < connected_sets.Count; j++)
                    {
                        disjointSetsEdges.Add((connected_sets[i], connected_sets[j]));
                    }
                }
            }
            // Every set is a node, so a set whose elements report no vertices stays a group of its
            // own when the sets are rebuilt.
            if (!GraphAlgo.FindDisjoint(Enumerable.Range(0, setArray.Length), disjointSetsEdges, out List<List<int>> elementSetsSplitByDisjointnessCriteria))
            {
                // There were no disjoint sets found, just return.
                return;
            }
            // Each connected group of sets becomes one merged set; elements that appear in several
            // sets are kept once.
            sets.Clear();
            foreach (var setIndices in elementSetsSplitByDisjointnessCriteria)
            {
                List<ElementType> mergedConnectedSets = new List<ElementType>();
                foreach (int setIndex in setIndices)
                {
                    mergedConnectedSets.AddRange(setArray[setIndex]);
                }
                sets.Add(mergedConnectedSets.ToHashSet());
            }
        }
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Role was only written from version 1 on; older data goes straight from ID to Name
            // and leaves Role as set by the caller.
            double version = shDoc.getVersionMetadata(ENTITY_TO_FIX_VERSION_LABEL);
            ID = shObject.ReadString();
            
            if (ENTITY_TO_FIX_VERSION <= version)
            {
                Role = shObject.ReadString();
            }

            Name = shObject.ReadString();
            // Reading mirrors toSerialObject: a count of groups, then for each group a count and
            // its items.
            int outerCount = shObject.ReadInt32();
            ItemsToFix = new List<HashSet<ItemToFix>>(outerCount);
            for (int i = 0; i < outerCount; i++)
            {
                int innerCount = shObject.ReadInt32();
                HashSet<ItemToFix> set = new HashSet<ItemToFix>();
                for (int j = 0; j < innerCount; j++)
                {
                    ItemToFix itemToFix = new ItemToFix();
                    itemToFix.fromSerialObject(shObject, shDoc);
                    set.Add(itemToFix);
                }
                ItemsToFix.Add(set);
            }
            string meshIsNullIndicator = shObject.ReadString();
            if (meshIsNullIndicator == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                FixedEntity = null;
            }
            else
            {
                // Only the first entity is kept; the writer stores exactly one.
                EyeshotBinReader geometryReader = new EyeshotBinReader(shDoc, shObject);
                devDept.Eyeshot.Entities.Entity[] elements = geometryReader.LoadElements();
                FixedEntity = elements[0];
            }
            FixedID = shObject.ReadString();
            if (FixedID == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                FixedID = null;
            }
            FixedName = shObject.ReadString();
            if (FixedName == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                FixedName = null;
            }
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, ICAD3DProject cadProj)
        {
            // The version is recorded in the document so that fromSerialObject knows whether a
            // Role field follows.
            shDoc.addVersionMetadata(ENTITY_TO_FIX_VERSION_LABEL, ENTITY_TO_FIX_VERSION, "F3");
            // ID and Name are written without the null sentinel, unlike the later fields.
            shObject.Write(ID);
            // A null Role is saved as "Geology", so reading it back gives that value rather than
            // null.
            shObject.Write(this.role());
            shObject.Write(Name);
            // A null list is saved as zero groups and comes back as an empty list, not null.
            shObject.Write((ItemsToFix != null) ? ItemsToFix.Count : 0);
            if (ItemsToFix != null)
            {
                foreach (var set in ItemsToFix)
                {
                    shObject.Write(set.Count);
                    foreach (var itemToFix in set)
                    {
                        itemToFix.toSerialObject(shObject, shDoc, cadProj);
                    }
                }
            }
            if (FixedEntity == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write("FixedEntity");
                EyeshotBinWriter geometryWriter = new EyeshotBinWriter(shDoc, shObject, cadProj);
                geometryWriter.WriteElements(new Entity[] { FixedEntity });
            }
            if (FixedID == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(FixedID);
            }
            if (FixedName == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                shObject.Write(FixedName);
            }
            return shObject;
        }

        private string role()
        {
            if (Role != null)
            {
                return Role;
            }
            else
            {
                return "Geology";
            }
        }
    }
}
