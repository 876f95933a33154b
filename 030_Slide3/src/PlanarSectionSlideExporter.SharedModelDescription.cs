/*
 * Prepares material data for a planar section export and writes the shared header blocks of the
 * exported text file. An anisotropic strength definition is split into two Mohr-Coulomb materials
 * and a generalized anisotropic function that ties them together. A 3D discrete strength function
 * is resampled onto a grid by interpolating cohesion, undrained cohesion and friction angle
 * separately. Polygon helpers collect where a material lies in the section and widen a bounding
 * box around it. The writer methods emit indented key-value lines through a SimpleFileWriter and
 * return false without writing when no writer is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Geometry;
using UnitParsingConverter;
using LORRAVIA;
using RFCLib;
using EvviVik;
using RFCGeometry.StainableSurfaces;
using RFCCommandInvoker.CommandHistory.CommandListener;
using LORRAVIA.StageFactors;
using System.Runtime;
using SGOM.Graphs;
using RFCGeometry;
using System.Windows.Input;
using LORRAVIA.Projects.Elastic_Settlement_Analysis;
using DesignStandards;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Create new MohrCoulomb material properties and a generalized anisotropic strength function from the anisotropic material properties.
        /// </summary>
        private void CreateNewMaterialsFromAnisotropic(MaterialData anisoMat, out MaterialData mohrCoulombMat1,
            out MaterialData mohrCoulombMat2, out GeneralizedAnisotropicStrengthFunction new_func,
            out MaterialData new_mat, int count)
        {
            //Create new mohr coulomb materials from a given anisotropic material element
            AnisotropicStrength anisoMatStrength = anisoMat.Strength as AnisotropicStrength;
            // The palette index is count here and count + 1 for the second material, so the two
            // new materials take consecutive default colors.
            mohrCoulombMat1 = new MaterialData(_project, string.Format("{0} - Strength 1", anisoMat.Name),
                PropertyList.getDefaultPropertyColor(count, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE));
            mohrCoulombMat1.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            // The strength values are copied only after restoreDefaults runs, so the defaults
            // cannot replace the copied phi, cohesion and tensile settings.
            mohrCoulombMat1.restoreDefaults(_project.Units);
            (mohrCoulombMat1.Strength as MohrCoulombStrength).SetStandardPhi(anisoMatStrength.Phi1);
            (mohrCoulombMat1.Strength as MohrCoulombStrength).SetStandardCohesion(anisoMatStrength.Cohesion1);
            (mohrCoulombMat1.Strength as MohrCoulombStrength).isTensile = anisoMatStrength.isTensile;
            (mohrCoulombMat1.Strength as MohrCoulombStrength).TensileStrength = anisoMatStrength.TensileStrength;

            // The second material mirrors the first but takes Phi2 and Cohesion2; the tensile
            // settings are shared by both.
            mohrCoulombMat2 = new MaterialData(_project, string.Format("{0} - Strength 2", anisoMat.Name),
                PropertyList.getDefaultPropertyColor(count + 1, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE));
            mohrCoulombMat2.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            mohrCoulombMat2.restoreDefaults(_project.Units);
            (mohrCoulombMat2.Strength as MohrCoulombStrength).SetStandardPhi(anisoMatStrength.Phi2);
            (mohrCoulombMat2.Strength as MohrCoulombStrength).SetStandardCohesion(anisoMatStrength.Cohesion2);
            (mohrCoulombMat2.Strength as MohrCoulombStrength).isTensile = anisoMatStrength.isTensile;
            (mohrCoulombMat2.Strength as MohrCoulombStrength).TensileStrength = anisoMatStrength.TensileStrength;

            // Create a new anisotropic function
            new_func = new GeneralizedAnisotropicStrengthFunction(_project);
            // Strength 2 becomes the base material of the function, while the single data point
            // below maps to Strength 1 at the anisotropy orientation.
            new_func.BaseMaterialID = mohrCoulombMat2.ID;
            new_func.BaseMaterialName = mohrCoulombMat2.Name;
            new_func.anisotropyMappingFunction = eAnisotropyMappingFunction.MAPPING_LINEAR;
            new_func.anisotropyDefinition = AnisotropyDefinition.DIP_DIPDIR;
            SlideGeneralizedAnisotropicPoint aPoint = new SlideGeneralizedAnisotropicPoint(this._project);
            aPoint.Dip = anisoMatStrength.Dip;
            // Both the raw dip and the dip in standard units are set on the point; the same is
            // done for the dip direction.
            aPoint.SetDip(anisoMatStrength.GetStandardDip());
            aPoint.DipDir = anisoMatStrength.DipDirection;
            aPoint.SetDipDirection(anisoMatStrength.GetStandardDipDirection());
            aPoint.MaterialID = mohrCoulombMat1.ID;
            aPoint.MaterialName = mohrCoulombMat1.Name;
            // Clearing first leaves exactly one data point, so the function holds only this
            // orientation.
            new_func.DataPoints.Clear();
            new_func.DataPoints.Add(aPoint);

            // The new material is built from the anisotropic one and then switched to generalized
            // anisotropic strength, linked to the function through the function's UUID.
            new_mat = new MaterialData(anisoMat, _project);
            new_mat.StrengthType = MaterialStrengthType.GENERALIZED_ANISOTROPIC;
            (new_mat.Strength as GeneralizedAnisotropicStrength).SelectedFunctionID = new_func.UUID;
        }

        private void Interpolate2DDiscFnGridFrom3DFn(
            DiscreteFunctionStrengthFunction oldFunction,
            System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionPoints> lstGridPts,
            RFCBackgroundWorker bw)
        {
            List<InterpolationPoint3DData> lstPointsC = new List<InterpolationPoint3DData>();
            List<InterpolationPoint3DData> lstPointsCu = new List<InterpolationPoint3DData>();
            List<InterpolationPoint3DData> lstPointsPhi = new List<InterpolationPoint3DData>();
            foreach (DiscreteFunctionPoints pDiscPt in oldFunction.DataPoints)
            {
                // The global offset is subtracted so the source points share the model-local frame
                // of BoxMin and BoxMax passed to the interpolators.
                Point3D ptLoc = pDiscPt.GetAsPoint() - _project.SlideModelGraph.GlobalOffset;
                lstPointsC.Add(new InterpolationPoint3DData(ptLoc.X, ptLoc.Y, ptLoc.Z, pDiscPt.C));
                lstPointsCu.Add(new InterpolationPoint3DData(ptLoc.X, ptLoc.Y, ptLoc.Z, pDiscPt.Cu));
                lstPointsPhi.Add(new InterpolationPoint3DData(ptLoc.X, ptLoc.Y, ptLoc.Z, pDiscPt.Phi));
            }
            // KeepAlive is called after each expensive step so the background worker's long-action
            // handler keeps seeing progress.
            bw.LongActionHandler.KeepAlive(1000L);
            //initialization...
            var cInterpolator = new Interpolator(oldFunction.Is3D, oldFunction.Plane2D_type, oldFunction.InterpolationMethod, _project.SlideModelGraph.BoxMin, _project.SlideModelGraph.BoxMax, null);
            cInterpolator.InitializeInterpolation(lstPointsC);
            bw.LongActionHandler.KeepAlive(1000L);
            var cuInterpolator = new Interpolator(oldFunction.Is3D, oldFunction.Plane2D_type, oldFunction.InterpolationMethod, _project.SlideModelGraph.BoxMin, _project.SlideModelGraph.BoxMax, null);
            cuInterpolator.InitializeInterpolation(lstPointsCu);
            bw.LongActionHandler.KeepAlive(1000L);
            var phiInterpolator = new Interpolator(oldFunction.Is3D, oldFunction.Plane2D_type, oldFunction.InterpolationMethod, _project.SlideModelGraph.BoxMin, _project.SlideModelGraph.BoxMax, null);
            phiInterpolator.InitializeInterpolation(lstPointsPhi);
            bw.LongActionHandler.KeepAlive(1000L);
            //interpolating...
            bool wasInterpolationImperfect = false;
            foreach (DiscreteFunctionPoints pDiscPt in lstGridPts)
            {
                Point3D ptLoc = new Point3D(pDiscPt.X, pDiscPt.Y, pDiscPt.Z);
                // If one interpolation throws, the remaining ones in this block are skipped, so
                // that grid point can keep a mix of new and old values; the loop then moves to the
                // next point.
                try
                {
                    pDiscPt.C = cInterpolator.InterpolateAtPoint(ptLoc);
                    pDiscPt.Cu = cuInterpolator.InterpolateAtPoint(ptLoc);
                    pDiscPt.Phi = phiInterpolator.InterpolateAtPoint(ptLoc);
                }
                catch (Interpolator.InterpolationFailedException)
                {
                    wasInterpolationImperfect = true;
                }
                bw.LongActionHandler.KeepAlive(1000L);
            }
            if (wasInterpolationImperfect)
            {
                // The message is shown once after the loop, however many points failed.
                MessageBox.Show("Interpolation of the discrete function failed. Please define your discrete function in Slide2.");
            }
        }

        /// <summary>
        /// The bounds are passed by ref and only ever widened, so the values the caller passes in
        /// act as the starting box.
        /// </summary>
        private void GetBoundingBoxForPolygonRegions(List<PolygonWithHoles> polygonRegionsForGridCoverage, ref double minX, ref double minY, ref double maxX, ref double maxY)
        {
            List<Point> lstBarePts = new List<Point>();
            foreach (PolygonWithHoles pwH in polygonRegionsForGridCoverage)
            {
                // Hole vertices are added alongside the outer boundary, so every vertex of every
                // polygon is scanned.
                lstBarePts.AddRange(pwH.Boundary);
                foreach (List<Point> lstPts in pwH.Holes)
                {
                    lstBarePts.AddRange(lstPts);
                }
            }
            foreach (Point ptBare in lstBarePts)
            {
                if (ptBare.X < minX)
                {
                    minX = ptBare.X;
                }
                else if (ptBare.X > maxX)
                {
                    maxX = ptBare.X;
                }
                if (ptBare.Y < minY)
                {
                    minY = ptBare.Y;
                }
                else if (ptBare.Y > maxY)
                {
                    maxY = ptBare.Y;
                }
            }
        }

        private List<PolygonWithHoles> GetMaterialCoverageFromSectionData(MaterialData oldMat, SlideSectionPlaneNodeData sectionData)
        {
            List<PolygonWithHoles> lstReturn = new List<PolygonWithHoles>();
            // Each geometry node in the section comes with its 2D contours in world space, and the
            // contours are kept only when that node's material matches.
            foreach (var kvp_geom_polys in sectionData.GeometryTo2DContoursInWorldSpace())
            {
                GeometryNode pNode = kvp_geom_polys.Key;
                MaterialData pMat = null;
                // Nodes with no property assignment for the current stage are skipped, so their
                // pMat stays null and fails the check below.
                if (pNode.AppliedProperties.ProjectContainsStage(_currentStage))
                {
                    pMat = pNode.AppliedProperties[_currentStage] as MaterialData;
                }
                // The comparison uses the == operator, so the material must match oldMat itself as
                // that operator defines it.
                if (pMat != null && pMat == oldMat)
                {
                    lstReturn.AddRange(kvp_geom_polys.Value);
                }
            }
            return lstReturn;
        }

        private bool WriteSharedModelDescription(SimpleFileWriter fileWriter)
        {
            if (fileWriter != null)
            {
                // A null writer makes the method return false with nothing written.
                fileWriter.WriteLine("");
                fileWriter.WriteLine("shared model description:");
                // Every key in this block is written one indent deeper, and the indent is removed
                // before the closing blank line.
                fileWriter.AddOneIndent();

                fileWriter.WriteLine("version: " + 9.041.ToString());
                fileWriter.WriteLine("units: " + GetUnitsType());
                fileWriter.WriteLine("time_units: " + _project.Units.TimeUnit.GetDisplayName().ToLower());
                fileWriter.WriteLine("permeability_units_imperial: " + GetPermeabilityImp());
                fileWriter.WriteLine("permeability_units_metric: " + GetPermeabilityMet());

                // These settings are written as fixed values regardless of the project.
                fileWriter.WriteLine("use_profile: 0");
                fileWriter.WriteLine("borehole_num_div: 20");
                fileWriter.WriteLine("borehole_define_by_thickness: 1");
                fileWriter.WriteLine("surface_interp_method: 5");
                fileWriter.WriteLine("interpolate_top_borehole_surface: 0");
                fileWriter.WriteLine("excavate_above_borehole_top_surface: 1");

                // The count comes from the same list that WriteMaterialsShared iterates, so it
                // matches the number of material entries written there.
                fileWriter.WriteLine("nummaterials: " + _lstMaterialsToExport.Count);
                // Cast throws InvalidCastException if any item in the bolt library is not a
                // SlideBoltData.
                List<SlideBoltData> _bolts = _project.BoltPropsLibrary.Cast<SlideBoltData>().ToList();
                fileWriter.WriteLine("numanchors: " + _bolts.Count);

                fileWriter.RemoveOneIndent();
                fileWriter.WriteLine("");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the shared material information for the exported materials.
        /// </summary>
        /// <param name="fileWriter">The file writer.</param>
        private bool WriteMaterialsShared(SimpleFileWriter fileWriter)
        {
            // The method returns false with nothing written when no writer is supplied.
            if (fileWriter != null)
            {
                // Materials are numbered from 1 in list order, so three exported materials get the
                // numbers 1, 2 and 3.
                int materialNumber = 1;
                fileWriter.WriteLine("material types:");
                foreach (MaterialData material in _lstMaterialsToExport)
                {
                    WriteMaterialShared(fileWriter, material, materialNumber);
                    materialNumber++;
                }
                // The blank line closes the material types block.
                fileWriter.WriteLine("");
                return true;
            }
            return false;
        }
    }
}
