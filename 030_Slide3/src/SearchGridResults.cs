/*
 * Holds the factor of safety computed at each grid search centre and looks values up by three grid
 * indices. The values are read as a count followed by that many values from a binary indexed
 * results section. Summary statistics are rebuilt on every GetSummaryStats call and cover only
 * non-negative values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
  public class SearchGridResults
  {
    public List<double> _gridSearchCenterFos;
    private SummaryStatistics _summaryStats;

    public SearchGridResults()
    {
      _gridSearchCenterFos = new List<double>();
    }

    public bool read_grid_search_centers_fos(BinIdxReader reader)
    {
      _gridSearchCenterFos.Clear();
      // The list is cleared first, so a missing section returns false and leaves it empty.
      if(reader.SeekToSection("grid search centers fos"))
      {
        int count;
        reader.Read(out count);
        double val;
        for(int i = 0; i < count; i++)
        {
          reader.Read(out val);
          _gridSearchCenterFos.Add(val);
        }
        return true;
      }
      return false;
    }

    private int get_id(int xid, int yid, int zid, GridSearchData sgData)
    {
      int grid_ny = sgData.GridNX;
      int grid_nz = sgData.GridNY;
      int grid_nx = sgData.GridNZ;
      int id = xid + grid_ny * yid + grid_ny * grid_nz * zid;
      return id;
    }

    public double getGridSearchFOS(int xid, int yid, int zid, GridSearchData sgData)
    {
      int grid_nx = sgData.GridNX;
      int grid_ny = sgData.GridNY;
      int grid_nz = sgData.GridNZ;
      double fos = double.MinValue;

      // z varies fastest, then y, then x. For example, nx = 2, ny = 3, nz = 4 and indices (1, 2,
      // 3) give 3 + 4*2 + 12*1 = 23. An index outside the list yields double.MinValue.
      int linearId = zid + grid_nz * yid + grid_nz * grid_ny * xid;
      if(linearId >= 0 && linearId < _gridSearchCenterFos.Count())
      {
        fos = _gridSearchCenterFos[linearId];
      }

      return fos;
    }

    public SummaryStatistics GetSummaryStats()
    {
      RecomputeSummaryStats();
      return _summaryStats;
    }

    public void RecomputeSummaryStats()
    {
      if(_summaryStats == null)
        _summaryStats = new SummaryStatistics();

      // The same SummaryStatistics object is reset and reused, so a result returned earlier
      // changes on the next call.
      _summaryStats.Reset();

      _summaryStats.max = double.MinValue;

      NumericalDataSet stats = new NumericalDataSet();
      foreach(double fos in _gridSearchCenterFos)
        if(fos >= 0.0)// only for valid fos
          stats.data_point += fos;

      _summaryStats.min = stats.min;
      _summaryStats.max = stats.max;
      _summaryStats.mean = stats.mean;
      _summaryStats.stdv = stats.std_dev;
      _summaryStats.num_data = stats.num_data;
      stats.copy_data_to(ref _summaryStats.data);
    }

  }

}
