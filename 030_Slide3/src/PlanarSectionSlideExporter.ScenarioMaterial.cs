/*
 * Writes material-related parts of a Slide section export. It covers one scenario line per
 * material (water settings, water table or piezometric surface, Hu type and anisotropic surface),
 * two ways of deciding slope direction, and a 2D block model section listing each block's material
 * and extra parameters. The write methods read export-wide state held in the fields below: water
 * method and grid, material and function lists, and section bounds. That state has to be filled
 * before they are called. Material indices in the block listing are positions in the material
 * export list, so that list's order must match the order materials are written elsewhere.
 */
using BlockModel;
using BlockModelSectionCreatorInterop;
using CM2Util;
using devDept.Geometry;
using LORRAVIA;
using RFCCollections;
using Slide3BlockModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using OffsetPoint = System.Tuple<double, double, double>;
namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Supplies the function library, the active block model strength function and the project
        /// units used in the block model section.
        /// </summary>
        SlideProject _project;
        /// <summary>
        /// Compared against each material's grid ID when the export uses the GRIDS water method.
        /// </summary>
        string _exportedWaterGridID;
        /// <summary>
        /// Export-wide water method; decides which per-material value goes after "water:".
        /// </summary>
        GroundwaterSettings.GroundwaterMethod _exportedWaterMethod;
        /// <summary>
        /// Section extents. They are written to the block model header and also passed to
        /// BlockModelSectionCreator, so both describe the same area.
        /// </summary>
        double _minX, _minY, _maxX, _maxY;
        /// <summary>
        /// A block's "material:" number is the position of its material ID in this list.
        /// </summary>
        List<MaterialData> _lstMaterialsToExport;
        /// <summary>
        /// Searched by UUID to find the anisotropic surface of a material's selected function.
        /// </summary>
        List<GeneralizedAnisotropicStrengthFunction> _lstNewGeneralizedAnisotropicFunctions;

        /// <summary>
        /// Builds one line "  soilN = water: ... wtable/piezo ... hutype: ... [aniso_surface: ...]"
        /// with N taken from count. It returns false only when the writer or material is null.
        /// </summary>
        private bool WriteMaterialScenario(SimpleFileWriter fileWriter, MaterialData mat, int count, List<Tuple<GeometryNode, List<Point>>> waterSurfaces, List<Tuple<GeometryNode, List<Point>>> anisotropicSurfaces)
        {
            if (fileWriter == null || mat == null) { return false; }
            fileWriter.Write("  ");
            fileWriter.Write("soil" + count.ToString() + " = ");
            // NONE and any method not listed write HuValue, RU_COEFFICIENT writes RuValue. GRIDS
            // writes 1 only when the material also uses grids with the same grid ID as the export,
            // otherwise 0.
            if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.NONE)
            {
                fileWriter.Write("water: " + mat.HuValue);
            }
            else if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
            {
                fileWriter.Write("water: " + mat.RuValue);
            }
            else if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS)
            {
                if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS && mat.WaterGridID == this._exportedWaterGridID)
                {
                    fileWriter.Write("water: 1");
                }
                else
                {
                    fileWriter.Write("water: 0");
                }
            }
            else
            {
                fileWriter.Write("water: " + mat.HuValue);
            }
            fileWriter.Write(" ");
            string wsSlideExportString = "";
            // Piezometric indices are 1-based and count only piezometric surfaces, in list order.
            // For [piezo A, water table B, piezo C] with the material on C, the index advances
            // once at A, so the output is "piezo: 2".
            int piezoIndex = 1;
            if (waterSurfaces != null)
            {
                foreach (Tuple<GeometryNode, List<Point>> geom in waterSurfaces)
                {
                    GeometryNode gn = geom.Item1;
                    if (gn?.AppliedProperties != null)
                    {
                        // The surface data is read for the current stage. Surfaces without
                        // WaterSurfaceData in that stage are skipped and do not advance
                        // piezoIndex.
                        WaterSurfaceData wsData = gn.AppliedProperties[this._currentStage] as WaterSurfaceData;
                        if (wsData != null)
                        {
                            if (wsData.role_sub_type == "Water Table")
                            {
                                if (mat.WaterSurfaceID == gn.UID)
                                {
                                    wsSlideExportString = "wtable: 1 ";
                                    break;
                                }
                            }
                            else if (wsData.role_sub_type == "Piezometric Surface")
                            {
                                if (mat.WaterSurfaceID == gn.UID)
                                {
                                    wsSlideExportString = "piezo: " + piezoIndex + " ";
                                    break;
                                }
                                else
                                {
                                    piezoIndex++;
                                }
                            }
                        }
                    }
                }
            }
            // A null list or no surface matching the material's WaterSurfaceID falls back to
            // "wtable: 0".
            if (wsSlideExportString == "")
            {
                wsSlideExportString = "wtable: 0 ";
            }
            fileWriter.Write(wsSlideExportString);
            // Collapses the Hu type enum to 0 when its underlying value is 0, and to 1 for any
            // other value.
            fileWriter.Write("hutype: " + ((int)mat.huType == 0 ? 0 : 1) + " ");

            // Stays -1 unless a surface matches; in that case the aniso_surface key is left out of
            // the line.
            int aniso_index = -1;
            if (mat.Strengths != null && anisotropicSurfaces != null)
            {
                if (mat.Strengths.IsValidIndex(13))
                {
                    //13 is generalized anisotropic
                    GeneralizedAnisotropicStrength gas = mat.Strengths[13] as GeneralizedAnisotropicStrength;
                    if (!string.IsNullOrEmpty(gas?.SelectedFunctionID))
                    {
                        // The project library is only checked for null. The function itself is
                        // taken from _lstNewGeneralizedAnisotropicFunctions.
                        if(this._project?.functionLibrary?.GeneralizedAnisotropicFunctions != null && this._lstNewGeneralizedAnisotropicFunctions.Any(fn => fn.UUID == gas.SelectedFunctionID))
                        {
                            GeneralizedAnisotropicStrengthFunction anisoFn = this._lstNewGeneralizedAnisotropicFunctions.FirstOrDefault(fn => fn.UUID == gas.SelectedFunctionID);
                            if (anisoFn?.DataPoints.Count != 0)
                            {
                                // Only the first data point's SurfaceID is used to choose the
                                // surface.
                                SlideGeneralizedAnisotropicPoint slideAnisoPoint = anisoFn.DataPoints.First();
                                if (slideAnisoPoint?.SurfaceID != null)
                                {
                                    for(int j=0; j< anisotropicSurfaces.Count; ++j)
                                    {
                                        if(slideAnisoPoint.SurfaceID == anisotropicSurfaces[j]?.Item1?.UID)
                                        {
                                            // Converted to 1-based, so the surface at list
                                            // position 0 is written as "aniso_surface: 1".
                                            aniso_index = j + 1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (aniso_index != -1)
            {
                fileWriter.Write("aniso_surface: " + aniso_index + " ");
            }
            fileWriter.Write("\n");
            return true;
        }

        /// <summary>
        /// Finds the rightmost point at the lowest elevation (toe) and the rightmost point at the
        /// highest elevation (crest). The slope is left-to-right when the toe lies right of the
        /// crest. For (0,10),(5,10),(10,0),(20,0): toe X is 20, crest X is 5, so the result is
        /// true. Empty input makes Min throw.
        /// </summary>
        void DetermineSlopeDirectionFromGeometry(IEnumerable<Point> slopeVertices, out bool isLeftToRight)
        {
            UniqueVertexDictionary geometryPoints = new UniqueVertexDictionary();
            foreach (Point point in slopeVertices)
            {
                geometryPoints.Add(point);
            }
            double minElevation = geometryPoints.Min(pt => pt.Y);
            double maxElevation = geometryPoints.Max(pt => pt.Y);
            double minX = geometryPoints.Where(pt => pt.Y == minElevation).Max(pt => pt.X);
            double maxX = geometryPoints.Where(pt => pt.Y == maxElevation).Max(pt => pt.X);
            isLeftToRight = minX > maxX;
        }

        /// <summary>
        /// Drops a vertical segment from the scenario pivot, mapped into section coordinates, onto
        /// the slope polyline. It then compares the toe X with that hit's X.
        /// </summary>
        void DetermineSlopeDirectionFromPivot(SlideSectionPlaneNodeData slideScenario, IEnumerable<Point> slopeVertices, out bool isLeftToRight)
        {
            UniqueVertexDictionary geometryPoints = new UniqueVertexDictionary();
            foreach (Point point in slopeVertices)
            {
                geometryPoints.Add(point);
            }
            Point3D pivot = new Point3D(slideScenario.x, slideScenario.y, 1);
            Transformation transform = slideScenario.Get2DWorldSpaceTo3DTransform();
            // Inverted in place, so the transform now maps world space into the 2D section plane.
            transform.Invert();
            pivot.TransformBy(transform);
            Point pivotPoint = new Point(pivot.X, pivot.Y);
            SingleItemBuffer<double> outXBuf = new SingleItemBuffer<double>();
            SingleItemBuffer<double> outYBuf = new SingleItemBuffer<double>();
            SingleItemBuffer<double> outTBuf = new SingleItemBuffer<double>();
            Point intersection = new Point();
            //first find if pivot intesects surface
            int edgesCount = slopeVertices.Count() - 1;
            for (int i = 0; i < edgesCount; ++i)
            {
                Point pt1 = slopeVertices.ElementAt(i);
                Point pt2 = slopeVertices.ElementAt(i + 1);
                // The vertical segment runs from the pivot up by the larger Y of the edge's two
                // endpoints.
                int result = Geometer.LineIntersection(pt1.X, pt1.Y, pt2.X, pt2.Y, pivotPoint.X, pivotPoint.Y, pivotPoint.X, pivotPoint.Y + Math.Max(pt1.Y, pt2.Y), outXBuf, outYBuf, outTBuf, 0, null, Geometer.LineType.SEGMENT);
                if (result != 0)
                {
                    // Only the first edge giving a parameter within [0,1] is used. If no edge
                    // does, intersection keeps its default (0,0) and the comparison uses X = 0.
                    if (outTBuf.Value >= 0 && outTBuf.Value <= 1)
                    {
                        intersection = new Point(outXBuf.Value, outYBuf.Value);
                        break;
                    }
                }
            }
            double minElevation = geometryPoints.Min(pt => pt.Y);
            double minX = geometryPoints.Where(pt => pt.Y == minElevation).Max(pt => pt.X);
            isLeftToRight = minX > intersection.X;
        }
        /// <summary>
        /// Writes a header describing the section plane, followed by the material and
        /// extra-parameter values for every 2D block index in the section. It returns false only
        /// for a null writer.
        /// </summary>
        private bool WriteBlockModelSectionFile(SimpleFileWriter fileWriter, SlideSectionPlaneNodeData scenario)
        {
            if (fileWriter == null) { return false; }

            BlockModelFunctionData activeBlockModelFunction = this._project.GetActiveBlockModelStrengthFunction();

            // Stays zero unless the block model's coordinate system carries an origin offset.
            OffsetPoint sectionOffset = new OffsetPoint(0, 0, 0);
            BlockModel.BlockModelCoordinateSystemWithOffset offset = activeBlockModelFunction.BlockModelNew.Coordinates as BlockModel.BlockModelCoordinateSystemWithOffset;
            if (offset != null)
            {
                sectionOffset = new OffsetPoint(offset.OriginOffset.Item1, offset.OriginOffset.Item2, offset.OriginOffset.Item3);
            }

            OffsetPoint bs = new OffsetPoint(activeBlockModelFunction.BlockSizeX, activeBlockModelFunction.BlockSizeY, activeBlockModelFunction.BlockSizeZ);
            // The plane center is the scenario's (x, y, 0) offset globally through the first
            // geometry node. First throws if the dictionary is empty.
            KeyValuePair<GeometryNode, List<PolygonWithHoles>> kvp = scenario.GeometryTo2DContoursDictionary.First();
            Point3D center = kvp.Key.getGloballyOffsetPoint(new Point3D(scenario.x, scenario.y, 0));
            BlockModelSectionCreator section = new BlockModelSectionCreator(bs, activeBlockModelFunction.Rotation.ToRadians(), new OffsetPoint(center.X, center.Y, center.Z), scenario.strike_degrees.ToRadians(), new Tuple<double, double>(this._minX, this._minY), new Tuple<double, double>(this._maxX, this._maxY), sectionOffset);

            // Provides the material ID string stored in each block.
            MaterialExample materialGetter = activeBlockModelFunction.BlockModelNew.TryGetExactDataType<MaterialExample>(Slide3BlockModelDataTypeNamesSingleton.Instance.Material);

            fileWriter.WriteLine("2d block model info:");
            fileWriter.AddOneIndent();
            fileWriter.WriteLine(String.Format("version: {0}", section.BLOCK_MODEL_SECTION_CREATOR_VERSION));
            fileWriter.WriteLine(String.Format("plane_center_x: {0}", center.X));
            fileWriter.WriteLine(String.Format("plane_center_y: {0}", center.Y));
            fileWriter.WriteLine(String.Format("plane_center_z: {0}", center.Z));
            fileWriter.WriteLine(String.Format("section_min_x: {0}", this._minX));
            fileWriter.WriteLine(String.Format("section_min_y: {0}", this._minY));
            fileWriter.WriteLine(String.Format("section_max_x: {0}", this._maxX));
            fileWriter.WriteLine(String.Format("section_max_y: {0}", this._maxY));
            fileWriter.WriteLine(String.Format("strike: {0}", scenario.strike_degrees));
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            int minI = 0;
            int maxI = 0;
            int minJ = 0;
            int maxJ = 0;
            // Filled by the section creator; both loops below include the max indices.
            section.GetSectionMinMaxIndices(ref minI, ref maxI, ref minJ, ref maxJ);

            fileWriter.WriteLine(String.Format("block assignments start:"));
            fileWriter.AddOneIndent();
            fileWriter.WriteLine(String.Format("min i: {0}", minI));
            fileWriter.WriteLine(String.Format("max i: {0}", maxI));
            fileWriter.WriteLine(String.Format("min j: {0}", minJ));
            fileWriter.WriteLine(String.Format("max j: {0}", maxJ));
            // Only data types that are StatsHavingBlockModelDataTypeTest are counted, and they are
            // listed 1-based in the same enumeration order.
            fileWriter.WriteLine(String.Format("num extra params: {0}", activeBlockModelFunction.BlockModelNew.GetAllDataTypes().Where(d => d is StatsHavingBlockModelDataTypeTest).Count()));
            int paramCount = 1;
            foreach (var dataType in activeBlockModelFunction.BlockModelNew.GetAllDataTypes().Where(d => d is StatsHavingBlockModelDataTypeTest))
            {
                fileWriter.WriteLine(String.Format("extra param {0}: {1}", paramCount, dataType.DataName.Name));
                ++paramCount;
            }

            NamesToUnitType unitConverter = new NamesToUnitType();

            for (int i = minI; i <= maxI; ++i)
            {
                for (int j = minJ; j <= maxJ; ++j)
                {
                    // Every cell is bracketed by "i j start:" and "i j end:" lines, even when it
                    // has no material or data.
                    fileWriter.WriteLine(String.Format("{0} {1} start:", i, j));
                    int blockI = 0; int blockJ = 0; int blockK = 0; string mat = null;
                    // Maps the 2D section cell to the 3D block that the material and data lookups
                    // read.
                    section.Get3DIndex(i, j, ref blockI, ref blockJ, ref blockK);
                    var index = (blockI, blockJ, blockK);
                    // A block with no stored material writes no material line.
                    if (materialGetter.TryGetValue(ref index, ref mat))
                    {
                        fileWriter.AddOneIndent();
                        // A 0-based list position. An ID not found in the list leaves matIndex
                        // equal to the list count; with 3 materials that writes "material: 3".
                        int matIndex = 0;
                        for (; matIndex < this._lstMaterialsToExport.Count(); ++matIndex)
                        {
                            if(this._lstMaterialsToExport[matIndex].ID == mat)
                            {
                                break;
                            }
                        }
                        fileWriter.WriteLine(String.Format("material: {0}", matIndex));
                        fileWriter.RemoveOneIndent();
                    }

                    // Every data type is visited, but only those that resolve to
                    // StatsHavingBlockModelDataTypeTest produce lines.
                    foreach(var dataType in activeBlockModelFunction.BlockModelNew.GetAllDataTypes())
                    {
                        StatsHavingBlockModelDataTypeTest blockData = activeBlockModelFunction.BlockModelNew.TryGetExactDataType<StatsHavingBlockModelDataTypeTest>(dataType.DataName);
                        double val = 0;
                        if (blockData != null)
                        {
                            // Rebuilt from the 3D indices before each lookup because the tuple is
                            // passed by ref.
                            index = (blockI, blockJ, blockK);
                            if (blockData.TryGetValue(ref index, ref val))
                            {
                                fileWriter.AddOneIndent();
                                // Values are converted from project units to Slide2 units, with
                                // the unit type chosen from the data type name.
                                fileWriter.WriteLine(String.Format("{0}: {1}", dataType.DataName.Name, Units.SpecialConversions(val, this._project.Units, this.GetSlide2Units(), unitConverter.GetUnitTypeByDataTypeName(dataType.DataName), 3)));
                                fileWriter.RemoveOneIndent();
                            }
                            else
                            {
                                fileWriter.AddOneIndent();
                                // A block lacking a value for this parameter is marked with
                                // "include name: 0" instead of a value.
                                fileWriter.WriteLine(String.Format("include {0}: 0", dataType.DataName.Name));
                                fileWriter.RemoveOneIndent();
                            }
                        }
                    }
                    

                    fileWriter.WriteLine(String.Format("{0} {1} end:", i, j));
                }
            }
            // Closes the indent opened after "block assignments start:" so later output returns to
            // the top level.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine(String.Format("block assignments end:"));

            return true;
        }
    }
}
