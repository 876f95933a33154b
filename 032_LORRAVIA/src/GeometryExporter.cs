/*
 * Exports geometry nodes or prepared entities to files, choosing the writer from the lowercased
 * file extension, and writes contour surfaces as layered DXF meshes or CSV point lists.
 * exportGeometry turns each node into ExportableViewedGeometry items through its view or a default
 * renderer. ExportEnt then picks linear units and the viewport layout, and WriteFile dispatches to
 * Eyeshot writers, the PLY and FBX interop exporters or the hand-written OFF writer. The contour
 * exports map each legend colour to one interval index, merge the polygons of each interval into
 * one mesh per layer, and run inside a long action that reports progress. Every method is static
 * and no state is kept between calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using System.IO;

using System.Collections.Concurrent;
using System.Resources;
using System.Collections;

using System.Drawing;

using static LORRAVIA.ColourManagement;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Render;
using Eyeshot3DView;
using System.Xml.Linq;
using Path = Alphaleonis.Win32.Filesystem.Path;
using static LORRAVIA.FBXUtility;
using CM2Util;
using PLYIOInterop;
using FBXExportDLLInterop;
using EntityOperators;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    /// <summary>
    /// Holds only static export helpers; each export rebuilds its entity lists, materials and
    /// layers from its arguments.
    /// </summary>
    public class GeometryExporter
    {
        /// <summary>
        /// Collects exportables for each node and hands them to ExportEnt, returning its success
        /// flag and log. Returns false with an empty log when doc_view or its project view context
        /// is null. A node with a view in GeometryToViewedGeometry is exported through that view: a
        /// view implementing ISpecificExportableExtity contributes only its ExportableEntity,
        /// otherwise the view's own exporter is used if it declares one, else a
        /// DefaultViewedGeometriesExporter. A node with no view is rendered by a new
        /// DefaultMeshRenderer. Null or empty results are skipped, so a node can contribute
        /// nothing.
        /// </summary>
        public static bool exportGeometry(CADDocumentViewModel doc_view, IEnumerable<GeometryNode> gns, string filePath, out string log)
        {
            log = "";
            var proj_view_context = doc_view?.CADProjectViewContext;
            if (proj_view_context == null) return false;
            List<ExportableViewedGeometry> exportables = new List<ExportableViewedGeometry>();
            foreach (var gn in gns)
            {
                if (proj_view_context.GeometryToViewedGeometry.TryGetValue(gn, out GeometryNodeView gv))
                {
                    // A specific exportable entity short-circuits the generic path; continue stops
                    // the same view from also adding its viewed geometries.
                    if (gv is ISpecificExportableExtity se)
                    {
                        exportables.Add(se.ExportableEntity);
                        continue;   
                    }

                    IViewGeometriesExportable exportable = gv.IsViewedGeometriesExportable() ? gv.GetExportableObject()
                        : new DefaultViewedGeometriesExporter();
                    var toExport = exportable.GetViewedGeometriesToExport(gv);
                    if (toExport != null && toExport.Any())
                        exportables.AddRange(toExport);
                } else
                {
                    // Nodes without a view still export: the renderer builds their geometry
                    // directly from the node and the project view context.
                    DefaultMeshRenderer defaultMeshRenderer = new DefaultMeshRenderer();
                    var GeometrysToExport = defaultMeshRenderer.GetViewedGeometriesToExport(gn, proj_view_context);
                    if (GeometrysToExport != null && GeometrysToExport.Any())
                        exportables.AddRange(GeometrysToExport);
                }
            }
            // WriteFile is still called when exportables is empty; the OFF and PLY branches then
            // return false with a log message.
            return ExportEnt(exportables, doc_view, filePath, out log);
        }

        /// <summary>
        /// Returns the entities that pass IsEntityExportableByThridParty, in input order, or null
        /// rather than an empty list when the input is null. An empty input gives an empty list.
        /// </summary>
        public static List<Entity> getThirdPartyExportableEntities(IEnumerable<Entity> unfilteredEntities)
        {
            List<Entity> entitiesToExport = null;
            if (unfilteredEntities != null)
            {
                entitiesToExport = unfilteredEntities.Where(ent => IsEntityExportableByThridParty(ent)).ToList();
            }
            return entitiesToExport;
        }

        /// <summary>
        /// Chooses linear units from the container's unit system: metric maps to meters and any
        /// other system to feet, so the initial Unitless value is always replaced. doc_view must
        /// implement IEyeshotContainer and its host child must be an EyeshotUserControl, since both
        /// casts are dereferenced without a null check. The units reach only the STEP, IGES and
        /// DXF/DWG writers; OBJ uses the viewport's own Units.
        /// </summary>
        public static bool ExportEnt(IEnumerable<ExportableViewedGeometry> exportables, CADDocumentViewModel doc_view, string filePath, out string log)
        {
            IEyeshotContainer eyeshotContainer = doc_view as IEyeshotContainer;
            linearUnitsType eyeShotUnits = linearUnitsType.Unitless;
            if (eyeshotContainer.Units.IsMetric)
            {
                eyeShotUnits = linearUnitsType.Meters;
            } else
            {
                eyeShotUnits = linearUnitsType.Feet;
            }
            // The viewport layout supplies the layers, blocks, materials, text styles and line
            // types that the writers reference by name.
            var viewportLayoutManager = (eyeshotContainer.EyeshotContainer.EyeshotHost.Child as EyeshotUserControl).ViewportLayout;
            return WriteFile(exportables, viewportLayoutManager, doc_view.CADProjectViewContext.CurrentStage, eyeShotUnits, filePath, out log);
        }

        /// <summary>
        /// Writes the exportables to filePath in the format named by its extension and returns true
        /// on success. Matching ignores case because the extension is lowercased, so "Model.STL"
        /// takes the .stl branch. Failures in the OBJ, DXF/DWG and PLY branches are caught and
        /// returned as false, usually with log left empty; exceptions in the .rsgeomobj, STL, STEP,
        /// IGES, OFF and FBX branches reach the caller. STL, STEP, IGES, OBJ and DXF/DWG drop
        /// entities failing IsEntityExportableByThridParty, OFF and PLY keep only IFace entities,
        /// and .rsgeomobj and FBX filter nothing.
        /// </summary>
        public static bool WriteFile(IEnumerable<ExportableViewedGeometry> exportables, BaseViewportLayout v, Stage s, linearUnitsType linearUnits, String filePath, out string log)
        {
            
            log = "";

            
            // The ?. keeps a null extension from throwing; null matches no branch and reaches the
            // final return false.
            string ext = Path.GetExtension(filePath)?.ToLower();
            if (ext == ".rsgeomobj") //supports correctly saving metadata and materials
            {
                SerialHierarchicalDocumentWithMetadata hierarchicalDoc = new SerialHierarchicalDocumentWithMetadata();
                // Version metadata is added before saving begins; the F3 format string gives three
                // decimal places, enough to tell 1.001 from 1.005.
                hierarchicalDoc.addVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION", 1.001, "F3");
                hierarchicalDoc.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");

                // FileMode.Create replaces any existing file. Either a null root or a non-empty
                // error message counts as failure, and the message, or an empty string, is
                // returned in log.
                SerialHierarchicalObjectElement rootObject = hierarchicalDoc.beginSaveToFile(filePath, "ROCSCI_GEOM_OBJ_ROOT", out string errorMessage, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                if (rootObject == null || !string.IsNullOrEmpty(errorMessage))
                {
                    log = errorMessage ?? "";
                    return false;
                }
                EyeshotBinWriter stream = new EyeshotBinWriter(hierarchicalDoc, rootObject, null);

                // Every entity is written, including ones the third-party formats would drop,
                // because this branch applies no bounding-box filter.
                var ents = exportables.Select(e => e.Entity).ToArray();

                stream.WriteElements(ents.ToArray<Entity>());

                // Called only after every element has been written, so the saved document holds
                // the full entity set.
                hierarchicalDoc.endSave(false);
            } else if (ext == ".obj")
            {
                try
                {
                    // exportables becomes a deferred query here, so the filter is evaluated again
                    // by both the entity list and the material list below; both see the same
                    // entities.
                    exportables = exportables.Where(e => IsEntityExportableByThridParty(e.Entity));

                    List<Entity> entitiesToExport = exportables.Select(e => e.Entity).ToList();

                    MaterialKeyedCollection materialsToExport = new MaterialKeyedCollection();
                    // Materials come from the exportables themselves, not from the viewport, and
                    // only for entities that name one; an entity with a null MaterialName
                    // contributes no material.
                    materialsToExport.AddRange(exportables.Where(e => e.Entity.MaterialName != null).Select(e => e.Material));

                    // The OBJ writer takes the viewport's own Units rather than linearUnits.
                    WriteParamsWithMaterials writeParams = new WriteParamsWithMaterials(entitiesToExport, v.Layers, v.Blocks, materialsToExport, v.Units);

                    (new WriteOBJ(writeParams, filePath)).DoWork();
                }
                catch (Exception e)
                {
                    // Any OBJ failure, including one inside WriteOBJ, ends with false and an empty
                    // log. The STL, STEP and IGES branches that follow have no such handler, and
                    // the two STL branches differ only in the final constructor flag, true for
                    // .stl and false for .stlbin.
                    return false;
                }
            }
            else if (ext == ".stl")
            {
                (new WriteSTL(new WriteParams(exportables.Where(e => IsEntityExportableByThridParty(e.Entity)).Select(e => e.Entity).ToArray(),
                    v.Layers, v.Blocks), filePath, true)).DoWork();
            }
            else if (ext == ".stlbin")
            {
                (new WriteSTL(new WriteParams(exportables.Where(e => IsEntityExportableByThridParty(e.Entity)).Select(e => e.Entity).ToArray(),
                    v.Layers, v.Blocks), filePath, false)).DoWork();
            }
            else if (ext == ".step")
            {
                (new WriteSTEP(new WriteParamsWithUnits(
                    exportables.Where(e => IsEntityExportableByThridParty(e.Entity)).Select(e => e.Entity).ToArray(),
                    v.Layers, v.Blocks, linearUnits), filePath)).DoWork();
            }
            else if (ext == ".iges" || ext == ".igs")
            {
                (new WriteIGES(new WriteParamsWithUnits(
                    exportables.Where(e => IsEntityExportableByThridParty(e.Entity)).Select(e => e.Entity).ToArray(),
                    v.Layers, v.Blocks, linearUnits), filePath)).DoWork();
            }
            else if (ext == ".dxf" || ext == ".dwg")
            {
                // DXF and DWG share one path that differs only in the output format. The outer
                // handler turns any failure, including a failed retry in the inner handler, into
                // false with an empty log.
                try
                {
                    // IFace entities are converted to meshes before writing; other entities pass
                    // through unchanged.
                    IList<Entity> entitiesToExport = exportables.Where(e => IsEntityExportableByThridParty(e.Entity)).Select(e => e.Entity).ToList()
                        .Select<Entity, Entity>(e => { return e is IFace ? Geometer.ConvertToMesh(e) : e; }).ToList();

                    // Only viewport materials actually named by an exported entity are kept: with
                    // viewport materials Rock, Soil and Water and entities naming Rock and Soil,
                    // Water is dropped.
                    MaterialKeyedCollection materialsToExport = v.Materials;
                    HashSet<string> usedMaterials = new HashSet<string>();
                    foreach (var e in entitiesToExport)
                    {
                        usedMaterials.Add(e.MaterialName);
                    }

                    // matsToExport is a deferred query, evaluated once when matColl is built and
                    // again in the texture check below.
                    var matsToExport = materialsToExport.Where(mat => usedMaterials.Contains(mat.Name));
                    MaterialKeyedCollection matColl = new MaterialKeyedCollection(matsToExport);
                    
                    //Check Materials 
                    if (matsToExport.Any(mat => mat.TextureImage != null || mat.Texture != null)
                                && MessageBox.Show("Would you like to export materials? This could potentially create many additional files.", "Exporting Materials", MessageBoxButton.YesNo) != MessageBoxResult.Yes) 
                    {
                        // Materials with a texture image or texture can produce extra files, so
                        // the user is asked first; any answer other than Yes drops all materials,
                        // not only the textured ones. Without textured materials no prompt appears
                        // and the materials are exported.
                        matColl = null;
                    }

                    try
                    {
                        //Run Export
                        WriteAutodeskParams writeParams = new WriteAutodeskParams(entitiesToExport, v.Layers, v.Blocks, matColl, v.TextStyles, 
                            v.LineTypes, linearUnits);
                        // Fixed target versions: DXF is written as 2000 and DWG as 2004.
                        if (ext == ".dxf")
                        {
                            writeParams.Format = WriteAutodesk.formatType.Dxfv2000;
                        } else
                        {
                            writeParams.Format = WriteAutodesk.formatType.DwgR2004;
                        }

                        (new WriteAutodesk(writeParams, filePath)).DoWork();
                    }
                    catch (InvalidOperationException sb) when (sb.Message.Contains("Object is currently in use elsewhere"))
                    {
                        //Previously exported materials 
                        if (MessageBox.Show("Previously exported materials have been detected. Exporting with no materials", "Exporting Materials", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            // This handler catches only the InvalidOperationException whose
                            // message contains "Object is currently in use elsewhere"; any other
                            // exception goes to the outer handler. Cancel aborts with false, and
                            // OK retries the same export once with no materials.
                            return false;
                        }

                        // The retry rebuilds the parameters from scratch with a null material
                        // collection, reusing the entity list and the viewport's layers, blocks,
                        // text styles and line types.
                        matColl = null;

                        //Run Export
                        WriteAutodeskParams writeParams = new WriteAutodeskParams(entitiesToExport, v.Layers, v.Blocks, matColl, v.TextStyles, v.LineTypes, linearUnits);

                        if (ext == ".dxf")
                        {
                            writeParams.Format = WriteAutodesk.formatType.Dxfv2000;
                        }
                        else
                        {
                            writeParams.Format = WriteAutodesk.formatType.DwgR2004;
                        }
                        (new WriteAutodesk(writeParams, filePath)).DoWork();
                    }
                }
                catch (Exception e)
                {
                    return false;
                }

            }
            else if (ext == ".off")
            {
                // The OFF path is rebuilt from the directory, base name and lowercased extension,
                // so a path ending in Model.OFF is written as Model.off in the same directory.
                string modelName = Path.GetFileNameWithoutExtension(filePath);

                string dir = Path.GetDirectoryName(filePath);
                
                // Only IFace entities are kept, each converted to a mesh, and the bounding-box
                // filter is not applied. The query is deferred, so both Any and Concat run the
                // conversions.
                var meshes = exportables != null ? exportables.Where(e => e.Entity is IFace).Select(e => Geometer.ConvertToMesh(e.Entity)) : null;

                if (meshes == null || !meshes.Any())
                {
                    log = "OFF only exports Mesh entities";
                    return false;
                }

                // All meshes are merged into one point list and one triangle list, giving a single
                // OFF object.
                Misc.Concat(meshes,out List<IndexTriangle> iTris, out List<Point3D> vPoints);

                Mesh m = new Mesh(vPoints, iTris);

                ExportOFF(dir + "\\" + modelName + ext, m.Vertices, m.Triangles, m.Edges);

            }
            else if (ext == ".fbx")
            {
                // A stage is required because plain meshes take their colour from the node's
                // properties for that stage; without one the branch returns false before any file
                // is created.
                if (s == null)
                {
                    return false;
                }

                FBXExporter exporter = new FBXExporter();

                foreach (var d in exportables.Select(e => e.Entity))
                {
                    // Entities whose EntityData does not wrap a GeometryNode are skipped; the
                    // node's name labels the FBX object.
                    var gn = (d?.EntityData as IGeometryNodeWrapper)?.GeometryNode;
                    if (gn != null)
                    {
                        string cleanNodeName = gn.Name;
                        if (d is ContourSurfaceMesh cm)
                        {
                            int index = -1;
                            FBXUtility.AddContourSurfaceMesh(exporter, cleanNodeName, cm, index);
                        }
                        else if (d is BoreholeEntity be)
                        {
                            FBXUtility.AddBoreholeEntity(exporter, cleanNodeName, be);
                        }
                        else
                        {
                            // Other entities are exported only when the node has non-null
                            // PropertyData for this stage; otherwise they are left out. The colour
                            // converted from that data becomes the mesh colour.
                            if (gn.AppliedProperties != null && gn.AppliedProperties.TryGetValue(s, out PropertyData p))
                            {
                                if (p != null)
                                {
                                    var legendColour = ColourManagement.ConvertColour(p.Colour);
                                    FBXUtility.AddMesh(exporter, Geometer.ConvertToMesh(d), cleanNodeName, legendColour);
                                }
                            }
                        }
                    }
                }
                // Export runs once after all objects are added, even when none were.
                exporter.Export(filePath);

            }
            else if (ext == ".ply")
            {
                try
                {
                    // As for OFF, only IFace entities are exported, each converted to a mesh and
                    // all merged into one point and triangle list.
                    var meshes = exportables != null ? exportables.Where(e => e.Entity is IFace).Select(e => Geometer.ConvertToMesh(e.Entity)) : null;

                    if (meshes == null || !meshes.Any())
                    {
                        log = "PLY only exports Mesh entities";
                        return false;
                    }

                    Misc.Concat(meshes, out List<IndexTriangle> iTris, out List<Point3D> vPoints);

                    // Points and triangles are flattened into plain arrays for the interop writer,
                    // which is given the point and triangle counts separately.
                    double[] vertices = vPoints.Serialize();
                    int[] triangles = iTris.Serialize();

                    new PLYWriter().write_ply(filePath, vertices, triangles, vPoints.Count, iTris.Count);
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            else
            {
                // Unrecognised extensions fail without creating a file and without a log message.
                return false;
            }
            // Reaching here means the chosen writer returned without throwing; the written file is
            // not checked.
            return true;
        }

        /// <summary>
        /// Writes an ASCII OFF file: the OFF keyword, a line with the vertex count, face count and
        /// 0, one vertex per line, then one line per triangle as 3 followed by its vertex indices.
        /// For a single triangle this gives OFF, then 3 1 0, three coordinate lines, and 3 0 1 2.
        /// Nothing is written and no file is created when the path, points or triangles are null.
        /// Indices are written as stored, so they must already be positions in pts.
        /// </summary>
        public static void ExportOFF(string file_path, IList<Point3D> pts, IList<IndexTriangle> mts, IList<IndexLine> edges = null)
        {
            if (file_path != null && pts != null && mts != null)
            {
                using (StreamWriter objFile = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(file_path)))
                {
                    objFile.WriteLine("OFF");
                    var inv = System.Globalization.CultureInfo.InvariantCulture;
                    objFile.WriteLine(pts.Count.ToString() + " " + mts.Count.ToString() + " 0");
                    foreach(Point3D p in pts)
                    {
                        // The numbers use the invariant culture, so they read back as OFF under a
                        // comma-decimal culture too.
                        objFile.WriteLine(p.X.ToString(inv) + " " + p.Y.ToString(inv) + " " + p.Z.ToString(inv));
                    }
                    foreach(IndexTriangle mt in mts)
                    {
                        // Indices are integers, so they need no culture handling.
                        objFile.WriteLine("3 " + mt.V1.ToString() + " " + mt.V2.ToString() + " " + mt.V3.ToString());

                    }
                    objFile.Flush();
                    objFile.Close();
                }
            }
        }

        /// <summary>
        /// Writes an ASCII STL solid called name with one facet per triangle, looking up each
        /// corner in vertices by index; an index outside the array throws. The facet normal is
        /// built from the three corner points and normalized before writing. The file is created
        /// before the first triangle is read.
        /// </summary>
        public static void ExportSTL(Point3D[] vertices, IndexTriangle[] triangles, string name, string filePath)
        {
            using (StreamWriter objFile = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(filePath)))
            {
                objFile.WriteLine("solid " + name);
                var inv = System.Globalization.CultureInfo.InvariantCulture;

                foreach (IndexTriangle indexTriangle in triangles)
                {
                    Point3D v1 = vertices[indexTriangle.V1];
                    Point3D v2 = vertices[indexTriangle.V2];
                    Point3D v3 = vertices[indexTriangle.V3];
                    Vector3D normal = new Vector3D(v1, v2, v3);
                    normal.Normalize();

                    // Invariant-culture number formatting applies here too, as in the OFF writer.
                    objFile.WriteLine("\tfacet normal " + normal.X.ToString(inv) + " " + normal.Y.ToString(inv) + " " + normal.Z.ToString(inv));
                    objFile.WriteLine("\t\touter loop");
                    objFile.WriteLine("\t\t\tvertex " + v1.X.ToString(inv) + " " + v1.Y.ToString(inv) + " " + v1.Z.ToString(inv));
                    objFile.WriteLine("\t\t\tvertex " + v2.X.ToString(inv) + " " + v2.Y.ToString(inv) + " " + v2.Z.ToString(inv));
                    objFile.WriteLine("\t\t\tvertex " + v3.X.ToString(inv) + " " + v3.Y.ToString(inv) + " " + v3.Z.ToString(inv));
                    objFile.WriteLine("\t\tendloop");
                    objFile.WriteLine("\tendfacet");
                }
                objFile.WriteLine("endsolid " + name);
                objFile.Flush();
                objFile.Close();
            }
        }

        /// <summary>
        /// Builds one mesh per contour interval from every contour surface, translates it by
        /// globalOffset, puts it on a layer named from the interval's value range and unit, and
        /// writes the meshes and layers through WriteAutodesk to fileName. The work runs inside
        /// la's long action and reports 0%, then 15% to 75% across the surfaces, then 90% and 100%.
        /// failMessages collects one line per skipped surface and is read once, when DoLongAction
        /// returns.
        /// </summary>
        public static void ExportContourSurface(List<ContourSurfaceMesh> cmeshes, ContourRange range, Vector3D globalOffset, string fileName, string unit, ILongActionHandler la, string title, out string failMessages)
        {
            string messages = "";

            la.SetupLongAction(title, true, false, null);
            la.DoLongAction((sender, e) =>
            {
                RFCBackgroundWorker worker = sender as RFCBackgroundWorker;

                // Maps each legend colour to the first interval index seen with it and is shared
                // by all surfaces, so later surfaces reuse indices chosen earlier. Because the key
                // is the colour, two intervals drawn in the same colour share one layer under the
                // first interval's index.
                Dictionary<System.Windows.Media.Color, int> sampleIntervalIndexDictionary = new Dictionary<System.Windows.Media.Color, int>(); // colors should be unique
                // One mesh per interval index, merged across surfaces; its values become the DXF
                // entities.
                IDictionary<int, Entity> meshDictionary = new Dictionary<int, Entity>();

                int index = 0;
                worker.ReportProgress(index, "0%");
                // Interval indices in which some surface had polygons; it can hold duplicates and
                // is read only in the layer pass.
                List<int> intervalIndicesUsed = new List<int>();
                foreach (ContourSurfaceMesh cmesh in cmeshes)
                {
                    var allpolys = cmesh.ContourPolygons;
                    // A null range, or a surface with no contour polygons, adds a message and
                    // skips the surface without advancing the progress counter.
                    if (range != null && allpolys != null && allpolys.Any())
                    {
                        foreach (var kvp in allpolys)
                        {
                            System.Windows.Media.Color color = range.getColourForIntervalIndex(kvp.Key);
                            // The no-data colour never becomes a key, so polygons in the no-data
                            // interval are not exported.
                            if (color != ContourRangeBase.NO_DATA_COLOUR && !sampleIntervalIndexDictionary.ContainsKey(color))
                            {
                                sampleIntervalIndexDictionary.Add(color, kvp.Key);
                            }
                        }
                        if (sampleIntervalIndexDictionary.Count != 0)
                        {
                            // Iterates every interval index collected so far, including ones from
                            // earlier surfaces, and looks each up in this surface's polygons;
                            // TryGetValue skips indices the surface lacks.
                            foreach (int i in sampleIntervalIndexDictionary.Values)
                            {
                                Mesh mesh = null;
                                List<ContourPolygon> allContourPolygonsAtIntervalIndex = new List<ContourPolygon>();
                                if (allpolys.TryGetValue(i, out allContourPolygonsAtIntervalIndex))
                                {
                                    if (allContourPolygonsAtIntervalIndex.Any())
                                    {
                                        intervalIndicesUsed.Add(i);
                                    }
                                    foreach (var contourPoly in allContourPolygonsAtIntervalIndex)
                                    {
                                        // A polygon that cannot become a region or mesh is dropped
                                        // and the others in the interval still merge.
                                        try
                                        {
                                            var region = new devDept.Eyeshot.Entities.Region(new LinearPath(contourPoly.Vertices));
                                            Mesh newMesh = region.ConvertToMesh(0, Mesh.natureType.PlainVisualization);
                                            if (mesh == null)
                                            {
                                                mesh = newMesh;
                                            }
                                            else
                                            {
                                                mesh.MergeWith(newMesh);
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                        }
                                    }
                                    if (mesh != null)
                                    {
                                        // The offset is applied before merging across surfaces, so
                                        // all exported geometry shares the same global shift.
                                        mesh.Translate(globalOffset);
                                        mesh.ColorMethod = colorMethodType.byEntity; //makes it export white for some reason
                                        string sample = GetContourRangeSampleString(range.SamplesGeneric[i]);
                                        // This layer name is built the same way as in the layer
                                        // pass below, so each mesh refers to a layer that the pass
                                        // defines.
                                        mesh.LayerName = getLayerName(sample, unit);
                                        mesh.Regen(0);
                                        // A later surface with polygons in the same interval is
                                        // merged into the earlier mesh, keeping one entity per
                                        // interval.
                                        if (meshDictionary.ContainsKey(i))
                                        {
                                            (meshDictionary[i] as Mesh).MergeWith(mesh);
                                        }
                                        else
                                        {
                                            meshDictionary.Add(i, mesh);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No colour has been collected from this or any earlier surface, so
                            // nothing can be exported for it; the surface is skipped without
                            // advancing progress.
                            messages += "Could not retrieve legend colors for: " + (cmesh.EntityData as IGeometryNodeWrapper).GeometryNode.Name + "\n";
                            continue;
                        }
                    }
                    else
                    {
                        messages += "Could not retrieve contour surface: " + (cmesh.EntityData as IGeometryNodeWrapper).GeometryNode.Name + "\n";
                        continue;
                    }
                    index++;
                    // Integer progress from 15 to 75: with 4 surfaces, the second processed one
                    // reports 15 + 60 * 2 / 4 = 45. Skipped surfaces do not advance index, so
                    // progress can stop short of 75 before the jump to 90.
                    int progress = 15 + (60 * index / cmeshes.Count);
                    worker.ReportProgress(progress, progress + "%");
                }

                LayerKeyedCollection lkc = new LayerKeyedCollection();
                bool firstLayer = true;
                foreach (KeyValuePair<System.Windows.Media.Color, int> kvp in sampleIntervalIndexDictionary)
                {
                    // Detects single-value samples, whose min and max look the same under G5: min
                    // 5 and max 5 both give "5", and min 1.000001 and max 1.000002 both give "1".
                    // Only the first such sample whose index some surface used gets a layer; every
                    // later single-value sample is skipped, and unused ones never clear
                    // firstLayer.
                    if (range.SamplesGeneric.ElementAt(kvp.Value).GetMin().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture) == range.SamplesGeneric.ElementAt(kvp.Value).GetMax().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // Exclude internal contours if there exist at least one external contour (noDataColor)
                        if (!firstLayer || !intervalIndicesUsed.Contains(kvp.Value))
                        {
                            continue;
                        }
                        else
                        {
                            firstLayer = false;
                        }
                    }
                    string sample = GetContourRangeSampleString(range.SamplesGeneric[kvp.Value]);
                    string layerName = getLayerName(sample, unit);
                    // Converts the WPF colour to a System.Drawing colour, keeping alpha, for the
                    // layer definition.
                    Color c = Color.FromArgb(kvp.Key.A, kvp.Key.R, kvp.Key.G, kvp.Key.B);
                    lkc.Add(layerName, c);
                }
                worker.ReportProgress(90, "90%");

                // No format or units are set here, unlike the DXF/DWG branch of WriteFile.
                var dxf = new WriteAutodesk(new WriteAutodeskParams(meshDictionary.Values.ToList(), lkc), fileName);
                dxf.DoWork();

                worker.ReportProgress(100, "100%");
            }, null);
            failMessages = messages;
        }

        /// <summary>
        /// Same process as the ContourSurfaceMesh overload, but each surface supplies a collection
        /// of polygon dictionaries through exportContourPolygons, and each dictionary is handled
        /// like one surface's ContourPolygons. A null or empty dictionary adds a message while the
        /// rest are still processed and progress still advances. Only a null or empty collection,
        /// or a null range, skips the whole surface.
        /// </summary>
        public static void ExportContourSurface(List<IExportableContourSurface> cmeshes, ContourRange range, Vector3D globalOffset, string fileName, string unit, ILongActionHandler la, string title, out string failMessages)
        {
            string messages = "";

            la.SetupLongAction(title, true, false, null);
            la.DoLongAction((sender, e) =>
            {
                RFCBackgroundWorker worker = sender as RFCBackgroundWorker;

                Dictionary<System.Windows.Media.Color, int> sampleIntervalIndexDictionary = new Dictionary<System.Windows.Media.Color, int>(); // colors should be unique
                IDictionary<int, Entity> meshDictionary = new Dictionary<int, Entity>();

                int index = 0;
                worker.ReportProgress(index, "0%");
                List<int> intervalIndicesUsed = new List<int>();
                foreach (var cmesh in cmeshes)
                {
                    // Each element maps an interval index to the polygons in that interval.
                    var allpolysAll = cmesh.exportContourPolygons();
                    if (range != null && allpolysAll != null && allpolysAll.Any())
                    {
                        foreach (var allpolys in allpolysAll)
                        {
                            if (allpolys != null && allpolys.Any())
                            {
                                foreach (var kvp in allpolys)
                                {
                                    System.Windows.Media.Color color = range.getColourForIntervalIndex(kvp.Key);
                                    if (color != ContourRangeBase.NO_DATA_COLOUR && !sampleIntervalIndexDictionary.ContainsKey(color))
                                    {
                                        sampleIntervalIndexDictionary.Add(color, kvp.Key);
                                    }
                                }
                                if (sampleIntervalIndexDictionary.Count != 0)
                                {
                                    foreach (int i in sampleIntervalIndexDictionary.Values)
                                    {
                                        Mesh mesh = null;
                                        List<ContourPolygon> allContourPolygonsAtIntervalIndex = new List<ContourPolygon>();
                                        if (allpolys.TryGetValue(i, out allContourPolygonsAtIntervalIndex))
                                        {
                                            if (allContourPolygonsAtIntervalIndex.Any())
                                            {
                                                intervalIndicesUsed.Add(i);
                                            }
                                            foreach (var contourPoly in allContourPolygonsAtIntervalIndex)
                                            {
                                                try
                                                {
                                                    var region = new devDept.Eyeshot.Entities.Region(new LinearPath(contourPoly.Vertices));
                                                    Mesh newMesh = region.ConvertToMesh(0, Mesh.natureType.PlainVisualization);
                                                    if (mesh == null)
                                                    {
                                                        mesh = newMesh;
                                                    }
                                                    else
                                                    {
                                                        mesh.MergeWith(newMesh);
                                                    }
                                                }
                                                catch (Exception e1)
                                                {
                                                }
                                            }
                                            if (mesh != null)
                                            {
                                                mesh.Translate(globalOffset);
                                                mesh.ColorMethod = colorMethodType.byEntity; //makes it export white for some reason
                                                string sample = GetContourRangeSampleString(range.SamplesGeneric[i]);
                                                mesh.LayerName = getLayerName(sample, unit);
                                                mesh.Regen(0);
                                                if (meshDictionary.ContainsKey(i))
                                                {
                                                    (meshDictionary[i] as Mesh).MergeWith(mesh);
                                                }
                                                else
                                                {
                                                    meshDictionary.Add(i, mesh);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Unlike the other overload, this message does not skip the
                                    // surface, so progress still advances.
                                    messages += "Could not retrieve legend colors for: " + cmesh.getContourNodeName() + "\n";
                                }
                            }
                            else
                            {
                                messages += "Could not retrieve contour surface: " + cmesh.getContourNodeName() + "\n";
                            }
                        }
                    }
                    else
                    {
                        messages += "Could not retrieve contour surface: " + cmesh.getContourNodeName() + "\n";
                        continue;
                    }
                    index++;
                    // Counts surfaces, not dictionaries, so a surface with several dictionaries
                    // advances progress once.
                    int progress = 15 + (60 * index / cmeshes.Count);
                    worker.ReportProgress(progress, progress + "%");
                }

                LayerKeyedCollection lkc = new LayerKeyedCollection();
                bool firstLayer = true;
                foreach (KeyValuePair<System.Windows.Media.Color, int> kvp in sampleIntervalIndexDictionary)
                {
                    if (range.SamplesGeneric.ElementAt(kvp.Value).GetMin().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture) == range.SamplesGeneric.ElementAt(kvp.Value).GetMax().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // Exclude internal contours if there exist at least one external contour (noDataColor)
                        if (!firstLayer || !intervalIndicesUsed.Contains(kvp.Value))
                        {
                            continue;
                        }
                        else
                        {
                            firstLayer = false;
                        }
                    }
                    string sample = GetContourRangeSampleString(range.SamplesGeneric[kvp.Value]);
                    string layerName = getLayerName(sample, unit);
                    Color c = Color.FromArgb(kvp.Key.A, kvp.Key.R, kvp.Key.G, kvp.Key.B);
                    lkc.Add(layerName, c);
                }
                worker.ReportProgress(90, "90%");

                var dxf = new WriteAutodesk(new WriteAutodeskParams(meshDictionary.Values.ToList(), lkc), fileName);
                dxf.DoWork();

                worker.ReportProgress(100, "100%");
            }, null);
            failMessages = messages;
        }

        /// <summary>
        /// Shared by layer names and the single-value test, so the test compares the same text that
        /// appears in layer names. G5 keeps five significant digits: 12345.6 gives 12346 and
        /// 0.000123456 gives 0.00012346.
        /// </summary>
        static readonly string ContourDoubleStringFormat = "G5";

        /// <summary>
        /// Formats a sample as "min - max" in invariant culture; min 0 and max 12.345678 give "0 -
        /// 12.346".
        /// </summary>
        private static string GetContourRangeSampleString(ContourRangeSampleBase<double> sample)
        {
            return sample.GetMin().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture) + " - " +
                sample.GetMax().ToString(ContourDoubleStringFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the unit to name, rewriting a unit with a slash into a negative-power form. The
        /// first '/' is removed; if the unit then ends in a digit, a '-' goes before that digit,
        /// otherwise "-1" is appended. So "kN/m2" becomes "kNm-2" and "m/s" becomes "ms-1", giving
        /// a layer such as "0 - 10 kNm-2". An empty unit returns name unchanged, and only the first
        /// slash is rewritten.
        /// </summary>
        public static string getLayerName(string name, string unit)
        {
            if (unit != "")
            {
                if (unit.Contains("/"))
                {

                    unit = unit.Remove(unit.IndexOf("/"), 1);

                    if (Char.IsDigit(unit.Last()))
                    {
                        unit = unit.Insert(unit.Count() - 1, "-");
                    }
                    else
                    {
                        unit = unit + "-1";
                    }
                }

                return name + " " + unit;
            } else
            {
                return name;
            }
        }


        // This function exports the contour surface to a CSV file
        // the data is merged by dedeuping the points, taking the first occuring data for overlapping points
        public static void ExportContourSurfaceCSV(string fileName, string legendTitle, Vector3D globalOffset, List<ContourSurfaceMesh> contourSurfaceMeshes, out string failMessages)
        {
            string messages = "";

            try
            {
                // The file is created, replacing any existing one, before any contour is read. An
                // IOException from creating or writing it becomes the returned message, while
                // other exceptions reach the caller.
                using (StreamWriter csvFile = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(fileName)))
                {
                    // Keyed by the point before the offset is added, so a vertex shared by
                    // neighbouring polygons or surfaces is written once, with the value of its
                    // first occurrence.
                    IDictionary<devDept.Geometry.Point3D, double> pointDictionary = new Dictionary<devDept.Geometry.Point3D, double>();
                    
                    int i = 0; // keep index because vertices and data should be 1:1

                    // write header
                    csvFile.WriteLine("X,Y,Z," + legendTitle);
                    foreach (ContourSurfaceMesh cmesh in contourSurfaceMeshes)
                    {
                        foreach (KeyValuePair<int, List<ContourPolygon>> kvp in cmesh.ContourPolygons)
                        {
                            foreach (ContourPolygon poly in kvp.Value)
                            {
                                // The value index restarts for each polygon because poly.Values
                                // runs parallel to that polygon's Vertices. It also advances past
                                // duplicates, so for values 1, 2, 3 the third vertex still gets 3
                                // when the second was already written.
                                i = 0;
                                foreach (Point3D p in poly.Vertices)
                                {
                                    if (!pointDictionary.ContainsKey(p))
                                    {
                                        Point3D v = p + globalOffset;
                                        // Coordinates include globalOffset and all numbers use
                                        // invariant culture, so fields are split by commas and
                                        // decimals always use a dot.
                                        csvFile.WriteLine(v.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + v.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + v.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + poly.Values[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                                        pointDictionary.Add(p, poly.Values[i]);
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }
            }
            catch (IOException e)
            {
                messages += "The file " + fileName + " could not be saved. If it is in use by another program, please close it, or save to a different location.";
            }

            failMessages = messages;
        }

        /// <summary>
        /// Same CSV layout and de-duplication as the ContourSurfaceMesh overload, with points
        /// de-duplicated across every dictionary of every surface. A surface whose collection is
        /// null or empty, or any null or empty dictionary in it, adds a "Failed to export contours"
        /// line, and the export goes on with the rest.
        /// </summary>
        public static void ExportContourSurfaceCSV(string fileName, string legendTitle, Vector3D globalOffset, List<IExportableContourSurface> contourSurfaceMeshes, out string failMessages)
        {
            string messages = "";

            try
            {
                using (StreamWriter csvFile = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(fileName)))
                {
                    IDictionary<devDept.Geometry.Point3D, double> pointDictionary = new Dictionary<devDept.Geometry.Point3D, double>();

                    int i = 0; // keep index because vertices and data should be 1:1

                    // write header
                    csvFile.WriteLine("X,Y,Z," + legendTitle);
                    foreach (IExportableContourSurface cmesh in contourSurfaceMeshes)
                    {
                        var allContourPolysCollection = cmesh.exportContourPolygons();

                        if (allContourPolysCollection != null && allContourPolysCollection.Any())
                        {
                            foreach (var allContourPolys in allContourPolysCollection)
                            {
                                if (allContourPolys != null && allContourPolys.Any())
                                {
                                    foreach (KeyValuePair<int, List<ContourPolygon>> kvp in allContourPolys)
                                    {
                                        foreach (ContourPolygon poly in kvp.Value)
                                        {
                                            // Reset per polygon, as in the other overload, because
                                            // values are indexed within each polygon.
                                            i = 0;
                                            foreach (Point3D p in poly.Vertices)
                                            {
                                                if (!pointDictionary.ContainsKey(p))
                                                {
                                                    Point3D v = p + globalOffset;
                                                    csvFile.WriteLine(v.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + v.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + v.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + poly.Values[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                                                    pointDictionary.Add(p, poly.Values[i]);
                                                }
                                                i++;
                                            }
                                        }
                                    }
                                } else
                                {
                                    messages += "Failed to export contours for " + cmesh.getContourNodeName() + "\n";
                                }
                            }

                        } else
                        {
                            messages += "Failed to export contours for " + cmesh.getContourNodeName() + "\n";
                        }
                    }
                }
            }
            catch (IOException e)
            {
                messages += "The file " + fileName + " could not be saved. If it is in use by another program, please close it, or save to a different location.";
            }

            failMessages = messages;
        }

        //Material Utils
        private static MaterialKeyedCollection GetMaterialsToExport(List<Entity> entitiesToExport, MaterialKeyedCollection allMaterials, bool propmtExtraFilesMsgBox)
        {
            // Keeps only the materials of allMaterials whose name some entity uses, the same
            // filter the DXF/DWG branch applies inline.
            HashSet<string> usedMaterials = new HashSet<string>();
            foreach (var e in entitiesToExport)
            {
                usedMaterials.Add(e.MaterialName);
            }

            return new MaterialKeyedCollection(allMaterials.Where(mat => usedMaterials.Contains(mat.Name)));
        }

        // This determines which entities should be exported to WriteSTL, WriteIGES, WriteDXF etc.
        private static bool IsEntityExportableByThridParty(Entity ent)
        {
            // check that entity has legitimately assigned box min and box max, they should be finite and valid numbers.
            return ent != null && ent.BoxMin != null && ent.BoxMax != null &&
                double.MinValue < ((devDept.Geometry.Point2D)ent.BoxMin).X && ((devDept.Geometry.Point2D)ent.BoxMin).X < double.MaxValue &&
                double.MinValue < ((devDept.Geometry.Point2D)ent.BoxMin).Y && ((devDept.Geometry.Point2D)ent.BoxMin).Y < double.MaxValue &&
                double.MinValue < ent.BoxMin.Z && ent.BoxMin.Z < double.MaxValue &&
                double.MinValue < ((devDept.Geometry.Point2D)ent.BoxMax).X && ((devDept.Geometry.Point2D)ent.BoxMax).X < double.MaxValue &&
                double.MinValue < ((devDept.Geometry.Point2D)ent.BoxMax).Y && ((devDept.Geometry.Point2D)ent.BoxMax).Y < double.MaxValue &&
                double.MinValue < ent.BoxMax.Z && ent.BoxMax.Z < double.MaxValue;
        }
        
    }
}
