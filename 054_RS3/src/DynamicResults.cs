/*
 * Loads time-history results for dynamic stages from per-stage binary files. Each value series is
 * stored in a dictionary keyed by stage index and sample point. Read stores the base file name and
 * runs read_dynamic_query_results. That method takes the project from the results cache, collects
 * the time-query sample points from the model graph, and calls ReadOneFile for each dynamic stage
 * in project order. ReadOneFile snaps each point it reads onto a nearby query point, so the keys
 * reuse the project's point objects. It then files the series under its component, and DataByType
 * lets callers pick a component dictionary by a solid data type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3;

public class DynamicResults
{
    public ResultsCache CachedResults { get; private set; }
    /// <summary>
    /// Set from CachedResults.Project on each read_dynamic_query_results call, and
    /// BuildExistingPointSet reads the model graph through it, so it must be set before that runs.
    /// </summary>
    RS3Project proj;

    /// <summary>
    /// Integer codes for the quantity held in each time-history record; ReadOneFile casts the int
    /// it reads to this enum and stores only the nine displacement, velocity and acceleration
    /// codes.
    /// </summary>
    public enum historyType
    {
        nothing = 0,
        pressure = 1,
        total_pressure = 2,
        xdisp = 3,
        ydisp = 4,
        zdisp = 5,
        xvel = 6,
        yvel = 7,
        zvel = 8,
        xacc = 9,
        yacc = 10,
        zacc = 11,
        xflux = 12,
        yflux = 13,
        zflux = 14,
        sxx = 15,
        syy = 16,
        szz = 17,
        syz = 18,
        sxz = 19,
        sxy = 20,
        s1 = 21,
        s2 = 22,
        s3 = 23,
        exx = 24,
        eyy = 25,
        ezz = 26,
        eyz = 27,
        exz = 28,
        exy = 29,
        e1 = 30,
        e2 = 31,
        e3 = 32,
        rx = 33,
        ry = 34,
        rz = 35,
        p = 36,
        q = 37,
        ev = 38,
        ep = 39,
    };

    private string base_file = "";

    /// <summary>
    /// Time values per stage index, taken from the first record read for that stage; later records
    /// of the same stage do not replace them.
    /// </summary>
    public Dictionary<int, List<double>> time_frames = new Dictionary<int, List<double>>();
    /// <summary>
    /// Displacement, acceleration and velocity series, one dictionary per axis, keyed by (stage
    /// index, point); each list holds one record's values in read order, and a later record with an
    /// equal key overwrites the earlier one.
    /// </summary>
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> disp_x = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> disp_y = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> disp_z = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> acc_x = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> acc_y = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> acc_z = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> velo_x = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> velo_y = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> velo_z = new Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>();

    /// <summary>
    /// Maps a solid data type code to the dictionary for that component and returns the dictionary
    /// itself rather than a copy, so changes made through it reach this object; any code other than
    /// the nine handled ones yields disp_x.
    /// </summary>
    public Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>> DataByType(ulong type_)
    {
        Dictionary<Tuple<int, devDept.Geometry.Point3D>, List<double>>? ret_dic = null;
        switch ((ResultsSolidsMetaData.SOLID_DATA_TYPES)type_)
        {
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP: ret_dic = disp_x; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP: ret_dic = disp_y; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP: ret_dic = disp_z; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_ACC: ret_dic = acc_x; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_ACC: ret_dic = acc_y; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_ACC: ret_dic = acc_z; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_VELO: ret_dic = velo_x; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_VELO: ret_dic = velo_y; break;
            case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_VELO: ret_dic = velo_z; break;
            default: ret_dic = disp_x; break;
        }
        return ret_dic;
    }

    public Dictionary<int, int> timesteps = new Dictionary<int, int>();

    public DynamicResults(ResultsCache cache)
    {
        CachedResults = cache;
    }

    /// <summary>
    /// Sample locations of time-query polylines, rebuilt by BuildExistingPointSet before any file
    /// is read and searched by ReadOneFile to snap points.
    /// </summary>
    private HashSet<devDept.Geometry.Point3D> time_query_points = new();

    public bool Read(string str)
    {
        // ReadOneFile builds every stage's file name from base_file, so it has to be stored before
        // reading starts.
        base_file = str;
        read_dynamic_query_results();
        return true;
    }

    bool ReadOneFile(int stage_id)
    {
        // Read the history section
        string fname = ResultsSolidsMetaData.getResultsTimeQueryFilename(base_file, stage_id + 1);
        var f = new LORRAVIA.TokenFileReader();
        // A missing file or a missing timehistory section makes this stage, and so the whole read,
        // stop with false.
        if (!f.Open(fname))
        {
            return false;
        }

        if (!f.SeekToToken("timehistory"))
        {
            return false;
        }

        // Section layout: a point count, then per point an int, three doubles for x, y and z, an
        // int type code, a value count and that many (time, value) double pairs.
        int num_points = f.Reader.ReadInt32();
        for (int n = 0; n < num_points; n++)
        {
            int ids = f.Reader.ReadInt32();
            double x = f.Reader.ReadDouble();
            double y = f.Reader.ReadDouble();
            double z = f.Reader.ReadDouble();
            devDept.Geometry.Point3D pt = new devDept.Geometry.Point3D(x, y, z);
            // find closest point in if they are very close
            double min_dist = double.MaxValue;
            devDept.Geometry.Point3D closest_ptm = new devDept.Geometry.Point3D();
            foreach (var ptm in time_query_points)
            {
                double dist = ptm.DistanceTo(pt);
                if (dist < min_dist)
                {
                    min_dist = dist;
                    closest_ptm = ptm;
                }
            }
            // Snapping within 0.01 makes the key use the project's own point. For example, a read
            // point (1.005, 2, 3) lies 0.005 from query point (1, 2, 3), so (1, 2, 3) is used.
            if (min_dist < 0.01)
            {
                pt = closest_ptm;
            }

            historyType type = (historyType)f.Reader.ReadInt32();

            int num_values = f.Reader.ReadInt32();
            List<double> time_points = new List<double>();
            List<double> points = new List<double>();
            for (int p = 0; p < num_values; p++)
            {
                double time = f.Reader.ReadDouble();
                double value = f.Reader.ReadDouble();
                time_points.Add(time);
                points.Add(value);
            }
            // Records with other type codes are read but not stored, though their times can still
            // set time_frames when they come first for the stage.
            switch (type)
            {
                case historyType.xdisp: disp_x[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.ydisp: disp_y[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.zdisp: disp_z[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.xacc: acc_x[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.yacc: acc_y[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.zacc: acc_z[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.xvel: velo_x[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.yvel: velo_y[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
                case historyType.zvel: velo_z[new Tuple<int, devDept.Geometry.Point3D>(stage_id, pt)] = new List<double>(points); break;
            }
            if (!time_frames.ContainsKey(stage_id))
            {
                time_frames[stage_id] = new List<double>(time_points);
            }
            f.IsEndOfSection();
        }



        return true;
    }

    public void Clear()
    {
        // Only time_frames is emptied here; the series dictionaries keep their entries until a
        // reread overwrites keys that are equal.
        time_frames.Clear();
    }

    private void BuildExistingPointSet()
    {
        time_query_points.Clear();

        // Only PolylineQueryNode leaves with the time-query role contribute their sample
        // locations, and the HashSet drops repeated points.
        foreach (var sperc in proj.RS3ModelGraph.getLeaves(false).OfType<LORRAVIA.PolylineQueryNode>().ToList())
        {
            if (sperc.Role != LORRAVIA.CAD3DGraph.TIME_QUERY_ROLE)
            {
                continue;
            }

            var spl = sperc.SampleLocations;
            foreach (var spn in spl)
            {
                time_query_points.Add(spn.Item1);
            }
        }
    }
    public bool read_dynamic_query_results()
    {
        // The project is read from the cache on every call, and this has to happen before
        // BuildExistingPointSet, which uses proj.
        proj = CachedResults.Project;
        Clear();
        BuildExistingPointSet();

        // Non-dynamic stages are skipped. The first stage whose file fails ends the loop with
        // false, and stages already read keep their data.
        for (int n = 0; n < proj.Stages.Count; n++)
        {
            var st = proj.Stages[n];
            if (!RS3Stage.IsStageDynamic(st)) continue;

            int stage_id = proj.getIndex(st);
            if (!ReadOneFile(stage_id))
            {
                return false;
            }
        }

        return true;
    }
}
