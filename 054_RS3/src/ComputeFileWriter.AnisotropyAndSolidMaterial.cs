/*
 * Builds the text that the compute file writer emits for one solid material at a stage. The output
 * has a header line, one line of physical properties, stiffness and strength blocks,
 * datum-dependent cohesion and friction lines, unsaturated and hydraulic parts. For materials
 * whose anisotropy is defined by surfaces, it also finds each used surface's normal at a given
 * finite element. Each surface mesh is turned into triangle centroids and an R-tree of triangle
 * boxes the first time it is needed, and kept in caller-supplied dictionaries for later elements.
 * The surface lookups depend on the writer's shared usedAnisotropicSurfaceID,
 * anisotropicSurfaceID_to_Ctr and anisotropicSurfaceID_to_Tri fields.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace RS3
{
    //this class will write the result file in whatever format the compute file is actually in
    //present day version is text file
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Returns an empty string unless some datum dependency is in use. Lines are produced only
        /// for a plastic Mohr-Coulomb material whose stiffness is not Duncan-Chang hyperbolic: one
        /// for cohesion and one for friction angle, each only if that dependency is in use, each
        /// led by two spaces and ending in a newline.
        /// </summary>
        private string get_datum_dependent(MaterialData m)
        {
            string ret = "";
            if (!m.IsAnyDatumDependencyInUse()) { return ret; }

            if(m.StrengthType == MaterialStrengthType.MOHR_COULOMB && m.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC && (m.Strength as MohrCoulombStrength).IsPlastic)
            {
                if (m.DatumDependencyList[DatumDependencyIndex.COHESION].inuse)
                {
                    CohesionDatumDependency cd = m.DatumDependencyList[DatumDependencyIndex.COHESION] as CohesionDatumDependency;
                    // Type code 0 means a depth datum; any other datum type is written as 1.
                    int cIType = cd.datum_type == DepthRadial.Depth ? 0 : 1;
                    double CChange = cd.peak_change;
                    double Cdatum = cd.datum;
                    double Ccenter_x = cd.Center.X;
                    double Ccenter_y = cd.Center.Y;
                    double Ccenter_z = cd.Center.Z;
                    double Rcohesion = cd.residual_change;
                    bool CchangeFlag = true; //this is always true
                    bool CcutoffFlag = cd.peak_cutoff;
                    double Cpeak_cutoff = cd.peak_cutoff_value;
                    bool Rcut_flag = cd.residual_cutoff;
                    double Rcut = cd.residual_cutoff_value;

                    // Depth lines carry the datum value and radial lines carry the centre
                    // coordinates instead; a datum type that is neither adds no line. Flags are
                    // written as 0 or 1.
                    if (cd.datum_type == DepthRadial.Depth)
                    {
                        ret += $"  Ctype: {cIType} CChange: {CChange} Cdatum: {Cdatum} ResCchange: {Rcohesion} CchangeFlag: {System.Convert.ToInt32(CchangeFlag)} CcutoffFlag: {System.Convert.ToInt32(CcutoffFlag)} Ccutoff: {Cpeak_cutoff} ResCcutFlag: {System.Convert.ToInt32(Rcut_flag)} ResCcutoff: {Rcut}{Environment.NewLine}";
                    }
                    else if (cd.datum_type == DepthRadial.Radial)
                    {
                        ret += $"  Ctype: {cIType} CChange: {CChange} CCenterX: {Ccenter_x} CCenterY: {Ccenter_y} CCenterZ: {Ccenter_z} ResCchange: {Rcohesion} CchangeFlag: {System.Convert.ToInt32(CchangeFlag)} CcutoffFlag: {System.Convert.ToInt32(CcutoffFlag)} Ccutoff: {Cpeak_cutoff} ResCcutFlag: {System.Convert.ToInt32(Rcut_flag)} ResCcutoff: {Rcut}{Environment.NewLine}";
                    }
                }

                // The friction angle block follows the cohesion block exactly, with P-prefixed
                // keys in the same order.
                if(m.DatumDependencyList[DatumDependencyIndex.FRICTION_ANGLE].inuse)
                {
                    FrictionAngleDatumDependency fd = m.DatumDependencyList[DatumDependencyIndex.FRICTION_ANGLE] as FrictionAngleDatumDependency;
                    int pIType = fd.datum_type == DepthRadial.Depth ? 0 : 1;
                    double Phichange = fd.peak_change;
                    double Phidatum = fd.datum;
                    double Pcenter_x = fd.Center.X;
                    double Pcenter_y = fd.Center.Y;
                    double Pcenter_z = fd.Center.Z;
                    double Rphi = fd.residual_change;
                    bool PhichangeFlag = true;// this is always true
                    bool PhicutFlag = fd.peak_cutoff;
                    double Peak_cutoff = fd.peak_cutoff_value;
                    bool Rphi_flag = fd.residual_cutoff;
                    double Rcut = fd.residual_cutoff_value;

                    if (fd.datum_type == DepthRadial.Depth)
                    {
                        ret += $"  Ptype: {pIType} Phichange: {Phichange} Phidatum: {Phidatum} ResPhichange: {Rphi} PhichangeFlag: {System.Convert.ToInt32(PhichangeFlag)} PhicutFlag: {System.Convert.ToInt32(PhicutFlag)} Phicut: {Peak_cutoff} ResPhicutFlag: {System.Convert.ToInt32(Rphi_flag)} ResPhicut: {Rcut}{Environment.NewLine}";
                    }
                    else if (fd.datum_type == DepthRadial.Radial)
                    {
                        ret += $"  Ptype: {pIType} Phichange: {Phichange} PCenterX: {Pcenter_x} PCenterY: {Pcenter_y} PCenterZ: {Pcenter_z} ResPhichange: {Rphi} PhichangeFlag: {System.Convert.ToInt32(PhichangeFlag)} PhicutFlag: {System.Convert.ToInt32(PhicutFlag)} Phicut: {Peak_cutoff} ResPhicutFlag: {System.Convert.ToInt32(Rphi_flag)} ResPhicut: {Rcut}{Environment.NewLine}";
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// True only when the strength is one of the three anisotropic kinds and its definition is
        /// SURFACE; a null material or a strength object of another class falls through to false.
        /// </summary>
        private bool is_material_anisotropic_surface(MaterialData m)
        {
            if(m?.StrengthType == MaterialStrengthType.ANISOTROPIC_LINEAR && (m.Strength as AnisotropicLinearStrength) != null)
            {
                AnisotropicLinearStrength anisotropic_linear_strength = m.Strength as AnisotropicLinearStrength;
                return anisotropic_linear_strength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE;
            }
            else if (m?.StrengthType == MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR && (m.Strength as SnowdenAnisotropicLinearStrength) != null)
            {
                SnowdenAnisotropicLinearStrength snowden_anisotropic_linear_strength = m.Strength as SnowdenAnisotropicLinearStrength;
                return snowden_anisotropic_linear_strength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE;
            }
            else if (m?.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
            {
                var general_anisotropic_strength = (m.Strength as GeneralizedAnisotropicStrength);
                if(general_anisotropic_strength != null)
                {
                    GeneralizedAnisotropicStrengthFunction func = null;
                    try
                    {
                        // Any exception from looking up the selected function makes the material
                        // count as not surface-defined.
                        func = _anisotropic_functions[general_anisotropic_strength.SelectedFunctionID];
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return func.anisotropyDefinition == eAnisotropyDefinition.SURFACE;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the polygon closest to pt. When pt lies inside a polygon's region and that polygon
        /// beats the best so far, the distance is to the projection onto its fitted plane.
        /// Otherwise the distance is to its nearest edge. Strict comparisons keep the earlier
        /// polygon on ties. Polygons whose fitting or region building throws are skipped, so an
        /// empty or wholly failing list gives null. Example: a point 0.2 above one triangle's
        /// interior and 0.5 from another's nearest edge selects the first.
        /// </summary>
        private static List<Point3D> FindNearestPlanarPolyon(Point3D pt, IList<List<Point3D>> planar_polygons)
        {
            double min_dist = double.MaxValue;
            List<Point3D> min_poly = null;

            foreach (List<Point3D> pl in planar_polygons)
            {
                try
                {
                    Plane plane = Utility.FitPlane(pl);
                    Point2D projected_pt = plane.Project(pt);
                    Point3D min_pt_on_poly = plane.PointAt(projected_pt);
                    Region reg = new Region(new LinearPath(pl));
                    // The region is regenerated before the inside test is run on it.
                    reg.Regen(0);
                    double dist = pt.DistanceTo(min_pt_on_poly);
                    if (reg.IsPointInside(pt) && dist < min_dist)
                    {
                        min_dist = dist;
                        min_poly = pl;
                    }
                    //check segments
                    else
                    {
                        double min_dist_seg = double.MaxValue;
                        // Edges run between consecutive vertices, and the last vertex joins back
                        // to the first, so the closing edge is checked too. For the triangles
                        // passed in, this gives all three edges.
                        for (int idx = 0; idx < pl.Count(); idx++)
                        {
                            int jdx = (idx + 1) % pl.Count();
                            Segment3D seg = new Segment3D(pl[idx], pl[jdx]);
                            // ClosestPointTo gives a parameter along the segment, which PointAt
                            // turns back into a point so a distance can be measured.
                            double seg_min_projected_u_ctr = seg.ClosestPointTo(pt);
                            Point3D seg_min_pt_ctr = seg.PointAt(seg_min_projected_u_ctr);
                            double tmp_min_dist_seg = pt.DistanceTo(seg_min_pt_ctr);
                            if (tmp_min_dist_seg < min_dist_seg)
                            {
                                min_dist_seg = tmp_min_dist_seg;
                            }
                        }
                        if (min_dist_seg < min_dist)
                        {
                            min_dist = min_dist_seg;
                            min_poly = pl;
                        }
                    }
                }
                catch (Exception e)
                {
                    var err_msg = e.Message;
                }
            }
            return min_poly;
        }

        /// <summary>
        /// The normal is read from the X, Y and Z coefficients of the plane equation of a region
        /// built and regenerated from the polygon; it is not rescaled here.
        /// </summary>
        private static Vector3D GetPlanarPolygonNormal(IList<Point3D> polygon)
        {
            Region reg = new Region(new LinearPath(polygon));
            reg.Regen(0);
            return new Vector3D(reg.Plane.Equation.X, reg.Plane.Equation.Y, reg.Plane.Equation.Z);
        }

        /// <summary>
        /// Gives an empty list for materials that are not surface-anisotropic. Every surface from
        /// get_ani_surface_list must be a model leaf, or writing stops with an exception naming the
        /// node. Surfaces that return null are left out. Each entry pairs the surface's number from
        /// usedAnisotropicSurfaceID with its normal near element eID.
        /// </summary>
        private IList<Tuple<int, Vector3D>> get_anisotropic_surface_normals(MaterialData m, int eID)
        {
            List<Tuple<int, Vector3D>> ret = new List<Tuple<int, Vector3D>>();
            if (!is_material_anisotropic_surface(m))
            {
                return ret;
            }

            foreach (var aS in get_ani_surface_list())
            {
                var node = project.GeomGraph.getNodeFromID(aS);
                if (!project.GeomGraph.IsModelLeaf(node as LORRAVIA.GeometryNode))
                {
                    throw new Exception("The compute file writing is trying to include an invalid anisotropic surface "
                        + node.Name + ". Please contact the tech support team of Contoso Geotech for further assistance.");
                }
                var anisotropic_surface_normal = GetAnisotropicSurfaceNormal(m, eID, aS);
                if (anisotropic_surface_normal != null)
                {
                    ret.Add(anisotropic_surface_normal);
                }
            }
            return ret;
        }

        /// <summary>
        /// A surface not registered in usedAnisotropicSurfaceID gives null, so the caller leaves it
        /// out.
        /// </summary>
        private Tuple<int, Vector3D> GetAnisotropicSurfaceNormal(MaterialData m, int eID, string surfaceID)
        {
            if (!usedAnisotropicSurfaceID.ContainsKey(surfaceID))
            {
                return null;
            }
            else
            {
                // The shared dictionaries are passed in so that a surface's triangulation built
                // for one element is reused for the next.
                var norm = GetAnisotropicSurfaceNormalVector(m, eID, surfaceID, project.RS3ModelGraph, anisotropicSurfaceID_to_Ctr, anisotropicSurfaceID_to_Tri);
                return Tuple.Create(usedAnisotropicSurfaceID[surfaceID], norm);
            }
        }

        /// <summary>
        /// Returns null when the ID is not a geometry node or the node has no clean entity, and
        /// also when m is null while the cache is being built. On the first request for a surface,
        /// the entity is meshed. Each triangle's centroid goes into a list, and the triangle itself
        /// goes into an R-tree keyed by its bounding box. Both are stored under the node UID. The
        /// triangle nearest the element centre then gives the normal.
        /// </summary>
        public static Vector3D GetAnisotropicSurfaceNormalVector(MaterialData m, int eID, string surfaceID, RS3ModelGraph graph, Dictionary<string, List<Point3D>> anisotropicSurfaceIDToCtr, Dictionary<string, RTree<List<Point3D>>> anisotropicSurfaceIDToTri)
        {
            if (!(graph.getNodeFromID(surfaceID) is LORRAVIA.GeometryNode node))
            {
                return null;
            }
            if (!anisotropicSurfaceIDToCtr.ContainsKey(node.UID) || !anisotropicSurfaceIDToTri.ContainsKey(node.UID))
            {
                var entity = node.CleanEntity;
                if (entity == null)
                {
                    return null;
                }
                var mesh = LORRAVIA.Geometer.ConvertToMesh(entity);
                if (m == null)
                {
                    return null;
                }
                double mesh_grid_size = LORRAVIA.Geometer.getTolerance(mesh);
                List<Point3D> ctrs = new List<Point3D>();
                RTree<List<Point3D>> triangles = new RTree<List<Point3D>>();
                Point3D min_pt = null, max_pt = null;
                foreach (IndexTriangle ind_tri in mesh.Triangles)
                {
                    // Vertices are cloned, so the cached triangles hold their own points rather
                    // than the mesh's.
                    Point3D sp = ((mesh.Vertices[ind_tri.V1] as Point3D).Clone() as Point3D);
                    Point3D ep = (mesh.Vertices[ind_tri.V2] as Point3D).Clone() as Point3D;
                    Point3D hp = (mesh.Vertices[ind_tri.V3] as Point3D).Clone() as Point3D;
                    ctrs.Add((sp + ep + hp) / 3);
                    List<Point3D> pl = new List<Point3D>() { sp, ep, hp };
                    LORRAVIA.Geometer.ComputeBoundingBoxMinSize(pl, mesh_grid_size, out min_pt, out max_pt);
                    //need a small tolerance in three dimensions as well
                    var min = new Dallatix.RTree.Rectangle(min_pt.X, min_pt.Y, max_pt.X, max_pt.Y, min_pt.Z, max_pt.Z);
                    triangles.Add(min, pl);
                }
                anisotropicSurfaceIDToCtr[node.UID] = ctrs;
                anisotropicSurfaceIDToTri[node.UID] = triangles;
            }
            List<Point3D> pt_ctrs = anisotropicSurfaceIDToCtr[node.UID];
            RTree<List<Point3D>> tri_ctrs = anisotropicSurfaceIDToTri[node.UID];
            Point3D ePt = graph.FEMeshNode.Msh.GetElementCentre(eID);
            // The search radius is the distance from the element centre to the nearest triangle
            // centroid, widened by 10 percent. Example: a smallest squared distance of 4 gives 2,
            // then a radius of 2.2.
            double closest_node_dist = (from p in pt_ctrs
                                        select Point3D.DistanceSquared(p, ePt)).Min();
            closest_node_dist = Math.Sqrt(closest_node_dist);
            // The margin lets in triangles whose centroid is slightly farther away but whose
            // surface may be nearer the element.
            closest_node_dist *= 1.1;
            Dallatix.RTree.Point tree_point = new Dallatix.RTree.Point(ePt.X, ePt.Y, ePt.Z);
            var planar_polygons = tri_ctrs.Nearest(tree_point, closest_node_dist);
            List<Point3D> intersected_planar_polygon = FindNearestPlanarPolyon(ePt, planar_polygons);

            // If no candidate within the radius yields a polygon, every triangle in the tree is
            // searched instead.
            if (intersected_planar_polygon == null)
            {
                var tree_bounds = tri_ctrs.Intersects(tri_ctrs.getBounds());
                intersected_planar_polygon = FindNearestPlanarPolyon(ePt, tree_bounds);
            }

            return GetPlanarPolygonNormal(intersected_planar_polygon);
        }

        /// <summary>
        /// Undrained only when the project has groundwater settings with a method other than none,
        /// both arguments are non-null, and the material behaves as undrained at that stage.
        /// </summary>
        private bool is_undrained(MaterialData m, LORRAVIA.Stage s)
        {
            if (project?.GWSetting == null)
            {
                return false;
            }
            if (project.GWSetting.Method == LORRAVIA.GWMethod.GW_NONE)
            {
                return false;
            }
            if (m == null || s == null)
            {
                return false;
            }
            return m.MaterialBehaviorAtStage(s) == MaterialData.MaterialBehaviorTypes.UNDRAINED;
        }

        private static bool BlockModelImportedInProject(RS3Project proj)
        {
            return proj.PropertyFunctions.HasBlockModels();
        }

        /// <summary>
        /// Writes the material name, a " solid properties:" line and one long properties line. A
        /// user-defined material then gets only its user parameters. Any other material gets
        /// stiffness, strength, datum-dependent and unsaturated parts. Hydraulic data is appended
        /// in both cases.
        /// </summary>
        private string write_solid_material(string material_name, MaterialData m, LORRAVIA.Stage s)
        {
            RS3Project p = project;
            string ret = "";
            ret += material_name + Environment.NewLine;
            ret += " solid properties:" + Environment.NewLine;

            // Solid body force is on when initial loading is body force only or field plus body.
            int body_force_bool = m.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY || m.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY ? 1 : 0;

            //assume the GWSetting is updated and also reflected in the UI
            int body_force_fluid = (p.GWSetting.Method == LORRAVIA.GWMethod.GW_STEADYSTATE || p.GWSetting.Method == LORRAVIA.GWMethod.GW_STEADYSTATE) && p.GWSetting.is_add_fluid_body_force ? 1 : 0;

            var porosity = m.Hydraulic.GetPorosity();
            // Uses the dry unit weight when a moisture unit weight is available; otherwise it
            // removes the pore fluid share from the unit weight.
            var rhoS = m.InitialConditions.IsMoistureUnitWeightAvailable() ? m.InitialConditions.DryUnitWeight : m.InitialConditions.UnitWeight - p.GWSetting.PoreFluidWeight * porosity;

            // Dividing by (1 - porosity) times gravity turns the solid unit weight into a grain
            // density. Example: unit weight 20, fluid weight 9.81, porosity 0.3, gravity 9.81
            // gives 17.057 / 6.867, about 2.484. Options that are off are written as 1e25. The
            // material's negative pore pressure limit takes precedence over the project cutoff,
            // and 0 is written when neither is set.
            ret += "  rhoS: " + rhoS / ((1 - porosity) * p.AnalysisSetting.GravityMagnitude()) + 
                "  rhoF: " + p.GWSetting.PoreFluidWeight / p.AnalysisSetting.GravityMagnitude() + 
                "  porosity: " + porosity + "  Ks: " + m.SolidParticleBulkModulus + 
                "  Kf: " + p.GWSetting.fluid_bulk_modulus + 
                "  BodyForceSolid: " + body_force_bool +
                "  BodyForceFluid: " + body_force_fluid + 
                "  ResetStress: " + Convert.ToInt32(m.ResetElementStressOnMaterialChange) + 
                "  isUndrained: " + Convert.ToInt32(is_undrained(m, s)) +
                "  Gravity: " + p.AnalysisSetting.GravityMagnitude().ToString() +
                "  saturatedUnitWeight: " + (m.InitialConditions.UseMoistureUnitWeight ? m.InitialConditions.SaturatedUnitWeight : 1e25) +
                "  moistUnitWeight: " + (m.InitialConditions.UseMoistureUnitWeight ? m.InitialConditions.MoistureUnitWeight : 1e25) +
                "  useAlphaBiot: " + Convert.ToInt32(m.Hydraulic.UseBiotCoefficient) +
                "  customizedAlphaBiot: " + ((m.Hydraulic.UseBiotCoefficient && m.Hydraulic.UseCustomBiotCoefficient) ? m.Hydraulic.BiotCoefficient : 1e25) +
                "  negative_pp_cutoff: " + Convert.ToInt32(m.Hydraulic.UseMaxNegativePWP || p.GWSetting.IsNegativePorePressureCutoff) +
                "  negative_pp_cutoff_value: " + (m.Hydraulic.UseMaxNegativePWP ? m.Hydraulic.MaxNegativePWP : (p.GWSetting.IsNegativePorePressureCutoff ? p.GWSetting.NegativePorePressureCutoff : 0)) +
                Environment.NewLine;

            //write all the strengths and their parameters
            //Mohr Coulomb write with peak residual values

            if (m.isUserDefinedMaterial)
            {
                // User-defined materials skip the stiffness, strength, datum and unsaturated
                // blocks.
                ret += get_material_user_defined_parameters(m, s) + Environment.NewLine;
            }
            else
            {
                //check if block model is imported in project
                bool is_block_model_imported = BlockModelImportedInProject(project);

                // For these constitutive models, no stiffness block is written on this path.
                if (!(m.StrengthType == MaterialStrengthType.CH_SOIL || m.StrengthType == MaterialStrengthType.CY_SOIL || m.StrengthType == MaterialStrengthType.DOUBLE_YIELD || m.StrengthType == MaterialStrengthType.HARDENING_SOIL || m.StrengthType == MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS || m.StrengthType == MaterialStrengthType.SOFT_SOIL || m.StrengthType == MaterialStrengthType.SOFT_SOIL_CREEP || m.StrengthType == MaterialStrengthType.SWELLING_ROCK || m.StrengthType == MaterialStrengthType.NORSAND || m.StrengthType == MaterialStrengthType.MANZARI_AND_DAFALIAS))
                {
                    ret += get_material_stiffness(m, s, is_block_model_imported, false) + Environment.NewLine;
                }
                // With unloading on, the unloading stiffness is written first, followed by a
                // second stiffness block requested in reloading mode.
                if (m.Stiffness.UseUnloading)
                {
                    ret += " Elastic_Unloading: " + m.Stiffness.UnloadingStiffness + Environment.NewLine;
                    //we need to write out the expected stiffness when it is in reloading mode
                    ret += get_material_stiffness(m, s, is_block_model_imported,true) + Environment.NewLine;
                }
                var strength_string = get_material_strength(m, s, is_block_model_imported);
                // A newline follows the strength block only when it is non-empty; the datum lines
                // end in their own newlines.
                ret += strength_string + (strength_string == "" ? "" : Environment.NewLine);
                ret += get_datum_dependent(m);
                ret += get_unsaturated_soil_parameters(m, s);
            }
            // The porosity computed above is passed on, so the hydraulic part uses the same value
            // as the properties line.
            ret += write_solid_material_hydraulic(m, s, porosity);
            return ret;
        }
    }
}
