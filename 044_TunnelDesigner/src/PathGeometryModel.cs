namespace TunnelDesigner
{
    #region USING

    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using LORRAVIA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    #endregion USING

    /// <summary>
    /// Tunnel Path geometry model
    /// The tunnel path CANNOT be a NonLinearPath
    /// A NonLinearPath is a LineString2D/3D with added CircularArc/NURBS-arc segments
    /// The reason is that the RoundedPath algorithm throws an exception for NonLinearPaths
    ///  An exception is thrown if a NonLinearPath is declared, hence use a CompositeCurve for making any extrusions
    /// </summary>
    public class PathGeometryModel : SequenceModel
    {
        private ICurve _path;
        private ICurve _fullPath;
        private bool _IsPartialPath;
        private IList<Point3D> _pathOriginalPts;

        #region Constructors

        /// <summary>
        /// GeometryModel constructor
        /// </summary>
        public PathGeometryModel(string name, TunnelGeometryModel g)
            : base(name, SequenceType.GEOMETRY, g)
        {
            FileLabel = "TunnelPathData";
            Initialize();
        }

        // copy constructor
        public PathGeometryModel(PathGeometryModel p, TunnelGeometryModel g)
            : base(p, g)
        {
            FileLabel = "TunnelPathData";
            if (p.FullPath == null
                || p.Path == null)
                return;

            // Copying is skipped when either source curve is null, and the new model then keeps
            // the base-copied state only.
            copyProperties(p);
        }

        #endregion Constructors

        /// <summary>
        /// Set all variables to default
        /// </summary>
        private void Initialize()
        {
            // set local vars to defaults
            FullPath = null;
            Path = null;
            PathOriginalPts = new List<Point3D>();

            PathType = TunnelPathType.NONE;
            ExtrudeParameters = new ExtrudePathParameters();
            SweepDataParameters = new DataPathParameters(PathDataType.NONE, "", 0, 0, PathSmoothingType.NONE);
            SweepDrawParameters = new DrawPathParameters();

            IsPartialPath = false;

            // A zero up vector is the default until one of the Set*Path methods supplies an up
            // direction.
            Up = new Vector3D(0, 0, 0);
        }

        /// <summary>
        /// Convert all database values pertaining to this model to xml format
        /// </summary>
        /// <param name="xData">Root element to add onto</param>
        /// <param name="xDoc">Document Root element</param>
        /// <returns>Updated Root Element</returns>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);

            xData.Item("PathType", PathType.GetEnumFileLabel());
            if (ExtrudeParameters != null)
            {
                var xExtrudePathParameters = new XObjectElement("ExtrudePathParameters", typeof(ExtrudePathParameters));
                xData.Add(ExtrudeParameters.toXML(xExtrudePathParameters, xDoc));
            }

            if (SweepDataParameters != null)
            {
                var xPathParameters = new XObjectElement("SweepDataPathParameters", typeof(DataPathParameters));
                xData.Add(SweepDataParameters.toXML(xPathParameters, xDoc));
            }

            if (SweepDrawParameters != null)
            {
                var xPathParameters = new XObjectElement("SweepDrawPathParameters", typeof(DrawPathParameters));
                xData.Add(SweepDrawParameters.toXML(xPathParameters, xDoc));
            }

            xData.Item("Up.x", Up.X);
            xData.Item("Up.y", Up.Y);
            xData.Item("Up.z", Up.Z);

            // The curves are not written as XML. Clones are stored in the document's ArbitraryData
            // under keys built from ID, and fromXML must read them back with the same keys.
            if (_fullPath != null)
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_fullPath"] = (_fullPath as Entity).Clone();
            if (_path != null)
                xDoc.ArbitraryData["<!Tunnel>" + ID + "_path"] = (_path as Entity).Clone();

            // The point count is written before the pX/pY/pZ items. fromXML reads the count first,
            // defaulting to 0, and then reads that many indexed triples.
            if (_pathOriginalPts != null)
            {
                xData.Item("NumberPathOriginalPts", _pathOriginalPts.Count());

                var count = _pathOriginalPts.Count();
                for (int i = 0; i < count; i++)
                {
                    var p = _pathOriginalPts[i];
                    xData.Item("pX" + i.ToString(), p.X);
                    xData.Item("pY" + i.ToString(), p.Y);
                    xData.Item("pZ" + i.ToString(), p.Z);
                }
            }

            xData.Item("_IsPartialPath", _IsPartialPath);

            return xData;
        }


        /// <summary>
        /// Populate model with property data stored in xml format
        /// </summary>
        /// <param name="xData">Root element to read from</param>
        /// <param name="xDoc">Document Root element</param>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            var pathTypeLabel = xData.Item("PathType", PathType.GetEnumFileLabel());
            PathType = (TunnelPathType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(TunnelPathType), pathTypeLabel);

            var xExPathParameters = xData.ObjectElement("ExtrudePathParameters");
            if (xExPathParameters != null)
            {
                var extrudeParameters = new ExtrudePathParameters(new Vector3D(0, 0, 0), 0, 0, 0, 0);
                extrudeParameters.fromXML(xExPathParameters, xDoc);

                ExtrudeParameters = extrudeParameters;
            }

            var xswPathDataParameters = xData.ObjectElement("SweepDataPathParameters");
            if (xswPathDataParameters != null)
            {
                var swpPathDataParameters = new DataPathParameters(PathDataType.NONE, "", 0, 0, PathSmoothingType.NONE);
                swpPathDataParameters.fromXML(xswPathDataParameters, xDoc);

                SweepDataParameters = swpPathDataParameters;
            }

            var xswPathDrawParameters = xData.ObjectElement("SweepDrawPathParameters");
            if (xswPathDrawParameters != null)
            {
                var swpPathDrawParameters = new DrawPathParameters();
                swpPathDrawParameters.fromXML(xswPathDrawParameters, xDoc);

                SweepDrawParameters = swpPathDrawParameters;
            }

            // This writes into the existing Up object, so Up must already be non-null. Initialize
            // sets it to a zero vector.
            Up.X = xData.Item("Up.x", Up.X);
            Up.Y = xData.Item("Up.y", Up.Y);
            Up.Z = xData.Item("Up.z", Up.Z);

            // A curve missing from ArbitraryData leaves the current field unchanged; it is not
            // reset to null.
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_fullPath"))
                _fullPath = xDoc.ArbitraryData["<!Tunnel>" + ID + "_fullPath"] as ICurve;
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "_path"))
                _path = xDoc.ArbitraryData["<!Tunnel>" + ID + "_path"] as ICurve;

            var pathOrigPtsCount = xData.Item("NumberPathOriginalPts", 0);
            _pathOriginalPts = new List<Point3D>(pathOrigPtsCount);
            for (int i = 0; i < pathOrigPtsCount; i++)
            {
                double x = xData.Item("pX" + i.ToString(), 0.0);
                double y = xData.Item("pY" + i.ToString(), 0.0);
                double z = xData.Item("pZ" + i.ToString(), 0.0);

                _pathOriginalPts.Add(new Point3D(x, y, z));
            }

            _IsPartialPath = xData.Item("_IsPartialPath", _IsPartialPath);
        }

        #region ProerptySet

        /// <summary>
        /// Full tunnel path
        /// </summary>
        public ICurve FullPath
        {
            get { return _fullPath; }
            private set
            {
                if (_fullPath != value)
                    _fullPath = value;
            }
        }

        /// <summary>
        /// Contractor specified tunnel path between start and end length
        /// </summary>
        public ICurve Path
        {
            get { return _path; }
            private set
            {
                if (_path != value)
                    _path = value;
            }
        }

        /// <summary>
        /// Original list of points inputted by user
        /// </summary>
        public IList<Point3D> PathOriginalPts
        {
            get { return _pathOriginalPts; }
            private set
            {
                if (_pathOriginalPts != value)
                    _pathOriginalPts = value;
            }
        }

        /// <summary>
        /// Tunnel path data type
        /// </summary>
        public TunnelPathType PathType { get; private set; }

        /// <summary>
        /// Smoothing type
        /// </summary>
        public PathSmoothingType PathSmoothType
        {
            // The smoothing type comes from the parameter set that matches PathType, with EXTRUDE
            // and NONE reading ExtrudeParameters. It is always NONE while there is no FullPath.
            get
            {
                if (FullPath == null)
                    return PathSmoothingType.NONE;

                if (PathType == TunnelPathType.DATA)
                    return SweepDataParameters.SmoothingType;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    return SweepDrawParameters.SmoothingType;
                else
                    return ExtrudeParameters.SmoothingType;
            }
            set
            {
                if (FullPath == null)
                    return;

                if (PathType == TunnelPathType.DATA)
                    SweepDataParameters.SmoothingType = value;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    SweepDrawParameters.SmoothingType = value;
            }
        }

        /// <summary>
        /// User specified "up" direction
        /// </summary>
        public Vector3D Up { get; set; }

        /// <summary>
        /// For Extrusions, path is a planar curve. These parameters define template for extrusion path
        /// </summary>
        public ExtrudePathParameters ExtrudeParameters { get; private set; }

        /// <summary>
        /// For Sweep data, imported data path
        /// </summary>
        public DataPathParameters SweepDataParameters { get; private set; }

        /// <summary>
        /// For sweep draw, path is drawn in x-y plane, parameters
        /// </summary>
        public DrawPathParameters SweepDrawParameters { get; private set; }

        /// <summary>
        /// Flag to set if tunnel built on partial path or full path
        /// </summary>
        public bool IsPartialPath
        {
            get { return _IsPartialPath; }
            set { _IsPartialPath = value; }
        }

        /// <summary>
        /// Tunnel start depth on full path
        /// </summary>
        public double TunnelStartDepth
        {
            get
            {
                // The depths read and write through the parameter set of the current PathType.
                // They read as 0, and writes are ignored, while there is no FullPath or the type
                // does not support partial paths.
                if (FullPath == null || CanUsePartialPath() == false)
                    return 0;

                if (PathType == TunnelPathType.DATA)
                    return SweepDataParameters.StartDepth;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    return SweepDrawParameters.StartDepth;
                else
                    return ExtrudeParameters.StartDepth;
            }
            set
            {
                if (FullPath == null || CanUsePartialPath() == false)
                    return;

                if (PathType == TunnelPathType.DATA)
                    SweepDataParameters.StartDepth = value;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    SweepDrawParameters.StartDepth = value;
                else
                    ExtrudeParameters.StartDepth = value;
            }
        }

        /// <summary>
        /// Tunnel end depth on full path
        /// </summary>
        public double TunnelEndDepth
        {
            get
            {
                if (FullPath == null || CanUsePartialPath() == false)
                    return 0;

                if (PathType == TunnelPathType.DATA)
                    return SweepDataParameters.EndDepth;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    return SweepDrawParameters.EndDepth;
                else
                    return ExtrudeParameters.EndDepth;
            }
            set
            {
                if (FullPath == null || CanUsePartialPath() == false)
                    return;

                if (PathType == TunnelPathType.DATA)
                    SweepDataParameters.EndDepth = value;
                else if (PathType == TunnelPathType.PLANAR_DRAW)
                    SweepDrawParameters.EndDepth = value;
                else
                    ExtrudeParameters.EndDepth = value;
            }
        }

        #endregion ProerptySet

        public Plane GetDrawPathPlane(PlaneOrientation drawPlnOri)
        {
            switch (drawPlnOri.DirectionType)
            {
                case PlaneOrientationType.XY:
                    return Plane.XY;

                case PlaneOrientationType.XZ:
                    return Plane.XZ;

                case PlaneOrientationType.YZ:
                    return Plane.YZ;

                case PlaneOrientationType.DIP_DIRECTION_AND_DIP:
                case PlaneOrientationType.VECTOR:
                case PlaneOrientationType.NORMAL:
                    // A zero vector cannot define a plane normal, so the XY plane is used instead.
                    if (drawPlnOri.CartesianVector.IsZero)
                        return Plane.XY;
                    else
                        return new Plane(drawPlnOri.CartesianVector);

                default:
                    // this case shouldnt happen
                    return Plane.XY;
            }
        }
        public ICurve GetSmoothedPlanarPath(Plane pln, IList<Point3D> path_pts, double tol, out PathSmoothingType stype)
        {
            var path_crv = GetBestFitSmoothedPath(path_pts, tol, out stype);
            // The smoothed curve is built in the XY plane and then aligned to pln. The alignment
            // is applied only when a profile exists, because without a profile the curve is null.
            if (_Tunnel.Profile != null)
            {
                var align = new Align3D(Plane.XY, pln);
                (path_crv as Entity)?.TransformBy(align);
                (path_crv as Entity)?.Regen(tol);
            }

            return path_crv;
        }
        public ICurve GetBestFitSmoothedPath(IList<Point3D> path_pts, double tol, out PathSmoothingType stype)
        {
            stype = PathSmoothingType.NONE;


            //So don't feel like creating a default profile, if none exists then tunnel path preview is not previewed ONLY APPLIES FOR SAVED FILES WIHTOUT PROFILE
            if ((_Tunnel?.Profile?.OuterCurve as Entity)?.BoxSize == null)
                return null;
            // Bounding box
            Size3D size = _Tunnel.Profile.GetProfileSize();

            // max dimesion of bounding box, whichever is larger
            // X, Y, or Z
            double minMaxDim = size.Max;

            // length of the bounding box diagonal
            double minBoundBoxDiagLength = size.Diagonal;

            // nominal radius
            double nomRadius = _Tunnel.Profile.GetNominalRoundingRadius();

            // method 1 = CubicSpline
            var opt_1 = CubicSplineSmoothPath(path_pts, tol);

            // method 2 = FilletArc
            var opt_2 = FilletArcSplineSmoothPath(path_pts, minMaxDim, minBoundBoxDiagLength, nomRadius, tol);

            // estimate best path
            var err_1 = L2ErrorEstimate(opt_1, path_pts, 10);
            var err_2 = L2ErrorEstimate(opt_2, path_pts, 10);

            // A tie goes to ROUNDED_CORNERS, because only a strictly smaller cubic-spline error selects
            // SPLINE. Keep stype and the returned curve on the same test so they always
            // agree.
            stype = (err_1 < err_2) ?
                PathSmoothingType.SPLINE :
                PathSmoothingType.ROUNDED_CORNERS;

            return (err_1 < err_2) ? opt_1 : opt_2;
        }
        public Curve CubicSplineSmoothPath(IList<Point3D> path_pts, double tol)
        {
            var spline = Curve.CubicSplineInterpolation(path_pts, false) as Curve;

            spline.Regen(tol);

            return spline;
        }
        public Curve FilletArcSplineSmoothPath(IList<Point3D> path_pts, double minSegLength, double rounding_radius, double nominal_radius, double tol)
        {
            ICurve arc_path = FilletArcSmoothPath(path_pts, minSegLength, rounding_radius, nominal_radius, tol);
            // The rounded path is turned back into a single Curve by interpolating a cubic spline
            // through its regenerated vertices. This lets L2ErrorEstimate treat both smoothing
            // options the same way.
            return Curve.CubicSplineInterpolation((arc_path as Entity)?.Vertices, false) as Curve;
        }
        public ICurve FilletArcSmoothPath(IList<Point3D> path_pts, double minSegLength, double rounding_radius, double nominal_radius, double tol)
        {
            // The rounding needs a plain point array. Per the class note, the rounding algorithm
            // throws for a NonLinearPath.
            var rounded = PathSmoothingUtility.PieceWiseRoundedPath(path_pts.ToArray(), 1, minSegLength, rounding_radius, nominal_radius);
            var crv = rounded as Entity;
            if (crv == null)
                return rounded;

            crv.Regen(tol);
            return rounded;
        }

        public void SetExtrusionPath(ICurve path, ExtrudePathParameters p, Vector3D up)
        {
            Aux.Regen(path as Entity);
            FullPath = path;
            Path = path;
            // An extrusion has no user points, so its start and end points are stored as the
            // original points.
            PathOriginalPts = new List<Point3D> { path.StartPoint.Clone() as Point3D, path.EndPoint.Clone() as Point3D };
            PathType = TunnelPathType.EXTRUDE;
            ExtrudeParameters = p;
            Up = up;
        }
        public void SetSweepDataPath(ICurve path, IList<Point3D> origPts, DataPathParameters p, Vector3D up)
        {
            // Each setter makes Path the same object as FullPath. ReApply later replaces Path with
            // a separate clone or a subcurve.
            Aux.Regen(path as Entity);
            FullPath = path;
            Path = path;
            PathOriginalPts = origPts;
            PathType = TunnelPathType.DATA;
            SweepDataParameters = p;
            Up = up;
        }
        public void SetSweepDrawPath(ICurve path, IList<Point3D> origPts, DrawPathParameters p, Vector3D up)
        {
            Aux.Regen(path as Entity);
            FullPath = path;
            Path = path;
            PathOriginalPts = origPts;
            PathType = TunnelPathType.PLANAR_DRAW;
            SweepDrawParameters = p;
            Up = up;
        }
        /// <summary>
        /// Given sub path parameters return list of sub paths
        /// Sub paths will be at step length interval for fillets
        /// </summary>
        /// <param name="len"></param>
        /// <param name="offset"></param>
        /// <param name="subpaths"></param>
        public void GetSubPaths(double len, double offset, double offset_end, out IList<SubPathParameters> subpaths)
        {
            // Callers always get a non-null list, which stays empty for unsupported path types.
            subpaths = new List<SubPathParameters>();

            // convert only supports these path types
            if (PathType != TunnelPathType.EXTRUDE
                && PathType != TunnelPathType.DATA
                && PathType != TunnelPathType.PLANAR_DRAW)
                return;

            var t_params = GetParamsOnPath(len, offset, offset_end).ToList();
            subpaths = new List<SubPathParameters>(t_params.Count);
            // Consecutive tuple pairs form the pieces, so n tuples give at most n-1 subpaths.
            // Pieces with no length or no parameter span (under 1e-9) are skipped.
            for (int i = 0, j = 1; j < t_params.Count; ++i, ++j)
            {
                // A piece whose SubCurve throws is dropped silently and the rest are still
                // produced.
                try
                {
                    // Every subpath keeps its own clone of the whole path alongside its piece, so
                    // consumers cannot alter Path through it.
                    ICurve path = (this.Path as Entity).Clone() as ICurve;

                    double t0 = t_params[i].Item1, t1 = t_params[j].Item1;
                    Path.SubCurve(t0, t1, out ICurve sub);

                    double l0 = t_params[i].Item2, l1 = t_params[j].Item2;

                    if (sub == null || Math.Abs(l0 - l1) < 1e-9 || Math.Abs(t0 - t1) < 1e-9)
                        continue;

                    subpaths.Add(new SubPathParameters(path, sub, l0, l1, t0, t1));
                }
                catch (Exception e)
                {
                }
            }
        }

        #region Overrides
        public override bool Clear()
        {
            bool isDirty = false;

            if (FullPath != null
                || Path != null
                || ExtrudeParameters != null
                || SweepDataParameters.IsEmpty == false)
            {
                // set local vars to defaults
                FullPath = null;
                Path = null;
                PathOriginalPts = new List<Point3D>();

                PathType = TunnelPathType.NONE;
                ExtrudeParameters = new ExtrudePathParameters();
                SweepDataParameters = new DataPathParameters(PathDataType.NONE, "", 0, 0, PathSmoothingType.NONE);
                SweepDrawParameters = new DrawPathParameters();

                isDirty = true;
            }

            return isDirty || base.Clear();
        }
        public override void copyProperties(PropertyData other)
        {
            // only copy from another path model
            if (!(other is PathGeometryModel))
                return;

            base.copyProperties(other);

            PathGeometryModel orig = other as PathGeometryModel;
            // Curves and points are deep-cloned so that the copy and the source never share
            // geometry.
            FullPath = (orig.FullPath as Entity)?.Clone() as ICurve;
            Path = (orig.Path as Entity)?.Clone() as ICurve;
            Aux.Regen(FullPath as Entity);
            Aux.Regen(Path as Entity);

            PathType = orig.PathType;
            ExtrudeParameters = new ExtrudePathParameters(orig.ExtrudeParameters);
            SweepDataParameters = new DataPathParameters(orig.SweepDataParameters);
            SweepDrawParameters = new DrawPathParameters(orig.SweepDrawParameters);
            Up = new Vector3D(orig.Up.X, orig.Up.Y, orig.Up.Z);
            PathOriginalPts = new List<Point3D>();
            foreach (var p in orig.PathOriginalPts)
                PathOriginalPts.Add(p.Clone() as Point3D);

            IsPartialPath = orig.IsPartialPath;
        }

        /// <summary>
        /// Deep Clone
        /// </summary>
        /// <returns></returns>
        public override object DeepClone(object parentModel)
        {
            if (!(parentModel is TunnelGeometryModel))
                return null;

            var mat = new PathGeometryModel(Name, parentModel as TunnelGeometryModel);
            mat.copyProperties(this);
            return mat;
        }

        /// <summary>
        /// Reapply partial paths endpoints (depths)
        /// </summary>
        /// <param name="args">not used</param>
        /// <param name="msgs"></param>
        /// <returns></returns>
        public override bool ReApply(object args, out string msgs)
        {
            msgs = "";

            if (FullPath == null
                || (PathType != TunnelPathType.DATA && PathType != TunnelPathType.PLANAR_DRAW && PathType != TunnelPathType.EXTRUDE))
                return false;

            var fPathLen = FullPath.Length();
            // Depths must satisfy 0 <= start < end <= full length. Otherwise the model is left as
            // it was and false is returned.
            if (TunnelStartDepth < 0
                || fPathLen < TunnelStartDepth
                || TunnelEndDepth <= TunnelStartDepth
                || TunnelEndDepth < 0
                || fPathLen < TunnelEndDepth)
                return false;

            try
            {
                // When the path is not partial, Path becomes its own clone of FullPath, so later
                // edits to Path do not touch FullPath.
                if (IsPartialPath)
                {
                    // convert from depth to length on path
                    // depth == length on path, since TunnelPath is lineX
                    FullPath.GetParamFromLength(TunnelStartDepth, out double tStart);
                    FullPath.GetParamFromLength(TunnelEndDepth, out double tEnd);

                    // ensure can take subcurve of path
                    // only time getsubcurve returns false is when start = end/position for Line and CircularArc primitives
                    _fullPath.SubCurve(tStart, tEnd, out ICurve path);
                    Path = path;
                }
                else
                {
                    Path = (FullPath as Entity)?.Clone() as ICurve;
                }

                return true;
            }
            catch (Exception ex)
            {
                //Do not rethrow errors since these could be caused when the user manually adjusts the tunnel shafts depth  
            }

            return false;
        }
        #endregion Overrides

        #region Private

        /// <summary>
        /// Add the t-param as a point inside the path at given length along curve
        /// and then creates a composite curve from the pieces
        /// </summary>
        /// <param name="t_params"></param>
        /// <returns></returns>
        private bool InfusePoints(List<double> t_params)
        {
            if (!(t_params?.Count > 0))
                return false;

            if (Path == null)
                return false;

            // A LinearPath is never split here. The method returns false and leaves Path
            // unchanged.
            if (Path is LinearPath)
                return false;

            var path = (Path as Entity).Clone() as ICurve;
            Aux.Regen(path as Entity);

            // set of vertices
            var path_verts = (path as Entity).Vertices;
            // A tolerance of 0.001 treats points that close to an existing vertex, or to an
            // earlier split point, as already present. This avoids near-zero-length pieces.
            HashSet<Point3D> set = new HashSet<Point3D>(new PointEqualityComparer(0.001));
            if (path_verts != null)
                set.AddRange(path_verts);
            foreach (var t in t_params)
            {
                var m = path.PointAt(t);
                if (!set.Contains(m))
                {
                    // add point
                    set.Add(m);
                    // Each split replaces path with a new CompositeCurve, so later t values are
                    // evaluated on the rebuilt curve and not on the original one.
                    if (path.SplitBy(m, out ICurve before, out ICurve after))
                    {
                        List<ICurve> crvs = new List<ICurve>();

                        if (before is CompositeCurve)
                            crvs.AddRange((before as CompositeCurve).GetIndividualCurves());
                        else
                            crvs.Add(before);

                        if (after is CompositeCurve)
                            crvs.AddRange((after as CompositeCurve).GetIndividualCurves());
                        else
                            crvs.Add(after);

                        path = new CompositeCurve(crvs);
                    }
                }
            }// end foreach s

            Path = path;
            return true;
        }

        public bool InfusePoints()
        {
            if (Path == null)
                return false;

            // unioin of set of t-params to use for infusion
            HashSet<double> t_params = new HashSet<double>();

            // iterate over each mat seq
            foreach (MaterialSequenceModel mat_seq in _Tunnel?.Materials?.MaterialSequences)
            {
                double len = mat_seq.SequenceLength;
                double startDepth = mat_seq.TruncateStartDepth;
                double endDepth = mat_seq.TruncateEndDepth;
                var t_lens = GetParamsOnPath(len, startDepth, endDepth).ToList();

                // process start and end in getsubpaths, doesnt matter what
                // ths whole point of this function is to create new t-params at non-uniform intervals
                // doesnt make sense to have dense t-params at start and end which neednt be the case
                for (int i = 1; i < t_lens.Count - 1; ++i)
                {
                    var p = t_lens[i];
                    t_params.Add(p.Item1);
                }
            }

            // general case
            return InfusePoints(t_params.ToList());
        }
        /// <summary>
        /// Given step length, return lengths along the path and their t-params
        /// </summary>
        /// <param name="tlen"></param>
        /// <returns></returns>
        private IList<double> GetLengthsOnPath(ICurve path, double tlen, double offset, out IList<double> ts)
        {
            double length = path.Length();

            // can calculate a better upper bound on size of lists param and t but most likely is fine
            List<double> lens = new List<double>(Convert.ToInt32((length / tlen)) + 1);
            ts = new List<double>(Convert.ToInt32((length / tlen)) + 1);

            // first element
            double p = tlen;
            // ensure offset is between 0 and total length
            if (0 < offset && offset < length)
            {
                path.GetParamFromLength(offset, out double row);
                lens.Add(offset);
                ts.Add(row);

                // 3rd element of list now since had to offset, could have been 2nd
                p += offset;
            }

            while (p < length)
            {
                // find t-param for this new length
                path.GetParamFromLength(p, out double row);
                lens.Add(p);
                ts.Add(row);

                // increment
                p += tlen;
            };

            return lens;
        }

        /// <summary>
        /// Given tunnel endpoints and segment length, get list of t_params and their corresponding
        /// lengths
        /// </summary>
        /// <param name="tlen"></param>
        /// <param name="startLength"></param>
        /// <param name="end_Length"></param>
        /// <returns></returns>
        private IList<Tuple<double, double>> GetParamsOnPath(double tlen, double startLength, double _end_Length = -1)
        {
            // if total length is less than start depth, we cannot create paths with positive length
            // because t_end < t_start
            // e.g. total length of tunnel is 25, but start depth is 40.
            double end_Length = _end_Length <= 0 ||
                _end_Length < startLength ||
                _end_Length > Path.Length() ?
                Path.Length() : _end_Length;
            // Each tuple holds (t-param, length along Path). Example: with tlen 10, start 5 and
            // end 32, the lengths are 5, 15, 25 and then the end, 32.
            List<Tuple<double, double>> len_ts = new List<Tuple<double, double>>(Convert.ToInt32(Math.Abs(end_Length - startLength) / tlen) + 1);
            // If either bound is outside 0..Path.Length(), the list comes back empty and callers
            // produce no subpaths.
            if (!IsValidLength(startLength) || !IsValidLength(end_Length))
                return len_ts;

            double p;
            for (p = startLength; p < end_Length; p += tlen)
            {
                // find t-param for this new length
                Path.GetParamFromLength(p, out double t);

                len_ts.Add(Tuple.Create(t, p));
            }

            // dont want empty end so change last point to reach the end
            if (p >= end_Length)
            {
                Path.GetParamFromLength(end_Length, out double t);
                len_ts.Add(Tuple.Create(t, end_Length));
            }

            return len_ts;
        }// end function

        /// <summary>
        /// Check Validation of given value
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private bool IsValidLength(double d)
        {
            var pathLength = Path.Length();
            return 0 <= d && d <= pathLength;
        }

        /// <summary>
        /// Check if all raw path data is present to create partial path
        /// </summary>
        /// <returns></returns>
        private bool CanUsePartialPath()
        {
            if ((PathType == TunnelPathType.DATA
                || PathType == TunnelPathType.PLANAR_DRAW
                || PathType == TunnelPathType.EXTRUDE)
                && SweepDataParameters != null
                && SweepDrawParameters != null
                && ExtrudeParameters != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the square root of the summed squared distances, which grows with the number of
        /// samples. It returns 0 for a null or empty point list, and that 0 would win the
        /// comparison in GetBestFitSmoothedPath.
        /// </summary>
        private double L2ErrorEstimate(Curve c, IList<Point3D> path_pts, int numPtsPerSegment)
        {
            double sum = 0;
            if (path_pts is null || !path_pts.Any())
                return sum;

            LinearPath path = new LinearPath(path_pts);
            // The sampling step is the input polyline length divided by the point count, so 5
            // points on a 100-long polyline give samples every 20 units.
            double step = (path.Length() / path_pts.Count());
            Point3D[] true_pts = c.GetPointsByLength(step)
                .ToArray();
            Point3D pp = null;
            for (int i = 0; i < true_pts.Length; ++i)
            {
                var p = true_pts[i];

                // Only sampled points that project onto the input polyline add to the sum; a point
                // that fails to project is left out rather than counted as an error.
                if (path.Project(p, out double t1))
                {
                    pp = path.PointAt(t1);
                    sum += Point3D.DistanceSquared(p, pp);
                }
            }
            return Math.Sqrt(sum);
        }

        #endregion Private
    }
}
