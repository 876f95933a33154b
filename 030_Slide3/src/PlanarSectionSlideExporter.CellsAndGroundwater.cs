/*
 * Turns a planar section's geometry into the text blocks of a section file: triangulated material
 * cells, groundwater lines, an interpolated pore-pressure grid and tension cracks. GetCells
 * simplifies and triangulates each exportable material polygon. It looks up each triangle corner
 * by coordinates in a shared UniqueVertexDictionary and returns numbered tuples, which WriteCells
 * prints. WriteGroundwater sorts the water surfaces by role sub-type and writes each as a list of
 * one-based vertex numbers taken from the same dictionary. When an exported water grid exists, it
 * also samples that grid over the section through Get2DGridForPlaneFromExportedGrid.
 * WriteTensionCracks writes one properties line and at most one crack.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;
using System.Text;
using System.Linq;
using EvviVik;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter 
    {
        /// <summary>
        /// Builds the cell list: each tuple is the cell number, three one-based vertex indices and
        /// a material name. It returns false only when triangulation throws; by then cells may
        /// already hold the cells of earlier polygons. Polygons whose triangulation reports
        /// failure, and triangles with a corner missing from the dictionary, are skipped without
        /// notice.
        /// </summary>
        private bool GetCells(IDictionary<PropertyData, List<PolygonWithHoles>> materialBoundaries, UniqueVertexDictionary verticesDictionary, SlideSectionPlaneNodeData currentSection, List<System.Windows.Point> external_boundary, List<List<System.Windows.Point>> inner_edges, out List<Tuple<int,int,int,int,string>> cells)
        {
            // A property counts only if it is a MaterialData whose ID matches an entry in
            // _lstMaterialsToExport; any other property type is skipped entirely.
            bool IsPropertyDataExportable(PropertyData property)
            {                
                MaterialData mat = property as MaterialData;
                return mat != null && _lstMaterialsToExport.Exists(delegate (MaterialData id)
                {
                    return id.ID == mat.ID;
                });
            }

            cells = new List<Tuple<int,int,int,int,string>>();
                        
            // The section's outer boundary and inner edges are gathered once and handed to every
            // SimplifyBoundaries call along with each polygon's own rings.
            List<List<System.Windows.Point>> lstBoundariesToSimplify = new List<List<System.Windows.Point>>();
            lstBoundariesToSimplify.Add(external_boundary);
            lstBoundariesToSimplify.AddRange(inner_edges);

            // Cell numbers start at 1 and run on across all materials and polygons. Only added
            // cells advance the counter, so dropped triangles leave no gaps.
            int iCell = 1;
            foreach (KeyValuePair<PropertyData, List<PolygonWithHoles>> kvp in materialBoundaries)
            {
                if (IsPropertyDataExportable(kvp.Key))
                {
                    MaterialData mat = kvp.Key as MaterialData;
                    
                    // A discrete-function material is replaced by its per-section copy only when
                    // the lookup holds entries for both the material and this section. Otherwise
                    // the original is kept.
                    if (mat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION && currentSection != null)
                    {

                        if (_oldToNewDiscreteFnMatLookup.ContainsKey(mat))
                        {
                            var dictMatBySection = _oldToNewDiscreteFnMatLookup[mat];
                            if (dictMatBySection.ContainsKey(currentSection))
                            {
                                mat = dictMatBySection[currentSection];
                            }
                        }
                    }
                    else if (mat.StrengthType == MaterialStrengthType.BLOCK_MODEL)
                    {
                        // Every block-model material is written under the first material of the
                        // export list.
                        mat = _lstMaterialsToExport.First();
                    }
                        
                    // The name is "soil" followed by the number GetOneBasedPropertyIndexFromLst
                    // returns for the material's ID in the export list.
                    string matName = "soil" + GetOneBasedPropertyIndexFromLst(mat.ID, _lstMaterialsToExport);
                    for (int iPoly = 0; iPoly < kvp.Value.Count; iPoly++)
                    {                        
                        PolygonWithHoles poly = kvp.Value[iPoly];

                        //now create the cells
                        List<List<System.Windows.Point>> lstPolyToSimplify = new List<List<System.Windows.Point>>();
                        // The simplification list holds the outer ring first, then the holes, and
                        // is passed by ref. Triangulation below reads poly.Boundary and poly.Holes
                        // directly.
                        lstPolyToSimplify.Add(poly.Boundary);
                        lstPolyToSimplify.AddRange(poly.Holes);

                        // Simplification runs only when the dictionary has more than 30 vertices
                        // and _geomCleanup is set. A failed simplification records an issue, but
                        // the polygon is still triangulated.
                        if (verticesDictionary.Count > 30 && _geomCleanup)
                        {
                            if (!Geometry2DHelper.SimplifyBoundaries(ref lstPolyToSimplify, lstBoundariesToSimplify, double.PositiveInfinity, Geometry2DHelper.eSimplificationType.SIMPLIFY_SIMPVW_DBLSLIVER))
                            {                                
                                _issues[BOUNDARY_SIMPLIFICATION_ISSUE_KEY] = BOUNDARY_SIMPLIFICATION_ISSUE_VALUE;
                            }
                        }

                        bool triangulationSuccess = false;
                        Point2D[] trianglePoints = null;
                        IndexTriangle[] positiveTriangles = null;
                        // Eyeshot's triangulator takes Point2D lists, so the WPF points are copied
                        // and each hole becomes an array.
                        IList<Point2D> boundary = poly.Boundary.Select(p => new Point2D(p.X, p.Y)).ToList();
                        IList<IList<Point2D>> holes = poly.Holes.Select(lst => lst.Select(p => new Point2D(p.X, p.Y)).ToArray()).ToArray();

                        try
                        {
                            // An exception here aborts the whole export of cells. A false return
                            // only skips this polygon.
                            triangulationSuccess = UtilityEx.Triangulate(boundary, holes, false, out trianglePoints, out positiveTriangles);
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                        
                        if (triangulationSuccess)
                        {
                            //this only works if there are 3 vertices which is always the case for triangles
                            foreach (IndexTriangle pt in positiveTriangles)
                            {
                                int v1 = pt.V1;
                                int v2 = pt.V2;
                                int v3 = pt.V3;
                                Point2D p1 = trianglePoints[v1];
                                Point2D p2 = trianglePoints[v2];
                                Point2D p3 = trianglePoints[v3];

                                System.Windows.Point s1 = new System.Windows.Point(p1.X, p1.Y);
                                System.Windows.Point s2 = new System.Windows.Point(p2.X, p2.Y);
                                System.Windows.Point s3 = new System.Windows.Point(p3.X, p3.Y);

                                // Corners are matched by coordinates. A triangle is kept only if
                                // all three are found, so any point the triangulator adds that is
                                // not in the dictionary drops that triangle.
                                int idx1 = verticesDictionary.IndexOf(s1);
                                int idx2 = verticesDictionary.IndexOf(s2);
                                int idx3 = verticesDictionary.IndexOf(s3);

                                if (idx1 != -1 && idx2 != -1 && idx3 != -1)
                                {
                                    //slide is one based
                                    idx1++;
                                    idx2++;
                                    idx3++;
                                    cells.Add(Tuple.Create(iCell, idx1, idx2, idx3, matName));
                                    iCell++;
                                }
                            }
                        }

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Prints each tuple on its own line as number, bracketed vertex triple and material, then
        /// ends the block with a blank line. It always returns true.
        /// </summary>
        private bool WriteCells( SimpleFileWriter fileWriter, List<Tuple<int, int, int, int, string>> cells)
        {
            //formatted as follows
            /*
             cells:
                1  vertices: [3,8,10] material: soil1
                2  vertices: [8,11,10] material: soil2
                3  vertices: [11,22,10] material: soil1           
             */

            fileWriter.WriteLine("cells:");
            // Cell lines are written between AddOneIndent and RemoveOneIndent so they sit under
            // the "cells:" header as in the sample.
            fileWriter.AddOneIndent();
            foreach (var cell in cells)
            {
                string v1 = cell.Item1.ToString();
                string v2 = cell.Item2.ToString();
                string v3 = cell.Item3.ToString();
                string v4 = cell.Item4.ToString();

                fileWriter.WriteLine(v1 + "  vertices: [" + v2 + "," + v3 + "," + v4 + "] material: " + cell.Item5);
            }
            fileWriter.RemoveOneIndent();

            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes the water table, drawdown and piezometric blocks, plus pore pressures when a
        /// water grid was exported. A null surface list writes nothing at all, not even the
        /// headers.
        /// </summary>
        private bool WriteGroundwater(SimpleFileWriter fileWriter, List<Tuple<GeometryNode, List<System.Windows.Point>>> waterSurfaces, UniqueVertexDictionary vertexDict, List<System.Windows.Point> externalBoundary, SlideSectionPlaneNodeData section)
        {
            if (waterSurfaces == null)
            {
                return true;
            }

            List<Tuple<WaterSurfaceData, List<System.Windows.Point>>> waterTable = new List<Tuple<WaterSurfaceData, List<System.Windows.Point>>>();
            List<Tuple<WaterSurfaceData, List<System.Windows.Point>>> drawdownSurfaces = new List<Tuple<WaterSurfaceData, List<System.Windows.Point>>>();
            List<Tuple<WaterSurfaceData, List<System.Windows.Point>>> piezoSurfaces = new List<Tuple<WaterSurfaceData, List<System.Windows.Point>>>();

            foreach (var tp in waterSurfaces)
            {
                GeometryNode geomNode = tp.Item1;

                WaterSurfaceData waterData = null;
                // Only these two node types supply a water property.
                if (geomNode is WaterSurfaceGeometryNode)
                {
                    waterData = (geomNode as WaterSurfaceGeometryNode).current_property;
                }
                else if (geomNode is WaterSurfaceByLocationNode)
                {
                    waterData = (geomNode as WaterSurfaceByLocationNode).current_property;
                }

                // Sub-types are matched by exact string. Surfaces with any other role are ignored,
                // and their blocks are still written with just a header.
                switch (waterData.role_sub_type)
                {
                    case "Water Table":
                        waterTable.Add(Tuple.Create(waterData, tp.Item2));
                        break;
                    case "Drawdown Surface":
                        drawdownSurfaces.Add(Tuple.Create(waterData, tp.Item2));
                        break;
                    case "Piezometric Surface":
                        piezoSurfaces.Add(Tuple.Create(waterData, tp.Item2));
                        break;
                }
            }

            //actually write to file            
            fileWriter.WriteLine("water table:");

            foreach (var tp in waterTable)
            {
                WaterSurfaceData data = tp.Item1;
                // from_boreholes is 1 when the surface uses the borehole setting, otherwise 0.
                fileWriter.Write("  from_boreholes: " + (data.is_borehole_setting ? "1" : "0"));
                fileWriter.Write("  vertices: [");
                for (int i = 0; i < tp.Item2.Count; i++)
                {
                    System.Windows.Point p = tp.Item2[i];
                    // Each polyline point becomes its dictionary index plus one, matching the
                    // numbering used for cells.
                    int v = vertexDict.IndexOf(p) + 1;
                    fileWriter.Write(v.ToString());

                    if (i != tp.Item2.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");
            }

            fileWriter.WriteLine("");

            // Drawdown lines carry only their vertex list, with no flags or ids.
            fileWriter.WriteLine("drawdown line:");

            foreach (var tp in drawdownSurfaces)
            {
                fileWriter.Write("  vertices: [");
                for (int i = 0; i < tp.Item2.Count; i++)
                {
                    System.Windows.Point p = tp.Item2[i];
                    int v = vertexDict.IndexOf(p) + 1;
                    fileWriter.Write(v.ToString());

                    if (i != tp.Item2.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");
            }

            fileWriter.WriteLine("");

            fileWriter.WriteLine("piezos:");
            // Piezometric lines are numbered from 1 in the order they were sorted. The number
            // appears both at the start and as id, and the surface's ID sits in braces.
            int id = 1;
            foreach (var tp in piezoSurfaces)
            {
                WaterSurfaceData data = tp.Item1;
                fileWriter.Write("  " + id + " unique_id: {" + data.ID + "} vertices: [");
                for (int i = 0; i < tp.Item2.Count; i++)
                {
                    System.Windows.Point p = tp.Item2[i];
                    int v = vertexDict.IndexOf(p) + 1;
                    fileWriter.Write(v.ToString());

                    if (i != tp.Item2.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }

                fileWriter.Write("]  id: " + id + "\n");
                id++;
            }

            fileWriter.WriteLine("");

            // Each pore-pressure row is numbered from 1 and gives the section-plane x and y with
            // the interpolated value.
            if (_exportedWaterGrid != null)
            {
                var list_2d_pwp_grid = Get2DGridForPlaneFromExportedGrid(externalBoundary, section);
                fileWriter.WriteLine("pore pressures:");
                for (int i = 0; i < list_2d_pwp_grid.Count; i++)
                {
                    fileWriter.Write("  " + (i + 1).ToString());
                    fileWriter.Write(" x: " + list_2d_pwp_grid[i].Item1.ToString());
                    fileWriter.Write(" y: " + list_2d_pwp_grid[i].Item2.ToString());
                    fileWriter.Write(" v: " + list_2d_pwp_grid[i].Item3.ToString() + "\n");
                }

                fileWriter.WriteLine("");
            }

            return true;
        }
        
        //could use too many interpolation points
        private List<Tuple<double, double, double>> Get2DGridForPlaneFromExportedGrid(List<System.Windows.Point> externalBoundary, SlideSectionPlaneNodeData section)
        {
            // These are the bounds of the external boundary in 2D section coordinates, and they
            // fix the area the grid covers.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var point in externalBoundary)
            {
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);

                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }

            RFCFastPointCloud cloud = new RFCFastPointCloud(_exportedWaterGrid.points.Select(p => new Point3D(p.X, p.Y, p.Z)).ToList(), _project.SlideModelGraph.GlobalOffset);

            // The spacing is the cube root of the cloud's box volume per point, with each extent
            // floored at 1 so a flat cloud still gives a spacing. For example, a 100×100×10 box
            // with 100 points gives 100000/100 = 1000, and a spacing of 10.
            double interpLength = Math.Pow(Math.Max(1, cloud.BoxMax.X - cloud.BoxMin.X) * Math.Max(1, cloud.BoxMax.Y - cloud.BoxMin.Y) * Math.Max(1, cloud.BoxMax.Z - cloud.BoxMin.Z) / _exportedWaterGrid.points.Count, 1.0/3);

            double lenX = interpLength;
            double lenY = interpLength;

            // The count is the truncated span divided by the spacing, at least 1. A span of 95 at
            // spacing 10 gives 9 columns at minX, minX+10 … minX+80, so the far edge is not
            // sampled.
            int numX = (int)((maxX - minX) / interpLength);
            numX = Math.Max(numX, 1);
            int numY = (int)((maxY - minY) / interpLength);
            numY = Math.Max(numY, 1);
            int numInterpPts = numX * numY;
            List<Tuple<double,double,double>> interpolatedPoints = new List<Tuple<double, double, double>>(numInterpPts);

            // This maps 2D section coordinates into 3D world space. Each sample is placed in 2D,
            // then transformed for interpolation.
            Transformation trans = section.Get2DWorldSpaceTo3DTransform();

            _project.LongActionHandler.SetupLongAction("Interpolating Water Grid", false, false, null);
            // The grid work runs in a long-action delegate that executes on the GUI through
            // ExecOnGUI. It fills the captured interpolatedPoints list that this method returns.
            _project.LongActionHandler.DoLongAction(delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                (sender as RFCBackgroundWorker).LongActionHandler.ExecOnGUI(new Action(delegate ()
                {
                    // The first pass transforms every grid point only to find the 3D bounds the
                    // Interpolator is built with.
                    List<Point3D> cloudPoints3D = new List<Point3D>();
                    for (int i = 0; i < numX; i++)
                    {
                        for(int j = 0; j < numY; j++)
                        {
                            Point3D p3d = new Point3D(minX + i * lenX, minY + j * lenY, 0).Clone() as Point3D;
                            p3d.TransformBy(trans);
                            cloudPoints3D.Add(p3d);
                        }
                    }

                    Point3D cloudMinPoint = new Point3D(cloudPoints3D.Min(p => p.X), cloudPoints3D.Min(p => p.Y), cloudPoints3D.Min(p => p.Z));
                    Point3D cloudMaxPoint = new Point3D(cloudPoints3D.Max(p => p.X), cloudPoints3D.Max(p => p.Y), cloudPoints3D.Max(p => p.Z));

                    Interpolator _interpolator = new Interpolator(_exportedWaterGrid.Is3D, _exportedWaterGrid.Plane2D_type, _exportedWaterGrid.InterpolationMethod, cloudMinPoint, cloudMaxPoint, Issues);
                                        
                    // HIGH sets 2, MEDIUM 3 and LOW 4. USER_DEFINED and any other value set 1.
                    switch (_waterResolution)
                    {
                        case WaterResolution.HIGH:
                            _interpolator.WaterResolution = 2;
                            break;
                        case WaterResolution.MEDIUM:
                            _interpolator.WaterResolution = 3;
                            break;
                        case WaterResolution.LOW:
                            _interpolator.WaterResolution = 4;
                            break;
                        case WaterResolution.USER_DEFINED:
                        default:
                            _interpolator.WaterResolution = 1;
                            break;
                    }

                    // Grid points are shifted by subtracting the project's global offset, the same
                    // offset given to the point cloud. If initialization fails, an issue is
                    // recorded and the returned list stays empty.
                    bool interpInit = _interpolator.InitializeInterpolation(_exportedWaterGrid.points.Select(ip => new InterpolationPoint(ip.point - _project.SlideModelGraph.GlobalOffset, ip.CommonValue)).ToList());
                    
                    if (!interpInit)
                    {
                        Issues["Hybrid Incompatible"] = "Hybrid interpolation method is not recommended for xy/xz/yz plane sections and has resulted in the water grid not being exported.";
                        return;
                    }

                    for (int i = 0; i < numX; i++)
                    {
                        for (int j = 0; j < numY; j++)
                        {
                            // p3d keeps the 2D coordinates that are written out, while its
                            // transformed clone is what gets interpolated. A point that fails is
                            // left out, and however many fail, only one "Water Grid" issue is
                            // recorded.
                            Point3D p3d = new Point3D(minX + i * lenX, minY + j * lenY, 0);
                            Point3D p3dWorldSpace = p3d.Clone() as Point3D;
                            p3dWorldSpace.TransformBy(trans);
                            try
                            {
                                var z = _interpolator.InterpolateAtPoint(p3dWorldSpace);
                                interpolatedPoints.Add(new Tuple<double, double, double>(p3d.X, p3d.Y, z));
                            }

                            catch (Interpolator.InterpolationFailedException)
                            {
                                Issues["Water Grid"] = "One or more points of the water grid failed to be interpolated. Changing the interpolation method may resolve this.";
                            }
                        }
                    }                   
                }));
            }, null);            
            
            return interpolatedPoints;
        }

        /// <summary>
        /// Writes the tension-crack properties line and, when a crack matches
        /// _selectedTensionCrackID, that single crack. A null list writes nothing.
        /// </summary>
        private bool WriteTensionCracks(SimpleFileWriter fileWriter, List<Tuple<List<int>, TensionCrackData>> tensionCracks)
        {
            if (tensionCracks == null)
            {
                return true;
            }

            int id = 1;
            fileWriter.WriteLine("tension crack properties:");
            StringBuilder sbTCProperties = new StringBuilder("  type: ");
            // The properties come from the automatic settings when automatic creation is on or the
            // list is empty. Otherwise they come from the crack with the selected ID; if none
            // matches, the line stays as just "  type: ".
            TensionCrackData tensionCrackData = _project.AutomaticTensionCrackSettings.CreateAutomatically || !tensionCracks.Any() ? _project.AutomaticTensionCrackSettings : tensionCracks.Where(tp => tp.Item2.ID == _selectedTensionCrackID).FirstOrDefault()?.Item2;
            if (tensionCrackData != null)
            {
                // A water-level type not listed here adds nothing after "type:", but the angle
                // fields are still appended.
                switch (tensionCrackData.WaterLevelType)
                {
                    case TensionCrackData.TensionCrackWaterLevel.DRY:
                        sbTCProperties.Append("dry");
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.FILLED:
                        sbTCProperties.Append("filled");
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.PERCENT_FILLED:
                        sbTCProperties.AppendFormat("percent  perc: {0}", tensionCrackData.PercentFilled);
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.FILLED_BELOW_ELEVATION:
                        sbTCProperties.AppendFormat("elevation  elev: {0}", tensionCrackData.Elevation);
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.FILLED_TO_DEPTH:
                        sbTCProperties.AppendFormat("depth  waterdepth: {0}", tensionCrackData.Depth);
                        break;
                    case TensionCrackData.TensionCrackWaterLevel.USE_WATER_TABLE:
                        sbTCProperties.Append("intersect");
                        break;
                    default:
                        break;
                }

                // angle_flag is 1 when the chosen settings create cracks automatically, and
                // angle_value carries their tolerance angle.
                sbTCProperties.AppendFormat("  angle_flag: {0}  angle_value: {1}", tensionCrackData.CreateAutomatically ? 1 : 0, tensionCrackData.ToleranceAngle);
            }

            fileWriter.WriteLine(sbTCProperties.ToString());
            fileWriter.WriteLine("");

            fileWriter.WriteLine("tension crack:");
            if (tensionCracks.Any() && tensionCracks.Where(tp => tp.Item2.ID == _selectedTensionCrackID).Any())
            {
                // Only the first crack with the selected ID is written, and its vertex numbers are
                // printed exactly as stored.
                List<int> vertices = tensionCracks.Where(tp => tp.Item2.ID == _selectedTensionCrackID).First().Item1;

                // The crack always gets id 1 and a fresh GUID, so its unique_id changes on every
                // export.
                fileWriter.Write("  "  + id + " unique_id: {" + Guid.NewGuid().ToString() + "} vertices: [");
                for (int i = 0; i < vertices.Count; i++)
                {
                    fileWriter.Write(vertices[i].ToString());

                    if (i != vertices.Count - 1)
                    {
                        fileWriter.Write(",");
                    }
                }
                fileWriter.Write("]\n");
            }

            fileWriter.WriteLine("");

            return true;
        }

    }
}
