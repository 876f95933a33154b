using System;
using System.IO;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Names, units and file locations of the slope results. The engine writes its results into a
    /// folder beside the project file named after it (C:\a\b.slide3 gives C:\a\b\).
    /// </summary>
    public static class Results
    {
        /// <summary>
        /// Kinds of result. NUM_MATERIALS counts them and marks a data type not yet chosen.
        /// </summary>
        public enum Material
        {
            SURFACES = 0,
            BOLTS,
            NUM_MATERIALS
        }

        /// <summary>
        /// The results folder is the base filename itself, with trailing spaces replaced by
        /// underscores, and a separator is appended so file names can be concatenated directly.
        /// </summary>
        public static string getResultsFolderName(string baseFilename)
        {
            string folder = StringExtension.ReplaceTrailingSpaceWithUnderscore(baseFilename);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Surface data types are the AnalysisDataType values; a type outside it gives an empty
        /// name, and units can still be appended after it.
        /// </summary>
        public static string DataTypeToName(Material material, ulong datatype, Units units, bool include_units)
        {
            string name = "";
            if (material == Material.SURFACES && Enum.IsDefined(typeof(AnalysisDataType), (int)datatype))
                name = EnumViewConverter.GetEnumDescription((AnalysisDataType)(int)datatype);

            if (include_units)
                name = name + " " + DataTypeUnits(material, datatype, units, true, Units.LabelLength.SHORT);
            return name;
        }

        public static string DataTypeUnits(Material material, ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT)
        {
            string unit_string = "";
            if (units == null || material != Material.SURFACES)
                return unit_string;

            switch ((AnalysisDataType)(int)dataType)
            {
                case AnalysisDataType.COLUMN_VOLUME:
                    unit_string = units.volume(label_length);
                    break;
                case AnalysisDataType.COLUMN_WEIGHT:
                    unit_string = units.force(label_length);
                    break;
            }
            if (include_brackets && !string.IsNullOrEmpty(unit_string))
                unit_string = "(" + unit_string + ")";
            return unit_string;
        }

        public static string predefinedDataTypeToIcon(Material material, ulong dataType)
        {
            return material == Material.BOLTS ? "/ScientificComputing;component/Icons/Entities/bolt.ico" : "/Slide3/Icons/results/results.ico";
        }
    }
}
