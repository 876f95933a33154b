/*
 * Builds a triangle mesh for a plane cut through a stress grid box and interpolates stage results
 * onto it as a contour mesh. The static ConstructContourPlane finds the attached grid box by UID,
 * makes a rectangle on the chosen axis plane from the box corners, and imprints the graph's meshes
 * onto it with StressGridImprinter. It caches the resulting points, triangles and per-triangle
 * UIDs on the supplied view, so later calls skip the imprint step. It then gathers excavated UIDs
 * and passes everything to ProcessContourMeshByRange. InvalidateContourPlane drops that cache and
 * the viewed entity, and subclasses supply the instance ConstructContourPlane and
 * ConstructInterpolator.
 */
using System.Collections.Generic;
using CM2Util;
using System.Linq;
using System;
using devDept.Geometry;
using System.Xml.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using LORRAVIA.Contour;
using EntityOperators.Map;

namespace LORRAVIA
{
    public abstract class ContourPlaneNodeView : GeometryNodeView
    {
        protected readonly CADProjectViewContext _viewContext;
        protected readonly ContourPlaneNode _planeNode;

        protected StressGridBoxInterpolator _stressGridInterpolator;
        protected StressGridBoxFieldPointNode _stressGridBox;
        /// <summary>
        /// Cached imprint output. The per-triangle UID array comes from Partitions, which receives
        /// each imprint mesh paired with its node UID and the plane paired with an empty string.
        /// </summary>
        protected List<Point3D> _contourMeshPoints;
        protected List<IndexTriangle> _contourMeshTriangles;
        protected string[] _triangleIndexToUID;

        /// <summary>
        /// The base receives no entity. The subclass builds the plane at the end, after the grid
        /// box lookup and the InvalidateContours subscription.
        /// </summary>
        public ContourPlaneNodeView(ContourPlaneNode planeNode, CADProjectViewContext viewContext, ILabelFactory labelFactory)
          : base(planeNode, viewContext, viewContext, labelFactory, (Entity)null)
        {
            _viewContext = viewContext;
            _planeNode = planeNode;
            setStressGridBox();
            Transparency = 1;
            planeNode.InvalidateContours += this.InvalidateContourPlane;
            ConstructContourPlane();
        }

        protected void setStressGridBox()
        {
            // If no node matches the attached UID, or the match is of another type, _stressGridBox
            // is left null.
            var stress_grid_nodes = _viewContext.CAD3DProject.GeomGraph.Nodes.Where(n => n.UID == _planeNode.PlaneData.AttachedStressGridNodeUID);
            _stressGridBox = stress_grid_nodes.Any() ? stress_grid_nodes.First() as StressGridBoxFieldPointNode : null;
        }

        /// <summary>
        /// Transparency is fixed: the getter always returns 1, and the setter ignores its value and
        /// stores 1 in the base.
        /// </summary>
        public override double Transparency
        {
            get
            {
                return 1;
            }
            set
            {
                base.Transparency = 1;
            }
        }

        /// <summary>
        /// All three cached arrays have to be cleared, because the builder reuses the cache only
        /// when none of them is null. The interpolator and the viewed entity are dropped so they
        /// get rebuilt as well.
        /// </summary>
        public void InvalidateContourPlane()
        {
            _contourMeshPoints = null;
            _contourMeshTriangles = null;
            _triangleIndexToUID = null;
            _stressGridInterpolator = null;
            setViewedGeometryEntity(null);
        }

        public abstract void ConstructContourPlane();

        public abstract void ConstructInterpolator();

        public static LORRAVIAContourMesh ConstructContourPlane(ContourPlaneNodeData data,
                                                           CADProjectViewContext viewContext,
                                                           IContourPlaneGraph contourPlaneGraph,
                                                           StressGridBoxInterpolator interpolator,
                                                           ContourPlaneNodeView planarNodeView,
                                                           ulong dataType,
                                                           devDept.Geometry.Transformation transf_matrix = null,
                                                           RFCCancellationToken cancellationToken = null)
        {
            var proj = viewContext.CAD3DProject;
            var stress_grid_nodes = proj.GeomGraph.Nodes.Where(n => n.UID == data.AttachedStressGridNodeUID);
            var stress_grid_box = stress_grid_nodes.Any() ? stress_grid_nodes.First() as StressGridBoxFieldPointNode : null;
            var grid_box_params = stress_grid_box?.GeometryPrimitiveParameters as PrimitiveBoxParameters;
            // Cancellation is checked between steps, and a cancelled call returns null rather than
            // a partial mesh.
            if (cancellationToken.NullSafeCancellationRequested())
                return null;
            if (stress_grid_box != null && grid_box_params != null)
            {
                // The interpolator, when given, is initialized here; a null one returns null further down.
                interpolator?.InitializeInterpolationForStage(stress_grid_box.UID, proj, viewContext.CurrentStage);

                List<Point3D> mesh_points;
                List<IndexTriangle> mesh_triangles;
                string[] triangle_uids;
                var imprint_geometry = contourPlaneGraph.GetGeometryForContourPlaneImprint();
                // The cache is reused only when all three parts exist; a partly cleared cache
                // forces a full rebuild.
                if (planarNodeView != null && planarNodeView._contourMeshPoints != null && planarNodeView._contourMeshTriangles != null
                  && planarNodeView._triangleIndexToUID != null)
                {
                    mesh_points = planarNodeView._contourMeshPoints;
                    mesh_triangles = planarNodeView._contourMeshTriangles;
                    triangle_uids = planarNodeView._triangleIndexToUID;
                }
                else
                {
                    // The corner list is a closed rectangle: four corners followed by the first
                    // corner again. For the XY plane with corners (0,0,z) and (10,5,z) and
                    // NonFixedAxisValue 2, the points are (0,0,2), (0,5,2), (10,5,2), (10,0,2),
                    // (0,0,2).
                    List<Point3D> fixedUV = new List<Point3D>();
                    var v0 = grid_box_params.Corner0;
                    var v1 = grid_box_params.Corner1;

                    switch (data.FixedPlaneDefinition)
                    {
                        case ContourPlaneNodeData.eFixedPlaneDefinition.XY_PLANE:
                            fixedUV = new List<Point3D>()
                            {
                    new Point3D(v0.X, v0.Y, data.NonFixedAxisValue),
                    new Point3D(v0.X, v1.Y, data.NonFixedAxisValue),
                    new Point3D(v1.X, v1.Y, data.NonFixedAxisValue),
                    new Point3D(v1.X, v0.Y, data.NonFixedAxisValue),
                    new Point3D(v0.X, v0.Y, data.NonFixedAxisValue)
                            };
                            break;
                        case ContourPlaneNodeData.eFixedPlaneDefinition.XZ_PLANE:
                            fixedUV = new List<Point3D>()
                            {
                    new Point3D(v0.X, data.NonFixedAxisValue, v0.Z),
                    new Point3D(v0.X, data.NonFixedAxisValue, v1.Z),
                    new Point3D(v1.X, data.NonFixedAxisValue, v1.Z),
                    new Point3D(v1.X, data.NonFixedAxisValue, v0.Z),
                    new Point3D(v0.X, data.NonFixedAxisValue, v0.Z)
                            };
                            break;
                        case ContourPlaneNodeData.eFixedPlaneDefinition.YZ_PLANE:
                            fixedUV = new List<Point3D>()
                            {
                    new Point3D(data.NonFixedAxisValue, v0.Y, v0.Z),
                    new Point3D(data.NonFixedAxisValue, v0.Y, v1.Z),
                    new Point3D(data.NonFixedAxisValue, v1.Y, v1.Z),
                    new Point3D(data.NonFixedAxisValue, v1.Y, v0.Z),
                    new Point3D(data.NonFixedAxisValue, v0.Y, v0.Z)
                            };
                            break;
                        // Any other plane definition produces no mesh.
                        default:
                            return null;
                    }
                    if (cancellationToken.NullSafeCancellationRequested())
                        return null;

                    // The optional transform is applied to the corners before the planar mesh is
                    // made from them.
                    if (transf_matrix != null)
                        fixedUV.ForEach(point => point.TransformBy(transf_matrix));
                    List<Mesh> meshes = new List<Mesh>()
                    { Mesh.CreatePlanar(fixedUV, Mesh.natureType.Smooth) };

                    List<Tuple<Mesh, string>> imp_data = new List<Tuple<Mesh, string>>()
                    {
            new Tuple<Mesh, string>(meshes.First(), "")
                    };
                    // Only graph nodes whose clean entity is a Mesh are imprinted; other imprint
                    // geometry is skipped.
                    foreach (GeometryNode gn in imprint_geometry.Where(gn => gn?.CleanEntity is Mesh))
                    {
                        if (cancellationToken.NullSafeCancellationRequested())
                            return null;
                        var mesh = gn?.CleanEntity as Mesh;
                        meshes.Add(mesh);
                        imp_data.Add(new Tuple<Mesh, string>(mesh, gn.UID));
                    }
                    if (cancellationToken.NullSafeCancellationRequested())
                        return null;

                    List<IndexTriangle> triangles;
                    List<Point3D> points;
                    KeyedHashset<int, int> nodesMap;
                    // Merges the plane and all imprint meshes into one triangle list and one point
                    // list, with a node map, as input for the imprinter.
                    CM2Util.Misc.Concat(meshes, out triangles, out points, out nodesMap);
                    if (cancellationToken.NullSafeCancellationRequested())
                        return null;
                    var mesh_settings = new FieldPointMeshSettings();
                    // The mesh length bound is the larger of the box's X and Y spans; for example,
                    // corners (0,0,0) and (10,4,8) give 10.
                    var max_length = Math.Max(Math.Abs(v1.X - v0.X), Math.Abs(v1.Y - v0.Y));
                    var imprinter = new StressGridImprinter(triangles, points, nodesMap, mesh_settings, max_length);

                    if (cancellationToken.NullSafeCancellationRequested())
                        return null;
                    // A failed imprint or partition step returns null, and in that case the cache
                    // is not filled.
                    if (!imprinter.Run())
                        return null;

                    if (cancellationToken.NullSafeCancellationRequested())
                        return null;
                    if (!imprinter.Partitions(imp_data, "", out triangle_uids))
                        return null;
                    mesh_points = imprinter.OPts.ToList();
                    mesh_triangles = imprinter.OMTs.ToList();

                    // Storing the fresh mesh on the view lets the next call with this view skip
                    // the imprint until InvalidateContourPlane clears it.
                    if (planarNodeView != null)
                    {
                        planarNodeView._contourMeshPoints = mesh_points;
                        planarNodeView._contourMeshTriangles = mesh_triangles;
                        planarNodeView._triangleIndexToUID = triangle_uids;
                    }
                }

                if (cancellationToken.NullSafeCancellationRequested())
                    return null;

                var excavated_UIDs = new HashSet<string>();
                foreach (GeometryNode gn in imprint_geometry.OfType<GeometryNode>())
                {
                    // A node counts as excavated when its property at the current stage is the
                    // project's excavated material object; the graph can add further UIDs to treat
                    // the same way.
                    if (gn.AppliedProperties[viewContext.CurrentStage] == proj.ExcavatedMaterialOb())
                        excavated_UIDs.Add(gn.UID);
                }
                excavated_UIDs.AddRange(contourPlaneGraph.GetUIDsToTreatAsExcavations());

                if (cancellationToken.NullSafeCancellationRequested())
                    return null;

                // This check comes after the mesh is built and cached, so a call without an
                // interpolator still fills the view's cache.
                if (interpolator == null)
                {
                    return null;
                }
                interpolator.StageToInterpolate = viewContext.CurrentStage;
                interpolator.DataTypeToInterpolate = dataType;
                ContourRange range = viewContext.CurrentContourRange;
                if (cancellationToken.NullSafeCancellationRequested())
                    return null;
                // The centroid is the mean of all mesh points; for example, (0,0,0), (2,0,0) and
                // (0,4,0) give (2/3, 4/3, 0).
                var mesh_centroid = mesh_points.Aggregate((total, next) => total + next) / mesh_points.Count;

                LORRAVIAContourMesh ret = null;
                // An exception during processing is written to the console, and null is returned.
                try
                {
                    ret = ProcessContourMeshByRange(range, viewContext, excavated_UIDs, triangle_uids,
                      cancellationToken, interpolator, stress_grid_box, proj, mesh_triangles, mesh_points, mesh_centroid);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ContourPlaneNodeView::ProcessContourMeshByRange() failed because {0}", ex.Message);
                }

                if (cancellationToken.NullSafeCancellationRequested())
                    return null;
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Builds an excavation verifier from the excavated UIDs and the per-triangle UID table,
        /// and plugs its IsTriangleContourable into a result processor. That processor gets the
        /// view's reference and current stages and contours the mesh for the given range.
        /// </summary>
        protected static LORRAVIAContourMesh ProcessContourMeshByRange(ContourRange range, CADProjectViewContext view_context,
          HashSet<string> excavated_UIDs, string[] triangle_index_UIDs, RFCCancellationToken token,
          StressGridBoxInterpolator interpolator, StressGridBoxFieldPointNode stress_grid_box, CAD3DProject proj,
          List<IndexTriangle> triangles, List<Point3D> points, Point3D mesh_centroid)
        {
            var verifier = new ContourPlaneExcavationElementVerifier(excavated_UIDs, triangle_index_UIDs, token);
            var processor = new LORRAVIA.Contour.GDEContourMeshInterpolatorResultsProcessor(
              interpolator, view_context.ReferenceStage, view_context.CurrentStage, stress_grid_box, proj)
            {
                ContourableVerifier = new LORRAVIA.Contour.AbstractGDEContourMeshProcessor.ContourableVerification(verifier.IsTriangleContourable),
            };

            return processor.ProcessContour(view_context, range, triangles, points, mesh_centroid);
        }
    }
}
