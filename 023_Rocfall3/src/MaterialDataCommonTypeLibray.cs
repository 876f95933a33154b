/*
 * Supplies contact property presets for materials. MaterialDataCommonTypeLibrary reads a
 * semicolon-separated CSV beside the running assembly; the file and column layout depend on the
 * rigid-body or lumped-mass flag. Each row becomes a MaterialDataCommonType. The lookup methods
 * narrow from type to name to surface to one preset, and its applyToData then writes the preset's
 * means and tolerances into a MaterialData's statistics after setting each one's range from the
 * property's display attribute.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace Rocfall3
{
    /// <summary>
    /// Type, name and surface are the lookup keys. Rigid-body rows leave name and surface empty.
    /// </summary>
    public class MaterialDataCommonType
    {
        public MaterialDataCommonType(string type_, string name_, string surface_, string reference_)
        {
            type = type_;
            name = name_;
            surface = surface_;
            reference = reference_;
        }

        /// <summary>
        /// Sets only the five lump-mass fields. The rigid-body fields keep their earlier values.
        /// </summary>
        public void set_lump_mass_values(double normal_rest_mean, double normal_rest_tol_std_dev, double tangential_rest_mean, double tangential_rest_tol_std_dev, double fric_angle)
        {
            this.tangential_restitution_mean = tangential_rest_mean;
            this.tangential_restitution_tolerance = tangential_rest_tol_std_dev;
            this.normal_restitution_mean = normal_rest_mean;
            this.normal_restitution_tolerance = normal_rest_tol_std_dev;
            this.friction_angle = fric_angle;
        }

        /// <summary>
        /// The ground damping arguments are stored in the ground_drag_coeff fields. The library's
        /// loader always passes 0 for both.
        /// </summary>
        public void set_rigid_body_values(double normal_rest_mean, double normal_rest_tol_std_dev, double ground_damping_coeff_mean, double ground_damping_coeff_tol_std_dev,
            double dynamic_friction_mean, double dynamic_friction_stddev, double rolling_friction_mean, double rolling_friction_stddev)
        {
            this.ground_drag_coeff_mean = ground_damping_coeff_mean;
            this.ground_drag_coeff_tolerance = ground_damping_coeff_tol_std_dev;
            this.normal_restitution_mean = normal_rest_mean;
            this.normal_restitution_tolerance = normal_rest_tol_std_dev;
            this.dynamic_friction = dynamic_friction_mean;
            this.dynamic_friction_tolerance = dynamic_friction_stddev;
            this.rolling_friction = rolling_friction_mean;
            this.rolling_friction_tolerance = rolling_friction_stddev;
        }

        /// <summary>
        /// Reads the DisplayPropertyAttribute on the MaterialData property named propName and
        /// copies the min and max parsed from its rangeString into stats. Without the attribute the
        /// range is left unchanged.
        /// </summary>
        private void setRangeMinMax(StatsDistribution stats, string propName)
        {
            PropertyInfo pInfo = typeof(MaterialData).GetProperty(propName);
            var attr = pInfo.GetCustomAttribute<DisplayPropertyAttribute>();

            if (attr != null)
            {
                var validation = new LORRAVIADoubleValidation(attr.rangeString, pInfo);
                stats.rangeMin = validation.getMinValue();
                stats.rangeMax = validation.getMaxValue();
            }
        }

        /// <summary>
        /// Normal restitution is always applied. is_rigid_body then picks either ground damping,
        /// rolling friction and dynamic friction, or tangential restitution and friction angle.
        /// Each stats object keeps its own distribution, and its range is set before its values.
        /// </summary>
        public void applyToData(MaterialData md, bool is_rigid_body)
        {
            setRangeMinMax(md.NormalRestitutionStats, nameof(MaterialData.NormalRestitutionStats));
            md.NormalRestitutionStats.set_all_values(normal_restitution_mean, md.NormalRestitutionStats.dist, normal_restitution_tolerance);

            if (is_rigid_body)
            {
                setRangeMinMax(md.GroundDampingCoefficientStats, nameof(MaterialData.GroundDampingCoefficientStats));
                md.GroundDampingCoefficientStats.set_all_values(ground_drag_coeff_mean, md.GroundDampingCoefficientStats.dist, ground_drag_coeff_tolerance);

                setRangeMinMax(md.RollingFrictionStats, nameof(MaterialData.RollingFrictionStats));
                md.RollingFrictionStats.set_all_values(rolling_friction, md.RollingFrictionStats.dist, rolling_friction_tolerance);
                
                setRangeMinMax(md.DynamicFrictionStats, nameof(MaterialData.DynamicFrictionStats));
                md.DynamicFrictionStats.set_all_values(dynamic_friction, md.DynamicFrictionStats.dist, dynamic_friction_tolerance);
            }
            else
            {
                setRangeMinMax(md.TangentialRestitutionStats, nameof(MaterialData.TangentialRestitutionStats));
                md.TangentialRestitutionStats.set_all_values(tangential_restitution_mean, md.TangentialRestitutionStats.dist, tangential_restitution_tolerance);

                setRangeMinMax(md.FrictionAngleStats, nameof(MaterialData.FrictionAngleStats));
                // Presets carry no friction-angle tolerance, so the current standard deviation is
                // passed back unchanged.
                md.FrictionAngleStats.set_all_values(friction_angle, md.FrictionAngleStats.dist, md.FrictionAngleStats.stdv, false);
            }
        }

        public string type { get; set; }
        public string name { get; set; }
        public string surface { get; set; }
        public string reference { get; set; }
        /// <summary>
        /// Lump mass only; loaded from column 7 of the lumped-mass file.
        /// </summary>
        public double friction_angle { get; set; }

        /// <summary>
        /// Rigidbody only
        /// </summary>
        public double rolling_friction { get; set; }
        /// <summary>
        /// Rigidbody only
        /// </summary>
        public double rolling_friction_tolerance { get; set; }
        /// <summary>
        /// Rigidbody only
        /// </summary>
        public double dynamic_friction { get; set; }
        /// <summary>
        /// Rigidbody only
        /// </summary>
        public double dynamic_friction_tolerance { get; set; }

        /// <summary>
        /// Lump Mass only
        /// </summary>
        public double tangential_restitution_mean { get; set; }
        /// <summary>
        /// Both rigidbody and lump
        /// </summary>
        public double normal_restitution_mean { get; set; }
        /// <summary>
        /// rigidbody only
        /// </summary>
        public double ground_drag_coeff_mean { get; set; }
        /// <summary>
        /// Lump mass only
        /// </summary>
        public double tangential_restitution_tolerance { get; set; }
        /// <summary>
        /// Both rigidbody and lump mass
        /// </summary>
        public double normal_restitution_tolerance { get; set; }
        /// <summary>
        /// Rigidbody only
        /// </summary>
        public double ground_drag_coeff_tolerance { get; set; }
    }

    public class MaterialDataCommonTypeLibrary
    {
        /// <summary>
        /// Set once in the constructor. Chooses which CSV is read and how each row is parsed.
        /// </summary>
        private bool m_is_rigid_body;
        /// <summary>
        /// Never null after Initialize, but empty if the read failed.
        /// </summary>
        private List<MaterialDataCommonType> populated_list;
        public MaterialDataCommonTypeLibrary(bool isRigidBody)
        {
            m_is_rigid_body = isRigidBody;
            Initialize();
        }

        private void Initialize()
        {
            // The CSV is looked up in a Data folder next to the running assembly.
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), m_is_rigid_body ? "Data\\RigidbodyProperties.csv" : "Data\\LumpedMassProperties.csv");
            var readerMaterialCommonTypes = new ReadCSVDataAsStringArray(path, 0, 100, int.MaxValue);

            readerMaterialCommonTypes.SetDelimiters(new char[] { ';' });

            // Ten columns for rigid-body rows and nine for lumped-mass rows, matching the indices
            // read below.
            var columns = m_is_rigid_body ? new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 } : new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
            readerMaterialCommonTypes.AssignColumnByOrder(columns);
            // The first two lines of the file are headers.
            readerMaterialCommonTypes.NumberOfLinesToSkip = 2;

            using (WaitCursor wiat = new WaitCursor())
            {
                List<string[]> linesResults = new List<string[]>();


                try
                {
                    readerMaterialCommonTypes.GetDataFromFile(linesResults);
                    // A single bad number makes double.Parse throw, which ends the load. Any
                    // failure is traced; the rows already added are kept, and a failed read
                    // leaves populated_list empty.
                    populated_list = new List<MaterialDataCommonType>(linesResults.Count);

                    for (int i = 0; i < linesResults.Count; i++)
                    {
                        if (m_is_rigid_body)
                        {
                            // Rigid-body columns: 0 type, 1 and 2 normal restitution, 5 and 6
                            // dynamic friction, 7 and 8 rolling friction, 9 reference. Columns 3
                            // and 4 are not read, and ground damping is set to 0.
                            MaterialDataCommonType row = new MaterialDataCommonType(linesResults[i][0], string.Empty, string.Empty, linesResults[i][9]);
                            row.set_rigid_body_values(double.Parse(linesResults[i][1]), double.Parse(linesResults[i][2]), 0, 0, double.Parse(linesResults[i][5]), double.Parse(linesResults[i][6]), double.Parse(linesResults[i][7]), double.Parse(linesResults[i][8]));
                            populated_list.Add(row);
                        }
                        else
                        {
                            // Lumped-mass columns: 0 type, 1 name, 2 surface, 3 and 4 normal
                            // restitution, 5 and 6 tangential restitution, 7 friction angle, 8
                            // reference.
                            MaterialDataCommonType row = new MaterialDataCommonType(linesResults[i][0], linesResults[i][1], linesResults[i][2], linesResults[i][8]);
                            row.set_lump_mass_values(double.Parse(linesResults[i][3]), double.Parse(linesResults[i][4]), double.Parse(linesResults[i][5]), double.Parse(linesResults[i][6]), double.Parse(linesResults[i][7]));
                            populated_list.Add(row);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Report the failure and keep the library usable with the presets read so far.
                    System.Diagnostics.Trace.TraceError("Could not load contact property presets from " + path + ": " + ex);
                    // The list is still null when GetDataFromFile throws, so an empty one is made
                    // for the lookup methods.
                    if (populated_list == null)
                    {
                        populated_list = new List<MaterialDataCommonType>();
                    }
                }
            }
        }

        /// <summary>
        /// The dictionary acts as a set of distinct types; only its keys are used. Example: rows
        /// typed Soil, Rock, Soil give [Rock, Soil], sorted with the default string comparer.
        /// </summary>
        public List<string> GetMaterialTypeList()
        {
            var tmp = new Dictionary<string, int>();
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (tmp.ContainsKey(populated_list[i].type))
                {
                    tmp[populated_list[i].type] += 1;
                }
                else
                {
                    tmp.Add(populated_list[i].type, 0);
                }
            }

            var result = tmp.Keys.ToList();
            result.Sort();

            return result;
        }

        /// <summary>
        /// Matches are exact and case-sensitive. Rigid-body rows all have an empty name, so each
        /// rigid-body type yields a single empty string.
        /// </summary>
        public List<string> GetNameList(string matType)
        {
            var tmp = new Dictionary<string, int>();
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (populated_list[i].type == matType)
                {
                    if (tmp.ContainsKey(populated_list[i].name))
                    {
                        tmp[populated_list[i].name] += 1;
                    }
                    else
                    {
                        tmp.Add(populated_list[i].name, 0);
                    }
                }
            }

            var result = tmp.Keys.ToList();
            result.Sort();
            
            return result;
        }

        /// <summary>
        /// Returns the distinct surfaces for rows matching both keys, sorted. Rigid-body rows give
        /// one empty string.
        /// </summary>
        public List<string> GetSurfaceList(string matType, string name)
        {
            var tmp = new Dictionary<string, int>();
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (populated_list[i].type == matType && populated_list[i].name == name)
                {
                    if (tmp.ContainsKey(populated_list[i].surface))
                    {
                        tmp[populated_list[i].surface] += 1;
                    }
                    else
                    {
                        tmp.Add(populated_list[i].surface, 0);
                    }
                }
            }

            var result = tmp.Keys.ToList();
            result.Sort();

            return result;
        }

        /// <summary>
        /// Returns the first row matching all three keys, or null. The stored instance itself is
        /// returned, so changes to it affect later lookups.
        /// </summary>
        public MaterialDataCommonType GetCommonType(string matType, string name, string surface)
        {
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (populated_list[i].type == matType && populated_list[i].name == name && populated_list[i].surface == surface)
                    return populated_list[i];
            }
            return null;
        }
    }
}
