/*
 * Writes the surface-search, surface-optimization, taper-search and slope-limit sections of a
 * slide3d compute file through the shared writer fw, reading every setting from the shared
 * project. Each writer emits tab-indented "key: value" lines framed by blank separator lines.
 * Points taken from project settings and from slope-limit meshes are shifted by the geometry
 * graph's GlobalOffset before writing. Slope-limit boxes become an ordered eight-corner list
 * through orderVerticesForEngineBox, which splits the mesh into two opposite faces and calls
 * orderVerticesOnSquare to put each face's three non-corner vertices in rotational order.
 * Slope-limit surfaces and volumes are written as triangles whose corners must already have
 * entries in pts_idx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Provides services for writing slide3d compute files.
    /// </summary>
    public partial class Slide3DComputeFileWriter
    {
        #region compute file writing functions

        /// <summary>
        /// Write the surface stuff
        /// </summary>
        private void write_surface_props()
        {
            var prj = this.project;

            // Search parameters are written only for the search generation method; every other
            // method goes straight to the optimization check below.
            if (prj.SurfOptions.SurfaceGenerationMethod == SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_SEARCH)
            {
                fw.WriteLine("");
                // A search method with no case here writes only the blank line above and no
                // section header.
                switch (prj.SurfOptions.method)
                {
                    case SurfaceOptions.SearchMethod.CUCKOO_SEARCH:
                        fw.WriteLine("cuckoo search:");
                        fw.WriteLine("\tmaxiterations: " + prj.SurfOptions.cuckoo_max_iterations);
                        fw.WriteLine("\tmaxoptimizediterations: " + prj.SurfOptions.cuckoo_max_iterations);
                        fw.WriteLine("\tnumnests: " + prj.SurfOptions.cuckoo_num_nests);
                        fw.WriteLine("\trandseed: " + prj.SurfOptions.cuckoo_random_seed);
                        fw.WriteLine("\tmaxreject: " + prj.SurfOptions.cuckoo_max_reject_ratio);
                        fw.WriteLine("\tminreject: " + prj.SurfOptions.cuckoo_min_reject_ratio);
                        // Booleans are written as 1 or 0 here, while multimodal in the particle
                        // swarm block uses YesNoString instead.
                        fw.WriteLine("\tsearchregion: " + (prj.SurfOptions.cuckoo_is_search_region ? 1 : 0));
                        // Search-region corners are stored without the global offset, so
                        // prj.GeomGraph.GlobalOffset is added to each one before writing; the grid
                        // and particle swarm corners below get the same shift.
                        fw.WriteLine("\tp1: " + (prj.SurfOptions.cuckoo_sr_p1 + prj.GeomGraph.GlobalOffset));
                        fw.WriteLine("\tp2: " + (prj.SurfOptions.cuckoo_sr_p2 + prj.GeomGraph.GlobalOffset));
                        break;
                    case SurfaceOptions.SearchMethod.GRID:
                        GridSearchData gdata = null;
                        // The grid box comes from the first GridSearchData found in
                        // PropertyLibrary; if there is none, break leaves this section empty, with
                        // not even the "grid search:" header written.
                        if (prj.PropertyLibrary.Any(pd => pd is GridSearchData)) gdata = prj.PropertyLibrary.First(pd => pd is GridSearchData) as GridSearchData;
                        else break;
                        fw.WriteLine("grid search:");
                        fw.WriteLine("\tp1: " + (gdata.GridP1 + prj.GeomGraph.GlobalOffset));
                        fw.WriteLine("\tp2: " + (gdata.GridP2 + prj.GeomGraph.GlobalOffset));
                        fw.WriteLine("\tnx: " + gdata.GridNX);
                        fw.WriteLine("\tny: " + gdata.GridNY);
                        fw.WriteLine("\tnz: " + gdata.GridNZ);
                        // Unlike the grid corners and counts, the radius increment is read from
                        // SurfOptions rather than from the grid data.
                        fw.WriteLine("\tradius_increment: " + prj.SurfOptions.grid_radius_increment);
                        break;
                    case SurfaceOptions.SearchMethod.PARTICLE_SWARM_SEARCH:
                        fw.WriteLine("particle swarm search:");
                        fw.WriteLine("\tmaxiterations: " + prj.SurfOptions.pswrm_max_iterations);
                        fw.WriteLine("\tmaxoptimizediterations: " + prj.SurfOptions.pswrm_max_iterations);
                        fw.WriteLine("\tnumparticles: " + prj.SurfOptions.pswrm_num_particles);
                        fw.WriteLine("\tsearchregion: " + (prj.SurfOptions.pswrm_is_search_region ? 1 : 0));
                        fw.WriteLine("\tp1: " + (prj.SurfOptions.pswrm_sr_p1 + prj.GeomGraph.GlobalOffset));
                        fw.WriteLine("\tp2: " + (prj.SurfOptions.pswrm_sr_p2 + prj.GeomGraph.GlobalOffset));
                        fw.WriteLine("\tmultimodal: " + YesNoString(prj.SurfOptions.pswrm_is_multi_modal));
                        fw.WriteLine("\tradius: " + prj.SurfOptions.pswrm_radius_span);
                        fw.WriteLine("\tmaxnummins: " + prj.SurfOptions.pswrm_max_num_mins);
                        fw.WriteLine("\tmaxfs: " + prj.SurfOptions.pswrm_max_fs);
                        break;
                    case SurfaceOptions.SearchMethod.AUTO_REFINE:
                        fw.WriteLine("auto refine search:");
                        fw.WriteLine("\tmaxiterations: " + prj.SurfOptions.autorefine_max_iterations);
                        fw.WriteLine("\tnumx: " + prj.SurfOptions.autorefine_nx);
                        fw.WriteLine("\tnumy: " + prj.SurfOptions.autorefine_ny);
                        // The numtheta key takes its value from autorefine_num_surf.
                        fw.WriteLine("\tnumtheta: " + prj.SurfOptions.autorefine_num_surf);
                        break;
                }
            }

            // With optimization off, nothing more is written apart from the final blank line.
            if (prj.SurfOptions.optimization_is_on())
            {
                // The block is skipped only for a search run with a WEDGE surface type; any
                // non-search method writes it whenever optimization is on. The equality test in
                // the second clause changes nothing, since the first clause already covers the
                // non-search case.
                if (prj.SurfOptions.SurfaceGenerationMethod != SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_SEARCH
                || (prj.SurfOptions.SurfaceGenerationMethod == SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_SEARCH &&
                    (prj.SurfOptions.surfaceType != SurfaceOptions.SurfaceType.WEDGE ) ) )
{
                    /*
                     * alpha compute has their own coded conversion grid, we set it
                     * to denser when the results are to be "displayed" or high res
                     * is required */
                    int linearSideCount = 7;

                    // Resolution maps to the side count: COARSE gives 5, HIGH gives 9, and any
                    // other value keeps 7. Both n and m take this count, so HIGH writes "n: 9" and
                    // "m: 9".
                    if (prj.SurfOptions.conversion_grid_resolution == SurfaceOptions.GridResolutionType.COARSE)
                        linearSideCount = 5;
                    else if (prj.SurfOptions.conversion_grid_resolution == SurfaceOptions.GridResolutionType.HIGH)
                        linearSideCount = 9;

                    fw.WriteLine("");
                    fw.WriteLine("surface optimization:");
                    // The block can still be written with enable set to 0 when
                    // get_use_surface_altering_for_compute_file returns false.
                    fw.WriteLine("\tenable: " + (prj.SurfOptions.get_use_surface_altering_for_compute_file() ? 1 : 0));
                    // p and q are always written as 2, whatever the options hold.
                    fw.WriteLine("\tp: 2");
                    fw.WriteLine("\tq: 2");
                    fw.WriteLine("\tn: " + linearSideCount);
                    fw.WriteLine("\tm: " + linearSideCount);
                    fw.WriteLine("\tmax_iterations: " + prj.SurfOptions.optimize_max_iteration);
                    fw.WriteLine("\ttolerance: " + prj.SurfOptions.optimize_iteration_tol);
                    fw.WriteLine("\tmax_concave_angle: " + prj.SurfOptions.optimize_max_concave_angle);
                }
            }

            // This trailing blank line is written even when neither block above produced output.
            fw.WriteLine("");
        }

        /// <summary>
        /// write the taper stuff
        /// </summary>
        private void write_taper_props()
        {
            var prj = this.project;
            // Taper settings are written only for the taper generation method; otherwise only the
            // trailing blank line appears.
            if (prj.SurfOptions.SurfaceGenerationMethod == SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_TAPER)
            {
                fw.WriteLine("");
                fw.WriteLine("taper search: ");
                fw.WriteLine("\tdepthofsearch: " + prj.SurfOptions.SelectedDepthOfSearch.FileLabel);

                // A single minimum is requested unless multiple failure surfaces are enabled, in
                // which case the selected depth's NumDisplayedSurfaces sets the cap.
                int num_cap_minima = (prj.SurfOptions.FindMultipleFailureSurfaces ? prj.SurfOptions.SelectedDepthOfSearch.NumDisplayedSurfaces : 1);
                fw.WriteLine("\tnumminimacap: " + num_cap_minima);

                // Cluster and initial-surface counts are written only for an editable depth of
                // search. Other depths are identified by their FileLabel alone.
                if (prj.SurfOptions.SelectedDepthOfSearch.IsEditable)
                {
                    fw.WriteLine("\tnumberofclusters: " + prj.SurfOptions.SelectedDepthOfSearch.NumberOfSearchTeams);
                    fw.WriteLine("\tnumberinitialsurfaces: " + prj.SurfOptions.SelectedDepthOfSearch.NumberOfInitialSurfaces);
                }
            }
            fw.WriteLine("");
        }

        /// <summary>
        /// Returns p0, p1 and p2 reordered so that, seen from referencePoint, each step from one
        /// returned point to the next turns positively about referenceDirection by the right-hand
        /// rule. Each pair is compared only once, so the order holds together only while the three
        /// directions fit within a half turn. Three vertices of a square seen from its fourth
        /// corner span 90 degrees, which meets this. Example: reference (0,0,0), direction (0,0,1),
        /// p0 (1,1,0), p1 (1,0,0), p2 (0,1,0) returns (1,0,0), (1,1,0), (0,1,0).
        /// </summary>
        public devDept.Geometry.Point3D[] orderVerticesOnSquare(devDept.Geometry.Point3D referencePoint, devDept.Geometry.Vector3D referenceDirection,
                                                                devDept.Geometry.Point3D p0, devDept.Geometry.Point3D p1, devDept.Geometry.Point3D p2)
        {
            //Order three vertices that lie on a square given a reference point (the fourth vertex of the square) and a directino which is perpendicular to the square
            //used to orient the box representing a slope limit properly. 
            //Either this reference is an exterior point, or it is flipped. So we need to be careful with the directions. 

            var retval = new devDept.Geometry.Point3D[3];
            // Only directions matter for the comparisons, so each vector from the reference point
            // is normalized; the sign of each dot product is unaffected by the lengths.
            var vs = new devDept.Geometry.Vector3D[3];
            vs[0] = new devDept.Geometry.Vector3D(referencePoint, p0);
            vs[1] = new devDept.Geometry.Vector3D(referencePoint, p1);
            vs[2] = new devDept.Geometry.Vector3D(referencePoint, p2);

            vs[0].Normalize();
            vs[1].Normalize();
            vs[2].Normalize();

            // The sign of referenceDirection · (v0 × v1) says which of p0 and p1 comes first. A
            // value above the small negative tolerance counts as non-negative, so nearly collinear
            // pairs keep their input order.
            devDept.Geometry.Vector3D cross01 = devDept.Geometry.Vector3D.Cross(vs[0], vs[1]);
            double dot = devDept.Geometry.Vector3D.Dot(referenceDirection, cross01);

            // This branch means p1 comes before p0. In the example above, v0 × v1 = (0,0,-0.707)
            // gives -0.707, so the code takes this branch.
            if (dot < -1.490116119385e-08)
            {
                devDept.Geometry.Vector3D cross20 = devDept.Geometry.Vector3D.Cross(vs[0], vs[2]);
                dot = devDept.Geometry.Vector3D.Dot(referenceDirection, cross20);
                // This means p2 also comes before p0, so p0 is last, and only p1 against p2 is
                // left to decide.
                if (dot < -1.490116119385e-08)
                {
                    devDept.Geometry.Vector3D cross12 = devDept.Geometry.Vector3D.Cross(vs[1], vs[2]);
                    dot = devDept.Geometry.Vector3D.Dot(referenceDirection, cross12);
                    if (dot < -1.490116119385e-08)
                    {
                        retval[0] = p2;
                        retval[1] = p1;
                        retval[2] = p0;
                    }
                    else
                    {
                        retval[0] = p1;
                        retval[1] = p2;
                        retval[2] = p0;
                    }
                }
                else
                {
                    // Here p2 comes after p0, and p1 comes before it, which gives p1, p0, p2. In
                    // the example, v0 × v2 = (0,0,0.707) leads here.
                    retval[0] = p1;
                    retval[1] = p0;
                    retval[2] = p2;
                }
            }
            else
            {
                // Here p0 comes before p1, so placing p2 needs p0 against p2 first and then p1
                // against p2.
                devDept.Geometry.Vector3D cross20 = devDept.Geometry.Vector3D.Cross(vs[0], vs[2]);
                dot = devDept.Geometry.Vector3D.Dot(referenceDirection, cross20);
                // Here p2 comes before p0, which already comes before p1, so no third test is
                // needed.
                if (dot < -1.490116119385e-08)
                {
                    retval[0] = p2;
                    retval[1] = p0;
                    retval[2] = p1;
                }
                else
                {
                    devDept.Geometry.Vector3D cross12 = devDept.Geometry.Vector3D.Cross(vs[1], vs[2]);
                    dot = devDept.Geometry.Vector3D.Dot(referenceDirection, cross12);
                    // Both p1 and p2 come after p0 here; this test puts them in order after p0.
                    if (dot < -1.490116119385e-08)
                    {
                        retval[0] = p0;
                        retval[1] = p2;
                        retval[2] = p1;
                    }
                    else
                    {
                        retval[0] = p0;
                        retval[1] = p1;
                        retval[2] = p2;
                    }
                }
            }

            return retval;
        }




        /// <summary>
        /// @nowrap
        /// @@\details
        /// <pre>
        /// //
        /// // (2) *---------------* (1)
        /// //     | \             |
        /// //     |   \           |
        /// //     |     \         |
        /// //     |       \ (5)   |
        /// //     |         *     |
        /// //     |        /      |
        /// //     |       / (6)   |
        /// // (3) *     /         |
        /// //       \           |
        /// //         \         |
        /// //           \       |
        /// //             \     |
        /// //               \   |
        /// //                 \ |
        /// //        (0)       \*----------------* (4)
        /// //
        /// // (3),(2) and (1), (4) in CCW direction
        /// // (1), (0) in CCW direction
        /// // (5), (0) in CCW direction
        /// // (2), (6) in CW direction
        /// // (7) under the hypotenuse so that (7), (0), (4) forms a CCW triangle. 
        /// // To sum up:
        /// // (0), (1), (2), (3), (4), (5), (6), (7) = 
        /// //      original first point p0, on square found (0) then p1 p2 p3, second corner vertex we find (4), on square found (5) then p6, p7
        /// </pre>
        /// <summary>
        /// Engine Boxes are built using 4 vertices on a square, starting from one corner of that square. 
        /// grab the 8 vertices in that order from the mesh. 
        /// </summary>
        public devDept.Geometry.Point3D[] orderVerticesForEngineBox(devDept.Eyeshot.Entities.Mesh boxMesh)
        {
            // 
            // (2) *---------------* (1)
            //     | \             |
            //     |   \           |
            //     |     \         |
            //     |       \ (5)   |
            //     |         *     |
            //     |        /      |
            //     |       / (6)   |
            // (3) *     /         |
            //       \           |
            //         \         |
            //           \       |
            //             \     |
            //               \   |
            //                 \ |
            //        (0)       \*----------------* (4)
            // 
            // (3),(2) and (1), (4) in CCW direction
            // (1), (0) in CCW direction
            // (5), (0) in CCW direction
            // (2), (6) in CW direction
            // (7) under the hypotenuse so that (7), (0), (4) forms a CCW triangle. 
            // To sum up: 
            // (0), (1), (2), (3), (4), (5), (6), (7) = 
            //      original first point p0, on square found (0) then p1 p2 p3, second corner vertex we find (4), on square found (5) then p6, p7


            devDept.Geometry.Point3D[] retval = null; 
            // Any mesh without exactly 8 vertices and 12 triangles is not treated as a box, and
            // null is returned. Callers must handle that null.
            if (boxMesh != null && boxMesh.Vertices != null && boxMesh.Vertices.Length == 8 &&
                boxMesh.Triangles != null && boxMesh.Triangles.Length == 12)
            {
                // The vector built from the first triangle's three vertices serves as that face's
                // normal. The loop below dots it against edge directions from the corner to tell
                // which vertices lie on the same face.
                var triVector1 = new devDept.Geometry.Vector3D(boxMesh.Vertices[boxMesh.Triangles[0].V1], boxMesh.Vertices[boxMesh.Triangles[0].V2], boxMesh.Vertices[boxMesh.Triangles[0].V3]);
                // When the normal cannot be normalized, as with a degenerate triangle, retval
                // stays null.
                if (triVector1.Normalize())
                {
                    retval = new devDept.Geometry.Point3D[8];

                    // The first vertex of the first triangle is the starting corner, and it
                    // becomes output vertex 0.
                    var idx0 = boxMesh.Triangles[0].V1;
                    var planeIdx = new List<int>(3);
                    var nonPlaneIdx = new List<int>(4);
                    bool? flip = null;

                    // A box face seen from a corner gives three other in-plane vertices and four
                    // on the opposite face. The corner itself gives a zero-length vector and falls
                    // in neither list, and the later indexing expects this 3 + 4 split.
                    for (int i = 0; i < boxMesh.Vertices.Length; i++)
                    {
                        var otherVector = new devDept.Geometry.Vector3D(boxMesh.Vertices[idx0], boxMesh.Vertices[i]);
                        if (otherVector.Normalize())
                        {
                            //if 'on' the plane defined by the first triangle, save i
                            double dot = devDept.Geometry.Vector3D.Dot(triVector1, otherVector);
                            // A near-zero dot means the direction is perpendicular to the normal,
                            // so the vertex lies on the first face. The tolerance absorbs rounding
                            // error.
                            if (-1.490116119385e-08 < dot && dot < 1.490116119385e-08)
                                planeIdx.Add(i);
                            else
                            {
                                //if 'not on' the plane defined by the first triangle, there is "another" 
                                nonPlaneIdx.Add(i);
                                // Only the first off-plane vertex sets flip. A negative dot means
                                // the normal points away from the opposite face.
                                if (!flip.HasValue)
                                    flip = (dot < 0); //this determines flipping, but we basically fix it... 
                            }
                        }
                    }
                    //flip if needed (direction of one here is point to point, could be flipped from plane)
                    if (flip.HasValue && flip.Value) triVector1.Negate();

                    // The normal, possibly negated, is passed as the reference direction, so the
                    // in-plane vertices are ordered with a fixed rotational sense relative to the
                    // opposite face.
                    var planePts = orderVerticesOnSquare(boxMesh.Vertices[idx0], triVector1, boxMesh.Vertices[planeIdx[0]], boxMesh.Vertices[planeIdx[1]], boxMesh.Vertices[planeIdx[2]]);
                    retval[0] = boxMesh.Vertices[idx0];
                    retval[1] = planePts[0];
                    retval[2] = planePts[1];
                    retval[3] = planePts[2];

                    //because there are 2 other points we do not know about, at this point one of them is the other corner of the second plane (the one that would pair
                    //with the first point that isn't on the original triangle's plane. So, we find the point that is closest to retval[0]. It's referenceDirection- vector3D
                    //comparison knot, because the second plane might not be oriented PERFECTLY perpendicular. 
                    int pt4index = -1;
                    // Despite its name, maxdist holds the smallest squared distance seen so far,
                    // starting from Double.MaxValue so that the first candidate always replaces
                    // it.
                    double maxdist = Double.MaxValue;
                    for (int i = 0; i < nonPlaneIdx.Count; i++)
                    {
                        // The off-plane vertex nearest the starting corner is taken as the corner
                        // joined to it by a box edge. Squared distances keep the same order as
                        // distances, so the root is not needed.
                        double dist = devDept.Geometry.Point3D.DistanceSquared(retval[0], boxMesh.Vertices[nonPlaneIdx[i]]);
                        if (dist < maxdist)
                        {
                            maxdist = dist;
                            pt4index = i;
                        }
                    }


                    // pt4index stays -1 only when no off-plane vertex was collected.
                    if (pt4index == -1) retval = null; //the last 4 not on plane don't make sense. 
                    else
                    {
                        
                        // Indices modulo 4 walk the other three off-plane vertices from the second
                        // corner. For example, pt4index 2 gives 3, 0, 1. The same triVector1 keeps
                        // both faces in the same rotational sense, so vertices 5 to 7 line up with
                        // 1 to 3.
                        var corner2planePts = orderVerticesOnSquare(boxMesh.Vertices[nonPlaneIdx[pt4index]], 
                                          triVector1,
                                          boxMesh.Vertices[nonPlaneIdx[(pt4index + 1) % 4]],
                                          boxMesh.Vertices[nonPlaneIdx[(pt4index + 2) % 4]],
                                          boxMesh.Vertices[nonPlaneIdx[(pt4index + 3) % 4]]);

                        retval[4] = boxMesh.Vertices[nonPlaneIdx[pt4index]];
                        retval[5] = corner2planePts[0];
                        retval[6] = corner2planePts[1];
                        retval[7] = corner2planePts[2];
                    }
                }
            }

            return retval; 
      
        }






        /// <summary>
        /// write slope limits
        /// </summary>
        private void write_slope_limits()
        {
            var prj = this.project;
            // Applied properties are checked against the first stage only.
            Stage stage = prj.Stages.First();
            // Only leaves with one of the five slope-limit roles are kept. Each must have a
            // non-null property on that stage that is not the excavated material.
            var slope_limits = prj.SlideModelGraph.getModelLeaves().Where(n => ((n.Role == CAD3DGraph.SLOPELIMIT_ROLE || n.Role == CAD3DGraph.SLOPELIMITAREA_ROLE || n.Role == CAD3DGraph.SLOPELIMITENTITY_ROLE
                || n.Role == CAD3DGraph.SLOPELIMITZSURFACE_ROLE || n.Role == CAD3DGraph.SLOPELIMITNPSURFACE_ROLE)
                && (n.AppliedProperties.ProjectContainsStage(stage) && n.AppliedProperties[stage] != null
                && n.AppliedProperties[stage] != prj.ExcavatedMaterialOb()))).ToList();

            // With no slope limits, the section is left out entirely, including its blank line and
            // header.
            if (slope_limits.Count == 0) return;

            fw.WriteLine("");
            fw.WriteLine("slope limits:");
            // The count written here covers every filtered node, while slc_cnt below numbers only
            // the entries actually written, starting at 1.
            fw.WriteLine("\tnumslopelimits: " + slope_limits.Count);
            int slc_cnt = 0; 
            foreach (var n in slope_limits)
            {
                SlopeLimitData currSlc = null;
                // A node is skipped if it is not a SlopeLimitGeometryNode, if its entity is not a
                // Solid, Mesh or LinearPath, or if it has no current property.
                if (!(n is SlopeLimitGeometryNode)) continue;
                currSlc = (n as SlopeLimitGeometryNode).current_property;

                if (!(n.CleanEntity is devDept.Eyeshot.Entities.Solid || n.CleanEntity is devDept.Eyeshot.Entities.Mesh || n.CleanEntity is devDept.Eyeshot.Entities.LinearPath))
                    continue;
                if (currSlc == null) continue;

                slc_cnt += 1;
                fw.WriteLine("\t\tslope limit " + slc_cnt);


                var tp = "";
                // A limit type with no case here leaves tp empty, and "type: " is written with no
                // value.
                switch (currSlc.LimitType) //convert 
                {
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE: tp = "inside"; break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE: tp = "outside"; break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING: tp = "intersect"; break ;
                    
                }

                fw.WriteLine("\t\t\ttype: " + tp);

                // Projection limits are written as the vertices of the path built by
                // construct_surface. Any other result entity stops the whole write with an
                // exception.
                if (n.Role == CAD3DGraph.SLOPELIMIT_ROLE) //projection
                {
                    fw.WriteLine("\t\t\tgeometry: projection");
                    var final = SlopeLimitGeometryNode.construct_surface((n as SlopeLimitGeometryNode), true);
                    if (!(final is devDept.Eyeshot.Entities.LinearPath))
                    {
                        throw new Exception("Error writing geometry.");
                    }
                    fw.WriteLine("\t\t\tnum_vertices: " + (final as devDept.Eyeshot.Entities.LinearPath).Vertices.Count());
                    for (int i = 0; i < (final as devDept.Eyeshot.Entities.LinearPath).Vertices.Count(); i++)
                    {
                        var pt = (final as devDept.Eyeshot.Entities.LinearPath).Vertices[i];
                        // Vertices are numbered from 1 and written as "index<tab> x, y, z". For
                        // example, the first point (2,3,4) is written as "1\t 2, 3, 4" after four
                        // tabs.
                        fw.WriteLine("\t\t\t\t" + (i + 1) + "\t " + pt.X + ", " + pt.Y + ", " + pt.Z);
                    }
                }
                else if (n.Role == CAD3DGraph.SLOPELIMITZSURFACE_ROLE)
                {
                    fw.WriteLine("\t\t\tgeometry: surface");

                    // A z-limit surface whose entity is not a Mesh writes only its geometry line,
                    // with no z range or triangles.
                    if (n.CleanEntity is devDept.Eyeshot.Entities.Mesh)
                    {
                        var trimesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                        fw.WriteLine("\t\t\tzmin: " + (n as SlopeLimitZLimitSurfaceNode).current_property.min_z);
                        fw.WriteLine("\t\t\tzmax: " + (n as SlopeLimitZLimitSurfaceNode).current_property.max_z);
                        fw.WriteLine("\t\t\tnumtriangles: " + trimesh.Triangles.Count());
                        for (int i = 0; i < trimesh.Triangles.Count(); i++)
                        {
                            var tri = trimesh.Triangles[i];
                            // Triangle corners are shifted by the global offset before lookup,
                            // because pts_idx is keyed by offset points. Equal coordinates are
                            // needed for the lookup to succeed.
                            var v0 = trimesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var v1 = trimesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var v2 = trimesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            // A corner with no pts_idx entry stops the write with an exception
                            // naming the slope limit. No partial triangle list is finished.
                            if (!pts_idx.ContainsKey(v0) || !pts_idx.ContainsKey(v1) || !pts_idx.ContainsKey(v2))
                            {
                                throw new Exception("Error writing geometry. Could not find the parent geometry of slope limit " + (n as SlopeLimitZLimitSurfaceNode).current_property.Name);
                            }
                            // Each triangle refers to vertices by index, with 1 added to the
                            // pts_idx value. For example, values 0, 5 and 7 are written as
                            // "[1,6,8]".
                            fw.WriteLine("\t\t\t\t" + (i + 1) + "  vertices: [" + (pts_idx[v0] + 1) + "," + (pts_idx[v1] + 1) + "," + (pts_idx[v2] + 1) + "]");
                        }
                    }
                }
                else if(n.Role == CAD3DGraph.SLOPELIMITNPSURFACE_ROLE) 
                {
                    fw.WriteLine("\t\t\tgeometry: surface");

                    // This case matches the z-limit case except for the zmin and zmax lines; a
                    // non-mesh entity again writes only the geometry line.
                    if (n.CleanEntity is devDept.Eyeshot.Entities.Mesh)
                    {
                        var trimesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                        fw.WriteLine("\t\t\tnumtriangles: " + trimesh.Triangles.Count());
                        for (int i = 0; i < trimesh.Triangles.Count(); i++)
                        {
                            var tri = trimesh.Triangles[i];
                            var v0 = trimesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var v1 = trimesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var v2 = trimesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            if (!pts_idx.ContainsKey(v0) || !pts_idx.ContainsKey(v1) || !pts_idx.ContainsKey(v2))
                            {
                                throw new Exception("Error writing geometry. Could not find the parent geometry of slope limit " + (n as SlopeLimitNonProjectionSurfaceNode).current_property.Name);
                            }
                            fw.WriteLine("\t\t\t\t" + (i + 1) + "  vertices: [" + (pts_idx[v0] + 1) + "," + (pts_idx[v1] + 1) + "," + (pts_idx[v2] + 1) + "]");
                        }
                    }
                }
                else if (n.Role == CAD3DGraph.SLOPELIMITAREA_ROLE)
                {
                    fw.WriteLine("\t\t\tgeometry: box");
                    if (n.CleanEntity is devDept.Eyeshot.Entities.Mesh)
                    {
                        // The box mesh gets the global offset before ordering, so the corners
                        // written below are already shifted.
                        var orgm = (n as SlopeLimitAreaNode).GeomGraph.ApplyGlobalOffset(n.CleanEntity, true) as devDept.Eyeshot.Entities.Mesh;  
                        // A mesh that is not an 8-vertex, 12-triangle box gives null here, and
                        // this aborts the write.
                        var plist = orderVerticesForEngineBox(orgm); 
                        if (plist == null)
                        {
                            throw new Exception("Error writing geometry.");
                        }
                        // num_vertices is always 8 for a box that was ordered successfully.
                        fw.WriteLine("\t\t\tnum_vertices: " + plist.Length);
                        for (int i = 0; i < plist.Length; i++)
                        {
                            var pt = plist[i];
                            fw.WriteLine("\t\t\t\t" + (i + 1) + "\t " + pt.X + ", " + pt.Y + ", " + pt.Z);
                        }
                    }
                }
                else if (n.Role == CAD3DGraph.SLOPELIMITENTITY_ROLE)
                {
                    
                    // Volume limits are written as triangles indexed through pts_idx, like the
                    // surfaces above. A non-mesh entity writes only this geometry line.
                    fw.WriteLine("\t\t\tgeometry: volume");

                    if (n.CleanEntity is devDept.Eyeshot.Entities.Mesh)
                    {
                        var trimesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                        fw.WriteLine("\t\t\tnumtriangles: " + trimesh.Triangles.Count());
                        for (int i = 0; i < trimesh.Triangles.Count(); i++)
                        {
                            var tri = trimesh.Triangles[i];
                            var v0 = trimesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var v1 = trimesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var v2 = trimesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            if (!pts_idx.ContainsKey(v0) || !pts_idx.ContainsKey(v1) || !pts_idx.ContainsKey(v2))
                            {
                                throw new Exception("Error writing geometry. Could not find the parent geometry of slope limit " + (n as SlopeLimitEntityNode).current_property.Name);
                            }
                            fw.WriteLine("\t\t\t\t" + (i + 1) + "  vertices: [" + (pts_idx[v0] + 1) + "," + (pts_idx[v1] + 1) + "," + (pts_idx[v2] + 1) + "]");
                        }
                    }
                }
            }  
            // This blank line closes the slope-limit section and is reached only when at least one
            // slope limit passed the filter.
            fw.WriteLine();
        }

        #endregion
    }
}
