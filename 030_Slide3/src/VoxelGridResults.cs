/*
 * Stores a regular 3D voxel grid read from a BinIdxReader: its bounds, cell counts and cell
 * spacing, plus sparse fos and pwp values keyed by a flattened cell index. read_geometry_info has
 * to run before any lookup, because both the flattened index and the coordinate-to-cell conversion
 * depend on the grid sizes and spacing. Summary statistics for both value sets are computed on
 * first request and cached until ReComputeSummaryStats runs again.
 */
namespace Slide3
{
    using LORRAVIA;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VoxelGridResults
    {
        public double
            m_Xmin, m_Ymin, m_Zmin,
            m_Xmax, m_Ymax, m_Zmax,
            m_dX, m_dY, m_dZ;

        public int m_gridSizeX, m_gridSizeY, m_gridSizeZ;

        private Dictionary<int, double> fos;
        private Dictionary<int, double> pwp;

        private Dictionary<string, SummaryStatistics> _summaryStats;

        public VoxelGridResults()
        {
            // Minimum bounds start at MaxValue and maximum bounds at MinValue, so each minimum
            // lies above its maximum until read_geometry_info succeeds. Spacings and grid sizes
            // start at zero.
            m_Xmin = double.MaxValue;
            m_Ymin = double.MaxValue;
            m_Zmin = double.MaxValue;

            m_Xmax = double.MinValue;
            m_Ymax = double.MinValue;
            m_Zmax = double.MinValue;

            m_dX = 0;
            m_dY = 0;
            m_dZ = 0;

            m_gridSizeX = 0;
            m_gridSizeY = 0;
            m_gridSizeZ = 0;

            fos = new Dictionary<int, double>();
            pwp = new Dictionary<int, double>();
        }

        /// <summary>
        /// Reads in a fixed order: three minimums, three maximums, three cell counts, then three
        /// spacings. That order must match the layout of the voxel grid section. Returns false and
        /// leaves every field as it was when the section is absent.
        /// </summary>
        public bool read_geometry_info(BinIdxReader reader)
        {
            if (reader.SeekToSection("voxel grid"))
            {
                reader.Read(out m_Xmin);
                reader.Read(out m_Ymin);
                reader.Read(out m_Zmin);

                reader.Read(out m_Xmax);
                reader.Read(out m_Ymax);
                reader.Read(out m_Zmax);

                reader.Read(out m_gridSizeX);
                reader.Read(out m_gridSizeY);
                reader.Read(out m_gridSizeZ);

                reader.Read(out m_dX);
                reader.Read(out m_dY);
                reader.Read(out m_dZ);

                return true;
            }

            return false;
        }

        public bool read_fos(BinIdxReader reader)
        {
            // Cleared before the seek, so a file without the fos subsection leaves no values from
            // an earlier read. Each entry is an index followed by a value, and a repeated index
            // keeps the last value read. The cached statistics are not updated here.
            fos.Clear();
            if (reader.SeekToSubSection("voxel grid", "fos values"))
            {
                int num_sections;
                reader.Read(out num_sections);
                for (int i = 0; i < num_sections; ++i)
                {
                    int current_section_index;
                    double current_section_fos;
                    reader.Read(out current_section_index);
                    reader.Read(out current_section_fos);
                    fos[current_section_index] = current_section_fos;
                }
                return true;
            }

            return false;
        }

        public bool read_pwp(BinIdxReader reader)
        {
            // Same layout and rules as read_fos, for the pwp subsection.
            pwp.Clear();
            if (reader.SeekToSubSection("voxel grid", "pwp values"))
            {
                int num_sections;
                reader.Read(out num_sections);
                for (int i = 0; i < num_sections; ++i)
                {
                    int current_section_index;
                    double current_section_pwp;
                    reader.Read(out current_section_index);
                    reader.Read(out current_section_pwp);
                    pwp[current_section_index] = current_section_pwp;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Flattens a cell position with x varying fastest, then y, then z. With gridSizeX = 10 and
        /// gridSizeY = 5, cell (2, 3, 4) maps to 2 + 10·3 + 10·5·4 = 232.
        /// </summary>
        private int get_id(int xid, int yid, int zid)
        {
            return xid +
                         (m_gridSizeX) * (yid) +
                         (m_gridSizeX) * (m_gridSizeY) * (zid);
        }

        public double getVoxelValue(VoxelDataType voxelType, int xid, int yid, int zid)
        {
            switch (voxelType)
            {
                case VoxelDataType.FOS:
                    return getVoxelFOS(xid, yid, zid);
                case VoxelDataType.PWP:
                    return getVoxelPWP(xid, yid, zid);
            }
            // Reached for any data type other than FOS and PWP; it returns the same value as a
            // cell with no stored data.
            return double.MinValue;
        }

        public double getVoxelFOS(int xid, int yid, int zid)
        {
            double value = double.MinValue;
            // Uses the same flattening as get_id. Cells missing from the sparse dictionary return
            // double.MinValue, so callers must read that value as "no data".
            int id = xid +
                         (m_gridSizeX) * (yid) +
                         (m_gridSizeX) * (m_gridSizeY) * (zid);

            if (fos.ContainsKey(id))
            {
                value = fos[id];
            }

            return value;
        }

        public double getVoxelPWP(int xid, int yid, int zid)
        {
            double value = double.MinValue;
            int id = xid +
                         (m_gridSizeX) * (yid) +
                         (m_gridSizeX) * (m_gridSizeY) * (zid);
            if (pwp.ContainsKey(id))
            {
                value = pwp[id];
            }
            return value;
        }

        // Convert the x,y, and z values to index values
        public int getXindex(double x) { int i = (int)Math.Floor((x - m_Xmin) / m_dX); return i < 0 ? 0 : (i >= m_gridSizeX ? (m_gridSizeX - 1) : i); }
        /// <summary>
        /// Each axis maps a coordinate to the cell containing it and clamps to the grid. With Ymin
        /// = 0 and dY = 0.5, y = 1.3 gives floor(2.6) = 2; a y below Ymin gives 0, and a y past the
        /// last cell gives gridSizeY - 1.
        /// </summary>
        public int getYindex(double y) { int i = (int)Math.Floor((y - m_Ymin) / m_dY); return i < 0 ? 0 : (i >= m_gridSizeY ? (m_gridSizeY - 1) : i); }
        public int getZindex(double z) { int i = (int)Math.Floor((z - m_Zmin) / m_dZ); return i < 0 ? 0 : (i >= m_gridSizeZ ? (m_gridSizeZ - 1) : i); }

        /// <summary>
        /// Computes both statistic sets only on first use. A key other than fos or pwp throws
        /// KeyNotFoundException.
        /// </summary>
        public SummaryStatistics GetSummaryStats(string data_type)
        {
            if (_summaryStats == null)
            {
                ReComputeSummaryStats();
            }
            return _summaryStats[data_type];
        }

        public void ReComputeSummaryStats()
        {
            // Builds a new dictionary with fos and pwp entries, which GetSummaryStats reads. Call
            // this after reloading values so the cache matches them.
            _summaryStats = new Dictionary<string, SummaryStatistics>();

            var fos = ComputeSummaryStatsFOS();
            if (!_summaryStats.ContainsKey("fos"))
            {
                _summaryStats.Add("fos", fos);
            }
            else
            { _summaryStats["fos"] = fos; }

            var pwp = ComputeSummaryStatsPWP();
            if (!_summaryStats.ContainsKey("pwp"))
            {
                _summaryStats.Add("pwp", pwp);
            }
            else
            { _summaryStats["pwp"] = pwp; }
        }

        public SummaryStatistics ComputeSummaryStatsFOS()
        {
            var ret = SummaryStatistics.getEmptyStats();
            NumericalDataSet nds = new NumericalDataSet();

            // Each fos value, in dictionary order, is assigned to nds.data_point; the statistics
            // and a copy of the data are then taken from nds.
            foreach (var i in this.fos.Values.ToList())
            {
                nds.data_point = i;
            }

            ret.min = nds.min;
            ret.max = nds.max;
            ret.mean = nds.mean;
            ret.stdv = nds.std_dev;
            ret.num_data = nds.num_data;
            nds.copy_data_to(ref ret.data);

            return ret;
        }

        public SummaryStatistics ComputeSummaryStatsPWP()
        {
            var ret = SummaryStatistics.getEmptyStats();
            NumericalDataSet nds = new NumericalDataSet();

            // Same steps as the fos version, applied to the pwp values.
            foreach (var i in this.pwp.Values.ToList())
            {
                nds.data_point = i;
            }

            ret.min = nds.min;
            ret.max = nds.max;
            ret.mean = nds.mean;
            ret.stdv = nds.std_dev;
            ret.num_data = nds.num_data;
            nds.copy_data_to(ref ret.data);

            return ret;
        }
    }
}
