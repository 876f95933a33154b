/*
 * Adds the 3D-specific parts of application setup on top of the shared RFCApp base, with each
 * member overriding a base hook. At startup, App_Startup loads an NVIDIA API library through
 * P/Invoke, then runs the base startup, then unlocks the Eyeshot model library. InitializeThemes
 * and RegisterDialogs call their base versions first and then add their own entries.
 * InitializeThemes maps icon keys to light and dark icon files, and RegisterDialogs maps
 * view-model types to view types in DialogLauncher. The property-editor overrides return new
 * 3D-specific template selectors, template keys, generators and contexts in place of the base
 * ones.
 */
using System;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Markup;

using DevExpress.Xpf.Core;

using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using LORRAVIA.View.GeometryCreationWindows;
using LORRAVIA.CSVControls;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;
using LORRAVIA.View.ImportBoltsFromCSVFile;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// App base class that provides support for 
    /// all 3D geometry related operations
    /// </summary>
    public abstract class CAD3DApp : RFCApp
    {
        #region Private methods
        /// <summary>
        /// Binds an export named fake in the 64-bit NVIDIA API library. A call makes the runtime
        /// load the DLL by name before it looks up the export, so the library is loaded into the
        /// process even if the lookup then throws. InitializeDedicatedGraphics calls this only from
        /// 64-bit processes, because a process can load only a native library of its own bitness.
        /// </summary>
        [DllImport(@"nvapi64.dll", EntryPoint = "fake")]
        private static extern int LoadNvApi64();
        /// <summary>
        /// The 32-bit counterpart of the declaration above, binding the same export name in
        /// nvapi.dll. InitializeDedicatedGraphics calls it only when the process is not 64-bit, so
        /// the two declarations are never both used in one run.
        /// </summary>
        [DllImport(@"nvapi.dll", EntryPoint = "fake")]
        private static extern int LoadNvApi32();
        #endregion

        /// <summary>
        /// Start up method of the app
        /// </summary>
        /// <param name="sender">The object which calls this method</param>
        /// <param name="e">The startup event args</param>
        protected override void App_Startup(object sender, StartupEventArgs e)
        {
            // Runs before base.App_Startup, so the graphics library is already loaded by the time
            // any base startup code runs. Every exception in it is caught inside the method, so a
            // machine without the library still reaches the base startup.
            InitializeDedicatedGraphics();
            // Runs the shared startup between the graphics step and the Eyeshot step. Moving it
            // above InitializeDedicatedGraphics would let base startup code run before the library
            // is loaded.
            base.App_Startup(sender, e);

            // eyeshot unlock step.
            var model = new devDept.Eyeshot.Model();
            // The Model instance exists only for this call and is not stored, so only the side
            // effects of Unlock carry over. Because this runs after base.App_Startup, anything the
            // base startup does happens before the unlock.
            model.Unlock("YOUR-EYESHOT-LICENSE-KEY");
        }

        #region Themes & Icons

        /// <summary>
        /// Initialization of itmes in theme control
        /// </summary>
        public override void InitializeThemes()
        {
            // The base icons are registered first, and the 3D entries below are added after them
            // in the same dictionaries.
            base.InitializeThemes();

            // The four loaded-status icons use full pack paths written out in full instead of
            // GetIconPath, and pass an empty string as the third argument instead of a darktheme
            // file path.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LoadedStatusButton_Unloaded", "/ScientificComputing;component/Icons/loaded_status_button/unloaded.ico", @"");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LoadedStatusButton_Loaded", "/ScientificComputing;component/Icons/loaded_status_button/loaded.ico", @"");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LoadedStatusButton_Caution", "/ScientificComputing;component/Icons/loaded_status_button/caution.ico", @"");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LoadedStatusButton_Loading", "/ScientificComputing;component/Icons/loaded_status_button/loading.ico", @"");

            // The icon paths are pack resource paths into the ScientificComputing assembly. GetIconPath
            // combines this folder with each relative file name.
            string iconFolder = "/ScientificComputing;component/Icons/";

            // From here on, most calls pass a key, a plain path and a path into a darktheme
            // folder. For example, the key ZoomAll gets zoom_all.ico and darktheme/zoom_all.ico
            // under iconFolder. SlopeLimitArbitrary is the exception in this group: it takes the
            // empty third argument used by the loaded-status icons.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SlopeLimitArbitrary", ThemeControl.GetIconPath(iconFolder, "slope_limit_arbitrary.ico"), @"");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SlopeLimitVolume", ThemeControl.GetIconPath(iconFolder, "slope_limit_volume.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/slope_limit_volume.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SlopeLimitSurface", ThemeControl.GetIconPath(iconFolder, "slope_limit_surface.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/slope_limit_surface.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ZoomAll", ThemeControl.GetIconPath(iconFolder, "zoom_all.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/zoom_all.ico"));
            // For icons in a subfolder, the darktheme folder sits inside that subfolder, not at
            // the root. Reorient pairs geometry/reorient.ico with geometry/darktheme/reorient.ico,
            // not darktheme/geometry/reorient.ico.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Reorient", ThemeControl.GetIconPath(iconFolder, "geometry/reorient.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/reorient.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ToOrigin", ThemeControl.GetIconPath(iconFolder, "geometry/toorigin.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/toorigin.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("InvisibleBlue", ThemeControl.GetIconPath(iconFolder, "invisible_blue.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/invisible_blue.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("InvisibleDark", ThemeControl.GetIconPath(iconFolder, "invisible_dark.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/invisible_dark.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("VisibleBlue", ThemeControl.GetIconPath(iconFolder, "visible_blue.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/visible_blue.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("VisibleDark", ThemeControl.GetIconPath(iconFolder, "visible_dark.ico"), ThemeControl.GetIconPath(iconFolder, "darktheme/visible_dark.ico"));
            // The dark path follows the same rule for the dynamic folder: dynamic/natural_freq.ico
            // pairs with dynamic/darktheme/natural_freq.ico. The verbatim @ prefix changes nothing
            // here because the path has no backslashes.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("NaturalFrequency", ThemeControl.GetIconPath(iconFolder, @"dynamic/natural_freq.ico"), ThemeControl.GetIconPath(iconFolder, "dynamic/darktheme/natural_freq.ico"));

            // Entity icons live under Entities/, with their dark variants under
            // Entities/darktheme/. Keys such as AnnotateMeasureAngle match their file names here,
            // but several keys in later groups do not.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AnnotateMeasureAngle", ThemeControl.GetIconPath(iconFolder, @"Entities/annotate_measure_angle.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/annotate_measure_angle.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Borehole", ThemeControl.GetIconPath(iconFolder, @"Entities/borehole.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/borehole.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Construction", ThemeControl.GetIconPath(iconFolder, @"Entities/construction.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/construction.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("DischargeSection", ThemeControl.GetIconPath(iconFolder, @"Entities/discharge_section.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/discharge_section.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Shovel", ThemeControl.GetIconPath(iconFolder, @"Entities/shovel.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/shovel.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Terrain", ThemeControl.GetIconPath(iconFolder, @"Entities/terrain.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/terrain.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ToolArrow", ThemeControl.GetIconPath(iconFolder, @"Entities/tool_arrow.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/tool_arrow.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ToolLineSegment", ThemeControl.GetIconPath(iconFolder, @"Entities/tool_line_segment.ico"), ThemeControl.GetIconPath(iconFolder, "Entities/darktheme/tool_line_segment.ico"));
            // The geometry group is the largest. Lookups go by key, not by file name, and some
            // keys differ from their files: PolylineArc uses arc.ico and Voxelize uses
            // voxelize_model.ico. A caller asking for the file name as a key would find nothing
            // under that name.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("3DBooleanTools", ThemeControl.GetIconPath(iconFolder, @"geometry/3D_boolean_tools.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/3D_boolean_tools.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddSurfaceFromExistingContours", ThemeControl.GetIconPath(iconFolder, @"geometry/add_surface_from_existing_contours.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/3D_boolean_tools.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddSurfaceFromExistingPoints", ThemeControl.GetIconPath(iconFolder, @"geometry/add_surface_from_existing_points.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/add_surface_from_existing_points.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddSurfaceFromPoints", ThemeControl.GetIconPath(iconFolder, @"geometry/add_surface_from_points.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/add_surface_from_points.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddSurfaceFromSelectedFaces", ThemeControl.GetIconPath(iconFolder, @"geometry/add_surface_from_selected_faces.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/add_surface_from_selected_faces.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ClearExternal", ThemeControl.GetIconPath(iconFolder, @"geometry/clear_external.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/clear_external.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("CreateExternal", ThemeControl.GetIconPath(iconFolder, @"geometry/create_external.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/create_external.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("CollapseSmallVolumes", ThemeControl.GetIconPath(iconFolder, @"geometry/collapse_small_volumes.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/collapse_small_volumes.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ConvexHull", ThemeControl.GetIconPath(iconFolder, @"geometry/convex_hull.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/convex_hull.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ShrinkWrap", ThemeControl.GetIconPath(iconFolder, @"geometry/shrink_wrap.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/shrink_wrap.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("CreateVolumes", ThemeControl.GetIconPath(iconFolder, @"geometry/create_volumes.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/create_volumes.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Cutsplit", ThemeControl.GetIconPath(iconFolder, @"geometry/cutsplit.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/cutsplit.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("DarkenGeology", ThemeControl.GetIconPath(iconFolder, @"geometry/darken_geology.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/darken_geology.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("DivideAll", ThemeControl.GetIconPath(iconFolder, @"geometry/divide_all.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/divide_all.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ExtractBoundingCurve", ThemeControl.GetIconPath(iconFolder, @"geometry/extract_bounding_curve.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/extract_bounding_curve.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Extrude", ThemeControl.GetIconPath(iconFolder, @"geometry/extrude.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/extrude.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("HideExcavGeom", ThemeControl.GetIconPath(iconFolder, @"geometry/hide_excav_geom.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/hide_excav_geom.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("HideConstructGeom", ThemeControl.GetIconPath(iconFolder, @"geometry/hide_construct_geom.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/hide_construct_geom.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportSurface", ThemeControl.GetIconPath(iconFolder, @"geometry/import_surface.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/import_surface.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportSurfaceTable", ThemeControl.GetIconPath(iconFolder, @"geometry/import_surface_table.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/import_surface_table.ico"));
            // Import3VG, ImportReutech and ImportTexturedGeometry pass the same full literal pack
            // path as both arguments. Each of these icons therefore shows the same image in both
            // themes and has no darktheme file.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Import3VG", "/ScientificComputing;component/Icons/geometry/import_3VG.ico", "/ScientificComputing;component/Icons/geometry/import_3VG.ico");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportReutech", "/ScientificComputing;component/Icons/geometry/import_Reutech.ico", "/ScientificComputing;component/Icons/geometry/import_Reutech.ico");
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportGroundProbe", ThemeControl.GetIconPath(iconFolder, @"geometry/importgroundprobe.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/importgroundprobe.ico"));
            // ImportMilarex, ImportQuikSlope and ImportGeosinergia go through GetIconPath but
            // repeat the same geometry path for both arguments, so they also look the same in both
            // themes.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportMilarex", ThemeControl.GetIconPath(iconFolder, @"geometry/Import_milarex.ico"), ThemeControl.GetIconPath(iconFolder, @"geometry/Import_milarex.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportQuikSlope", ThemeControl.GetIconPath(iconFolder, @"geometry/import_quikslope.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/import_quikslope.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportGeosinergia", ThemeControl.GetIconPath(iconFolder, @"geometry/import_geosinergia.ico"), ThemeControl.GetIconPath(iconFolder, @"geometry/import_geosinergia.ico"));
            // ImportPointCloudData and ImportGroundProbe follow the normal pattern again, with a
            // separate geometry/darktheme file each.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportPointCloudData", ThemeControl.GetIconPath(iconFolder, @"geometry/importpointclouddata.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/importpointclouddata.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ImportTexturedGeometry", "/ScientificComputing;component/Icons/geometry/import_textured_geometry.ico", "/ScientificComputing;component/Icons/geometry/import_textured_geometry.ico");
            // Loft and Move drop the @ prefix that their neighbours use. This makes no difference,
            // because none of these strings contains a backslash.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Loft", ThemeControl.GetIconPath(iconFolder, "geometry/loft.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/loft.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Move", ThemeControl.GetIconPath(iconFolder, "geometry/move.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/move.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("MergeSurfaces", ThemeControl.GetIconPath(iconFolder, @"geometry/merge_surfaces.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/merge_surfaces.ico"));
            // The Polyline keys map to shorter file names: PolylineArc to arc, PolylineBezier to
            // bezier and PolylineCircle to circle. PolylineDraw and PolylineDrawTools keep their
            // full names.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineArc", ThemeControl.GetIconPath(iconFolder, @"geometry/arc.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/arc.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineBezier", ThemeControl.GetIconPath(iconFolder, @"geometry/bezier.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/bezier.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineCircle", ThemeControl.GetIconPath(iconFolder, @"geometry/circle.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/circle.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineDraw", ThemeControl.GetIconPath(iconFolder, @"geometry/polyline_draw.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/polyline_draw.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineDrawTools", ThemeControl.GetIconPath(iconFolder, @"geometry/polyline_draw_tools.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/polyline_draw_tools.ico"));
            // PrimitivePlane uses primitive_plane.ico, while Ball, Cone, Cube and Cylinder use
            // files with the primitive3D_ prefix. The key names hide this difference, so check the
            // file name when adding another primitive.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PrimitivePlane", ThemeControl.GetIconPath(iconFolder, @"geometry/primitive_plane.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/primitive_plane.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PrimitiveBall", ThemeControl.GetIconPath(iconFolder, @"geometry/primitive3D_ball.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/primitive3D_ball.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PrimitiveCone", ThemeControl.GetIconPath(iconFolder, @"geometry/primitive3D_cone.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/primitive3D_cone.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PrimitiveCube", ThemeControl.GetIconPath(iconFolder, @"geometry/primitive3D_cube.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/primitive3D_cube.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PrimitiveCylinder", ThemeControl.GetIconPath(iconFolder, @"geometry/primitive3D_cylinder.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/primitive3D_cylinder.ico"));
            // The key PolylineEllipsoid points at ellipsoid.ico in the geometry folder, next to
            // the primitive solids rather than the polyline icons.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PolylineEllipsoid", ThemeControl.GetIconPath(iconFolder, @"geometry/ellipsoid.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/ellipsoid.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Voxelize", ThemeControl.GetIconPath(iconFolder, @"geometry/voxelize_model.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/voxelize_model.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Remesh", ThemeControl.GetIconPath(iconFolder, @"geometry/remesh.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/remesh.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Revolve", ThemeControl.GetIconPath(iconFolder, @"geometry/revolve.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/revolve.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Rotate", ThemeControl.GetIconPath(iconFolder, @"geometry/rotate.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/rotate.ico"));
            // Segmenter through TransformFreehand continue the geometry pattern, each with its own
            // file under geometry/darktheme.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Segmenter", ThemeControl.GetIconPath(iconFolder, @"geometry/segmenter.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/segmenter.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SetExternal", ThemeControl.GetIconPath(iconFolder, @"geometry/set_external.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/set_external.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Scale", ThemeControl.GetIconPath(iconFolder, @"geometry/scale.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/scale.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Shapes", ThemeControl.GetIconPath(iconFolder, @"geometry/shapes.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/shapes.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ShowExcavGeom", ThemeControl.GetIconPath(iconFolder, @"geometry/show_excav_geom.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/show_excav_geom.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ShowGeology", ThemeControl.GetIconPath(iconFolder, @"geometry/show_geology.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/show_geology.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ShowIntersectedGeom", ThemeControl.GetIconPath(iconFolder, @"geometry/show_intersected_geom.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/show_intersected_geom.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SimplifyTriangulation", ThemeControl.GetIconPath(iconFolder, @"geometry/simplify_triangulation.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/simplify_triangulation.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Sweep", ThemeControl.GetIconPath(iconFolder, @"geometry/sweep.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/sweep.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("UngroupDisjoint", ThemeControl.GetIconPath(iconFolder, @"geometry/ungroup_disjoint.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/ungroup_disjoint.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("UngroupNonManifold", ThemeControl.GetIconPath(iconFolder, @"geometry/ungroup_non_manifold.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/ungroup_non_manifold.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("TransformFreehand", ThemeControl.GetIconPath(iconFolder, @"geometry/transform_freehand.ico"), ThemeControl.GetIconPath(iconFolder, "geometry/darktheme/transform_freehand.ico"));

            // The BC icons come from the Groundwater folder, with dark variants under
            // Groundwater/darktheme. These paths are written without the @ prefix, with the same
            // result.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCFlow", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_flow.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_flow.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCFlow1", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_flow1.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_flow1.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCNormalDischarge", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_normal_discharge.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_normal_discharge.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCNormalTrans", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_normal_trans.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_normal_trans.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCPorePressure", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_pore_pressure.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_pore_pressure.ico"));
            // The transient variants sit next to their steady counterparts as separate keys and
            // files, for example BCPorePressure and BCPorePressureTransient.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCPorePressureTransient", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_pore_pressure_transient.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_pore_pressure_transient.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCPressureHead", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_pressure_head.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_pressure_head.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCPressureHeadTransient", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_pressure_head_transient.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_pressure_head_transient.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCPZeroTotalHead", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_pzero_total_head.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_pzero_total_head.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCTotal", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_total.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_total.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCTotalHead", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_total_head.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_total_head.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCUndefined", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_undefined.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_undefined.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCUndefinedOld", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_undefined_old.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_undefined_old.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCVerti", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_verti.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_verti.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCVerticalTrans", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_vertical_trans.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_vertical_trans.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BCZeroFlowNone", ThemeControl.GetIconPath(iconFolder, "Groundwater/bc_zero_flow_none.ico"), ThemeControl.GetIconPath(iconFolder, "Groundwater/darktheme/bc_zero_flow_none.ico"));

            // The material icons live under material/. The key AddMaterials uses
            // assign_materials.ico, so here too the key differs from the file name.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddMaterials", ThemeControl.GetIconPath(iconFolder, "material/assign_materials.ico"), ThemeControl.GetIconPath(iconFolder, "material/darktheme/assign_materials.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddMaterialsCuttingPlane", ThemeControl.GetIconPath(iconFolder, "material/assign_materials_cutting_plane.ico"), ThemeControl.GetIconPath(iconFolder, "material/darktheme/assign_materials_cutting_plane.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BoreholeManager", ThemeControl.GetIconPath(iconFolder, "material/borehole_manager.ico"), ThemeControl.GetIconPath(iconFolder, "material/darktheme/borehole_manager.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("MaterialDialog", ThemeControl.GetIconPath(iconFolder, "material/material_dialog.ico"), ThemeControl.GetIconPath(iconFolder, "material/darktheme/material_dialog.ico"));

            // The selection-mode icons live under Selection/, with dark variants under
            // Selection/darktheme.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AnySelection", ThemeControl.GetIconPath(iconFolder, "Selection/any.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/any.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("CancelSelection", ThemeControl.GetIconPath(iconFolder, "Selection/cancel.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/cancel.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("EdgeSelection", ThemeControl.GetIconPath(iconFolder, "Selection/edge.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/edge.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("EntitySelection", ThemeControl.GetIconPath(iconFolder, "Selection/entity.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/entity.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("FaceSelection", ThemeControl.GetIconPath(iconFolder, "Selection/face.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/face.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SelectionMode", ThemeControl.GetIconPath(iconFolder, "Selection/selection_mode.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/selection_mode.ico"));
            // SelectionRegionMode uses the select_rectangle files, the same pair that BoxSelection
            // uses further down, so both keys show the same image.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SelectionRegionMode", ThemeControl.GetIconPath(iconFolder, "Selection/select_rectangle.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/select_rectangle.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SelectionNone", ThemeControl.GetIconPath(iconFolder, "Selection/selection_none.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/selection_none.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SpecialSelect", ThemeControl.GetIconPath(iconFolder, "Selection/special_select.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/special_select.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("VertexSelection", ThemeControl.GetIconPath(iconFolder, "Selection/vertex.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/vertex.ico"));
            // This repeats the select_rectangle paths under the key BoxSelection. Replacing one of
            // the files changes the icon for both keys.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BoxSelection", ThemeControl.GetIconPath(iconFolder, "Selection/select_rectangle.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/select_rectangle.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LassoSelection", ThemeControl.GetIconPath(iconFolder, "Selection/select_lasso.ico"), ThemeControl.GetIconPath(iconFolder, "Selection/darktheme/select_lasso.ico"));

            // The section icons live under Section/, with the usual darktheme subfolder.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddMultipleSection", ThemeControl.GetIconPath(iconFolder, "Section/add_multiple_section.ico"), ThemeControl.GetIconPath(iconFolder, "Section/darktheme/add_multiple_section.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddSingleSection", ThemeControl.GetIconPath(iconFolder, "Section/add_single_section.ico"), ThemeControl.GetIconPath(iconFolder, "Section/darktheme/add_single_section.ico"));

            // The support icons live under support/. SnapImportedBolt uses snap_bolts.ico.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BeamProperty", ThemeControl.GetIconPath(iconFolder, "support/beam_property.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/beam_property.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("BoltProperty", ThemeControl.GetIconPath(iconFolder, "support/bolt_property.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/bolt_property.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SnapImportedBolt", ThemeControl.GetIconPath(iconFolder, "support/snap_bolts.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/snap_bolts.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("PileProperty", ThemeControl.GetIconPath(iconFolder, "support/pile_property.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/pile_property.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LinerProperty", ThemeControl.GetIconPath(iconFolder, "support/liner_property.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/liner_property.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LinerLayer", ThemeControl.GetIconPath(iconFolder, "support/liner_layer.ico"), ThemeControl.GetIconPath(iconFolder, "support/darktheme/liner_layer.ico"));
            // JointProperty passes support/joints.ico for both arguments, so unlike its neighbours
            // it has no separate dark-theme file.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("JointProperty", ThemeControl.GetIconPath(iconFolder, "support/joints.ico"), ThemeControl.GetIconPath(iconFolder, "support/joints.ico"));

            // The view icons live under view/, with the usual darktheme subfolder.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("LoadCamera", ThemeControl.GetIconPath(iconFolder, "view/load_camera.ico"), ThemeControl.GetIconPath(iconFolder, "view/darktheme/load_camera.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("ViewCenter", ThemeControl.GetIconPath(iconFolder, "view/view_center.ico"), ThemeControl.GetIconPath(iconFolder, "view/darktheme/view_center.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("Viewports", ThemeControl.GetIconPath(iconFolder, "view/viewports.ico"), ThemeControl.GetIconPath(iconFolder, "view/darktheme/viewports.ico"));

            // The load icons live under loads/, with the usual darktheme subfolder.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AddLoad", ThemeControl.GetIconPath(iconFolder, "loads/add_load.ico"), ThemeControl.GetIconPath(iconFolder, "loads/darktheme/add_load.ico"));
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("SeismicLoading", ThemeControl.GetIconPath(iconFolder, "loads/seismic_loading.ico"), ThemeControl.GetIconPath(iconFolder, "loads/darktheme/seismic_loading.ico"));

            // AnnotationMeasure goes back to the empty third argument used by the loaded-status
            // icons. It uses Entities/tool_measure.ico, which differs from the
            // AnnotateMeasureAngle file above.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("AnnotationMeasure", ThemeControl.GetIconPath(iconFolder, "Entities/tool_measure.ico"), @"");

            // RemoveBolts, the last entry, also passes the empty third argument, with its file in
            // the support folder.
            LORRAVIA.UserInterface.ThemeControl.AddToIconDictionaries("RemoveBolts", ThemeControl.GetIconPath(iconFolder, "support/remove_bolts.ico"), @"");
        }

        #endregion

        #region DevExpress Window Registration

        /// <summary>
        /// Registers the pairs of ViewModels and Views for 3D App use
        /// </summary>
        protected override void RegisterDialogs()
        {
            // The base pairs are registered first, and the 3D pairs below are added after them.
            base.RegisterDialogs();

            // Register Dialog/ViewModel -> View pairs.
            DialogLauncher.RegisterView<SelectionGroupsEditWindowViewModel, SelectionGroupsEditWindow>();
            // Not every view is a window: FaceSelectFilterDialogBase is paired with a user
            // control, and so are the two CSV importer types further down. Each call ties the
            // first type argument to the second.
            DialogLauncher.RegisterView<FaceSelectFilterDialogBase, FaceSelectFilterUserControl>();
            // The Sysdam import window and its warning-confirmation window are registered as two
            // separate pairs, each with its own view model.
            DialogLauncher.RegisterView<SysdamDataImportWindowViewModel, SysdamDataImportWindow>();
            DialogLauncher.RegisterView<SysdamWarningUserResponseConfirmationWindowViewModel, LORRAVIA.View.SysdamWarningUserResponseConfirmationWindow>();
            // CSVImporterConstructor and CSVOptionColumnVM are paired with user controls from the
            // CSVControls namespace. The names are written in full even though that namespace is
            // imported.
            DialogLauncher.RegisterView<CSVImporterConstructor, LORRAVIA.CSVControls.CSVImporterUserControl>();
            DialogLauncher.RegisterView<CSVOptionColumnVM, LORRAVIA.CSVControls.CSVOptionColumnUserControl>();
            // ImportSummaryVM and EditImportedBoltsViewModel are paired with views from the
            // ImportBoltsFromCSVFile view namespace.
            DialogLauncher.RegisterView<ImportSummaryVM, LORRAVIA.View.ImportBoltsFromCSVFile.ImportSummaryView>();
            DialogLauncher.RegisterView<EditImportedBoltsViewModel, LORRAVIA.View.ImportBoltsFromCSVFile.EditImportedBoltsView>();
            // The last pair links the shrink-wrap view model to its window in the
            // GeometryCreationWindows namespace.
            DialogLauncher.RegisterView<ShrinkWrapWindowViewModel, LORRAVIA.View.GeometryCreationWindows.ShrinkWrapWindow>();
        }

        #endregion

        #region Property Editors

        /// <summary>
        /// For use in 3D app
        /// </summary>
        protected override GeneratingPropertyTemplateSelector _generatingPropertyTemplateSelector
        {
            // The getter has no backing field.
            get
            {
                // Each read builds a new Generating3DPropertyTemplateSelector, so two reads return
                // two separate instances rather than a shared one.
                return new Generating3DPropertyTemplateSelector();
            }
        }

        /// <summary>
        /// For use in 3D app
        /// </summary>
        protected override string _generatingCoordinateTemplateKey
        {
            // The key is computed on each read.
            get
            {
                // The key comes from a static method of the same context class that
                // GetPropertyGeneratorContext instantiates below. No context instance is needed to
                // read it.
                return LORRAVIA3DPropertyGeneratorContext.GetCoordinateTemplateNameStatic();
            }
        }

        /// <summary>
        /// Gets a property generator from the given parent view model
        /// </summary>
        /// <param name="newProperty">Property to derive from</param>
        /// <param name="units">For its property cells</param>
        /// <param name="regenerationAction">Action to call when user asks to regenerate</param>
        /// <param name="propertyLauncher">Property launcher for creating sub-dialogs</param>
        /// <param name="activeProject">The project the property is being generated for</param>
        /// <param name="filter">The types of properties to include in the tree</param>
        /// <param name="parent">The dialog's parent window</param>
        /// <returns></returns>
        public override LORRAVIAPropertyGenerator GetPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.All, Window parent = null)
        {
            // Passes the caller's arguments through in order, with the sixth argument fixed to
            // true and filter last. When filter is omitted it defaults to
            // eRFCPropertyTreeFilters.All, so every property type is included in the tree.
            return new LORRAVIA3DPropertyGenerator(newProperty, units, regenerationAction, propertyLauncher, activeProject, true, filter);
        }

        /// <summary>
        /// Gets a property stats generator from the given parent view model
        /// </summary>
        /// <param name="newProperty">Property to derive from</param>
        /// <param name="units">For its property cells</param>
        /// <param name="regenerationAction">Action to call when user asks to regenerate</param>
        /// <param name="propertyLauncher">Property launcher for creating sub-dialogs</param>
        /// <param name="activeProject">The project the property is being generated for</param>
        /// <param name="parent">The dialog's parent window</param>
        /// <returns></returns>
        public override LORRAVIAStatsPropertyGenerator GetStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, Window parent = null)
        {
            // Same pass-through as GetPropertyGenerator, but the stats generator takes only the
            // first five arguments, with no fixed flag and no filter.
            return new LORRAVIA3DStatsPropertyGenerator(newProperty, units, regenerationAction, propertyLauncher, activeProject);
        }

        /// <summary>
        /// Get a property generator context
        /// </summary>
        /// <returns></returns>
        public override LORRAVIAPropertyGeneratorContext GetPropertyGeneratorContext()
        {
            // A new context is created on each call. Its static GetCoordinateTemplateNameStatic
            // also supplies _generatingCoordinateTemplateKey above.
            return new LORRAVIA3DPropertyGeneratorContext();
        }

        #endregion


        #region Private methods
        /// <summary>
        /// Loads the NVIDIA API library that matches the process bitness and ignores every failure.
        /// The only lasting effect is the library being loaded into the process, because the
        /// P/Invoke return value is discarded.
        /// </summary>
        private void InitializeDedicatedGraphics()
        {
            // The try covers both branches, so any exception is dropped by the empty catch. This
            // includes a missing DLL on machines without that driver and a failed lookup of the
            // bound export, and App_Startup then carries on.
            try
            {
                // This tests the bitness of the process, not the OS. A 32-bit process on 64-bit
                // Windows takes the else branch and loads nvapi.dll.
                if(Environment.Is64BitProcess)
                {
                    // The integer result is discarded; the call is made only for its loading
                    // effect.
                    LoadNvApi64();
                }
                else
                {
                    // This is reached only in a 32-bit process. Its result is discarded in the
                    // same way as the 64-bit call.
                    LoadNvApi32();
                }
            }
            catch { }
        }
        #endregion
    }

}
