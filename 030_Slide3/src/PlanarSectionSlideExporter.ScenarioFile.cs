/*
 * Builds one exported scenario for a planar section. It turns the scenario's geometry into
 * world-space 2D contours and groups them by role: water surfaces, results, surfaces, weak layers,
 * anisotropic surfaces, tension cracks, bolts and slope limits. It drops surfaces of some roles
 * that the section split into several pieces, then derives the external boundary, slope cells and
 * regions. Clipping helpers cut polylines to the external boundary, orient them left to right and
 * register their points in the shared vertex dictionary as one-based indices, so those indices
 * exist before the vertices section is written. Discarded surfaces and cleared material or
 * anisotropic-function references are reported through the issues dictionary. Sections are then
 * written in a fixed order, and the method reports false if the slope calculation, the cell
 * building or any writer fails.
 */
using EntityOperators;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Returns false with FailureReason set when the slope or the regions cannot be built;
        /// otherwise it returns the combined result of every section writer. Along the way it
        /// overwrites the extents _minX.._maxY from the external boundary and may add entries to
        /// _issues and edit _lstMaterialsToExport.
        /// </summary>
        private bool WriteScenarioFile(SimpleFileWriter fileWriter, SlideSectionPlaneNodeData scenario)
        {
            // The role-to-contours map is wrapped read-only because it is shared by the boundaries
            // collector and by every role query below.
            var roleToContoursDict = new System.Collections.ObjectModel.ReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>>(scenario.GeometryTo2DContoursInWorldSpace());

            var boundariesCollector = new PropertyBoundariesCollector(roleToContoursDict, scenario);
            // Property contours are taken for _currentStage only, the same stage used for the
            // boundary vertices on the next line.
            var propertiesToContours = boundariesCollector.GetContours(_currentStage);
            // verticesDictionary starts with the stage's boundary vertices, collected using
            // _epsilon. Later clipping steps append to it, so its indices are final only after the
            // last GetClipped call.
            var verticesDictionary = boundariesCollector.CollectBounariesVertices(_currentStage, _epsilon);

            var propertyStagedContours = CollectBoundaries(new ReadOnlyDictionary<PropertyData, List<PolygonWithHoles>>(propertiesToContours)); //separate the properties to make sure region mesh is valid

            // Gathers the water, result, surface, weak-layer, anisotropic, tension-crack and bolt
            // polylines so the boundary clean-up can account for them alongside the property
            // contours.
            List<List<System.Windows.Point>> lstDefinedOtherBoundaries = new List<List<System.Windows.Point>>();

            // Track discarded surfaces
            HashSet<string> discardedWaterSurfaceUIDs = new HashSet<string>();

            //WATER TABLE
            var roleToContoursDict_WaterSurface = CollectGeometriesByRole(roleToContoursDict, CAD3DGraph.WATERSURFACE_ROLE);
            var waterSurfaces = ConvertContoursToLstPts(roleToContoursDict_WaterSurface, propertyStagedContours, false); //dont care about the marked broken contours...
            // Water surfaces the section split into several pieces are removed from the list and
            // their UIDs kept, so materials pointing at them can be cleaned up before materials
            // are written.
            var discardedWaterSurfaceUIDs_temp = FilterBrokenSurfaces(ref waterSurfaces, "Water Surface");
            discardedWaterSurfaceUIDs.UnionWith(discardedWaterSurfaceUIDs_temp);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, waterSurfaces);

            //RESULTS
            var resultRoles = new List<string> { CAD3DGraph.RESULT_ROLE };
            // Result-role contours feed both the boundaries and, when _exportFailureSurface is
            // set, the written surfaces.
            var roleToContoursDict_Results = CollectGeometriesByRoles(roleToContoursDict, resultRoles);
            var resultSurfaces = ConvertContoursToLstPts(roleToContoursDict_Results, propertyStagedContours, false); //if the result surface is cut into multiple pieces, dont hide the rest
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, resultSurfaces);

            //SURFACES
            var surfaceRoles = new List<string> { CAD3DGraph.SURFACE_ROLE };
            var roleToContoursDict_Surfaces = CollectGeometriesByRoles(roleToContoursDict, surfaceRoles);
            var definedOtherSurfaces = ConvertContoursToLstPts(roleToContoursDict_Surfaces, propertyStagedContours, false);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, definedOtherSurfaces);

            //WEAK LAYERS
            var roleToContoursDict_WeakLayers = CollectGeometriesByRole(roleToContoursDict, CAD3DGraph.WEAKLAYERSURFACE_ROLE);
            var weakLayers = ConvertContoursToLstPts(roleToContoursDict_WeakLayers, propertyStagedContours, false);
            var discardedWeakLayerUIDs = FilterBrokenSurfaces(ref weakLayers, "Weak Layer");
            discardedWaterSurfaceUIDs.UnionWith(discardedWeakLayerUIDs);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, weakLayers);

            //ANISOTROPIC
            var roleToContoursDict_Aniso = CollectGeometriesByRole(roleToContoursDict, CAD3DGraph.ANISOTROPICSURFACE_ROLE);
            var anisotropicSurfaces = ConvertContoursToLstPts(roleToContoursDict_Aniso, propertyStagedContours, true);
            var discardedAnisoUIDs = FilterBrokenSurfaces(ref anisotropicSurfaces, "Anisotropic Surface");
            discardedWaterSurfaceUIDs.UnionWith(discardedAnisoUIDs);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, anisotropicSurfaces);

            //TENSION CRACKS
            var roleToContoursDict_TC = CollectGeometriesByRole(roleToContoursDict, CAD3DGraph.TENSIONCRACK_ROLE);
            // Tension cracks are not checked for splitting; every piece is kept and later clipped
            // on its own.
            var tensionCracks = ConvertContoursToLstPts(roleToContoursDict_TC, propertyStagedContours, false);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, tensionCracks);

            //LOADS
            var loads = CollectGeometryNodes(roleToContoursDict, CAD3DGraph.LOAD_ROLE);
            var roleToContoursDict_Bolts = CollectGeometriesByRole(roleToContoursDict, CAD3DGraph.BOLT_ROLE);
            // Bolt contours become the anchors written later and also count as boundaries.
            var anchors = ConvertContoursToLstPts(roleToContoursDict_Bolts, propertyStagedContours, false);
            AddToOtherBoundaries(ref lstDefinedOtherBoundaries, anchors);

            List<System.Windows.Point> externalBoundary = null;
            List<List<System.Windows.Point>> lstBoundaries = null;
            // Must run after all the role lists above are built, since it consumes
            // lstDefinedOtherBoundaries. It produces the external boundary and the inner boundary
            // list used by every later step.
            GeometryCleanUpAndProduceCorrectBoundaries(verticesDictionary, propertyStagedContours, out externalBoundary, out lstBoundaries, lstDefinedOtherBoundaries);

            // Extents start at opposite sentinels so the first point sets them; with an empty
            // external boundary they stay at double.MaxValue and double.MinValue. Example: points
            // (0,0), (10,5), (4,-2) give min (0,-2) and max (10,5).
            _minX = double.MaxValue;
            _minY = double.MaxValue;
            _maxX = double.MinValue;
            _maxY = double.MinValue;
            foreach (var bpt in externalBoundary)
            {
                _minX = Math.Min(_minX, bpt.X);
                _minY = Math.Min(_minY, bpt.Y);

                _maxX = Math.Max(_maxX, bpt.X);
                _maxY = Math.Max(_maxY, bpt.Y);
            }

            // Clipping weak layers adds their cut points to verticesDictionary, so this must
            // happen before the vertices are written.
            var clippedWeakLayers = GetClippedWeakLayers(weakLayers, externalBoundary, ref verticesDictionary);

            //USER DEFINED SURFACES
            Tuple<GeometryNode, List<System.Windows.Point>> userSurface = null;
            List<int> userSurface2D = new List<int>();
            List<Tuple<GeometryNode, List<System.Windows.Point>>> resultSurfacesHack = new List<Tuple<GeometryNode, List<System.Windows.Point>>>();
            // resultSurfacesHack collects the polylines written as surfaces: the chosen user
            // surface in manual searching, plus all result surfaces when _exportFailureSurface is
            // set.
            if (_project.SurfOptions.IsManualSearching)
            {
                // The preferred match is the surface-role entry whose first PropertyData ID equals
                // _selectedUserDefinedSurfaceID; the next statement falls back to the first
                // surface-role entry.
                userSurface = definedOtherSurfaces.FirstOrDefault(n => n.Item1.Role == CAD3DGraph.SURFACE_ROLE && n.Item1.AppliedProperties.GetFirstOfType<PropertyData>().ID == this._selectedUserDefinedSurfaceID);
                if (userSurface == null)
                {
                    userSurface = definedOtherSurfaces.FirstOrDefault(n => n.Item1.Role == CAD3DGraph.SURFACE_ROLE);
                }
                // Called even when no surface was found; with a null surface it returns an empty
                // list, and that list is what the slip surface options receive.
                userSurface2D = GetClippedUserDefinedSurface(userSurface, externalBoundary, ref verticesDictionary);
                if (userSurface != null)
                {
                    resultSurfacesHack.Add(userSurface);
                }
            }
            if (this._exportFailureSurface)
            {
                resultSurfacesHack.AddRange(resultSurfaces);
            }
            // All gathered surfaces are clipped to the external boundary, each piece adding its
            // vertices to verticesDictionary.
            var userResultSurfaces = GetClippedUserDefinedSurfaces(resultSurfacesHack, externalBoundary, ref verticesDictionary);

            //TENSION CRACKS
            var clippedTensionCracks = GetClippedTensionCracks(tensionCracks, externalBoundary, ref verticesDictionary);

            List<int> slopeCells;
            List<Tuple<System.Windows.Point, System.Windows.Point>> lstPts;
            List<int> exteriorCells;
            // Slope and exterior cells come back as one-based vertex ids; lstPts holds the
            // segments written as slope limits unless they are replaced below.
            if (!CalculateSlopeAndExterior(externalBoundary, verticesDictionary, out slopeCells, out lstPts, out exteriorCells))
            {
                FailureReason = "Error: Unable to export due to inability to create slope.";
                return false;
            }

            //SLOPE LIMITS
            Func<int, System.Windows.Point> getFromIdFunc = (id) =>
            {
                // Vertex ids are one-based (see GetVertexIndices), so id 1 maps to dictionary
                // position 0.
                return verticesDictionary[id - 1];
            };


            // All five slope-limit roles are gathered here. These lines are not added to the
            // boundary list, which the clean-up has already consumed.
            var slopeLimitRoles = new List<string> { CAD3DGraph.SLOPELIMIT_ROLE, CAD3DGraph.SLOPELIMITAREA_ROLE, CAD3DGraph.SLOPELIMITENTITY_ROLE, CAD3DGraph.SLOPELIMITNPSURFACE_ROLE, CAD3DGraph.SLOPELIMITZSURFACE_ROLE };
            var roleToContoursDict_Slopes = CollectGeometriesByRoles(roleToContoursDict, slopeLimitRoles);
            var slopeLimits = ConvertContoursToLstPts(roleToContoursDict_Slopes, propertyStagedContours, false);
            System.Windows.Point slModelLineStart;
            System.Windows.Point slModelLineEnd;
            // The inside-3D-limit check is attempted only when at least one slope-limit node has
            // the Model3D limit type; the && keeps it from running otherwise.
            if (slopeLimits.Select(g => g.Item1).OfType<SlopeLimitGeometryNode>().Where(n => CAD3DGraph.IsSlopeLimitRole(n.Role) && n.current_property.LimitType == SlopeLimitData.SlopeLimitType.Model3D).Any()
                && GetSlopeLimitsFromCompletelyInside3DLimit(slopeLimits, slopeCells, verticesDictionary, out slModelLineStart, out slModelLineEnd))
            {//a 3D limit lies completely inside the 2D section: use its line as the only slope limit
                lstPts.Clear();
                lstPts.Add(new Tuple<System.Windows.Point, System.Windows.Point>(slModelLineStart, slModelLineEnd));
            }

            // Determine slope direction (do this before WriteSlope)
            var isLeftToRight = true;
            // The default is left to right. Auto derives the direction from the slope cell points,
            // RightToLeft forces false, and any other setting keeps true.
            if ((scenario == null || scenario.SlopeFailureDirection == SlideSectionPlaneNodeData.SlopeDirection.Auto))
            {
                // The Select is lazy, so vertex lookups happen only when
                // DetermineSlopeDirectionFromGeometry enumerates it.
                var polygons = slopeCells.Select(id => getFromIdFunc(id));
                if (scenario.SlopeFailureDirection == SlideSectionPlaneNodeData.SlopeDirection.Auto)
                {
                    DetermineSlopeDirectionFromGeometry(polygons, out isLeftToRight);
                }
            }
            else if (scenario.SlopeFailureDirection == SlideSectionPlaneNodeData.SlopeDirection.RightToLeft)
            {
                isLeftToRight = false;

            }

            // Clean up material references to discarded surfaces before writing materials
            CleanupMaterialReferencesToDiscardedSurfaces(discardedWaterSurfaceUIDs_temp, discardedAnisoUIDs);

            //at least one cell is required... write slip surface helper joins the first polyline to the second polyline
            List<Tuple<int, int, int, int, String>> regions = null;
            // GetCells builds the regions from the property contours and boundaries; if it fails,
            // the export is aborted with the same reason as the slope failure.
            if (!GetCells(propertiesToContours, verticesDictionary, scenario, externalBoundary, lstBoundaries, out regions))
            {
                FailureReason = "Error: Unable to export due to inability to create slope.";
                return false;
            }

            //write to file
            bool bRet = WriteScenarioModelDescription(fileWriter, isLeftToRight, scenario.sectionExportID);

            // &= on bool does not short-circuit, so every writer still runs after an earlier one
            // returns false; the overall result is false if any of them failed.
            bRet &= WriteSideForceFunction(fileWriter); //exporter needs to know if there are piecewise sideforce functions, so it knows if it has to export functions (upon failure to export functions)

            // Material output reflects the reference cleanup done just before the regions were
            // built.
            bRet &= WriteMaterialsScenario(fileWriter, waterSurfaces, anisotropicSurfaces); //for multistage wrt, need to know exactly how to handle strength for disabled strengths...

            bRet &= Write3DSectionalInfo(fileWriter, scenario);

            bRet &= WriteDesignStandards(fileWriter);

            bRet &= WriteProbabilityAnalysis(fileWriter);

            // Written after all clipping has finished, so the vertex list includes the points
            // referenced by the weak layers, tension cracks and surfaces written afterwards.
            bRet &= WriteVertices(fileWriter, verticesDictionary);

            bRet &= WriteCells(fileWriter, regions);

            // Groundwater gets the unclipped water surfaces together with the vertex dictionary
            // and the external boundary.
            bRet &= WriteGroundwater(fileWriter, waterSurfaces, verticesDictionary, externalBoundary, scenario);

            bRet &= WriteTensionCracks(fileWriter, clippedTensionCracks);

            bRet &= WriteGenAnisoAdvancedOptions(fileWriter);

            bRet &= WriteAnisotropicSurfaces(fileWriter, anisotropicSurfaces, verticesDictionary, scenario);

            bRet &= WriteWeakLayers(fileWriter, clippedWeakLayers);

            bRet &= WriteSlope(fileWriter, slopeCells);

            bRet &= WriteCircularNonCircularAnalysisSlices(fileWriter);

            bRet &= WriteExterior(fileWriter, exteriorCells);

            bRet &= WriteLoads(fileWriter, scenario, loads);

            bRet &= WriteAnchors(fileWriter, anchors);

            bRet &= WriteSlopeLimits(fileWriter, lstPts);

            // WriteGrids takes the opposite flag, true when the failure direction is right to
            // left.
            bRet &= WriteGrids(fileWriter, slopeCells, verticesDictionary, !isLeftToRight);

            bRet &= WriteSurfaces(fileWriter, userResultSurfaces, verticesDictionary);

            // The slip surface options receive both the chosen surface's points and its clipped
            // one-based vertex ids.
            bRet &= WriteSlipSurfaceOptions(fileWriter, userSurface, userSurface2D, verticesDictionary);

            bRet &= WriteStatsMaterials(fileWriter);

            bRet &= WriteStatsBolts(fileWriter);

            bRet &= WriteStatsSeismic(fileWriter);

            bRet &= WriteInterface(fileWriter);

            bRet &= WriteGSIParameters(fileWriter);

            bRet &= WritePropertyColors(fileWriter);

            // Geometry info is the last section and carries the external boundary and the inner
            // boundaries.
            bRet &= WriteGeometryInfo(fileWriter, externalBoundary, lstBoundaries);

            return bRet;
        }

        /// <summary>
        /// Appends each tuple's point list in order; the geometry nodes are dropped.
        /// </summary>
        private void AddToOtherBoundaries(ref List<List<System.Windows.Point>> otherBoundaries, List<Tuple<GeometryNode, List<System.Windows.Point>>> tuples)
        {
            foreach (var t in tuples)
            {
                otherBoundaries.Add(t.Item2);
            }
        }

        // Returns a set of DataUUIDs for discarded surfaces for material reference cleanup
        private HashSet<string> FilterBrokenSurfaces(ref List<Tuple<GeometryNode, List<System.Windows.Point>>> surfaces, string surfaceTypeName)
        {
            // A node counts as broken when the section produced more than one polyline for it.
            // Null or empty input returns an empty set without touching _issues.
            HashSet<string> discardedSurfaceUIDs = new HashSet<string>();

            if (surfaces == null || surfaces.Count == 0)
            {
                return discardedSurfaceUIDs;
            }

            // Count polylines per node
            Dictionary<GeometryNode, int> nodePolylineCount = new Dictionary<GeometryNode, int>();

            // Example: tuples for nodes A, B, A give counts A=2 and B=1, so only A is broken and
            // both of A's tuples are removed.
            foreach (var surface in surfaces)
            {
                if (nodePolylineCount.ContainsKey(surface.Item1))
                {
                    nodePolylineCount[surface.Item1]++;
                }
                else
                {
                    nodePolylineCount[surface.Item1] = 1;
                }
            }

            // Find broken nodes (those with multiple polylines)
            HashSet<GeometryNode> brokenNodes = new HashSet<GeometryNode>();
            List<string> brokenSurfaceNames = new List<string>();
            foreach (var kvp in nodePolylineCount)
            {
                if (kvp.Value > 1)
                {
                    brokenNodes.Add(kvp.Key);
                    discardedSurfaceUIDs.Add(kvp.Key.UID);

                    // Get surface name
                    string surfaceName = kvp.Key.Name ?? "Unknown";
                    // A null name becomes "Unknown". Names are deduplicated, so two broken nodes
                    // sharing a name appear once and count once in the message.
                    if (!brokenSurfaceNames.Contains(surfaceName))
                    {
                        brokenSurfaceNames.Add(surfaceName);
                    }
                }
            }

            // Remove all polylines for broken nodes
            if (brokenNodes.Count > 0)
            {
                // Removal is by node, so every piece of a broken surface is dropped from the
                // caller's list, not just the extra pieces.
                surfaces.RemoveAll(tuple => brokenNodes.Contains(tuple.Item1));

                // Create informative message with surface names
                string message;
                if (brokenSurfaceNames.Count == 1)
                {
                    message = $"{surfaceTypeName} \"{brokenSurfaceNames[0]}\" could not be exported because it was broken into multiple surfaces after sectioning.";
                }
                else
                {
                    message = $"{brokenSurfaceNames.Count} {surfaceTypeName}s could not be exported because they were broken into multiple surfaces after sectioning: {string.Join(", ", brokenSurfaceNames.Select(n => "\"" + n + "\""))}";
                }

                // Example: broken weak layers A and B give the key "Weak Layers" and the message
                // "2 Weak Layers could not be exported ...: "A", "B"".
                _issues[surfaceTypeName + (brokenSurfaceNames.Count > 1 ? "s" : "")] = message;
            }

            return discardedSurfaceUIDs;
        }

        // Clean up material references to surfaces that were discarded due to being broken after sectioning
        private void CleanupMaterialReferencesToDiscardedSurfaces(HashSet<string> discardedWaterSurfaceUIDs, HashSet<string> discardedAnisotropicSurfaceUIDs)
        {
            // Returns immediately when both sets are null or empty, so no "Material Surface
            // References" entry is made.
            if ((discardedWaterSurfaceUIDs == null || discardedWaterSurfaceUIDs.Count == 0) &&
                (discardedAnisotropicSurfaceUIDs == null || discardedAnisotropicSurfaceUIDs.Count == 0))
            {
                return; // Nothing to clean up
            }

            // The counters drive the message wording. waterTableReferencesRemoved counts materials
            // whose reference was cleared, while anisotropicSurfaceReferencesCleared counts
            // individual data points.
            List<string> affectedMaterialNames = new List<string>();
            int waterTableReferencesRemoved = 0;
            int anisotropicSurfaceReferencesCleared = 0;

            // Clean up material water surface references
            if (discardedWaterSurfaceUIDs != null && discardedWaterSurfaceUIDs.Count > 0)
            {
                foreach (var material in _lstMaterialsToExport)
                {
                    // Only non-empty WaterSurfaceID values are checked, and a cleared reference is
                    // set to an empty string rather than null.
                    if (!string.IsNullOrEmpty(material.WaterSurfaceID) &&
                        discardedWaterSurfaceUIDs.Contains(material.WaterSurfaceID))
                    {
                        // Clear the reference
                        material.WaterSurfaceID = "";
                        waterTableReferencesRemoved++;

                        // Track affected material names
                        if (!affectedMaterialNames.Contains(material.Name))
                        {
                            affectedMaterialNames.Add(material.Name);
                        }
                    }
                }
            }

            // Clean up generalized anisotropic function anisotropic surface references
            if (discardedAnisotropicSurfaceUIDs != null && discardedAnisotropicSurfaceUIDs.Count > 0)
            {
                foreach (var function in _lstNewGeneralizedAnisotropicFunctions)
                {
                    // Functions that are null or have no data points are skipped.
                    if (function?.DataPoints != null)
                    {
                        bool functionModified = false;

                        foreach (var dataPoint in function.DataPoints)
                        {
                            // Each matching data point switches its whole function to DIP_DIPDIR
                            // and has both its surface id and name cleared.
                            if (!string.IsNullOrEmpty(dataPoint.SurfaceID) &&
                                discardedAnisotropicSurfaceUIDs.Contains(dataPoint.SurfaceID))
                            {
                                // Change to DIP_DIPDIR mode to avoid needing this reference anymore
                                function.anisotropyDefinition = AnisotropyDefinition.DIP_DIPDIR;

                                // Clear the reference
                                dataPoint.SurfaceID = "";
                                dataPoint.SurfaceName = "";
                                anisotropicSurfaceReferencesCleared++;
                                functionModified = true;
                            }
                        }

                        // If this function was modified, track materials that use it
                        if (functionModified)
                        {
                            // Find materials that use this function
                            foreach (var material in _lstMaterialsToExport)
                            {
                                // A material counts as using the function when its strength at
                                // index 13 is a GeneralizedAnisotropicStrength whose
                                // SelectedFunctionID equals the function's UUID; IsValidIndex
                                // guards shorter strength lists.
                                if (material.Strengths != null &&
                                    material.Strengths.IsValidIndex(13))
                                {
                                    var genAnisoStrength = material.Strengths[13] as GeneralizedAnisotropicStrength;
                                    if (genAnisoStrength != null && genAnisoStrength.SelectedFunctionID == function.UUID)
                                    {
                                        if (!affectedMaterialNames.Contains(material.Name))
                                        {
                                            affectedMaterialNames.Add(material.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Report cleanup actions to Issues dictionary
            if (waterTableReferencesRemoved > 0 || anisotropicSurfaceReferencesCleared > 0)
            {
                var issueParts = new List<string>();

                if (waterTableReferencesRemoved > 0)
                {
                    // Pluralization example: a count of 1 gives "1 material had water table
                    // reference removed because the referenced surface was broken...", while 3
                    // gives "3 materials had water table references removed because the referenced
                    // surfaces were broken...".
                    string waterIssue = $"{waterTableReferencesRemoved} material{(waterTableReferencesRemoved > 1 ? "s" : "")} had water table reference{(waterTableReferencesRemoved > 1 ? "s" : "")} removed because the referenced surface{(waterTableReferencesRemoved > 1 ? "s" : "")} {(waterTableReferencesRemoved > 1 ? "were" : "was")} broken and could not be exported.";
                    issueParts.Add(waterIssue);
                }

                if (anisotropicSurfaceReferencesCleared > 0)
                {
                    string anisotropicIssue = $"{anisotropicSurfaceReferencesCleared} anisotropic surface reference{(anisotropicSurfaceReferencesCleared > 1 ? "s" : "")} in generalized anisotropic function{(anisotropicSurfaceReferencesCleared > 1 ? "s" : "")} had to be removed because the referenced surface{(anisotropicSurfaceReferencesCleared > 1 ? "s" : "")} {(anisotropicSurfaceReferencesCleared > 1 ? "were" : "was")} broken and could not be exported.";
                    issueParts.Add(anisotropicIssue);
                }

                // Add affected material names if any
                if (affectedMaterialNames.Count > 0)
                {
                    // Affected names are listed quoted and comma-separated, each once, whether the
                    // material came from the water or the anisotropic pass.
                    string affectedMaterialsList = string.Join(", ", affectedMaterialNames.Select(n => "\"" + n + "\""));
                    string affectedMaterialsMsg = $"Affected material{(affectedMaterialNames.Count > 1 ? "s" : "")}: {affectedMaterialsList}";
                    issueParts.Add(affectedMaterialsMsg);
                }

                // The parts are joined with spaces into one entry under a fixed key, so all
                // cleanup details from one call end up in a single issue.
                string fullIssueMessage = string.Join(" ", issueParts);
                _issues["Material Surface References"] = fullIssueMessage;
            }
        }

        /// <summary>
        /// Writes a "circular analysis" and a "noncircular analysis" block, each with an indented
        /// slices line from NumColumns followed by a blank line; NumColumns 50 gives "slices: 50".
        /// It always returns true.
        /// </summary>
        private bool WriteCircularNonCircularAnalysisSlices(SimpleFileWriter fileWriter)
        {
            var sectionNames = new List<string>() { "circular analysis", "noncircular analysis" };
            foreach (var sectionName in sectionNames)
            {
                fileWriter.WriteLine(sectionName + ":");
                fileWriter.AddOneIndent();
                fileWriter.WriteLine("slices: " + _project.AnalysisSetting.NumColumns.ToString());
                fileWriter.RemoveOneIndent();
                fileWriter.WriteLine("");
            }

            return true;
        }

        /// <summary>
        /// Each result tuple holds one piece's one-based vertex indices, the weak layer's one-based
        /// material index in _lstMaterialsToExport and its Suppress flag. Returns an empty list if
        /// any argument is null, and nodes of other types are skipped.
        /// </summary>
        private List<Tuple<List<int>, int, bool>> GetClippedWeakLayers(List<Tuple<GeometryNode, List<System.Windows.Point>>> weakLayers, List<System.Windows.Point> externalBoundary, ref UniqueVertexDictionary verticesDictionary)
        {
            List<Tuple<List<int>, int, bool>> clippedWeakLayers = new List<Tuple<List<int>, int, bool>>();
            if (weakLayers != null && externalBoundary != null && verticesDictionary != null)
            {
                foreach (var wl in weakLayers)
                {
                    PropertyData wlProperty;
                    if (wl.Item1 is WeakLayerSurfaceGeometryNode)
                    {
                        wlProperty = (wl.Item1 as WeakLayerSurfaceGeometryNode).current_property;
                    }
                    else if (wl.Item1 is WeakLayerSurfaceByLocationNode)
                    {
                        wlProperty = (wl.Item1 as WeakLayerSurfaceByLocationNode).current_property;
                    }
                    else
                    {
                        continue; //do nothing, is not a weaklayer
                    }

                    // The property is read as WeakLayerSurfaceData for MaterialID and Suppress,
                    // and both values are shared by every clipped piece of this layer.
                    var wlMaterialIndex = GetOneBasedPropertyIndexFromLst((wlProperty as WeakLayerSurfaceData).MaterialID, _lstMaterialsToExport);
                    var suppress = (wlProperty as WeakLayerSurfaceData).Suppress;

                    // One polyline may clip into several pieces inside the external boundary; each
                    // piece becomes its own entry with the same material.
                    var clippedWLs = Geometry2DHelper.ClipPolylineInRegion(wl.Item2, externalBoundary, _epsilon);
                    foreach (var clippedWL in clippedWLs)
                    {
                        var wlToUse = clippedWL;
                        OrderPointsLeftToRight(ref wlToUse);

                        // GetVertexIndices may grow verticesDictionary with the piece's new
                        // points.
                        clippedWeakLayers.Add(Tuple.Create(GetVertexIndices(wlToUse, ref verticesDictionary), wlMaterialIndex, suppress));
                    }
                }
            }

            return clippedWeakLayers;
        }


        /// <summary>
        /// Clips every given polyline and keeps all pieces, each oriented left to right and
        /// converted to one-based indices. Unlike the single-surface variant, it raises no issue
        /// when nothing lies inside.
        /// </summary>
        private List<List<int>> GetClippedUserDefinedSurfaces(List<Tuple<GeometryNode, List<System.Windows.Point>>> resultSurfaces, List<System.Windows.Point> externalBoundary, ref UniqueVertexDictionary verticesDictionary)
        {
            List<List<int>> clippedSurfaces = new List<List<int>>();
            if (resultSurfaces != null && externalBoundary != null && verticesDictionary != null)
            {
                foreach (var surf in resultSurfaces)
                {
                    var clippedSurfs = Geometry2DHelper.ClipPolylineInRegion(surf.Item2, externalBoundary, _epsilon);
                    foreach (var clippedSurf in clippedSurfs)
                    {
                        var surfToUse = clippedSurf;
                        OrderPointsLeftToRight(ref surfToUse);

                        clippedSurfaces.Add(GetVertexIndices(surfToUse, ref verticesDictionary));
                    }
                }
            }

            return clippedSurfaces;
        }

        /// <summary>
        /// Uses only the first clipped piece. If the surface has no piece inside the boundary, an
        /// issue is added and an empty list is returned; null arguments also give an empty list,
        /// without an issue.
        /// </summary>
        private List<int> GetClippedUserDefinedSurface(Tuple<GeometryNode, List<System.Windows.Point>> userSurface, List<System.Windows.Point> externalBoundary, ref UniqueVertexDictionary verticesDictionary)
        {
            List<int> convertedUserSurface = new List<int>();
            if (userSurface != null && externalBoundary != null && verticesDictionary != null)
            {
                var clippedUserSurfs = Geometry2DHelper.ClipPolylineInRegion(userSurface.Item2, externalBoundary, _epsilon);

                // FirstOrDefault returns null when clipping yields no pieces, which triggers the
                // issue below.
                var firstClippedUserSurf = clippedUserSurfs.FirstOrDefault();

                if (firstClippedUserSurf == null)
                {
                    this.Issues.Add("User Defined Does Not Intersect", "User Defined Surface does not intersect properly with the 2D section. Surface will not be exported.");

                    return convertedUserSurface;
                }

                var clippedUserSurfToUse = firstClippedUserSurf;
                OrderPointsLeftToRight(ref clippedUserSurfToUse);

                convertedUserSurface = GetVertexIndices(clippedUserSurfToUse, ref verticesDictionary);
            }

            return convertedUserSurface;
        }

        /// <summary>
        /// Works like the weak-layer version but pairs each piece with the crack's property read as
        /// TensionCrackData, which is null if the property is of another type.
        /// </summary>
        private List<Tuple<List<int>, TensionCrackData>> GetClippedTensionCracks(List<Tuple<GeometryNode, List<System.Windows.Point>>> tensionCracks, List<System.Windows.Point> externalBoundary, ref UniqueVertexDictionary verticesDictionary)
        {
            List<Tuple<List<int>, TensionCrackData>> clippedTensionCracks = new List<Tuple<List<int>, TensionCrackData>>();
            if (tensionCracks != null && externalBoundary != null && verticesDictionary != null)
            {
                foreach (var tc in tensionCracks)
                {
                    PropertyData tcProperty;
                    if (tc.Item1 is TensionCrackGeometryNode)
                    {
                        tcProperty = (tc.Item1 as TensionCrackGeometryNode).current_property;
                    }
                    else if (tc.Item1 is TensionCrackByLocationNode)
                    {
                        tcProperty = (tc.Item1 as TensionCrackByLocationNode).current_property;
                    }
                    else
                    {
                        continue; //do nothing, is not a tension crack
                    }

                    var clippedTCs = Geometry2DHelper.ClipPolylineInRegion(tc.Item2, externalBoundary, _epsilon);
                    foreach (var clippedTC in clippedTCs)
                    {
                        var tcToUse = clippedTC;
                        OrderPointsLeftToRight(ref tcToUse);

                        clippedTensionCracks.Add(Tuple.Create(GetVertexIndices(tcToUse, ref verticesDictionary), tcProperty as TensionCrackData));
                    }
                }
            }

            return clippedTensionCracks;
        }

        /// <summary>
        /// Reverses the list in place when its first point lies right of its last, swapping ends
        /// toward the middle. Example: X values 5,3,1 swap positions 0 and 2 in count/2 = 1 pass to
        /// give 1,3,5. Lists with fewer than two points, or with equal end X values, are left
        /// unchanged.
        /// </summary>
        private void OrderPointsLeftToRight(ref IList<System.Windows.Point> surface)
        {
            int count = surface.Count;
            if (count >= 2)
            {
                if (surface.First().X > surface.Last().X)
                {
                    for (int i = 0; i < count / 2; i++)
                    {
                        var pt1 = surface[i];
                        var pt2 = surface[count - 1 - i];
                        surface[i] = pt2;
                        surface[count - 1 - i] = pt1;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each point to its one-based position in verticesDictionary, adding points not yet
        /// present. Example: with 10 vertices stored, a new point is added and gets 11, while a
        /// point already at position 3 gets 4. The id - 1 lookup in WriteScenarioFile relies on
        /// this numbering.
        /// </summary>
        private List<int> GetVertexIndices(IList<System.Windows.Point> surface, ref UniqueVertexDictionary verticesDictionary)
        {
            List<int> indicies = new List<int>();

            foreach (var pt in surface)
            {
                if (!verticesDictionary.Contains(pt))
                {
                    verticesDictionary.Add(pt);
                }

                // IndexOf is zero-based, and adding 1 gives the one-based id used in the output.
                var idx = verticesDictionary.IndexOf(pt) + 1;
                indicies.Add(idx);
            }

            return indicies;
        }

        /// <summary>
        /// Returns the keys whose Role exactly equals role, in the map's enumeration order; each
        /// key is cast to CAD3DNode for the check.
        /// </summary>
        private List<GeometryNode> CollectGeometryNodes(IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> gnToContoursDict, string role)
        {
            var geometryNodes = new List<GeometryNode>();
            foreach (var g in gnToContoursDict)
            {
                if (((CAD3DNode)g.Key).Role == role)
                {
                    geometryNodes.Add(g.Key);
                }
            }

            return geometryNodes;
        }
    }
}
