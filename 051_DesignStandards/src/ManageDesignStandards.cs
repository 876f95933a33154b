/*
 * Builds the built-in partial-factor design standards and runs the dialogs that let a user add a
 * user-defined standard or view and edit a standard's factors. A "None" entry comes first, then
 * four Eurocode 7 sets and two BS 8006 sets. Editing works on a flat list of
 * DataGridPartialFactorItem rows. CreateDatagridItems turns a standard into rows, one per member
 * of eEurocodeRows or eBSRows with header rows included. DatagridItemsToDesignStandard reads the
 * edited values back by casting those enum members to list indexes. The two enums and the order of
 * Add calls in CreateDatagridItems are therefore one shared layout and must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DevExpress.Xpf.Core;

using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Diagnostics.Eventing.Reader;

namespace DesignStandards
{
    /// <summary>
    /// All members are static and the class holds no fields. The only state touched outside the
    /// dialogs is the ThemeControl icon dictionary, which CreateDatagridItems fills through
    /// AddDesignStandardIconsToThemeDictionary before it looks up any icon key.
    /// </summary>
    public class ManageDesignStandards
    {
        #region Enums 

        /// <summary>
        /// Each member's position is the index of its row in the list CreateDatagridItems builds
        /// for a Eurocode standard, and DatagridItemsToDesignStandard casts members to int to read
        /// values back. The header members at positions 0, 3, 6, 12, 14 and 19 become caption-only
        /// rows whose values are never read. Inserting, removing or reordering a member shifts
        /// every later index, so the matching Add call must move with it.
        /// </summary>
        public enum eEurocodeRows
        {
            /// <summary>
            /// The first string of each attribute is the caption that
            /// EnumViewConverter.GetEnumDescription returns when CreateDatagridItems builds the
            /// row.
            /// </summary>
            [DescriptionWithFileLabel("Permanent Actions (A)", "PermHeader")]PERMANENT_ACTIONS_HEADER,     //ignored by view
            [DescriptionWithFileLabel("Unfavourable", "unfav_perm")]PERM_UNFAV,
            [DescriptionWithFileLabel("Favourable", "fav_perm")]PERM_FAV,
            [DescriptionWithFileLabel("Variable Actions (A)", "VarHeader")]VARIABLE_ACTIONS_HEADER,       //ignored by view
            [DescriptionWithFileLabel("Unfavourable", "unfav_var")]VAR_UNFAV,
            [DescriptionWithFileLabel("Favourable", "fav_var")]VAR_FAV,
            [DescriptionWithFileLabel("Material Parameters (M)", "MatParamHeader")]MATERIAL_PARAMETERS_HEADER, //ignored by view
            [DescriptionWithFileLabel("Effective cohesion", "mat_prop_effective_cohesion")]EFF_COH,
            /// <summary>
            /// Position 8 is the Eurocode counterpart of eBSRows.EFFECTIVE_FRICTION at position 11.
            /// Both carry the same second attribute string, "mat_prop_shear_resistance".
            /// </summary>
            [DescriptionWithFileLabel("Coefficient of shearing resistance", "mat_prop_shear_resistance")]CO_SHEAR_RESISTANCE,  //EC only
            [DescriptionWithFileLabel("Undrained strength", "mat_prop_undrained_strength")]UNDRAINED_STRENGTH,
            /// <summary>
            /// WEIGHT_DENSITY at position 10 has no BS row. After it, every shared row sits two
            /// positions lower than in eBSRows, for example MAT_SHEAR_STRENGTH at 11 here and 13
            /// there.
            /// </summary>
            [DescriptionWithFileLabel("Weight density", "mat_prop_weight_density")]WEIGHT_DENSITY,   //EC only
            [DescriptionWithFileLabel("Shear strength (other models)", "mat_prop_other")]MAT_SHEAR_STRENGTH,
            [DescriptionWithFileLabel("Resistance (R)", "ResistanceHeader")]RESISTANCE_HEADER,          //ignored by view
            /// <summary>
            /// Position 13 is read into DesignStandard.EarthResistance. The BS row with the same
            /// role is MOMENT_CORR at 15, which carries the same second string "resistance_earth".
            /// </summary>
            [DescriptionWithFileLabel("Earth resistance", "resistance_earth")]EARTH_RESISTANCE,
            [DescriptionWithFileLabel("Anchorage (R)", "AnchorageHeader")]ANCHORAGE_HEADER,               //ignored by view
            [DescriptionWithFileLabel("Tensile and plate strength", "strength_tensile")]TENSILE_PLATE_STRENGTH,
            [DescriptionWithFileLabel("Shear strength", "strength_shear")]SHEAR_STRENGTH,
            [DescriptionWithFileLabel("Compressive strength", "strength_compressive")]COMPRESSIVE_STRENGTH,
            [DescriptionWithFileLabel("Bond strength", "strength_bond")]BOND_STRENGTH,
            [DescriptionWithFileLabel("Seismic", "SeismicHeader")]SEISMIC_HEADER,                       //ignored by view
            [DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]SEISMIC_COEFFICIENT,
            /// <summary>
            /// Its value is 21, the number of rows above. CreateDatagridItems uses the literal 21
            /// as its list capacity for Eurocode standards.
            /// </summary>
            TOTAL_EUROCODE_ROWS
        }

        /// <summary>
        /// Same role as eEurocodeRows for BS standards, with 23 rows. The soil unit mass group adds
        /// an extra header and two factor rows at the top, so the load rows fill positions 0 to 8
        /// before the material header at 9.
        /// </summary>
        public enum eBSRows
        {
            [DescriptionWithFileLabel("Soil Unit Mass", "SoilHeader")]SOIL_UNIT_MASS_HEADER,         //ignored by view
            [DescriptionWithFileLabel("Unfavourable", "unfav_soil_unit_mass")]SOIL_UNFAV,
            [DescriptionWithFileLabel("Favourable", "fav_soil_unit_mass")]SOIL_FAV,
            [DescriptionWithFileLabel("External Dead Loads", "ExternalDeadHeader")]EXTERNAL_DEAD_HEADER,   //ignored by view
            /// <summary>
            /// The external dead and live load rows carry the same second strings ("unfav_perm",
            /// "fav_perm", "unfav_var", "fav_var") as the Eurocode permanent and variable action
            /// rows, although their captions differ.
            /// </summary>
            [DescriptionWithFileLabel("Unfavourable", "unfav_perm")]EXTERNAL_DEAD_UNFAV,
            [DescriptionWithFileLabel("Favourable", "fav_perm")]EXTERNAL_DEAD_FAV,
            [DescriptionWithFileLabel("External Live Loads", "ExternalLiveHeader")]EXTERNAL_LIVE_HEADER,//ignored by view
            [DescriptionWithFileLabel("Unfavourable", "unfav_var")]EXTERNAL_LIVE_UNFAV,
            [DescriptionWithFileLabel("Favourable", "fav_var")]EXTERNAL_LIVE_FAV,
            [DescriptionWithFileLabel("Material Parameters", "MatParamHeader")]MATERIAL_PARAMETERS_HEADER,//ignored by view
            [DescriptionWithFileLabel("Effective cohesion c'", "mat_prop_effective_cohesion")]EFF_COH,
            /// <summary>
            /// Position 11 is written to BSDesignStandard.EffectiveFriction by
            /// DatagridItemsToDesignStandard.
            /// </summary>
            [DescriptionWithFileLabel("Effective friction tan(phi)'", "mat_prop_shear_resistance")]EFFECTIVE_FRICTION, //BS only
            [DescriptionWithFileLabel("Undrained strength cu", "mat_prop_undrained_strength")]UNDRAINED_STRENGTH,
            [DescriptionWithFileLabel("Shear strength (other models)", "mat_prop_other")]MAT_SHEAR_STRENGTH,
            [DescriptionWithFileLabel("Resistance", "ResistanceHeader")]RESISTANCE_HEADER,//ignored by view
            /// <summary>
            /// The caption differs from the Eurocode row, but the value at position 15 is written
            /// to the same EarthResistance property as Eurocode position 13.
            /// </summary>
            [DescriptionWithFileLabel("Moment Correction (1995 only)", "resistance_earth")]MOMENT_CORR, //BS only
            [DescriptionWithFileLabel("Reinforcement", "ReinforcementHeader")]REINFORCEMENT_HEADER,  //ignored by view
            [DescriptionWithFileLabel("Tensile and plate strength", "strength_tensile")]TENSILE_PLATE_STRENGTH,
            [DescriptionWithFileLabel("Shear strength", "strength_shear")]SHEAR_STRENGTH,
            [DescriptionWithFileLabel("Compressive strength", "strength_compressive")]COMPRESSIVE_STRENGTH,
            [DescriptionWithFileLabel("Bond strength", "strength_bond")]BOND_STRENGTH,
            [DescriptionWithFileLabel("Seismic", "SeismicHeader")]SEISMIC_HEADER,                            //ignored by view
            [DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]SEISMIC_COEFFICIENT,
            /// <summary>
            /// Its value is 23, matching the literal capacity CreateDatagridItems uses for BS
            /// standards.
            /// </summary>
            TOTAL_BS_ROWS
        }

        #endregion Enums 

        #region Design Manager Methods 

        /// <summary>
        /// Create the default set of design standards which will be used when not editing an older project (older projects fill in standards using data from the project file)
        /// </summary>
        /// <returns></returns>
        public static List<DesignStandard> CreateDefaultDesignStandards()
        {
            // The result always holds seven entries in this order: None, D1C1, D1C2, D2, D3,
            // BS8006 1995 and BS8006 2010. Each later entry is built inside its own brace block,
            // so the local name standard can be declared again.
            const string DEFAULT_NONE = "None";

            // The "None" entry is a plain DesignStandard built from the display text and the
            // type's ToString(), and the collection initializer puts it at index 0.
            List<DesignStandard> standards = new List<DesignStandard>
                    {
                           new DesignStandard(DEFAULT_NONE, DesignStandardType.SLIDE_DESIGN_STANDARD_NONE.ToString())
                    };
           {

               // The Eurocode constructor takes the type, the enum description as display text,
               // fifteen factors in the order marked, and then the type name string. The factors
               // are positional doubles, so swapping two of them exchanges those factors without
               // any error. In D1C1 the actions carry the factoring (permanent unfavourable 1.35,
               // variable unfavourable 1.5) while every soil strength factor is 1.0.
               EurocodeDesignStandard standard = new EurocodeDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1),
                                                                    1.35,//PermanentUnfav
                                                                    1.0,//PermanentFav
                                                                    1.5, //VarUnfav
                                                                    0.0, //VarFav
                                                                    1.0, //Cohesion
                                                                    1.0, //Shear resistance
                                                                    1.0,  //UnDrained str
                                                                    1.0, //WeightDensity
                                                                    1.0, //MatShear
                                                                    1.0, //Earth Res
                                                                    1.1, //Tensile
                                                                    1.1, //Shear
                                                                    1.1, //Comp
                                                                    1.1, //Bond
                                                                    1.0, //Seismic
                                                                    DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C1.ToString()); //Config

                standards.Add(standard);
           }
            {
                //Eurocode set
                EurocodeDesignStandard standard = new EurocodeDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2),
                                                                    1.0, //PermanentUnfav
                                                                    1.0, //PermanentFav
                                                                    1.3, //VarUnfav
                                                                    0.0, //VarFav
                                                                    1.25, //Cohesion
                                                                    1.25, //Shear resistance
                                                                    1.4,  //UnDrained str
                                                                    1.0, //WeightDensity
                                                                    1.25, //MatShear
                                                                    1.0, //Earth Res
                                                                    1.1, //Tensile
                                                                    1.1, //Shear
                                                                    1.1, //Comp
                                                                    1.1, //Bond
                                                                    1.0, //Seismic
                                                                    DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D1C2.ToString()); //Config

                // D1C2 moves the factoring from actions to materials. Permanent unfavourable drops
                // to 1.0 and variable unfavourable to 1.3, while cohesion, shear resistance and
                // other-model shear rise to 1.25 and undrained strength to 1.4.
                standards.Add(standard);
            }
            {
            // D2 uses the same values as D1C1 except earth resistance, which is 1.1 instead of
            // 1.0.
            EurocodeDesignStandard standard = new EurocodeDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2),
                                                                    1.35,//PermanentUnfav
                                                                    1.0,//PermanentFav
                                                                    1.5, //VarUnfav
                                                                   0.0, //VarFav
                                                                   1.0, //Cohesion
                                                                   1.0, //Shear resistance
                                                                   1.0,  //UnDrained str
                                                                   1.0, //WeightDensity
                                                                   1.0, //MatShear
                                                                   1.1, //Earth Res
                                                                   1.1, //Tensile
                                                                   1.1, //Shear
                                                                   1.1, //Comp
                                                                   1.1, //Bond
                                                                   1.0, //Seismic
                                                                   DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D2.ToString()); //Config

                standards.Add(standard);
            }
            {
            // D3 uses the same action and material values as D1C2, but the four anchorage strength
            // factors (tensile, shear, compressive, bond) are 1.0 instead of 1.1.
            EurocodeDesignStandard standard = new EurocodeDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3),
                                                                    1.0,//PermanentUnfav
                                                                    1.0,//PermanentFav
                                                                    1.3, //VarUnfav
                                                                    0.0, //VarFav
                                                                    1.25, //Cohesion
                                                                    1.25, //Shear resistance
                                                                    1.4,  //UnDrained str
                                                                    1.0, //WeightDensity
                                                                    1.25, //MatShear
                                                                    1.0, //Earth Res
                                                                    1.0, //Tensile
                                                                    1.0, //Shear
                                                                    1.0, //Comp
                                                                    1.0, //Bond
                                                                    1.0, //Seismic
                                                                    DesignStandardType.SLIDE_DESIGN_STANDARD_EUROCODE7_D3.ToString()); //Config

                standards.Add(standard);
            }
           {
                //BS Set
                BSDesignStandard standard = new BSDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995),
                                                                    1.5, //SoilUnfav
                                                                    1.0, //SoilFav
                                                                    1.2, //PermanentUnfav
                                                                    1.0, //PermanentFav
                                                                    1.3, //VarUnfav
                                                                    1.0, //VarFav
                                                                    1.6, //Cohesion
                                                                    1.0, //Shear resistance
                                                                    1.0,  //UnDrained str
                                                                    1.0, //Other (Material Shear)
                                                                    1.25, //Earth Res
                                                                    1.5, //Tensile
                                                                    1.5, //Shear
                                                                    1.5, //Comp
                                                                    1.3, //Bond
                                                                    1.0, //Seismic
                                                                    DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_1995.ToString()); //Config

                // The BS constructor takes sixteen factors rather than fifteen. It starts with the
                // soil unit mass pair (1.5 and 1.0 here) and has no weight density slot, so its
                // argument positions do not line up with the Eurocode constructor.
                standards.Add(standard);
           }
            {
                // The 2010 set repeats every 1995 value except the earth resistance slot, which is
                // 1.0 here against 1.25 in the 1995 set.
                BSDesignStandard standard = new BSDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010,
                                                                    EnumViewConverter.GetEnumDescription(DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010),
                                                                    1.5, //SoilUnfav
                                                                    1.0, //SoilFav
                                                                    1.2, //PermanentUnfav
                                                                    1.0, //PermanentFav
                                                                    1.3, //VarUnfav
                                                                    1.0, //VarFav
                                                                    1.6, //Cohesion
                                                                    1.0, //Shear resistance
                                                                    1.0,  //UnDrained str
                                                                    1.0, //Other (Material Shear)
                                                                    1.0, //Earth Res (no additional factor for 2010, is applied to moment)
                                                                    1.5, //Tensile
                                                                    1.5, //Shear
                                                                    1.5, //Comp
                                                                    1.3, //Bond
                                                                    1.0, //Seismic
                                                                    DesignStandardType.SLIDE_DESIGN_STANDARD_BS8006_2010.ToString()); //Config

                standards.Add(standard);
            }
            // Every call builds new objects with new, so a caller can modify the returned list or
            // its standards without affecting what later calls return.
            return standards;
        }

        #endregion Design Manager Methods 

        #region Conversion Methods
        /// <summary>
        /// Returns a new user-defined standard, or null if the user cancels either of the two
        /// dialogs. The returned standard is not added to standards here, so the caller must store
        /// it. The num_editable parameter is used only to number the default name.
        /// </summary>
        public static DesignStandard AddDesignStandard(List<DesignStandard> standards, int num_editable)
        {
            // The window is given the whole list and reports the user's choice through
            // SelectedDesignStandard, which becomes the template for the new standard.
            AddDesignStandardWindow cwin = new AddDesignStandardWindow(standards);
            // ShowDialog blocks until the window closes. ModelessResult is read afterwards, and if
            // it is false the method skips to the final return of null.
            cwin.ShowDialog();

            if (cwin.ModelessResult)
            {
                DesignStandard new_standard;
                // A new object is built from the selected standard in every branch. This way the
                // DesignType, Name and GUID assignments below change the new standard and not the
                // entry held in standards.
                if (cwin.SelectedDesignStandard.IsEurocode)
                {
                    new_standard = new EurocodeDesignStandard((EurocodeDesignStandard)cwin.SelectedDesignStandard);
                    // The copy is marked as a user-defined Eurocode standard whichever built-in
                    // Eurocode set it came from.
                    new_standard.DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE;
                }
                else if (cwin.SelectedDesignStandard.IsBS8006)
                {
                    new_standard = new BSDesignStandard((BSDesignStandard)cwin.SelectedDesignStandard);
                    // Likewise, a copy of either BS set is marked as a user-defined BS8006
                    // standard.
                    new_standard.DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006;
                }
                else
                {
                    // A selection that is neither Eurocode nor BS8006 falls back to a
                    // parameterless Eurocode standard. Its starting factor values come from that
                    // constructor, not from the selection.
                    new_standard = new EurocodeDesignStandard();
                    new_standard.DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE;
                }

                // With num_editable = 2 the name becomes "User Defined 3". No check against names
                // already in standards is made here.
                new_standard.Name = $"User Defined {num_editable + 1}";
                // A new GUID is generated on every call, so two standards copied from the same
                // template still get different GUIDs.
                new_standard.GUID = Guid.NewGuid().ToString();

                // The grid rows are built from the copy, not from the selected template, so the
                // factor values shown start as the template's values.
                List<DataGridPartialFactorItem> items = CreateDatagridItems(new_standard);
                ViewEditPartialFactorsWindow dwin = new ViewEditPartialFactorsWindow(new_standard, items);
                dwin.ShowDialog();
                // The factors are written back only when the user accepts. They go into
                // dwin.Design, which replaces new_standard and may be a different object from the
                // one passed to the window. If the user cancels, the method returns null.
                if (dwin.ModelessResult)
                {
                    new_standard = dwin.Design;
                    // ToList takes a snapshot of the window's rows so that
                    // DatagridItemsToDesignStandard can index them by enum position.
                    DatagridItemsToDesignStandard(ref new_standard, dwin.PartialFactors.ToList());
                }
                else return null;
                return new_standard;
            }
            // Reached when the first dialog is not accepted. No second dialog is shown.
            return null;

        }

        /// <summary>
        /// Returns the edited standard only when the dialog is accepted and standard.editable is
        /// true. In every other case it returns null, including when the user presses OK on a
        /// standard that is not editable.
        /// </summary>
        public static DesignStandard ViewPartialFactors(DesignStandard standard)
        {
            List<DataGridPartialFactorItem> items = CreateDatagridItems(standard);
            // Only the name is saved for restoring. The factor values are held in the separate
            // item rows and reach a standard only through DatagridItemsToDesignStandard in the
            // accepted branch.
            string design_original = standard.Name;        //record original name to revert to if canceled

            ViewEditPartialFactorsWindow dwin = new ViewEditPartialFactorsWindow(standard, items);
            dwin.ShowDialog();
            //Converting into a local copy to avoid editing the design contents if the user hits 'escape'
            if (dwin.ModelessResult && standard.editable)
            {
                // The result is whatever object the window exposes as Design, and the edited
                // factors are written into that object rather than necessarily into the instance
                // passed in.
                standard = dwin.Design;
                DatagridItemsToDesignStandard(ref standard, dwin.PartialFactors.ToList());
            }
            else
            {
                // Only Name is put back on the object that was passed in, and the null return
                // tells the caller that no edit is to be applied.
                standard.Name = design_original;
                return null;
            }
            return standard;
        }

        /// <summary>
        /// Registers the icon keys that CreateDatagridItems looks up. Calling it again is harmless
        /// because of the check below.
        /// </summary>
        public static void AddDesignStandardIconsToThemeDictionary()
        {
            // GammaLetterA serves as a marker for the whole set. If it is present, all sixteen
            // keys are assumed to be registered. That holds only while these keys are added
            // together in this block. If GammaLetterA were added elsewhere on its own, the other
            // fifteen would never be registered.
            if (!ThemeControl.CurrentIconDictionary.TryGetValue("GammaLetterA", out string _))
            {
                // Each call pairs a key with two resource paths, the first for the normal theme
                // and the second for the dark theme folder.
                ThemeControl.AddToIconDictionaries("GammaLetterA", "/ScientificComputing;component/Icons/gamma_letter_a.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_a.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterC'", "/ScientificComputing;component/Icons/gamma_letter_c'.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_c'.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterC", "/ScientificComputing;component/Icons/gamma_letter_c.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_c.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterCu", "/ScientificComputing;component/Icons/gamma_letter_cu.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_cu.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterQ", "/ScientificComputing;component/Icons/gamma_letter_ǫ.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_ǫ.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterTheta", "/ScientificComputing;component/Icons/gamma_letter_ø.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_ø.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterRe", "/ScientificComputing;component/Icons/gamma_letter_R;e.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_R;e.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterY", "/ScientificComputing;component/Icons/gamma_letter_y.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_y.ico");
                ThemeControl.AddToIconDictionaries("GammaLetterG", "/ScientificComputing;component/Icons/gamma_letter_G.ico", "/ScientificComputing;component/Icons/darktheme/gamma_letter_G.ico");
                ThemeControl.AddToIconDictionaries("FLetterF", "/ScientificComputing;component/Icons/f_letter_f.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_f.ico");
                ThemeControl.AddToIconDictionaries("FLetterFs", "/ScientificComputing;component/Icons/f_letter_fs.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_fs.ico");
                ThemeControl.AddToIconDictionaries("FLetterM", "/ScientificComputing;component/Icons/f_letter_m.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_m.ico");
                ThemeControl.AddToIconDictionaries("FLetterMs", "/ScientificComputing;component/Icons/f_letter_ms.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_ms.ico"); 
                ThemeControl.AddToIconDictionaries("FLetterQ", "/ScientificComputing;component/Icons/f_letter_q.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_q.ico");
                ThemeControl.AddToIconDictionaries("FLetterS", "/ScientificComputing;component/Icons/f_letter_s.ico", "/ScientificComputing;component/Icons/darktheme/f_letter_s.ico");
                ThemeControl.AddToIconDictionaries("ChiLetter", "/ScientificComputing;component/Icons/chi_letter.ico", "/ScientificComputing;component/Icons/darktheme/chi_letter.ico");
            }
        }


        /// <summary>
        /// This function populates a list of items that has one item for each row of the partial factor view datagrid (including the headers which are designated i
        /// nvisible to the view such that the value references (ValuesBinding, col index =1) used in the datagrid don't need to take this into account).
        /// </summary>
        /// <param name="design"></param>
        /// <returns></returns>
       public static List<DataGridPartialFactorItem> CreateDatagridItems(DesignStandard design)
        {
            // This runs first so that every CurrentIconDictionary key used below has been
            // registered before its lookup.
            AddDesignStandardIconsToThemeDictionary();
            // The capacities 21 and 23 equal TOTAL_EUROCODE_ROWS and TOTAL_BS_ROWS. Capacity only
            // preallocates space; the row count is set by the Add calls, which must follow the
            // enum order exactly.
            List<DataGridPartialFactorItem> items = new List<DataGridPartialFactorItem>(design.IsEurocode?21:23); //Number of items
            // The Eurocode branch casts to EurocodeDesignStandard. The else branch casts to
            // BSDesignStandard for every standard that is not Eurocode, so a standard of neither
            // kind would throw InvalidCastException there.
            if (design.IsEurocode)
            {
                // Header rows use the one-argument constructor, which gives them a caption and
                // nothing else. They still take up an index, which keeps later rows aligned with
                // their enum positions.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.PERMANENT_ACTIONS_HEADER)));
                // Factor rows take the caption, the current factor value, an icon path and a flag.
                // The flag is true for the action rows and the seismic row and false for the
                // material and strength rows.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.PERM_UNFAV),
                                                    ((EurocodeDesignStandard)design).PermanentUnfavourable,
                                                    ThemeControl.CurrentIconDictionary["GammaLetterG"], true));

                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.PERM_FAV),
                                                    ((EurocodeDesignStandard)design).PermanentFavourable,
                                                    ThemeControl.CurrentIconDictionary["GammaLetterG"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.VARIABLE_ACTIONS_HEADER)));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.VAR_UNFAV),
                                                        ((EurocodeDesignStandard)design).VariableUnfavourable,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterQ"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.VAR_FAV),
                                                        ((EurocodeDesignStandard)design).VariableFavourable,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterQ"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.MATERIAL_PARAMETERS_HEADER)));
                // Effective cohesion and undrained strength come from base DesignStandard
                // properties, while the other Eurocode-only rows read properties of the subclass.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.EFF_COH),
                                                        design.EffectiveCohesion,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterC'"], false));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.CO_SHEAR_RESISTANCE),
                                                        ((EurocodeDesignStandard)design).CoefficientShearingResistance,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterTheta"], false));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.UNDRAINED_STRENGTH),
                                                        design.UndrainedStrength,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterCu"], false));
                // The Eurocode branch ends at index 10 (WEIGHT_DENSITY) and the BS branch at index
                // 12 (UNDRAINED_STRENGTH). The shared rows below therefore continue at 11 for
                // Eurocode and 13 for BS.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eEurocodeRows.WEIGHT_DENSITY),
                                                        ((EurocodeDesignStandard)design).WeightDensity,
                                                        ThemeControl.CurrentIconDictionary["GammaLetterY"], false));
              
            }
            else
            {
                // The BS layout starts with three groups (soil unit mass, external dead loads,
                // external live loads), each a header plus an unfavourable and a favourable row,
                // filling indexes 0 to 8.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SOIL_UNIT_MASS_HEADER)));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SOIL_UNFAV),
                                                        ((BSDesignStandard)design).SoilUnfavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterFs"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SOIL_FAV),
                                                        ((BSDesignStandard)design).SoilFavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterFs"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_DEAD_HEADER)));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_DEAD_UNFAV),
                                                        ((BSDesignStandard)design).ExternalDeadUnfavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterF"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_DEAD_FAV),
                                                        ((BSDesignStandard)design).ExternalDeadFavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterF"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_LIVE_HEADER)));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_LIVE_UNFAV),
                                                        ((BSDesignStandard)design).ExternalLiveUnfavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterQ"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EXTERNAL_LIVE_FAV),
                                                        ((BSDesignStandard)design).ExternalLiveFavourable,
                                                        ThemeControl.CurrentIconDictionary["FLetterQ"], true));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.MATERIAL_PARAMETERS_HEADER)));
                // The three BS material rows all use the FLetterMs icon, while the Eurocode
                // material rows each use a different icon.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EFF_COH),
                                                        design.EffectiveCohesion,
                                                        ThemeControl.CurrentIconDictionary["FLetterMs"], false));
                // This row lands at index 11, which DatagridItemsToDesignStandard reads back as
                // EffectiveFriction.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.EFFECTIVE_FRICTION),
                                                        ((BSDesignStandard)design).EffectiveFriction,
                                                        ThemeControl.CurrentIconDictionary["FLetterMs"], false));
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.UNDRAINED_STRENGTH),
                                                        design.UndrainedStrength,
                                                        ThemeControl.CurrentIconDictionary["FLetterMs"], false));
            }

                // This row is added for both kinds. Its caption comes from eBSRows, but the text
                // is the same as the Eurocode member's. Its icon is a fixed resource path rather
                // than a dictionary lookup.
                items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.MAT_SHEAR_STRENGTH),
                                                    design.MaterialShearStrength,
                                                    "/ScientificComputing;component/Icons/null.ico", false));

            // Only the caption depends on the kind: "Resistance (R)" for Eurocode and "Resistance"
            // for BS.
            items.Add(new DataGridPartialFactorItem(design.IsEurocode?EnumViewConverter.GetEnumDescription(eEurocodeRows.RESISTANCE_HEADER):
                                                                      EnumViewConverter.GetEnumDescription(eBSRows.RESISTANCE_HEADER)));
            // The same EarthResistance value fills the Eurocode "Earth resistance" row at index 13
            // and the BS "Moment Correction (1995 only)" row at index 15.
            items.Add(new DataGridPartialFactorItem(design.IsEurocode?EnumViewConverter.GetEnumDescription(eEurocodeRows.EARTH_RESISTANCE):
                                                                       EnumViewConverter.GetEnumDescription(eBSRows.MOMENT_CORR),
                                                    design.EarthResistance,
                                                    design.IsEurocode?ThemeControl.CurrentIconDictionary["GammaLetterRe"]:
                                                                      ThemeControl.CurrentIconDictionary["ChiLetter"], false));

            // This header is captioned "Anchorage (R)" for Eurocode and "Reinforcement" for BS,
            // and it sits at index 14 or 16.
            items.Add(new DataGridPartialFactorItem(design.IsEurocode?EnumViewConverter.GetEnumDescription(eEurocodeRows.ANCHORAGE_HEADER):
                                                                      EnumViewConverter.GetEnumDescription(eBSRows.REINFORCEMENT_HEADER)));
            // The four strength rows take their captions from eBSRows for both kinds, and the
            // Eurocode texts are identical. Eurocode rows all use the GammaLetterA icon. BS rows
            // use FLetterM for tensile, shear and compressive and FLetterS for bond.
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.TENSILE_PLATE_STRENGTH),
                                                    design.TensilePlateStrength,
                                                    design.IsEurocode?ThemeControl.CurrentIconDictionary["GammaLetterA"]:
                                                                      ThemeControl.CurrentIconDictionary["FLetterM"], false));
            // This row shows the AnchorageShearStrength property, and
            // DatagridItemsToDesignStandard writes the edited value back to it.
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SHEAR_STRENGTH),
                                                    design.AnchorageShearStrength,
                                                    design.IsEurocode?ThemeControl.CurrentIconDictionary["GammaLetterA"]:
                                                                      ThemeControl.CurrentIconDictionary["FLetterM"], false));
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.COMPRESSIVE_STRENGTH),
                                                    design.CompressiveStrength,
                                                    design.IsEurocode?ThemeControl.CurrentIconDictionary["GammaLetterA"]:
                                                                      ThemeControl.CurrentIconDictionary["FLetterM"], false));
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.BOND_STRENGTH),
                                                    design.BondStrength,
                                                    design.IsEurocode?ThemeControl.CurrentIconDictionary["GammaLetterA"]:
                                                                      ThemeControl.CurrentIconDictionary["FLetterS"], false));

            // The seismic header is the same "Seismic" caption in both enums and lands at index 19
            // for Eurocode or 21 for BS.
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SEISMIC_HEADER)));
            // The seismic coefficient is the final row, at index 20 or 22, which brings the count
            // to 21 or 23.
            items.Add(new DataGridPartialFactorItem(EnumViewConverter.GetEnumDescription(eBSRows.SEISMIC_COEFFICIENT),
                                                    design.SeismicCoefficient,
                                                    "/ScientificComputing;component/Icons/null.ico", true));
            
            return items;
        }

        /// <summary>
        /// Copies edited values from the rows back into the standard by indexing with enum
        /// positions. For a BS standard, EFFECTIVE_FRICTION is 11, so partialFactors[11] (the row
        /// added right after effective cohesion) becomes EffectiveFriction. The list must follow
        /// the CreateDatagridItems layout for the same kind. A list shorter than 21 or 23 makes the
        /// List indexer throw ArgumentOutOfRangeException. Values of header rows are never read.
        /// </summary>
        public static void DatagridItemsToDesignStandard(ref DesignStandard design, List<DataGridPartialFactorItem> partialFactors)
        {
            // The kind is split the same way as in CreateDatagridItems, including the
            // BSDesignStandard cast for every standard that is not Eurocode.
            if (design.IsEurocode)
            {
                ((EurocodeDesignStandard)design).PermanentUnfavourable = partialFactors[(int)eEurocodeRows.PERM_UNFAV].Value;
                ((EurocodeDesignStandard)design).PermanentFavourable = partialFactors[(int)eEurocodeRows.PERM_FAV ].Value;
                ((EurocodeDesignStandard)design).VariableUnfavourable = partialFactors[(int)eEurocodeRows.VAR_UNFAV ].Value;
                ((EurocodeDesignStandard)design).VariableFavourable= partialFactors[(int)eEurocodeRows.VAR_FAV ].Value;
                ((EurocodeDesignStandard)design).CoefficientShearingResistance= partialFactors[(int)eEurocodeRows.CO_SHEAR_RESISTANCE ].Value;
                ((EurocodeDesignStandard)design).WeightDensity= partialFactors[(int)eEurocodeRows.WEIGHT_DENSITY ].Value;
            }
            else
            {
                
                ((BSDesignStandard)design).SoilUnfavourable= partialFactors[(int)eBSRows.SOIL_UNFAV ].Value;
                ((BSDesignStandard)design).SoilFavourable= partialFactors[(int)eBSRows.SOIL_FAV ].Value;
                ((BSDesignStandard)design).ExternalDeadUnfavourable= partialFactors[(int)eBSRows.EXTERNAL_DEAD_UNFAV ].Value;
                ((BSDesignStandard)design).ExternalDeadFavourable = partialFactors[(int)eBSRows.EXTERNAL_DEAD_FAV].Value;
                ((BSDesignStandard)design).ExternalLiveUnfavourable = partialFactors[(int)eBSRows.EXTERNAL_LIVE_UNFAV].Value;
                ((BSDesignStandard)design).ExternalLiveFavourable= partialFactors[(int)eBSRows.EXTERNAL_LIVE_FAV ].Value;
                ((BSDesignStandard)design).EffectiveFriction= partialFactors[(int)eBSRows.EFFECTIVE_FRICTION ].Value;
            }
            // Properties shared by both kinds pick their index per kind. For example,
            // MaterialShearStrength reads index 11 for Eurocode and 13 for BS.
            design.EffectiveCohesion = partialFactors[design.IsEurocode?(int)eEurocodeRows.EFF_COH: (int)eBSRows.EFF_COH].Value;
            design.UndrainedStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.UNDRAINED_STRENGTH: (int)eBSRows.UNDRAINED_STRENGTH].Value;
            design.MaterialShearStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.MAT_SHEAR_STRENGTH: (int)eBSRows.MAT_SHEAR_STRENGTH].Value;
            // EarthResistance reads EARTH_RESISTANCE (13) for Eurocode and MOMENT_CORR (15) for
            // BS, which are the rows CreateDatagridItems filled from this property.
            design.EarthResistance = partialFactors[design.IsEurocode?(int)eEurocodeRows.EARTH_RESISTANCE: (int)eBSRows.MOMENT_CORR].Value;
            design.TensilePlateStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.TENSILE_PLATE_STRENGTH: (int)eBSRows.TENSILE_PLATE_STRENGTH].Value;
            design.AnchorageShearStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.SHEAR_STRENGTH: (int)eBSRows.SHEAR_STRENGTH].Value;
            design.CompressiveStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.COMPRESSIVE_STRENGTH: (int)eBSRows.COMPRESSIVE_STRENGTH].Value;
            design.BondStrength = partialFactors[design.IsEurocode?(int)eEurocodeRows.BOND_STRENGTH: (int)eBSRows.BOND_STRENGTH].Value;
            // The seismic coefficient comes from the last row, index 20 for Eurocode or 22 for BS.
            design.SeismicCoefficient = partialFactors[design.IsEurocode?(int)eEurocodeRows.SEISMIC_COEFFICIENT: (int)eBSRows.SEISMIC_COEFFICIENT].Value;
        }

        #endregion Conversion Methods 
    }
}
