#region Using directives

// Generic --------------------------------------------------------------------

using System;
using System.Linq;
using System.Xml.Linq;

using System.Collections.Generic;

// DevDept.Geometry -----------------------------------------------------------

using devDept;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

// Tooler
using Tooler;

// Serialization --------------------------------------------------------------

using LORRAVIA;

#endregion

namespace DFN3DModel
{
  /// <summary>
  /// Builds one set of parallel fractures. Spacing samples place planes with the DDR orientation.
  /// ResampleSpacing calls CreateInfinitePlanes, which cuts the outer box into support regions,
  /// then ResampleLength2, which calls ResampleLength1 to fill per-region row and column sizes.
  /// GenerateGeometry then either meshes each region whole or tiles it with rectangular patches
  /// separated by persistence gaps.
  /// </summary>
  public class ParallelDFNModel : StochasticDFNModel
  {
    #region Public Data Members (9)
    /// <summary>
    /// When true, each support region is meshed whole; when false, each region is tiled with
    /// patches by CreatePolygons or CreatePolygonsStochastic.
    /// </summary>
    public bool IsInfinitePlane { get; set; } = true;

    /// <summary>
    /// Fixed patch width along the in-plane X axis, used when IsDimensionStochastic is false.
    /// </summary>
    public double Dimension1 { get; set; } = 10;

    /// <summary>
    /// Fixed patch height along the in-plane Y axis, used when IsDimensionStochastic is false.
    /// </summary>
    public double Dimension2 { get; set; } = 10;

    /// <summary>
    /// Fixed step between consecutive plane offsets when IsSpacingStochastic is false; also sets
    /// GetRegenTol.
    /// </summary>
    public double Spacing { get; set; } = 1;

    /// <summary>
    /// Clamped to [0,1]; before each patch along X the cursor skips (1 - p) times the patch width,
    /// so 0.75 with width 10 leaves a 2.5 gap.
    /// </summary>
    public double Persistence1 { get; set; } = 0.75;

    public double Persistence2 { get; set; } = 0.75;

    /// <summary>
    /// Orientation that GetOrientationTransformation applies to the XY reference plane in
    /// CreateInfinitePlanes.
    /// </summary>
    public DipDipDirectionPlaneModel DDR = new DipDipDirectionPlaneModel();

    /// <summary>
    /// When false, CreateInfinitePlanes shifts every offset so that one plane passes through
    /// InitialLocation.
    /// </summary>
    public bool IsInitialLocationStochastic { get; set; } = true;

    public Point3D InitialLocation { get; set; } = new Point3D(0, 0, 0);
    #endregion Public Data Members

    #region Private Data
    /// <summary>
    /// Plane offsets along the oriented normal, one candidate plane each; regions are only created
    /// for offsets whose plane actually cuts the outer box.
    /// </summary>
    private IList<double> _Spacing_Samples = new List<double>();
    /// <summary>
    /// Per support region, the sampled row heights, indexed [region][row].
    /// </summary>
    private IList<IList<double>> _Length2_Samples = new List<IList<double>>();
    /// <summary>
    /// Per support region and row, the sampled column widths, indexed [region][row][column] so that
    /// each row lines up with _Length2_Samples.
    /// </summary>
    private IList<IList<IList<double>>> _Length1_Samples = new List<IList<IList<double>>>();
    /// <summary>
    /// The fracture meshes last generated; ConstructAggregateGeometry merges them into one display
    /// entity.
    /// </summary>
    private IList<Mesh> _Polygons_As_Mesh = new List<Mesh>();
    /// <summary>
    /// Oriented planar sections of the outer box, rebuilt by every CreateInfinitePlanes call and
    /// used as the tiling areas for finite patches.
    /// </summary>
    private IList<Region> _Support_Regions = new List<Region>();
    #endregion Private Data

    #region Constructors (3)
    /// <summary>
    /// Derives defaults from the parent's box, samples spacing and builds geometry; if the
    /// precondition fails the object keeps its initializer values, has no geometry and its
    /// distribution models stay unset.
    /// </summary>
    public ParallelDFNModel(DFNSetModel parent, string name)
      : base(parent, name, "ParallelModel")
    {
      if (IsPreConditionOK() == false) return;

      Initialize();
      GenerateGeometry();
    }

    /// <summary>
    /// Copies every value and cached sample, mesh and region from d through CloneData; no geometry
    /// is regenerated.
    /// </summary>
    public ParallelDFNModel(DFNSetModel parent, ParallelDFNModel d)
      : base(parent, d)
    {
      CloneData(d);
    }

    /// <summary>
    /// Same copy, but the given id replaces the one copied from d.
    /// </summary>
    public ParallelDFNModel(DFNSetModel parent, ParallelDFNModel d, string id) : this(parent, d)
    {
      ID = id;
    }
    #endregion Constructors

    #region Public Properties (11)
    public override StochasticDFNType StochasticType { get { return StochasticDFNType.PARALLEL; } }

    /// <summary>
    /// QUAD keeps the rectangular patch mesh; any other shape is replaced by FitShapeAsMesh sized
    /// to the patch width and height.
    /// </summary>
    public ShapeType Shape { get; set; }

    /// <summary>
    /// Selects CreatePolygonsStochastic, which reads the sampled length lists, instead of
    /// CreatePolygons with fixed dimensions.
    /// </summary>
    public bool IsDimensionStochastic { get; set; }

    public DistributionModels Dimension1_DM { get; private set; }

    public DistributionModels Dimension2_DM { get; private set; }

    public bool IsSpacingStochastic { get; set; }

    public DistributionModels Spacing_DM { get; private set; }

    public bool IsPersistence1Stochastic { get; set; }

    public DistributionModels Persistence1_DM { get; private set; }

    public bool IsPersistence2Stochastic { get; set; }

    public DistributionModels Persistence2_DM { get; private set; }
    #endregion Public Properties

    #region Public Methods (11)

    /// <summary>
    /// Recolours the existing entities only; no geometry is rebuilt.
    /// </summary>
    public override void UpdateProperties()
    {
      foreach (var p in _Geometry) p.Color = _PropertyColor;
    }

    /// <summary>
    /// Rebuilds meshes from the current samples without drawing new ones; box corners are cleared
    /// so they are recomputed from the new meshes.
    /// </summary>
    public override void UpdateGeometry()
    {
      _Geometry.Clear();

      BoxMin = null;
      BoxMax = null;

      SetExtents();
      GenerateGeometry();
    }

    /// <summary>
    /// Draws new spacing samples first, and through the cascade new length samples, so the random
    /// realisation changes before geometry is rebuilt.
    /// </summary>
    public override void RefreshGeometry()
    {
      _Geometry.Clear();

      BoxMin = null;
      BoxMax = null;

      SetExtents();
      ResampleSpacing();

      GenerateGeometry();
    }

    /// <summary>
    /// Re-clips the existing patches to the current outer box rather than tiling again; infinite
    /// planes are regenerated instead, because their outlines are sections of the box itself.
    /// </summary>
    public override void TruncateGeometry()
    {
      SetExtents();

      // With nothing generated yet, only the extents are updated.
      if (_Polygons_As_Mesh == null || !_Polygons_As_Mesh.Any()) return;

      if (this.IsInfinitePlane == true)
      {
        _Geometry.Clear();
        this.GenerateGeometry();
        return;
      }

      // If truncation leaves no meshes, the old geometry and joint count are kept as they were.
      _Polygons_As_Mesh = TruncatePolygonsToOuter(_Polygons_As_Mesh.ToList().AsReadOnly());

      if (_Polygons_As_Mesh.Any() == true)
      {
        _Geometry.Clear();

        ConstructAggregateGeometry();
        UpdateBoxCorners();

        // The parent's box is only filled from this set when the parent has none yet.
        if (_ParentModel.BoxMin is null || _ParentModel.BoxMax is null)
        {
          _ParentModel.UpdateBoxCorners();
        }

        _NumberOfJoints = _Polygons_As_Mesh.Count;
      }
    }

    /// <summary>
    /// Offsets span from the box's lowest Z minus its diagonal to its highest Z plus its diagonal.
    /// For example, a box with Z from 0 to 10, a diagonal of 17.3 and spacing 3 gives 15 offsets,
    /// from -17.3 to 24.7. Planes that miss the box are dropped later.
    /// </summary>
    public void ResampleSpacing()
    {
      var sz = _OuterBoxSize;
      var z_d = sz.Diagonal;
      var z0B = _OuterBoxMin.Z - z_d;
      var z1B = _OuterBoxMax.Z + z_d;

      // Sampled gaps are accumulated from z0B, and drawing stops once their running sum would pass
      // the band width, so no offset exceeds z1B; the list holds z0B plus one entry per accepted
      // gap.
      if (IsSpacingStochastic == true)
      {
        IList<double> v = GetDiscretizationAlongLength(Spacing_DM, z1B - z0B);

        double len_a = 0;
        List<double> XS = new List<double>(v.Count+2);
        XS.Add(z0B);

        foreach (var X in v)
        {
          double xi = XS.Last() + X;

          len_a += X;
          if (len_a > (z1B - z0B)) break;
          XS.Add(xi);
        }

        _Spacing_Samples.Clear();
        _Spacing_Samples = XS;
      }
      else
      {
        _Spacing_Samples.Clear();
        for (double zi = z0B; zi < z1B; zi += Spacing)
        {
          _Spacing_Samples.Add(zi);
        }
      }

      // Rebuilds _Support_Regions from the new offsets; this must come before ResampleLength2,
      // which iterates those regions.
      CreateInfinitePlanes();

      ResampleLength2();
    }

    /// <summary>
    /// For each region, draws row heights covering its in-plane Y extent padded by one mean height
    /// on each side. Infinite planes need no lengths, so it returns early, leaving the old samples
    /// in place.
    /// </summary>
    public void ResampleLength2()
    {
      if (IsInfinitePlane == true) return;

      var XS = new List<IList<double>>(_Support_Regions.Count);
      foreach (var p in _Support_Regions)
      {
        var pn = (((PlanarEntity)p).Plane.Clone()) as Plane;

        Utility.GetSizeOnPlane(p.BoxMin, p.BoxMax, pn, out var pt_sz_min, out var pt_sz_max);

        // Dimension2_DM is only assigned by Initialize, CloneData and fromXML, so one of them must
        // have run before this.
        var d_mean = Dimension2_DM.Distribution.Mean;
        var y0B = pt_sz_min.Y - d_mean;
        var y1B = pt_sz_max.Y + d_mean;

        IList<double> v = GetDiscretizationAlongLength(Dimension2_DM, y1B - y0B);

        XS.Add(v);
      }

      _Length2_Samples.Clear();
      _Length2_Samples = XS;

      ResampleLength1();
    }

    /// <summary>
    /// For each region, draws one list of column widths per row sample, across the in-plane X
    /// extent padded by one mean width per side. This keeps the [region][row] indices aligned with
    /// _Length2_Samples.
    /// </summary>
    public void ResampleLength1()
    {
      if (IsInfinitePlane == true) return;

      // Rows are missing for some region, so rows are drawn first; ResampleLength2 calls back into
      // this method, and the return prevents a second pass.
      if (_Length2_Samples.Count < _Support_Regions.Count)
      {
        this.ResampleLength2();
        return;
      }

      var XS = new List<IList<IList<double>>>(_Support_Regions.Count);

      for (int Ri = 0; Ri < _Support_Regions.Count; Ri++)
      {
        var p = _Support_Regions[Ri];
        var pn = (((PlanarEntity)p).Plane.Clone()) as Plane;

        Utility.GetSizeOnPlane(p.BoxMin, p.BoxMax, pn, out var pt_sz_min, out var pt_sz_max);

        var d_mean = Dimension1_DM.Distribution.Mean;
        var x0B = pt_sz_min.X - d_mean;
        var x1B = pt_sz_max.X + d_mean;

        List<IList<double>> VS = new List<IList<double>>(_Length2_Samples[Ri].Count());
        foreach (var yi in _Length2_Samples[Ri])
        {
          IList<double> v = GetDiscretizationAlongLength(Dimension1_DM, x1B - x0B);
          VS.Add(v);
        }

        XS.Add(VS);
      }

      _Length1_Samples.Clear();
      _Length1_Samples = XS;
    }

    /// <summary>
    /// The name constructor may already build defaults and geometry for the new model, but
    /// CloneData then overwrites all of that state with this model's data.
    /// </summary>
    public override Object Clone(DFNSetModel parent_model)
    {
      var model = new ParallelDFNModel(parent_model, Name);
      model.CloneData(this);

      return model;
    }

    /// <summary>
    /// Builds new objects for every distribution model, the orientation, each level of the sample
    /// lists, and each mesh and region, so the copy does not share these containers with the
    /// source. Arguments of any other type are ignored.
    /// </summary>
    protected override void CloneData(ToolData other)
    {
      if ((other is ParallelDFNModel) == false) return;

      base.CloneData(other);

      var model = other as ParallelDFNModel;

      this.Shape = model.Shape;

      // Basic Geometry
      this.IsInfinitePlane = model.IsInfinitePlane;

      this.IsDimensionStochastic = model.IsDimensionStochastic;

      this.Dimension1 = model.Dimension1;
      this.Dimension2 = model.Dimension2;

      this.Dimension1_DM = new DistributionModels(model.Dimension1_DM);
      this.Dimension2_DM = new DistributionModels(model.Dimension2_DM);

      this.IsSpacingStochastic = model.IsSpacingStochastic;
      this.Spacing = model.Spacing;
      this.Spacing_DM = new DistributionModels(model.Spacing_DM);

      this.IsPersistence1Stochastic = model.IsPersistence1Stochastic;
      this.Persistence1 = model.Persistence1;
      this.Persistence1_DM = new DistributionModels(model.Persistence1_DM);

      this.IsPersistence2Stochastic = model.IsPersistence2Stochastic;
      this.Persistence2 = model.Persistence2;
      this.Persistence2_DM = new DistributionModels(model.Persistence2_DM);

      // Plane Model
      this.DDR = new DipDipDirectionPlaneModel(model.DDR);

      // Initial Location
      this.IsInitialLocationStochastic = model.IsInitialLocationStochastic;
      this.InitialLocation = new Point3D(model.InitialLocation.X, model.InitialLocation.Y, model.InitialLocation.Z);

      // Spacing
      this._Spacing_Samples = new List<double>(model._Spacing_Samples);

      this._Length2_Samples = new List<IList<double>>();
      foreach (var q in model._Length2_Samples)
      {
        this._Length2_Samples.Add(new List<double>(q));
      }

      this._Length1_Samples = new List<IList<IList<double>>>();
      foreach (var n in model._Length1_Samples)
      {
        var nm = new List<IList<double>>();
        foreach (var m in n)
        {
          nm.Add(new List<double>(m));
        }
        this._Length1_Samples.Add(nm);
      }

      // Polygons mesh clone
      this._Polygons_As_Mesh = new List<Mesh>();
      foreach (var p in model._Polygons_As_Mesh)
      {
        this._Polygons_As_Mesh.Add(p.Clone() as Mesh);
      }

      // Support Regions
      double prec = GetRegenTol();
      // The regen tolerance comes from the spacing fields copied above, so this block must stay
      // after them; each cloned region is regenerated with it.
      this._Support_Regions = new List<Region>();
      foreach (var p in model._Support_Regions)
      {
        var reg = p.Clone() as Region;
        reg.Regen(prec);
        this._Support_Regions.Add(reg);
      }
    }

    /// <summary>
    /// Scalar fields fall back to their current values when a key is absent. Distribution models,
    /// the orientation, sample lists and cached meshes and regions are replaced outright; geometry
    /// is not regenerated here.
    /// </summary>
    public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
    {
      base.fromXML(xData, xDoc);

      this.Shape = xData.Item<ShapeType>("Shape", this.Shape);

      this.IsInfinitePlane = xData.Item("IsInfinitePlane", this.IsInfinitePlane);
      this.IsDimensionStochastic = xData.Item("IsDimensionStochastic", this.IsDimensionStochastic);
      this.Dimension1 = xData.Item("Dimension1", this.Dimension1);
      this.Dimension2 = xData.Item("Dimension2", this.Dimension2);
      this.Dimension1_DM = fromXML_DistributionModel(xData, xDoc, "Dimension1_DM");
      this.Dimension2_DM = fromXML_DistributionModel(xData, xDoc, "Dimension2_DM");
      this.IsSpacingStochastic = xData.Item("IsSpacingStochastic", this.IsSpacingStochastic);
      this.Spacing = xData.Item("Spacing", this.Spacing);
      this.Spacing_DM = fromXML_DistributionModel(xData, xDoc, "Spacing_DM");

      this.IsPersistence1Stochastic = xData.Item("IsPersistence1Stochastic", this.IsPersistence1Stochastic);
      this.Persistence1 = xData.Item("Persistence1", this.Persistence1);
      this.Persistence1_DM = fromXML_DistributionModel(xData, xDoc, "Persistence1_DM");
      this.IsPersistence2Stochastic = xData.Item("IsPersistence2Stochastic", this.IsPersistence2Stochastic);
      this.Persistence2 = xData.Item("Persistence2", this.Persistence2);
      this.Persistence2_DM = fromXML_DistributionModel(xData, xDoc, "Persistence2_DM");

      this.DDR = fromXML_DDR(xData, xDoc, "DDR_PlaneModel");


      this.IsInitialLocationStochastic = xData.Item("IsInitialLocationStochastic", this.IsInitialLocationStochastic);
      var x0 = xData.Item("InitialLocation_X", InitialLocation.X);
      var y0 = xData.Item("InitialLocation_Y", InitialLocation.Y);
      var z0 = xData.Item("InitialLocation_Z", InitialLocation.Z);
      InitialLocation = new Point3D(x0, y0, z0);

      this._Spacing_Samples = fromXML_ListDouble(xData, "_Spacing_Samples");
      this._Length2_Samples = fromXML_ListListDouble(xData, "_Length2_Samples");
      this._Length1_Samples = fromXML_ListListListDouble(xData, "_Length1_Samples");
      this._Polygons_As_Mesh = this.fromXML_ListEntity<Mesh>(xData, xDoc, "_Polygons_As_Mesh");
      this._Support_Regions = this.fromXML_ListEntity<Region>(xData, xDoc, "_Support_Regions");
    }

    /// <summary>
    /// Writes the same keys that fromXML reads; renaming one on either side breaks round-tripping.
    /// </summary>
    public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
    {
      base.toXML(xData, xDoc);

      xData.Item<ShapeType>("Shape", this.Shape);

      xData.Item("IsInfinitePlane", this.IsInfinitePlane);
      xData.Item("IsDimensionStochastic", this.IsDimensionStochastic);
      xData.Item("Dimension1", this.Dimension1);
      xData.Item("Dimension2", this.Dimension2);
      toXML_DistributionModel(xData, xDoc, this.Dimension1_DM, "Dimension1_DM");
      toXML_DistributionModel(xData, xDoc, this.Dimension2_DM, "Dimension2_DM");
      xData.Item("IsSpacingStochastic", this.IsSpacingStochastic);
      xData.Item("Spacing", this.Spacing);
      toXML_DistributionModel(xData, xDoc, this.Spacing_DM, "Spacing_DM");

      xData.Item("IsPersistence1Stochastic", this.IsPersistence1Stochastic);
      xData.Item("Persistence1", this.Persistence1);
      toXML_DistributionModel(xData, xDoc, this.Persistence1_DM, "Persistence1_DM");
      xData.Item("IsPersistence2Stochastic", this.IsPersistence2Stochastic);
      xData.Item("Persistence2", this.Persistence2);
      toXML_DistributionModel(xData, xDoc, this.Persistence2_DM, "Persistence2_DM");

      toXML_DDR(xData, xDoc, this.DDR, "DDR_PlaneModel");

      xData.Item("IsInitialLocationStochastic", this.IsInitialLocationStochastic);
      xData.Item("InitialLocation_X", InitialLocation.X);
      xData.Item("InitialLocation_Y", InitialLocation.Y);
      xData.Item("InitialLocation_Z", InitialLocation.Z);

      toXML_ListDouble(xData, _Spacing_Samples, "_Spacing_Samples");
      toXML_ListListDouble(xData, _Length2_Samples, "_Length2_Samples");
      toXML_ListListListDouble(xData, _Length1_Samples, "_Length1_Samples");
      
      this.toXML_ListEntity<Mesh>(xData, xDoc, _Polygons_As_Mesh, "_Polygons_As_Mesh");
      this.toXML_ListEntity<Region>(xData, xDoc, _Support_Regions, "_Support_Regions");

      return xData;
    }
    #endregion Public Methods

    #region Private Methods (7)

    /// <summary>
    /// Derives defaults from the parent's box. For example, a box of 50 x 30 x 20 gives Dimension1
    /// 10, Dimension2 6, Spacing round(20/3) = 7 and InitialLocation at the centre. It then builds
    /// normal distributions and draws the first samples.
    /// </summary>
    private void Initialize()
    {
      Point3D pmin = _ParentModel.BoxMin, pmax = _ParentModel.BoxMax;
      Size3D z_size = new Size3D(pmin, pmax);

      this.Dimension1 = (((Point2D)z_size).X) / 5;
      this.Dimension2 = (((Point2D)z_size).Y) / 5;
      // Spacing is rounded and never below 1.
      this.Spacing = Math.Max(Math.Round(((Point3D)z_size).Z / 3), 1);
      this.InitialLocation =  (pmin + pmax) / 2;

      // Extents are refreshed before ResampleSpacing reads the outer box fields.
      SetExtents();

      // The local named mean holds the standard deviation, which is half the value. Because value
      // - 3 × half is negative for positive values, Min is always 0.1, and Max is 2.5 × the value;
      // Dimension1 10 gives std 5, min 0.1 and max 25.
      double mean = 0, std, xmin, xmax;

      mean = 0.5 * this.Dimension1;
      xmin = Math.Max(0.1, this.Dimension1 - 3.0 * mean);
      xmax = this.Dimension1 + 3.0 * mean;

      this.Dimension1_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
        new UnivariateParameters { Mean = this.Dimension1, StdDev = mean, Min = xmin, Max = xmax });

      mean = 0.5 * this.Dimension2;
      xmin = Math.Max(0.1, this.Dimension2 - 3.0 * mean);
      xmax = this.Dimension2 + 3.0 * mean;

      this.Dimension2_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
        new UnivariateParameters { Mean = this.Dimension2, StdDev = mean, Min = xmin, Max = xmax });

      mean = 0.5 * this.Spacing;
      xmin = Math.Max(0.1, this.Spacing - 3.0 * mean);
      xmax = this.Spacing + 3.0 * mean;

      this.Spacing_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
        new UnivariateParameters { Mean = this.Spacing, StdDev = mean, Min = xmin, Max = xmax });

      // Persistence defaults do not depend on the box: mean 0.5, standard deviation 0.25, range
      // 0.1 to 1.
      this.Persistence1_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
        new UnivariateParameters { Mean = 0.5, StdDev = 0.25, Min = 0.1, Max = 1.0 });

      this.Persistence2_DM = new DistributionModels(UnivariateDistributionType.NORMAL,
        new UnivariateParameters { Mean = 0.5, StdDev = 0.25, Min = 0.1, Max = 1.0 });

      // Re-sample
      this.ResampleSpacing();
    }
    /// <summary>
    /// Infinite planes re-section the box from the current offsets, which also resets
    /// _Support_Regions. Finite patches tile the regions from the last resample. If no meshes
    /// result, _Polygons_As_Mesh is emptied but the old _Geometry and joint count stay.
    /// </summary>
    private void GenerateGeometry()
    {
      double regenTol = GetRegenTol();

      IList<Mesh> ms;
      if (this.IsInfinitePlane == false)
      {
        ms = this.IsDimensionStochastic == false ? CreatePolygons() : CreatePolygonsStochastic();
      }
      else
      {
        var meshes = CreateInfinitePlanes().Select(p => p.ConvertToMesh(regenTol, Mesh.natureType.Plain)).ToList();
        ms = meshes;
      }

      _Polygons_As_Mesh = ms;

      if (_Polygons_As_Mesh.Any() == true)
      {
        ConstructAggregateGeometry();
        UpdateBoxCorners();

        if (_ParentModel.BoxMin is null || _ParentModel.BoxMax is null)
        {
          _ParentModel.UpdateBoxCorners();
        }

        _NumberOfJoints = _Polygons_As_Mesh.Count;
      }
    }

    /// <summary>
    /// All meshes are merged into one entity on the model's layer. It is appended, so callers clear
    /// _Geometry first to avoid duplicates.
    /// </summary>
    private void ConstructAggregateGeometry()
    {
      if (_Polygons_As_Mesh.Any() == false) return;

      var mesh = Aux.ConcatMeshes(_Polygons_As_Mesh);
      mesh.LayerName = base.Name;
      mesh.ColorMethod = colorMethodType.byLayer; mesh.Color = this._PropertyColor;
      this._Geometry.Add(mesh);
    }

    /// <summary>
    /// The XY plane is moved to the outer box minimum and rotated by DDR about that point; each
    /// offset translates it along its normal, and the box brep is sectioned there. The returned
    /// list is the unoriented regions, while _Support_Regions keeps their oriented form.
    /// </summary>
    private IList<Region> CreateInfinitePlanes()
    {
      var xp = Plane.XY; xp.Translate(_OuterBoxMin.X, _OuterBoxMin.Y, _OuterBoxMin.Z);
      Transformation tr = GetOrientationTransformation(this.DDR, xp.Origin);
      xp.TransformBy(tr);

      var tbox = GetOuterBoxAsBrep();

      double tol = GetRegenTol();

      // If the plane does not pass through initial location, 
      // then position it to pass through the initial location
      if (IsInitialLocationStochastic == false)
      {
        // The offset nearest the plane-to-InitialLocation distance is found, and its signed
        // difference is added to every offset, keeping the gaps. For example, offsets 0, 3, 6 with
        // distance 4.2 become 1.2, 4.2, 7.2. A repeat call finds a zero difference and leaves them
        // in place.
        double initLoc = xp.DistanceTo(InitialLocation);

        double minDistance = Double.MaxValue;
        for (int i = 0; i < _Spacing_Samples.Count; i++)
        {
          var z = _Spacing_Samples[i];
          var dist = initLoc - z;
          if (Math.Abs(dist) < Math.Abs(minDistance)) minDistance = dist;
        }

        for (int i = 0; i < _Spacing_Samples.Count; i++)
        {
          _Spacing_Samples[i] = _Spacing_Samples[i] + minDistance;
        }
      }

      var regs = new List<Region>(_Spacing_Samples.Count);

      for (int k = 0; k < _Spacing_Samples.Count; k++)
      {
        var z = _Spacing_Samples[k];
        var xp1 = Aux.TranslatePlane(xp, z);

        try
        {
          var curve = tbox.Section(xp1, tol);

          // Empty sections before the first hit are skipped; after a hit, the loop stops, on the
          // assumption of ascending offsets that have already passed through the box.
          if (curve == null || curve.Any() == false)
          {
            if (regs.Any()) break;
            else continue;
          }

          var reg = new Region(curve, xp1);

          // If the raw section does not form a valid region, a closed contour is extracted from
          // it; when none exists, the plane is skipped.
          if (reg == null || reg.IsValid() == false)
          {
            if(Aux.TryGetClosedContour(curve, out var c0))
            {
              reg = new Region(c0, xp1);
            }
            else continue;
          }

          reg.Regen(tol);

          regs.Add(reg);
        }
        catch(Exception)
        {

        }
      }

      this._Support_Regions = Aux.GetOrientedPolygons(regs, tol);

      return regs;
    }

    /// <summary>
    /// Tiles each region's padded in-plane rectangle with fixed-size patches. For example, with an
    /// X extent of 0 to 20, Dimension1 10 and persistence 0.75, there are 4 columns starting at
    /// -7.5, 5, 17.5 and 30, because each step is a 2.5 gap plus a 10 width.
    /// </summary>
    private IList<Mesh> CreatePolygons()
    {
      var polygons = new List<Mesh>();

      for(int ki = 0; ki < _Support_Regions.Count; ki++)
      {
        var reg = _Support_Regions[ki];
        var pnz = (((PlanarEntity)_Support_Regions[ki]).Plane.Clone()) as Plane;

        Utility.GetSizeOnPlane(reg.BoxMin, reg.BoxMax, pnz, out var pt_sz_min, out var pt_sz_max);

        var x0B = pt_sz_min.X - Dimension1;
        var x1B = pt_sz_max.X + Dimension1;

        var y0B = pt_sz_min.Y - Dimension2;
        var y1B = pt_sz_max.Y + Dimension2;

        // Column and row counts are the padded extents divided by the patch size, rounded, so
        // padding adds two patches per axis.
        var q0 = Convert.ToInt32(Math.Round(((x1B - x0B) / Dimension1)));
        var r0 = Convert.ToInt32(Math.Round(((y1B - y0B) / Dimension2)));

        var yi = y0B;
        for (int q = 0; q < r0; q++)
        {
          if (yi > y1B) break;

          var dw = Dimension2;
          var twp = IsPersistence2Stochastic == true ? Persistence2_DM.Distribution.GetTruncatedSample() : Persistence2;
          // Persistence is clamped to [0,1], so the gap before a row is between zero and one full
          // patch height.
          var p2 = Math.Max(Math.Min(twp, 1), 0);
          if (0 <= p2 && p2 <= 1)
          {
            yi += (1 - p2) * Dimension2;
          }

          var xi = x0B;
          for (int r = 0; r < q0; r++)
          {
            if (xi > x1B) break;

            var dh = Dimension1;
            var twp1 = IsPersistence1Stochastic == true ? Persistence1_DM.Distribution.GetTruncatedSample() : Persistence1;
            var p1 = Math.Max(Math.Min(twp1, 1), 0);
            if (0 <= p1 && p1 <= 1)
            {
              xi += (1 - p1) * Dimension1;
            }

            var v1 = new Point2D(xi, yi);
            var v2 = new Point2D(xi + dh, yi);
            var v3 = new Point2D(xi + dh, yi + dw);
            var v4 = new Point2D(xi, yi + dw);
            var v5 = new Point2D(xi, yi);

            List<Point2D> pts = new List<Point2D>() { v1, v2, v3, v4, v5 };

            // The rectangle is laid out in pnz's own 2D coordinates; its 3D vertices drive both
            // the triangulation and the box test.
            ICurve ics = new LinearPath(pnz, pts.ToArray());
            
            var bv = (ics as Entity).Vertices.ToList();
            var m = TriangulatePolygon(bv);

            if (m == null) continue;

            // Without clipping, every valid patch is kept, even when it lies outside the box.
            if (_ParentModel.ClipDFNsToBoundingBox == false)
            {
              m = Shape == ShapeType.QUAD ? m : FitShapeAsMesh(this.Shape, ics, pnz, dh, dw);

              if (m.IsValid() == true)
              {
                polygons.Add(m);
              }

              xi += dh;
              continue;
            }

            (bool q_inside, bool q_outside) = ArePointsInsideOutside(_OuterBoxMin, _OuterBoxMax, bv);

            // A patch entirely outside is skipped, one entirely inside is kept whole, and one
            // crossing the boundary is clipped to the outer box and dropped if clipping fails.
            if (q_outside == true)
            {
              xi += dh;
              continue;
            }

            // Adjust the mesh scale if it is a shape
            m = Shape == ShapeType.QUAD ? m : FitShapeAsMesh(this.Shape, ics, pnz, dh, dw);

            if (m.IsValid() == false)
            {
              xi += dh;
              continue;
            }

            if (q_inside == true)
            {
              polygons.Add(m);
            }
            else
            {
              if (CanClipPolygonAsMeshToVolume(_OuterBox, m, out var m1) == true)
              {
                polygons.Add(m1);
              }
            }

            // The cursor moves past the patch; the next gap is added at the start of the next
            // column.
            xi += dh;
          }

          yi += dw;
        }
      }

      return polygons;
    }


    /// <summary>
    /// Same tiling as CreatePolygons, but row heights and column widths come from the sample lists
    /// indexed [region][row][column]. Padding uses the distribution means, and loop counts follow
    /// the sample lengths.
    /// </summary>
    private IList<Mesh> CreatePolygonsStochastic()
    {
      if (this.IsDimensionStochastic == false) return new List<Mesh>();

      // Length samples are only drawn for finite patches, so they may still be missing when the
      // model was sampled as infinite planes.
      if (_Length2_Samples.Count < _Support_Regions.Count || _Length1_Samples.Count < _Support_Regions.Count)
      {
        // ResampleLength2 also fills _Length1_Samples, so both levels are indexable below.
        this.ResampleLength2();
      }

      var polygons = new List<Mesh>();

      for (int ki = 0; ki < _Support_Regions.Count; ki++)
      {
        var p = _Support_Regions[ki];
        var pnz = (((PlanarEntity)_Support_Regions[ki]).Plane.Clone()) as Plane;

        Utility.GetSizeOnPlane(p.BoxMin, p.BoxMax, pnz, out var pt_sz_min, out var pt_sz_max);

        double xB = Dimension1_DM.Distribution.Mean, yB = Dimension2_DM.Distribution.Mean;

        var x0B = pt_sz_min.X - xB;
        var x1B = pt_sz_max.X + xB;

        var y0B = pt_sz_min.Y - yB;
        var y1B = pt_sz_max.Y + yB;

        var yi = y0B;
        for (int q = 0; q < _Length2_Samples[ki].Count; q++)
        {
          if (yi > y1B) break;

          // One height per row, shared by every column in that row.
          var dw = _Length2_Samples[ki][q];
          var twp = IsPersistence2Stochastic == true ? Persistence2_DM.Distribution.GetTruncatedSample() : Persistence2;
          var p2 = Math.Max(Math.Min(twp, 1), 0);
          if (0 <= p2 && p2 <= 1)
          {
            yi += (1 - p2) * dw;
          }

          var xi = x0B;
          for (int r = 0; r < _Length1_Samples[ki][q].Count; r++)
          {
            if (xi > x1B) break;

            // Each column has its own sampled width from the list belonging to this row.
            var dh = _Length1_Samples[ki][q][r];
            var twp1 = IsPersistence1Stochastic == true ? Persistence1_DM.Distribution.GetTruncatedSample() : Persistence1;
            var p1 = Math.Max(Math.Min(twp1, 1), 0);
            if (0 <= p1 && p1 <= 1)
            {
              xi += (1 - p1) * dh;
            }

            var v1 = new Point2D(xi, yi);
            var v2 = new Point2D(xi + dh, yi);
            var v3 = new Point2D(xi + dh, yi + dw);
            var v4 = new Point2D(xi, yi + dw);
            var v5 = new Point2D(xi, yi);

            List<Point2D> pts = new List<Point2D>() { v1, v2, v3, v4, v5 };

            ICurve ics = new LinearPath(pnz, pts.ToArray());

            var bv = (ics as Entity).Vertices.ToList();
            var m = TriangulatePolygon(bv);

            if (m == null) continue;

            if (_ParentModel.ClipDFNsToBoundingBox == false)
            {
              m = Shape == ShapeType.QUAD ? m : FitShapeAsMesh(Shape, ics, pnz, dh, dw);
              if (m.IsValid() == true)
              {
                polygons.Add(m);
              }
              xi += dh;
              continue;
            }

            (bool q_inside, bool q_outside) = ArePointsInsideOutside(_OuterBoxMin, _OuterBoxMax, bv);
            if (q_outside == true)
            {
              xi += dh;
              continue;
            }

            // Adjust the mesh scale if it is a shape
            m = Shape == ShapeType.QUAD ? m : FitShapeAsMesh(this.Shape, ics, pnz, dh, dw);

            if (m.IsValid() == false)
            {
              xi += dh;
              continue;
            }

            if (q_inside == true)
            {
              polygons.Add(m);
            }
            else
            {
              if (CanClipPolygonAsMeshToVolume(_OuterBox, m, out var m1) == true)
              {
                polygons.Add(m1);
              }
            }

            xi += dh;
          }

          yi += dw;
        }
      }

      return polygons;
    }

    /// <summary>
    /// Returns the larger of 1% of the spacing (its mean when stochastic) and 0.1% of the outer box
    /// diagonal. For example, spacing 7 with a diagonal of 62 gives max(0.07, 0.062) = 0.07.
    /// </summary>
    private double GetRegenTol()
    {
      var sz = _OuterBoxSize;

      var tresVal = (IsSpacingStochastic ? Spacing_DM.Distribution.Mean : Spacing) / 100.0;
      tresVal = Math.Max(sz.Diagonal / 1000, tresVal);

      return tresVal;
    }
    #endregion Private Methods
  }
}
