/*
 * Holds the analysis options of a slope model, and saves and loads them as flat XML items under
 * one element, with the minimum and maximum data output blocks as child elements.
 * GetInUseAnalysisTypes turns the method flags into the list of methods to run. fromXML and toXML
 * use the same key strings. Because loading overwrites only what the file holds, the expected
 * order is to construct the object with its defaults and then call fromXML. Units comes only from
 * the constructor and is not part of the XML.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The analysis settings of a slope: the limit equilibrium methods to compute, the iteration
    /// limits, the number of columns, the interslice function of GLE, the advanced checks written
    /// to the compute file and the symmetry plane of a symmetric model.
    /// </summary>
    public class AnalysisSettings : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Which slip surfaces the engine writes out: all, or only those below a factor of
        /// safety, or only the lowest few, and for the minimum surfaces only converged ones.
        /// </summary>
        public class DataOutput
        {
            /// <summary>
            /// Off by default here; the minimum-surface instance created by AnalysisSettings
            /// switches it on.
            /// </summary>
            public bool output_data { get; set; }
            public bool only_FS_below { get; set; }
            /// <summary>
            /// Threshold paired with only_FS_below, stored even while that flag is off.
            /// </summary>
            public double FS_below { get; set; } = 1.5;
            public bool only_lowest { get; set; }
            /// <summary>
            /// Count paired with only_lowest, stored even while that flag is off.
            /// </summary>
            public int num_lowest { get; set; } = 10;
            public bool converged_only { get; set; } = true;

            /// <summary>
            /// Each item falls back to the current value, so a block written without a key keeps
            /// the default above, or the one the owning AnalysisSettings set when it created the
            /// block.
            /// </summary>
            public void fromXML(XObjectElement x)
            {
                output_data = x.Item("output_data", output_data);
                only_FS_below = x.Item("only_FS_below", only_FS_below);
                FS_below = x.Item("FS_below", FS_below);
                only_lowest = x.Item("only_lowest", only_lowest);
                num_lowest = x.Item("num_lowest", num_lowest);
                converged_only = x.Item("converged_only", converged_only);
            }

            /// <summary>
            /// Writes the same six keys that fromXML reads, then returns the element passed in so
            /// the caller can add it to its parent.
            /// </summary>
            public XObjectElement toXML(XObjectElement x)
            {
                x.Item("output_data", output_data);
                x.Item("only_FS_below", only_FS_below);
                x.Item("FS_below", FS_below);
                x.Item("only_lowest", only_lowest);
                x.Item("num_lowest", num_lowest);
                x.Item("converged_only", converged_only);
                return x;
            }
        }

        /// <summary>
        /// Only Units is taken here; every other setting starts at its property default.
        /// </summary>
        public AnalysisSettings(Units units)
        {
            Units = units;
        }

        /// <summary>
        /// Get-only and created with the object: loading fills these instances in place instead of
        /// replacing them, so a reference taken before loading sees the loaded values. The minimum
        /// block writes output by default and the maximum block does not.
        /// </summary>
        public DataOutput min_data_output { get; } = new DataOutput { output_data = true };
        public DataOutput max_data_output { get; } = new DataOutput();

        /// <summary>
        /// Assigned only in the constructor, and neither written nor read by the XML methods.
        /// </summary>
        public Units Units { get; private set; }

        #region Methods
        /// <summary>
        /// By default Bishop and Janbu are on and Spencer and GLE are off.
        /// </summary>
        public bool is_bishop { get; set; } = true;
        public bool is_janbu { get; set; } = true;
        public bool is_spencer { get; set; } = false;
        public bool is_gle { get; set; } = false;

        /// <summary>
        /// The methods switched on, in the order the engine computes them.
        /// </summary>
        public List<SlideAnalysisTypes> GetInUseAnalysisTypes()
        {
            // A new list is built on each call, so callers may change it. With the defaults it
            // holds Bishop_Simplified then Janbu_Simplified; with every flag off it is empty.
            var types = new List<SlideAnalysisTypes>();
            if (is_bishop) types.Add(SlideAnalysisTypes.Bishop_Simplified);
            if (is_janbu) types.Add(SlideAnalysisTypes.Janbu_Simplified);
            if (is_spencer) types.Add(SlideAnalysisTypes.Spencer);
            if (is_gle) types.Add(SlideAnalysisTypes.Gle_Morgenstern_Price);
            return types;
        }
        #endregion Methods

        #region Solution
        public int MaxIterations { get; set; } = 75;
        public double Tolerance { get; set; } = 0.005;
        public int NumColumns { get; set; } = 50;
        /// <summary>
        /// Saved as its integer value, so renumbering IntersliceFunctionNames changes what existing
        /// files load as.
        /// </summary>
        public IntersliceFunctionNames intersliceFunctionType { get; set; } = IntersliceFunctionNames.HALF_SINE;

        /// <summary>
        /// Direction of gravity; straight down unless changed.
        /// </summary>
        public Vector3D GravityDirection { get; set; } = new Vector3D(0, 0, -1);
        #endregion Solution

        #region Advanced
        /// <summary>
        /// Each check is a flag and a value held in separate properties, so switching a check off
        /// keeps its value for when it is switched back on. Both are saved either way.
        /// </summary>
        public bool is_max_columns_with_base_tension { get; set; } = false;
        public double max_columns_with_base_tension_percent { get; set; } = 10.0;
        public bool is_zero_shear_when_base_tension { get; set; } = false;
        public bool is_max_base_angle { get; set; } = false;
        public double max_base_angle { get; set; } = 85.0;
        public bool is_min_lambda { get; set; } = false;
        public double min_lambda { get; set; } = -1.0;
        public bool is_max_lambda { get; set; } = false;
        public double max_lambda { get; set; } = 1.0;
        public bool is_min_iteration_FS { get; set; } = false;
        public double min_iteration_FS { get; set; } = 0.0;
        public bool is_max_iteration_FS { get; set; } = false;
        public double max_iteration_FS { get; set; } = 100.0;
        /// <summary>
        /// Has no flag of its own and is always saved.
        /// </summary>
        public double init_trial_FS { get; set; } = 1.0;
        public bool is_failure_direction_trend { get; set; } = false;
        public double failure_direction_trend { get; set; } = 0.0;
        public bool is_force_failure_direction_trend { get; set; } = false;
        public double force_failure_direction_trend { get; set; } = 0.0;
        public bool is_translate_to_origin_precision { get; set; } = true;
        public bool use_adjusted_center_of_rotation { get; set; } = true;
        public bool ignore_slip_surface_disc_errors { get; set; } = false;

        /// <summary>
        /// A symmetric model is computed as half a model, mirrored about the vertical plane
        /// through the two symmetry points.
        /// </summary>
        public bool is_symmetric_model { get; set; } = false;
        /// <summary>
        /// Both points start equal, and two equal points do not fix a vertical plane, so a model
        /// marked symmetric needs two distinct points set.
        /// </summary>
        public Point3D symmetry_point1 { get; set; } = new Point3D();
        public Point3D symmetry_point2 { get; set; } = new Point3D();
        #endregion Advanced

        /// <summary>
        /// Every item falls back to the current value, so items missing from older files keep
        /// their defaults.
        /// </summary>
        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            is_bishop = x.Item("is_bishop", is_bishop);
            is_janbu = x.Item("is_janbu", is_janbu);
            is_spencer = x.Item("is_spencer", is_spencer);
            is_gle = x.Item("is_gle", is_gle);
            MaxIterations = x.Item("MaxIterations", MaxIterations);
            Tolerance = x.Item("Tolerance", Tolerance);
            NumColumns = x.Item("NumColumns", NumColumns);
            // Read as an int, with the current value as fallback, then cast back. C# does not
            // check that the number is a defined member of the enum.
            intersliceFunctionType = (IntersliceFunctionNames)x.Item("intersliceFunctionType", (int)intersliceFunctionType);
            // Each component falls back on its own, so a file with only GravityZ keeps the current
            // X and Y. A new vector is assigned rather than the old one being changed.
            GravityDirection = new Vector3D(x.Item("GravityX", GravityDirection.X), x.Item("GravityY", GravityDirection.Y), x.Item("GravityZ", GravityDirection.Z));
            is_max_columns_with_base_tension = x.Item("is_max_columns_with_base_tension", is_max_columns_with_base_tension);
            max_columns_with_base_tension_percent = x.Item("max_columns_with_base_tension_percent", max_columns_with_base_tension_percent);
            is_zero_shear_when_base_tension = x.Item("is_zero_shear_when_base_tension", is_zero_shear_when_base_tension);
            is_max_base_angle = x.Item("is_max_base_angle", is_max_base_angle);
            max_base_angle = x.Item("max_base_angle", max_base_angle);
            is_min_lambda = x.Item("is_min_lambda", is_min_lambda);
            min_lambda = x.Item("min_lambda", min_lambda);
            is_max_lambda = x.Item("is_max_lambda", is_max_lambda);
            max_lambda = x.Item("max_lambda", max_lambda);
            is_min_iteration_FS = x.Item("is_min_iteration_FS", is_min_iteration_FS);
            min_iteration_FS = x.Item("min_iteration_FS", min_iteration_FS);
            is_max_iteration_FS = x.Item("is_max_iteration_FS", is_max_iteration_FS);
            max_iteration_FS = x.Item("max_iteration_FS", max_iteration_FS);
            init_trial_FS = x.Item("init_trial_FS", init_trial_FS);
            is_failure_direction_trend = x.Item("is_failure_direction_trend", is_failure_direction_trend);
            failure_direction_trend = x.Item("failure_direction_trend", failure_direction_trend);
            is_force_failure_direction_trend = x.Item("is_force_failure_direction_trend", is_force_failure_direction_trend);
            force_failure_direction_trend = x.Item("force_failure_direction_trend", force_failure_direction_trend);
            is_translate_to_origin_precision = x.Item("is_translate_to_origin_precision", is_translate_to_origin_precision);
            use_adjusted_center_of_rotation = x.Item("use_adjusted_center_of_rotation", use_adjusted_center_of_rotation);
            ignore_slip_surface_disc_errors = x.Item("ignore_slip_surface_disc_errors", ignore_slip_surface_disc_errors);
            is_symmetric_model = x.Item("is_symmetric_model", is_symmetric_model);
            // Same per-component fallback as gravity, applied to each symmetry point.
            symmetry_point1 = new Point3D(x.Item("symmetry_point1X", symmetry_point1.X), x.Item("symmetry_point1Y", symmetry_point1.Y), x.Item("symmetry_point1Z", symmetry_point1.Z));
            symmetry_point2 = new Point3D(x.Item("symmetry_point2X", symmetry_point2.X), x.Item("symmetry_point2Y", symmetry_point2.Y), x.Item("symmetry_point2Z", symmetry_point2.Z));
            // Child blocks are optional: when an element is missing, that block keeps its values,
            // which on a fresh object are the ones set at construction.
            XObjectElement xMin = x.ObjectElement("min_data_output");
            if (xMin != null)
                min_data_output.fromXML(xMin);
            XObjectElement xMax = x.ObjectElement("max_data_output");
            if (xMax != null)
                max_data_output.fromXML(xMax);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            // Keys here and in fromXML must stay identical; a key renamed on one side only is read
            // back as the current value, with no error.
            x.Item("is_bishop", is_bishop);
            x.Item("is_janbu", is_janbu);
            x.Item("is_spencer", is_spencer);
            x.Item("is_gle", is_gle);
            x.Item("MaxIterations", MaxIterations);
            x.Item("Tolerance", Tolerance);
            x.Item("NumColumns", NumColumns);
            // Cast to int to match the int read in fromXML.
            x.Item("intersliceFunctionType", (int)intersliceFunctionType);
            // Written as three scalar items, mirroring the three reads.
            x.Item("GravityX", GravityDirection.X);
            x.Item("GravityY", GravityDirection.Y);
            x.Item("GravityZ", GravityDirection.Z);
            x.Item("is_max_columns_with_base_tension", is_max_columns_with_base_tension);
            x.Item("max_columns_with_base_tension_percent", max_columns_with_base_tension_percent);
            x.Item("is_zero_shear_when_base_tension", is_zero_shear_when_base_tension);
            x.Item("is_max_base_angle", is_max_base_angle);
            x.Item("max_base_angle", max_base_angle);
            x.Item("is_min_lambda", is_min_lambda);
            x.Item("min_lambda", min_lambda);
            x.Item("is_max_lambda", is_max_lambda);
            x.Item("max_lambda", max_lambda);
            x.Item("is_min_iteration_FS", is_min_iteration_FS);
            x.Item("min_iteration_FS", min_iteration_FS);
            x.Item("is_max_iteration_FS", is_max_iteration_FS);
            x.Item("max_iteration_FS", max_iteration_FS);
            x.Item("init_trial_FS", init_trial_FS);
            x.Item("is_failure_direction_trend", is_failure_direction_trend);
            x.Item("failure_direction_trend", failure_direction_trend);
            x.Item("is_force_failure_direction_trend", is_force_failure_direction_trend);
            x.Item("force_failure_direction_trend", force_failure_direction_trend);
            x.Item("is_translate_to_origin_precision", is_translate_to_origin_precision);
            x.Item("use_adjusted_center_of_rotation", use_adjusted_center_of_rotation);
            x.Item("ignore_slip_surface_disc_errors", ignore_slip_surface_disc_errors);
            x.Item("is_symmetric_model", is_symmetric_model);
            x.Item("symmetry_point1X", symmetry_point1.X);
            x.Item("symmetry_point1Y", symmetry_point1.Y);
            x.Item("symmetry_point1Z", symmetry_point1.Z);
            x.Item("symmetry_point2X", symmetry_point2.X);
            x.Item("symmetry_point2Y", symmetry_point2.Y);
            x.Item("symmetry_point2Z", symmetry_point2.Z);
            // The child element names must match those fromXML looks up with ObjectElement,
            // otherwise the blocks are skipped on load.
            x.Add(min_data_output.toXML(new XObjectElement("min_data_output", typeof(DataOutput))));
            x.Add(max_data_output.toXML(new XObjectElement("max_data_output", typeof(DataOutput))));
            return x;
        }
    }
}
