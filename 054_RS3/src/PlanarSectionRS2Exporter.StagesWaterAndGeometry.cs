using LORRAVIA;
using devDept.Geometry;
using RFCCollections;
using EvviVik;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        void WriteTimeUnitsAndStages()
        {
            _fw.WriteLine("stages and time:");
            _fw.AddOneIndent();
            _fw.WriteLine("stage time units: \"" + _project.Units.time(Units.LabelLength.SHORT) + "\"");
            _fw.WriteLine("metric permeability: \"" + Units.PermeabilityMetricToString(_project.Units.Permeability_Metric, Units.LabelLength.SHORT) + "\"");
            _fw.WriteLine("imperial permeability: \"" + Units.PermeabilityImperialToString(_project.Units.Permeability_Imperial, Units.LabelLength.SHORT) + "\"");
            _fw.Item("time defined by date", "no");
            _fw.Item("num stages", _project.NumStages);
            _fw.Item("last id", 0);
            int i = 1;
            foreach (Stage st in _project.Stages)
            {
                string stStageName = "\"" + st.Name + "\"";
                
                _fw.StartSection("stage " + i); // can have more than 1 digit
                _fw.Item("name", stStageName); // RS Stage name

                _fw.Item("time", st.Time);
                // The section header counts from 1 but the id written here counts from 0, so
                // "stage 1" carries id 0. Anything that matches stages by id has to use this
                // zero-based value.
                _fw.Item("id", i - 1);

                //GW method
                int pwp_type = 0;
                // Maps the stage's groundwater method to the numeric pwp_type code. A method not
                // listed here falls through and keeps 0, the same code as steady state.
                switch (RS3Stage.GetGWMethod(st))
                {
                    case GWMethod.GW_NONE:
                        pwp_type = 8;
                        break;
                    case GWMethod.GW_STEADYSTATE:
                        pwp_type = 5;
                        break;
                    case GWMethod.GW_SURFACES:
                        pwp_type = 0;
                        break;
                    case GWMethod.GW_TRANSIENT:
                        pwp_type = 6;
                        break;
                }
                _fw.Item("pwp_type", pwp_type);

                // stage dynamic parameter
                _fw.Item("dynamic", RS3Stage.IsStageDynamic(st) ? "yes" : "no");

                // always 0/Combined for now
                _fw.Item("drained_option", 0);
                _fw.EndSection();
                i++;
            }
            _fw.RemoveOneIndent();
        }

        bool WriteGroundWaterSetup()
        {
            GroundwaterSettings gwsettings = _project.GWSetting;
            _fw.WriteLine("\ngroundwater setup:");
            _fw.AddOneIndent();

            _fw.Item("tolerance_ss", gwsettings.Tolerance);
            _fw.Item("iterations_ss", gwsettings.max_num_iterations);
            _fw.Item("tolerance_tt", gwsettings.Tolerance);
            _fw.Item("iterations_tt", gwsettings.max_num_iterations);
            _fw.Item("scale_tol_ss", gwsettings.is_scale_tolerance ? "yes" : "no");
            _fw.Item("scale_tol_tt", gwsettings.is_scale_tolerance ? "yes" : "no");
            _fw.Item("time_steps_tt", gwsettings.TimeSteps);

            // Previous Version of GWSettings.GWMethod has an issue.  Currently the enumerated
            // values are 0 - NONE, 1 - STEADYSTATE, 2 - FINITEELEMENT, 3 - TRANSIENT.  This was a mistake and caused serialization issues
            // as steady state and FE are now swapped.  There was an attempt to keep same serialization order as before to avoid issues
            // with added handling here.  Now the issue has been fixed in RS3 to prevent future similar mistakes.
            string gw_type = "";
            // A method not listed here leaves gw_type as an empty string, so the item is written
            // with no value.
            switch (gwsettings.Method)
            {
                case GWMethod.GW_NONE:
                    gw_type = "\"None\"";
                    break;
                case GWMethod.GW_STEADYSTATE:
                    gw_type = "\"Finite Element Analysis\"";
                    break;
                case GWMethod.GW_SURFACES:
                    gw_type = "\"Static Analysis\"";
                    break;
                case GWMethod.GW_TRANSIENT:
                    gw_type = "\"Transient\"";
                    break;
            }

            _fw.Item("gw_type", gw_type);

            _fw.Item("pore_fluid_uw", gwsettings.PoreFluidWeight);

            _fw.RemoveOneIndent();
            return true;
        }

        bool WriteDynamicSettings()
        {
            DynamicProperties dynsettings = _project.DynamicSetting;

            _fw.WriteLine("\ndynamic settings:");
            _fw.AddOneIndent();

            // deal parameters may be enable/disable by user later
            _fw.Item("dynamic_m_isDynamicAnalysis", dynsettings.is_dynamic_on != false ? 1: 0);
            // Each flag is written as 1 or 0. A true setting gives 1 and a false one gives 0.
            _fw.Item("dynamic_m_alphaMOrFreq1", dynsettings.is_alpha_m_on != false ? 1 : 0);
            _fw.Item("dynamic_m_timeHistoryAutoOrTimeStep",  dynsettings.is_time1970_on != false  ? 1 : 0 );
            // This flag is inverted relative to the others: 1 is written when is_implicit is
            // false, so 1 means explicit integration.
            _fw.Item("dynamic_m_integrateExplicitOrImplicit", dynsettings.is_implicit == false ?  1 : 0);

            //m_alphaM
            _fw.Item("dynamic_m_alphaM", dynsettings.alpha_m);
            //m_betaK
            _fw.Item("dynamic_m_betaK", dynsettings.betta_k);
            //m_frequency1
            _fw.Item("dynamic_m_frequency1", dynsettings.frequency1);
            //m_frequency2
            _fw.Item("dynamic_m_frequency2", dynsettings.frequency2);
            //m_damp1
            _fw.Item("dynamic_m_damp1", dynsettings.damping_ratio1);
            //m_damp2
            _fw.Item("dynamic_m_damp2", dynsettings.damping_ratio2);
            //m_dt
            _fw.Item("dynamic_m_time_step", dynsettings.time_step_s);
            //num_time_steps
            _fw.Item("dynamic_m_num_time_steps", dynsettings.num_time_steps);
            //m_gamma
            _fw.Item("dynamic_m_gamma", dynsettings.gamma);

            _fw.RemoveOneIndent();
            return true;
        }

        void WriteAnisotropicSurfaces()
        {
            // RS3 assumption.  The initial stage has unique anisotropic material data.
            List<List<Point>> anisoBoundaries = new List<List<Point>>();
            foreach (var kv in _anisoSurfaces)
            {
                // Surface properties are read from the first stage only. Later stages cannot
                // change the name or type of an anisotropic surface in the output.
                AnisotropicSurfaceData anisoData = kv.Key.AppliedProperties[_project.Stages[0]] as AnisotropicSurfaceData;
                string anisoName = anisoData.Name;

                // assuming only 1 external boundary per anisotropic surface node.
                // holes while outside analysis region will still make it into RS2
                // at some point and thus would need this insurance.
                var points = kv.Value[0].Boundary;
                anisoBoundaries.Add(points);
            }

            _fw.StartSection("anisotropic surfaces");
            _fw.Item("num anisotropic surfaces", anisoBoundaries.Count);
            for (int i = 0; i < anisoBoundaries.Count; i++)
            {
                _fw.StartSection("anisotropic surface " + (i + 1));
                // A new GUID is generated on every export, so unique_id values differ between two
                // exports of the same model.
                _fw.Item("unique_id", Guid.NewGuid().ToString());
                _fw.Item("id", i + 1);
                _fw.StartSection("vertices");
                _fw.StartSection("dpoint array");
                _fw.Item("num points", anisoBoundaries[i].Count);
                for (int j = 0; j < anisoBoundaries[i].Count; j++)
                {
                    // Point keys are zero-based ("0", "1", ...), while the surface section numbers
                    // start at 1.
                    _fw.Item(j.ToString(), " " + (anisoBoundaries[i][j].X) + ", " +
                        (anisoBoundaries[i][j].Y));
                }
                _fw.EndSection();
                _fw.EndSection();
                _fw.EndSection();
            }

            _fw.EndSection();
        }

        private bool WritePiezoLines()
        {
            if (_geometryNodesWithContours == null || _project?.Stages == null ||
               !_project.Stages.Any()) return false;

            Stage firstStage = _project.Stages.First();

            // order in stage dictionary may not be first stage
            var geonodeswatersurfaces = _geometryNodesWithContours.Where((kv) => kv.Key is WaterSurfaceGeometryNode ||
                                 kv.Key is WaterSurfaceByLocationNode).ToList();

            // note RS2 does not explicitly support interior seed points, consider them
            // a type that does not apply a piezo bc in RS3
            // unordered dict storing data about active water surfaces dictionary ordered by id
            Dictionary<string, List<Point>> watersurfacepoints = new Dictionary<string, List<Point>>();

            foreach (var kv in geonodeswatersurfaces.Where((kv) =>
                        kv.Key.AppliedProperties != null && kv.Value != null && kv.Value.Any()))
            {
                PropertyData surfDataTemp;
                // A water surface with no property for the first stage, with an empty name, or
                // with an empty first boundary is left out entirely.
                if (kv.Key.AppliedProperties.TryGetValue(firstStage, out surfDataTemp))
                {
                    WaterSurfaceData surfData = surfDataTemp as WaterSurfaceData;
                    if (surfData != null && !string.IsNullOrEmpty(surfData?.Name) &&
                        kv.Value.First().Boundary != null && 
                        kv.Value.First().Boundary.Any())
                    {
                        // Surfaces are keyed by name. Two water surfaces with the same name in the
                        // first stage make Add throw.
                        watersurfacepoints.Add(surfData.Name, kv.Value.First().Boundary);
                    }
                }
            }

            _fw.WriteLine("\npiezos:");
            int numpiezos = watersurfacepoints.Count;
            // The count is written before the entries. It stays correct because the two loops
            // below together write every dictionary entry exactly once.
            _fw.WriteLine(numpiezos.ToString());

            // air water surface will not be in this dict therefore its id is skipped, avoid OrderedDictionary subclassing
            // asking for air water surface will return a null
            int idincrement = 1;

            // Known surfaces are written in _piezoIndexDict order, with ids numbered consecutively
            // from 1. A key with no matching surface is skipped and does not use up an id.
            foreach (string key in _piezoIndexDict.Keys.OfType<string>())
            {
                if (watersurfacepoints.TryGetValue(key, out List<Point> points))
                {
                    _fw.WriteLine(idincrement.ToString());
                    _fw.WriteLine(points.Count.ToString());
                    foreach (Point p in points)
                        _fw.WriteLine(p.X.ToString() + " " + p.Y.ToString());
                    // this zero is pointless, legacy RS2 junk data
                    _fw.WriteLine("0");

                    // get rid of visited keys
                    watersurfacepoints.Remove(key);
                    idincrement++;
                }
            }

            // anything remaining in the hashmap is an unattached water surface.
            // This should be the same as RS2 behavior for unattached water surface where only created after gw analysis.
            // don't add their keys to the data.
            foreach (var points in watersurfacepoints.Values)
            {
                _fw.WriteLine(idincrement.ToString());
                _fw.WriteLine(points.Count.ToString());
                foreach (Point p in points)
                    _fw.WriteLine(p.X.ToString() + " " + p.Y.ToString());
                // this zero is pointless, legacy RS2 junk data
                _fw.WriteLine("0");
                idincrement++;
            }

            return true;
        }

        bool WriteGroundWaterGrid(List<Point> externalBoundary)
        {
            SingleSectionData sectionData = _sectionData;
            ListCollectionView pwppointsetscollection =
                (ListCollectionView)_project.PWPPointSetPropsLibrary; // has its own collection view already
            // these aren't always zero!! In 3D 2.4 and above seed points may have negative and
            // positive coordinates in the local coord space, depending on where the are in the viewport.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            // The bounding box of the external boundary sets the grid extent. An empty boundary
            // leaves min at double.MaxValue and max at double.MinValue.
            foreach (var pt in externalBoundary)
            {
                minX = System.Math.Min(minX, pt.X);
                minY = System.Math.Min(minY, pt.Y);
                maxX = System.Math.Max(maxX, pt.X);
                maxY = System.Math.Max(maxY, pt.Y);
            }

            int numGridPoints = 500; // 500 by 500 grid

            _fw.WriteLine("\ngwgrids:");

            double lenX;
            double lenY;
            int numX;
            int numY;
            GetGridInfoFromBoundary(new Point(minX, minY), new Point(maxX, maxY), numGridPoints, out lenX,
                                    out lenY, out numX, out numY);
            // The constructor argument is only a starting capacity; the list is refilled for every
            // point set.
            List<Tuple<double, double, double>> pointDataFromGrid = new List<Tuple<double, double, double>>(numGridPoints);

            // any seed point data we write is specifically used by the analysis and does not need to be same as what we display
            // in Model
            Transformation seedPointLocalToGlobal = sectionData.Get2DWorldSpaceTo3DTransform();

            // The number of point sets is written first, and one grid block follows for each set.
            _fw.WriteLine(pwppointsetscollection.Count.ToString());

            // interpolate for each seed point using interpolateatpoint infrastructure.
            int id = 1;
            foreach (var pwpProp in pwppointsetscollection)
            {
                pointDataFromGrid.Clear();
                PWPPointSetData propData = (PWPPointSetData)pwpProp;

                LORRAVIAInterpolation.Interpolator pointInterpolator = new LORRAVIAInterpolation.Interpolator(propData.Is3D, propData.Plane2D_type,
                                                    propData.InterpolationMethod, _project.RS3ModelGraph.BoxMin,
                                                    _project.RS3ModelGraph.BoxMax);

                // global local transform is a big deal. This has to happen before interpolation here.
                List<InterpolationPoint> points = (from point in propData.points select new InterpolationPoint(point.point - _project.RS3ModelGraph.GlobalOffset, point.CommonValue)).ToList();

                pointInterpolator.InitializeInterpolation(points);

                // The grid size is written before its rows. With numX = 4 and numY = 3, 12 rows
                // follow.
                _fw.WriteLine((numX * numY).ToString());
                _fw.WriteLine(id++.ToString());
                _fw.WriteLine(propData.Name);
                for (int i = 0; i < numX; i++)
                {
                    for (int j = 0; j < numY; j++)
                    {
                        // x is the outer loop and y the inner one, so the row index is i * numY +
                        // j. For example, i = 1 and j = 2 with numY = 3 gives row 5.
                        Point3D gridPt = new Point3D(minX + i * lenX, minY + j * lenY, 0);

                        // interpolate to WS not local in this case because are seed points are stored fundamentally as global points.
                        Point3D globalPt = gridPt.Clone() as Point3D;
                        // The 2D section point is interpolated at its 3D location on the cut
                        // plane. The file itself keeps the 2D coordinates.
                        globalPt.TransformBy(seedPointLocalToGlobal); // is in the xy global plane

                        // GetValueUsingInterpolateAtPoint
                        double intpValue = pointInterpolator.InterpolateAtPoint(globalPt);
                        pointDataFromGrid.Add(new Tuple<double, double, double>(gridPt.X, gridPt.Y, intpValue));
                    }
                }

                if (propData != null)
                {
                    for (int i = 0; i < pointDataFromGrid.Count; i++)
                    {
                        string s = i.ToString() + ' ' +
                                   pointDataFromGrid[i].Item1.ToString() + ' ' +
                                   pointDataFromGrid[i].Item2.ToString() + ' ' +
                                   pointDataFromGrid[i].Item3.ToString();
                        _fw.WriteLine(s);
                    }

                    // whether a grid point should interior the pondedwater for that grid area (not really a full section stat.)
                    _fw.WriteLine(propData.ApplyPondedWater.ToString());

                    // NOTE: RS2's point set scale3d seed2d ordering is dependent on plane order, scale is first in xy view port, second in xz, third in yz. 
                    switch (propData.Type)
                    {
                        case PWPPointSetType.TotalHead:
                            _fw.WriteLine("2");
                            break;
                        case PWPPointSetType.PressureHead:
                            _fw.WriteLine("1");
                            break;
                        case PWPPointSetType.PorePressure:
                            _fw.WriteLine("0");
                            break;
                    }
                }
            }

            return true;
        }

        bool WriteMaterialsMesh()
        {
            int i = 0;

            if (_geometryNodesWithContours == null) return false;

            _fw.Write("\n\n");
            _fw.StartSection("materials mesh");
            // outer list is number of valid elements
            // inner list is which material applies to each stage for current element
            List<Tuple<GeometryNode, List<Point>>> nodesAndTris = new List<Tuple<GeometryNode, List<Point>>>();

            foreach (var kv in _geometryNodesWithContours)
            {
                foreach (var polyHoleGroup in kv.Value)
                {
                    // Each polygon with its holes is triangulated. Polygons that give no triangles
                    // add nothing to the element count.
                    var holetriangles = GetTriangleInContourRegion(polyHoleGroup.Boundary, polyHoleGroup.Holes);
                    if (holetriangles != null && holetriangles.Count > 0)
                    {
                        nodesAndTris.Add(Tuple.Create(kv.Key, holetriangles));
                    }
                }
            }

            _fw.Item("num elements", nodesAndTris.Count);

            // for now just always compute stages per element, can't imagine a situation where this goes wrong
            // by simply following the stage order.  However our stage dictionary can be no explicit stage order...
            _fw.Item("num valid stages", _project.NumStages);

            foreach (var kv in nodesAndTris)
            {
                var node = kv.Item1;
                var ptvec = kv.Item2;
                
                _fw.StartSection("element " + i); // 0 based
                // Only the first three points of each triangle list are written as the element
                // corners.
                _fw.Item("P1", ptvec[0].X + ", " + ptvec[0].Y);
                _fw.Item("P2", ptvec[1].X + ", " + ptvec[1].Y);
                _fw.Item("P3", ptvec[2].X + ", " + ptvec[2].Y);

                _fw.StartSection("materials");
                int stagecounter = 1;
                foreach (var stage in _project.Stages)
                {
                    // may be null in which case material is no material data (0)
                    PropertyData mat = node.AppliedProperties[stage];
                    if (mat is null)
                    {
                        // 0 means no material in this stage; library materials are numbered from
                        // 1.
                        _fw.Item("stage " + stagecounter, 0);
                    }
                    else if (mat is MaterialData)
                    {
                        int number = GetOneBasedMatIndexFromLst(mat as MaterialData,
                                _project.MaterialsLibrary);
                        _fw.Item("stage " + stagecounter, number);
                    }
                    stagecounter++;
                }
                _fw.EndSection();
                _fw.EndSection();
                i++;
            }

            _fw.EndSection();
            return true;
        }

        private bool GetExternalAndInternalBoundaries(out List<Point> externalBoundary, out List<List<Point>> interior)
        {
            // RS2 has a very specific v6 geometry format for json export, 
            // these boundaries are for that format
            externalBoundary = null;
            interior = null;
            if (_geometryNodesWithContours is null) return false;
            List<List<Point>> finalBoundaries = new List<List<Point>>();
            foreach (var kv in _geometryNodesWithContours)
            {
                GeometryNode node = kv.Key;
                // key node.. in by itself displays all of the materials and holes based
                // on the current operation(s) in display and ordered by id
                var boundaryHoleCompositeList = kv.Value;

                foreach (var compositePoly in boundaryHoleCompositeList)
                {
                    // Water surfaces and anisotropic surfaces are lines, not regions, so they are
                    // kept out of the geometry boundaries.
                    if (node.Role != CAD3DGraph.WATERSURFACE_ROLE && node.Role != CAD3DGraph.ANISOTROPICSURFACE_ROLE)
                    {
                        // regardless of order the whole external boundary in effect is the only way RS2 knows how to
                        // perform clipping operations when gw analysis is involved, so must declare as one
                        finalBoundaries.Add(compositePoly.Boundary);
                        // Every outer boundary and every hole goes into one flat list; the cleanup
                        // below decides which loop is external.
                        finalBoundaries.AddRange(compositePoly.Holes);
                    }
                }
            }

            // The cleanup splits the flat list into the single external boundary and the interior
            // boundaries.
            GeometryCleanUpAndProduceCorrectBoundaries(finalBoundaries, out externalBoundary, out interior);
            return true;
        }

        private bool WriteGeometryV6(List<Point> externalBoundary, List<List<Point>> interior)
        {
            // in the event that there is no valid closed external boundary then we should fail appropriately.
            // This is an issue RS3 has to solve on it's own, how it does so is unknown.

            int counter = 1;
            _fw.Write("\n");
            _fw.StartSection("v6 geometry");
            if (externalBoundary != null)
            {
                // The count includes the external boundary, which is always written first as
                // boundary 1. Interior boundaries follow from 2.
                _fw.Item("num boundaries", interior.Count + 1);
                WriteBoundary(counter, externalBoundary, "external", true);
                counter++;
            }
            else
            {
                _fw.Item("num boundaries", interior.Count);
            }

            foreach (var boundaryholesgroup in interior)
            {
                WriteBoundary(counter, boundaryholesgroup, "material", false);
                counter++;
            }

            _fw.EndSection();
            return true;
        }

        /// <summary>
        /// For each library function, C, Cu and Phi are interpolated onto the section grid and
        /// stored at 2D grid coordinates. Modulus is not interpolated, so the points keep whatever
        /// Modulus a new DiscreteFunctionPoints has.
        /// </summary>
        List<RS3DiscreteFunctionStrengthFunction> GetSectionDiscreteFunctionsFrom3DLibrary(IEnumerable<DiscreteFunctionStrengthFunction> projectLibrary,
                                                             double lenX, double lenY, int numX, int numY,
                                                             double minX, double minY, RFCBackgroundWorker bw)
        {
            //  a function in the discrete function library is interpolated independently for C, Cu, Phi and 
            // Mod. In otherwords four times, so 4 unique interpolations.  During the main functions write loop
            // we simply write all of the values at each grid location, which is required by RS2.
            List<RS3DiscreteFunctionStrengthFunction> sectioneddiscretefunclibrary = new List<RS3DiscreteFunctionStrengthFunction>(projectLibrary.Count());
            foreach (var function in projectLibrary)
            {
                var constrfunc = new RS3DiscreteFunctionStrengthFunction(function.UUID);
                constrfunc.DataPoints.Clear();

                // interpolation isn't something any amount of practice under 2d mode will fully mimic 3d.
                List<InterpolationPoint3DData> interpointlstc = new List<InterpolationPoint3DData>(function.DataPoints.Count);
                List<InterpolationPoint3DData> interpointlstcu = new List<InterpolationPoint3DData>(function.DataPoints.Count);
                List<InterpolationPoint3DData> interpointlstphi = new List<InterpolationPoint3DData>(function.DataPoints.Count);

                // local transform for interpolation purposes, these points in the 3d library are based on the global coordinate system not local.
                foreach (var point in function.DataPoints)
                {
                    // Library points are global, so the offset is removed here to match the
                    // interpolator's local space, as with the pore-pressure sets.
                    Point3D localpoint = point.GetAsPoint() - _project.RS3ModelGraph.GlobalOffset;
                    interpointlstc.Add(new InterpolationPoint3DData(localpoint.X, localpoint.Y, localpoint.Z, point.C));
                    interpointlstcu.Add(new InterpolationPoint3DData(localpoint.X, localpoint.Y, localpoint.Z, point.Cu));
                    interpointlstphi.Add(new InterpolationPoint3DData(localpoint.X, localpoint.Y, localpoint.Z, point.Phi));
                }

                // Keeps the long action alive between the expensive setup steps, so the progress
                // handler does not treat the work as stalled.
                bw.LongActionHandler.KeepAlive(1000);

                var interpoplc = new EvviVik.Interpolator(function.Is3D, function.Plane2D_type, function.InterpolationMethod, _project.RS3ModelGraph.BoxMin,
                                                    _project.RS3ModelGraph.BoxMax);
                interpoplc.InitializeInterpolation(interpointlstc);

                bw.LongActionHandler.KeepAlive(1000);

                var interpopcu = new EvviVik.Interpolator(function.Is3D, function.Plane2D_type, function.InterpolationMethod, _project.RS3ModelGraph.BoxMin,
                                                    _project.RS3ModelGraph.BoxMax);
                interpopcu.InitializeInterpolation(interpointlstcu);

                bw.LongActionHandler.KeepAlive(1000);

                var interpophi = new EvviVik.Interpolator(function.Is3D, function.Plane2D_type, function.InterpolationMethod, _project.RS3ModelGraph.BoxMin,
                                                    _project.RS3ModelGraph.BoxMax);
                interpophi.InitializeInterpolation(interpointlstphi);

                bw.LongActionHandler.KeepAlive(1000);

                for (int i = 0; i < numX; i++)
                {
                    for (int j = 0; j < numY; j++)
                    {
                        Point3D gridPt = new Point3D(minX + i * lenX, minY + j * lenY, 0);

                        // interpolate to WS not local in this case because are seed points are stored fundamentally as global points.
                        Point3D globalPt = gridPt.Clone() as Point3D;
                        // The grid point is placed on the 3D cut plane before interpolation, and
                        // the stored point keeps its 2D coordinates with Z = 0.
                        globalPt.TransformBy(_sectionData.Get2DWorldSpaceTo3DTransform()); // is in the xy global plane

                        // GetValueUsingInterpolateAtPoint
                        double intpValuec = interpoplc.InterpolateAtPoint(globalPt);
                        double intpValuecu = interpopcu.InterpolateAtPoint(globalPt);
                        double intpValuephi = interpophi.InterpolateAtPoint(globalPt);

                        // minimum of 0.  Any value provided in DB outside of section cannot be invalid, just use 0.
                        // this is why only the input is clamped, equally you could do it in the interpolation function if required.
                        var constrpoint = new DiscreteFunctionPoints();
                        constrpoint.X = gridPt.X; constrpoint.Y = gridPt.Y; constrpoint.Z = gridPt.Z;
                        // Negative interpolated values are clamped to 0. For example, C = -2.5 is
                        // stored as 0, while Phi = 31.2 is unchanged.
                        constrpoint.C = System.Math.Max(intpValuec, 0); constrpoint.Cu = System.Math.Max(intpValuecu, 0); constrpoint.Phi = System.Math.Max(intpValuephi, 0);
                        constrfunc.DataPoints.Add(constrpoint);
                    }
                }

                bw.LongActionHandler.KeepAlive(1000);

                sectioneddiscretefunclibrary.Add(constrfunc);
            }

            return sectioneddiscretefunclibrary;
        }

        private bool WriteDiscreteFunctions(List<Point> externalBoundary)
        {
            // if there are no library material data, don't write anything - we are done.
            if (!_project.MaterialsLibrary.Cast<MaterialData>().ToList().Exists(x =>
                    x.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION))
            {
                return false;
            }

            // these aren't always zero!! In 3D 2.4 and above boundaries are distributed positive and negatively around the
            // local coordinate space without regard for any sort of material positions it before hand.
            // The external boundary is ALWAYS the outermost one
            // the rest are the holes.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            // The grid uses the same bounding-box extent as the pore-pressure grids, so both are
            // sampled over the same region.
            foreach (var pt in externalBoundary)
            {
                minX = System.Math.Min(minX, pt.X);
                minY = System.Math.Min(minY, pt.Y);
                maxX = System.Math.Max(maxX, pt.X);
                maxY = System.Math.Max(maxY, pt.Y);
            }

            int numGridPoints = 500; // 500 by 500 grid

            List<RS3DiscreteFunctionStrengthFunction> discreteFuncs = null;
            _project.LongActionHandler.SetupLongAction("Interpolating Discrete Functions", false, false, null);
            // discreteFuncs is assigned only inside the GUI callback. If that callback does not
            // run, it stays null and nothing is written.
            _project.LongActionHandler.DoLongAction((sender, e) =>
            {
                var bw = sender as RFCBackgroundWorker;

                // keep device active to avoid screen going blank while doing long action
                // and windows failing to do it on it's own during run within this turn.
                bw.LongActionHandler.ExecOnGUI(new Action(() =>
                {
                    double lenX;
                    double lenY;
                    int numX;
                    int numY;
                    GetGridInfoFromBoundary(new Point(minX, minY), new Point(maxX, maxY), numGridPoints, out lenX,
                                            out lenY, out numX, out numY);
                    discreteFuncs = GetSectionDiscreteFunctionsFrom3DLibrary(_project.PropertyFunctions.DiscreteFunctions, lenX, lenY, numX, numY, minX, minY, bw);
                }));

            }, null);

            if (discreteFuncs == null) return false;

            _fw.Write("\n");
            _fw.StartSection("discrete functions");
            _fw.Item("num", discreteFuncs.Count());

            int counter = 0;
            foreach (var item in discreteFuncs)
            {

                //RS2 discrete functions UWP input tab.
                //Discrete Strength RS3
                //Function
                //3D
                //Interpolation method on 3D Point.

                //m_maxTensileStrength
                //m_maxTensileStrengthRes
                //m_residualStrengthFactor
                var func = item as RS3DiscreteFunctionStrengthFunction;
                _fw.StartSection(string.Format("function {0}", counter + 1));
                _fw.Item("name", "\"" + item.Name + "\"");

                // important !
                _fw.Item("id", counter);
                
                _fw.Item("res_strength_factor", func.ResidualStrengthFactor);

                _fw.Item("tensile_strength", func.TensileStrength);
                _fw.Item("residual_tensile_strength", func.TensileStrengthResidual);

                // no modulus support for discrete functions unless hasModulus
                _fw.Item("modulus", func.HasModulus != false ? 1 : 0);
                _fw.Item("modulus_res", 0);

                _fw.Item("correlation_flag", "no");
                _fw.Item("correlation_value", -0.5);

                // Undrained (cu) functions are written as 1, the others as 0 (c-phi).
                _fw.Item("strength type", (item.DiscreteFunctionType == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED) ? 1 : 0); // 0 - cphi, 1 - cu
                _fw.Item("interpolation", (int)RFCInterpolationMethodToRS2Interpolation(item.InterpolationMethod));
                _fw.Item("symbol_type", 1); // 1, square 
                _fw.Item("fill interior", "yes");
                _fw.Item("color interior", item.PointColor);
                _fw.Item("color exterior", Colors.Black);

                _fw.Item("randomize selection", 2);
                _fw.Item("randomize num", 50);

                // note AustralianGautNormal distribution is deprecated unsupported in RS2
                _fw.Item("randomize c dist", 1);
                _fw.Item("randomize c mean", 0);
                _fw.Item("randomize c stdv", 0);
                _fw.Item("randomize c min", 0);
                _fw.Item("randomize c max", 0);

                _fw.Item("randomize phi dist", 1);
                _fw.Item("randomize phi mean", 0);
                _fw.Item("randomize phi stdv", 0);
                _fw.Item("randomize phi min", 0);
                _fw.Item("randomize phi max", 0);

                _fw.Item("randomize mod dist", 1);
                _fw.Item("randomize mod mean", 0);
                _fw.Item("randomize mod stdv", 0);
                _fw.Item("randomize mod min", 0);
                _fw.Item("randomize mod max", 0);

                _fw.Item("randomize mod_res dist", 1);
                _fw.Item("randomize mod_res mean", 0);
                _fw.Item("randomize mod_res stdv", 0);
                _fw.Item("randomize mod_res min", 0);
                _fw.Item("randomize mod_res max", 0);

                _fw.Item("num_points", item.DataPoints.Count);
                
                for (int i = 0; i < item.DataPoints.Count; i++)
                {
                    var point = item.DataPoints[i];
                    _fw.StartSection(string.Format("point {0}", i + 1));
                    _fw.Item("x", point.X);
                    _fw.Item("y", point.Y);
                    // Undrained functions write Cu into "coh"; every other type writes C into the
                    // same field, matching the strength type above.
                    _fw.Item("coh", item.DiscreteFunctionType == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_UNDRAINED ? point.Cu : point.C);
                    _fw.Item("phi", point.Phi);
                    _fw.Item("mod", point.Modulus);
                    // Residual modulus is always 0 here, matching the "modulus_res" item above.
                    _fw.Item("mod_res", 0);
                    _fw.EndSection();
                }
                _fw.EndSection();

                counter++;
            }

            _fw.EndSection();

            return true;
        }
    }
}
