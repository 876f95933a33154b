/*
 * Writes sections of a plain-text compute file: user-defined trial surfaces (spherical,
 * ellipsoidal, wedge, multiplanar, multiplanar conglomerate, NURBS and general triangulated), the
 * shared vertex list with geology cells, water surfaces, and multiplanar joint settings. Every
 * written point is shifted by project.GeomGraph.GlobalOffset, while normals and direction vectors
 * are written unshifted. Triangles are written as 1-based indices into pts_idx, a point-to-index
 * map that write_geometry also prints as the vertex list; any triangle corner missing from that
 * map stops writing with an exception. Stage filtering uses only the project's first stage, and
 * output goes to the writer fw.
 */
using System.IO;
using System.Windows;
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace Slide3
{
    public partial class Slide3DComputeFileWriter
    {
        /// <summary>
        /// Writes every user-defined surface group in a fixed order: sphere, ellipsoid, wedge,
        /// multiplanar, conglomerate, NURBS, then general surfaces. The first four groups come from
        /// model leaves filtered by role. The last three come from userDefinedSurfaceNodes and are
        /// written whenever the early return is not taken, even if both leaf lists are empty.
        /// </summary>
        void write_user_defined_surfaces()
        {
            // If this is an automatic search we need to write nothing... if 
            // we are doing a multiplanar search, then write only multiplanar
            // surfaces. A taper search is a special kind of automatic search.
            if ((project.SurfOptions.IsAutomaticSearching && 
                 project.SurfOptions.surfaceType != SurfaceOptions.SurfaceType.MULTIPLANAR) || 
                 project.SurfOptions.SurfaceGenerationMethod == SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_TAPER)
                return;
             
            // Only the first stage is checked, so properties applied in later stages do not affect
            // which surfaces are written.
            var stage = project.Stages.First();
            // Keeps surface-role leaves that have a non-null property for the first stage that is
            // not the excavated material object. Spheres, ellipsoids and wedges are all drawn from
            // this list.
            var surfGeomNodes = project.SlideModelGraph.getModelLeaves()
                                       .Where(n => n.Role == CAD3DGraph.SURFACE_ROLE
                                       && n.AppliedProperties.ProjectContainsStage(stage)
                                       && n.AppliedProperties[stage] != null
                                       && n.AppliedProperties[stage] != project.ExcavatedMaterialOb()).ToList();
            // Same filter as above but for multiplanar-role leaves, which feed the "multiplanar
            // surfaces" block.
            var mpGeomNodes = project.SlideModelGraph.getModelLeaves()
                                     .Where(n => n.Role == CAD3DGraph.MULTIPLANAR_ROLE
                                     && n.AppliedProperties.ProjectContainsStage(stage)
                                     && n.AppliedProperties[stage] != null
                                     && n.AppliedProperties[stage] != project.ExcavatedMaterialOb()).ToList();

            bool first_item = true;
            
            // The sphere, ellipsoid, wedge and multiplanar blocks, with their blank separator
            // lines, are written only when at least one surface or multiplanar leaf passed the
            // filter.
            if (surfGeomNodes.Count != 0 || mpGeomNodes.Count != 0)
            {
                fw.WriteLine("");
                first_item = true;

                //write spherical user defined surfaces
                foreach (var node in surfGeomNodes)
                {
                    var uds = node as SurfaceNode;
                    if (uds != null && uds.surface_props is UserDefinedSurfaceData)
                    {
                        if ((uds.surface_props as UserDefinedSurfaceData)?.UDsurfType == SurfaceOptions.SurfaceType.SPHERE)
                        {
                            // The header is written once, before the first sphere. If no node is a
                            // sphere, neither the header nor any sphere rows appear.
                            if (first_item)
                            {
                                fw.WriteLine("spherical surfaces:");
                                first_item = false;
                            }

                            // Assumes a SPHERE type implies UserDefinedSphereData. For example, a
                            // center of (1,2,3) with global offset (100,0,0) is written as x: 101
                            // y: 2 z: 3.
                            var udp = uds.surface_props as UserDefinedSphereData;
                            var pt = udp.Center + project.GeomGraph.GlobalOffset;
                            fw.WriteLine("\tx: " + pt.X + " y: " + pt.Y + " z: " + pt.Z 
                                             + " r: " + udp.radius + " id: " + node.UID);
                        }

                    }
                }
                
                // This separator is written whether or not any sphere was written.
                fw.WriteLine("");
                first_item = true;

                //write ellipsoidal user defined surfaces
                foreach (var node in surfGeomNodes)
                {
                    var uds = node as SurfaceNode;
                    if (uds != null && uds.surface_props is UserDefinedSurfaceData)
                    {
                        if ((uds.surface_props as UserDefinedSurfaceData)?.UDsurfType == SurfaceOptions.SurfaceType.ELLIPSOID)
                        {
                            if (first_item)
                            {
                                fw.WriteLine("ellipsoidal surfaces:");
                                first_item = false;
                            }
                            var udp = uds.surface_props as UserDefinedEllipsoidData;
                            var pt = udp.Center + project.GeomGraph.GlobalOffset;
                            // One row per ellipsoid: the shifted center, the three semi-axes,
                            // three angles, the symmetry angle, and the X and Y components of the
                            // rotation axis.
                            fw.WriteLine("\tx: " + pt.X + " y: " + pt.Y + " z: " + pt.Z 
                                             + " r1: " + udp.axis1 + " r2: " + udp.axis2 + " r3: " + udp.axis3
                                             + " tx: " + udp.angle1 + " ty: " + udp.angle2 + " tz: " + udp.angle3
                                             + " ta: " + udp.symangle+ " ax: " + udp.rotaxis.X + " ay: " + udp.rotaxis.Y
                                             + " id: " + node.UID);
                        }
                    }
                }

                // A blank line is added only if the ellipsoid header was written, because
                // first_item is still false only in that case.
                if (!first_item)
                    fw.WriteLine("");
                first_item = true;

                // The wedge header is written again for each MultiPlanarModel node rather than
                // once. Each wedge block is followed by its own blank line, and first_item is not
                // used in this loop.
                foreach (var node in surfGeomNodes)
                {
                    var uds = node as SurfaceNode;
                    if (uds != null && uds.surface_props is MultiPlanarModel)
                    {
                        fw.WriteLine("wedge surfaces:");
                        MultiPlanarModel md = uds.surface_props as MultiPlanarModel;
                        WriteMultiPlanarUserDefined(fw, md);
                        fw.WriteLine();
                    }
                }
                
                fw.WriteLine();
                first_item = true;

                //write multiplanar user defined surfaces
                foreach (var node in mpGeomNodes)
                {
                    // Nodes in mpGeomNodes that are not MultiplanarSurfaceGeometryNode are skipped
                    // silently.
                    if (node is MultiplanarSurfaceGeometryNode mpNode)
                    {
                        if (first_item)
                        {
                            fw.WriteLine("multiplanar surfaces:");
                            first_item = false;
                        }

                        // The normal stays (0,0,0) when the node has no clean entity or no plane
                        // is found for it.
                        Vector3D normal = new Vector3D();
                        // The plane comes from the entity after the global offset is applied. Its
                        // equation's X, Y and Z (the a, b, c of ax+by+cz+d) are used as the
                        // normal.
                        Plane plane = node.CleanEntity != null ? EntityOperators.Custom.GetPlane(node.GeomGraph.ApplyGlobalOffset(node.CleanEntity,true)) : null;
                        if (plane != null)
                        {
                            normal.X = plane.Equation.X;
                            normal.Y = plane.Equation.Y;
                            normal.Z = plane.Equation.Z;
                        }
                        // If the applied property is not MultiplanarSurfaceData, no row is written
                        // for this node, although the header may already have been written.
                        var data = project?.SlideModelGraph?.AppliedProperty(mpNode) as MultiplanarSurfaceData;
                        if (data != null)
                        {
                            var pt = node.Center + project.GeomGraph.GlobalOffset;
                            // The material is written as the number returned by GetSoilNumber, not
                            // as the raw material ID.
                            fw.WriteLine("\toffset: " + data.Offset + " matid: " + GetSoilNumber(data.MaterialID)
                                         + " x: " + pt.X + " y: " + pt.Y + " z: " + pt.Z 
                                         + " nx: " +  normal.X + " ny: " + normal.Y + " nz: " + normal.Z + " id: " + node.UID);
                        }
                    }
                }

                fw.WriteLine("");
            }

                #region Write USERDEFINED multiplanar conglomerate surfaces

            // In the conglomerate loop first_item is never set to false, so the header line is
            // written before every conglomerate surface.
            first_item = true;

            foreach (var n in userDefinedSurfaceNodes)
            {
                if (n is UserDefinedSurfaceGeometryNode use)
                {
                    if (use.surface_params is UserDefinedInfPlanesData updp)
                    {
                        if (updp.UDsurfType == SurfaceOptions.SurfaceType.MULTIPLANAR_CONGLOMERATE)
                        {
                            if (first_item)
                                fw.WriteLine("multiplanar conglomerate surface:");

                            fw.WriteLine("\tmp_id: " + n.UID);
                            var pt = updp.Center + project.GeomGraph.GlobalOffset;
                            fw.WriteLine("\txc: " + pt.X + " yc: " + pt.Y + " zc: " + pt.Z);
                            fw.WriteLine("\tmp_numplanes: " + updp.numplanes);
                            // numplanes sets how many rows are written, and each row reads index i
                            // from planeA, planeB, planeC and planeD. Each of these must therefore
                            // hold at least numplanes entries.
                            for (int i = 0; i < updp.numplanes; i++)
                            {
                                fw.WriteLine("\tplane_A: " + updp.planeA[i] + " plane_B: " + updp.planeB[i]
                                                          + " plane_C: " + updp.planeC[i] + " plane_D: " + updp.planeD[i]);
                            }
                            fw.WriteLine("");
                        }                       
                    }
                }
            }

            #endregion

                #region Write USERDEFINED nurbs surfaces

            // As in the conglomerate loop, first_item stays true here, so the guarded block below
            // runs for every NURB surface and writes each one in full.
            first_item = true;
            
            foreach (var n in userDefinedSurfaceNodes)
            {
                if (n is UserDefinedSurfaceGeometryNode use)
                {
                    if (use.surface_params is UserDefinedNurbsData udnd)
                    {
                        if (udnd.UDsurfType == SurfaceOptions.SurfaceType.NURB)
                        {
                            if (first_item)
                            {
                                fw.WriteLine("nurbs surfaces:");
                                fw.WriteLine("id: " + n.UID);
                                fw.WriteLine("p: " + udnd.p_degree);
                                fw.WriteLine("q: " + udnd.q_degree);
                                fw.WriteLine("m: " + udnd.m_size);
                                fw.WriteLine("n: " + udnd.n_size);

                                // The origin center is written with the rotation_axis labels and
                                // the net center as the centroid; both are shifted by the global
                                // offset.
                                var ptAxis = udnd.OriginCenter + project.GeomGraph.GlobalOffset;
                                fw.WriteLine("rotation_axis_x: " + ptAxis.X + ", rotation_axis_y: " + ptAxis.Y 
                                                                 + ", rotation_axis_z: " + ptAxis.Z);

                                var ptCentroid = udnd.NetCenter + project.GeomGraph.GlobalOffset;
                                fw.WriteLine("centroid_x: " + ptCentroid.X + ", centroid_y: " + ptCentroid.Y + ", centroid_z: " + ptCentroid.Z);

                                // The dip and strike vectors are directions, so they are written
                                // without the global offset.
                                fw.WriteLine("dipvec_x: " + udnd.dipvec.X + ", dipvec_y: " + udnd.dipvec.Y 
                                                          + ", dipvec_z: " + udnd.dipvec.Z);

                                fw.WriteLine("strikevec_x: " + udnd.strvec.X + ", strikevec_y: " + udnd.strvec.Y 
                                                              + ", strikevec_z: " + udnd.strvec.Z);

                                // These two fields are fixed: random generation is off and the
                                // control points come from cnet, not a count.
                                fw.WriteLine("randomGeneration: no");
                                fw.WriteLine("numControlPoints: 0");

                                // Knots are flagged as specified only when both u and v lists are
                                // nonempty. The knot_u and knot_v lines below are written
                                // regardless of this flag.
                                bool knotsSpecified = (udnd.u_knots.Count > 0 && udnd.v_knots.Count > 0);
                                fw.WriteLine("knotsSpecified: " + (knotsSpecified ? "yes" : "no"));
                                // Weights count as specified only when there is one per control
                                // point. For example, 16 points with 16 weights gives "yes" and a
                                // wcn on each row, while 16 points with 0 or 15 weights gives
                                // "no".
                                bool weightsSpecified = udnd.cnet_weights.Count == udnd.cnet.Count && udnd.cnet_weights.Count > 0;
                                fw.WriteLine("weightsSpecified: " + (weightsSpecified ? "yes" : "no"));

                                for (int i = 0; i < udnd.cnet.Count; i++)
                                {
                                    var pt = udnd.cnet[i] + project.GeomGraph.GlobalOffset;
                                    fw.WriteLine("xcn: " + pt.X + ", ycn: " + pt.Y + ", zcn: " + pt.Z
                                                  + (weightsSpecified ? ", wcn: " + udnd.cnet_weights[i] : ""));                                    
                                }
                                
                                // All u knots are written first, then all v knots, one value per
                                // line.
                                foreach (var knot in udnd.u_knots)
                                {
                                    fw.WriteLine("knot_u: " + knot);                                        
                                }
                                
                                foreach (var knot in udnd.v_knots)
                                {
                                    fw.WriteLine("knot_v: " + knot);
                                }

                                //Extra cutting surfaces
                                if (udnd.csurfs.Count > 0)
                                {
                                    fw.WriteLine("extra_cutting_surfaces:");

                                    // The cutting-surface index is local to this NURBS surface and
                                    // starts at 0.
                                    var curSurfIndex = 0;
                                    foreach (var csurf in udnd.csurfs)
                                    {
                                        fw.WriteLine("cutting_surface_local_index: " + curSurfIndex);
                                        fw.WriteLine("offset_t0: " + csurf.t0_offset + ", offset_t1: " + csurf.t1_offset 
                                            + ", offset_curr: " + csurf.curr_offset);                                            
                                        // Each facet gets one line holding its unshifted normal
                                        // and its three shifted corners. pt1, pt2, pt3 and normal
                                        // are read by index up to numfacets.
                                        for (int i = 0; i < csurf.numfacets; i++)
                                        {
                                            var pt1 = csurf.pt1[i] + project.GeomGraph.GlobalOffset;
                                            var pt2 = csurf.pt2[i] + project.GeomGraph.GlobalOffset;
                                            var pt3 = csurf.pt3[i] + project.GeomGraph.GlobalOffset;
                                            fw.WriteLine("nx: " + csurf.normal[i].X + ", ny: " + csurf.normal[i].Y 
                                                                + ", nz: " + csurf.normal[i].Z + ", x1: " + pt1.X
                                                                + ", y1: " + pt1.Y + ", z1: " + pt1.Z + ", x2: " + pt2.X
                                                                + ", y2: " + pt2.Y + ", z2: " + pt2.Z + ", x3: " + pt3.X
                                                                + ", y3: " + pt3.Y + ", z3: " + pt3.Z + ", ");
                                        }

                                        curSurfIndex++;
                                    }
                                }

                                fw.WriteLine("");
                            }
                        }
                    }
                }
            }
            #endregion

                #region Write USERDEFINED polyhedral surfaces

            // The general group takes every user-defined node whose params are neither NURBS nor
            // infinite-plane data. This includes nodes with null params. Its header is written
            // only once.
            first_item = true;
            
            foreach (var n in userDefinedSurfaceNodes)
            {
                if (n is UserDefinedSurfaceGeometryNode use)
                {
                    var ns = use.surface_params as UserDefinedNurbsData;
                    var ips = use.surface_params as UserDefinedInfPlanesData;
                    if (ns == null && ips == null)
                    {
                        if (first_item)
                        {
                            fw.WriteLine("general surfaces:");
                            first_item = false;
                        }

                        fw.WriteLine("\t\tgeneralsurface: " + (GetGeometryNodeIdentifier(n)));
                        fw.WriteLine("\t\tid: " + n.UID);

                        // Triangles are written only for Solid or Mesh entities. Other entities
                        // get just their identifier and id lines.
                        if (n.CleanEntity is Solid || n.CleanEntity is Mesh)
                        {                            
                            // The entity is converted to a mesh, and each triangle corner is
                            // shifted before being looked up in pts_idx.
                            var surface_mesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                            fw.WriteLine("\t\t\tnumtriangles: " + surface_mesh.Triangles.Count());
                            for (var i = 0; i < surface_mesh.Triangles.Count(); i++)
                            {
                                var tri = surface_mesh.Triangles[i];
                                var p1 = surface_mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                                var p2 = surface_mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                                var p3 = surface_mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                                // Every shifted corner must already be a key in pts_idx; otherwise
                                // the whole write stops with an exception.
                                if(!pts_idx.ContainsKey(p1) || !pts_idx.ContainsKey(p2) || !pts_idx.ContainsKey(p3))
                                {
                                    throw new System.Exception("Error writing geometry.");
                                }                                
                                // Triangle numbers and vertex indices are written 1-based. For
                                // example, a corner stored at pts_idx value 0 appears as 1.
                                fw.WriteLine("\t\t\t\t" + (i + 1) + "  vertices: [" 
                                                        + (pts_idx[p1] + 1) + "," 
                                                        + (pts_idx[p2] + 1) + "," 
                                                        + (pts_idx[p3] + 1) + "]");
                            }
                        }
                    }
                }
            }

            #endregion

            fw.WriteLine("");
        }

        /// <summary>
        /// Writes the global vertex list from pts_idx, then one cell per geology volume. Each cell
        /// has a material and triangles that reference the vertex list by index.
        /// </summary>
        void write_geometry()
        {
            var stage = project.Stages.First();
            // Cells are external volume leaves with role "Geology", a Solid or Mesh entity, and a
            // non-excavated, non-null property for the first stage.
            var volume_geomnodes = project.SlideModelGraph.getExternalVolumeLeaves()
                .Where(n => (n.CleanEntity is Solid || n.CleanEntity is Mesh) 
                && n.Role == "Geology"
                && n.AppliedProperties.ProjectContainsStage(stage)
                && n.AppliedProperties[stage] != null
                && n.AppliedProperties[stage] != project.ExcavatedMaterialOb()).ToList();

            #region Emit the vertices
            fw.WriteLine("");
            fw.WriteLine("vertices:");
            // Vertices are written in pts_idx enumeration order with their stored index plus one.
            // Triangles written anywhere in this file refer to these numbers.
            foreach (var pt in pts_idx)
            {
                var point = pt.Key;
                var idx = pt.Value;
                fw.WriteLine("\t" + (idx + 1) + "\t x: " + point.X + "\t y: " + point.Y + "\t z: " + point.Z);                                                
            }                
            fw.WriteLine();
            #endregion

            fw.WriteLine("cells:");
            // The cell count equals the filtered list's size, and every listed node passes the
            // Solid/Mesh check below.
            fw.WriteLine("\tnumcells: " + (volume_geomnodes.Count()));
            for (int i = 0; i < volume_geomnodes.Count(); i++)
            {
                var n = volume_geomnodes[i];
                if (n.CleanEntity is Solid || n.CleanEntity is Mesh)
                {
                    var matdata = n.AppliedProperties[stage] as MaterialData;
                    int index_lkup = -1;
                    if (matdata != project.ExcavatedMaterialOb())
                    {
                        // Linear search for the material in usedSolidMaterials by ID. The first
                        // match sets the index.
                        for (int j = 0; j < usedSolidMaterials.Count; j++)
                        {
                            if (usedSolidMaterials[j].ID == matdata.ID)
                            {
                                index_lkup = j;
                                break;
                            }
                        }
                    }
                    // The material number is 0 for the excavated material, otherwise the found
                    // position plus one. For example, a match at j=2 is written as soil3, and no
                    // match (-1) gives soil0.
                    int ret_index = (matdata == project.ExcavatedMaterialOb()) ? 0 : index_lkup + 1;

                    // Cell triangles use the same offset-and-lookup rule as the general surfaces,
                    // and a missing corner throws.
                    var cell_mesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                    fw.WriteLine("\t\tcell: " + (i + 1));
                    fw.WriteLine("\t\t\tmaterial: soil" + ret_index);
                    fw.WriteLine("\t\t\tnumtriangles: " + cell_mesh.Triangles.Count());
                    for (var ifct = 0; ifct < cell_mesh.Triangles.Count(); ifct++)
                    {
                        var tri = cell_mesh.Triangles[ifct];
                        var p1 = cell_mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                        var p2 = cell_mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                        var p3 = cell_mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                        if (!pts_idx.ContainsKey(p1) || !pts_idx.ContainsKey(p2) || !pts_idx.ContainsKey(p3))
                        {
                            throw new System.Exception("Error writing geometry.");
                        }
                        fw.WriteLine("\t\t\t\t" + (ifct + 1) +"  vertices: [" 
                                                + (pts_idx[p1]+1) + ","
                                                + (pts_idx[p2]+1) + "," 
                                                + (pts_idx[p3]+1) +"]");
                    }
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes each water surface as a typed, triangulated block whose vertex indices point into
        /// pts_idx.
        /// </summary>
        void write_water_surfaces()
        {
            fw.WriteLine("");
            fw.WriteLine("water surfaces:");
            // numwater counts every node. Nodes that are not Solid or Mesh write no block, and
            // their number i+1 is skipped.
            fw.WriteLine("\tnumwater: " + (waterSurfaceNodes.Count()));
            for (int i = 0; i < waterSurfaceNodes.Count(); i++)
            {
                var n = waterSurfaceNodes[i];

                if (n.CleanEntity is Solid || n.CleanEntity is Mesh)
                {
                    // The type text is read only for the two known water node classes. Any other
                    // node keeps the empty string.
                    var wsurf_type = string.Empty;
                    if (n is WaterSurfaceByLocationNode wnl)
                        wsurf_type = wnl.current_property.role_sub_type;
                    else if (n is WaterSurfaceGeometryNode wng)
                        wsurf_type = wng.current_property.role_sub_type;

                    var cell_mesh = LORRAVIA.Geometer.ConvertToMesh(n.CleanEntity);
                    fw.WriteLine("\t\twater: " + (i + 1));
                    // Type code 0 is a water table and 1 is a piezometric surface. Any other
                    // sub-type, including the empty string, is written as 2.
                    fw.WriteLine("\t\t\ttype: " + ((wsurf_type == CAD3DGraph.WATERTABLE_ROLE) ? "0" :
                                 (wsurf_type == CAD3DGraph.PIEZOSURFACE_ROLE) ? "1" : "2"));
                    fw.WriteLine("\t\t\tnumtriangles: " + cell_mesh.Triangles.Count());
                    for (var ifct = 0; ifct < cell_mesh.Triangles.Count(); ifct++)
                    {
                        var tri = cell_mesh.Triangles[ifct];
                        var p1 = cell_mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                        var p2 = cell_mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                        var p3 = cell_mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                        if (!pts_idx.ContainsKey(p1) || !pts_idx.ContainsKey(p2) || !pts_idx.ContainsKey(p3))
                        {
                            throw new System.Exception("Error writing geometry.");
                        }
                        fw.WriteLine("\t\t\t\t" + (ifct + 1) 
                                                    + "  vertices: [" + (pts_idx[p1] + 1) 
                                                    + "," + (pts_idx[p2] + 1) 
                                                    + "," + (pts_idx[p3] + 1) + "]");
                    }
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Returns the material ID, or the fixed name "Derived Material" for derived materials. The
        /// caller turns this name into a soil number with GetSoilNumber.
        /// </summary>
        string unit_name(MultiPlanarUnit unit)
        {
            var qname = unit.material.ID;
            if (unit.material.isDerivedMaterial) qname = "Derived Material";
            return qname;
        }

        /// <summary>
        /// Returns -1.0 when maximum persistence is off, otherwise the model's max_persistence.
        /// </summary>
        double convert_persistence(MultiPlanarModel model)
        {
            if (!model.is_max_persistence)
                return -1.0;

            return model.max_persistence;
        }

        /// <summary>
        /// Writes the joint settings from the first three multiplanar units as J1, J2 and the basal
        /// joint, so the model must hold at least three units. It writes to the fw passed in, not
        /// the class field.
        /// </summary>
        void WriteMultiPlanarSettings(StreamWriter fw, MultiPlanarModel data)
        {

            var unit1 = data.multiplanar_units[0];
            var unit1name = unit_name(unit1);
            fw.WriteLine("\tJ1_material: " + GetSoilNumber(unit1name));
            fw.WriteLine("\tJ1_normal_x: " + unit1.orientation.X);
            fw.WriteLine("\tJ1_normal_y: " + unit1.orientation.Y);
            fw.WriteLine("\tJ1_normal_z: " + unit1.orientation.Z);
            // Persistence is a model-level value, so J1, J2 and the basal joint all get the same
            // number.
            fw.WriteLine("\tJ1_max_persistence: " + convert_persistence(data));

            var unit2 = data.multiplanar_units[1];
            var unit2name = unit_name(unit2);
            fw.WriteLine("\tJ2_material: " + GetSoilNumber(unit2name));
            fw.WriteLine("\tJ2_normal_x: " + unit2.orientation.X);
            fw.WriteLine("\tJ2_normal_y: " + unit2.orientation.Y);
            fw.WriteLine("\tJ2_normal_z: " + unit2.orientation.Z);
            fw.WriteLine("\tJ2_max_persistence: " + convert_persistence(data));

            var unit3 = data.multiplanar_units[2];
            var unit3name = unit_name(unit3);
            // The basal enabled flag comes from is_checked. The basal material, normal and
            // persistence are written even when the flag is "no".
            fw.WriteLine("\tJ_basal_enabled: " + YesNoString(unit3.is_checked));

            fw.WriteLine("\tJ_basal_material: " + GetSoilNumber(unit3name));
            fw.WriteLine("\tJ_basal_normal_x: " + unit3.orientation.X);
            fw.WriteLine("\tJ_basal_normal_y: " + unit3.orientation.Y);
            fw.WriteLine("\tJ_basal_normal_z: " + unit3.orientation.Z);
            fw.WriteLine("\tJ_basal_max_persistence: " + convert_persistence(data));
            fw.WriteLine("");
        }
    }
}
