/*
 * Defines three point importers that share one parent, which uses the base class's file loading
 * and adds only handling of the value unit. PostProcessReadFile replaces _mapType with the first
 * grid row's data4 text when that text is present. LoadFileIntoBuffer runs the base load and then
 * takes the unit from the last parenthesised part of _mapType. The two subclasses add no behaviour
 * of their own.
 */
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public class MilarexQuikSlopeDataPointImporter : DatapointImporter
    {
        public MilarexQuikSlopeDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType type)
            : base(units, type)
        {
        }

        /// <summary>
        /// Gets the flag to allow empty rows or not
        /// </summary>
        /// <returns>True if empty rows are allowed</returns>
        public override bool GetAllowEmptyRows()
        {
            return true;
        }

        /// <summary>
        /// For example, "Velocity (mm/day)" gives "mm/day", and "(a) b (c)" gives "c". The backward
        /// search for '(' starts at the last ')'. If either bracket is missing, the result is an
        /// empty string.
        /// </summary>
        private string GetUnitFromProperty(string property)
        {
            string unit = "";
            int end_of_unit = property.LastIndexOf(')');
            if (end_of_unit != -1)
            {
                int start_of_unit = property.LastIndexOf('(', end_of_unit);
                if (start_of_unit != -1)
                {
                    unit = property.Substring(start_of_unit + 1, end_of_unit - start_of_unit - 1);
                }
            }
            return unit;
        }

        /// <summary>
        /// Load the file
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The parameter</param>
        protected override void LoadFileIntoBuffer(Object sender = null, DoWorkEventArgs e = null)
        {
            base.LoadFileIntoBuffer(sender, e);
            // The unit is read only after the base load, so it reflects _mapType as that load left
            // it.
            this._valuesUnit = GetUnitFromProperty(this._mapType);
        }

        protected override void PostProcessReadFile(ImportPointCloudDataTextFileWindow window)
        {
            // If the window, the grid, its first row or data4 is null, or the text is empty, the
            // current _mapType is kept.
            string newMapType = window?.full_datagrid?.FirstOrDefault()?.data4;
            if (!string.IsNullOrEmpty(newMapType))
                _mapType = newMapType; // set the map type
        }

    }

    public class MilarexDataPointImporter : MilarexQuikSlopeDataPointImporter
    {
        public MilarexDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType type)
            : base(units, type)
        { }
    }

    public class QuikSlopeDataPointImporter : MilarexQuikSlopeDataPointImporter
    {
        public QuikSlopeDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType type)
            : base(units, type)
        { }
    }

}
