using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Contour
{
    /// <summary>
    /// Builds one contour triangle whose vertices, normals and values are written into a shared
    /// buffer starting at slot _offset.
    /// </summary>
    public class TriangleBuilder
    {
        protected int _offset;
        IndexTriangle _triangle;

        public List<Point3D> Vertices { get; protected set; }

        public List<Vector3D> Normals { get; protected set; }

        public List<double> Values { get; protected set; }

        public TriangleBuilder(int offset)
        {
            Vertices = new List<Point3D>();
            Normals = new List<Vector3D>();
            Values = new List<double>();
            _offset = offset;
        }

        public virtual void Build(IndexTriangle triangle, Point3D[] all_vertices, Point3D result, int triangleIndex, int elementID, 
            ElementNormalCalculateFunc element_normal_cal_func, OffsetCalculateFunc polygon_offset_cal_func)
        {
            // Indices run in reverse (offset+2, offset+1, offset), so the drawn winding is the
            // reverse of the order in Vertices.
            _triangle = new IndexTriangle(_offset + 2, _offset + 1, _offset);
            Vertices = new List<Point3D>() { all_vertices[triangle.V1], all_vertices[triangle.V2], all_vertices[triangle.V3] };
            // The X, Y and Z components are the result values of V1, V2 and V3, in that order.
            Values = new List<double>() { result.X, result.Y, result.Z };

            // Without a normal function the normal is null, and so is every entry of Normals.
            Vector3D element_normal = element_normal_cal_func?.Invoke(Vertices.ToArray(), triangleIndex, elementID);
            SetNormals(element_normal);
            
            // This must come after SetNormals, because the offset is computed from the first
            // normal.
            ApplyOffsetOnVertices(polygon_offset_cal_func, elementID);
        }

        /// <summary>
        /// Check and build triangles which are decomposed by intervals. 
        /// The values of vertices must have valid values in range.
        /// Should be used only for decomposed triangles with valid vertices.
        /// </summary>
        /// <param name="triangle">Indices of points to be calculated. Rotating order designates normal direction according to right rule.</param>
        /// <param name="all_vertices">Vertices' position in a mesh.</param>
        /// <param name="values">Result value to be converted to texture coordinate.</param>
        /// <param name="triangle_idx">Index of triangle checking in the loop.</param>
        /// <param name="normal_cal_func">Function of calculating normal.</param>
        /// <param name="mesh_centroid">Position of mesh's centroid.</param>
        public virtual void Build(IndexTriangle triangle, Point3D[] all_vertices, double[] values, int triangle_idx, 
            MeshCentroidTriangleNormalCalculateFunc normal_cal_func, Point3D mesh_centroid)
        {
            // Exactly one value per corner is required.
            if (values.Length != 3) { throw new ArgumentException("The size of values doesn't match."); }

            _triangle = new IndexTriangle(_offset + 2, _offset + 1, _offset);
            Vertices = new List<Point3D>() { all_vertices[triangle.V1], all_vertices[triangle.V2], all_vertices[triangle.V3] };
            Values = values.ToList();

            Vector3D vector = normal_cal_func?.Invoke(Vertices.ToArray(), mesh_centroid);
            SetNormals(vector);
        }

        /// <summary>
        /// Build a contour triangle using vertices, values, and precalculated normal.
        /// This is suitable for the case we already have computed normal value for each vertex. 
        /// </summary>
        /// <param name="vertices">3D position of triangle's vertices.</param>
        /// <param name="values">Result values of the given triangle.</param>
        /// <param name="normal">Precalculated normal.</param>
        public virtual void Build(Point3D[] vertices, double[] values, Vector3D normal)
        {
            if (values.Length != 3 || vertices.Length != 3) { throw new ArgumentException("The parameters' size don't match."); }

            _triangle = new IndexTriangle(_offset + 2, _offset + 1, _offset);
            Vertices = vertices.ToList<Point3D>();
            Values = values.ToList();
            SetNormals(normal);
        }

        /// <summary>
        /// Offset for next triangle's vertex information.
        /// </summary>
        /// <returns>Just offset for non-decomposed simple contour triangle.</returns>
        public virtual int GetOffset()
        {
            // Each simple triangle takes three new vertex slots, so the next one starts at _offset
            // + 3.
            const int CONTOUR_TRIANGLE_OFFSET = 3;
            return _offset + CONTOUR_TRIANGLE_OFFSET;
        }

        public IndexTriangle GetTriangle()
        {
            return _triangle;
        }

        protected void SetNormals(Vector3D normal)
        {
            Normals = Enumerable.Repeat(normal, Vertices.Count).ToList();
        }

        protected static double[] ConvertValueToArray(Point3D values)
        {
            return new double[] { values.X, values.Y, values.Z };
        }

        /// <summary>
        /// Only one or two out-of-range values need a split. Zero means the triangle lies wholly
        /// inside the range, and three means it lies wholly outside.
        /// </summary>
        public static bool TriangleNeedsDecomposed(Point3D values, double contour_range_min, double contour_range_max)
        {
            int out_of_range_values_num = GetOutOfControuRangeValuesCount(ConvertValueToArray(values), contour_range_min, contour_range_max);
            return out_of_range_values_num > 0 && out_of_range_values_num < 3;
        }

        public static bool TriangleNeedsDecomposed(double[] values, double contour_range_min, double contour_range_max)
        {
            int out_of_range_values_num = GetOutOfControuRangeValuesCount(values, contour_range_min, contour_range_max);
            return out_of_range_values_num > 0 && out_of_range_values_num < 3;
        }

        protected static int GetOutOfControuRangeValuesCount(double[] values, double contour_range_min, double contour_range_max)
        {
            int count = 0;
            foreach (double value in values)
            {
                // NaN needs its own check because every comparison with NaN is false.
                if (value < contour_range_min || value > contour_range_max || Double.IsNaN(value))
                    count++;
            }

            return count;
        }

        private static bool TriangleNeedsDecomposed(int out_of_range_values_number)
        {
            return out_of_range_values_number > 0 && out_of_range_values_number < 3;
        }

        protected void ApplyOffsetOnVertices(OffsetCalculateFunc polygon_offset_cal_func, int element_ID)
        {
            // Normals must already be set. First() throws on an empty list.
            Vector3D element_normal = Normals.First();
            Vector3D offset = polygon_offset_cal_func?.Invoke(element_normal, element_ID);
            // A null function or a null result leaves the vertices where they are.
            if (offset == null) { return; }

            for (int i = 0; i < Vertices.Count; i++)
                Vertices[i] += offset;
        }
    }

    /// <summary>
    /// This is for the case of contour range is narrow than the range of output.
    /// If the band of contour triangle goes out of contour range, you need to split triangle to adjust the shape laying inside of the range.
    /// </summary>
    public class DecomposedTriangleBuilder : TriangleBuilder
    {
        readonly double _range_min;
        readonly double _range_max;
        List<int> _outer_range_indices;
        List<int> _inner_range_indices;
        Dictionary<int, double> _triangle_values_dict;
        List<Point4D> _inserted_points;
        List<IndexTriangle> _triangles;
        int _triangle_local_offset;


        /// <summary>
        /// The lists are only ever added to and never cleared, so each instance serves one Build
        /// call.
        /// </summary>
        public DecomposedTriangleBuilder(int offset, double contour_range_min, double contour_range_max) : base(offset)
        {
            _outer_range_indices = new List<int>();
            _inner_range_indices = new List<int>();
            _inserted_points = new List<Point4D>();
            _range_min = contour_range_min;
            _range_max = contour_range_max;
            _triangles = new List<IndexTriangle>();
            _triangle_local_offset = 0;
        }

        public override void Build(IndexTriangle triangle, Point3D[] all_vertices, Point3D result, int triangleIndex, int elementID, 
            ElementNormalCalculateFunc element_normal_cal_func, OffsetCalculateFunc polygon_offset_cal_func)
        {
            double[] result_array = ConvertValueToArray(result);
            // Vertices and Values start empty here and are appended to by the split.
            Build(triangle, all_vertices, result_array);

            // The normal is computed from all generated vertices, including the inserted boundary
            // points.
            Vector3D element_normal = element_normal_cal_func?.Invoke(Vertices.ToArray(), triangleIndex, elementID);
            SetNormals(element_normal);
            ApplyOffsetOnVertices(polygon_offset_cal_func, elementID);
        }

        /// <summary>
        /// Build a contour triangle using vertices, values, and precalculated normal.
        /// This is suitable for the case we already have computed normal value for each vertex.
        /// This interface can only use valid values and vertices.
        /// There is no need to cover decomposed case since vertices and values has no "NaN" value.
        /// </summary>
        /// <param name="vertices">3D position of triangle's vertices.</param>
        /// <param name="values">Result values of the given triangle.</param>
        /// <param name="normal">Precalculated normal.</param>
        public override void Build(Point3D[] vertices, double[] values, Vector3D normal)
        {
            if (values.Length != 3 || vertices.Length != 3) { throw new ArgumentException("The parameters' size don't match."); }

            // Local indices 0, 1 and 2 let the given vertices array stand in for the mesh vertex
            // array.
            IndexTriangle triangle = new IndexTriangle(0, 1, 2);
            Build(triangle, vertices, values);
            SetNormals(normal);
        }

        private void Build(IndexTriangle triangle, Point3D[] all_vertices, double[] values)
        {
            BuildTriangleValuesDictionrary(triangle, values);
            ClassfiyIndicesByValueValidity(triangle, values);
            // One crossing point is made per inner/outer edge. A split with one or two outer
            // corners always yields exactly two inserted points.
            foreach (int inner_range_index in _inner_range_indices)
            {
                Point4D valid_point = new Point4D(all_vertices[inner_range_index]);
                valid_point.W = _triangle_values_dict[inner_range_index];
                foreach (int outer_range_index in _outer_range_indices)
                {
                    Point4D invalid_point = new Point4D(all_vertices[outer_range_index]);
                    invalid_point.W = _triangle_values_dict[outer_range_index];

                    _inserted_points.Add(GetInsertedPoint(valid_point, invalid_point));
                }
            }

            // The inner-range part comes first and the outer part second. Both go into Vertices,
            // and both get consecutive triangle slots.
            MakeTrianglesByType(all_vertices, true);
            MakeTrianglesByType(all_vertices, false);
        }

        /// <summary>
        /// Check and build triangles which are decomposed by intervals. 
        /// The values of vertices must have valid values in range.
        /// Should be used only for decomposed triangles with valid vertices.
        /// </summary>
        /// <param name="triangle">Indices of points to be calculated. Rotating order designates normal direction according to right rule.</param>
        /// <param name="all_vertices">Vertices' position in a mesh.</param>
        /// <param name="values">Result value to be converted to texture coordinate.</param>
        /// <param name="triangle_idx">Index of triangle checking in the loop.</param>
        /// <param name="normal_cal_func">Function of calculating normal.</param>
        /// <param name="mesh_centroid">Position of mesh's centroid.</param>
        public override void Build(IndexTriangle triangle, Point3D[] all_vertices, double[] values, int triangle_idx, MeshCentroidTriangleNormalCalculateFunc normal_cal_func, Point3D mesh_centroid)
        {
            if (values.Length != 3) { throw new ArgumentException("Values size dosn't match"); }

            Build(triangle, all_vertices, values);
            Vector3D vector = normal_cal_func?.Invoke(Vertices.ToArray(), mesh_centroid);
            SetNormals(vector);
        }

        /// <summary>
        /// Make offset for next triangle's vertex information.
        /// </summary>
        /// <returns>Depending on non-decomposed or decomposed triangle, offset can be determined.</returns>
        public override int GetOffset()
        {
            // The offset grows by 3 per emitted triangle. For example, three triangles move the
            // next start to _offset + 9.
            return _offset + _triangle_local_offset;
        }

        public List<IndexTriangle> GetTriangles()
        {
            return _triangles;
        }
        
        /// <summary>
        /// Indices are taken in V1, V2, V3 order, matching the order of values.
        /// </summary>
        private void ClassfiyIndicesByValueValidity(IndexTriangle triangle, double[] values)
        {
            int[] triangle_indices = triangle.ToArray();
            bool[] is_outer = values.Select(v => v < _range_min || v > _range_max || Double.IsNaN(v)).ToArray();
            // Start at the middle corner when it is the lone one, so the cyclic order is kept.
            int start = (is_outer[1] != is_outer[0] && is_outer[1] != is_outer[2]) ? 1 : 0;
            for (int n = 0; n < values.Length; ++n)
            {
                int i = (n + start) % values.Length;
                if (is_outer[i])
                    _outer_range_indices.Add(triangle_indices[i]);
                else
                    _inner_range_indices.Add(triangle_indices[i]);
            }
        }

        private void BuildTriangleValuesDictionrary(IndexTriangle triangle, double[] values)
        {
            // The keys are vertex indices. A triangle that repeats an index makes the initializer
            // throw ArgumentException.
            _triangle_values_dict = new Dictionary<int, double>()
            {
                  { triangle.V1, values[0] }, { triangle.V2, values[1] } ,{ triangle.V3, values[2] }
            };
        }

        /// <summary>
        /// Find a new point at the intersection of specified range value and the plane form of given triangle on 
        /// 3D-coordinate system including result values.
        /// </summary>
        /// <param name="valid_point">Containing a value inside of contour range.</param>
        /// <param name="invalid_point">Containing a value outside of contour range.</param>
        /// <returns>Newly inserted point calculated using valid point and invalid value.</returns>
        private Point4D GetInsertedPoint(Point4D valid_point, Point4D invalid_point)
        {
            Vector3D diff_vector = GetPointsDiff(valid_point, invalid_point);
            Vector3D perpendicular_vector = diff_vector * GetValueScale(valid_point, invalid_point);
            // W is set to the range bound that was crossed, so the inserted point lies exactly on
            // the band edge.
            return new Point4D(valid_point.X + perpendicular_vector.X, valid_point.Y + perpendicular_vector.Y, valid_point.Z + perpendicular_vector.Z)
            { W = invalid_point.W < _range_min ? _range_min : _range_max };
        }

        /// <summary>
        /// Get how much to make an intersection point from the one of triangle's points.
        /// </summary>
        /// <param name="valid_point">Point with a value belonging in contour range.</param>
        /// <param name="invalid_point">Point with a value being out of contour range.</param>
        /// <returns>Relative length of points regarding to its difference in values.</returns>
        private double GetValueScale(Point4D valid_point, Point4D invalid_point)
        {
            // Example: valid W = 2, invalid W = 10, max = 6. The scale is |2 - 6| / 8 = 0.5, so
            // the point sits halfway along the edge.
            // A NaN value counts as out of range but gives no place along the edge, so the point
            // sits on the valid corner and the in-range part of the triangle shrinks to nothing.
            if (Double.IsNaN(invalid_point.W))
                return 0;
            double abs_difference = Math.Abs(invalid_point.W - valid_point.W);
            double value_to_find = invalid_point.W < _range_min ? _range_min : _range_max;
            return Math.Abs(valid_point.W - value_to_find) / abs_difference;
        }

        /// <summary>
        /// Geting a difference vector from A to B
        /// </summary>
        /// <param name="point_A">Position of start point.</param>
        /// <param name="point_B">Position of end of a point.</param>
        /// <returns>Difference vector between two given points.</returns>
        private Vector3D GetPointsDiff(Point4D point_A, Point4D point_B)
        {
            return new Vector3D(point_B.X - point_A.X, point_B.Y - point_A.Y, point_B.Z - point_A.Z);
        }

        /// <summary>
        /// Determined by decomposed result, set triangle if they can be drawn.
        /// </summary>
        /// <param name="all_vertices">Vertex to be determined as 3D position using triangle's indices.</param>
        /// <param name="building_valid_values_tri">True if what we do is buildig triangles which can be drawn.</param>
        /// <returns>True if it passes checking process to be drawn.</returns>
        private bool MakeTrianglesByType(Point3D[] all_vertices, bool building_valid_values_tri)
        {
            List<int> triangle_point_indices = GetTargetIndicesList(building_valid_values_tri);
            // With two inserted points, one source corner gives 3 points and two corners give 4.
            // Any other count returns false and adds nothing.
            if (!VerifyTrianglesPointNumber(triangle_point_indices.Count + _inserted_points.Count))
            {
                Console.WriteLine("Decomposing triangles failed because the number of vertices do not match.");
                return false;
            }

            // One original corner plus two inserted points form a triangle. Two corners plus two
            // points form a quad, which is split in two.
            if (triangle_point_indices.Count == 1)
                MakeSingleTirangle(all_vertices, triangle_point_indices.First(), building_valid_values_tri);
            else
                MakeTwoTriangles(all_vertices, triangle_point_indices, building_valid_values_tri);

            return true;
        }

        /// <summary>
        /// Selecting list of point's indices to be build triangles.
        /// </summary>
        /// <param name="is_building_valid_triangles">True if what we do is buildig triangles which can be drawn.</param>
        /// <returns>List of point's indices to be build triangles.</returns>
        private List<int> GetTargetIndicesList(bool is_building_valid_triangles)
        {
            return (is_building_valid_triangles) ? _inner_range_indices : _outer_range_indices;
        }

        /// <summary>
        /// Verify if it has three or four points when adding total points number of triangle to be build and inserted number.
        /// </summary>
        /// <param name="total_number">Total number of points.</param>
        /// <returns>True if it has three or four points.</returns>
        private bool VerifyTrianglesPointNumber(int total_number)
        {
            return (total_number == 3) || (total_number == 4);
        }

        /// <summary>
        /// Building a triangle.
        /// </summary>
        /// <param name="all_vertices">All vertices to be determined as 3D position using additional indices.</param>
        /// <param name="triangle_point_index">Indices of existing points of a mesh, which have valid or invalid values of contour range.</param>
        /// <param name="build_valid_values_tri">True if what we do is buildig triangles which can be drawn.</param>
        private void MakeSingleTirangle(Point3D[] all_vertices, int triangle_point_index, bool build_valid_values_tri)
        {
            Vertices.Add(all_vertices[triangle_point_index]);
            Values.Add(GetPointValue(_triangle_values_dict[triangle_point_index], build_valid_values_tri));

            foreach (Point4D inserted_point in _inserted_points)
            {
                Vertices.Add(MakePoint3DFromPoint4D(inserted_point));
                Values.Add(GetPointValue(inserted_point, build_valid_values_tri));
            }

            _triangles.Add(MakeTriangleIndices());
        }

        /// <summary>
        /// Building two triangles.
        /// </summary>
        /// <param name="all_vertices">All vertices to be determined as 3D position using additional indices.</param>
        /// <param name="triangle_point_indices">Indices of existing points of a mesh, which have valid or invalid values of contour range.</param>
        /// <param name="build_valid_values_tri">True if what we do is buildig triangles which can be drawn.</param>
        private void MakeTwoTriangles(Point3D[] all_vertices, List<int> triangle_point_indices, bool build_valid_values_tri)
        {
            // The first triangle uses the first corner, the last corner and the first inserted
            // point. The second triangle reuses the last corner and the first inserted point.
            Vertices.Add(all_vertices[triangle_point_indices.First()]);
            Values.Add(GetPointValue(_triangle_values_dict[triangle_point_indices.First()], build_valid_values_tri));

            Vertices.Add(all_vertices[triangle_point_indices.Last()]);
            Values.Add(GetPointValue(_triangle_values_dict[triangle_point_indices.Last()], build_valid_values_tri));

            Point4D inserted_point = _inserted_points.First();
            Vertices.Add(MakePoint3DFromPoint4D(inserted_point));
            Values.Add(GetPointValue(inserted_point, build_valid_values_tri));

            _triangles.Add(MakeTriangleIndices());

            Vertices.Add(MakePoint3DFromPoint4D(_inserted_points.Last()));
            Values.Add(GetPointValue(_inserted_points.Last(), build_valid_values_tri));

            Vertices.Add(MakePoint3DFromPoint4D(_inserted_points.First()));
            Values.Add(GetPointValue(_inserted_points.First(), build_valid_values_tri));
            
            Vertices.Add(all_vertices[triangle_point_indices.Last()]);
            Values.Add(GetPointValue(_triangle_values_dict[triangle_point_indices.Last()], build_valid_values_tri));

            _triangles.Add(MakeTriangleIndices());
        }

        private static Point3D MakePoint3DFromPoint4D(Point4D point)
        {
            return new Point3D(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Make indices for triangle.
        /// </summary>
        /// <returns>Indices made from local count referring to indices in Vertices parameter.</returns>
        protected IndexTriangle MakeTriangleIndices()
        {
            // Vertices are never shared, so each triangle takes three fresh slots, wound in
            // reverse like the base class.
            int base_offset = _offset + _triangle_local_offset;
            IndexTriangle make_triangle = new IndexTriangle(base_offset + 2, base_offset + 1, base_offset);
            _triangle_local_offset += 3;
            return make_triangle;
        }

        private static double GetPointValue(Point4D point, bool build_valid_values_tri)
        {
            return GetPointValue(point.W, build_valid_values_tri);
        }

        private static double GetPointValue(double point_value, bool build_valid_values_tri)
        {
            return (build_valid_values_tri) ? point_value : point_value;
        }
    }

}
