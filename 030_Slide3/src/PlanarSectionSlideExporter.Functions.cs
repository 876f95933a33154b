/*
 * Writes the function, anchor, SHANSEP and vertex blocks of a planar section export as indented
 * text through a shared SimpleFileWriter. Each private Write method emits one labelled block,
 * pairs every AddOneIndent with a RemoveOneIndent so the writer's indent ends where it began, and
 * returns true. Data comes from the project's bolt and function libraries and from the class's
 * export lists. Materials are referred to by their position in _lstMaterialsToExport, so that
 * list's order fixes the material numbers written. Stresses pass through Units.SpecialConversions
 * from project units to the units of GetSlide2Units, while angles and ratios are written as
 * stored.
 */
using BlockModel;
using LORRAVIA;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;

namespace Slide3
{
    /// <summary>
    /// Class for exporting planar(2D) section slide models to Slide3
    /// </summary>
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Writes the anchor_rspile_assignments block for the whole bolt library, not only RSPILE
        /// bolts. num_anchors is the library count and every bolt gets a num_mat_assign line, so
        /// the Nth entry lines up with the Nth bolt. A bolt of another type writes 0 and no
        /// indices. An RSPILE bolt with material indices 3 and 5 writes "num_mat_assign: 2"
        /// followed by "3" and "5". Nothing is written when the library is empty.
        /// </summary>
        private bool WriteRSPileMatAssignments(SimpleFileWriter fileWriter)
        {
            // Cast rather than OfType, so every library entry must be a SlideBoltData or building
            // the list throws InvalidCastException.
            List<SlideBoltData> lstRSPileBolts = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());

            int numAnchor = lstRSPileBolts.Count;
            if (numAnchor > 0)
            {
                fileWriter.WriteLine("anchor_rspile_assignments:");
                fileWriter.WriteLine("num_anchors: " + numAnchor.ToString());
                fileWriter.AddOneIndent();
                foreach (SlideBoltData boltPropsSlide in lstRSPileBolts)
                {
                    int numRSPileMatAssignments = 0;
                    // Only RSPILE bolts read their assignment list; for other bolts the count
                    // stays 0, which also keeps the index loop below from running.
                    if (boltPropsSlide.BoltType == LORRAVIA.BoltType.RSPILE)
                    {
                        numRSPileMatAssignments = boltPropsSlide.GetRSPileBolt.RSPileMaterialAssignments.Count;
                    }

                    fileWriter.WriteLine("  num_mat_assign: " + numRSPileMatAssignments.ToString());
                    if (numRSPileMatAssignments > 0)
                    {
                        foreach (int rspileMatIndex in boltPropsSlide.GetRSPileBolt.RSPileMaterialAssignments)
                        {
                            fileWriter.WriteLine("  " + rspileMatIndex.ToString());
                        }
                    }
                }
                fileWriter.RemoveOneIndent();
                fileWriter.WriteLine("");
            }

            return true;
        }

        /// <summary>
        /// Writes two lines per bolt in library order: the RSPile file version with the analysis
        /// mode as its integer enum value, then the selected pile identifier. Unlike the assignment
        /// block, GetRSPileBolt is read for every bolt whatever its BoltType. An empty library
        /// writes nothing.
        /// </summary>
        private bool WriteRSPilePileData(SimpleFileWriter fileWriter)
        {
            List<SlideBoltData> lstRSPileBolts = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());

            int numAnchor = lstRSPileBolts.Count;
            if (numAnchor > 0)
            {
                fileWriter.WriteLine("anchor_rspile_pile_data:");
                fileWriter.WriteLine("num_anchors: " + numAnchor.ToString());
                fileWriter.AddOneIndent();
                foreach (SlideBoltData boltPropsSlide in lstRSPileBolts)
                {
                    fileWriter.WriteLine("  rspile_version_num: " + boltPropsSlide.GetRSPileBolt.RSPileFileVersion.ToString() + " rspile_analysis_mode: " + ((int)boltPropsSlide.GetRSPileBolt.AnalysisMode).ToString());
                    fileWriter.WriteLine("  rspile_guid: " + boltPropsSlide.GetRSPileBolt.RSPileSelectedPileID);
                }
                fileWriter.RemoveOneIndent();
                fileWriter.WriteLine("");
            }

            return true;
        }

        /// <summary>
        /// Replaces only the space character; tabs and other whitespace pass through unchanged, so
        /// "Soil A" becomes "Soil_A".
        /// </summary>
        private string ReplaceSpacesWithUnderscores(string str_to_replace)
        {
            return str_to_replace.Replace(' ', '_');
        }

        /// <summary>
        /// Maps "" and the literal "None" to the token "empty" so the written field is never blank.
        /// Any other value has its spaces replaced, so "Clay 2" becomes "Clay_2".
        /// </summary>
        private string ChangeEmptyStringOrReplaceSpacesWithUnderscores(string str_to_replace)
        {
            if (str_to_replace == "" || str_to_replace == "None")
            {
                return "empty";
            }

            return str_to_replace.Replace(' ', '_');
        }

        /// <summary>
        /// Writes one header line per generalized anisotropic function, followed by one line per
        /// data point. The function's base material and each point's material are written as
        /// zero-based positions in _lstMaterialsToExport. A function whose base material is not in
        /// that list is skipped entirely, and so is any single point whose material is not.
        /// </summary>
        private bool WriteGenAnisoFunctions(SimpleFileWriter fileWriter, SlideSectionPlaneNodeData sectionData)
        {
            fileWriter.WriteLine("generalized anisotropic strength functions:");
            fileWriter.AddOneIndent();
            fileWriter.WriteLine(string.Format("numfunctions: {0}", _lstNewGeneralizedAnisotropicFunctions.Count));

            foreach (var fn in _lstNewGeneralizedAnisotropicFunctions)
            {
                var baseMaterial = _lstMaterialsToExport.FirstOrDefault<MaterialData>(m => m.ID == fn.BaseMaterialID);

                if (baseMaterial == null)
                {
                    continue;
                }

                // For example, if the base material is third in the export list, the one-based
                // lookup returns 3 and basematid is written as 2.
                int baseMatIndex = GetOneBasedPropertyIndexFromLst(baseMaterial.ID, _lstMaterialsToExport) - 1;

                // Bedding strike/dip functions write a dip and a dip direction per point. Every
                // other definition is written as anisotropy_definition 1, with surface references
                // instead. input_type 2 and three_d_anisotropy_handling 0 are fixed values.
                if (fn.anisotropyDefinition == GeneralizedAnisotropicStrengthFunction.eAnisotropyDefinition.BeddingStrikeDip)
                {
                    fileWriter.WriteLine(string.Format("input_type: {0}  num: {1}  basematid: {2}  anisotropy_definition: {3}  three_d_anisotropy_handling: {4}  mapping_type: {5}  name: {6}", 
                        2, fn.DataPoints.Count, baseMatIndex, (int)GeneralizedAnisotropicStrengthFunction.eAnisotropyDefinition.BeddingStrikeDip, 
                        0, (int)fn.anisotropyMappingFunction, fn.Name));
                    fileWriter.AddOneIndent();
                    foreach (var beddingEntry in fn.DataPoints)
                    {
                        var material = _lstMaterialsToExport.FirstOrDefault<MaterialData>(m => m.ID == beddingEntry.MaterialID);
                        if (material == null)
                        {
                            continue;
                        }

                        int matid = GetOneBasedPropertyIndexFromLst(material.ID, _lstMaterialsToExport) - 1;

                        // When a mapping function is selected, A and B are forced to 0 and 90 on
                        // the data point object itself, so the change stays in the project after
                        // the export, not only in the file.
                        if (fn.anisotropyMappingFunction != GeneralizedAnisotropicStrengthFunction.eAnisotropyMappingFunction.NONE)
                        {
                            beddingEntry.A1 = 0;
                            beddingEntry.B1 = 90;
                        }

                        // Dip and dip direction are read under the default context. Each use_block
                        // flag is 1 when that value's metadata says to take it from block data,
                        // and 0 otherwise.
                        fileWriter.WriteLine(string.Format("dip: {0}  dipdrxn: {1}  A: {2}  B: {3}  matid: {4}  use_block_dip: {5}  use_block_dip_dir: {6}", 
                            beddingEntry.Dip.data.GetUnderDefaultContext(), beddingEntry.DipDir.data.GetUnderDefaultContext(), beddingEntry.A1, beddingEntry.B1, matid, 
                            beddingEntry.Dip.metaData.UseBlockData() == true ? 1 : 0, beddingEntry.DipDir.metaData.UseBlockData() == true ? 1 : 0));
                    }
                    fileWriter.RemoveOneIndent();
                }
                else
                {
                    fileWriter.WriteLine(string.Format("input_type: {0}  num: {1}  basematid: {2}  anisotropy_definition: {3}  three_d_anisotropy_handling: {4}  mapping_type: {5}  name: {6}", 
                        2, fn.DataPoints.Count, baseMatIndex, 1,
                        0, (int)fn.anisotropyMappingFunction, fn.Name));
                    fileWriter.AddOneIndent();
                    foreach (var beddingEntry in fn.DataPoints)
                    {
                        var material = _lstMaterialsToExport.FirstOrDefault<MaterialData>(m => m.ID == beddingEntry.MaterialID);
                        if (material == null)
                        {
                            continue;
                        }

                        int matid = GetOneBasedPropertyIndexFromLst(material.ID, _lstMaterialsToExport) - 1;
                        string surfID = beddingEntry.SurfaceID;
                        // GenerateAnisotropicSurfaceID turns the point's surface identifier into
                        // the integer written both as surfid and in the "Anisotropic Surface N"
                        // name. surfuid keeps the original string.
                        int anisoSurfID = GenerateAnisotropicSurfaceID(surfID);

                        if (fn.anisotropyMappingFunction != GeneralizedAnisotropicStrengthFunction.eAnisotropyMappingFunction.NONE)
                        {
                            beddingEntry.A1 = 0;
                            beddingEntry.B1 = 90;
                        }

                        fileWriter.WriteLine(string.Format("surfuid: {0}  A: {1}  B: {2}  matid: {3}  surfid: {4}  surfname: Anisotropic Surface {5}", surfID, beddingEntry.A1, beddingEntry.B1, matid, anisoSurfID, anisoSurfID));
                    }
                    fileWriter.RemoveOneIndent();
                }
            }

            // Closes the indent opened after the section header, returning the writer to its
            // starting level.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes all shear-normal, undrained vertical stress and c-phi functions from the
        /// project's function library as one numbered list, in that order, with type codes 5, 21
        /// and 19. The running number j carries across the three loops, so two shear-normal
        /// functions and one c-phi function are numbered 1, 2 and 3. No count line comes before the
        /// list.
        /// </summary>
        private bool WriteStrengthFunctions(SimpleFileWriter fileWriter)
        {
            var units = GetSlide2Units();
            fileWriter.WriteLine("strength functions:");
            int j = 1;
            foreach (var fn in _project.functionLibrary.ShearNormalFunctions)
            {
                fileWriter.WriteLine(j + "  type: 5  num: " + fn.DataPoints.Count + "  name: " + fn.Name);
                fileWriter.AddOneIndent();
                // The two indents put each data point two levels below its function line. They are
                // matched by the two RemoveOneIndent calls after the loop.
                fileWriter.AddOneIndent();
                foreach (var dataPt in fn.DataPoints)
                {
                    // Normal and shear stresses are converted as FORCE quantities. Friction angles
                    // in the c-phi loop below are written as stored.
                    fileWriter.WriteLine("n: " + Units.SpecialConversions(dataPt.Normal, _project.Units, units, Unit.UnitType.FORCE) + " s: " + Units.SpecialConversions(dataPt.Shear, _project.Units, units, Unit.UnitType.FORCE));
                }
                fileWriter.RemoveOneIndent();
                fileWriter.RemoveOneIndent();

                j++;
            }

            foreach (var fn in _project.functionLibrary.UndrainedVerticalStressFunctions)
            {
                fileWriter.WriteLine(j + "  type: 21  num: " + fn.DataPoints.Count + "  name: " + fn.Name);
                fileWriter.AddOneIndent();
                fileWriter.AddOneIndent();
                foreach (var dataPt in fn.DataPoints)
                {
                    fileWriter.WriteLine("v: " + Units.SpecialConversions(dataPt.VerticalStress, _project.Units, units, Unit.UnitType.FORCE) + " s: " + Units.SpecialConversions(dataPt.UndrainedStrength, _project.Units, units, Unit.UnitType.FORCE));
                }
                fileWriter.RemoveOneIndent();
                fileWriter.RemoveOneIndent();

                j++;
            }

            foreach (var fn in _project.functionLibrary.CPhiFunctions)
            {
                fileWriter.WriteLine(j + "  type: 19  num: " + fn.DataPoints.Count + "  name: " + fn.Name);
                fileWriter.AddOneIndent();
                fileWriter.AddOneIndent();
                foreach (var dataPt in fn.DataPoints)
                {
                    fileWriter.WriteLine("n: " + Units.SpecialConversions(dataPt.Normal, _project.Units, units, Unit.UnitType.FORCE) + " phi: " + dataPt.Phi + " c: " + Units.SpecialConversions(dataPt.Cohesion, _project.Units, units, Unit.UnitType.FORCE));
                }
                fileWriter.RemoveOneIndent();
                fileWriter.RemoveOneIndent();

                j++;
            }

            fileWriter.WriteLine("");

            return true;
        }
        /// <summary>
        /// Writes every function in _lstNewDiscreteFunctions between start and end marker lines.
        /// Each function is numbered from 1 and carries its name, strength type label,
        /// interpolation method, fixed symbol settings, colours and scattered points.
        /// </summary>
        private bool WriteDiscreteFunctions(SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("start discrete strength fns:");
            fileWriter.AddOneIndent();
            fileWriter.WriteLine("num: " + _lstNewDiscreteFunctions.Count.ToString());
            fileWriter.WriteLine("");
            int i = 1;
            foreach (DiscreteFunctionStrengthFunction dFn in _lstNewDiscreteFunctions)
            {
                fileWriter.WriteLine("discrete fn " + i.ToString() + ":");
                i++;
                fileWriter.AddOneIndent();
                fileWriter.WriteLine("name: " + dFn.Name);
                fileWriter.WriteLine("strength type: " + EnumViewConverter.GetEnumFileLabel(dFn.DiscreteFunctionType));
                // Thin plate spline, inverse distance and kriging each have their own label. Any
                // other interpolation type falls through to "chugh".
                if (dFn.InterpolationMethod == LORRAVIAInterpolation.LORRAVIAInterpolationType.THINPLATESPLINE)
                {
                    fileWriter.WriteLine("interpolation: thin plate spline");
                }
                else if (dFn.InterpolationMethod == LORRAVIAInterpolation.LORRAVIAInterpolationType.INVERSE_DISTANCE)
                {
                    fileWriter.WriteLine("interpolation: inverse distance");
                }
                else if (dFn.InterpolationMethod == LORRAVIAInterpolation.LORRAVIAInterpolationType.KRIGING)
                {
                    fileWriter.WriteLine("interpolation: kriging");
                }
                else
                {
                    fileWriter.WriteLine("interpolation: chugh");
                }
                fileWriter.WriteLine("symbol type: triangle");
                fileWriter.WriteLine("fill interior: yes");
                System.Windows.Media.Color color = dFn.PointColor;
                fileWriter.WriteLine("color interior:   r: " + color.R.ToString() + " g: " + color.G.ToString() + " b: " + color.B.ToString());
                // The exterior colour is always black; only the interior colour comes from the
                // function.
                color = System.Windows.Media.Colors.Black;
                fileWriter.WriteLine("color exterior:   r: " + color.R.ToString() + " g: " + color.G.ToString() + " b: " + color.B.ToString());
                fileWriter.WriteLine("points: " + dFn.DataPoints.Count.ToString());
                foreach (var p in dFn.DataPoints)
                {
                    double c;
                    // The coh field holds C for PHI_C functions and Cu for every other type. It
                    // and UCS are converted as FORCE quantities, while x, y, phi, gsi, mi and d
                    // are written as stored.
                    if (dFn.DiscreteFunctionType == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.PHI_C)
                    {
                        c = p.C;
                    }
                    else
                    {
                        c = p.Cu;
                    }
                    fileWriter.WriteLine("x: " + p.X.ToString() + "  y: " + p.Y.ToString() + "  coh: " + LORRAVIA.Units.SpecialConversions(c, _project.Units, GetSlide2Units(), LORRAVIA.Unit.UnitType.FORCE).ToString() + "  phi: " + p.Phi + "  gsi: " + p.Gsi + "  mi: " + p.Mi + "  d: " + p.D + "  ucs: " + LORRAVIA.Units.SpecialConversions(p.UCS, _project.Units, GetSlide2Units(), LORRAVIA.Unit.UnitType.FORCE).ToString());
                }
                fileWriter.WriteLine("");
                fileWriter.RemoveOneIndent();
            }
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("end discrete strength fns:");
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Collects the generalized anisotropic materials that can be written as modified Snowden
        /// functions and writes one soil block for each. A material qualifies when its selected
        /// function is in _lstNewGeneralizedAnisotropicFunctions with exactly one data point. Both
        /// the function's base material and that point's material must also be in the export list,
        /// each with shear-normal or c-phi function strength.
        /// </summary>
        private bool WriteModifiedSnowdenStrengthFunctions(SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("modified snowden strength functions:");
            fileWriter.AddOneIndent();

            int numFunctions = 0;
            // The soil number is the material's one-based position in _lstMaterialsToExport and
            // advances for every material, qualifying or not. In a list [A, B, C] where only C
            // qualifies, C is written as soil 3.
            int materialIndex = 1;
            List<Tuple<int, MaterialData, MaterialData>> lstMatIDs = new List<Tuple<int, MaterialData, MaterialData>>();

            foreach (var mat in _lstMaterialsToExport)
            {
                if (mat.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                {
                    var gas = (GeneralizedAnisotropicStrength)mat.Strength;
                    var gasf = _lstNewGeneralizedAnisotropicFunctions.FirstOrDefault(fn => fn.UUID == gas.SelectedFunctionID);

                    if (gasf != null && gasf.DataPoints.Count == 1)
                    {
                        var beddingEntry = gasf.DataPoints[0];
                        var baseMaterial = _lstMaterialsToExport.FirstOrDefault<MaterialData>(m => m.ID == gasf.BaseMaterialID);
                        var slipMaterial = _lstMaterialsToExport.FirstOrDefault<MaterialData>(m => m.ID == beddingEntry.MaterialID);

                        if (baseMaterial == null || slipMaterial == null)
                        {
                            // The index still advances before skipping, so later soil numbers
                            // keep matching export order.
                            materialIndex++;
                            continue;
                        }

                        if ((baseMaterial.StrengthType == MaterialStrengthType.SHEAR_NORMAL_FUNCTION ||
                            baseMaterial.StrengthType == MaterialStrengthType.C_PHI_FUNCTION) &&
                            (slipMaterial.StrengthType == MaterialStrengthType.SHEAR_NORMAL_FUNCTION ||
                            slipMaterial.StrengthType == MaterialStrengthType.C_PHI_FUNCTION))
                        {
                            lstMatIDs.Add(Tuple.Create<int, MaterialData, MaterialData>(materialIndex, baseMaterial, slipMaterial));
                            numFunctions++;
                        }
                    }
                }

                materialIndex++;
            }

            // The count has to precede the soil blocks, so qualifying materials are gathered in a
            // first pass and written in a second.
            fileWriter.WriteLine("numfunctions: " + numFunctions.ToString());
            fileWriter.AddOneIndent();
            foreach (var ids in lstMatIDs)
            {
                int matIDIntact = ids.Item1;
                var baseMaterial = ids.Item2;
                var slipMaterial = ids.Item3;
                int numDataBase = 0;
                int numDataSlip = 0;
                int fTypeBase = 0;
                int fTypeSlip = 0;
                List<string> lstLinesBase, lstLinesSlip;


                // The slip material's lines are built with flag 1 and the base material's with
                // flag 2, and they are written in that order. numdata1 and ftype1 therefore come
                // from the slip material, and numdata2 and ftype2 from the base material.
                GetShearNormalOrCPhiFromMaterial(slipMaterial, 1, out numDataBase, out fTypeBase, out lstLinesBase);
                GetShearNormalOrCPhiFromMaterial(baseMaterial, 2, out numDataSlip, out fTypeSlip, out lstLinesSlip);

                fileWriter.WriteLine("soil: " + matIDIntact.ToString() + " numdata1: " + numDataBase.ToString() + " numdata2: " + numDataSlip.ToString() + " ftype1: " + fTypeBase.ToString() + " ftype2: " + fTypeSlip.ToString());
                fileWriter.AddOneIndent();
                lstLinesBase.ForEach(line => fileWriter.WriteLine(line));
                lstLinesSlip.ForEach(line => fileWriter.WriteLine(line));
                fileWriter.RemoveOneIndent();
            }
            fileWriter.RemoveOneIndent();
            // These two removals match the indents added after the section header and after the
            // count line.
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Builds the data lines of one material's shear-normal or c-phi function for a modified
        /// Snowden soil block. ftype is 0 for shear-normal and 1 for c-phi. The outputs start as 0,
        /// 0 and an empty list, so a material of another strength type, or one whose selected
        /// function is not in the library, yields numdata 0 and no lines. baseFlag is appended to
        /// every field name, so with flag 2 a line starts "id2: sign2: ".
        /// </summary>
        private void GetShearNormalOrCPhiFromMaterial(MaterialData mat, int baseFlag, out int numdata, out int ftype, out List<string> dataPointsStr)
        {
            var units = GetSlide2Units();
            numdata = 0;
            ftype = 0;
            dataPointsStr = new List<string>();

            if (mat.StrengthType == MaterialStrengthType.SHEAR_NORMAL_FUNCTION)
            {
                ftype = 0;

                var shearNormalStr = mat.Strength as ShearNormalStrength;
                var shearNormalFunction = _project.functionLibrary.ShearNormalFunctions.FirstOrDefault(fn => fn.UUID == shearNormalStr.SelectedFunctionID);

                if (shearNormalFunction != null)
                {
                    numdata = shearNormalFunction.DataPoints.Count;

                    foreach (var dataPt in shearNormalFunction.DataPoints)
                    {
                        // Shear-normal points carry normal and shear stress and write phi and
                        // cohesion as 0. The c-phi points below write sigt as 0 and carry phi and
                        // cohesion instead, so every line has the same five fields.
                        dataPointsStr.Add("id" + baseFlag.ToString() + ": " + "sign" + baseFlag.ToString() +": " + Units.SpecialConversions(dataPt.Normal, _project.Units, units, Unit.UnitType.FORCE) + " " + "sigt" + baseFlag.ToString() + ": " + Units.SpecialConversions(dataPt.Shear, _project.Units, units, Unit.UnitType.FORCE)
                        + " " + "phi" + baseFlag.ToString() + ": 0 " + "cohesion" + baseFlag.ToString() + ": 0");
                    }
                }
            }
            else if (mat.StrengthType == MaterialStrengthType.C_PHI_FUNCTION)
            {
                ftype = 1;

                var cPhiStr = mat.Strength as CPhiStrength;
                var cPhiFunction = _project.functionLibrary.CPhiFunctions.FirstOrDefault(fn => fn.UUID == cPhiStr.SelectedFunctionID);

                if (cPhiFunction != null)
                {
                    numdata = cPhiFunction.DataPoints.Count;

                    foreach (var dataPt in cPhiFunction.DataPoints)
                    {
                        dataPointsStr.Add("id" + baseFlag.ToString() + ": " + "sign" + baseFlag.ToString() + ": " + Units.SpecialConversions(dataPt.Normal, _project.Units, units, Unit.UnitType.FORCE) + " " + "sigt" + baseFlag.ToString() + ": 0"
                            + " " + "phi" + baseFlag.ToString() + ": " + dataPt.Phi + " " + "cohesion" + baseFlag.ToString() + ": " + Units.SpecialConversions(dataPt.Cohesion, _project.Units, units, Unit.UnitType.FORCE));
                    }
                }

            }
        }

        /// <summary>
        /// Writes two SHANSEP sections from _lstMaterialsToExport. The first lists the stress
        /// history points, as x and y pairs, of each SHANSEP material that has any. The second
        /// lists, for each SHANSEP material with material-stress points, the material each point
        /// refers to and its vertical stress factor. In both sections a soil's number is its
        /// one-based position in the whole export list, because count advances for every material.
        /// </summary>
        private bool WriteShansepFunctions(SimpleFileWriter fileWriter)
        {
            var units = GetSlide2Units();
            fileWriter.WriteLine("shansep variable functions:");
            fileWriter.AddOneIndent();

            // This counting pass uses the same test as the writing loop below, so numfunctions
            // equals the number of soil blocks written.
            int numFunctions = 0;
            foreach (var mat in _lstMaterialsToExport)
            {
                if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                {
                    var shStrengthType = (SHANSEPStrength)mat.Strength;
                    if (shStrengthType.DataPoints.Count > 0)
                    {
                        numFunctions++;
                    }
                }
            }

            fileWriter.WriteLine("numfunctions: " + numFunctions.ToString());
            fileWriter.AddOneIndent();

            int count = 1;

            foreach (var mat in _lstMaterialsToExport)
            {
                if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                {
                    var shStrengthType = (SHANSEPStrength)mat.Strength;
                    if (shStrengthType.DataPoints.Count > 0)
                    {
                        fileWriter.WriteLine("soil: " + count.ToString() + " numdata: " + shStrengthType.DataPoints.Count.ToString());
                        fileWriter.AddOneIndent();

                        for (int i = 0; i < shStrengthType.DataPoints.Count; i++)
                        {
                            var dataPt = shStrengthType.DataPoints[i];
                            string strDataPt = "";

                            // x is depth or elevation, chosen by the stress history method, and is
                            // converted as a LENGTH quantity.
                            if (shStrengthType.stressHistoryTypeMethod == LORRAVIA.eStressHistoryTypeMethod.Depth)
                            {
                                strDataPt += "id" + (1).ToString() + ": " + (i + 1).ToString() + " " + "x: " + Units.SpecialConversions(dataPt.Depth, _project.Units, units, Unit.UnitType.LENGTH) + " ";
                            }
                            else
                            {
                                strDataPt += "id" + (1).ToString() + ": " + (i + 1).ToString() + " " + "x: " + Units.SpecialConversions(dataPt.Elevation, _project.Units, units, Unit.UnitType.LENGTH) + " ";
                            }

                            // y is the overconsolidation ratio for the Ratio type and Pc
                            // otherwise. Neither is unit-converted here.
                            if (shStrengthType.stressHistoryType == LORRAVIA.eStressHistoryType.Ratio)
                            {
                                strDataPt += "y: " + dataPt.OverconsolidationRatio.ToString();
                            }
                            else
                            {
                                strDataPt += "y: " + dataPt.Pc.ToString();
                            }
                            
                            fileWriter.WriteLine(strDataPt);
                        }

                        fileWriter.RemoveOneIndent();
                    }
                }
                count++;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");



            fileWriter.WriteLine("shansep material dependent functions:");

            numFunctions = 0;
            foreach (var mat in _lstMaterialsToExport)
            {
                if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                {
                    var shStrengthType = (SHANSEPStrength)mat.Strength;
                    if (shStrengthType.MaterialStressDataPoints.Count > 0)
                    {
                        numFunctions++;
                    }
                }
            }

            fileWriter.AddOneIndent();
            fileWriter.WriteLine("numfunctions: " + numFunctions.ToString());
            fileWriter.AddOneIndent();

            count = 1;

            foreach (var mat in _lstMaterialsToExport)
            {
                if (mat.StrengthType == MaterialStrengthType.SHANSEP)
                {
                    var shStrengthType = (SHANSEPStrength)mat.Strength;
                    if (shStrengthType.MaterialStressDataPoints.Count > 0)
                    {
                        fileWriter.WriteLine("soil: " + count.ToString() + " numdata: " + shStrengthType.MaterialStressDataPoints.Count.ToString());
                        fileWriter.AddOneIndent();

                        for (int i = 0; i < shStrengthType.MaterialStressDataPoints.Count; i++)
                        {
                            var dataPt = shStrengthType.MaterialStressDataPoints[i];
                            // materialIndex is the zero-based position of the point's material in
                            // _lstMaterialsToExport, found by a linear scan; the fourth material
                            // gives 3. If no material matches, the scan finishes at the list's
                            // count.
                            int materialIndex = 0;
                            foreach (var pt in _lstMaterialsToExport)
                            {
                                if (pt.ID == dataPt.MaterialID)
                                {
                                    break;
                                }

                                materialIndex++;
                            }

                            string strDataPt = "";
                            strDataPt += "id" + (1).ToString() + ": " + (i + 1).ToString() + " " + "invalidid: "  + materialIndex.ToString() + "  " + "shfactor: " + dataPt.VerticalStressFactor.ToString();
                            fileWriter.WriteLine(strDataPt);
                        }

                        fileWriter.RemoveOneIndent();
                    }
                }
                
                count++;
            }

            fileWriter.RemoveOneIndent();
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes depth-dependent connection strengths for GEO_TEXTILE bolts only. anch_index is
        /// the bolt's zero-based position in the whole bolt library, so other bolt types leave
        /// gaps. With bolts [plain, geotextile], the geotextile is written as anch_index 1. No
        /// anchor count is written; each entry states its own number of points.
        /// </summary>
        private bool WriteDepthDependentFunctions(SimpleFileWriter fileWriter)
        {
            var units = GetSlide2Units();
            fileWriter.WriteLine("depth dependent connection strengths:");
            List<SlideBoltData> boltData = new List<SlideBoltData>(_project.BoltPropsLibrary.Cast<SlideBoltData>());
            for (int i = 0; i < boltData.Count; i++)
            {
                if (boltData[i].BoltType == LORRAVIA.BoltType.GEO_TEXTILE)
                {
                    var geoTextileData = boltData[i].GetGeoTextile;
                    fileWriter.WriteLine($" anch_index: {i} num: {geoTextileData.depth_dependent_strengths.Count}");
                    foreach (var pt in geoTextileData.depth_dependent_strengths)
                    {
                        // Vertical stress is converted as a FORCE quantity and connection strength
                        // as a PRESSURE quantity, both to the units of GetSlide2Units.
                        fileWriter.WriteLine($"    vertical_stress: {Units.SpecialConversions(pt.VerticalStress, _project.Units, units, Unit.UnitType.FORCE)} connection_strength: {Units.SpecialConversions(pt.ConnectionStrength, _project.Units, units, Unit.UnitType.PRESSURE)}");
                    }
                }
            }
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes the dictionary's points numbered from 1 in its enumeration order, so the written
        /// vertex numbers follow that order. Coordinates are written as stored, without unit
        /// conversion.
        /// </summary>
        private bool WriteVertices(SimpleFileWriter fileWriter, UniqueVertexDictionary verticesDictionary)
        {
            fileWriter.WriteLine("vertices:");
            fileWriter.AddOneIndent();
            int i = 1;
            foreach (System.Windows.Point vertex in verticesDictionary)
            {
                string str = i.ToString() + "  x: " + vertex.X.ToString() + "  y: " + vertex.Y.ToString();
                fileWriter.WriteLine(str);
                i++;
            }
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            return true;
        }
    }
}
