/*
 * Lays out a pattern of points on a mesh surface by working in a flattened parameter domain. A
 * ParameterizedMesh maps points between the source surface (SRC) and the destination domain (DST).
 * A primary path, and optionally a secondary path, is stored in both domains, along with its DST
 * end points. These paths come from a geodesic run, a seam, mesh vertex indices or caller points.
 * GetPattern needs the primary path set first: it steps through DST space in rows and columns
 * oriented by that path, maps each sample back onto the surface, and returns the rounded,
 * de-duplicated points as a point cloud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using EntityOperators;
using Dallatix;
using Dallatix.RTree;

namespace LORRAVIA
{
    public class SurfacePattern
    {
        public enum PathType
        {
            PRIMARY = 0,
            SECONDARY = 1
        }

        /// <summary>
        /// Stored as a clone, so the mesh GenerateSeam works on is not affected by later changes to
        /// the caller's object.
        /// </summary>
        public Mesh Input { get; private set; }
        private ParameterizedMesh _parameterized_mesh;

        /// <summary>
        /// The _end_pts segments and the _parameterized_ paths are in DST coordinates, while the
        /// plain _path fields hold the matching SRC points.
        /// </summary>
        private Segment3D _primary_end_pts;
        private Segment3D _secondary_end_pts;
        private LinearPath _primary_parameterized_path;
        private LinearPath _secondary_parameterized_path;
        private LinearPath _primary_path;
        private LinearPath _secondary_path;

        /// <summary>
        /// Distance below which two points count as the same, both when merging geodesic vertices
        /// and when rejecting segments that are too short.
        /// </summary>
        private double min_distance = 0.001;

        public SurfacePattern( Mesh input )
        {
            if ( input != null )
                Input = ( Mesh ) input.Clone();

            // The parameterization is built from the caller's mesh, not from the clone held in
            // Input.
            _parameterized_mesh = new ParameterizedMesh( input );
        }

        /// <summary>
        /// Seams are computed only for open paths, so a closed path, or a null path or Input,
        /// returns null. When ApplySeam returns vertex indices, they become the primary path
        /// through the index overload.
        /// </summary>
        public LinearPath GenerateSeam( LinearPath path, out string errMsg )
        {
            errMsg = string.Empty;
            LinearPath output = null;
            if ( path != null && Input != null )
            {
                Mesh m = ( Mesh ) Input.Clone();

                EntityOperators.Map.KeyedHashset<int, int> interactions = null;

                if ( path != null && !path.IsClosedICurve() )
                {
                    GeodesicPatch gp = new GeodesicPatch( m, null );
                    gp.GeodesicPath( path, out m, out interactions, out output );
                }

                // The geodesic patch replaces m with its modified mesh, and the path is kept only
                // when it reports exactly one interaction.
                if ( m != null && output != null )
                {
                    // Make sure no vertices cross over (otherwise there will be mulitple paths)
                    if ( interactions == null || ( interactions != null && interactions.Count != 1 ) )
                        output = null;

                    // Figure out where this new path intersects the mesh
                    List<int> linker = _parameterized_mesh.ApplySeam( output, m, out errMsg );
                    // The linker holds vertex indices into the parameterized mesh, and the index
                    // overload reads both the SRC and the DST position of each one.
                    if ( linker != null )
                    {
                        // Save this as the primary path
                        SetPrimaryPath( linker );
                    }
                }
            }

            return output;
        }

        public bool IsParameterized
        {
            get { return _parameterized_mesh != null && _parameterized_mesh.IsParameterized; }
        }

        public RTree<int> SrcTree
        {
            get { return _parameterized_mesh == null ? null : _parameterized_mesh.SrcTree; }
        }

        public RTree<int> DstTree
        {
            get { return _parameterized_mesh == null ? null : _parameterized_mesh.DstTree; }
        }

        public double Area
        {
            get { return _parameterized_mesh == null ? 0.0 : _parameterized_mesh.Area; }
        }

        /// <summary>
        /// Passes straight to the parameterized mesh; it returns null for points it cannot map,
        /// which the path and pattern code filters out.
        /// </summary>
        public Point3D ConvertPoint( Point3D pt, ParameterizedMesh.ConversionDirection direction )
        {
            return _parameterized_mesh.ConvertPoint( pt, direction );
        }

        /// <summary>
        /// Points that fail to convert are dropped. Example: with 5 points and one failure,
        /// check_vertices true gives null, while false gives a 4-point path. Fewer than two
        /// surviving points always give null.
        /// </summary>
        public LinearPath ConvertPath( IList<Point3D> pts, ParameterizedMesh.ConversionDirection direction, bool check_vertices = false )
        {
            LinearPath output = null;
            if ( pts != null && _parameterized_mesh != null )
            {
                List<Point3D> converted_pts = pts.Select( pt => _parameterized_mesh.ConvertPoint( pt, direction ) ).Where( pt => pt != null ).ToList();
                if ( !check_vertices || ( check_vertices && converted_pts.Count == pts.Count ) )
                {
                    if ( converted_pts.Count >= 2 )
                    {
                        output = new LinearPath( converted_pts );
                        output.LineWeightMethod = colorMethodType.byLayer;
                        output.LineWeight = 20;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Segments whose geodesic fails are skipped rather than aborting the run. The return value
        /// is the SRC path, null when nothing was produced.
        /// </summary>
        public LinearPath RunGeodesicAndSetPrimaryPath( LinearPath path, out string errmsg )
        {
            geodesic_path_from_pts( path != null ? path.Vertices : null, false, ref _primary_parameterized_path, ref _primary_end_pts, ref _primary_path, out errmsg );
            return _primary_path;
        }

        public void SetPrimaryPath( LinearPath path )
        {
            if ( path != null )
                set_path( path.Vertices, ref _primary_parameterized_path, ref _primary_end_pts, ref _primary_path );
        }

        public void SetPrimaryPath( List<int> indices )
        {
            if ( indices != null )
                set_path( indices, ref _primary_parameterized_path, ref _primary_end_pts, ref _primary_path );
        }

        public LinearPath RunGeodesicAndSetSecondaryPath( LinearPath path, out string errmsg )
        {
            geodesic_path_from_pts( path != null ? path.Vertices : null, false, ref _secondary_parameterized_path, ref _secondary_end_pts, ref _secondary_path, out errmsg );
            return _secondary_path;
        }

        public void SetSecondaryPath( LinearPath path )
        {
            if ( path != null )
                set_path( path.Vertices, ref _secondary_parameterized_path, ref _secondary_end_pts, ref _secondary_path );
        }

        public Mesh UnfoldMesh()
        {
            Mesh output = null;
            if ( _parameterized_mesh != null )
                output = _parameterized_mesh.UnfoldMesh();

            return output;
        }

        /// <summary>
        /// Does nothing unless a primary path with DST end points exists. The sampling box is the
        /// DST bounding box grown by its own size on every side. Example: an extent of 0..10 by
        /// 0..4 becomes -10..20 by -4..8, so rows that run outside the mesh still reach every part
        /// of it.
        /// </summary>
        public void GetPattern( PatternSpecification spec, out PointCloud pc, int roundoff_decimals = 6 )
        {
            pc = null;
            if ( _primary_end_pts != null && _primary_parameterized_path != null && _primary_path != null &&
                 _parameterized_mesh != null && spec != null )
            {
                Point3D minBB = _parameterized_mesh.MinPoint;
                Point3D maxBB = _parameterized_mesh.MaxPoint;
                if ( minBB != null && maxBB != null )
                {
                    double dx = maxBB.X - minBB.X;
                    double dy = maxBB.Y - minBB.Y;
                    Point2D min = new Point2D( minBB.X - dx, minBB.Y - dy );
                    Point2D max = new Point2D( maxBB.X + dx, maxBB.Y + dy );

                    // One unit of spacing equals the mesh Scalar in DST units, and these axes are
                    // later turned to follow the primary path.
                    Vector3D dU = new Vector3D( _parameterized_mesh.Scalar, 0 );
                    Vector3D dV = new Vector3D( 0, _parameterized_mesh.Scalar );

                    Vector3D path = new Vector3D( _primary_end_pts.P0, _primary_end_pts.P1 );
                    if ( path != null && !path.IsZero )
                        path.Normalize();

                    // The grid axes are rotated to the XY angle of the chord between the primary
                    // path's DST start and end points, not to its local tangents.
                    Rotation rot = new Rotation( path.AngleInXY, Vector3D.AxisZ );

                    dU.TransformBy( rot );
                    dV.TransformBy( rot );

                    List<Point3D> tpts = new List<Point3D>();

                    if ( spec.Type == PatternSpecification.PatternType.GRID )
                    {
                        Vector3D U = dU * spec.HorizontalSpacing;
                        Vector3D V = dV * spec.VerticalSpacing;
                        Point3D origin_pt = _primary_end_pts.P0 + dU * spec.HorizontalOffset + dV * spec.VerticalOffset;
                        // The four calls sweep the four quadrants around the origin by flipping
                        // the signs of U and V, so the whole box is covered.
                        generate_pts_over_surface( origin_pt, min, max, U, V, ref tpts, horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                        generate_pts_over_surface( origin_pt, min, max, -1 * U, V, ref tpts, horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                        generate_pts_over_surface( origin_pt, min, max, -1 * U, -1 * V, ref tpts, horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                        generate_pts_over_surface( origin_pt, min, max, U, -1 * V, ref tpts, horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                    }
                    else
                    {
                        // Spacings and offsets are scaled into DST units and rounded to the same
                        // precision as the sampled points.
                        double interHorizOffset0 = Math.Round( spec.HorizontalSpacing * _parameterized_mesh.Scalar, roundoff_decimals );
                        double interVertOffset0 = Math.Round( spec.VerticalSpacing * _parameterized_mesh.Scalar, roundoff_decimals );
                        double intraHorizOffset0 = Math.Round( spec.HorizontalOffset * _parameterized_mesh.Scalar, roundoff_decimals );
                        double intraVertOffset0 = Math.Round( spec.VerticalOffset * _parameterized_mesh.Scalar, roundoff_decimals );

                        Point3D origin_pt = _primary_end_pts.P0;
                        if ( spec.UseSecondary && _secondary_parameterized_path != null )
                        {
                            // With a secondary path, a single sweep along both curves covers the
                            // pattern.
                            generate_pts_over_surface( origin_pt, min, max, _primary_parameterized_path, _secondary_parameterized_path, interHorizOffset0, interVertOffset0, intraHorizOffset0, intraVertOffset0, ref tpts,
                                horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                        }
                        else
                        {

                            // Without a secondary path, the second call negates the cross-path
                            // spacing and offset, so rows are generated on both sides of the
                            // primary path.
                            generate_pts_over_surface( origin_pt, min, max, _primary_parameterized_path, interHorizOffset0, interVertOffset0, intraHorizOffset0, intraVertOffset0, ref tpts,
                                horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                            generate_pts_over_surface( origin_pt, min, max, _primary_parameterized_path, interHorizOffset0, -1 * interVertOffset0, intraHorizOffset0, -1 * intraVertOffset0, ref tpts,
                                horizontal_rows: spec.HorizontalRows, vertical_rows: spec.VerticalRows );
                        }
                    }

                    // Distinct is applied to the merged list because the sweeps overlap, for
                    // example along shared origin rows.
                    tpts = tpts.Distinct().ToList();
                    pc = new PointCloud( tpts );
                    pc.LineWeightMethod = colorMethodType.byLayer;
                    pc.LineWeight = 5;
                }
            }
        }

        /// <summary>
        /// Clears all three outputs first, so a failed run leaves nulls behind. The geodesics
        /// between consecutive points are joined, and any vertex within min_distance of the last
        /// one kept is dropped, so the shared end point of adjacent segments appears once.
        /// </summary>
        private void geodesic_path_from_pts( IList<Point3D> pts,
            bool requires_all_pts_on_surface,
            ref LinearPath parameterized_path, ref Segment3D end_pts, ref LinearPath path,
            out string errmsg )
        {
            errmsg = string.Empty;
            parameterized_path = null;
            end_pts = null;
            path = null;
            if ( pts != null && pts.Count > 1 )
            {
                List<Point3D> outpts = new List<Point3D>();
                for ( int i = 0; i < pts.Count - 1; i++ )
                {
                    Point3D start = pts[ i ];
                    Point3D end = pts[ i + 1 ];

                    LinearPath l = geodesic_path_from_two_pts( start, end );
                    if ( l == null || ( l != null && l.Vertices.Length == 0 ) )
                    {
                        // In strict mode one failed segment empties the result and reports the
                        // error; otherwise that segment is left out and the path simply jumps over
                        // it.
                        if ( requires_all_pts_on_surface )
                        {
                            outpts.Clear();
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }

                    foreach ( Point3D v in l.Vertices )
                    {
                        {
                            if ( outpts.Count == 0 || ( outpts.Count > 0 && Math.Abs( outpts.Last().DistanceTo( v ) ) > min_distance ) )
                                outpts.Add( v );
                        }
                    }
                }

                if ( outpts.Count > 0 )
                {
                    // The SRC path is reassigned just below even if set_path could not convert
                    // every point, so path can be non-null while parameterized_path is null.
                    set_path( outpts, ref parameterized_path, ref end_pts, ref path );

                    // Unparameterized path
                    path = new LinearPath( outpts );
                }
                else
                {
                    errmsg = "Not all points are on surface";
                }
            }
        }

        /// <summary>
        /// Returns null when the two points lie within min_distance of each other or no geodesic is
        /// found, and the caller treats that as a failed segment.
        /// </summary>
        private LinearPath geodesic_path_from_two_pts( Point3D start_pt, Point3D end_pt )
        {
            LinearPath output = null;

            if ( start_pt != null && end_pt != null )
            {
                List<Point3D> pts = null;

                if ( Math.Abs( start_pt.DistanceTo( end_pt ) ) > min_distance )
                    pts = _parameterized_mesh.GeodesicPathOnSource( start_pt, end_pt );

                if ( pts != null && pts.Any() )
                {
                    output = new LinearPath( pts );
                }
            }

            return output;
        }

        /// <summary>
        /// Conversion uses check_vertices, so every point must map into DST; otherwise the three
        /// outputs keep their earlier values.
        /// </summary>
        private void set_path( IList<Point3D> pts, ref LinearPath parameterized_path, ref Segment3D end_pts, ref LinearPath path )
        {
            if ( pts != null )
            {
                parameterized_path = ConvertPath( pts, ParameterizedMesh.ConversionDirection.SRC_TO_DST_DOMAIN, true );

                if ( parameterized_path != null )
                {
                    end_pts = new Segment3D( parameterized_path.StartPoint, parameterized_path.EndPoint );
                    path = new LinearPath( pts );
                }
            }
        }

        /// <summary>
        /// Out-of-range indices are skipped separately for DST and SRC. If the two point lists
        /// differ in length, the two paths can end up with different vertex counts.
        /// </summary>
        private void set_path( IList<int> indices, ref LinearPath parameterized_path, ref Segment3D end_pts, ref LinearPath path )
        {
            if ( indices != null )
            {
                List<Point3D> dst_pts = new List<Point3D>();
                int count = _parameterized_mesh.DstPoints.Count;
                foreach ( int ind in indices )
                {
                    if ( ind >= 0 && ind < count )
                        dst_pts.Add( _parameterized_mesh.DstPoints[ ind ] );
                }

                List<Point3D> src_pts = new List<Point3D>();
                count = _parameterized_mesh.SrcPoints.Count;
                foreach ( int ind in indices )
                {
                    if ( ind >= 0 && ind < count )
                        src_pts.Add( _parameterized_mesh.SrcPoints[ ind ] );
                }

                parameterized_path = new LinearPath( dst_pts );
                end_pts = new Segment3D( parameterized_path.StartPoint, parameterized_path.EndPoint );
                path = new LinearPath( src_pts );
            }
        }

        /// <summary>
        /// Walks rows along u_direction and, in each row, columns along v_direction from pt. Each
        /// sample is mapped DST→SRC, and samples that fail to map are dropped. A row or column
        /// stops at the first step that leaves the box, at a zero step, or at the row and column
        /// limits. The starting point of each column is always tried, even outside the box.
        /// </summary>
        private void generate_pts_over_surface( Point3D pt, Point2D min, Point2D max, Vector3D u_direction, Vector3D v_direction,
            ref List<Point3D> pts,
            int horizontal_rows = int.MaxValue,
            int vertical_rows = int.MaxValue,
            int roundoff_decimals = 6 )
        {
            if ( pt != null && pts != null && min != null && max != null && u_direction != null && v_direction != null )
            {
                Point3D current_row = ( Point3D ) pt.Clone();

                for ( int i = 0; i < horizontal_rows; i++ )
                {
                    Point3D current_col = current_row;
                    for ( int j = 0; j < vertical_rows; j++ )
                    {
                        Point3D pt2 = _parameterized_mesh.ConvertPoint( current_col, ParameterizedMesh.ConversionDirection.DST_TO_SRC_DOMAIN );
                        if ( pt2 != null )
                            pts.Add( pt2.RoundedOffPoint3D( roundoff_decimals ) );

                        current_col += v_direction;
                        if ( !in_box( current_col, min, max ) || v_direction.IsZero ) break;
                    }

                    current_row += u_direction;
                    if ( !in_box( current_row, min, max ) || u_direction.IsZero ) break;
                }
            }
        }

        /// <summary>
        /// Places rows at stations along the primary path, then steps away from each station
        /// perpendicular to the local tangent. The perpendicular is Z × tangent, which lies in the
        /// XY plane. Columns start secondary_offset away, advance by secondary_spacing, and stop on
        /// leaving the box, on a zero step or at the column limit.
        /// </summary>
        private void generate_pts_over_surface( Point3D pt, Point2D min, Point2D max, LinearPath primary_path,
            double primary_spacing, double secondary_spacing, double primary_offset, double secondary_offset,
            ref List<Point3D> pts,
            int horizontal_rows = int.MaxValue,
            int vertical_rows = int.MaxValue,
            int roundoff_decimals = 6 )
        {
            if ( pt != null && pts != null && min != null && max != null && primary_path != null && Math.Abs( primary_path.Length() ) > 1e-09 )
            {
                // Despite its name, this list holds the path tangents returned by
                // get_displacements.
                List<Vector3D> normals_interplane;
                List<Vector3D> displacements_interplane = get_displacements( primary_path, primary_offset, primary_spacing, out normals_interplane );

                for ( int i = 0; i < displacements_interplane.Count && i < horizontal_rows; i++ )
                {
                    Point3D d = displacements_interplane[ i ] + pt;
                    Vector3D normal = normals_interplane[ i ];
                    Vector3D v = Vector3D.Cross( Vector3D.AxisZ, normal ); // vector in the z-plane
                    if ( v == null ) continue;
                    v.Normalize();
                    Vector3D U = v * secondary_offset;
                    Vector3D V = v * secondary_spacing;

                    Point3D current_row = ( ( Point3D ) d.Clone() ) + U;
                    for ( int j = 0; j < vertical_rows; j++ )
                    {
                        Point3D pt2 = _parameterized_mesh.ConvertPoint( current_row, ParameterizedMesh.ConversionDirection.DST_TO_SRC_DOMAIN );
                        if ( pt2 != null )
                            pts.Add( pt2.RoundedOffPoint3D( roundoff_decimals ) );

                        current_row += V;
                        if ( !in_box( current_row, min, max ) || V.IsZero ) break;
                    }
                }
            }
        }

        /// <summary>
        /// Only X and Y are compared, and the bounds are inclusive.
        /// </summary>
        private bool in_box( Point2D input, Point2D min, Point2D max )
        {
            return input.X >= min.X && input.X <= max.X && input.Y >= min.Y && input.Y <= max.Y;
        }

        /// <summary>
        /// The secondary path's shape is reused at every primary station, but turned by the change
        /// in primary tangent angle since the first station. Example: a first tangent at 0 and a
        /// station tangent at π/2 rotate the secondary copy 90° about its start. Unlike the other
        /// overloads, there is no box check here; sampling is bounded only by path lengths and the
        /// row and column limits.
        /// </summary>
        private void generate_pts_over_surface( Point3D pt, Point2D min, Point2D max, LinearPath primary_path,
            LinearPath secondary_path,
            double primary_spacing, double secondary_spacing, double primary_offset, double secondary_offset,
            ref List<Point3D> pts,
            int horizontal_rows = int.MaxValue,
            int vertical_rows = int.MaxValue,
            int roundoff_decimals = 6 )
        {
            if ( pt != null && pts != null && min != null && max != null && primary_path != null && Math.Abs( primary_path.Length() ) > 1e-09 &&
                 secondary_path != null && Math.Abs( secondary_path.Length() ) > 1e-09 )
            {
                List<Vector3D> secondary_tangents;
                List<Vector3D> displacements_interplane = get_displacements( primary_path, primary_offset, primary_spacing, out secondary_tangents );

                if ( displacements_interplane == null || secondary_tangents == null )
                    return;

                if ( secondary_tangents.Count != displacements_interplane.Count )
                    return;

                double base_angle = secondary_tangents.Count > 0 ? secondary_tangents[ 0 ].AngleInXY : 0;
                List<double> rotations = secondary_tangents.Select( tangent => tangent.AngleInXY - base_angle ).ToList();

                for ( int i = 0; i < displacements_interplane.Count && i < horizontal_rows; i++ )
                {
                    Vector3D d = displacements_interplane[ i ];
                    double rotation = rotations[ i ];
                    // Works on a vertex copy, so rotating it leaves the stored secondary path
                    // unchanged.
                    LinearPath rotated_secondary_path = new LinearPath( ( ( secondary_path as Entity ).Vertices ).Select( v => ( Point3D ) v.Clone() ).ToList() );
                    ( rotated_secondary_path as Entity ).Rotate( rotation, Vector3D.AxisZ, rotated_secondary_path.StartPoint );

                    List<Vector3D> secondary_rotated_tangents;
                    List<Vector3D> secondary_displacements = get_displacements( rotated_secondary_path, secondary_offset, secondary_spacing, out secondary_rotated_tangents );
                    for ( int j = 0; j < secondary_displacements.Count && j < vertical_rows; j++ )
                    {
                        Vector3D delta = secondary_displacements[ j ];
                        // Both displacements are relative to their own path starts, so they are
                        // added onto the pattern origin.
                        Point3D current_loc = d + delta + pt;
                        Point3D pt2 = _parameterized_mesh.ConvertPoint( current_loc, ParameterizedMesh.ConversionDirection.DST_TO_SRC_DOMAIN );
                        if ( pt2 != null )
                            pts.Add( pt2.RoundedOffPoint3D( roundoff_decimals ) );
                    }
                }
            }
        }

        /// <summary>
        /// Samples arc-length positions offset, offset+spacing, and so on, while the running length
        /// stays within the rounded path length. It returns the vectors from the path start to the
        /// points at those positions, and the tangents there. Example: length 10, offset 1, spacing
        /// 3 tries 1, 4, 7 and 10. A position whose parameter lookup fails is skipped without
        /// stopping the loop.
        /// </summary>
        private List<Vector3D> get_displacements( LinearPath path, double offset, double spacing, out List<Vector3D> tangents, int roundoff_decimals = 6 )
        {
            List<Vector3D> output = new List<Vector3D>();
            tangents = new List<Vector3D>();

            if ( path != null )
            {
                double path_length = Math.Round( path.Length(), roundoff_decimals );
                double t = 0;
                double curr_length = 0;
                do
                {
                    if ( path.GetParamFromLength( curr_length + offset, out t ) )
                    {
                        Point3D pt = path.PointAt( t );
                        tangents.Add( path.TangentAt( t ) );
                        output.Add( Vector3D.Subtract( pt, path.StartPoint ) );
                    }

                    // A zero or negative spacing ends the loop after the first sample, which
                    // prevents an endless loop.
                    curr_length = Math.Round( curr_length + spacing, roundoff_decimals );
                } while ( curr_length >= 0 && curr_length <= path_length && Math.Abs( spacing ) > 0 );
            }

            return output;
        }
    }
}
