/*
 * Pairs local coordinate frames with faces of a CAD model and looks frames up by mesh node.
 * Frames, EntityPieces and EntityPiecesREFIDs are kept aligned by index, and
 * GetDefinedCoordinatesForNodeID depends on that when it maps a node to a face position and then
 * to a frame. Frames are built either by grouping faces on a shared edge direction or by matching
 * each face's edges to a polyline. Faces with an unclear direction go to the ambiguous lists first
 * and are then re-oriented after the nearest certain frame. ClusterCoordinatesNode exposes a
 * cluster as a visualization node and bends its frame onto a given surface normal.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class CoordinateCluster
    {
        public const string FileLabel = "CoordinateClusterData";
        public List<DefinedCoordinates> Frames;
        public List<DefinedCoordinates> AmbiguousFrames;
        public List<EntityPiece> EntityPieces;
        public List< EntityPiece >AmbiguousEntityPieces;

        /// <summary>
        /// Pairs of (UID of the piece's view-independent node, RefID), in EntityPieces order. The
        /// constructor leaves it null; a build, an assignment or a read sets it.
        /// </summary>
        public List<(string, int)> EntityPiecesREFIDs;
        public string Name;
        public bool Average_Center_is_applicable;
        public Point3D centerPoint = new Point3D();
        /// <summary>
        /// Caches mesh node ID to Frames index. Only hits are stored, so a node that matches no
        /// face is searched again on every call.
        /// </summary>
        public Dictionary<int, int> nodeIDtoFrameIndex = new Dictionary<int, int>();

        public CoordinateCluster(int Size,string name)
        {
            Frames = new List<DefinedCoordinates>(Size);
            AmbiguousFrames = new List<DefinedCoordinates>(Size);
            EntityPieces = new List<EntityPiece>(Size);
            AmbiguousEntityPieces = new List<EntityPiece>(Size);

            Name = name;
        }
        /// <summary>
        /// Appends the given clusters in list order. It fails, leaving all five lists empty, when a
        /// REFID from an earlier cluster appears again or when a frame origin exactly equals one
        /// already gathered. This cluster's own earlier frames count in the origin check but are
        /// also cleared on failure. Each cluster is appended only after its checks, so a REFID
        /// repeated inside one cluster is not caught.
        /// </summary>
        public bool BuildFromMultipleClusters(List<CoordinateCluster> clusters) {
            EntityPiecesREFIDs = new List<(string, int)>();
            foreach(CoordinateCluster c in clusters) {
                foreach(var e in c.EntityPiecesREFIDs) {
                    if (EntityPiecesREFIDs.Contains(e)) {
                        Frames.Clear();
                        AmbiguousEntityPieces.Clear();
                        AmbiguousFrames.Clear();
                        EntityPieces.Clear();
                        EntityPiecesREFIDs.Clear();
                        return false;
                    }
                }
                foreach(var fr1 in c.Frames) {
                    foreach(var fr2 in Frames) {
                        if (areOriginsEqual(fr1.Origin_01, fr2.Origin_01)) {
                            Frames.Clear();
                            AmbiguousEntityPieces.Clear();
                            AmbiguousFrames.Clear();
                            EntityPieces.Clear();
                            EntityPiecesREFIDs.Clear();
                            return false;
                        }
                    }
                }
                Frames.AddRange(c.Frames);
                AmbiguousFrames.AddRange(c.AmbiguousFrames);
                EntityPieces.AddRange(c.EntityPieces);
                AmbiguousEntityPieces.AddRange(c.AmbiguousEntityPieces);
                EntityPiecesREFIDs.AddRange(c.EntityPiecesREFIDs);
            }
            
            return true;
        }
        /// <summary>
        /// Compares components exactly, with no tolerance: (1, 2, 3) and (1, 2, 3.0000001) are
        /// different origins.
        /// </summary>
        private bool areOriginsEqual(double[] o1, double[] o2) {
            return  1==1&&o1[0] == o2[0] && o1[1] == o2[1] && o1[2] == o2[2];
        }
        /// <summary>
        /// Appends the frames to Frames, but EntityPieces becomes the faces list itself rather than
        /// a copy, and the REFIDs are then rebuilt. When the counts differ, nothing changes.
        /// </summary>
        public void AssignFramesAndFacesExplicitly<FrameType>(List<EntityPiece> faces, List<FrameType>frames) where FrameType : DefinedCoordinates
        {
            if (faces.Count!=frames.Count)
            {
                return;
            }
            foreach(FrameType fr in frames)
            {
                Frames.Add(fr);
            }
            EntityPieces = faces;
            updateEntityPieceREFIDS();
        }
        /// <summary>
        /// Groups faces by edge direction and gives each face a frame: Y along the direction, Z
        /// along the face normal, X = Y × Z, origin at the face center. Groups are taken largest
        /// first, and a face keeps the frame from its first group. The result is that of
        /// dealWithAmbiguousComplex.
        /// </summary>
        public bool AssignEntitiesInGroups(IList<EntityPiece> faces,RS3Project project)
        {
            Dictionary<Vector3D, List<EntityPiece>> edgesToFaces = new Dictionary<Vector3D, List<EntityPiece>>();
            Mesh mesh;

            foreach (var p in faces)
            {
                mesh = Geometer.ConvertToMesh(p.Entity);

                foreach (var e in mesh.Edges)
                {
                    var p1 = mesh.Vertices[e.V1];
                    var p2 = mesh.Vertices[e.V2];
                    Vector3D v = new Vector3D(p1,p2);
                    v.Normalize();
                    bool found = false;
                    // Keys keep their sign, so an edge and its reverse are different keys.
                    // Matching goes through VectorIsEqual's rounding, and the scan does not stop
                    // at the first hit, so a direction close to several keys adds the face to
                    // each.
                    foreach (var vec in edgesToFaces.Keys)
                    {
                        if (VectorIsEqual(v,vec))
                        {
                            found = true;
                            if (!edgesToFaces[vec].Contains(p))
                            {
                                edgesToFaces[vec].Add(p);
                            }
                        }
                    }
                    if (!found)
                    {
                        edgesToFaces.Add(v, new List<EntityPiece> { p });
                    }
                }
            }
            var facesToFrames = new List<EntityPiece>();

            // The largest group is taken first, so after one pass this holds the size of the
            // largest group.
            int localBestCount = 0;
            while (!CollectionUtil.Empty(edgesToFaces))
            {
                int localMaxCount = 0;
                KeyValuePair<Vector3D, List<EntityPiece>> localMax = new KeyValuePair<Vector3D, List<EntityPiece>>();
                foreach (var kv in edgesToFaces)
                {
                    if (kv.Value.Count > localMaxCount)
                    {
                        localMax = kv;
                        localMaxCount = kv.Value.Count;
                        localBestCount = Math.Max(localBestCount, localMaxCount);
                    }
                }
                //if we do not find a new group of faces, we stop
                if (localMax.Key == null)
                {
                    break;
                }
                //we remove the gropuing vector so that no other vector will be caught accidentally
                edgesToFaces.Remove(localMax.Key);

                // Example: with a largest group of 5, a face repeated in a group of 4 (5 − 4 = 1)
                // becomes ambiguous. A repeat in a group of 3 (difference 2) keeps its first
                // frame.
                foreach (EntityPiece p in localMax.Value)
                {
                    if (!facesToFrames.Contains(p))
                    {
                        facesToFrames.Add(p);
                        DefinedCoordinates rotatedFrame = new DefinedCoordinates();
                        Vector3D faceNormal = p.GetNormal();
                        // Cross(d, n) × d = n when the unit edge d lies in the face. When it does
                        // not, setAxesDirectly replaces Z by X × Y.
                        rotatedFrame.setAxesDirectly(Vector3D.Cross(localMax.Key, faceNormal), localMax.Key, faceNormal);
                        rotatedFrame.SetTranslationVector(p.Center.X, p.Center.Y, p.Center.Z);
                        Frames.Add(rotatedFrame);
                        EntityPieces.Add(p);
                    }
                    else if((localBestCount - localMaxCount)<2)
                    {
                        // Moving the frame out keeps Frames and EntityPieces aligned by index; a
                        // face seen a third time is not in EntityPieces and is skipped, so
                        // AmbiguousEntityPieces stays paired with AmbiguousFrames.
                        if (EntityPieces.Contains(p))
                        {
                            var index = EntityPieces.IndexOf(p);
                            AmbiguousFrames.Add(Frames[index]);
                            Frames.RemoveAt(index);
                            EntityPieces.Remove(p);
                            AmbiguousEntityPieces.Add(p);
                        }
                    }
                }
            }
            return dealWithAmbiguousComplex();
        }
        /// <summary>
        /// For each face, picks the mesh edge most nearly parallel, ignoring sign, to any polyline
        /// segment, and builds a frame with Y along it, Z along the face normal and origin at the
        /// face center. Weak or distant matches become ambiguous and are then re-oriented by
        /// dealWithAmbiguous. The method returns true.
        /// </summary>
        public bool AssignEntitiesUsingPolyline(List<EntityPiece> faces, PrimitiveGeomNode polyline)
        {
            // EntityPieces is filled alongside Frames and ambiguous faces alongside AmbiguousFrames,
            // so the index pairing with Frames is kept here.
            EntityPieces = new List<EntityPiece>(faces.Count);
            var vertices = polyline.Entity.Vertices;
            List<Vector3D> polylineVectors = new List<Vector3D>();
            // n vertices give n − 1 unit directions, and segment i runs from vertex i to i + 1;
            // the distance lookups below rely on that indexing.
            for (var i = 0; i < vertices.Length - 1; i++)
            {
                Vector3D v1 = new Vector3D(vertices[i], vertices[i + 1]);
                v1.Normalize();
                polylineVectors.Add(v1);
            }
            int ambiguousCount = 0;
            foreach (var p in faces)
            {
                var mesh = Geometer.ConvertToMesh(p.Entity);
                // Starting at 0 means an edge at right angles to every segment never wins, so the
                // first edge is kept as a fallback and the face becomes ambiguous.
                double localMaxdot=0;
                Vector3D localMaxVector = null;
                double localMaxOutterDistance=double.MaxValue;
                double localMaxInnerDistance=double.MaxValue;

                foreach (var edge in mesh.Edges)
                {
                    var p1 = mesh.Vertices[edge.V1];
                    var p2 = mesh.Vertices[edge.V2];
                    Vector3D v = new Vector3D(p1, p2);
                    v.Normalize();
                    if (localMaxVector == null)
                    {
                        localMaxVector = v;
                    }
                    int index = 0;
                    foreach (Vector3D pVect in polylineVectors)
                    {
                        // For unit vectors, |dot| is |cos| of the angle between them. Only a
                        // strictly larger value wins, so on a tie the earlier edge and segment are
                        // kept.
                        double dot = Math.Abs(Vector3D.Dot(pVect, v));
                        if (dot > localMaxdot)
                        {
                            localMaxVector = v;
                            localMaxdot = dot;
                            localMaxInnerDistance = Math.Min(Point3D.Distance(p.Center, vertices[index]), Point3D.Distance(p.Center, vertices[index + 1]));
                        }
                        // The outer distance is the face center's distance to the nearest polyline
                        // vertex. It does not depend on the edge, so recomputing it per edge gives
                        // the same minimum. The inner distance is measured only to the ends of the
                        // best segment.
                        localMaxOutterDistance=Math.Min(localMaxOutterDistance,Point3D.Distance(p.Center, vertices[index]));
                        localMaxOutterDistance=Math.Min(localMaxOutterDistance,Point3D.Distance(p.Center, vertices[index+1]));
                        index++;
                    }
                }
                var rotatedFrame = new DefinedCoordinates();
                var faceNormal = p.GetNormal();
                rotatedFrame.setAxesDirectly(Vector3D.Cross(localMaxVector, faceNormal), localMaxVector, faceNormal);
                rotatedFrame.SetTranslationVector(p.Center.X, p.Center.Y, p.Center.Z);
                //if it is not perpendicular or it is not the closest vector to the face, the coordinates becomes ambiguous and will be dealt with later
                if (localMaxdot < 0.9|| localMaxInnerDistance>localMaxOutterDistance)
                {
                    // Example: a best |cos| of 0.85, about 32° off, is ambiguous. A face whose
                    // best segment's nearer end is 40 away, while some other vertex is 10 away, is
                    // ambiguous as well.
                    ambiguousCount++;
                    AmbiguousFrames.Add(rotatedFrame);
                    AmbiguousEntityPieces.Add(p);
                }
                else
                {
                    Frames.Add(rotatedFrame);
                    EntityPieces.Add(p);
                }
            }
            //update ID's if we have assigned frames
            dealWithAmbiguous();
            updateEntityPieceREFIDS();
            return true;
        }
        /// <summary>
        /// Gives each ambiguous frame the Y axis of the certain frame with the nearest origin,
        /// keeps its own Z and sets X = Y × Z, then moves it and its paired face to the certain
        /// lists. Frames resolved earlier in the loop count as certain for later ones. If Frames is
        /// empty, nothing is nearest, and the ambiguous frame and its face are lost when the lists
        /// are cleared.
        /// </summary>
        private void dealWithAmbiguous()
        {
            int ambigIndex = 0;
            foreach (DefinedCoordinates ambigFrame in AmbiguousFrames)
            {
                var minDistance = double.MaxValue;
                var point = new Point3D(ambigFrame.Origin_01);
                DefinedCoordinates closest = null;
                foreach (DefinedCoordinates certainFrame in Frames)
                {
                    var point2 = new Point3D(certainFrame.Origin_01);
                    var temp = minDistance;
                    minDistance=Math.Min(minDistance, point2.DistanceTo(point));

                    if (minDistance < temp)
                    {
                        closest = certainFrame;
                    }
                }
                if(closest!=null)
                {
                    var x_closest = new Vector3D(closest.Y_Axis_01);
                    var z_ambig = new Vector3D(ambigFrame.Z_Axis_01);
                    // When the borrowed Y is not perpendicular to this face's normal,
                    // setAxesDirectly replaces Z with X × Y, so Z stops being the face normal.
                    ambigFrame.setAxesDirectly(Vector3D.Cross(x_closest,z_ambig), x_closest, z_ambig);
                    Frames.Add(ambigFrame);
                    EntityPieces.Add(AmbiguousEntityPieces[ambigIndex]);
                }
                ambigIndex++;
            }
            AmbiguousFrames.Clear();
            AmbiguousEntityPieces.Clear();
            updateEntityPieceREFIDS();
        }
        /// <summary>
        /// Resolves only when ambiguous frames are fewer than certain ones. Example: 2 against 5
        /// gives true. 5 against 5 gives false, leaves the ambiguous lists filled and does not
        /// rebuild the REFIDs.
        /// </summary>
        private bool dealWithAmbiguousComplex()
        {
            if(AmbiguousFrames.Count<Frames.Count)
            {
                dealWithAmbiguous();
                updateEntityPieceREFIDS();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rounds each component to 2 decimals, with Math.Round's default half-to-even, so the
        /// tolerance is uneven. 0.701 and 0.704 both round to 0.70 and match. 0.704 and 0.706 round
        /// to 0.70 and 0.71 and do not.
        /// </summary>
        public bool VectorIsEqual(Vector3D v1,Vector3D v2)
        {
            var x = Math.Round(v1.X, 2) == Math.Round(v2.X, 2);
            var y = Math.Round(v1.Y, 2) == Math.Round(v2.Y, 2);
            var z = Math.Round(v1.Z, 2) == Math.Round(v2.Z, 2);
            return x && y && z;
        }
        public List<Entity> GetEntities()
        {
            var entities = new List<Entity>(EntityPieces.Count);
            foreach(EntityPiece p in EntityPieces)
            {
                entities.Add(p.Entity);
            }
            return entities;
        }

        /// <summary>
        /// Checks the cache first. Otherwise it scans the REFIDs in order and searches each one's
        /// node lists for meshNodeID − 1, so those lists hold IDs one below meshNodeID. The
        /// position of the first matching REFID is used as the Frames index. The result is null on
        /// a miss, with a null dictionary and no cached entry, or when the index is past Frames.
        /// </summary>
        public DefinedCoordinates GetDefinedCoordinatesForNodeID(int meshNodeID, IReadOnlyDictionary<(string, int), List<List<int>> > faceIDToFaceNodeIDs) {
            DefinedCoordinates defCoord = null;

            int clusterEntityPieceIndex=-1;
            if (nodeIDtoFrameIndex.TryGetValue(meshNodeID, out int cachedIndex)) {
                clusterEntityPieceIndex = cachedIndex;
            }
            else if (faceIDToFaceNodeIDs != null) {
                //If node ID hasn't been computed yet, compute all node IDs
                int testCEPIndex = 0;
                bool cont = false;

                foreach ((string, int) clusterEP_REFID in EntityPiecesREFIDs) {
                    List<List<int>> fNodes;
                    if (faceIDToFaceNodeIDs.TryGetValue(clusterEP_REFID, out fNodes)) {
                        //Individual Face
                        foreach (List<int> faceI in fNodes) {
                            if (faceI.Contains(meshNodeID - 1)) {
                                clusterEntityPieceIndex = testCEPIndex;
                                nodeIDtoFrameIndex.Add(meshNodeID, clusterEntityPieceIndex);
                                cont = true;
                                break;
                            }
                        }
                    }
                    if (cont) break;

                    ++testCEPIndex;
                }
            }

            if (0 <= clusterEntityPieceIndex && clusterEntityPieceIndex < Frames.Count) {
                defCoord = Frames[clusterEntityPieceIndex];
            }
            return defCoord;
        }

        /// <summary>
        /// Writes the frame count, each frame, then the REFID count and pairs. EntityPieces is not
        /// written, and FromSerialObject must read in this same order.
        /// </summary>
        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(Frames.Count);
            foreach (DefinedCoordinates fr in Frames)
            {
                fr.ToSerialObject(shObject, shDoc);
            }

            shObject.Write(EntityPiecesREFIDs.Count);
            foreach (var p in EntityPiecesREFIDs)
            {
                shObject.Write(p.Item1);
                shObject.Write(p.Item2);
            }
            return shObject;
        }
        /// <summary>
        /// Appends the read frames to any already in Frames and replaces the REFIDs, but leaves
        /// EntityPieces untouched.
        /// </summary>
        public void FromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            int count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                DefinedCoordinates fr = new DefinedCoordinates();
                fr.FromSerialObject(shObject, shDoc);
                Frames.Add(fr);
            }
            
            count = shObject.ReadInt32();
            EntityPiecesREFIDs = new List<(string, int)>();
            for (int i = 0; i < count; i++) {
                EntityPiecesREFIDs.Add((shObject.ReadString(), shObject.ReadInt32()));
            }
        }
        /// <summary>
        /// Rebuilds the REFIDs from EntityPieces in order, so index i names the same face in both
        /// lists. Call it after any change to EntityPieces.
        /// </summary>
        public void updateEntityPieceREFIDS()
        {
            EntityPiecesREFIDs = new List<(string, int)>(EntityPieces.Count);
            foreach (var ep in EntityPieces)
            {
                EntityPiecesREFIDs.Add((ep.ViewIndependentNode.UID, ep.RefID));
            }
        }
    }
    public class ClusterCoordinatesNode : VisualizationNode, ICoordinateFrameSource
    {
        public CoordinateCluster Cluster;
        public ClusterCoordinatesNode(string uid, CoordinateCluster cluster, CAD3DGraph graph) : base(uid, cluster.Name, cluster.GetEntities(),null, graph)
        {
            FileLabel = "ClusterCoordinatesNode";
            Cluster = cluster;
        }
        /// <summary>
        /// The result keeps the cluster frame's Y axis and takes surfaceNormal as Z, flipped to the
        /// side of the cluster Z. X is Y × Z, flipped to the side of the cluster X. An exactly
        /// perpendicular normal or X falls back to the cluster axis. No translation is set, so the
        /// origin is (0, 0, 0), and null means no frame was found.
        /// </summary>
        public DefinedCoordinates getFrameForNodeID(int meshNodeID, IReadOnlyDictionary<(string, int), List<List<int>> > faceIDToFaceNodeIDs, Vector3D surfaceNormal) {

            DefinedCoordinates returnCoords = null;
            DefinedCoordinates closestCoords = null;

            if (Cluster!=null) {
                closestCoords = Cluster.GetDefinedCoordinatesForNodeID(meshNodeID, faceIDToFaceNodeIDs);
            }
            if(closestCoords!=null){
                Vector3D Z = new Vector3D(closestCoords.X_Axis_01);
                Vector3D Y = new Vector3D(closestCoords.Y_Axis_01);
                Vector3D X = new Vector3D(closestCoords.Z_Axis_01);

                Vector3D newZ = Y;
                Vector3D newX = surfaceNormal;

                int sign = Math.Sign(Vector3D.Dot(newX, X));
                if (sign == 0) {
                    newX = X;
                }
                else {
                    newX = sign * newX;
                }

                Vector3D newY = Vector3D.Cross(newZ, newX);

                sign = Math.Sign(Vector3D.Dot(newY, Z));
                if (sign == 0) {
                    newY = Z;
                }
                else {
                    newY = sign * newY;
                }

                returnCoords = new DefinedCoordinates();
                returnCoords.setAxesDirectly(newY,newZ,newX);
            }
            return returnCoords;
        }
        string ICoordinateFrameSource.Name => Name;
    }
}
