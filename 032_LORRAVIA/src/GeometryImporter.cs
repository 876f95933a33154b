using Alphaleonis.Win32.Filesystem;
using CM2Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using EyeshotExtensions;
using PLYIOInterop;
using LORRAVIA.IO;
using LORRAVIA.IO.DUF;
using LORRAVIA.IO.Shapefiles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using static EntityOperators.Filter;
using static EntityOperators.MeshUtility;
using Entity = devDept.Eyeshot.Entities.Entity;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
#region Aliases
using LORRAVIAReadASC = devDept.Eyeshot.Translators.ReadASC;
using LORRAVIAReadAutodesk = devDept.Eyeshot.Translators.ReadAutodesk;
using LORRAVIAReadIGES = devDept.Eyeshot.Translators.ReadIGES;
using LORRAVIAReadLAS = devDept.Eyeshot.Translators.ReadLAS;
using LORRAVIAReadLusas = devDept.Eyeshot.Translators.ReadLusas;
using LORRAVIAReadOBJ = devDept.Eyeshot.Translators.ReadOBJ;
using LORRAVIAReadFileAsync = devDept.Eyeshot.Translators.ReadFileAsync;
using LORRAVIAReadSTEP = devDept.Eyeshot.Translators.ReadSTEP;
using LORRAVIAReadSTL = devDept.Eyeshot.Translators.ReadSTL;

#endregion

namespace LORRAVIA
{
    public class GeometryImporter
    {
        /// <summary>
        /// Reads filePath and adds what it finds to graph as primitive nodes, each named after the
        /// file name and a running count, all with the given role and appliedProperty.
        /// convertToMesh decides whether surfaces and solids are meshed before they are added.
        /// newNodes is created only once some reader has produced entities, so on the failure paths
        /// the caller gets null. log ends up holding the last message written by whichever step
        /// ran.
        /// </summary>
        public static bool importGeometry(CAD3DGraph graph, PropertyData appliedProperty, string filePath, string role,
            out IList<PrimitiveGeomNode> newNodes, out string log, bool convertToMesh = true)
        {
            var status = true;
            log = "";
            newNodes = null;

            // GetExtension keeps the leading dot, and lowercasing makes every check below
            // case-insensitive, so "MODEL.OBJ" and "model.obj" take the same ".obj" branch.
            var fileExt = Path.GetExtension(filePath).ToLower();

            // Set only by the branches whose format has an Eyeshot translator, and run once in the
            // shared block after the dispatch. Branches that parse the file themselves fill
            // allSelectedEntities directly and leave reader null.
            LORRAVIAReadFileAsync reader = null;
            Entity[] allSelectedEntities = null;
            if (fileExt == ".rsgeomobj")
            {
                var serial =
                    new SerialHierarchicalDocumentWithMetadata();
                // The native binary format is first opened as a hierarchical document under a
                // fixed root tag; a null root means the file is not in that layout and the legacy
                // layout is tried next.
                var root =
                    serial.beginLoad(filePath, "ROCSCI_GEOM_OBJ_ROOT", out log, FileMode.Open,
                        FileAccess.Read, FileShare.Read);

                if (root == null)
                {
                    //Try loading as a legacy object
                    BinaryReader reader_io = null;
                    // Legacy layout: the stream starts with one double, which is read and not
                    // used, so that LoadElements starts at the element data.
                    using (reader_io = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        var fileVersion = reader_io.ReadDouble();
                        allSelectedEntities = new LegacyEyeshotBinReader(reader_io).LoadElements();
                        // A null element array from either binary reader is the only failure
                        // reported here; an empty array still counts as success with zero
                        // entities.
                        if (allSelectedEntities == null)
                        {
                            status = false;
                            log = "Could not find geometry.";
                        }
                        else
                        {
                            newNodes = new List<PrimitiveGeomNode>();
                            log = "Read " + allSelectedEntities.Length + " entities.";
                        }
                    }
                }
                else
                {
                    serial.getVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION");
                    allSelectedEntities = new EyeshotBinReader(serial, root).LoadElements();
                    if (allSelectedEntities == null)
                    {
                        status = false;
                        log = "Could not find geometry.";
                    }
                    else
                    {
                        newNodes = new List<PrimitiveGeomNode>();
                        log = "Read " + allSelectedEntities.Length + " entities.";
                    }

                    // Closes the hierarchical document after its elements have been loaded.
                    serial.endLoad(false);
                }
            }
            else if (fileExt == ".obj")
            {
                reader = new LORRAVIAReadOBJ(filePath);
            }
            else if (fileExt == ".stl" || fileExt == ".stlbin")
            {
                reader = new LORRAVIAReadSTL(filePath);
            }
            else if (fileExt == ".step")
            {
                reader = new LORRAVIAReadSTEP(filePath);
            }
            else if (fileExt == ".iges" || fileExt == ".igs")
            {
                reader = new LORRAVIAReadIGES(filePath);
            }
            else if (fileExt == ".dxf")
            {
                // DXF and DWG share the same Autodesk translator; its Blocks collection is read
                // again near the end of this method, so these two formats also import entities
                // that sit inside block definitions.
                reader = new LORRAVIAReadAutodesk(filePath, null);
            }
            else if (fileExt == ".dwg")
            {
                reader = new LORRAVIAReadAutodesk(filePath, null);
            }
            else if (fileExt == ".dtm")
            {
                try
                {
                    // The DTM reader reports success in RetVal and its own message in Log. Each
                    // trisolation is passed with the shared Coordinates list through
                    // FilterOutUnusedVertices, and its output points and triangles become one mesh
                    // per trisolation; the colour values it returns are not used.
                    var dtmreader = new DTMReader(filePath);
                    status = dtmreader.RetVal;
                    log = dtmreader.Log;
                    if (status)
                    {
                        var mlist = new List<Entity>();
                        foreach (var tsol in dtmreader.Trisolations)
                        {
                            List<devDept.Geometry.Point3D> pts;
                            List<devDept.Geometry.IndexTriangle> lookup;
                            int[] colorvalues;
                            EntityOperators.Filter.FilterOutUnusedVertices(tsol.ToList(), dtmreader.Coordinates,
                                out lookup, out pts, out colorvalues);
                            var nm = new Mesh(pts, lookup);
                            mlist.Add(nm);
                        }

                        allSelectedEntities = mlist.ToArray();
                        newNodes = new List<PrimitiveGeomNode>();
                        log = "Successfully imported .dtm/.str file pair";
                    }
                }
                catch (Exception e)
                {
                    status = false;
                    allSelectedEntities = null;
                    newNodes = null;
                    log = "Error reading DTM file.";
                }
            }
            else if (fileExt == ".tin")
            {
                // TIN text holds one x y z point per line, separated by spaces, tabs or commas,
                // and every three consecutive points form one triangle. Reading stops at end of
                // file or at the first line with no fields; a line with any other number of fields
                // fails the import.
                StreamReader myReader = null;
                using (myReader = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var separators = new[] { ' ', '\t', ',' };
                    var line = "";
                    var values = Array.Empty<string>();
                    var pts = new List<devDept.Geometry.Point3D>();
                    do
                    {
                        values = Array.Empty<string>();
                        line = myReader.ReadLine();
                        if (line != null)
                        {
                            values = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        }

                        if (values.Count() == 3)
                        {
                            pts.Add(new devDept.Geometry.Point3D(Convert.ToDouble(values[0]),
                                Convert.ToDouble(values[1]),
                                Convert.ToDouble(values[2])));
                        }
                        else if (values.Any()) //Error code
                        {
                            status = false;
                            break;
                        }
                    } while (values.Any() && line != null);

                    // Example: 7 points leave 7 % 3 = 1, so the file is rejected and the method
                    // returns false at once with newNodes still null; 6 points give triangles
                    // (0,1,2) and (3,4,5).
                    if (!status || pts.Count % 3 != 0)
                    {
                        log =
                            "Error reading .tin file. Expecting text file; each line specifies (x,y,z); triplet lines form a triangle.";
                        return false;
                    }
                    else //expected file type
                    {
                        // Triangles share no vertices here; each one owns its three consecutive
                        // points, so adjacent triangles carry duplicate corners.
                        var tris = new List<devDept.Geometry.IndexTriangle>();
                        for (var i = 0; i < pts.Count(); i += 3)
                        {
                            tris.Add(new devDept.Geometry.IndexTriangle(i, i + 1, i + 2));
                        }

                        var newmesh = new Mesh(pts, tris);
                        newmesh.FixNormals();
                        allSelectedEntities = new Entity[] { newmesh };
                        newNodes = new List<PrimitiveGeomNode>();
                        log = "Read tin mesh.";
                    }
                }
            }
            else if (fileExt == ".asc")
            {
                // An .asc file is first read by parseASC, and the first item of its result becomes
                // the single entity. If that throws, the exception is dropped and the file falls
                // back to Eyeshot's ASC translator.
                var converted = false;
                try
                {
                    var results = ESRI_ASC_XYZ_Reader.parseASC(filePath);
                    allSelectedEntities = new Entity[] { results.Item1 };
                    newNodes = new List<PrimitiveGeomNode>();
                    log = "Read ascii .asc mesh.";
                    converted = true;
                }
                catch (Exception)
                {
                    // ignored
                }

                if (!converted)
                {
                    reader = new LORRAVIAReadASC(filePath);
                }
            }
            else if (fileExt == ".xyz")
            {
            }
            else if (fileExt == ".las")
            {
                reader = new LORRAVIAReadLAS(filePath);
            }
            else if (fileExt == ".mdl")
            {
                reader = new LORRAVIAReadLusas(filePath);
            }
            else
            {
                status = false;
            }

            if (!status)
            {
                log = "Unknown file extension.";
            }

            // Shared step for every translator format. DoWork is called here, before Entities is
            // read; the log is then replaced by the reader's own log, and a null Entities marks
            // the read as failed.
            if (reader != null)
            {
                reader.DoWork();
                log = reader.Log.ToString();
                if (reader.Entities == null)
                {
                    status = false;
                }
                else
                {
                    newNodes = new List<PrimitiveGeomNode>();
                    allSelectedEntities = reader.Entities.ToArray();
                }
            }

            // Each entity read is routed by type. Lines, linear paths, surfaces, solids and meshes
            // become one node each; Triangle and Quad entities are pooled into welded meshes;
            // Point entities are grouped by layer and added later. Block references and text are
            // skipped. Node names are the file name plus "_" plus entCount + 1, for example
            // "site.dxf_1", "site.dxf_2".
            if (allSelectedEntities != null)
            {
                var importedName = Path.GetFileName(filePath);
                var entCount = 0;
                Dictionary<devDept.Geometry.Point3D, int> pointDictionary = null;
                List<devDept.Geometry.Point3D> pts = null;
                List<devDept.Geometry.IndexTriangle> tris = null;
                Dictionary<string, List<devDept.Geometry.Point3D>> pointCloudKVPs =
                    new Dictionary<string, List<devDept.Geometry.Point3D>>();

                foreach (var ent in allSelectedEntities)
                {
                    // The material name is cleared on every entity, including the block references
                    // and text that the next test skips.
                    ent.MaterialName = null;
                    if (ent is BlockReference || ent is devDept.Eyeshot.Entities.Text)
                    {
                        continue;
                    }

                    // Only the first vertex of each Point entity is kept, stored under the point's
                    // layer name so that points from the same layer stay together.
                    if (ent is devDept.Eyeshot.Entities.Point eye_point)
                    {
                        string layer = eye_point.LayerName;
                        if (pointCloudKVPs.ContainsKey(layer))
                        {
                            pointCloudKVPs[layer].Add(eye_point.Vertices.First());
                        }
                        else
                        {
                            pointCloudKVPs.Add(layer, new List<devDept.Geometry.Point3D>() { eye_point.Vertices.First() });
                        }

                        entCount++;
                    }
                    else if (ent is devDept.Eyeshot.Entities.ICurve eye_icurve)
                    {
                        // Only Line and LinearPath curves become nodes, and a Line is first
                        // rebuilt as a two-point LinearPath. Other ICurve types add no node but
                        // still advance entCount, so their number is skipped in the node names.
                        LinearPath lp = null;
                        if (eye_icurve is Line eye_line)
                        {
                            lp = new LinearPath(new devDept.Geometry.Point3D[] { eye_line.StartPoint, eye_line.EndPoint });
                        }
                        else if (eye_icurve is LinearPath eye_linear_path)
                        {
                            lp = eye_linear_path;
                        }

                        if (lp != null)
                        {
                            newNodes.Add(graph.addPrimitive(lp, null, importedName + "_" + (entCount + 1), role,
                                appliedProperty, true, false));
                        }

                        entCount++;
                    }
                    else if (ent is Surface eye_surface)
                    {
                        // With convertToMesh the surface goes through Geometer.ConvertToMesh
                        // before it is added; otherwise the original surface entity becomes the
                        // node's geometry.
                        Entity surf = convertToMesh ? Geometer.ConvertToMesh(ent, null, false) : ent;
                        newNodes.Add(graph.addPrimitive(surf, null, importedName + "_" + (entCount + 1), role,
                            appliedProperty, true, false));
                        entCount++;
                    }
                    else if (ent is Solid eye_solid)
                    {
                        Entity solid = convertToMesh ? Geometer.ConvertToMesh(ent, null, false) : ent;
                        newNodes.Add(graph.addPrimitive(solid, null, importedName + "_" + (entCount + 1), role,
                            appliedProperty, true, false));
                        entCount++;
                    }
                    else if (ent is Mesh eye_mesh)
                    {
                        // The reader's mesh is changed in place. Each triangle is rebuilt as a
                        // plain IndexTriangle, so only its three vertex indices survive into the
                        // cleaning step.
                        Mesh converted = eye_mesh;
                        var tris_array = new devDept.Geometry.IndexTriangle[converted.Triangles.Count()];
                        for (var t = 0; t < converted.Triangles.Count(); t++)
                        {
                            tris_array[t] = new devDept.Geometry.IndexTriangle(converted.Triangles[t].V1,
                                converted.Triangles[t].V2, converted.Triangles[t].V3);
                        }

                        converted.Triangles = tris_array;

                        List<devDept.Geometry.IndexTriangle> new_tris;
                        List<devDept.Geometry.Point3D> new_pts;
                        // CleanTriangles returns new triangle and point lists, which replace the
                        // mesh's own arrays; Regen(0) then rebuilds the mesh's data for the new
                        // arrays before it becomes a node.
                        devDept.Geometry.Utility.CleanTriangles(converted.Triangles, converted.Vertices,
                            out new_tris, out new_pts);

                        converted.Vertices = new_pts.ToArray();
                        converted.Triangles = new_tris.ToArray();

                        converted.Regen(0);

                        newNodes.Add(graph.addPrimitive(converted, null, importedName + "_" + (entCount + 1), role,
                            appliedProperty, true, false));
                        entCount++;
                    }
                    else if (ent is devDept.Eyeshot.Entities.Triangle trio)
                    {
                        // Triangle and Quad entities share one vertex pool for the whole file:
                        // pointDictionary maps each Point3D to its index in pts, so corners that
                        // compare equal as dictionary keys become one vertex. The pool is made on
                        // the first such entity and stays null when there are none, which later
                        // decides whether a pooled mesh is built at all.
                        if (pointDictionary == null)
                        {
                            pointDictionary = new Dictionary<devDept.Geometry.Point3D, int>();
                            pts = new List<devDept.Geometry.Point3D>();
                            tris = new List<devDept.Geometry.IndexTriangle>();
                        }

                        devDept.Eyeshot.Entities.Triangle tri = ent as devDept.Eyeshot.Entities.Triangle;
                        var tris_index = new devDept.Geometry.IndexTriangle();
                        // Each corner is looked up in turn and appended only if new. Example:
                        // triangles A(0,0,0) B(1,0,0) C(0,1,0) and then B C D(1,1,0) give pts A,
                        // B, C, D and index triangles (0,1,2) and (1,2,3).
                        if (pointDictionary.ContainsKey(tri.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[tri.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(tri.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[tri.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(tri.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[tri.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(tri.Vertices[2]);
                        }

                        tris.Add(tris_index);
                        entCount++;
                    }
                    else if (ent is Quad quad)
                    {
                        if (pointDictionary == null)
                        {
                            pointDictionary = new Dictionary<devDept.Geometry.Point3D, int>();
                            pts = new List<devDept.Geometry.Point3D>();
                            tris = new List<devDept.Geometry.IndexTriangle>();
                        }

                        // A quad's first three corners use the same lookup as a triangle, and that
                        // first triangle is added before the fourth corner is looked up.
                        Quad qua = ent as Quad;
                        var tris_index = new devDept.Geometry.IndexTriangle();
                        if (pointDictionary.ContainsKey(qua.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[qua.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(qua.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[qua.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(qua.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[qua.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(qua.Vertices[2]);
                        }

                        tris.Add(tris_index);
                        // The second half closes the quad along its corner-0 to corner-2 diagonal
                        // with the same winding. Example: corners mapped to indices 4, 5, 6, 7
                        // give (4,5,6) and (6,7,4).
                        var other_half = new devDept.Geometry.IndexTriangle();
                        other_half.V1 = tris_index.V3;
                        if (pointDictionary.ContainsKey(qua.Vertices[3]))
                        {
                            other_half.V2 = pointDictionary[qua.Vertices[3]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[3], pts.Count());
                            other_half.V2 = pts.Count();
                            pts.Add(qua.Vertices[3]);
                        }

                        other_half.V3 = tris_index.V1;
                        tris.Add(other_half);

                        entCount++;
                    }

                    // Line weight 1 is set on every entity that reaches this point; the skipped
                    // block references and text keep their own weight.
                    ent.LineWeight = 1.0f;
                }

                // The pooled triangles become one mesh, cleaned with CleanTriangles as above and
                // then split by SplitDisjoint into separate pieces. Each piece becomes its own
                // node, and all of them share the name file name plus "_Mesh".
                if (pointDictionary != null)
                {
                    Mesh new_mesh = new Mesh(pts, tris);
                    new_mesh.FixNormals();

                    List<devDept.Geometry.IndexTriangle> new_tris;
                    List<devDept.Geometry.Point3D> new_pts;
                    devDept.Geometry.Utility.CleanTriangles(new_mesh.Triangles, new_mesh.Vertices,
                        out new_tris, out new_pts);

                    new_mesh.Vertices = new_pts.ToArray();
                    new_mesh.Triangles = new_tris.ToArray();

                    new_mesh.Regen(0);

                    var meshes = new_mesh.SplitDisjoint();
                    foreach (var mesh in meshes)
                    {
                        newNodes.Add(graph.addPrimitive(mesh, null, importedName + "_Mesh", role, appliedProperty,
                            true, true));
                    }
                }

                // Each grouped point becomes its own Point node. entCount is not advanced in this
                // loop, so every one of them carries the same number: with entCount at 5 they are
                // all named file name plus "_Point6".
                if (pointCloudKVPs.Any())
                {
                    foreach (var phrase in pointCloudKVPs.Values.ToList())
                    {
                        foreach (var point in phrase)
                        {
                            var cloud = new devDept.Eyeshot.Entities.Point(point);
                            newNodes.Add(graph.addPrimitive(cloud, null, importedName + "_Point" + (entCount + 1), role,
                                appliedProperty, true, false));
                        }
                    }
                }

                // For DXF and DWG files, the entities inside the reader's block definitions are
                // imported as well, after the top-level ones and continuing the same entCount
                // numbering.
                var dxfreader = reader as LORRAVIAReadAutodesk;
                if (dxfreader != null)
                {
                    foreach (Block b in dxfreader.Blocks)
                    {
                        foreach (Entity ent in b.Entities)
                        {
                            if (ent is BlockReference || ent is devDept.Eyeshot.Entities.Text)
                            {
                                continue;
                            }

                            if (ent is devDept.Eyeshot.Entities.ICurve eye_icurve)
                            {
                                newNodes.Add(graph.addPrimitive(ent, null, importedName + "_" + (entCount + 1), role,
                                    appliedProperty, true, false));
                                entCount++;
                            }
                            else if (ent is Surface eye_surface)
                            {
                                // Unlike the top-level branch, convertToMesh here turns a block
                                // surface into a solid, using a tolerance taken from Geometer for
                                // that surface.
                                if (convertToMesh)
                                {
                                    newNodes.Add(graph.addPrimitive(
                                        eye_surface.ConvertToSolid(Geometer.getTolerance(eye_surface)),
                                        null, importedName + "_" + (entCount + 1), role, appliedProperty, true, false));
                                }
                                else
                                {
                                    newNodes.Add(graph.addPrimitive(eye_surface, null,
                                        importedName + "_" + (entCount + 1),
                                        role, appliedProperty, true, false));
                                }

                                entCount++;
                            }
                            else if (ent is Solid eye_solid)
                            {
                                // Every block solid is converted with ConvertFromSolid whatever
                                // convertToMesh says. When the conversion returns null, no node is
                                // added and entCount does not move.
                                var new_mesh = EntityOperators.MeshUtility.ConvertFromSolid(eye_solid, true);
                                if (new_mesh != null)
                                {
                                    newNodes.Add(graph.addPrimitive(new_mesh, null, importedName + "_" + (entCount + 1),
                                        role, appliedProperty, true, false));
                                    entCount++;
                                    new_mesh.LineWeight = 1.0f;
                                }
                            }
                            else if (ent is Mesh eye_mesh)
                            {
                                // The block mesh is cleaned directly from its own triangles,
                                // without first being rebuilt as plain index triangles as in the
                                // top-level mesh branch.
                                Mesh converted = eye_mesh;

                                List<devDept.Geometry.IndexTriangle> new_tris;
                                List<devDept.Geometry.Point3D> new_pts;
                                devDept.Geometry.Utility.CleanTriangles(converted.Triangles, converted.Vertices,
                                    out new_tris, out new_pts);

                                converted.Vertices = new_pts.ToArray();
                                converted.Triangles = new_tris.ToArray();

                                converted.Regen(0);
                                converted.LineWeight = 1.0f;

                                newNodes.Add(graph.addPrimitive(converted, null, importedName + "_" + (entCount + 1), role,
                                    appliedProperty, true, false));
                                entCount++;
                            }
                            else if (ent is devDept.Eyeshot.Entities.Triangle)
                            {
                                // Block triangles and quads are added as nodes one by one, unlike
                                // top-level ones, which are pooled into welded meshes.
                                newNodes.Add(graph.addPrimitive(ent, null, importedName + "_" + (entCount + 1),
                                    role, appliedProperty, true, false));
                                entCount++;
                            }
                            else if (ent is Quad)
                            {
                                newNodes.Add(graph.addPrimitive(ent, null, importedName + "_" + (entCount + 1), role,
                                    appliedProperty, true, false));
                                entCount++;
                            }

                            ent.LineWeight = 1.0f;
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Adds already-loaded entities to graph. Each entity takes its name and role by index from
        /// names and roles, which must be at least as long as entitites, and uses graph's default
        /// property for that role. Meshes and solids are cleaned first, and node creation runs as a
        /// long action through proj's handler. The method returns true whenever entitites is not
        /// null, and log reports how many entities were passed in, not how many nodes were made.
        /// </summary>
        public static bool importWindowGeometry(Project proj, CAD3DGraph graph, string filePath,
            Entity[] entitites, string[] names, string[] roles, out IList<PrimitiveGeomNode> newNodes, out string log,
            bool convertToSolid = true)
        {
            newNodes = new List<PrimitiveGeomNode>();

            if (entitites == null)
            {
                log = "No geometry selected for import.";
                return false;
            }
            else if (entitites.Count() < 1)
            {
                for (int i = 0; i < entitites.Count(); i++)
                {
                    var ent = entitites[i];
                    if (ent is Mesh)
                    {
                        var disjoint = EntityOperators.MeshUtility.Tri.FindDisjoint(ent as Mesh);
                        if (disjoint != null)
                        {
                            foreach (var m in disjoint)
                                newNodes.Add(graph.addPrimitive(m, null, names[i], roles[i],
                                    graph.GetDefaultProperty(roles[i]), true, false));
                        }
                    }
                    else
                    {
                        newNodes.Add(graph.addPrimitive(ent, null, names[i], roles[i],
                            graph.GetDefaultProperty(roles[i]), true, false));
                    }
                }
            }
            else
            {
                // These three lists stay parallel: each entity adds exactly one entry to each of
                // them, so index i links an entity to its name and role inside SlowImport.
                List<Entity> allSelectedEntities = new List<Entity>();
                List<string> allSelectedNames = new List<string>();
                List<string> allSelectedRoles = new List<string>();
                for (int i = 0; i < entitites.Count(); ++i)
                {
                    var ent = entitites[i];
                    if (ent is Mesh || ent is Solid)
                    {
                        // Meshes and solids are converted to a mesh and cleaned, but the cleaned
                        // copy replaces the entity only when cleaning changed the vertex or
                        // triangle count. Example: a solid whose mesh has 8 vertices and 12
                        // triangles and cleans to the same counts is passed on as the original
                        // solid.
                        var converted = Geometer.ConvertToMesh(ent);
                        if (converted != null)
                        {
                            var cleaned = EntityOperators.MeshUtility.CleanMesh(converted);
                            if (cleaned != null)
                            {
                                ent = converted.Vertices.Length == cleaned.Vertices.Length &&
                                      converted.Triangles.Length == cleaned.Triangles.Length
                                    ? ent
                                    : cleaned;
                            }
                        }

                        allSelectedEntities.Add(ent);
                        var name = names[i];
                        allSelectedNames.Add(name);
                        var role = roles[i];
                        allSelectedRoles.Add(role);
                    }
                    else
                    {
                        allSelectedEntities.Add(ent);
                        var name = names[i];
                        allSelectedNames.Add(name);
                        var role = roles[i];
                        allSelectedRoles.Add(role);
                    }
                }

                // Everything SlowImport needs travels in this one object, because the worker
                // callback receives only its DoWorkEventArgs.
                var long_args = new ImportSlowArguments
                {
                    entitites = allSelectedEntities.ToArray(), graph = graph, names = allSelectedNames.ToArray(),
                    roles = allSelectedRoles.ToArray(), proj = proj
                };
                //Batch all non-geometry modifying geometry into a single threat, leaving GUI-Notification ops on main thread
                proj.LongActionHandler.SetupLongAction("Importing geometry nodes", true, true, null);
                // The arguments are nested: SlowImport treats its own e.Argument as this
                // DoWorkEventArgs and takes both Argument and Result from it, so the
                // ImportSlowResult must be set before DoLongAction is called.
                var margs = new DoWorkEventArgs(long_args);
                margs.Result = new ImportSlowResult();
                proj.LongActionHandler.DoLongAction(SlowImport, margs);
                // The nodes are copied from the result object that SlowImport filled with the
                // nodes it created.
                foreach (var n in (margs.Result as ImportSlowResult).newNodes)
                {
                    newNodes.Add(n);
                }
            }

            log = "Imported " + entitites.Count().ToString() + " entitites.";
            return true;
        }

        /// <summary>
        /// Parses OFF-style mesh text. Blank lines and lines starting with '#' are skipped. The
        /// first line with three integer fields gives the vertex, face and edge counts; the next
        /// num_verts lines are vertices and the next num_faces lines are faces. Example: header "4
        /// 2 0" followed by four "x y z" lines and two "3 a b c" lines gives 4 points and 2
        /// triangles. Returns null only when file_path is null.
        /// </summary>
        public static Mesh ReadOff(string file_path)
        {
            Mesh new_mesh = null;
            if (file_path != null)
            {
                using (StreamReader myReader = new StreamReader(File.Open(file_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    char[] separators = { ' ', '\t', ',' };
                    var line = "";
                    var values = Array.Empty<string>();
                    int readState = 0;
                    int num_verts = 0;
                    int num_faces = 0;
                    int num_edges = 0;
                    int val1;

                    double x, y, z;
                    int a, b, c, d;
                    var tris = new List<devDept.Geometry.IndexTriangle>();
                    var pts = new List<devDept.Geometry.Point3D>();

                    do
                    {
                        line = myReader.ReadLine();
                        // At end of file ReadLine returns null; this check also catches that case,
                        // and continue then goes to the loop condition, which ends the loop.
                        if (string.IsNullOrWhiteSpace(line) || line[0] == '#') //skip comments
                        {
                            continue;
                        }

                        values = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        if (values == null)
                        {
                            continue;
                        }

                        switch (readState)
                        {
                            // A line such as the bare "OFF" keyword has one field, so the header
                            // state skips it and keeps waiting for the three counts.
                            case 0: //header
                                if (values.Length != 3)
                                {
                                    continue;
                                }

                                if (!int.TryParse(values[0], out num_verts))
                                {
                                    continue;
                                }

                                if (!int.TryParse(values[1], out num_faces))
                                {
                                    continue;
                                }

                                if (!int.TryParse(values[2], out num_edges))
                                {
                                    continue;
                                }

                                readState = 1;
                                break;
                            case 1: //vertices
                                if (values.Length == 3
                                    && double.TryParse(values[0], out x)
                                    && double.TryParse(values[1], out y)
                                    && double.TryParse(values[2], out z))
                                {
                                    pts.Add(new devDept.Geometry.Point3D(x, y, z));
                                }

                                // The count drops on every line in this state, whether it parsed
                                // or not, so the face section always begins num_verts non-comment
                                // lines after the header.
                                num_verts--;
                                if (num_verts > 0)
                                {
                                    continue;
                                }

                                readState = 2;
                                break;
                            case 2: //faces
                                val1 = 0;
                                // Only faces whose first field is 3 become triangles; any fields
                                // after the three indices are ignored, and faces with another
                                // vertex count are skipped but still counted.
                                if (values.Length >= 4
                                    && int.TryParse(values[0], out val1)
                                    && val1 == 3
                                    && int.TryParse(values[1], out a)
                                    && int.TryParse(values[2], out b)
                                    && int.TryParse(values[3], out c)
                                )
                                {
                                    tris.Add(new devDept.Geometry.IndexTriangle(a, b, c));
                                }

                                // After num_faces face lines readState becomes -1, which no case
                                // handles, so the rest of the file is read and ignored.
                                num_faces--;
                                if (num_faces <= 0)
                                {
                                    readState = -1;
                                }

                                break;
                        }
                    } while (line != null);

                    new_mesh = new Mesh(pts, tris);
                    new_mesh.FixNormals();
                    myReader.Close();
                }
            }

            return new_mesh;
        }

        /// <summary>
        /// Reads the same TIN format as importGeometry: three fields per line, and reading stops at
        /// the first line with no fields or at end of file. Here a line with another field count
        /// only stops reading early, and the points read so far are kept if their count is a
        /// multiple of three; otherwise the method returns null.
        /// </summary>
        private Mesh ReadTIN(string file_path)
        {
            StreamReader myReader = null;
            using (myReader = new StreamReader(File.Open(file_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var separators = new[] { ' ', '\t', ',' };
                var line = "";
                var values = Array.Empty<string>();
                var pts = new List<devDept.Geometry.Point3D>();
                do
                {
                    line = "";
                    values = new string[] { };
                    line = myReader.ReadLine();
                    if (line != null)
                    {
                        values = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    }

                    if (values.Count() == 3)
                    {
                        pts.Add(new devDept.Geometry.Point3D(Convert.ToDouble(values[0]), Convert.ToDouble(values[1]),
                            Convert.ToDouble(values[2])));
                    }
                    else if (values.Any())
                    {
                        break;
                    }
                } while (values.Any() && line != null);

                if (pts.Count % 3 != 0)
                {
                    return null;
                }
                else
                {
                    var tris = new List<devDept.Geometry.IndexTriangle>();
                    for (int i = 0; i < pts.Count(); i += 3)
                    {
                        tris.Add(new devDept.Geometry.IndexTriangle(i, i + 1, i + 2));
                    }

                    var newmesh = new Mesh(pts, tris);
                    newmesh.FixNormals();
                    return newmesh;
                }
            }
        }

        /// <summary>
        /// Reads the native binary geometry format into a list, trying the hierarchical layout
        /// first and the legacy layout (a leading double, then the elements) when beginLoad returns
        /// no root. err_msg receives the loader's message but is not passed on. A null element
        /// array makes ToList throw.
        /// </summary>
        private List<Entity> ReadROCFile(string file_path)
        {
            List<Entity> all_entities = new List<Entity>();
            var serial = new SerialHierarchicalDocumentWithMetadata();
            string err_msg = "";
            var root = serial.beginLoad(file_path, "ROCSCI_GEOM_OBJ_ROOT", out err_msg, FileMode.Open,
                FileAccess.Read, FileShare.Read);

            if (root == null)
            {
                //Try loading as a legacy object
                BinaryReader reader_io = null;
                using (reader_io = new BinaryReader(File.Open(file_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var fileVersion = reader_io.ReadDouble();
                    all_entities = new LegacyEyeshotBinReader(reader_io).LoadElements().ToList();
                }
            }
            else
            {
                serial.getVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION");
                try
                {
                    all_entities = new EyeshotBinReader(serial, root).LoadElements().ToList();
                }
                finally
                {
                    serial.endLoad(false);
                }
            }

            return all_entities;
        }

        private List<Entity> ReadShpFile(string file_path)
        {
            // Shapefile reading is handed entirely to the shapefile Reader, and its list becomes
            // the raw entities.
            return Reader.LoadEntities(file_path);
        }

        /// <summary>
        /// Reads a file like importGeometry but returns the entities instead of adding graph nodes.
        /// layers is the DXF/DWG reader's layer table, or a single "Default" layer otherwise.
        /// Curves, surfaces, solids, breps and meshes are kept, meshes cleaned and given by-entity
        /// colour, and Triangle and Quad entities are pooled into welded meshes. A .tin file that
        /// fails to parse returns null; an unknown extension returns an empty array.
        /// </summary>
        public Entity[] importControlGeometry(string filePath, out string log, out LayerKeyedCollection layers)
        {
            var status = true;
            log = "";
            layers = null;
            var allSelectedEntities = new List<Entity>();

            var fileExt = Path.GetExtension(filePath).ToLower();

            LORRAVIAReadFileAsync reader = null;
            // Holds what the reader produced, before it is sorted by type; allSelectedEntities is
            // the filtered output that is returned.
            Entity[] points = null;

            #region Implicit Point Cloud Cases

            if (fileExt == ".rsgeomobj")
            {
                var serial = new SerialHierarchicalDocumentWithMetadata();
                var root = serial.beginLoad(filePath, "ROCSCI_GEOM_OBJ_ROOT", out log, FileMode.Open,
                    FileAccess.Read, FileShare.Read);

                if (root == null)
                {
                    //Try loading as a legacy object
                    BinaryReader reader_io = null;
                    using (reader_io = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        var fileVersion = reader_io.ReadDouble();
                        points = new LegacyEyeshotBinReader(reader_io).LoadElements();
                        if (points == null)
                        {
                            status = false;
                            log = "Could not find geometry.";
                        }
                        else
                        {
                            allSelectedEntities = new List<Entity>();
                            log = "Read " + points.Length + " entities.";
                        }
                    }
                }
                else
                {
                    serial.getVersionMetadata("ROCSCI_GEOM_OBJ_FILE_VERSION");
                    points = new EyeshotBinReader(serial, root).LoadElements();
                    if (points == null)
                    {
                        status = false;
                        log = "Could not find geometry.";
                    }
                    else
                    {
                        allSelectedEntities = new List<Entity>();
                        log = "Read " + points.Length + " entities.";
                    }

                    serial.endLoad(false);
                }
            }
            else if (fileExt == ".obj")
            {
                reader = new LORRAVIAReadOBJ(filePath);
            }
            else if (fileExt == ".stl" || fileExt == ".stlbin")
            {
                reader = new LORRAVIAReadSTL(filePath);
            }
            else if (fileExt == ".step" || fileExt == ".stp" || fileExt == ".STEP")
            {
                reader = new LORRAVIAReadSTEP(filePath);
            }
            else if (fileExt == ".iges" || fileExt == ".igs")
            {
                reader = new LORRAVIAReadIGES(filePath);
            }
            else if (fileExt == ".dxf")
            {
                reader = new LORRAVIAReadAutodesk(filePath, null);
            }
            else if (fileExt == ".dwg")
            {
                reader = new LORRAVIAReadAutodesk(filePath, null);
            }
            else if (fileExt == ".dtm")
            {
                try
                {
                    var dtmreader = new DTMReader(filePath);
                    status = dtmreader.RetVal;
                    log = dtmreader.Log;
                    if (status)
                    {
                        var mlist = new List<Entity>();
                        foreach (var tsol in dtmreader.Trisolations)
                        {
                            List<devDept.Geometry.Point3D> pts;
                            List<devDept.Geometry.IndexTriangle> lookup;
                            int[] colorvalues;
                            EntityOperators.Filter.FilterOutUnusedVertices(tsol.ToList(), dtmreader.Coordinates,
                                out lookup, out pts, out colorvalues);
                            var nm = new Mesh(pts, lookup);
                            mlist.Add(nm);
                        }

                        points = mlist.ToArray();
                        allSelectedEntities = new List<Entity>();
                        log = "Successfully imported .dtm/.str file pair";
                    }
                }
                catch (Exception e)
                {
                    status = false;
                    points = null;
                    allSelectedEntities = null;
                    log = "Error reading DTM file.";
                }
            }
            else if (fileExt == ".tin")
            {
                StreamReader myReader = null;
                // Same TIN parsing as in importGeometry: three fields per line, every three points
                // form one triangle, and any line with another field count fails the whole read.
                using (myReader = new StreamReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var separators = new[] { ' ', '\t', ',' };
                    var line = "";
                    var values = Array.Empty<string>();
                    var pts = new List<devDept.Geometry.Point3D>();
                    do
                    {
                        line = "";
                        values = new string[] { };
                        line = myReader.ReadLine();
                        if (line != null)
                        {
                            values = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                        }

                        if (values.Count() == 3)
                        {
                            pts.Add(new devDept.Geometry.Point3D(Convert.ToDouble(values[0]),
                                Convert.ToDouble(values[1]),
                                Convert.ToDouble(values[2])));
                        }
                        else if (values.Any()) //Error code
                        {
                            status = false;
                            break;
                        }
                    } while (values.Any() && line != null);

                    if (!status || pts.Count % 3 != 0)
                    {
                        log =
                            "Error reading .tin file. Expecting text file; each line specifies (x,y,z); triplet lines form a triangle.";
                        return null;
                    }
                    else //expected file type
                    {
                        var tris = new List<devDept.Geometry.IndexTriangle>();
                        for (var i = 0; i < pts.Count(); i += 3)
                        {
                            tris.Add(new devDept.Geometry.IndexTriangle(i, i + 1, i + 2));
                        }

                        var newmesh = new Mesh(pts, tris);
                        newmesh.FixNormals();
                        points = new Entity[] { newmesh };
                        allSelectedEntities = new List<Entity>();
                        log = "Read tin mesh.";
                    }
                }
            }
            else if (fileExt == ".asc")
            {
                // Here an .asc file is read as a point cloud by GetASC_PointCloud, and each
                // element of the result becomes one entity; no translator fallback is tried.
                var results = ESRI_ASC_XYZ_Reader.GetASC_PointCloud(filePath);
                points = new Entity[results.Length];
                for(int i = 0; i < results.Length; ++i)
                {
                    points[i] = results[i];
                }

                allSelectedEntities = new List<Entity>();
                log = "ASCII file has been read.";
                status = false;
            }
            else if (fileExt == ".xyz")
            {
                status = false;
            }
            else if (fileExt == ".off")
            {
                // .off goes through ReadOff, and the mesh it returns is the only entity.
                var new_mesh = ReadOff(filePath);
                points = new Entity[] { new_mesh };
                allSelectedEntities = new List<Entity>();
                log = "Read tin mesh.";
            }
            else
            {
                status = false;
            }

            #endregion

            if (!status)
            {
                log = "Unknown file extension.";
            }

            if (reader != null)
            {
                reader.DoWork();
                log = reader.Log.ToString();
                if (reader.Entities == null)
                {
                    status = false;
                }
                else
                {
                    allSelectedEntities = new List<Entity>();
                    // MessageBox.Show is modal, so an STL read that yields no entities waits for
                    // the user to close the box before continuing.
                    if (fileExt == ".stl" && reader.Entities.Count() < 1)
                    {
                        MessageBox.Show("No entities were read.");
                    }

                    points = reader.Entities.ToArray();
                }
            }

            if (points != null)
            {
                // Only DXF and DWG files supply a layer table; that table comes from the Autodesk
                // reader.
                if (fileExt == ".dxf" || fileExt == ".dwg")
                {
                    var dwgdxfread = reader as LORRAVIAReadAutodesk;
                    layers = dwgdxfread.Layers;
                }

                // Every other format gets one layer named "Default", so the caller always receives
                // at least one layer once entities were read.
                if (layers == null)
                {
                    layers = new LayerKeyedCollection();
                    layers.Add(new Layer("Default"));
                }

                var entCount = 0;
                Dictionary<devDept.Geometry.Point3D, int> pointDictionary = null;
                List<devDept.Geometry.Point3D> pts = null;
                List<devDept.Geometry.IndexTriangle> tris = null;
                List<devDept.Geometry.Point3D> clean_pts = null;
                List<devDept.Geometry.IndexTriangle> clean_tris = null;
                Dictionary<string, List<devDept.Geometry.Point3D>> pointCloudKVPs =
                    new Dictionary<string, List<devDept.Geometry.Point3D>>();

                // Same type routing as in importGeometry, but entities are collected into
                // allSelectedEntities instead of becoming nodes, and breps have their own case.
                foreach (var ent in points)
                {
                    ent.MaterialName = null;
                    if (ent is BlockReference || ent is devDept.Eyeshot.Entities.Text)
                    {
                        continue;
                    }

                    if (ent is devDept.Eyeshot.Entities.Point eye_point)
                    {
                        string layer = eye_point.LayerName;
                        // DXF and DWG points are kept as single Point entities; points from other
                        // formats are grouped by layer name as in importGeometry.
                        if (fileExt == ".dxf" || fileExt == ".dwg")
                        {
                            allSelectedEntities.Add(eye_point);
                        }
                        else if (pointCloudKVPs.ContainsKey(layer))
                        {
                            pointCloudKVPs[layer].Add(eye_point.Vertices.First());
                        }
                        else
                        {
                            pointCloudKVPs.Add(
                                layer, new List<devDept.Geometry.Point3D>() { eye_point.Vertices.First() }
                            );
                        }

                        entCount++;
                    }
                    else if (ent is devDept.Eyeshot.Entities.ICurve)
                    {
                        allSelectedEntities.Add(ent);
                        entCount++;
                    }
                    else if (ent is Surface eye_surface)
                    {
                        allSelectedEntities.Add(eye_surface);
                        entCount++;
                    }
                    else if (ent is Solid eye_solid)
                    {
                        allSelectedEntities.Add(eye_solid);
                        entCount++;
                    }
                    else if (ent is Brep eye_brep)
                    {
                        allSelectedEntities.Add(eye_brep);
                        entCount++;
                    }
                    else if (ent is Mesh eye_mesh)
                    {
                        // The four-argument CleanMesh (from MeshUtility) reports through its
                        // return value whether it filled clean_pts and clean_tris; only then are
                        // the mesh's arrays replaced and regenerated.
                        if (CleanMesh(eye_mesh.Vertices, eye_mesh.Triangles, ref clean_pts, ref clean_tris))
                        {
                            eye_mesh.Vertices = clean_pts.ToArray();
                            eye_mesh.Triangles = clean_tris.ToArray();
                            eye_mesh.Regen(0);
                        }

                        // A by-layer colour is copied from the layer before the mesh switches to
                        // by-entity colour, so the mesh keeps the colour it showed on its layer.
                        if (eye_mesh.ColorMethod == colorMethodType.byLayer)
                        {
                            eye_mesh.Color = layers[eye_mesh.LayerName].Color;
                        }

                        eye_mesh.ColorMethod = colorMethodType.byEntity;

                        allSelectedEntities.Add(eye_mesh);
                        entCount++;
                    }
                    else if (ent is devDept.Eyeshot.Entities.Triangle trio)
                    {
                        // Same shared vertex pool as in importGeometry: one dictionary for the
                        // whole file, made on the first Triangle or Quad.
                        if (pointDictionary == null)
                        {
                            pointDictionary = new Dictionary<devDept.Geometry.Point3D, int>();
                            pts = new List<devDept.Geometry.Point3D>();
                            tris = new List<devDept.Geometry.IndexTriangle>();
                        }

                        devDept.Eyeshot.Entities.Triangle tri = ent as devDept.Eyeshot.Entities.Triangle;
                        var tris_index = new devDept.Geometry.IndexTriangle();
                        if (pointDictionary.ContainsKey(tri.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[tri.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(tri.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[tri.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(tri.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[tri.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(tri.Vertices[2]);
                        }

                        tris.Add(tris_index);
                        entCount++;
                    }
                    else if (ent is Quad quad)
                    {
                        if (pointDictionary == null)
                        {
                            pointDictionary = new Dictionary<devDept.Geometry.Point3D, int>();
                            pts = new List<devDept.Geometry.Point3D>();
                            tris = new List<devDept.Geometry.IndexTriangle>();
                        }

                        Quad qua = ent as Quad;
                        var tris_index = new devDept.Geometry.IndexTriangle();
                        if (pointDictionary.ContainsKey(qua.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[qua.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(qua.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[qua.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(qua.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[qua.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(qua.Vertices[2]);
                        }

                        tris.Add(tris_index);
                        // The second half uses corners 2, 3, 0, so the quad is split along its
                        // corner-0 to corner-2 diagonal.
                        var other_half = new devDept.Geometry.IndexTriangle();
                        other_half.V1 = tris_index.V3;
                        if (pointDictionary.ContainsKey(qua.Vertices[3]))
                        {
                            other_half.V2 = pointDictionary[qua.Vertices[3]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[3], pts.Count());
                            other_half.V2 = pts.Count();
                            pts.Add(qua.Vertices[3]);
                        }

                        other_half.V3 = tris_index.V1;
                        tris.Add(other_half);

                        entCount++;
                    }

                    ent.LineWeight = 1.0f;
                }

                // The pooled mesh is cleaned and split into disjoint pieces, and each piece is
                // added as its own entity; a null result from SplitDisjoint adds none.
                if (pointDictionary != null)
                {
                    Mesh new_mesh = new Mesh(pts, tris);
                    new_mesh.FixNormals();
                    List<devDept.Geometry.IndexTriangle> new_tris;
                    List<devDept.Geometry.Point3D> new_pts;
                    devDept.Geometry.Utility.CleanTriangles(new_mesh.Triangles, new_mesh.Vertices,
                        out new_tris, out new_pts);

                    new_mesh.Vertices = new_pts.ToArray();
                    new_mesh.Triangles = new_tris.ToArray();

                    new_mesh.Regen(0);

                    var new_meshes = new_mesh.SplitDisjoint();
                    if (new_meshes != null)
                    {
                        foreach (var m in new_meshes)
                        {
                            m.FixNormals();
                        }

                        foreach (var m in new_meshes)
                        {
                            allSelectedEntities.Add(m);
                        }
                    }
                }

                if (pointCloudKVPs.Any())
                {
                    foreach (var phrase in pointCloudKVPs.Values.ToList())
                    {
                        foreach (var point in phrase)
                        {
                            var cloud = new devDept.Eyeshot.Entities.Point(point);
                        }
                    }
                }
            }

            return allSelectedEntities.ToArray();
        }

        /// <summary>
        /// Reads filePath into raw entities and layers, dispatching on the lowercased extension.
        /// Each branch either fills entities directly or sets an Eyeshot translator that runs
        /// afterwards. Later steps then turn STEP block references and IGES planar surfaces into
        /// merged meshes, take DXF/DWG layers from the reader, and read .duf and .tif/.tiff files.
        /// The DTM, .asc, .xyz and PLY branches catch exceptions and leave entities empty.
        /// </summary>
        private void GetRawEntitiesLayers(string filePath, out List<Entity> entities, out LayerKeyedCollection layers)
        {
            layers = new LayerKeyedCollection();
            entities = new List<Entity>();

            LORRAVIAReadFileAsync reader = null;

            var fileExt = Path.GetExtension(filePath).ToLower();

            const string RSGEOMSHORT = ".rsgeomobj";
            const string SLIDERESSHORT = ".slide3dresobj";
            if (fileExt == RSGEOMSHORT)
            {
                entities = ReadROCFile(filePath);
            }
            else if (fileExt == SLIDERESSHORT)
            {
                var serial = new SerialHierarchicalDocumentWithMetadata();
                string errMsg = "";
                // Result files use the same hierarchical document format with their own root tag
                // and version key, and fall back to the legacy layout in the same way.
                var root = serial.beginLoad(filePath, "slide3dresobj", out errMsg, FileMode.Open,
                    FileAccess.Read, FileShare.Read);

                BinaryReader reader_io = null;

                if (root == null)
                {
                    //Try loading as a legacy object
                    using (reader_io = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        // The leading double is read only to move past it before the elements.
                        reader_io.ReadDouble(); //Version number
                        LegacyEyeshotBinReader legacyReader = new LegacyEyeshotBinReader(reader_io);
                        entities = legacyReader.LoadElements().ToList();
                    }
                }
                else
                {
                    serial.getVersionMetadata("SLIDE_RESULT_VERSION");
                    var binReader = new EyeshotBinReader(serial, root);
                    entities = binReader.LoadElements().ToList();
                    serial.endLoad(false);
                }
            }
            else if (fileExt == ".off")
            {
                Mesh new_mesh = ReadOff(filePath);
                if (new_mesh == null)
                {
                    return;
                }

                entities.Add(new_mesh);
            }
            else if (fileExt == ".tin")
            {
                Mesh new_mesh = ReadTIN(filePath);
                if (new_mesh == null)
                {
                    return;
                }

                entities.Add(new_mesh);
            }
            else if (fileExt == ".obj")
            {
                reader = new LORRAVIAReadOBJ(filePath);
            }
            else if (fileExt == ".stl" || fileExt == ".stlbin")
            {
                reader = new LORRAVIAReadSTL(filePath);
            }
            else if (fileExt == ".step" || fileExt == ".stp")
            {
                reader = new LORRAVIAReadSTEP(filePath);
            }
            else if (fileExt == ".iges" || fileExt == ".igs")
            {
                reader = new LORRAVIAReadIGES(filePath);
            }
            else if (fileExt == ".dxf" || fileExt == ".dwg")
            {
                reader = new LORRAVIAReadAutodesk(filePath, null);
            }
            else if (fileExt.TrimStart(new char[] { '.' }) == "shp")
            {
                entities = ReadShpFile(filePath);
            }
            else if (fileExt == ".dtm")
            {
                try
                {
                    var dtmreader = new DTMReader(filePath);
                    // A false RetVal adds no meshes, and no error message is kept here.
                    if (dtmreader.RetVal)
                    {
                        foreach (var tsol in dtmreader.Trisolations)
                        {
                            List<devDept.Geometry.Point3D> pts;
                            List<devDept.Geometry.IndexTriangle> lookup;
                            int[] colorvalues;
                            EntityOperators.Filter.FilterOutUnusedVertices(tsol.ToList(), dtmreader.Coordinates,
                                out lookup, out pts, out colorvalues);
                            var nm = new Mesh(pts, lookup);
                            entities.Add(nm);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception while reading the DTM discards every mesh already added, so a
                    // partly read DTM gives nothing.
                    entities.Clear();
                }
            }
            else if (fileExt == ".asc")
            {
                var converted = false;
                try
                {
                    var results = ESRI_ASC_XYZ_Reader.parseASC(filePath);
                    entities = new List<Entity>(1) { results.Item1 };
                    converted = true;
                }
                catch (Exception e)
                {
                    // ignored
                }

                if (!converted)
                {
                    reader = new LORRAVIAReadASC(filePath);
                }
            }
            else if (fileExt == ".xyz")
            {
                try
                {
                    // .xyz is read with the same parser as .asc; when it throws, entities stays
                    // empty and, unlike .asc, no translator is tried.
                    var results = ESRI_ASC_XYZ_Reader.parseASC(filePath);
                    entities = new List<Entity>(1) { results.Item1 };
                }
                catch (Exception e)
                {
                    // ignored
                }
            }
            else if (fileExt == ".las")
            {
                reader = new LORRAVIAReadLAS(filePath);
            }
            else if (fileExt == ".mdl")
            {
                reader = new LORRAVIAReadLusas(filePath);
            }
            else if (fileExt == ".ply")
            {
                try
                {
                    // PLYReader fills flat arrays: three doubles per vertex and three indices per
                    // face, which Deserialize turns into points and triangles. Example: 4 vertices
                    // and 2 faces need 12 doubles and 6 ints. A file with no faces produces no
                    // entity.
                    var plyreader = new PLYReader();
                    if (plyreader.read_ply(filePath))
                    {
                        var num_faces = plyreader.size_face_list;
                        if (num_faces > 0)
                        {
                            var point_array = new double[plyreader.size_vertex_list * 3];
                            var index_array = new int[num_faces * 3];

                            plyreader.get_vertex_list(point_array);
                            plyreader.get_face_list(index_array);
                            List<devDept.Geometry.Point3D> pts = point_array.Deserialize();
                            List<devDept.Geometry.IndexTriangle> tris = index_array.Deserialize();
                            Mesh new_msh = new Mesh(pts, tris);

                            entities.Add(new_msh);
                        }
                    }
                }
                catch (Exception e)
                {
                    // ignored
                }
            }

            // A translator whose Result is false returns at once, before the Default layer is
            // added, so layers stays empty and ImportGeometryOrCancel stops at its count check.
            if (reader != null)
            {
                reader.DoWork();
                if (!reader.Result)
                {
                    return;
                }

                entities = reader.Entities.ToList();
            }

            // Each STEP block reference is exploded with the reader's block table. Its surfaces
            // are meshed with a tolerance from Geometer and merged into the first mesh, which
            // takes the reference's layer and replaces the reference in place; a reference with no
            // surfaces is left in the list unchanged.
            if (fileExt == ".step" || fileExt == ".stp")
            {
                for (int i = 0; i < entities.Count; i++)
                {
                    var br = entities[i] as BlockReference;
                    if (br != null)
                    {
                        var r = reader as LORRAVIAReadSTEP;
                        if (r != null)
                        {
                            var list = br.Explode(r.Blocks);

                            List<Mesh> meshList = new List<Mesh>();
                            foreach (var ent in list)
                            {
                                var s = ent as Surface;
                                if (s != null)
                                {
                                    double tol = Geometer.getToleranceForRegen(s);
                                    meshList.Add(s.ConvertToMesh(tol, tol, Mesh.natureType.Smooth));
                                }
                            }

                            if (meshList.Count == 0)
                            {
                                continue;
                            }

                            var m = meshList[0];
                            // MergeWith gets true as its second argument only on the last merge.
                            // Example: with 3 meshes, mesh 1 is merged with false and mesh 2 with
                            // true; with a single mesh no merge runs.
                            for (int tm = 1; tm < meshList.Count; tm++)
                            {
                                if (tm != meshList.Count - 1)
                                {
                                    m.MergeWith(meshList[tm], false, true);
                                }
                                else
                                {
                                    m.MergeWith(meshList[tm], true, true);
                                }
                            }

                            m.LayerName = br.LayerName;

                            entities[i] = m;
                        }
                    }
                }
            }

            if (fileExt == ".iges" || fileExt == ".igs")
            {
                // IGES planar surfaces are meshed and merged into one mesh. When there is one, all
                // other entities are then dropped, and the mesh takes the first entity's layer.
                var planes = new List<Mesh>();
                for (int i = 0; i < entities.Count; i++)
                {
                    var ps = entities[i] as PlanarSurface;
                    if (ps != null)
                    {
                        var dumbPath = new LinearPath(Array.Empty<devDept.Geometry.Point3D>());
                        double tol = Geometer.getToleranceForRegen(ps);
                        planes.Add(ps.ConvertToMesh(tol, tol, Mesh.natureType.Smooth));
                    }
                }

                if (planes.Count > 0)
                {
                    var nMesh = planes[0];
                    for (int k = 1; k < planes.Count; k++)
                    {
                        if (k != planes.Count - 1)
                        {
                            nMesh.MergeWith(planes[k], false, true);
                        }
                        else
                        {
                            nMesh.MergeWith(planes[k], true, true);
                        }
                    }

                    nMesh.LayerName = entities[0].LayerName;
                    entities.Clear();
                    entities.Add(nMesh);
                }
            }

            if (fileExt == ".dxf" || fileExt == ".dwg")
            {
                var dwgdxfread = reader as LORRAVIAReadAutodesk;
                // For DXF and DWG the reader's layer table replaces the empty collection created
                // at the start.
                layers = dwgdxfread.Layers;
            }

            if (fileExt == ".duf")
            {
                // .duf entities replace whatever the earlier steps produced, and the wrapper is
                // disposed once LoadEntities returns.
                using (DufWrapper dufiohandler = new DufWrapper(filePath, new OutputDestination()))
                {
                    entities = dufiohandler.LoadEntities();
                }
            }

            if (fileExt == ".tif" || fileExt == ".tiff")
            {
                // The TIFF reader appends its mesh to the existing list, which is why entities is
                // passed by ref.
                ReadGeoTIFFData(filePath, ref entities);
            }

            // When no layers were read, a single "Default" layer is added, so formats that reach
            // this point pass ImportGeometryOrCancel's layer-count check.
            if (layers == null || layers.Count == 0)
            {
                layers.Add(new Layer("Default"));
            }
        }

        /// <summary>
        /// Turns the first frame of a 32-bit float greyscale TIFF into a height mesh: pixel column
        /// becomes x, the row flipped from the top becomes y, and the float value becomes z. Frames
        /// in any other pixel format add nothing. Large images are thinned to roughly 250,000
        /// vertices by keeping every step-th row and column, and each 2×2 block of kept pixels that
        /// are all valid becomes two triangles.
        /// </summary>
        private void ReadGeoTIFFData(string filePath, ref List<Entity> entities)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var decode = new TiffBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.Default);

                var frame = decode.Frames[0];
                if (frame.CanFreeze)
                {
                    frame.Freeze();
                }

                int columns = frame.PixelWidth;
                int rows = frame.PixelHeight;
                var pformat = frame.Format;
                if (pformat != System.Windows.Media.PixelFormats.Gray32Float)
                {
                    return;
                }

                const int bytesPerFloat = 4;
                const int bitsPerByte = 8;
                const int intRoundCheck = 7;

                // The stride rounds bits up to whole bytes: 10 columns at 32 bits per pixel give
                // (320 + 7) / 8 = 40 bytes per row.
                int rowBytes = (columns * pformat.BitsPerPixel + intRoundCheck) / bitsPerByte;
                var pixels = new byte[rowBytes * rows];

                frame.CopyPixels(pixels, rowBytes, 0);

                var pixelToVertex = new Dictionary<(int, int), int>();
                var vertices = new List<devDept.Geometry.Point3D>(250_000);
                int vertexCount = 0;

                var validPixels = new List<ValidPixel>(columns * rows);

                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        // Each pixel's float starts at its row's stride offset plus 4 bytes per
                        // column, and BitConverter reads it in the machine's byte order.
                        int offset = r * rowBytes + c * bytesPerFloat;
                        float elevation = BitConverter.ToSingle(pixels, offset);
                        // Values at or below -9000 are left out; the cells that touch them then
                        // lack a corner and get no triangles.
                        if (elevation <= -9000)
                        {
                            continue;
                        }

                        validPixels.Add(new ValidPixel()
                        {
                            Row = r,
                            Col = c,
                            Elevation = elevation
                        });
                    }
                }

                int maxVerticesPerLayer = 250_000;
                int step = 1;

                // step is the smallest whole number whose square covers the needed reduction:
                // 1,000,000 valid pixels give ceil(sqrt(4)) = 2, keeping every second row and
                // column for about 250,000 vertices; 1,100,000 give ceil(sqrt(4.4)) = 3.
                if (validPixels.Count > maxVerticesPerLayer)
                {
                    step = (int)Math.Ceiling(
                        Math.Sqrt((double)validPixels.Count / maxVerticesPerLayer)
                    );
                }

                // With no valid pixels at all, Min throws InvalidOperationException.
                int minRow = validPixels.Min(p => p.Row);
                int minCol = validPixels.Min(p => p.Col);

                foreach (var vp in validPixels)
                {
                    // Sampling is anchored at the first valid row and column: with step 2 and
                    // minRow 3, rows 3, 5, 7 and so on are kept.
                    if ((vp.Row - minRow) % step != 0 || (vp.Col - minCol) % step != 0)
                    {
                        continue;
                    }

                    (int, int) key = (vp.Row, vp.Col);
                    pixelToVertex[key] = vertexCount;
                    // The y value flips rows so that the top image row gets the largest y: with
                    // 100 rows, row 0 becomes y = 99 and row 99 becomes y = 0.
                    vertices.Add(new devDept.Geometry.Point3D(vp.Col, rows - 1 - vp.Row, vp.Elevation));
                    vertexCount++;
                }


                var triangles = new List<devDept.Geometry.IndexTriangle>(
                    ((columns / step) * (rows / step))
                );

                // This loop starts at minRow and minCol, like the vertex selection above, so the
                // corner lookups here land on the vertices chosen above.
                for (int r = minRow; r < rows; r += step)
                {
                    for (int c = minCol; c < columns; c += step)
                    {
                        (int, int) pixelA = (r, c);
                        (int, int) pixelB = (r, c + step);
                        (int, int) pixelC = (r + step, c);
                        (int, int) pixelD = (r + step, c + step);

                        // A cell needs all four corners among the kept pixels. Cells at the right
                        // or bottom edge reach one step past the image, find no vertex there, and
                        // are skipped.
                        if (!(pixelToVertex.ContainsKey(pixelA) && pixelToVertex.ContainsKey(pixelB) &&
                              pixelToVertex.ContainsKey(pixelC) && pixelToVertex.ContainsKey(pixelD)))
                        {
                            continue;
                        }

                        var idxA = pixelToVertex[pixelA];
                        var idxB = pixelToVertex[pixelB];
                        var idxC = pixelToVertex[pixelC];
                        var idxD = pixelToVertex[pixelD];

                        // The cell A(r,c), B(r,c+step), C(r+step,c), D(r+step,c+step) is split
                        // along its B–C diagonal into (A,C,B) and (B,C,D).
                        triangles.Add(new devDept.Geometry.IndexTriangle(idxA, idxC, idxB));
                        triangles.Add(new devDept.Geometry.IndexTriangle(idxB, idxC, idxD));
                    }
                }

                var tinMesh = new Mesh(vertices, triangles);
                tinMesh.FixNormals();

                entities.Add(tinMesh);
            }
        }

        /// <summary>
        /// Keeps curves, surfaces, meshes, solids, breps, points and point clouds that report as valid.
        /// When asked to, it also groups loose points into per-layer point clouds.
        /// </summary>
        private List<Entity> GetImportableEntities(List<Entity> raw_entities)
        {
            List<Entity> final_entities = new List<Entity>();
            Dictionary<string, List<devDept.Geometry.Point3D>> pointCloudKVPs =
                new Dictionary<string, List<devDept.Geometry.Point3D>>();
            bool ask_for_point_clouds = false;
            // The question is asked only when there are more than 100 Point entities; with 100 or
            // fewer, valid points are always kept as single Point entities.
            if (raw_entities.Count(x => x is devDept.Eyeshot.Entities.Point) > 100)
            {
                ask_for_point_clouds = (MessageBox.Show(
                                            "A large number of individual point entities have been detected in this import. This can degrade application performance. Would you like to collapse individual points into point cloud entites?",
                                            "Collapse Points", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
            }

            foreach (var e in raw_entities)
            {
                // Loose Point entities pass this test too.
                // Triangle and Quad entities are left out here and are rebuilt as meshes later
                // from raw_entities.
                if (e is ICurve || e is Surface || e is Mesh || e is Solid || e is Brep || e is PointCloud ||
                    e is FastPointCloud || e is devDept.Eyeshot.Entities.Point)
                {
                    // Entities that fail IsValid are dropped here, loose points included.
                    if (e.IsValid())
                    {
                        if (ask_for_point_clouds)
                        {
                            var eP = e as devDept.Eyeshot.Entities.Point;
                            if (eP != null)
                            {
                                // Grouping goes by layer name, and only each point's first vertex
                                // is kept.
                                if (pointCloudKVPs.TryGetValue(e.LayerName, out var val))
                                {
                                    val.Add(eP.Vertices[0]);
                                }
                                else
                                {
                                    pointCloudKVPs.Add(e.LayerName,
                                        new List<devDept.Geometry.Point3D>() { eP.Vertices[0] });
                                }

                                continue;
                            }
                        }

                        var fPc = e as FastPointCloud;
                        if (fPc != null)
                        {
                            // FastPointCloud entities are replaced by an equivalent PointCloud
                            // built by getPointCloudFromFastPointCloud.
                            var nPc = getPointCloudFromFastPointCloud(fPc);
                            final_entities.Add(nPc);
                            continue;
                        }

                        var m = e as Mesh;
                        if (m != null)
                        {
                            var cleanM = m;
                            try
                            {
                                // The one-argument CleanMesh returns a cleaned mesh; if it throws,
                                // the original mesh is kept.
                                cleanM = CleanMesh(m);
                            }
                            catch (Exception)
                            {
                                // ignored
                            }

                            final_entities.Add(cleanM);
                            continue;
                        }

                        final_entities.Add(e);
                    }
                }
            }

            if (ask_for_point_clouds)
            {
                foreach (var kvp in pointCloudKVPs)
                {
                    // One PointCloud is made per layer from the collected points, and it carries
                    // that layer's name.
                    var cloud = new PointCloud(kvp.Value.Select(v => new devDept.Geometry.Point3D(v.X, v.Y, v.Z))
                        .ToArray());
                    cloud.LayerName = kvp.Key;
                    final_entities.Add(cloud);
                }
            }

            return final_entities;
        }

        /// <summary>
        /// PointArray holds flat x, y, z triples, so 9 values give 3 points; a length not divisible
        /// by 3 drops the trailing values, and a null array gives an empty cloud. Layer, colour,
        /// colour method and entity data are copied across.
        /// </summary>
        private PointCloud getPointCloudFromFastPointCloud(FastPointCloud fpc)
        {
            PointCloud new_ent;
            int num_points = fpc.PointArray == null ? 0 : fpc.PointArray.Length / 3;

            new_ent = new PointCloud(num_points, fpc.LineWeight, fpc.Nature);
            if (fpc.PointArray != null)
            {
                new_ent.Vertices = new devDept.Geometry.Point3D[num_points];
                for (int i = 0; i < num_points; ++i)
                {
                    new_ent.Vertices[i] = new devDept.Geometry.Point3D(
                        fpc.PointArray[3 * i],
                        fpc.PointArray[3 * i + 1],
                        fpc.PointArray[3 * i + 2]
                    );
                }
            }

            new_ent.LayerName = fpc.LayerName;
            new_ent.Color = fpc.Color;
            new_ent.ColorMethod = fpc.ColorMethod;
            new_ent.EntityData = fpc.EntityData;

            return new_ent;
        }

        /// <summary>
        /// Sets every entity's appearance explicitly: a by-layer colour is first copied from the
        /// layer with the entity's layer name, then colour and line type switch to by-entity and
        /// line weight becomes 1.
        /// </summary>
        private void SetupColors(List<Entity> entities, LayerKeyedCollection layers)
        {
            foreach (var e in entities)
            {
                if (e.ColorMethod == colorMethodType.byLayer)
                {
                    e.Color = layers[e.LayerName].Color;
                }

                e.ColorMethod = colorMethodType.byEntity;
                e.LineWeight = 1.0f;
                e.LineTypeMethod = colorMethodType.byEntity;
            }
        }

        /// <summary>
        /// Cleans each mesh in place with the four-argument CleanMesh, replacing vertices and
        /// triangles and regenerating only when it reports success. The same two list variables are
        /// passed to every call.
        /// </summary>
        private void RunCleaning(List<Entity> entities)
        {
            List<devDept.Geometry.Point3D> new_pts = null;
            List<devDept.Geometry.IndexTriangle> new_tris = null;
            foreach (var e in entities)
            {
                if (e is Mesh)
                {
                    Mesh eM = e as Mesh;

                    if (CleanMesh(eM.Vertices, eM.Triangles, ref new_pts, ref new_tris))
                    {
                        eM.Vertices = new_pts.ToArray();
                        eM.Triangles = new_tris.ToArray();
                        eM.Regen(0);
                    }
                }
            }
        }

        /// <summary>
        /// For each layer, pools that layer's Triangle and Quad entities from raw_entities into one
        /// mesh with shared vertices and appends it to entities under the layer's name. Triangles
        /// whose corners weld to fewer than three distinct vertices are dropped, and layers with no
        /// triangles add nothing. An entity whose layer is not in raw_layers is never picked up.
        /// </summary>
        private void BuildMeshEntsFromTriangles(List<Entity> raw_entities, LayerKeyedCollection raw_layers,
            List<Entity> entities)
        {
            for (int l = 0; l < raw_layers.Count; l++)
            {
                // The pool is rebuilt for each layer, so equal corners on different layers are not
                // welded together.
                Dictionary<devDept.Geometry.Point3D, int> pointDictionary =
                    new Dictionary<devDept.Geometry.Point3D, int>();
                List<devDept.Geometry.Point3D> pts = new List<devDept.Geometry.Point3D>();
                List<devDept.Geometry.IndexTriangle> tris = new List<devDept.Geometry.IndexTriangle>();

                #region byTriangle
                foreach (var ent in raw_entities)
                {
                    if (ent.LayerName != raw_layers[l].Name)
                    {
                        continue;
                    }

                    if (ent is devDept.Eyeshot.Entities.Triangle)
                    {
                        devDept.Eyeshot.Entities.Triangle tri = ent as devDept.Eyeshot.Entities.Triangle;
                        var tris_index = new devDept.Geometry.IndexTriangle();

                        if (pointDictionary.ContainsKey(tri.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[tri.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(tri.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[tri.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(tri.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(tri.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[tri.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(tri.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(tri.Vertices[2]);
                        }

                        // Example: corners (0,0,0), (1,0,0), (0,0,0) map to indices 0, 1, 0, so
                        // the triangle is dropped, although the new point it added stays in pts.
                        if (tris_index.V1 != tris_index.V2 && tris_index.V2 != tris_index.V3 &&
                            tris_index.V3 != tris_index.V1)
                        {
                            tris.Add(tris_index);
                        }
                    }
                    else if (ent is Quad)
                    {
                        Quad qua = ent as Quad;
                        var tris_index = new devDept.Geometry.IndexTriangle();

                        if (pointDictionary.ContainsKey(qua.Vertices[0]))
                        {
                            tris_index.V1 = pointDictionary[qua.Vertices[0]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[0], pts.Count());
                            tris_index.V1 = pts.Count();
                            pts.Add(qua.Vertices[0]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[1]))
                        {
                            tris_index.V2 = pointDictionary[qua.Vertices[1]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[1], pts.Count());
                            tris_index.V2 = pts.Count();
                            pts.Add(qua.Vertices[1]);
                        }

                        if (pointDictionary.ContainsKey(qua.Vertices[2]))
                        {
                            tris_index.V3 = pointDictionary[qua.Vertices[2]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[2], pts.Count());
                            tris_index.V3 = pts.Count();
                            pts.Add(qua.Vertices[2]);
                        }

                        if (tris_index.V1 != tris_index.V2 && tris_index.V2 != tris_index.V3 &&
                            tris_index.V3 != tris_index.V1)
                        {
                            tris.Add(tris_index);
                        }

                        // The second half uses corners 2, 3, 0 and is checked for repeated
                        // vertices on its own, so one half of a quad can be kept while the other
                        // is dropped.
                        var other_half = new devDept.Geometry.IndexTriangle();
                        other_half.V1 = tris_index.V3;
                        if (pointDictionary.ContainsKey(qua.Vertices[3]))
                        {
                            other_half.V2 = pointDictionary[qua.Vertices[3]];
                        }
                        else
                        {
                            pointDictionary.Add(qua.Vertices[3], pts.Count());
                            other_half.V2 = pts.Count();
                            pts.Add(qua.Vertices[3]);
                        }

                        other_half.V3 = tris_index.V1;

                        if (other_half.V1 != other_half.V2 && other_half.V2 != other_half.V3 &&
                            other_half.V3 != other_half.V1)
                        {
                            tris.Add(other_half);
                        }
                    }
                }

                if (tris.Count > 0 && pts.Count > 0)
                {
                    Mesh eMsh = new Mesh(pts, tris);
                    eMsh.LayerName = raw_layers[l].Name;
                    entities.Add(eMsh);
                }
                #endregion
            }
        }

        /// <summary>
        /// One valid pixel of the TIFF grid: its row and column in the image and its float value.
        /// </summary>
        private struct ValidPixel
        {
            public int Row;
            public int Col;
            public float Elevation;
        }

        /// <summary>
        /// Runs the full read pipeline for one file and checks bw for cancellation between the
        /// stages. GetImportableEntities filters and cleans raw_entities, SetupColors then uses the
        /// raw layers, and BuildMeshEntsFromTriangles reads raw_entities again because the filter
        /// left Triangle and Quad out. A file with no entities or no layers returns empty
        /// collections.
        /// </summary>
        public void ImportGeometryOrCancel(string filePath, RFCBackgroundWorker bw, out List<Entity> entities,
            out LayerKeyedCollection layers)
        {
            List<Entity> raw_entities = new List<Entity>();
            LayerKeyedCollection raw_layers = new LayerKeyedCollection();
            entities = new List<Entity>();
            layers = new LayerKeyedCollection();
            GetRawEntitiesLayers(filePath, out raw_entities, out raw_layers);
            if (raw_entities.Count == 0 || raw_layers.Count == 0)
            {
                return;
            }

            if (bw.CancellationPending)
            {
                return;
            }

            entities = GetImportableEntities(raw_entities);
            layers = raw_layers;

            if (bw.CancellationPending)
            {
                return;
            }

            SetupColors(entities, layers);
            // Meshes built from triangles are appended after SetupColors, so they keep their
            // default colour settings.
            BuildMeshEntsFromTriangles(raw_entities, raw_layers, entities);
            if (bw.CancellationPending)
            {
                return;
            }
        }

        /// <summary>
        /// Worker callback run by SlowReader. Its e.Argument is itself a DoWorkEventArgs whose
        /// Argument holds the path and whose Result is the shared result object; that object is
        /// filled in place, and e.Result is never set. On cancellation error_code becomes -1 and
        /// nothing is added.
        /// </summary>
        public void SlowFileReader(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker worker = sender as RFCBackgroundWorker;
            SlowFileReaderArguments args = ((e.Argument as DoWorkEventArgs).Argument) as SlowFileReaderArguments;
            SlowFileReaderResult result = ((e.Argument as DoWorkEventArgs).Result) as SlowFileReaderResult;

            // When sender is not an RFCBackgroundWorker, the method returns with the result object
            // untouched.
            if (worker == null)
            {
                return;
            }

            string path = args.file_name;

            LayerKeyedCollection layers = new LayerKeyedCollection();
            List<Entity> entities = new List<Entity>();
            ImportGeometryOrCancel(path, worker, out entities, out layers);
            if (worker.CancellationPending)
            {
                result.error_code = -1;
                entities.Clear();
                layers.Clear();
                return;
            }

            result.new_layers.AddRange(layers);
            result.new_ents.AddRange(entities);
        }

        /// <summary>
        /// Worker callback started by importWindowGeometry. It calls BeginTotalSuppression through
        /// ExecOnGUI, then turns each mesh and surface into a mesh, marks LinearPaths with
        /// PolylineParameters, and adds each node through ExecOnGUI, reporting progress after each
        /// entity. EndTotalSuppression runs once the loop ends or is cancelled.
        /// </summary>
        private static void SlowImport(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker worker = sender as RFCBackgroundWorker;
            ImportSlowArguments args = ((e.Argument as DoWorkEventArgs).Argument) as ImportSlowArguments;
            ImportSlowResult result = ((e.Argument as DoWorkEventArgs).Result) as ImportSlowResult;

            List<PrimitiveGeomNode> created = new List<PrimitiveGeomNode>();

            if (worker != null)
            {
                int total = args.entitites.Count();
                args.proj.LongActionHandler.ExecOnGUI(new Action(() => { args.graph.BeginTotalSuppression(); }));
                for (int i = 0; i < args.entitites.Count(); ++i)
                {
                    var ent = args.entitites[i];
                    Entity eNew = null;
                    PrimitiveParameters param = null;
                    try
                    {
                        #region Enforce Canonical Conversions

                        // Meshes also go through ConvertToMesh, so every mesh and surface reaches
                        // addPrimitive in the form that Geometer returns.
                        if (ent is Mesh)
                        {
                            System.Diagnostics.Debug.WriteLine("convert Mesh " + i.ToString() + " to Mesh\n");
                            eNew = Geometer.ConvertToMesh(ent);
                        }
                        else if (ent is Surface)
                        {
                            System.Diagnostics.Debug.WriteLine("convert Surface " + i.ToString() + " to Mesh\n");
                            eNew = Geometer.ConvertToMesh(ent);
                        }
                        else if (ent is LinearPath)
                        {
                            System.Diagnostics.Debug.WriteLine("create Polyline " + i.ToString() + "\n");
                            eNew = ent;
                            param = new LORRAVIA.PolylineParameters();
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("use Entity " + i.ToString() + " as is\n");
                            eNew = ent;
                        }

                        #endregion

                        if (eNew != null)
                        {
                            args.proj.LongActionHandler.ExecOnGUI(new Action(() =>
                            {
                                var node = args.graph.addPrimitive(eNew, null, args.names[i], args.roles[i],
                                    args.graph.GetDefaultProperty(args.roles[i]), true, false, param);
                                if (node != null)
                                {
                                    created.Add(node);
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }

                    // Progress is the share of entities handled so far: with total 4, the first
                    // pass reports 25 and the last reports 100.
                    int progressPercentage = (int)(((100.0 / total) * (i + 1)));
                    worker.ReportProgress(progressPercentage);

                    // Cancellation is checked after each entity, so the current entity is always
                    // finished before the loop stops.
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                }

                args.proj.LongActionHandler.ExecOnGUI(new Action(() => { args.graph.EndTotalSuppression(); }));
            }

            result.newNodes.AddRange(created);
        }

        /// <summary>
        /// Synchronous entry point. It builds a Project with a progress window handler, runs
        /// SlowFileReader through that project's long action handler, and copies out the result.
        /// error_code comes from the result object, which SlowFileReader sets to -1 on
        /// cancellation.
        /// </summary>
        public void SlowReader(string filePath, out int error_code, out List<Entity> entities,
            out LayerKeyedCollection layers)
        {
            layers = new LayerKeyedCollection();
            entities = new List<Entity>();
            SlowFileReaderArguments imp_args = new SlowFileReaderArguments(filePath);
            var progressHandler = new LORRAVIAProgressWindowHandler();
            Project proj = new Project("", false, progressHandler, "");
            proj.LongActionHandler.SetupLongAction("Reading geometry", false, true, null);
            var margs = new DoWorkEventArgs(imp_args);
            margs.Result = new SlowFileReaderResult();
            // SlowFileReader runs on a new GeometryImporter instance, so no state from this
            // instance is shared with the read.
            var g = new GeometryImporter();
            proj.LongActionHandler.DoLongAction(g.SlowFileReader, margs);

            var result = margs.Result as SlowFileReaderResult;
            error_code = result.error_code;
            // With no entities read, entities and layers stay the empty collections created at the
            // top, even when layers were read.
            if (result.new_ents == null || result.new_ents.Count == 0)
            {
                return;
            }

            layers = result.new_layers;
            entities = result.new_ents;
        }
    }
}
