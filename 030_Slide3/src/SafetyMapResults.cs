/*
 * Loads a safety map from a binary indexed results reader: a possibly sheared grid of surface
 * points, plus factor of safety values for some of those points. It also caches summary statistics
 * of the values. read_data clears the points, the values and the cache before refilling them, so
 * GetSummaryStats and GetMapValue only reflect the last read.
 */
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
  public class SafetyMapResults
  {

    public Dictionary<int, double> pointValue;
    public List<Point3D> pointGeometry;      // Just points - no element type

    private SummaryStatistics _summaryStats; // This may be for value or for gradient, it is just making sure not to keep calling GetSummaryStats()

    public SafetyMapResults()
    {
      pointValue = new Dictionary<int, double>();
      pointGeometry = new List<Point3D>();
    }

    public bool read_data(BinIdxReader reader)
    {
      pointValue.Clear();
      pointGeometry.Clear();
      _summaryStats = null;

      if(reader.SeekToSection("safety map"))
      {
        double xmin, ymin, dx0, dy0, dx1, dy1;
        int nx, ny;
        int numz;
        reader.Read(out xmin);
        reader.Read(out ymin);
        reader.Read(out dx0);
        reader.Read(out dy0);
        reader.Read(out dx1);
        reader.Read(out dy1);
        reader.Read(out nx);
        reader.Read(out ny);

        if(reader.SeekToSubSection("safety map", "z values"))
        {
          reader.Read(out numz);
          for(int ix = 0; ix < nx; ix++)
          {
            for(int iy = 0; iy < ny; iy++)
            {
              // Each point is the origin plus ix steps of (dx0, dy0) and iy steps of (dx1, dy1).
              // Points are stored with iy varying fastest, so a point's index is ix * ny + iy; for
              // example, ny = 5, ix = 2 and iy = 3 give index 13.
              double x = xmin + ix * dx0 + iy * dx1;
              double y = ymin + ix * dy0 + iy * dy1;
              double z;
              reader.Read(out z);
              pointGeometry.Add(new Point3D(x, y, z));
            }
          }
        }
        else
          return false;

        // The fos block is sparse: a count, then pairs of point index and value. A repeated index
        // keeps the last value, and an index at or beyond the number of points is skipped. If
        // either subsection is missing, the method returns false and the data may be partly
        // filled.
        if(reader.SeekToSubSection("safety map", "fos values"))
        {
          int count;
          reader.Read(out count);
          for(int i = 0; i < count; i++)
          {
            int pt_index;
            double fos;
            reader.Read(out pt_index);
            reader.Read(out fos);
            if(pointGeometry.Count > pt_index)
              pointValue[pt_index] = fos;
          }
        }
        else
          return false;




        return true;
      }

      return false;
    }

    /// <summary>
    /// Computed once and cached; read_data clears the cache, so stats are recomputed after each
    /// read.
    /// </summary>
    public SummaryStatistics GetSummaryStats()
    {
      if(_summaryStats == null)
        ReComputeSummaryStats();
      return _summaryStats;
    }

    private void ReComputeSummaryStats()
    {
      // Only points that received a fos value feed the statistics.
      NumericalDataSet stats = new NumericalDataSet();
      foreach(KeyValuePair<int, double> ptVal in pointValue)
        stats.data_point += ptVal.Value;

      _summaryStats = stats.GetSummaryStats();
    }

    public double GetMapValue(int point)
    {
      // A point with no fos entry gives NaN, not a numeric sentinel.
      if(pointValue.ContainsKey(point))
        return pointValue[point];
      return double.NaN;
    }
  }
}
