/*
 * Keeps a tunnel's 3D geometry built from a 2D profile and a path, which are its two child
 * sequences, and rebuilds each material's swept solid whenever they change. The public extrude and
 * sweep actions, and ReApply after a property change, first clear and rebuild the path and its
 * parameters. They then push the profile's sections along that path, either as a straight
 * extrusion or a general sweep. Each material gets a Brep plus a pair of planar end regions.
 * ErrorHints is cleared at the start of each rebuild and is filled when a sweep fails, so the GUI
 * can show what went wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Graphics;
using devDept.Geometry;

namespace TunnelDesigner
{
  public class TunnelGeometryModel : SequenceModel
  {
    #region Constructors
    /// <summary>
    /// The base constructor runs first, so Initialize can add the Profile and Path child sequences
    /// that the Profile and Path properties look up.
    /// </summary>
    public TunnelGeometryModel(string name, TunnelDesignModel tunnel) : 
      base(name, SequenceType.GEOMETRY, tunnel)
    {
      FileLabel = "TunnelGeometryDataHeader";
      Initialize();
    }
    #endregion Constructors
    #region Public Properties

    /// <summary>
    /// Replaced or cleared by every action below; SetErrorHint fills in its message, entities and
    /// labels.
    /// </summary>
    public HintModel ErrorHints { get; set; } = new HintModel();

    #endregion Public Properties
    #region Public Functions
    /// <summary>
    /// Writes the base data first, then the Path and Profile sequences as child elements named
    /// "Path" and "Profile"; fromXML reads those same names back.
    /// </summary>
    public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
    {
      base.toXML(xData, xDoc);

      // Path pty 
      XObjectElement xpath = new XObjectElement("Path", Path.GetType());
      Path.toXML(xpath, xDoc);
      xData.Add(xpath);

      // Profile pty 
      XObjectElement xprofile = new XObjectElement("Profile", Profile.GetType());
      Profile.toXML(xprofile, xDoc);
      xData.Add(xprofile);

      return xData;
    }
    public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
    {
      base.fromXML(xData, xDoc);
      XObjectElement xpath = xData.ObjectElement("Path");
      // A missing child element is skipped, so that sequence keeps its current state rather than
      // being reset.
      if (xpath != null) { Path.fromXML(xpath, xDoc); }

      XObjectElement xprofile = xData.ObjectElement("Profile");
      if (xprofile != null) { Profile.fromXML(xprofile, xDoc); }
    }
    #endregion Public Functions

    #region Private Members
    /// <summary>
    /// These two insertion holders are passed on each re-sweep, the first as the insertion list and
    /// the second as the insertion-point list; copyProperties and Clear empty them.
    /// </summary>
    private TunnelInsertion _ProfileInsertions = new TunnelInsertion(true);
    private TunnelInsertion _ProfileInsertionPoints = new TunnelInsertion(false);
    public ProfileGeometryModel Profile
    {
      // First throws if no sequence of this type is present; Initialize adds one Profile and one
      // Path, and this property returns the first match.
      get { return _Sequences.First(s => s is ProfileGeometryModel) as ProfileGeometryModel; }
    }
    public PathGeometryModel Path
    {
      get { return _Sequences.First(s => s is PathGeometryModel) as PathGeometryModel; }
    }
    public bool IsDefined
    {
      get
      {
        // This returns false when the first material sequence is missing or null. Otherwise it
        // tells whether that first entry holds 3D geometry.
        if (_Tunnel == null || _Tunnel.Materials == null || !_Tunnel.Materials.MaterialSequences.Any() ||
            _Tunnel.Materials.MaterialSequences.First() == null) { return false; }
        else { return _Tunnel.Materials.MaterialSequences.First().Geometry3D?.Any() == true; }
      }
    }

    public TunnelInsertion ProfileInsertions {   get { return _ProfileInsertions; } }
    public TunnelInsertion ProfileInsertionPoints {  get { return _ProfileInsertionPoints; } }
    #endregion Public Functions

    #region Action Functions 

    /// <summary>
    /// Builds a two-point straight path from the profile reference point, records it as the
    /// extrusion path, then sweeps each material along it. For example, pt0 (0,0,0), dir (0,0,1)
    /// and depth 50 give pt1 (0,0,50) and a path length of 50. dir is scaled as given, so the
    /// length equals depth only for a unit vector.
    /// </summary>
    public void ExtrudeProfile(Vector3D dir, double offset, double depth, Vector3D up,  
      IList<Vector3D> insertions = null, IList<Vector3D> points = null)
    {
      Path.Clear();                     // Clear out path
      ErrorHints.Clear();               // Clear out engineering messages about solid extrude
      Point3D pt0 = Profile.ReferencePt;
      Point3D pt1 = pt0 + dir * depth; 
      LinearPath path = new LinearPath(new Point3D[] { pt0, pt1 });            
      var pathParameters = new ExtrudePathParameters(dir, offset, depth, 0.0,path.Length());
      // The path must be set before the private ExtrudeProfile runs, because that method reads
      // _Tunnel.Path.PathType and the path start point and tangent.
      Path.SetExtrusionPath(path, pathParameters, up);
      ExtrudeProfile(path, insertions); 
    }

    /// <summary>
    /// Replaces the path with a curve built from data, stores its data type, file name, full length
    /// and smoothing, then sweeps the profile along it. Returns false when the sweep fails, and
    /// ErrorHints then holds the reason.
    /// </summary>
    public bool SweepProfileDataPath(ICurve path, IList<Point3D> origPts, Vector3D up, PathSmoothingType stype, double tol, string pathfilename, PathDataType datatype,
      IList<Vector3D> insertions = null)
    {
      Path.Clear();
      ErrorHints.Clear();
      var pathParameters = new DataPathParameters(datatype, pathfilename, 0.0, path.Length(),stype);
      Path.SetSweepDataPath( path, origPts, pathParameters, up);
      return SweepProfile(path, up, tol, insertions);
    }

    /// <summary>
    /// Same as the data-path sweep, but the stored parameters keep the drawing plane and its
    /// orientation instead of a file source.
    /// </summary>
    public bool SweepProfileDrawPath(Plane pln,PlaneOrientation ori, ICurve path, IList<Point3D> origPts, Vector3D up,  PathSmoothingType stype, 
      double tol,IList<Vector3D> insertions = null)
    {
      Path.Clear();
      ErrorHints.Clear();
      var pathParameters = new DrawPathParameters(pln,ori,0.0, path.Length(),stype); 
      Path.SetSweepDrawPath(path, origPts, pathParameters, up);
      return SweepProfile(path, up, tol, insertions);
    }
    #endregion Action Functions 

    #region PropertyData Functions
    /// <summary>
    /// Ignores any source that is not a TunnelGeometryModel. Otherwise it empties the child
    /// sequences and insertion holders before the base copy fills them again, and gives this model
    /// its own copy of the source's hints.
    /// </summary>
    public override void copyProperties(PropertyData other)
    {
      if (!(other is TunnelGeometryModel)) { return; }
      _Sequences.Clear();
      _ProfileInsertions.Clear(); _ProfileInsertionPoints.Clear();

      TunnelGeometryModel m = other as TunnelGeometryModel;
      base.copyProperties(m);
      this.ErrorHints = new HintModel(m.ErrorHints);
    }
    /// <summary>
    /// Returns null unless the parent is a TunnelDesignModel. The new model's constructor adds
    /// fresh Profile and Path sequences, which copyProperties then clears and replaces from this
    /// model.
    /// </summary>
    public override object DeepClone(object parentModel)
    {
      if (!(parentModel is TunnelDesignModel))
        return null;
      TunnelGeometryModel m = new TunnelGeometryModel(this.Name, parentModel as TunnelDesignModel);
      m.copyProperties(this);
      return m;
    }
    /// <summary>
    /// Rebuilds the geometry after a property change. Returns true on success. On failure it
    /// returns false with msgs set to a geometry-type description, or left empty if an exception
    /// occurred. The property name picks how much is redone.
    /// </summary>
    public override bool ReApply(object args, out string msgs)
    {
      msgs = "";          
      if (!(args is PropertyChangedExtendedEventArgs)) { return false; }
      try
      {
        PropertyChangedExtendedEventArgs pargs = args as PropertyChangedExtendedEventArgs;
        // Update profile insertion points 
        if (pargs.PropertyName.Contains("Infusion"))
        {
          if (Path.PathType == TunnelPathType.EXTRUDE)
          {
            ExtrudeProfile(Path.Path, _ProfileInsertions.GetInsertion(), _ProfileInsertionPoints.GetInsertion());
          }
          else if (Path.PathType == TunnelPathType.DATA ||
            Path.PathType == TunnelPathType.PLANAR_DRAW)
          {
            // Sweeps use the tunnel's Brep tolerance, not the path curve's own tolerance.
            double ptol = Aux.GetBrepTolerance(_Tunnel);
            if (!SweepProfile(Path.Path, Path.Up, ptol, _ProfileInsertions.GetInsertion(), _ProfileInsertionPoints.GetInsertion()))
            {
              msgs = GeometryType.PATH.GetDescription();
              return false;
            }
          }
          return true;
        }

        bool resetPath = false; double startDepth, endDepth;
        // If Profile is not trivial, reapply and set the Profile to Path sweep  
        if (pargs.PropertyName.Contains("Profile") ||
                  pargs.PropertyName.Contains("Curves") ||
                  pargs.PropertyName.Contains("OnAddBCSupport") ||
                  pargs.PropertyName.Contains("Clear") ||
                  pargs.PropertyName.Contains("UpdateCustomOrientation"))
        {
          string profileMsgs;
          if (Profile.ReApply(pargs, out profileMsgs)) // do the reapply on the profile
          {
            _Tunnel.Materials.SetMaterialSections();
            Vector3D vdw_plane_normal = _Tunnel.Profile.Up.Clone() as Vector3D; // plane normal in local orientation 
            vdw_plane_normal.Normalize();
           _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation.CartesianVector = vdw_plane_normal;
          }
          else
          {
            msgs = GeometryType.PROFILE.GetDescription();
            return false;
          }

          // Check for outers changes ...
          if (HasOuterChanged()) { resetPath = true; }            
        }
        // If path is not trivial need to sweep profile along path and reapply the Path (via the path arguments)
        bool isPartialpath = Path.IsPartialPath;
        // The partial-path flag and the start and end depths are saved here, before the path is
        // cleared and rebuilt, and written back afterward so the new path keeps them.
        startDepth = Path.TunnelStartDepth; endDepth = Path.TunnelEndDepth;
        if (Path.PathType == TunnelPathType.EXTRUDE)
        {
          // Calculate extrusion path direction 
          Vector3D extrude_dir, extrude_up;
          // For an extrusion the direction and up vector are worked out again from the profile's
          // custom orientation and outer curve. The stored depth and offset are kept.
          Aux.GetInitialExtrusionDirection(Profile.CustomOrientation, Profile.OuterCurve as Entity, out extrude_dir, out extrude_up);
          Point3D pt0 = Profile.ReferencePt;
          var extrude_depth = Path.ExtrudeParameters.Depth;
          var offset_depth = Path.ExtrudeParameters.Offset;
          var pt1 = pt0 + extrude_dir * extrude_depth;
          LinearPath path = new LinearPath(new Point3D[] { pt0, pt1 });
          // Clear path 
          Path.Clear(); ErrorHints.Clear();
          var pathParameters = new ExtrudePathParameters(extrude_dir, offset_depth, extrude_depth, 0.0, path.Length());
          Path.SetExtrusionPath(path, pathParameters, extrude_up);         
        }
        else if (Path.PathType == TunnelPathType.DATA)
        {
          IList<Point3D> origPts = Path.PathOriginalPts;
          var dtype = Path.SweepDataParameters.DataType;
          var filename = Path.SweepDataParameters.FilePath;
          var up = Path.Up;
          // The path's own tolerance is used for the best fit, while the sweep later uses the Brep
          // tolerance.
          var tol = Path.Path.getTolerance();
          ICurve path = Path.FullPath;
          PathSmoothingType pSmoothing = Path.SweepDataParameters.SmoothingType;

          // Handle Profile best fits + path smoothing 
          if (resetPath)
          {
            // The path is refit from the original data points only when the profile outline
            // changed; otherwise the stored full path is reused along with its smoothing type.
            path = Path.GetBestFitSmoothedPath(origPts, tol, out pSmoothing);     
          }
          
          Path.Clear(); ErrorHints.Clear();
          var pathParameters = new DataPathParameters(dtype, filename, 0.0, path.Length(),pSmoothing);
          Path.SetSweepDataPath(path, origPts, pathParameters, up);
        }
        else if (Path.PathType == TunnelPathType.PLANAR_DRAW)
        {
          PlaneOrientation ori = Path.SweepDrawParameters.DrawPlaneOrientation;
          Plane pln = Path.GetDrawPathPlane(ori);
          IList<Point3D> origPts = Path.PathOriginalPts;
          var up = Path.Up;
          var tol = Path.Path.getTolerance();
          ICurve path = Path.FullPath;
          PathSmoothingType pSmoothing = Path.SweepDrawParameters.SmoothingType;
          // A planar drawn path is also refit when the drawing plane orientation itself changed,
          // because its points must be projected into the new plane.
          if (resetPath || pargs.PropertyName.Contains("DrawPlaneOrientationPropertyChanged"))
          {         
            // Handle Profile best fits + path smoothing 
            path = Path.GetSmoothedPlanarPath(pln, origPts, tol, out pSmoothing);            
          }
          Path.Clear(); ErrorHints.Clear();
          var pathParameters = new DrawPathParameters(pln,ori, 0.0, path.Length(), pSmoothing);  
          Path.SetSweepDrawPath(path, origPts, pathParameters, up);
        }
        Path.IsPartialPath = isPartialpath;
        Path.TunnelStartDepth = startDepth; Path.TunnelEndDepth = endDepth;
        string pathMsgs;
        // The path's own reapply result and messages are ignored; only the sweep below decides the
        // return value.
        Path.ReApply(pargs, out pathMsgs);

        // Now do extrude, sweep of profile along path -- if there is a problem, better to catch it here then
        // at serialization (hint required)
        if (Path.PathType == TunnelPathType.EXTRUDE)
        {
          ExtrudeProfile(Path.Path, _ProfileInsertions.GetInsertion(), _ProfileInsertionPoints.GetInsertion());
        }
        else if (Path.PathType == TunnelPathType.DATA ||  Path.PathType == TunnelPathType.PLANAR_DRAW)
        {
          double ptol = Aux.GetBrepTolerance(_Tunnel); 
          if (!SweepProfile(Path.Path, Path.Up, ptol, _ProfileInsertions.GetInsertion(),_ProfileInsertionPoints.GetInsertion()))
          {
            msgs = GeometryType.PATH.GetDescription();
             return false;
          }
        }       
        return true;
      }
      catch (Exception e)
      {
      }
      return false;
    }
    /// <summary>
    /// Empties hints, the path and both insertion holders but leaves the profile sequence in place;
    /// it returns false in every case.
    /// </summary>
    public override bool Clear()
    {      
      ErrorHints.Clear();
      // Clears out Path sequence     
      Path.Clear();
      _ProfileInsertions.Clear(); _ProfileInsertionPoints.Clear();
      return false; 
    }
    #endregion PropertyData Functions
    #region Private Functions
    /// <summary>
    /// Returns true when the profile plane normal, taken from the plane equation's X, Y and Z
    /// coefficients, is perpendicular to the path's start tangent. The path then starts inside the
    /// profile plane and the sweep has no thickness. For example, normal (0,0,1) with tangent
    /// (1,0,0) gives true.
    /// </summary>
    public static bool IsProfileAndPathIncompatible(Region profile, ICurve path)
    {
       PlaneEquation profile_pe = profile.Plane.Equation;
       Vector3D profile_norm = new Vector3D(profile_pe.X, profile_pe.Y, profile_pe.Z);
       Vector3D splinePathStartTangent = new Vector3D(path.StartTangent.X, path.StartTangent.Y,
          path.StartTangent.Z);
       return Vector3D.AreOrthogonal(profile_norm, splinePathStartTangent);
    }
    private void Initialize()
    {
      // Add Profile  sequence to the sequence 
      _Sequences.Add(new ProfileGeometryModel("Profile", this));

      // Add Path sequence to the sequence 
      _Sequences.Add(new PathGeometryModel("Path", this));
    }
    // Moves a region in 2D to a 3D path - will become obsolete once refactoring is done    
    private Transformation MoveProfileToPath(Point3D profileOrigin, Point3D pathStartPoint)
    {
      // Returns a pure translation from the profile origin to the path start, for example (0,0,0)
      // to (2,0,5) moves by (2,0,5). Returns null if building it throws.
      try
      {
        Transformation M = new Transformation();
        M.Translation(new Vector3D(profileOrigin, pathStartPoint));
        return M;
      }
      catch (Exception e)
      {
        return null;
      }
    }

    // Profile is two-dimensional -- path is three-dimensional -- this function converts 
    // the 2D profile into 3D (positively oriented) and INSERTS any points specified by the TunnelInsertion object
    // before sweeping the sequence and setting the geometry3D 
    // the 2D profile into 3D (positively oriented), sweeping the profile
    // along the 3D path and setting the geometry3D for the materials 
    private void ExtrudeProfile(ICurve path, IList<Vector3D> insertions = null, 
      IList<Vector3D> points = null)
    {
      // Each material section gets its insertion points, is moved from 2D to 3D at the path start,
      // and is swept with the Corrected method. The swept Brep and the pair of start and back-face
      // regions are stored on the material.
      try
      {
        // Offset profile 
        var profileOrigin = Profile.ReferencePt;
        var pathStartPoint = path.StartPoint;
        double dist = profileOrigin.DistanceTo(pathStartPoint);
        if (dist < 1e-6) { }
        else { Vector3D dir = new Vector3D(profileOrigin, pathStartPoint);}
        double ptol = Aux.GetBrepTolerance(_Tunnel); 
        foreach (MaterialSequenceModel mm in _Tunnel.Materials.MaterialSequences)
        {          
            var section = mm.Section;           
            // Materials with no mesh on their section, or with no default material (null), are
            // skipped and keep their previous geometry.
            if(section.Msh != null)
            { 
              var material = section.DefaultMaterial;
              if (material != null)
              {
                Transformation M2D = _Tunnel.Profile.GetProfileTransformation();                                                    
                // Points must be inserted while the section is still 2D, since the 3D transform
                // below works on the section that already includes them.
                section.InsertPoints(insertions, ref_point, points, M2D); // Inserts points in the profile before 3d conversion 
                var isExtrude = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;
                var Mpp = Aux.From2DTo3D(_Tunnel.Profile.ReferencePt, _Tunnel.Path.Path.StartPoint,
                  _Tunnel.Path.Path.StartTangent,isExtrude);
                ProfileSection tr_section;
                section.TransformBy(Mpp, out tr_section);
                Region region3d = tr_section.Polygon.Clone() as Region;
                sweepMethodType sweep = sweepMethodType.Corrected;
                Brep brep = region3d.SweepAsBrep(path, ptol, sweep);
                if (brep != null)
                {
                  brep.Color = Aux.DefaultTransparency(material.Colour);
                  brep.ColorMethod = colorMethodType.byEntity;

                  // Here the geometry is stored without a transformed section. SweepProfile passes
                  // tr_section instead. The Brep is regenerated after this call and before its
                  // back face is read.
                  mm.SetGeometry3D(new List<Entity>() { brep }, path.Length(),null);
                  //-- new way 
                  brep.Regen(ptol);
                  BrepOperations bs = new BrepOperations();
                  // The back face is the far end cap of the swept solid, stored with the start
                  // region as the material's planar 3D pair.
                  Region backRegion = bs.GetBackFaceRegion(brep);
                  mm.SetPlanar3D(new List<Entity>() { region3d.Clone() as Region, backRegion.Clone() as Region });               
                }               
              }
            }
        }
      }
      catch (Exception e)
      {
      }
    } 

    /// <summary>
    /// Returns the centre of the outer 2D curve's bounding box, mapped by the profile
    /// transformation. For example, a box from (0,0,0) to (10,6,0) gives (5,3,0) before the
    /// transform. The curve is regenerated first if it has no bounding box yet.
    /// </summary>
    public Point3D ref_point
    {
      get
      {
        Entity ent = Profile.OuterCurve2D as Entity;
        if (ent.BoxMax == null) { ent.Regen(0.01); }
        Point3D pt = (ent.BoxMax + ent.BoxMin) / 2.0;
        Transformation tr = _Tunnel.Profile.GetProfileTransformation();
        pt.TransformBy(tr);
        return pt;
      }
    }
    // sweeps profile along a curve START 
    private bool SweepProfile(ICurve path, Vector3D pathUp, double ptol,  IList<Vector3D> insertions = null,
      IList<Vector3D> insertion_points = null)
    { 
      // Declared outside the try so the catch block can attach the last region processed to the
      // error hint; it may still be null if the first material fails.
      Region prof_region = null;            // profile      
      try
      {        
        // Profile curve                
        ICurve profile = (Profile.OuterCurve as Entity)?.Clone() as ICurve;
        // A missing or non-planar outer curve stops the sweep before any material is touched, and
        // sets a message with no hint entities.
        if(profile == null || !profile.IsPlanar(ptol,out Plane pln)) {
          ErrorHints.Msg = "OuterCurve is not planar. Incorrect usage!";
          return false; 
        }
        // The unmoved profile region is kept so that it can be placed in 3D and shown in the hint
        // if the geometry turns out degenerate.
        Region prof_plr = new Region(profile);
        // Move profile region to new location to account for (any) starting offset from path 
        Transformation M = MoveProfileToPath(Profile.ReferencePt, path.StartPoint);
        // Sweep geometry in local plane 
        (profile as Entity)?.TransformBy(M);
        foreach (MaterialSequenceModel mm in _Tunnel.Materials.MaterialSequences)
        {
          var section = mm.Section;        
          Transformation M2D = _Tunnel.Profile.GetProfileTransformation();
          section.InsertPoints(insertions,ref_point, insertion_points,M2D);
          // Inserts points in the profile before 3d conversion 
          var isExtrude = _Tunnel.Path.PathType == TunnelPathType.EXTRUDE;
          // Unlike the extrusion, the 2D-to-3D mapping and the sweep method both take the
          // drawing-plane orientation into account.
          PlaneOrientation dw_ori = _Tunnel.Path.SweepDrawParameters.DrawPlaneOrientation;
          var Mpp = Aux.From2DTo3D(_Tunnel.Profile.ReferencePt, path.StartPoint, path.StartTangent,isExtrude,dw_ori); 
          ProfileSection tr_section;
          section.TransformBy(Mpp, out tr_section);
          Region region3d = tr_section.Polygon.Clone() as Region;
          // Check sweep method type 
          sweepMethodType sweep = Aux.GetSweepMethod(path.StartTangent, dw_ori); 
          // RESET the REGION TO A LOCAL SPACE CLONE OF THE REGION USED FOR PROFILE CURVE 
          region3d = Aux.ResetRegions(_Tunnel.Path, _Tunnel.Profile, section.Polygon, region3d, ptol, sweep);
          // SAVE FOR PLANAR of the REGION - SHOULD BE IN PATH's LOCAL COORDINATE SYSTEM 
          prof_region = region3d.Clone() as Region;
          // This check runs per material. A failure returns at once, so materials already handled
          // keep their new solids while later ones keep their old geometry.
          if (IsProfileAndPathIncompatible(prof_region, path))
          {
            string ms = "Profile orientation and path results in degenerate geometry.";
            prof_plr.TransformBy(Mpp);
            SetErrorHint(ms, prof_plr, path);             
            return false;
          }
          Brep brep = region3d.SweepAsBrep(path, ptol, sweep);
          // A null Brep is skipped with no hint, and that material keeps its previous geometry.
          if (brep != null)
          {
            var material = section.DefaultMaterial;
            brep.Color = Aux.DefaultTransparency(material.Colour);
            brep.ColorMethod = colorMethodType.byEntity;
            // Regeneration happens before the back face is read and before the geometry is stored.
            brep.Regen(ptol);
            BrepOperations bs = new BrepOperations();
            Region backRegion = bs.GetBackFaceRegion(brep);           
            mm.SetGeometry3D(new List<Entity>() { brep }, path.Length(), tr_section);                        
            mm.SetPlanar3D(new List<Entity>() { region3d.Clone() as Region, backRegion.Clone() as Region});
          }          
        }      
      }
      catch (Exception e)
      {  // save self-intersecting profile for GUI action later     
        string ms = "Profile orientation and path results in degenerate geometry.";        
        SetErrorHint(ms, prof_region, path);
        ms += e.Message;
        return false;
      }
      return true;
    }
    // SweepProfile - special GUI handler  
    private void SetErrorHint(string msg, Region profile, ICurve path)
    {
      // Hint entities are clones, so later edits to the live profile or path do not change what
      // the GUI shows. The label is fixed text placed at the path start, whatever msg says.
      Region prof = profile?.Clone() as Region;
      Entity pth = (path as Entity).Clone() as Entity;        
      Point3D pt = new Point3D(path.StartPoint.X, path.StartPoint.Y, path.StartPoint.Z);
      ErrorHints.Msg = msg; 
      if (prof != null) { ErrorHints.Entities.Add(prof); }
      ErrorHints.Entities.Add(pth);
      ErrorHints.Labels.Add(new LeaderAndText(pt, "Profile orientation and" +
        " path results in degenerate geometry", Aux.LabelFont, System.Drawing.Color.Red, 15, 15));
    }

    /// <summary>
    /// Reports a change in profile size when either dimension differs by more than 5% from the
    /// stored size. For example, previous X 10 and current 10.6 gives 0.06 &gt; 0.05, so it returns
    /// true and stores the new size. At 10.4 it returns false and keeps the old baseline, so small
    /// changes add up against it.
    /// </summary>
    private bool HasOuterChanged()
    {
      if (_ProfileSizePrev == null)
      {
        _ProfileSizePrev = Profile.GetProfileSize();
        return false;
      }
      double currX = Profile.GetProfileSize().X;
      double currY = Profile.GetProfileSize().Y;
      double prevX = _ProfileSizePrev.X;
      double prevY = _ProfileSizePrev.Y;
      if (Math.Abs(currX/prevX - 1.0) > 0.05 || Math.Abs(currY/prevY - 1.0) > 0.05) {
        _ProfileSizePrev = Profile.GetProfileSize();
        return true; 
      }
      return false;
    }
    /// <summary>
    /// Null until the first call to HasOuterChanged stores the current profile size.
    /// </summary>
    private Size3D _ProfileSizePrev { get; set; }
    #endregion Private Members
  }
  /// <summary>
  /// Holds three integers, a region id, a sequence size and a sequence id, which are set once in
  /// the constructor and read-only after that.
  /// </summary>
  public class TunnelSequenceAuxilaryData
  {
    public int region_id_ { get; private set; }
    public int sequence_size_ { get; private set; }
    public int sequence_id_ { get; private set; }
    public TunnelSequenceAuxilaryData(int region_id, int sequence_size, int sequence_id)
    {
      region_id_ = region_id;
      sequence_size_ = sequence_size;
      sequence_id_ = sequence_id;
    }
  }
}
