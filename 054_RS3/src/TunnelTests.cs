using System;
using System.IO;
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using TunnelProfilerModel;
using TunnelDesigner;
using LORRAVIA;

/// <summary>
/// A tunnel_tests class extract from the RS3 infrastucture
/// </summary>
public partial class TunnelTests
{
    /// <summary>
    /// Set only by the constructor; every build and AddExternal work inside this project and do
    /// nothing else to it.
    /// </summary>
    public RS3.RS3Project _Proj { get; private set; }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="proj">RS3 project the tunnels are built in</param>
    public TunnelTests(RS3.RS3Project proj)
    {
        // A null project is accepted here, but BuildPath and Run2 would then fail; AddExternal
        // alone checks for null.
        _Proj = proj;
        // standart tunnel profiles
        tunnel_props = new List<ProfileProperties> { new SquareCavernProp(),
                                         new ShoulderCavernProp(),
                                         new CircularHorseshoeProp(),
                                         new ThreeCurveProp(),
                                         new FiveCurveProp(),
                                         new HorseshoeProp(),
                                         new CircularHorseshoeProp(),
                                         new SquareCavernProp(),
                                         new ShoulderCavernProp(),
                                         new CurvedHorseshoeProp(),
        };
    }
    /// <summary>
    /// Return list of created tunnnels
    /// </summary>
    /// <returns></returns>
    public List<TunnelDesignModel> GetResults()
    {
        // Returns the live list, not a copy, so it is null until Run2 runs, and Run2 replaces it
        // on each call.
        return tunnel_library;
    }
    
    /// <summary>
    /// This function only Unlocks Eyeshot
    /// </summary>
    public void Run1()
    {
        var model = new devDept.Eyeshot.Model();
        // The key string is passed to Eyeshot as written; nothing here checks whether the unlock
        // succeeded.
        model.Unlock("YOUR-EYESHOT-LICENSE-KEY");
    }

    /// <summary>
    /// Builds 4 partial tunnels with the same profile along two paths,
    /// the BC sector is put on the first part (0 - 75) of each path only
    /// s_a and s_b - path files
    /// </summary>
    public void Run2()
    {
        // A fresh list per run, so results from an earlier Run2 are dropped rather than appended
        // to.
        tunnel_library = new List<TunnelDesignModel>();
       
        // Index 1 is the second entry of the profile list built in the constructor.
        var profile = tunnel_props[1];
        
        var path_a = ReadPath(@"P:\! temp\UserA\UserB\comments\s_a.txt");
        var path_b = ReadPath(@"P:\! temp\UserA\UserB\comments\s_b.txt");
        // The start and end depths of each pair meet at 75, so the two parts cover 0 to 100 of the
        // path with no gap; only the first part of each path gets the sector.
        BuildPath(profile, path_a, 0, 75, 25, TunnelBCApplication.Side, BCSType.Load);
        // The default enum value is never Side, so BuildPath skips addSector for the second
        // part, unless Side happens to be the enum's zero value.
        BuildPath(profile, path_a, 75, 100, 25, default(TunnelBCApplication), BCSType.Load);
        BuildPath(profile, path_b, 0, 75, 25, TunnelBCApplication.Side, BCSType.Load);
        BuildPath(profile, path_b, 75, 100, 25, default(TunnelBCApplication), BCSType.Load);
    }


    /// <summary>
    /// Helper function wich builds one tunnel without exporting or  anything
    /// options: BC1Sector, AddSector, Intersection
    /// </summary>
    /// <param name="profile"></param>
    /// <param name="path"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <param name="segment"></param>
    /// <param name="put_on"></param>
    /// <param name="kind"></param>
    public void BuildPath(TunnelProfilerModel.ProfileProperties profile, ICurve path,
                                    double start, double end, double segment,
                                     TunnelBCApplication put_on = TunnelBCApplication.Side,
                                     BCSType kind = BCSType.Load)
    {
        var profile_rotate = 0.0;
        var profile_plunge = 0.0;
        // Zero rotation and zero plunge; the start and end points below are both the origin.
        var profile_line = new LinearDirection(profile_rotate, profile_plunge);              
        var start_point = new Point3D(0, 0, 0);
        var end_point = new Point3D(0, 0, 0);
        var start_end = System.Tuple.Create(profile_line, start_point, end_point);
       
        // The angle of pi/2 about the X axis, with the profile centre as origin, positions the 2D
        // profile before it is swept.
        var profile_pos = System.Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0),
                                                    new Point3D(profile.CenterX, profile.CenterY));
        
        var new_profile = new TunnelProfileDefinition(profile, profile_pos, start_end);
        var center = new Point3D(profile.CenterX, profile.CenterY, 0);
        var tunnel = new TunnelDesignModel(_Proj, "Tunnel1", System.Windows.Media.Colors.Red);
        tunnel.Profile.InitializeWithProfileDefinition(new_profile, center);

        string message;
        // The message is overwritten by ReApply below and is never read, so failures reported this
        // way go unnoticed.
        tunnel.Profile.CreateMaterialRegions(out message);
        tunnel.Materials.SetMaterialSections();

        var data_type = PathDataType.COORD;
        var line_smoothing = 0.001;

        // The cast to Entity throws if the path is not an Entity; ReadPath returns a regenerated
        // spline, so its Vertices are populated.
        tunnel.Geometry.SweepProfileDataPath(path, (path as Entity).Vertices, Vector3D.AxisZ,
                                             PathSmoothingType.NONE,
                                        line_smoothing, "", data_type);

        var materials = tunnel.Materials;
        // Start and end depth take effect only with IsPartialPath set, and only after ReApply
        // regenerates the geometry.
        tunnel.Path.IsPartialPath = true;
        tunnel.Path.TunnelStartDepth = start;
        tunnel.Path.TunnelEndDepth = end;
        // An empty property name with null old and new values is passed as a generic "something
        // changed".
        var null_args = new PropertyChangedExtendedEventArgs("", null, null);
        tunnel.Geometry.ReApply(null_args, out message);
        // The first material sequence is split into segments of this length, e.g. 25 over the span
        // 0 to 75 gives 3 segments; SequenceGeometry must follow to rebuild them.
        materials.MaterialSequences[0].SequenceLength = segment;
        materials.MaterialSequences[0].SequenceGeometry();

        // The support collection must exist before addSector runs, since a sector is placed on it.
        tunnel.AddSequenceModel(new TestCollectionModel("Supports", tunnel, TunnelDesigner.SequenceType.SUPPORTS));
        var supports = tunnel.Supports;
        if (put_on == TunnelBCApplication.Side)
        {
            addSector(tunnel, kind);
        }
        // Throws if tunnel_library is null, which is the case when BuildPath is called before
        // Run2.
        tunnel_library.Add(tunnel);
    }

    /// <summary>
    /// Reads points in format x y z in divided by a tabulation
    /// builds a cubic spline
    /// </summary>
    /// <param name="file_name"></param>
    /// <returns>Interpolated spline</returns>
    private ICurve ReadPath(string file_name)
    {
        var points = new List<devDept.Geometry.Point3D>();
        // Every line must hold three tab-separated numbers; a blank line or a line with fewer
        // items throws.
        var lines = System.IO.File.ReadAllLines(file_name);
        foreach (var line in lines)
        {
            var items = line.Split('\t');
            points.Add(new Point3D(Convert.ToDouble(items[0]),
                Convert.ToDouble(items[1]), Convert.ToDouble(items[2])));
        }
        var spline = Curve.CubicSplineInterpolation(points);
        // Regenerated with a 0.001 tolerance so the spline has tessellated vertices before
        // BuildPath reads them.
        spline.Regen(0.001);
        return spline;
    }

    /// <summary>
    ///  (outside designer) Adds to the analysis a external region
    ///  needed for Deformations analysis
    /// </summary>
    public void AddExternal()
    {
        // Leaves the project unchanged when there is no project or an external region is already
        // set, so repeated calls add at most one.
        if (_Proj == null || _Proj.GeomGraph.External != null)
            return;

        List<Mesh> meshes = new List<Mesh>();
        foreach (LORRAVIA.CAD3DNode node in _Proj.GeomGraph.Nodes)
        {
            RS3.TunnelGeometryNode tgn = node as RS3.TunnelGeometryNode;
            if (tgn != null && tgn.CleanEntity is Mesh)
            {
                meshes.Add(tgn.CleanEntity as Mesh);
            }
        }
        Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
        Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);

        bool exist = false;
        for (int i = 0; i < meshes.Count; i++)
        {
            var element = meshes[i];
            // A mesh with no bounding box has not been regenerated yet; Regen fills it before its
            // vertices are read.
            if (element.BoxMax == null)
                element.Regen(0);

            foreach (Point3D p in element.Vertices)
            {
                min.X = Math.Min(min.X, p.X);
                min.Y = Math.Min(min.Y, p.Y);
                min.Z = Math.Min(min.Z, p.Z);
                max.X = Math.Max(max.X, p.X);
                max.Y = Math.Max(max.Y, p.Y);
                max.Z = Math.Max(max.Z, p.Z);
                // Set only when some mesh has at least one vertex, so a project whose tunnels are
                // all empty adds nothing.
                exist = true;
            }
        }
        // nothing to add
        if (!exist)
            return;
        // The box has the extents of the combined bounds of all tunnel meshes; CreateBox starts at
        // the origin, so it is moved to min afterwards.
        Entity box = Mesh.CreateBox(Math.Abs(max.X - min.X), Math.Abs(max.Y - min.Y), Math.Abs(max.Z - min.Z));
        box.Translate(min.X, min.Y, min.Z);
        // Regen is needed so BoxMin and BoxMax are valid before scaling about their midpoint.
        box.Regen(0);
        // Tripled about its centre: a 10 x 20 x 30 bound becomes 30 x 60 x 90, leaving 10, 20 and
        // 30 of margin on each side.
        box.Scale((box.BoxMax + box.BoxMin) / 2.0, 3.0);
        // Uses the first material in the library; First throws if the library is empty.
        var prim = _Proj.GeomGraph.addPrimitive(box, box.Clone() as Entity,
                                                        "External", "Geology",
                                                _Proj.MaterialsLibrary.Cast<RS3.MaterialData>().ToList().First<RS3.MaterialData>(), true, false);
       
       
        _Proj.GeomGraph.setExternal(prim);
    }


    /// <summary>
    /// Adds a blank boundary condition sector of the given kind on the tunnel sides to its
    /// supports.
    /// </summary>
    private void addSector(TunnelDesignModel tunnel, BCSType kind)
    {
        tunnel.Supports.AddBlank(TunnelBCApplication.Side, kind);
    }

    private List<ProfileProperties> tunnel_props;
    private List<TunnelDesignModel> tunnel_library;

}
