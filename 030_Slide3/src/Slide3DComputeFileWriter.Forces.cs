/*
 * Writes the forces section of the compute file for the first stage by turning each load geometry
 * node in the model graph into per-triangle, per-edge or per-vertex force records, chosen by the
 * entity level the load is applied on. write_forces drives the work and calls the three
 * get…GeometryAndNormals helpers to collect points and one normal per face, edge or vertex piece.
 * For each node it evaluates the uniform, non-uniform or elevation magnitude and scales the load
 * direction by it. Points shifted by the geometry graph's GlobalOffset are used to look up
 * one-based node indices in pts_idx, while magnitudes are evaluated at unshifted coordinates.
 * Records are buffered per kind and written to fw only after every node is processed, so each
 * group's count can come before its records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace Slide3
{
    public partial class Slide3DComputeFileWriter
    {
        /// <summary>
        /// Builds every record in memory first, because each group header carries a count
        /// (num_face, num_edge, num_vertex) that is only known once all load nodes have been
        /// visited. When a geometry helper fails or returns nothing, continue skips that node, so
        /// it adds neither records nor counts.
        /// </summary>
        private void write_forces()
        {
            // Only the first stage's load conditions are read; LINQ First throws
            // InvalidOperationException if the project has no stages.
            Stage activestage = project.Stages.First();
            int num_face = 0, num_edge = 0, num_vertex = 0;
            // The frame buffers collect record lines, and the three num… headers get their counts
            // appended only at write time.
            StringBuilder strfaceforces = new StringBuilder("forces:");
            StringBuilder strfacenumforces = new StringBuilder("\tnumfaceforces: ");
            StringBuilder strfaceframe = new StringBuilder("");
            StringBuilder stredgeframe = new StringBuilder("");
            StringBuilder strvertexframe = new StringBuilder("");
            StringBuilder straddledgeforces = new StringBuilder("\tnumedgeforces: ");
            StringBuilder straddvertexforces = new StringBuilder("\tnumpointforces: ");

            // Only leaves of the model graph that are LoadGeometryNode are visited, and the list
            // is kept in the loadNodes field.
            loadNodes = project.SlideModelGraph.getLeaves(false).OfType<LoadGeometryNode>().ToList();
            foreach (LoadGeometryNode gn in loadNodes)
            {
                SlideLoadConditions lc = gn.AppliedProperties[activestage] as SlideLoadConditions;
                // Copies the precomputed non-uniform values into a dictionary that uses a
                // PointEqualityComparer built with a 0.0001 argument, so point lookups below go
                // through that comparer and not default equality. It is built for every node,
                // whatever its load type.
                Dictionary<Point3D, double> nonUniformLoad_Interpolated = new Dictionary<Point3D, double>(lc.NonUniformLoad.interpolated, new PointEqualityComparer(0.0001));
                // Loads of any other type produce no records and leave all counts unchanged.
                if (lc.LoadTypeIndex == LoadConditions.LoadType.UNIFORM
                     || lc.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM
                     || lc.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                {
                    // The gravity direction is cloned before Negate so the project's setting is
                    // not reversed in place. The reversed vector is what every elevation helper
                    // call receives.
                    Vector3D gravityVector = (project.AnalysisSetting.GravityDirection.Clone() as Vector3D);
                    gravityVector.Negate();

                    // Stays at the origin unless the load is an elevation load, and only the
                    // elevation branches read it.
                    Point3D maxElevationPtOnLoadPoints = new Point3D(0, 0, 0);
                    if (lc.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                    {
                        ElevationLoad el = lc.Load as ElevationLoad;
                        // Reference point taken from the elevation load's points. It is passed to
                        // every getElevationMagnitude call for this node.
                        maxElevationPtOnLoadPoints = LoadGeometryNode.getMaximumElevationPtOnLoadPoints(gravityVector, el.Points);
                    }

                    // Maps each load point to its magnitude and feeds the face interpolator.
                    Dictionary<Point3D, double> vertexLoadDic = new Dictionary<Point3D, double>();
                    // Default interpolator. It is replaced by one built from the load points only
                    // for face loads, and edges and vertices never consult it.
                    BCInterpolator _bcinterpolator = new BCInterpolator();

                    // For NON_UNIFORM and ELEVATION types the load points fill vertexLoadDic; for
                    // any other type loadpoints stays empty.
                    if (lc.Load is NonUniformLoad)
                    {
                        ObservableCollection<LoadPoint> loadpoints = new ObservableCollection<LoadPoint>();
                        if (lc.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM)
                        {
                            loadpoints = (lc.Load as NonUniformLoad).Points;
                        }
                        else if (lc.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                        {
                            ElevationLoad el = lc.Load as ElevationLoad;
                            maxElevationPtOnLoadPoints = LoadGeometryNode.getMaximumElevationPtOnLoadPoints(gravityVector, el.Points);
                            loadpoints = el.Points;
                        }
                        foreach (var pt in loadpoints)
                        {
                            // The ContainsKey check makes a repeated point keep the first
                            // magnitude seen instead of throwing on Add.
                            if (!vertexLoadDic.ContainsKey(pt.Point))
                                vertexLoadDic.Add(pt.Point, pt.Magnitude);
                        }
                        // Only face loads build the TIN interpolator from the collected points.
                        if (gn.AppliedOn == EntityLevel.FACE)
                            _bcinterpolator = new BCInterpolator(vertexLoadDic);
                    }

                    switch (gn.AppliedOn)
                    {
                        case EntityLevel.FACE:
                            {
                                List<List<Point3D>> facepts;
                                List<List<IndexTriangle>> trilist;
                                List<Vector3D> normals;
                                // A failed or empty face collection skips the whole node through
                                // continue on the outer foreach.
                                if (!getFaceGeometryAndNormals(gn, out facepts, out trilist, out normals))
                                    continue;
                                if (!trilist.Any())
                                    continue;
                                // The face count grows by one per face piece, not per triangle.
                                // Each face's triangle count goes in its own numtriangles line.
                                num_face += trilist.Count();
                                for (int f = 0; f < trilist.Count(); ++f)
                                {
                                    strfaceframe.Append("\t\tnumtriangles: " + (trilist[f].Count()).ToString() + "\n");
                                    // One direction per face piece, from that piece's normal,
                                    // shared by all its triangles.
                                    Vector3D vec = LoadGeometryNode.getLoadDirection(lc, normals[f], true);
                                    for (int tt = 0; tt < trilist[f].Count(); ++tt)
                                    {
                                        // Mesh vertices are unshifted, so adding GlobalOffset
                                        // gives the form of point used as a key in pts_idx.
                                        Point3D pt1 = facepts[f][trilist[f][tt].V1] + project.GeomGraph.GlobalOffset;
                                        Point3D pt2 = facepts[f][trilist[f][tt].V2] + project.GeomGraph.GlobalOffset;
                                        Point3D pt3 = facepts[f][trilist[f][tt].V3] + project.GeomGraph.GlobalOffset;

                                        // pts_idx holds zero-based indices, and the file gets them
                                        // one-based. Each shifted corner must already be a key
                                        // there.
                                        int idx1 = pts_idx[pt1] + 1;
                                        int idx2 = pts_idx[pt2] + 1;
                                        int idx3 = pts_idx[pt3] + 1;
                                        List<Point3D> trift123 = new List<Point3D>() { pt1, pt2, pt3 };
                                        List<int> triidxt123 = new List<int>() { idx1, idx2, idx3 };
                                        // Record line: triangle number within the face, its three
                                        // node indices, then force vectors m1 to m3 and the two
                                        // flags.
                                        strfaceframe.Append("\t\t\t" + (tt + 1).ToString() + " vertices: [" + triidxt123[0] + "," + triidxt123[1] + "," + triidxt123[2] + "] ");
                                        double fx = 0, fy = 0, fz = 0;
                                        switch (lc.LoadTypeIndex)
                                        {
                                            case LoadConditions.LoadType.UNIFORM:
                                                UniformLoad ul = lc.Load as UniformLoad;
                                                // Uniform loads write the same vector at every
                                                // corner. For example, magnitude 5 with direction
                                                // (0,0,-1) writes components 0, 0 and -5 for m1, m2
                                                // and m3.
                                                for (int nn = 0; nn < triidxt123.Count(); ++nn)
                                                {
                                                    fx = (ul.Magnitude * vec.X);
                                                    fy = (ul.Magnitude * vec.Y);
                                                    fz = (ul.Magnitude * vec.Z);
                                                    strfaceframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }
                                                break;
                                            case LoadConditions.LoadType.NON_UNIFORM:
                                                NonUniformLoad nl = lc.Load as NonUniformLoad;

                                                for (int nn = 0; nn < triidxt123.Count(); ++nn)
                                                {
                                                    // Lookups use the corner with GlobalOffset removed
                                                    // again.
                                                    Point3D vv = trift123[nn] - project.GeomGraph.GlobalOffset;
                                                    double nonUniformMagFinal = 0;
                                                    // All components start at zero, so a corner found in
                                                    // neither source is written as 0,0,0.
                                                    fz = fy = fx = nonUniformMagFinal;

                                                    // The precomputed table is tried first, and the TIN
                                                    // interpolation only runs when the corner is not
                                                    // found in it.
                                                    if (nonUniformLoad_Interpolated.ContainsKey(vv))
                                                    {
                                                        nonUniformMagFinal = nonUniformLoad_Interpolated[vv];
                                                        fx = (nonUniformMagFinal * vec.X);
                                                        fy = (nonUniformMagFinal * vec.Y);
                                                        fz = (nonUniformMagFinal * vec.Z);
                                                    }
                                                    else if (_bcinterpolator.Interpolate_TINTriangulation(vv, out nonUniformMagFinal, -1d))
                                                    {
                                                        fx = (nonUniformMagFinal * vec.X);
                                                        fy = (nonUniformMagFinal * vec.Y);
                                                        fz = (nonUniformMagFinal * vec.Z);
                                                    }
                                                    strfaceframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }
                                                break;
                                            case LoadConditions.LoadType.ELEVATION:
                                                ElevationLoad evl = lc.Load as ElevationLoad;

                                                for (int nn = 0; nn < triidxt123.Count(); ++nn)
                                                {
                                                    Point3D vv = trift123[nn] - project.GeomGraph.GlobalOffset;
                                                    // Elevation magnitudes are taken at coordinates
                                                    // without the offset, like the non-uniform lookup.
                                                    double elevationMagniFinal = LoadGeometryNode.getElevationMagnitude(evl.TopElevationMagnitude, evl.DeltaElevationPerUnitLength, gravityVector, maxElevationPtOnLoadPoints, vv);
                                                    fx = (elevationMagniFinal * vec.X);
                                                    fy = (elevationMagniFinal * vec.Y);
                                                    fz = (elevationMagniFinal * vec.Z);
                                                    strfaceframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }

                                                break;
                                            default:
                                                break;
                                        }
                                        // stage2 is 1 when IsLoadExcessPP is set and 0 otherwise,
                                        // and design is the integer value of LoadAction. Both are
                                        // the same for every record of one node.
                                        strfaceframe.Append(" stage2: " + (lc.IsLoadExcessPP ? 1 : 0).ToString());
                                        strfaceframe.Append(" design: " + ((int)lc.LoadAction).ToString());
                                        strfaceframe.Append("\n");
                                    }
                                }
                                break;
                            }
                        case EntityLevel.EDGE:
                            {
                                List<List<Point3D>> edgepts;
                                List<Vector3D> normals;
                                if (!getEdgeGeometryAndNormals(gn, out edgepts, out normals))
                                    continue;

                                if (!normals.Any())
                                    continue;
                                // One record per edge piece, numbered from 1 within each load
                                // node.
                                num_edge += normals.Count();

                                for (int f = 0; f < normals.Count(); ++f)
                                {
                                    Vector3D vec = LoadGeometryNode.getLoadDirection(lc, normals[f], true);
                                    // Only the first two entity vertices are used as the edge
                                    // ends, and both shifted ends must be keys in pts_idx.
                                    Point3D eptA = edgepts[f][0] + project.GeomGraph.GlobalOffset;
                                    Point3D eptB = edgepts[f][1] + project.GeomGraph.GlobalOffset;
                                    int idx1 = pts_idx[eptA] + 1;
                                    int idx2 = pts_idx[eptB] + 1;
                                    List<int> triidxt12 = new List<int>() { idx1, idx2 };
                                    List<Point3D> trift12 = new List<Point3D>() { eptA, eptB };
                                    stredgeframe.Append("\t\t\t" + (f + 1).ToString() + " vertices: [" + triidxt12[0] + "," + triidxt12[1] + "] ");
                                    double fx = 0, fy = 0, fz = 0;
                                    switch (lc.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.UNIFORM:
                                            {
                                                UniformLoad ul = lc.Load as UniformLoad;
                                                for (int nn = 0; nn < triidxt12.Count(); ++nn)
                                                {
                                                    fx = (ul.Magnitude * vec.X);
                                                    fy = (ul.Magnitude * vec.Y);
                                                    fz = (ul.Magnitude * vec.Z);
                                                    stredgeframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }
                                                break;
                                            }

                                        case LoadConditions.LoadType.NON_UNIFORM:
                                            {
                                                Point3D pt1Mag = eptA, pt2Mag = eptB;
                                                // Non-uniform edge loads read only the magnitudes of
                                                // the first two load points and blend them linearly
                                                // along the edge from eptA to eptB.
                                                double loadmag1 = (lc.Load as NonUniformLoad).Points[0].Magnitude;
                                                double loadmag2 = (lc.Load as NonUniformLoad).Points[1].Magnitude;
                                                for (int nn = 0; nn < triidxt12.Count(); ++nn)
                                                {
                                                    Point3D currentPt = trift12[nn];
                                                    double calcMag = 0;
                                                    // If the two ends coincide within this tiny
                                                    // tolerance, the division is skipped and the first
                                                    // magnitude is used at both ends.
                                                    if (pt2Mag.DistanceTo(pt1Mag) < 1.490116119385e-08)
                                                    {
                                                        calcMag = loadmag1;
                                                    }
                                                    else
                                                    {
                                                        // Linear blend by distance from eptA. With
                                                        // magnitudes 10 and 20 and edge length L, eptA gives
                                                        // 10 + 0 = 10 and eptB gives 10 + L*10/L = 20; the
                                                        // load points' own positions are not used.
                                                        calcMag = loadmag1 + (currentPt.DistanceTo(pt1Mag) * (loadmag2 - loadmag1) / (pt2Mag.DistanceTo(pt1Mag)));
                                                    }
                                                    fx = calcMag * vec.X;
                                                    fy = calcMag * vec.Y;
                                                    fz = calcMag * vec.Z;
                                                    stredgeframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }
                                                break;
                                            }

                                        case LoadConditions.LoadType.ELEVATION:
                                            {
                                                ElevationLoad evl = lc.Load as ElevationLoad;
                                                for (int nn = 0; nn < triidxt12.Count(); ++nn)
                                                {
                                                    // Elevation magnitudes are evaluated at the
                                                    // unshifted edge ends, as in the face case.
                                                    Point3D vv = trift12[nn] - project.GeomGraph.GlobalOffset;
                                                    double elevationMagniFinal = LoadGeometryNode.getElevationMagnitude(evl.TopElevationMagnitude, evl.DeltaElevationPerUnitLength, gravityVector, maxElevationPtOnLoadPoints, vv);
                                                    fx = (elevationMagniFinal * vec.X);
                                                    fy = (elevationMagniFinal * vec.Y);
                                                    fz = (elevationMagniFinal * vec.Z);
                                                    stredgeframe.Append(" m" + (nn + 1).ToString() + ": " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());
                                                }
                                                break;
                                            }
                                    }

                                    // Same flags as the face records, closing this edge's line.
                                    stredgeframe.Append(" stage2: " + (lc.IsLoadExcessPP ? 1 : 0).ToString());
                                    stredgeframe.Append(" design: " + ((int)lc.LoadAction).ToString());
                                    stredgeframe.Append("\n");
                                }

                                break;
                            }
                        case EntityLevel.VERTEX:
                            {
                                List<Point3D> loadpts = new List<Point3D>();
                                List<Vector3D> normals;
                                if (!getVertexGeometryAndNormals(gn, out loadpts, out normals))
                                    continue;
                                if (!normals.Any())
                                    continue;
                                // One record per vertex piece, each carrying a single force m1.
                                num_vertex += normals.Count();
                                for (int f = 0; f < normals.Count(); ++f)
                                {
                                    Vector3D vec = LoadGeometryNode.getLoadDirection(lc, normals[f], true);
                                    // The shifted vertex gives the pts_idx key, and the record
                                    // shows its one-based index.
                                    Point3D pt = loadpts[f] + project.GeomGraph.GlobalOffset;
                                    int idx1 = pts_idx[pt] + 1;
                                    strvertexframe.Append("\t\t\t" + (f + 1).ToString() + " vertices: [" + idx1 + "] ");
                                    switch (lc.LoadTypeIndex)
                                    {
                                        case LoadConditions.LoadType.UNIFORM:
                                            UniformLoad ul = lc.Load as UniformLoad;

                                            double fx = 0, fy = 0, fz = 0;
                                            fx = (ul.Magnitude * vec.X);
                                            fy = (ul.Magnitude * vec.Y);
                                            fz = (ul.Magnitude * vec.Z);
                                            strvertexframe.Append(" m1: " + fx.ToString() + "," + fy.ToString() + "," + fz.ToString());

                                            break;
                                        case LoadConditions.LoadType.NON_UNIFORM:
                                            NonUniformLoad nl = lc.Load as NonUniformLoad;

                                            double fx1 = 0, fy1 = 0, fz1 = 0;
                                            strvertexframe.Append(" m1: " + fx1.ToString() + "," + fy1.ToString() + "," + fz1.ToString());
                                            break;
                                        case LoadConditions.LoadType.ELEVATION:
                                            ElevationLoad evl = lc.Load as ElevationLoad;
                                            if (evl == null)
                                                continue;
                                            if (pt == null)
                                                continue;
                                            // Elevation is evaluated at the unshifted vertex
                                            // position, matching the face and edge cases.
                                            Point3D vv = pt - project.GeomGraph.GlobalOffset;
                                            double elevationMagniFinal = LoadGeometryNode.getElevationMagnitude(evl.TopElevationMagnitude, evl.DeltaElevationPerUnitLength, gravityVector, maxElevationPtOnLoadPoints, vv);
                                            double fxl = (elevationMagniFinal * vec.X);
                                            double fyl = (elevationMagniFinal * vec.Y);
                                            double fzl = (elevationMagniFinal * vec.Z);
                                            strvertexframe.Append(" m1: " + fxl.ToString() + "," + fyl.ToString() + "," + fzl.ToString());
                                            break;
                                        default:
                                            break;
                                    }
                                    strvertexframe.Append(" stage2: " + (lc.IsLoadExcessPP ? 1 : 0).ToString());
                                    strvertexframe.Append(" design: " + ((int)lc.LoadAction).ToString());
                                    strvertexframe.Append("\n");
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }

            // The forces: header is written only when at least one record of any kind exists;
            // otherwise this method writes just the final blank line.
            if (num_face > 0 || num_edge > 0 || num_vertex > 0)
                fw.WriteLine(strfaceforces);

            if (num_face > 0)
            {
                // Each group writes its header with the count and then its buffered records, in
                // the fixed order face, edge, vertex.
                fw.WriteLine(strfacenumforces.ToString() + num_face.ToString());
                fw.WriteLine(strfaceframe);
            }

            if (num_edge > 0)
            {
                fw.WriteLine(straddledgeforces.ToString() + num_edge.ToString());
                fw.WriteLine(stredgeframe);
            }

            if (num_vertex > 0)
            {
                fw.WriteLine(straddvertexforces.ToString() + num_vertex.ToString());
                fw.WriteLine(strvertexframe);
            }
            // End of Load

            fw.WriteLine();
        }

        /// <summary>
        /// Collects one point list, one triangle list and one normal per FACE piece of the node's
        /// parent applicator, meshing each piece with Geometer.ConvertToMesh. It rejects nodes that
        /// are not end nodes. Unlike the edge and vertex helpers, it walks every sub-entity piece
        /// of the parent operation, not only those listed in gn.SubEntityPieceIdx. The three lists
        /// stay aligned by index, which write_forces relies on when it pairs normals[f] with
        /// trilist[f] and pts[f]. It returns true when triangle lists and normals have the same
        /// length.
        /// </summary>
        private bool getFaceGeometryAndNormals(BoundaryApplicationGeometryNode gn, out List<List<Point3D>> pts, out List<List<IndexTriangle>> tri, out List<Vector3D> normals)
        {
            pts = new List<List<Point3D>>();
            tri = new List<List<IndexTriangle>>();
            normals = new List<Vector3D>();

            // Returns false before touching any geometry, so the caller skips this node.
            if (!gn.IsEndNode())
                return false;

            foreach (EntityPiece ep in (gn.ParentOperation as PropertyApplicatorNode).SubEntityPieces)
            {

                if (ep.EntityLevel == EntityLevel.FACE)
                {
                    Mesh entityMesh = Geometer.ConvertToMesh(ep.Entity, null, false, true);
                    // A piece that fails to mesh is skipped before anything is added, keeping the
                    // three lists the same length.
                    if (entityMesh == null)
                        continue;
                    List<Point3D> pt = new List<Point3D>();
                    // Vertices and triangles are copied into new lists, and the triangle indices
                    // refer to positions in this piece's vertex list.
                    foreach (Point3D p in entityMesh.Vertices)
                    {
                        pt.Add(p);
                    }
                    List<IndexTriangle> trilist = new List<IndexTriangle>();
                    foreach (IndexTriangle t in entityMesh.Triangles)
                    {
                        trilist.Add(t);
                    }

                    pts.Add(pt);
                    tri.Add(trilist);

                    // One normal for the whole piece, later turned into the load direction for all
                    // its triangles.
                    normals.Add(ep.GetNormal(null, null));
                }
            }
            return tri.Count == normals.Count;
        }

        /// <summary>
        /// Gathers the vertex list and a normal for each EDGE piece listed in gn.SubEntityPieceIdx,
        /// skipping pieces of other levels or with no entity or vertices. It always returns true,
        /// so the caller detects an empty result through normals.Any().
        /// </summary>
        private bool getEdgeGeometryAndNormals(BoundaryApplicationGeometryNode gn, out List<List<Point3D>> pts, out List<Vector3D> normals)
        {
            normals = new List<Vector3D>();
            pts = new List<List<Point3D>>();

            foreach (int idx in gn.SubEntityPieceIdx)
            {
                EntityPiece ep = (gn.ParentOperation as PropertyApplicatorNode).SubEntityPieces[idx];

                // The level and null checks keep pts and normals aligned, because both are added
                // only together.
                if (ep.EntityLevel == EntityLevel.EDGE && ep.Entity != null && ep.Entity.Vertices != null)
                {
                    List<Point3D> pt = new List<Point3D>();
                    foreach (Point3D p in ep.Entity.Vertices)
                    {
                        pt.Add(p);
                    }

                    pts.Add(pt);
                    normals.Add(ep.GetNormal(null, null));
                }
            }//end foreach

            return true;
        }

        /// <summary>
        /// Gathers one point and one normal for each VERTEX piece listed in gn.SubEntityPieceIdx,
        /// skipping pieces of other levels or with no entity or vertices. It always returns true
        /// and leaves pts and normals aligned by index for the caller's loop.
        /// </summary>
        private bool getVertexGeometryAndNormals(BoundaryApplicationGeometryNode gn, out List<Point3D> pts, out List<Vector3D> normals)
        {
            normals = new List<Vector3D>();
            pts = new List<Point3D>();

            foreach (int idx in gn.SubEntityPieceIdx)
            {
                EntityPiece ep = (gn.ParentOperation as PropertyApplicatorNode).SubEntityPieces[idx];

                if (ep.EntityLevel == EntityLevel.VERTEX && ep.Entity != null && ep.Entity.Vertices != null)
                {
                    // Only the first vertex of the entity is taken as the load point.
                    pts.Add(ep.Entity.Vertices[0]);
                    normals.Add(ep.GetNormal(null, null));
                }
            }//end foreach

            return true;
        }

    }//End class
}//end namespace
