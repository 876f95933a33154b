/*
 * Writes the focus-search, anisotropic, tension-crack and weak-layer sections of a text compute
 * file through the shared writer fw. Each method writes nothing when it has no items; otherwise it
 * writes a heading, then one block per item, then a blank line. Triangulated geometry is written
 * as triangles whose vertices are 1-based positions in the shared pts_idx table. Each lookup key
 * is a mesh vertex plus the project's global offset, so pts_idx must already hold every such
 * offset vertex before these methods run, or they throw. Plane, curve and point focus geometry is
 * written as coordinates instead, after the global offset is applied to the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using Slide3BlockModel;
using LinqDict = System.Collections.Generic.Dictionary<string, object>;
using System.Windows;
using RFCCollections;
using System.Windows.Interop;

namespace Slide3
{
    public partial class Slide3DComputeFileWriter
    {
        /// <summary>
        /// Writes one block per focus-search leaf of the model graph: a type line, then geometry
        /// whose form depends on the settings' geometry type.
        /// </summary>
        void write_focus_search()
        {
            var project = this.project;
            var firstStage = project.Stages.First();
            // Only leaves whose Role equals the focus-search role are taken; the order of this
            // list is the order of the blocks in the file.
            var flistFS = project.SlideModelGraph.getModelLeaves().Where(n => n.Role == SlideModelGraph.FOCUSSEARCH_ROLE).ToList();

            // With no focus-search leaves, not even the section heading is written.
            if (flistFS.Count == 0) return;

            fw.WriteLine();
            fw.WriteLine("focus search:");
            foreach (var item in flistFS)
            {
                // A leaf with the focus-search role that is not a FocusSearchGeometryNode produces
                // no output at all.
                if (item is FocusSearchGeometryNode node)
                {
                    var fd = node.settings;
                    fw.WriteLine("\ttype: " + fd.geometry_type.GetEnumFileLabel());

                    // The type line is already written, so an entity of the wrong kind for its
                    // geometry type leaves a block holding only that line.
                    switch (fd.geometry_type)
                    {
                        // VOLUME and SURFACE write exactly the same triangle listing; only the
                        // type line above tells them apart.
                        case FocusSearchSettings.GeometryType.VOLUME:
                            if (node.CleanEntity is Mesh || node.CleanEntity is Solid)
                            {
                                // A Solid is triangulated here; a Mesh is used as its triangles.
                                Mesh mesh = Geometer.ConvertToMesh(node.CleanEntity);
                                fw.WriteLine("\tnumtriangles: " + mesh.Triangles.Count().ToString());
                                for (int tri_idx = 0; tri_idx < mesh.Triangles.Count(); tri_idx++)
                                {
                                    var tri = mesh.Triangles[tri_idx];
                                    // The offset is added per vertex so the point matches a
                                    // pts_idx key, which was built from offset coordinates; the
                                    // lookup needs an exact Point3D match.
                                    var pt1 = mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                                    var pt2 = mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                                    var pt3 = mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                                    // A single missing vertex aborts the whole write with an
                                    // exception, after earlier lines have already gone to fw.
                                    if (!(pts_idx.ContainsKey(pt1) && pts_idx.ContainsKey(pt2) && pts_idx.ContainsKey(pt3))) throw new Exception("Error writing geometry.");
                                    // Triangle and vertex numbers are 1-based: triangle 0 whose
                                    // vertices sit at pts_idx 4, 7 and 9 is written as "1
                                    // vertices: [5,8,10]".
                                    fw.WriteLine("\t\t" + (tri_idx + 1).ToString() + "  " + "vertices: [" + (pts_idx[pt1] + 1).ToString() + "," + (pts_idx[pt2] + 1).ToString() + "," + (pts_idx[pt3] + 1).ToString() + "]");
                                }
                            }
                            break;
                        case FocusSearchSettings.GeometryType.SURFACE:
                            if (node.CleanEntity is Mesh || node.CleanEntity is Solid)
                            {
                                Mesh mesh = Geometer.ConvertToMesh(node.CleanEntity);
                                fw.WriteLine("\tnumtriangles: " + mesh.Triangles.Count().ToString());
                                for (int tri_idx = 0; tri_idx < mesh.Triangles.Count(); tri_idx++)
                                {
                                    IndexTriangle tri = mesh.Triangles[tri_idx];
                                    var pt1 = mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                                    var pt2 = mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                                    var pt3 = mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                                    if (!(pts_idx.ContainsKey(pt1) && pts_idx.ContainsKey(pt2) && pts_idx.ContainsKey(pt3))) throw new Exception("Error writing geometry.");
                                    fw.WriteLine("\t\t" + (tri_idx + 1).ToString() + "  " + "vertices: [" + (pts_idx[pt1] + 1).ToString() + "," + (pts_idx[pt2] + 1).ToString() + "," + (pts_idx[pt3] + 1).ToString() + "]");
                                }
                            }
                            break;
                        case FocusSearchSettings.GeometryType.PLANE:
                            if (node.CleanEntity is Mesh || node.CleanEntity is Solid)
                            {
                                // Here the offset is applied to the entity before meshing, because
                                // the plane is written as raw coordinates rather than as pts_idx
                                // references.
                                Mesh mesh = Geometer.ConvertToMesh(node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true));
                                Vector3D n = new Vector3D();
                                Plane pln = EntityOperators.Custom.GetPlane(mesh);
                                // The normal is taken from the X, Y and Z coefficients of the
                                // plane equation. When GetPlane returns null, both the point and
                                // the normal are written as zeros.
                                if (pln != null) { n.X = pln.Equation.X; n.Y = pln.Equation.Y; n.Z = pln.Equation.Z; }
                                Point3D o = pln != null ? pln.Origin : new Point3D();
                                fw.WriteLine("\tPoint: " + o.X + ", " + o.Y + ", " + o.Z);
                                fw.WriteLine("\tNormal: " + n.X + ", " + n.Y + ", " + n.Z);
                                // The tangent flag is written as 1 or 0, not as true or false.
                                fw.WriteLine("\tIsTangent: " + (fd.IsTangent ? 1 : 0));
                            }
                            break;
                        case FocusSearchSettings.GeometryType.CURVE:
                            // Only the first and last points of the path are written; intermediate
                            // points are dropped.
                            if (node.CleanEntity is MultiLinearPath)
                            {
                                var curve = node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true) as MultiLinearPath;
                                fw.WriteLine("\tPoint1: " + curve.Points[0]);
                                fw.WriteLine("\tPoint2: " + curve.Points[curve.Points.Count - 1]);
                            }
                            else if (node.CleanEntity is LinearPath)
                            {
                                // For a LinearPath the endpoints come from StartPoint and EndPoint
                                // after the global offset has been applied.
                                var curve = node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true) as LinearPath;
                                fw.WriteLine("\tPoint1: " + curve.StartPoint);
                                fw.WriteLine("\tPoint2: " + curve.EndPoint);
                            }
                            break;
                        case FocusSearchSettings.GeometryType.POINT:
                            if (node.CleanEntity is FastPointCloud)
                            {
                                var fpt = node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true) as FastPointCloud;
                                // The cloud must have at least three entries in PointArray;
                                // otherwise the block keeps only its type line.
                                if (fpt != null && fpt.PointArray != null && fpt.PointArray.Count() > 2)
                                {
                                    // Only the first three entries of PointArray are written; any
                                    // further entries are ignored.
                                    fw.WriteLine("\tPoint: " + fpt.PointArray[0] + ", " + fpt.PointArray[1] + ", " + fpt.PointArray[2]);
                                }
                            }
                            break;
                    }

                    // The blank line ends each block, including blocks that wrote no geometry.
                    fw.WriteLine();
                }
            }
        }

        /// <summary>
        /// Writes each anisotropic surface from allAnisotropicSurfaces as an identifier line
        /// followed by its triangle listing.
        /// </summary>
        void write_anisotropic_surfaces()
        {
            var project = this.project;
            var firstStage = project.Stages.First();
            if (allAnisotropicSurfaces.Count == 0) return;

            fw.WriteLine();
            fw.WriteLine("anisotropic surfaces:");
            // The count is the size of the whole list, taken before any item is checked for
            // property data.
            fw.WriteLine("\tnumanisotropic: " + allAnisotropicSurfaces.Count);

            foreach (var item in allAnisotropicSurfaces)
            {
                AnisotropicSurfaceData asd = null;
                // The property comes from current_property of either node kind; any other node
                // type leaves asd null, and that item writes nothing.
                if (item is AnisotropicSurfaceGeometryNode)
                {
                    asd = (item as AnisotropicSurfaceGeometryNode).current_property;
                }
                else if (item is AnisotropicSurfaceByLocationNode)
                {
                    asd = (item as AnisotropicSurfaceByLocationNode).current_property;
                }

                if (asd != null)
                {
                    // Items are named by GetGeometryNodeIdentifier rather than by an index.
                    fw.WriteLine("\t\tanisotropic: " + GetGeometryNodeIdentifier(item));
                    // An entity that is neither Solid nor Mesh gets only its identifier line and
                    // no triangle count.
                    if (item.CleanEntity is Solid || item.CleanEntity is Mesh)
                    {
                        Mesh mesh = Geometer.ConvertToMesh(item.CleanEntity);
                        fw.WriteLine("\t\t\tnumtriangles: " + mesh.Triangles.Count().ToString());
                        for (int tri_idx = 0; tri_idx < mesh.Triangles.Count(); tri_idx++)
                        {
                            var tri = mesh.Triangles[tri_idx];
                            var pt1 = mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var pt2 = mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var pt3 = mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            // The same pts_idx lookup rule holds as for focus search: every offset
                            // vertex must already be indexed.
                            if (!(pts_idx.ContainsKey(pt1) && pts_idx.ContainsKey(pt2) && pts_idx.ContainsKey(pt3))) throw new Exception("Error writing geometry.");
                            fw.WriteLine("\t\t\t\t" + (tri_idx + 1).ToString() + "  " + "vertices: [" + (pts_idx[pt1] + 1).ToString() + "," + (pts_idx[pt2] + 1).ToString() + "," + (pts_idx[pt3] + 1).ToString() + "]");
                        }
                    }
                }
            }
            // Trailing blank line closing the section.
            fw.WriteLine();
        }

        /// <summary>
        /// Writes each tension crack as an identifier, its water-level type and any fill value,
        /// followed by its triangles.
        /// </summary>
        void write_tension_crack_surfaces()
        {
            var project = this.project;
            var firstStage = project.Stages.First();

            if (allTensionCrackSurfaces.Count == 0) return;

            fw.WriteLine();
            fw.WriteLine("tension crack surfaces:");
            fw.WriteLine("\tnumtensioncracks: " + allTensionCrackSurfaces.Count);

            foreach (var item in allTensionCrackSurfaces)
            {
                TensionCrackData tcd = null;
                if (item is TensionCrackGeometryNode)
                {
                    tcd = (item as TensionCrackGeometryNode).current_property as TensionCrackData;
                }
                else if (item is TensionCrackByLocationNode)
                {
                    tcd = (item as TensionCrackByLocationNode).current_property as TensionCrackData;
                }

                if (tcd != null)
                {
                    fw.WriteLine("\t\ttensioncrack: " + GetGeometryNodeIdentifier(item));
                    // The water-level type is written as its integer enum value, so reordering
                    // that enum changes the file format.
                    fw.WriteLine("\t\ttype: " + (int)tcd.WaterLevelType);
                    // Only three water-level types carry an extra value: percent filled, depth, or
                    // elevation, each on its own labelled line.
                    switch (tcd.WaterLevelType)
                    {
                        case TensionCrackData.TensionCrackWaterLevel.PERCENT_FILLED:
                            fw.WriteLine("\t\tfill_pct: " + tcd.PercentFilled);
                            break;
                        case TensionCrackData.TensionCrackWaterLevel.FILLED_TO_DEPTH:
                            fw.WriteLine("\t\tfill_depth: " + tcd.Depth);
                            break;
                        case TensionCrackData.TensionCrackWaterLevel.FILLED_BELOW_ELEVATION:
                            fw.WriteLine("\t\tfill_elev: " + tcd.Elevation);
                            break;
                        // DRY, FILLED and USE_WATER_TABLE need nothing beyond the type number.
                        case TensionCrackData.TensionCrackWaterLevel.DRY: break;
                        case TensionCrackData.TensionCrackWaterLevel.FILLED: break;
                        case TensionCrackData.TensionCrackWaterLevel.USE_WATER_TABLE: break;
                    }
                    if (item.CleanEntity is Solid || item.CleanEntity is Mesh)
                    {
                        Mesh mesh = Geometer.ConvertToMesh(item.CleanEntity);
                        // In this section numtriangles sits at the same indent as the item lines
                        // and the triangles one level deeper. That is one tab shallower than in
                        // the anisotropic and weak-layer sections.
                        fw.WriteLine("\t\tnumtriangles: " + mesh.Triangles.Count().ToString());
                        for (int tri_idx = 0; tri_idx < mesh.Triangles.Count(); tri_idx++)
                        {
                            var tri = mesh.Triangles[tri_idx];
                            var pt1 = mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var pt2 = mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var pt3 = mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            if (!(pts_idx.ContainsKey(pt1) && pts_idx.ContainsKey(pt2) && pts_idx.ContainsKey(pt3))) throw new Exception("Error writing geometry.");
                            // Same 1-based triangle and vertex numbering as the other listings.
                            fw.WriteLine("\t\t\t" + (tri_idx + 1).ToString() + "  " + "vertices: [" + (pts_idx[pt1] + 1).ToString() + "," + (pts_idx[pt2] + 1).ToString() + "," + (pts_idx[pt3] + 1).ToString() + "]");
                        }
                    }
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes each weak layer whose current property is not suppressed, with its identifier,
        /// material number and triangles.
        /// </summary>
        void write_weak_layer_surfaces()
        {
            var project = this.project;
            var firstStage = project.Stages.First();
            if (allWeakLayerSurfaces.Count == 0) return;

            fw.WriteLine();
            fw.WriteLine("weak layer surfaces:");
            // The header count reads Suppress from each item's first-stage entry in
            // AppliedProperties, while the loop below filters on current_property. The two agree
            // only when those properties carry the same Suppress value.
            fw.WriteLine("\tnumweaklayers: " + allWeakLayerSurfaces.Where(item => !(item.AppliedProperties[firstStage] as WeakLayerSurfaceData).Suppress).Count());
            foreach (var item in allWeakLayerSurfaces)
            {
                WeakLayerSurfaceData data = null;
                if (item is WeakLayerSurfaceGeometryNode)
                {
                    data = (item as WeakLayerSurfaceGeometryNode).current_property as WeakLayerSurfaceData;
                }
                else if (item is WeakLayerSurfaceByLocationNode)
                {
                    data = (item as WeakLayerSurfaceByLocationNode).current_property as WeakLayerSurfaceData;
                }

                // Items with no weak-layer property, or with a suppressed one, are skipped
                // entirely.
                if (data != null && !data.Suppress)
                {
                    fw.WriteLine("\t\tweaklayer: " + GetGeometryNodeIdentifier(item));
                    // The material ID is converted through GetSoilNumber, so the file carries the
                    // soil number rather than the raw ID.
                    fw.WriteLine("\t\tmatid: " + GetSoilNumber(data.MaterialID));
                    if (item.CleanEntity is Solid || item.CleanEntity is Mesh)
                    {
                        Mesh mesh = Geometer.ConvertToMesh(item.CleanEntity);
                        fw.WriteLine("\t\t\tnumtriangles: " + mesh.Triangles.Count().ToString());
                        for (int tri_idx = 0; tri_idx < mesh.Triangles.Count(); tri_idx++)
                        {
                            var tri = mesh.Triangles[tri_idx];
                            var pt1 = mesh.Vertices[tri.V1] + project.GeomGraph.GlobalOffset;
                            var pt2 = mesh.Vertices[tri.V2] + project.GeomGraph.GlobalOffset;
                            var pt3 = mesh.Vertices[tri.V3] + project.GeomGraph.GlobalOffset;
                            if (!(pts_idx.ContainsKey(pt1) && pts_idx.ContainsKey(pt2) && pts_idx.ContainsKey(pt3))) throw new Exception("Error writing geometry.");
                            fw.WriteLine("\t\t\t\t" + (tri_idx + 1).ToString() + "  " + "vertices: [" + (pts_idx[pt1] + 1).ToString() + "," + (pts_idx[pt2] + 1).ToString() + "," + (pts_idx[pt3] + 1).ToString() + "]");
                        }
                    }
                }
            }
            // Trailing blank line closing the section.
            fw.WriteLine();
        }
    }
}
