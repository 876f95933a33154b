using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

using devDept.Geometry;
using devDept.Eyeshot.Entities;


namespace LORRAVIA
{
    /// <summary>
    /// Terrain model built from measured points whose W component carries the map value; the
    /// displayed entity keeps only triangles touching the filter range [FilterMinMapValue,
    /// FilterMaxMapValue].
    /// </summary>
    public class DigitalTerrainModelNode : PrimitiveGeomNode,          
        ISpecialPrimitiveGeomNode
    {
        #region DTM Attributes
        public Point4D[] UnfilteredLocationsAndValues { get; private set; }

        public double FilterMinMapValue { get; private set; }
        public double FilterMaxMapValue { get; private set; }
        /// <summary>
        /// title / filename the map data was extracted from
        /// </summary>
        public string FileTitle { get; set; }
        /// <summary>
        /// type / category of map e.g. topo
        /// </summary>
        public string MapType { get; set; }
        /// <summary>
        /// start date the map is valid
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// end date the map is valid
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Passing double.MinValue and double.MaxValue as bounds makes the main constructor replace
        /// them with the data's own min and max W, so the whole range is kept.
        /// </summary>
        public DigitalTerrainModelNode(string uid, string name, CAD3DGraph graph,
            Point4D[] unfilteredRadarMapLocationValue, string fileTitle, string mapType, DateTime? startDate, DateTime? endDate) :
        this(uid, name, graph, unfilteredRadarMapLocationValue, 
            double.MinValue, double.MaxValue, fileTitle, mapType, startDate, endDate)
        {
        }

        /// <summary>
        /// The entity is built here from the unfiltered points; it is null when triangulation
        /// fails, such as with too few points.
        /// </summary>
        public DigitalTerrainModelNode(string uid, string name, CAD3DGraph graph,
            Point4D[] unfilteredRadarMapLocationValue, double filteredMin, double filteredMax, string fileTitle, string mapType, DateTime? startDate, DateTime? endDate)
            : this(uid, name, graph, unfilteredRadarMapLocationValue,
            getEntityForDataValuesWithFilter(unfilteredRadarMapLocationValue, null, null, filteredMin, filteredMax), 
            filteredMin, filteredMax, fileTitle, mapType, startDate, endDate)
        { }

        public string Unit { get; set; } = "";

        public DigitalTerrainModelNode(string uid, string name, CAD3DGraph graph,
            Point4D[] unfilteredRadarMapLocationValue, Entity originalEntity, double filteredMin, double filteredMax, string fileTitle, string mapType, DateTime? startDate, DateTime? endDate) :
            base(uid, name, originalEntity, null, graph)
        {
            this.UnfilteredLocationsAndValues = unfilteredRadarMapLocationValue;

            this.FileTitle = fileTitle;
            this.MapType = mapType;
            this.StartDate = startDate;
            this.EndDate = endDate;

            // Only finite bounds strictly inside the double range are kept; the extremes act as
            // "no filter" and are replaced by the data's min or max W.
            if(double.MinValue < filteredMin && filteredMin < double.MaxValue)
            {
                this.FilterMinMapValue = filteredMin;
            }
            else
            {
                this.useDefaultMinMapValue();
            }

            if (double.MinValue < filteredMax && filteredMax < double.MaxValue)
            {
                this.FilterMaxMapValue = filteredMax;
            }
            else
            {
                this.useDefaultMaxMapValue();
            }

            // FileLabel is set last so that it wins over any value the base constructor assigned.
            FileLabel = "DigitalTerrainModelNode";
        }

        /// <summary>
        /// Position of a vertex within an IndexTriangle; the cast (TriangleVertex)i relies on
        /// V1..V3 being 0..2.
        /// </summary>
        public enum TriangleVertex
        {
            V1 = 0, V2, V3
        };

        private Point4D[] _filteredLocationsAndValues;
        private const int VERTEX_COMPONENT_SIZE = 3;

        /// <summary>
        /// Built lazily on first read and cached; the filter bounds have private setters and are
        /// only assigned in the constructor, so the cache stays valid.
        /// </summary>
        private Point4D[] FilteredLocationsAndValues
        {
            get
            {
                if (_filteredLocationsAndValues == null)
                {
                    // create a Mesh from the point data
                    Mesh entityForDataValues = getEntityForDataValues(this.UnfilteredLocationsAndValues, null);

                    if (entityForDataValues != null && this.UnfilteredLocationsAndValues.Length == entityForDataValues.Vertices.Length)
                    {
                        // index the vertex positions list by their indexes in the triangle
                        // in case of vertices shared by more than one triangle, the index must below to the vertex on the triangle with smaller index 
                        Dictionary<int, List<Tuple<TriangleVertex, int>>> verticesOnFilteredTriangles;
                        // index of every triangles which contains a vertex inside range
                        List<IndexTriangle> filteredTriangles;
                        getVerticesOnFilteredTriangles(this.UnfilteredLocationsAndValues, entityForDataValues,
                            FilterMinMapValue, FilterMaxMapValue, out verticesOnFilteredTriangles, out filteredTriangles);

                        // Holds every vertex of every triangle that has at least one vertex in
                        // range, so some points outside the range are kept to close the triangles.
                        _filteredLocationsAndValues = new Point4D[verticesOnFilteredTriangles.Count];
                        { // build array
                            int count = 0;
                            foreach (var pair in verticesOnFilteredTriangles)
                            {
                                // Copied so callers cannot change the unfiltered array through
                                // this cache; entries follow the dictionary's enumeration order.
                                _filteredLocationsAndValues[count] = new Point4D(UnfilteredLocationsAndValues[pair.Key].X, UnfilteredLocationsAndValues[pair.Key].Y, UnfilteredLocationsAndValues[pair.Key].Z, UnfilteredLocationsAndValues[pair.Key].W);
                                ++count;
                            }
                        }
                    }
                    else
                    {
                        // no triangles with one vertex per data point were produced - fall back onto the old method of checking filtering each vertex
                        _filteredLocationsAndValues = UnfilteredLocationsAndValues.Where(p => FilterMinMapValue <= p.W && p.W <= FilterMaxMapValue).ToArray();
                    }
                }
                return _filteredLocationsAndValues;
            }
        }

        private void useDefaultMinMapValue()
        {
            // With no points the min becomes double.MaxValue and the max double.MinValue, so min >
            // max and no point passes the filter.
            FilterMinMapValue = UnfilteredLocationsAndValues.Count() > 0 ? UnfilteredLocationsAndValues.Min(p => p.W) : double.MaxValue;
        }

        private void useDefaultMaxMapValue()
        {
            FilterMaxMapValue = UnfilteredLocationsAndValues.Count() > 0 ? UnfilteredLocationsAndValues.Max(p => p.W) : double.MinValue;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored points.
        /// </summary>
        public Point4D[] getUnfilteredLocationsAndValues()
        {
            return this.UnfilteredLocationsAndValues.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
        }
        public Point4D[] getFilteredLocationsAndValues()
        {
            return this.FilteredLocationsAndValues.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
        }
        /// <summary>
        /// Unlike the getters above this is a lazy query over the cached array, not a copy.
        /// </summary>
        public IEnumerable<double> getFilteredValues()
        {
            return this.FilteredLocationsAndValues.Select(p => p.W);
        }
        #endregion

        /// <summary>
        /// Create a filtered Mesh from the value PointCloud if possible
        /// </summary>
        /// <param name="unfilteredDataValues">all data values</param>
        /// <param name="globalOffset">instead of getting global points then use this value to translate triangulated mesh </param>
        /// <param name="unfilteredEntity">the triangulated mesh of all data values, created if null</param>
        /// <param name="filteredMin">the min value to keep</param>
        /// <param name="filteredMax">the max value to keep</param>
        /// <returns>the filtered mesh, or null if no mesh could be built</returns>
        public static Mesh getEntityForDataValuesWithFilter(IList<Point4D> unfilteredDataValues, Vector3D globalOffset, Entity unfilteredEntity, double filteredMin, double filteredMax)
        {
            Mesh filteredMesh = null;

            if (unfilteredEntity == null)
            {
                unfilteredEntity = getEntityForDataValues(unfilteredDataValues, null);
            }

            Mesh unfilteredMesh = unfilteredEntity as Mesh;
            // The W values are read by vertex index, so the mesh must have exactly one vertex per
            // data point; otherwise null is returned.
            if (unfilteredMesh != null && unfilteredDataValues.Count == unfilteredMesh.Vertices.Length)
            {
                Dictionary<int, List<Tuple<TriangleVertex, int>>> verticesOnFilteredTriangles;
                // index of every triangles which contains a vertex inside range
                List<IndexTriangle> filteredTriangles;
                getVerticesOnFilteredTriangles(unfilteredDataValues, unfilteredMesh, filteredMin, filteredMax, out verticesOnFilteredTriangles, out filteredTriangles);

                // Each kept vertex gets a new index equal to its position in this list; every
                // triangle corner recorded for it is then set to that index.
                List<Point3D> filteredVertices = new List<Point3D>(verticesOnFilteredTriangles.Count);

                // build reduced vertex list and update indexes in triangles
                foreach (var pair in verticesOnFilteredTriangles)
                {
                    // add the vertices in the same index order as before we know that the last added was culled so index = Count
                    Point4D p4 = new Point4D(unfilteredDataValues[pair.Key].X, unfilteredDataValues[pair.Key].Y, unfilteredDataValues[pair.Key].Z, unfilteredDataValues[pair.Key].W);
                    // For example, if kept vertices 4, 9 and 12 are met first, they become 0, 1
                    // and 2, and each triangle that used 9 now uses 1.
                    int first_of_new_index = filteredVertices.Count;
                    // adding point
                    filteredVertices.Add(p4);
                    foreach (var pair2 in pair.Value)
                    {
                        switch (pair2.Item1)
                        {
                            case TriangleVertex.V1:
                                filteredTriangles[pair2.Item2].V1 = first_of_new_index;
                                break;
                            case TriangleVertex.V2:
                                filteredTriangles[pair2.Item2].V2 = first_of_new_index;
                                break;
                            case TriangleVertex.V3:
                                filteredTriangles[pair2.Item2].V3 = first_of_new_index;
                                break;
                        }
                    }
                }
                // build the filtered mesh
                filteredMesh = new Mesh(filteredVertices.Count, filteredTriangles.Count, Mesh.natureType.Smooth);
                // Every triangle's corners were rewritten above, because each corner's vertex is
                // in the dictionary, so all indices fall inside filteredVertices.
                filteredMesh.Vertices = filteredVertices.ToArray();
                filteredMesh.Triangles = filteredTriangles.ToArray();

                if (globalOffset != null)
                {
                    filteredMesh.Translate(-1 * globalOffset);
                }

                // Regen is needed after vertices and triangles are replaced, before the mesh is
                // drawn or its bounds are read.
                filteredMesh.Regen(0);
            }
            return filteredMesh;
        }

        /// <summary>
        /// Create a PointCloud of the values outside the filter range; the values inside it are returned in unfiltered_points
        /// </summary>
        /// <param name="all_points">all data values</param>
        /// <param name="globalOffset">instead of getting global points then use this value to translate the point cloud </param>
        /// <param name="unfilteredEntity">the point cloud of all data values, created if null</param>
        /// <param name="filteredMin">the min value to keep</param>
        /// <param name="filteredMax">the max value to keep</param>
        /// <param name="unfiltered_points">the values inside the filter range</param>
        /// <returns>the point cloud, or null if unfilteredEntity is not a point cloud</returns>
        public static Entity GetEntityForDataValuesWithFilter(IList<Point4D> all_points, Vector3D globalOffset, Entity unfilteredEntity, double filteredMin, double filteredMax, out IList<Point4D> unfiltered_points)
        {
            // Despite its name, unfiltered_points receives the points inside the range; the
            // returned cloud holds the points outside it.
            unfiltered_points = new List<Point4D>();

            if (unfilteredEntity == null)
            {
                unfilteredEntity = GetPointCloudForDataValues(all_points, null);
            }

            List<Point4D> TO_CULL = new List<Point4D>();

            FastPointCloud filteredPointCloud = null;

            // If a non-null entity that is not a FastPointCloud is passed in, no points are sorted
            // and null is returned.
            if (unfilteredEntity is FastPointCloud)
            {
                foreach (Point4D dv in all_points)
                {
                    // The bounds are inclusive, so a W equal to filteredMin or filteredMax counts
                    // as inside the range.
                    if (dv.W < filteredMin || dv.W > filteredMax)
                    {
                        // if it is in the culling range do not add it
                        TO_CULL.Add(dv);
                    }
                    else
                    {
                        // it is not in the range add it
                        unfiltered_points.Add(dv);
                    }
                }

                filteredPointCloud = GetPointCloudForDataValues(TO_CULL, globalOffset);
            }
            return filteredPointCloud;
        }

        /// <summary>
        /// Given a filtered valueMap (usually where minValueFilter<value<maxValueFilter) and the full
        /// valuemap (unfilteredDataValues) and, crucially, the triangululated mesh based on unfilteredDataValues
        /// ( using getEntityForDataValues)
        /// we can produce a filtered mesh
        /// </summary>
        public static void getVerticesOnFilteredTriangles(
            IList<Point4D> unfilteredDataValues,
            Mesh unfilteredMesh,
            double filteredMin, double filteredMax,
            out Dictionary<int, List<Tuple<TriangleVertex, int>>> verticesOnFilteredTriangles,
            out List<IndexTriangle> filteredTriangles)
        {
            // index the vertex positions list by their indexes in the triangle
            // in case of vertices shared by more than one triangle, the index must below to the vertex on the triangle with smaller index 
            verticesOnFilteredTriangles = new Dictionary<int, List<Tuple<TriangleVertex, int>>>();
            // index of every triangles which contains a vertex inside range
            filteredTriangles = new List<IndexTriangle>();

            // Keeps a triangle if any one of its three vertices has W within [filteredMin,
            // filteredMax], including the bounds.
            foreach (IndexTriangle it in unfilteredMesh.Triangles)
            {
                int[] indexes = new int[3] { it.V1, it.V2, it.V3 };
                // determine a triangle is filtered is any of it's indexed vertices are in the value range
                bool is_filtered_in = false;
                for (int i = 0; i < 3; ++i)
                {
                    if (filteredMin <= unfilteredDataValues[indexes[i]].W && unfilteredDataValues[indexes[i]].W <= filteredMax)
                    {
                        is_filtered_in = true;
                        break;
                    }
                }
                if (is_filtered_in)
                { // found a triangle to add
                  //add this triangle to collection with recorded indexes in the mesh
                    IndexTriangle filteredTriangle = new IndexTriangle(it.V1, it.V2, it.V3);
                    filteredTriangles.Add(filteredTriangle);
                    for (int i = 0; i < 3; ++i)
                    {
                        // store on the map the triangle that contains a certain vertex as ref
                        List<Tuple<TriangleVertex, int>> thisMap;
                        if (!verticesOnFilteredTriangles.TryGetValue(indexes[i], out thisMap))
                        {
                            thisMap = new List<Tuple<TriangleVertex, int>>();
                            verticesOnFilteredTriangles.Add(indexes[i], thisMap);
                        }
                        TriangleVertex tv = (TriangleVertex)i;
                        // The triangle's position in filteredTriangles is recorded, so the corners
                        // can be re-indexed after the vertex list is compacted.
                        thisMap.Add(Tuple.Create(tv, filteredTriangles.Count - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Create a Mesh from the value PointCloud if possible
        /// </summary>
        public static Mesh getEntityForDataValues(IList<Point4D> dataValues, Vector3D globalOffset)
        {
            Mesh entity = null;
            List<Point3D> map_points = new List<Point3D>(dataValues.Count);

            foreach (var dv in dataValues)
            {
                // Point4D is stored in the Point3D list so W travels with the point; the filtering
                // code reads W by vertex index.
                map_points.Add(new Point4D(dv.X, dv.Y, dv.Z, dv.W));
            }

            // try create if exception trying to create a mesh from the points return null
            try
            {
                // Any triangulation failure, such as too few or collinear points, is turned into
                // null, and callers must handle it.
                entity = UtilityEx.Triangulate(map_points, Mesh.natureType.Smooth);
            }
            catch (Exception)
            {
                entity = null;
            }

            if (entity != null && globalOffset != null)
            {
                // Shifts by minus the offset so large coordinates are moved near the origin.
                entity.Translate(-1 * globalOffset);
            }

            return entity;
        }

        /// <summary>
        /// Create a PointCloud from the value PointCloud if possible. (Also ensure we maintain the C# Point values and use the floats arrays for Eyeshot)
        /// </summary>
        public static FastPointCloud GetPointCloudForDataValues(IList<Point4D> dataValues, Vector3D globalOffset)
        {
            // Coordinates become floats, which loses precision on large values unless an offset is
            // applied later.
            FastPointCloud fast_entity = new FastPointCloud(ConvertPointListToFloatArray(dataValues));

            if (globalOffset != null)
            {
                fast_entity.Translate(-1 * globalOffset);
            }

            // Vertices are rebuilt from the translated float array so they match the shifted
            // cloud.
            fast_entity.Vertices = ConvertFloatArrayToPoint3DArray(fast_entity.PointArray);

            return fast_entity;
        }

        private const int ELEMENT_SIZE = 3;

        private static float[] ConvertPointListToFloatArray(IList<Point4D> data_values)
        {
            float[] vertices_position = new float[ELEMENT_SIZE * data_values.Count];

            int offset = 0;
            // add vertices
            for (int i = 0; i < data_values.Count; ++i)
            {
                Point4D vertex = data_values[i];
                // set positions values
                vertices_position[offset] = (float)vertex.X;
                vertices_position[offset + 1] = (float)vertex.Y;
                vertices_position[offset + 2] = (float)vertex.Z;

                // update offset
                offset += ELEMENT_SIZE;
            }

            return vertices_position;
        }

        private static Point3D[] ConvertFloatArrayToPoint3DArray(float[] vertices_position)
        {
            Func<float[], int, Point3D> GetVertex = (array, offset) => new Point3D(array[offset], array[offset + 1], array[offset + 2]);

            IList<Point3D> points = new List<Point3D>();

            // Assumes the length is a multiple of three, as ConvertPointListToFloatArray produces.
            for (int offset = 0; offset < vertices_position.Length; offset += ELEMENT_SIZE)
            {
                points.Add(GetVertex(vertices_position, offset));
            }

            return points.ToArray();
        }
    }
}
