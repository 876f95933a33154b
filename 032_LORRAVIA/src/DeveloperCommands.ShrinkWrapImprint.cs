/*
 * Developer commands that work on the meshes in the geometry graph: marching-cube reconstruction,
 * closest-point projection, shrink wrapping, imprinting polylines, extracting bounding curves,
 * auditing help links, extracting a top surface and flipping triangle winding. Most Execute
 * methods take their input from the current selection (UID2GN or IVIEWs) or from GeomGraph, pass
 * it to utility classes, and add each result as an undoable AddPrimitiveGeomAction. Shrink
 * wrapping chains CreateShrinkWrap into RemeshMesh twice: the convex hull is remeshed at a fixed
 * resolution, each vertex is pulled toward the original mesh, and the result is remeshed again
 * with automatic resolution. Commands that fail show a MessageBox or just return with nothing
 * added.
 */
using CM2Util;

using devDept.Eyeshot.Entities;

using EntityOperators;

using GeneralLib;

using IGLUtil;

using LORRAVIA.UserInterface;
using LORRAVIA.WebUtility;

using RFCCollections;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace LORRAVIA
{
    public partial class DeveloperCommands : CommandList
    {
        /// <summary>
        /// Execute marching cube test using IGL library
        /// </summary>
        public partial class MarchingCubeUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            /// <summary>
            /// Prompts for a partition count, reconstructs every mesh in the graph in parallel,
            /// waits for all tasks, then adds each successful result to the graph.
            /// </summary>
            public override void Execute(object parameter)
            {
                #region int TryParse
                // Text that does not parse as an integer becomes 0 rather than throwing, and that
                // 0 is then used as the partition count.
                int int_parser(string txt)
                {
                    if (!int.TryParse(txt, out var idx)) { return 0; }
                    return idx;
                }
                #endregion

                // If the prompt returns false the command stops before any task starts. Only the
                // first entered value is used, and it is shared by every mesh.
                if (!UserPromptUtility.GetValueFromUser<int>("Enter one integer value indicate the partitions in space",
                                                             int_parser, out IEnumerable<int> partitions)) { return; }

                //Find meshes that are in the graph
                var task_array = UID2GN.Values.Select(gn => gn.CleanEntity)
                                              .OfType<Mesh>()
                                              .Select(mesh => Task.Run((() =>
                {
                    // Each mesh runs in its own Task, and a failed reconstruction returns null
                    // instead of throwing, so one bad mesh does not fault the other tasks.
                    if (!MarchingCubeUtility.Reconstruct(mesh, partitions.First(), out var reconstruct)) { return null; }
                    return reconstruct;
                }))).ToArray();

                //Make sure all tasks are completed before proceeding
                Task.WaitAll(task_array);

                //Add the reconstructed mesh back to the graph
                foreach (var mesh in task_array.Select((task) => task.Result).WhereInstanced())
                {
                    // Each reconstructed mesh goes in as a separate undoable action, so each one
                    // can be undone on its own.
                    UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                                  "marching cube processed mesh", //Name of the model
                                                                  null,  //Parent
                                                                  mesh,  //Geometry
                                                                  "Geology", //tag
                                                                  null, //Construction parameter
                                                                  null, //Wizard parameter
                                                                  true //show
                                                                  ));
                }

            }
        }

        /// <summary>
        /// Projects the vertices of one selected entity onto a selected mesh and adds the projected
        /// points as a point cloud.
        /// </summary>
        public class ClosestPointsUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public ClosestPointsUIC(Workspace context) : base(context, "ClosestPointsUIC", 2) { }
            public override void Execute(object parameter)
            {
                // The first entry of UID2GN is taken as the target mesh, so the order of the
                // selection matters.
                if (!(UID2GN.First().Value.CleanEntity is Mesh mesh))
                {
                    MessageBox.Show("Please select a mesh as the first item"); return;
                }

                // The last entry supplies the query points. The null-conditional means a node with
                // no clean entity falls through to the same message as an entity without vertices.
                if (!(UID2GN.Last().Value.CleanEntity?.Vertices is devDept.Geometry.Point3D[] pts))
                {
                    MessageBox.Show("Please select an entity with vertices as the second item"); return;
                }

                if (!ClosestPointsUtility.FindClosestPoints(mesh, pts, out var closest_pts))
                {
                    MessageBox.Show("Error finding the closest points");
                    return;
                }

                // The points are wrapped in a PointCloud with line weight 2 so they stand out
                // against the mesh.
                var points = new PointCloud(closest_pts) { LineWeightMethod = colorMethodType.byLayer, LineWeight = 2 };

                UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                              "closest points", //Name of the model
                                                              null,  //Parent
                                                              points,  //Geometry
                                                              "Geology", //tag
                                                              null, //Construction parameter
                                                              null, //Wizard parameter
                                                              true //show
                                                              ));
            }
        }
        /// <summary>
        /// Builds a single shrink-wrap mesh around all selected meshes from two prompted values: a
        /// remesh resolution and a blend weight.
        /// </summary>
        public class ShrinkWrapUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public ShrinkWrapUIC(Workspace context) : base(context, "ShrinkWrapUIC", -1) { }
            public override void Execute(object parameter)
            {
                #region double TryParse
                // Bad text becomes 0 for the resolution and -1 for the weight. Because -1 is
                // outside 0..1, CreateShrinkWrap returns false for it and nothing is added.
                int int_parser(string txt)
                {
                    if (!int.TryParse(txt, out var re_resolution)) { return 0; }
                    return re_resolution;
                }
                double double_parser(string txt)
                {
                    if (!double.TryParse(txt, out var rate_of_influence)) { return -1; }
                    return rate_of_influence;
                }
                #endregion

                if (!UserPromptUtility.GetValueFromUser<int>("Enter one integer value indicate the re-triangulate resolution",
                                                             int_parser, out var re_resolutions)) { return; }
                if (!UserPromptUtility.GetValueFromUser<double>("Enter a weight value between 0 and 1",
                                                                double_parser, out var rate_of_influences)) { return; }

                // Misc.Concat gathers the selected meshes into one triangle list and one point
                // set, and CleanMesh turns them into the single mesh that is wrapped.
                Misc.Concat(UID2GN.Values.Select(gn => gn.CleanEntity).OfType<Mesh>(),
                            out var triangles, out var pts);

                // Only the first value of each prompt is used. If CreateShrinkWrap fails, the
                // command ends with no message and no new geometry.
                if (CreateShrinkWrap(MeshUtility.CleanMesh(pts, triangles), out var shrink_wrap, re_resolutions.First(), rate_of_influences.First()))
                {
                    UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                                  "shrink wrap", //Name of the model
                                                                  null,  //Parent
                                                                  shrink_wrap,  //Geometry
                                                                  "Geology", //tag
                                                                  null, //Construction parameter
                                                                  null, //Wizard parameter
                                                                  true //show
                                                                  ));
                }
            }
            /// <summary>
            /// Using the existing mesh to find the shrinkwrap, the smaller the resolution and the larger the weight, the more complicated the shrink wrap resembles the original mesh
            /// </summary>
            /// <param name="weight">weight of the influence from the origin mesh should be between 0 and 1</param>
            public static bool CreateShrinkWrap(Mesh mesh, out Mesh shrink_wrap, int resolution = 100, double weight = 0.5)
            {
                // Set first so that every early false return leaves the out parameter null.
                shrink_wrap = null;


                // The weight is a linear blend factor. At 0 the result is the remeshed hull, and
                // at 1 every hull vertex lands on its closest point on the original mesh.
                if (weight < 0 || weight > 1) { return false; }




                //Find the convex hull of the surface
                if (!MeshUtility.ConvexHullSafe(mesh?.Vertices, out var convex_hull)) { return false; }


                //subdivide the mesh into smaller pieces
                var setting = new RemeshSettings()
                {
                    AutoResolution = false,
                    RelativeResolution = resolution
                };

                //Remesh triangles
                if (!RemeshMesh(convex_hull, setting, out var convex_hull_remeshed)) { return false; }

                // The closest points are indexed in step with the remeshed hull vertices below, so
                // this relies on getting one closest point per query vertex, in the same order.
                if (!ClosestPointsUtility.FindClosestPoints(mesh, convex_hull_remeshed.Vertices, out var closest_points)) { return false; }

                // Computed once outside the per-vertex lambda instead of once for each vertex.
                double one_minus_weight = 1 - weight;


                // Linear interpolation between each hull vertex and its closest point. For
                // example, with weight 0.25, hull vertex (4,0,0) and closest point (0,0,0) give
                // (3,0,0).
                devDept.Geometry.Point3D[] weighted_pts = Enumerable.Range(0, convex_hull_remeshed.Vertices.Length)
                                                            .Select((index) =>
                                                    {
                                                        var hull_vertex = convex_hull_remeshed.Vertices[index];
                                                        var closest_vertex = closest_points[index];
                                                        return hull_vertex * one_minus_weight + closest_vertex * weight;
                                                    }).ToArray();


                // The second pass uses automatic resolution, so RemeshMesh derives only a minimum
                // size from the blended vertices.
                var ret_setting = new RemeshSettings() { AutoResolution = true };

                // The blended points keep the triangles of the remeshed hull, so only vertex
                // positions change before the final remesh.
                return RemeshMesh(MeshUtility.CleanMesh(weighted_pts, convex_hull_remeshed.Triangles), ret_setting, out shrink_wrap);
            }

            /// <summary>
            /// Retriangulates a mesh with PatchAngleLimitBreaker. Returns false and leaves remeshed
            /// null when retriangulation fails.
            /// </summary>
            internal static bool RemeshMesh(Mesh to_remesh, RemeshSettings setting, out Mesh remeshed)
            {
                remeshed = null;
                #region to_remesh
                var mesh_setting = new PatchAngleLimitBreaker(to_remesh.Triangles,
                                                              to_remesh.Vertices,
                                                              setting);

                // With AutoResolution only a minimum size is set from the vertices. Otherwise both
                // minimum and maximum are set from the vertices with factor 1.414.
                if (setting.AutoResolution) { setting.SetMinH(to_remesh.Vertices); }
                else { setting.SetMinMaxH(to_remesh.Vertices, 1.414); }
                #endregion
                // The third output is discarded, and null is passed as the last argument.
                if (!mesh_setting.Retriangulate(out var remeshed_triangles, out var remeshed_pts, out var _, null))
                {
                    return false;
                }

                // The result is a new Mesh, and the input mesh is left as it was.
                remeshed = new Mesh(remeshed_pts, remeshed_triangles);
                return true;
            }
        }

        /// <summary>
        /// Imprints every selected LinearPath onto the first selected mesh as a geodesic path, then
        /// adds the imprinted mesh and the new paths to the graph.
        /// </summary>
        public class ImprintUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public ImprintUIC(Workspace context) : base(context, "ImprintUIC", -1)
            { }
            public override void Execute(object parameter)
            {
                // Needs at least one Mesh and at least one LinearPath among the selected views.
                // Otherwise it returns quietly.
                if (!IVIEWs.Any(iview => iview.Entity is Mesh)
                    || !IVIEWs.Any(iview => iview.Entity is LinearPath))
                {
                    return;
                }

                var paths = new List<LinearPath>();
                // Only the first selected mesh is imprinted, even if more meshes are selected.
                var mesh = IVIEWs.Where(IVIEWs => IVIEWs.Entity is Mesh).First().Entity as Mesh;
                EntityOperators.Map.KeyedHashset<int, int> vertex_map = default;
                LinearPath new_path = default;
                foreach (var path in IVIEWs.Select(IVIEWs => IVIEWs.Entity).OfType<LinearPath>())
                {
                    // The patch is rebuilt from the current value of mesh on each pass, and
                    // GeodesicPath writes its output back into mesh, so each later path is
                    // imprinted on the result of the earlier ones.
                    var patch = new GeodesicPatch(mesh);


                    // vertex_map and new_path are given again by each call. new_path is
                    // added after each call.
                    patch.GeodesicPath(path, out mesh, out vertex_map, out new_path);

                    // A null mesh from any path stops the whole command before anything is added,
                    // including paths that were already imprinted.
                    if (mesh == null)
                    {
                        MessageBox.Show("Error imprinting the surface with the polylines");
                        return;
                    }
                    paths.Add(new_path);
                }

                // The mesh is added before the paths. If that fails, no path is added.
                if (!UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                         "imprinted", //Name of the model
                                                         null,  //Parent
                                                         mesh,       //Geometry
                                                         "Geology", //tag
                                                         null, //Construction parameter
                                                         null, //Wizard parameter
                                                         true //show
                                                         )))
                {
                    MessageBox.Show("Error adding the imprinted surface");
                    return;
                }
                foreach (var path in paths)
                {
                    // Adding stops at the first path that fails. The mesh and any paths added
                    // before it stay in the graph.
                    if (!UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                        "imprinted", //Name of the model
                                                        null,  //Parent
                                                        path,       //Geometry
                                                        "Geology", //tag
                                                        null, //Construction parameter
                                                        null, //Wizard parameter
                                                        true //show
                                                        )))
                    {
                        MessageBox.Show("Error adding the geodesic paths");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Builds surface meshes from the selected faces and adds their boundary polylines as
        /// construction geometry.
        /// </summary>
        public class CreateBoundingCurvesFromSelectedUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public CreateBoundingCurvesFromSelectedUIC(Workspace context) : base(context, "CreateBoundingCurvesFromSelectedUIC", -1) { }
            public override void Execute(object parameter)
            {

                if (!Geometer.getSurfaceMeshFromSelectedFaces(GeomGraph.GeometryDisplayControl.SelectedGeometry,
                                                              out var meshes))
                {
                    MessageBox.Show("Error constructing the surface(s) before finding the bounding curve(s)");
                    return;
                }

                var bounding_curves = new List<Entity>();

                foreach (var mesh in meshes)
                {
                    var paths = Geometer.getBoundingLinearPaths(mesh);
                    if (paths == null) { continue; }


                    // If at least one boundary path of a mesh is closed, all of that mesh's paths
                    // are kept, open ones included. A mesh whose paths are all open adds nothing.
                    if (paths.Where(path => path.IsClosedICurve()).Any())
                    {
                        bounding_curves.AddRange(paths);
                    }


                }

                foreach (var curve in bounding_curves)
                {
                    // Curves are tagged with CAD3DGraph.CONSTRUCTION_ROLE rather than "Geology",
                    // unlike the other commands here.
                    UndoRedo.DoAction(new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                                  "bounding curve", //Name of the model
                                                                  null,  //Parent
                                                                  curve,  //Geometry
                                                                  CAD3DGraph.CONSTRUCTION_ROLE, //tag
                                                                  null, //Construction parameter
                                                                  null, //Wizard parameter
                                                                  true //show
                                                                  ));
                }
            }
        }
        /// <summary>
        /// Looks up a help page for each type derived from ModelessWindow and writes three CSV
        /// files: URLs found, types with no help page, and URLs that cannot be reached.
        /// </summary>
        public class GetAllHelpLinksUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public GetAllHelpLinksUIC(Workspace context) : base(context, "")
            { }
            public override void Execute(object parameter)
            {
                if (!(Application.Current is RFCApp app)) { return; }

                // Calling get_help_page with no name gives the "not found" page. Any type that
                // maps to the same URL is recorded with an empty URL and counted as missing.
                var not_found = app.get_help_page();

                // FindAllDerivedTypes fills the set passed by ref, and the HashSet keeps each type
                // only once.
                var derived_types = new HashSet<Type>(); ReflectionExtension.FindAllDerivedTypes(typeof(ModelessWindow), ref derived_types);
                var urls = derived_types.Select((type) =>
                {
                    var name = type.Name;
                    var url = app.get_help_page(name);
                    return (name, url: url == not_found ? "" : url);
                })
                                         .OrderBy(item => item.name).ToArray();

                // The date goes into each file name, so running again on the same day overwrites
                // that day's files, because StreamWriter(string) replaces an existing file.
                var date = DateTime.Now.ToString("yyyy-MM-dd");

                //write all the urls into a csv file
                write_file(urls.Where((item) => !string.IsNullOrEmpty(item.url)), "_" + date + "_urls.csv");

                write_file(urls.Where((item) => string.IsNullOrEmpty(item.url)), "_" + date + "_missing_help_urls.csv");

                // Reachability is checked only for non-empty URLs, one remote request per URL, so
                // this step can take a while.
                write_file(urls.Where((item) => !string.IsNullOrEmpty(item.url) && !WebUtility.WebUtility.IsRemoteDocumentReachable(item.url)),
                           "_" + date + "_url_not_reachable.csv");
            }
            /// <summary>
            /// Writes a header row and then one name,url row per item to a file named after the
            /// application's friendly name plus the suffix, in the current directory.
            /// </summary>
            static void write_file(IEnumerable<(string name, string url)> urls, string file_name_suffix)
            {
                using (var file = new StreamWriter(AppDomain.CurrentDomain.FriendlyName + file_name_suffix))
                {
                    file.WriteLine(string.Join(",", new[] { "Function Name", "URL" }));
                    foreach (var (name, url) in urls)
                    {
                        file.WriteLine(string.Join(",", new[] { name, url }));

                    }
                }
            }
        }
        /// <summary>
        /// Extracts the single top surface of the external model and adds it to the graph as "Top
        /// Surface".
        /// </summary>
        public class CreateTopSurfaceUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public CreateTopSurfaceUIC(Workspace context) : base(context, "")
            { }
            /// <summary>
            /// Disabled while GeomGraph.External is null, because CreateTopSurface reads from it.
            /// </summary>
            public override bool CanExecute(object parameter) => base.CanExecute(parameter) && GeomGraph.External != null;
            public override void Execute(object parameter)
            {
                // On failure CreateTopSurface has already shown its own message and returns null.
                var mesh = CreateTopSurface(GeomGraph);

                var action = new AddPrimitiveGeomAction(GeomGraph, //CAD3D graph
                                                        "Top Surface", //Name of the model
                                                        null,  //Parent
                                                        mesh,  //Geometry
                                                        "Geology", //tag
                                                        null, //Construction parameter
                                                        null, //Wizard parameter
                                                        true //show
                                                       );
                if (!UndoRedo.DoAction(action))
                {
                    MessageBox.Show("Cannot create a primitive geometry node from the mesh");
                }
            }
            /// <summary>
            /// Takes the TOP-side external faces, turns them into surface meshes, and accepts the
            /// result only if there is exactly one surface with one boundary loop and no
            /// non-manifold edges. Otherwise it shows a message and returns null.
            /// </summary>
            public static Mesh CreateTopSurface(CAD3DGraph GeomGraph)
            {
                var top_faces_extractor = new ExternalFacesBySide(GeomGraph, null, ExternalFacesBySide.Side.TOP, ExternalFacesBySide.Side.BOTTOM, tol: -1E-3);

                if (!top_faces_extractor.GetPieces(out var top_faces))
                {
                    MessageBox.Show("Error finding the top faces of the model");
                    return null;
                }

                if (!Geometer.getSurfaceMeshFromSelectedFaces(top_faces, out var surfaces))
                {
                    MessageBox.Show("Error creating surface meshes from the selected");
                    return null;
                }

                // Zero surfaces or several separate top pieces are both rejected.
                if (surfaces.Count != 1)
                {
                    MessageBox.Show("Something is wrong here. There should be only 1 mesh surface from the top of the model");
                    return null;
                }

                // One contour means one boundary loop. An outer boundary plus one hole gives two
                // contours and is rejected. A null result or zero contours is rejected with the
                // same message.
                if (!(MeshUtility.Edge.FindContours(surfaces.First(), false) is List<List<int>> contours)
                    || contours.Count != 1)
                {
                    MessageBox.Show("The surface has holes");
                    return null;
                }

                MeshUtility.Edge.FindNonManifoldEdges(surfaces.First().Triangles, out var non_manifolds);
                // A null result from FindNonManifoldEdges is treated as a failure, the same as
                // finding any non-manifold edge.
                if (non_manifolds == null || non_manifolds.Any())
                {
                    MessageBox.Show("Either the surface has a problem for finding non-manifold edges or it has non-manifold connections");
                    return null;
                }

                return surfaces.First();
            }
        }


        /// <summary>
        /// Reverses the triangle winding of every selected mesh in place and writes the change back
        /// to its graph node. This does not go through UndoRedo.
        /// </summary>
        public class FlipAllMeshTrianglesUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
        {
            public FlipAllMeshTrianglesUIC(Workspace context) : base(context, "", -1) { }
            public override void Execute(object parameter)
            {
                foreach (var gn in UID2GN.Values)
                {
                    // Null nodes and nodes whose clean entity is not a Mesh are skipped.
                    if (gn?.CleanEntity is Mesh mesh)
                    {
                        // FlipNormal changes the triangle array in place. setCleanEntity and then
                        // updateOriginalEntityFromClean push that change to the node's clean
                        // entity and then to its original entity.
                        MeshUtility.FlipNormal(mesh.Triangles);
                        gn.setCleanEntity(mesh, false);
                        gn.updateOriginalEntityFromClean();
                    }
                }
            }
        }
        public partial class DebugFindNonTerrainTrianglesUIC : UICommandList.GenericUIC, ICommandLineUIC
        {
            public DebugFindNonTerrainTrianglesUIC(Workspace context) : base(context, "")
            { }
        }

    }
}
