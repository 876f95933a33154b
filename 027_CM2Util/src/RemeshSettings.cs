/*
 * Holds the remeshing options for the CM2 remesher and derives most of them from two presets, Mode
 * and FeaturePreservation. Setting M or FP runs the matching Configure overload, which overwrites
 * the dependent flags, angle tolerance and relative resolution. Explicit field assignments must
 * therefore come after those setters to survive, as RestoreDefaults and Copy do. The MinH and MaxH
 * element sizes are guarded by their setters and can be derived from a point set's bounding-box
 * diagonal divided by RelativeResolution. Settings are written to and read back from a serial
 * hierarchical object in one fixed field order, and the two newest flags are read only from
 * documents at version 1.002 or later.
 */
using devDept.Geometry;

using LORRAVIA;

using EntityOperators;


namespace CM2Util
{
    public class RemeshSettings :
        PropertyChangedRaiser,
        ICM2Settings,
        System.ICloneable,
        ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Patch angle tolerances applied by Configure(FeaturePreservation): High uses the minimum,
        /// Medium the default and Low the high value.
        /// </summary>
        public const double DEFAULT_PATCH_ANGLE_TOL = 1;
        public const double HIGH_PATCH_ANGLE_TOL = 20;
        public const double MIN_PATCH_ANGLE_TOL = 0.01;

        /// <summary>
        /// Lower clamp enforced by the MinH setter; any smaller value, including zero or a negative
        /// one, becomes 0.01.
        /// </summary>
        public const double ABSOLUTE_MIN_LENGTH = 0.01;
        public const double DEFAULT_FIX_TOLERANCE = -0.0025;

        /// <summary>
        /// Divisors of the bounding-box diagonal in GetSize: the default gives an element size of
        /// one hundredth of the diagonal, the higher one a five-hundredth; Configure uses the
        /// higher one only for High preservation.
        /// </summary>
        public const double DEFAULT_RESOLUTION = 100;
        public const double HIGHER_RESOLUTION = 500;


        /// <summary>
        /// Remesh Macros
        /// Full === surface remesh with not constraint
        /// Partial === surface remesh with standard constraints
        /// Custom === custom remesh
        /// </summary>
        public enum Mode
        {
            [DescriptionWithFileLabel("Full", "Full")]
            Full,
            [DescriptionWithFileLabel("Partial", "Partial")]
            Partial,
            [DescriptionWithFileLabel("Custom", "Custom")]
            Custom
        }

        public enum Resolution
        {
            [DescriptionWithFileLabel("Auto", "Auto")]
            Auto,
            [DescriptionWithFileLabel("Custom", "Custom")]
            Custom
        }

        /// <summary>
        /// Remeshing preserves features.
        /// </summary>
        public enum FeaturePreservation
        {
            [DescriptionWithFileLabel("High", "High")]
            High,
            [DescriptionWithFileLabel("Medium", "Medium")]
            Medium,
            [DescriptionWithFileLabel("Low", "Low")]
            Low
        }

        #region FIELDS

        /// <summary>
        /// Backing fields for M and FP; fromSerialObject writes them directly, so reading a
        /// document does not rerun Configure over the values read after them.
        /// </summary>
        private Mode _m;
        private FeaturePreservation _fp;

        public bool Run;

        public bool AutoResolution;
        public Metric.LengthType LengthType;

        /// <summary>
        /// Backing fields for MinH and MaxH; fromSerialObject also writes these directly, so stored
        /// sizes skip the setter checks.
        /// </summary>
        private double _minh;
        private double _maxh;
        public bool FullRemesh;
        public bool RemeshDegenerate;
        public bool RemeshPathological;
        public int DepthOfNeighbour;

        public bool AutoFaceConstraints;
        public bool AutoEdgeConstraints;
        public bool AutoVertConstraints;

        public bool StrictEdgeConstraints;

        public bool Retry;

        #endregion FIELDS

        /// <summary>
        /// Copy does not transfer this handle; only Clone carries the same reference over.
        /// </summary>
        public CM2Interop.CM2RemeshCLI Remesher;

        /// <summary>
        /// A null source yields the defaults; otherwise every serialized option is taken from the
        /// source, but Remesher is left unset.
        /// </summary>
        public RemeshSettings(RemeshSettings s = null)
        {
            if (s == null)
            {
                RestoreDefaults();
                return;
            }

            Copy(s);
        }

        public RemeshSettings(Mode mode, FeaturePreservation fp)
        {
            RestoreDefaults();
            Configure(mode, fp);
        }

        /// <summary>
        /// Setting M to Full first makes FullRemesh true and AutoFaceConstraints false. Setting FP
        /// to Medium then enables AutoEdgeConstraints, because FullRemesh is true, and sets
        /// tolerance 1 and resolution 100. The lines below then override the RemeshPathological
        /// value that Configure set, so the defaults end with it false. AutoVertConstraints is not
        /// touched here.
        /// </summary>
        public virtual void RestoreDefaults()
        {
            M = Mode.Full;
            FP = FeaturePreservation.Medium;
            Run = true;
            AutoResolution = true;

            LengthType = Metric.LengthType.Min;
            // MinH must be set before MaxH, since the MaxH setter rejects any value below the
            // current MinH.
            MinH = ABSOLUTE_MIN_LENGTH;
            MaxH = double.MaxValue;

            RemeshDegenerate = false;
            RemeshPathological = false;
            DepthOfNeighbour = 1;
        }

        /// <summary>
        /// M and FP are assigned first because their setters rerun Configure. The field-by-field
        /// copies that follow then overwrite those derived values with the source's own, so
        /// customised flags are kept.
        /// </summary>
        public virtual void Copy(RemeshSettings s)
        {
            if (s == null) return;

            M = s.M;
            FP = s.FP;

            Run = s.Run;
            AutoResolution = s.AutoResolution;
            RelativeResolution = s.RelativeResolution;
            LengthType = s.LengthType;
            // MinH precedes MaxH so that the source's MaxH passes the MaxH setter's check against
            // the new MinH.
            MinH = s.MinH;
            MaxH = s.MaxH;
            DepthOfNeighbour = s.DepthOfNeighbour;

            Retry = s.Retry;

            FullRemesh = s.FullRemesh;
            RemeshDegenerate = s.RemeshDegenerate;
            RemeshPathological = s.RemeshPathological;

            AutoFaceConstraints = s.AutoFaceConstraints;
            AutoEdgeConstraints = s.AutoEdgeConstraints;
            AutoVertConstraints = s.AutoVertConstraints;

            StrictEdgeConstraints = s.StrictEdgeConstraints;
            PatchAngleTol = s.PatchAngleTol;
        }

        /// <summary>
        /// The copy shares the same Remesher instance rather than getting a new one.
        /// </summary>
        public object Clone() => new RemeshSettings(this) { Remesher = this.Remesher };

        #region SERIALIZABLE

        /// <summary>
        /// The write order is the stored format and must match fromSerialObject exactly; the two
        /// flags added in 1.002 are written last so that fromSerialObject can skip them for earlier
        /// versions.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.WriteEnum<Mode>(M);
            shObject.WriteEnum<FeaturePreservation>(FP);

            shObject.Write(Run);
            shObject.Write(AutoResolution);
            shObject.Write(RelativeResolution);
            shObject.WriteEnum<Metric.LengthType>(LengthType);
            shObject.Write(MinH);
            shObject.Write(MaxH);
            shObject.Write(FullRemesh);
            shObject.Write(RemeshDegenerate);

            shObject.Write(RemeshPathological);
            shObject.Write(DepthOfNeighbour);

            shObject.Write(AutoEdgeConstraints);
            shObject.Write(StrictEdgeConstraints);
            shObject.Write(PatchAngleTol);
            shObject.Write(Retry);

            shObject.Write(AutoFaceConstraints);
            shObject.Write(AutoVertConstraints);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Fields are read in the order they are written. Backing fields are assigned directly,
            // so Configure does not run, no change events are raised, and the MinH clamp and MaxH
            // check are not applied to stored sizes.
            _m = shObject.ReadEnum<Mode>();
            _fp = shObject.ReadEnum<FeaturePreservation>();

            Run = shObject.ReadBoolean();
            AutoResolution = shObject.ReadBoolean();
            RelativeResolution = shObject.ReadDouble();
            LengthType = shObject.ReadEnum<Metric.LengthType>();
            _minh = shObject.ReadDouble();
            _maxh = shObject.ReadDouble();
            FullRemesh = shObject.ReadBoolean();
            RemeshDegenerate = shObject.ReadBoolean();
            RemeshPathological = shObject.ReadBoolean();
            DepthOfNeighbour = shObject.ReadInt32();

            AutoEdgeConstraints = shObject.ReadBoolean();
            StrictEdgeConstraints = shObject.ReadBoolean();
            PatchAngleTol = shObject.ReadDouble();
            Retry = shObject.ReadBoolean();

            // CHANGELIST: Since 1.002
            double version = shDoc.getVersionMetadata(PersisterConstants.CM2_SETTINGS_VERSION_LABEL);
            // Only documents stamped 1.002 or later carry the two trailing flags; for older ones
            // AutoFaceConstraints and AutoVertConstraints keep whatever this instance already
            // held.
            if (PersisterConstants.CM2_SETTINGS_VERSION <= version)
            {
                AutoFaceConstraints = shObject.ReadBoolean();
                AutoVertConstraints = shObject.ReadBoolean();
            }
        }

        #endregion SERIALIZABLE

        /// <summary>
        /// Mode is applied before feature preservation because the Medium case copies FullRemesh
        /// into AutoEdgeConstraints.
        /// </summary>
        public void Configure(Mode mode, FeaturePreservation fp)
        {
            Configure(mode);
            Configure(fp);
        }

        /// <summary>
        /// Custom leaves FullRemesh as it was. In every case face constraints are on exactly when
        /// the remesh is not full: Partial, for example, gives FullRemesh false and
        /// AutoFaceConstraints true.
        /// </summary>
        public void Configure(Mode mode)
        {
            switch (mode)
            {
                case Mode.Full:
                    FullRemesh = true;
                    break;
                case Mode.Partial:
                    FullRemesh = false;
                    break;
                default:
                    break;
            }

            AutoFaceConstraints = !FullRemesh;
        }

        /// <summary>
        /// Each preset sets edge constraints, strictness, patch angle tolerance, relative
        /// resolution and retry together; High, for example, gives strict edge constraints,
        /// tolerance 0.01, resolution 500 and no retry.
        /// </summary>
        public void Configure(FeaturePreservation fp)
        {
            switch (fp)
            {
                case FeaturePreservation.High:
                    AutoEdgeConstraints = true;
                    StrictEdgeConstraints = true;
                    PatchAngleTol = MIN_PATCH_ANGLE_TOL;
                    RelativeResolution = HIGHER_RESOLUTION;
                    Retry = false;
                    break;
                case FeaturePreservation.Medium:
                    AutoEdgeConstraints = FullRemesh;
                    StrictEdgeConstraints = false;
                    PatchAngleTol = DEFAULT_PATCH_ANGLE_TOL;
                    RelativeResolution = DEFAULT_RESOLUTION;
                    Retry = true;
                    break;
                case FeaturePreservation.Low:
                    AutoEdgeConstraints = false;
                    StrictEdgeConstraints = false;
                    PatchAngleTol = HIGH_PATCH_ANGLE_TOL;
                    RelativeResolution = DEFAULT_RESOLUTION;
                    Retry = true;
                    break;
                default:
                    break;
            }

            // useful for intersections
            // but remesh may take eternity
            RemeshDegenerate = false;
            // These two run after the switch for every preset, including values outside the enum.
            RemeshPathological = true;
        }

        private enum Size { Min, Max }

        /// <summary>
        /// Assigning M reconfigures the mode flags but, unlike FP, raises no change notification.
        /// </summary>
        public Mode M
        {
            get => _m;
            set
            {
                _m = value;
                Configure(_m);
            }
        }

        /// <summary>
        /// Also raises notifications for the two properties that Configure recalculates, so
        /// listeners see the derived PatchAngleTol and RelativeResolution change too.
        /// </summary>
        public FeaturePreservation FP
        {
            get => _fp;
            set
            {
                _fp = value;
                Configure(_fp);
                RaisePropertyChanged("FP");
                RaisePropertyChanged("PatchAngleTol");
                RaisePropertyChanged("RelativeResolution");
            }
        }

        public double RelativeResolution { get; set; }

        public double MinH
        {
            get => _minh;
            // Values below 0.01 are clamped up, so 0.004 is stored as 0.01; MaxH is not adjusted.
            set => _minh = (value >= ABSOLUTE_MIN_LENGTH) ? value : ABSOLUTE_MIN_LENGTH;
        }

        public double MaxH
        {
            get => _maxh;
            // A value smaller than MinH is silently ignored and the previous MaxH stays; with MinH
            // 0.5, for example, assigning 0.3 leaves MaxH unchanged.
            set => _maxh = (value >= MinH) ? value : _maxh;
        }

        /// <summary>
        /// Set size according to the diagonal of the bounding box
        /// </summary>
        private bool set_size(System.Collections.Generic.IList<Point3D>
            pts, Size s)
        {
            // Returns false without changing anything for a null or empty list or when no bounding
            // box is produced; otherwise the box diagonal is passed to the size overload below.
            if (pts == null || pts.Count == 0) return false;

            Utility.BoundingBox(pts, out Point3D bboxmin, out Point3D bboxmax);

            if (bboxmin == null || bboxmax == null) return false;

            set_size(CustomVector.AbsDist(bboxmin, bboxmax), s);

            return true;
        }
        public bool SetMinH(System.Collections.Generic.IList<Point3D> pts)
        {
            return set_size(pts, Size.Min);
        }
        public bool SetMaxH(System.Collections.Generic.IList<Point3D> pts)
        {
            return set_size(pts, Size.Max);
        }
        /// <summary>
        /// MaxH follows from the possibly clamped MinH: a diagonal of 50 at resolution 100 gives
        /// MinH 0.5 and, with the default scalar, MaxH 0.707.
        /// </summary>
        public bool SetMinMaxH(System.Collections.Generic.IList<Point3D> pts, double scalar = 1.414)
        {
            if (!SetMinH(pts)) return false;
            MaxH = MinH * scalar;
            return true;
        }

        /// <summary>
        /// Set size according to the diagonal of the bounding box
        /// </summary>
        private void set_size(double diag, Size s)
        {
            // A diagonal of 200 with RelativeResolution 500 gives 0.4. The result then goes
            // through the MinH or MaxH setter, so it may be clamped or ignored.
            double size = GetSize(diag, RelativeResolution);
            switch (s)
            {
                case Size.Min:
                    MinH = size;
                    break;
                case Size.Max:
                    MaxH = size;
                    break;
                default:
                    break;
            }
        }
        public void SetMinH(double diag)
        {
            set_size(diag, Size.Min);
        }
        public void SetMaxH(double diag)
        {
            set_size(diag, Size.Max);
        }
        /// <summary>
        /// Same as the point-list overload but from a known diagonal. A diagonal of 0.5 at
        /// resolution 100 gives 0.005, which is clamped to MinH 0.01, so MaxH becomes 0.01414.
        /// </summary>
        public void SetMinMaxH(double diag, double scalar = 1.414)
        {
            SetMinH(diag);
            MaxH = MinH * scalar;
        }

        /// <summary>
        /// Returns NaN rather than failing when the points give no bounding box, so callers must
        /// check the result with double.IsNaN.
        /// </summary>
        public static double GetSize(
            System.Collections.Generic.IList<Point3D> pts, double resolution)
        {
            if (pts == null || pts.Count == 0) return double.NaN;

            Utility.BoundingBox(pts, out Point3D bboxmin, out Point3D bboxmax);

            if (bboxmin == null || bboxmax == null) return double.NaN;

            return GetSize(CustomVector.AbsDist(bboxmin, bboxmax), resolution);
        }
        /// <summary>
        /// The element size is the diagonal divided by the resolution; for example, 10 / 100 = 0.1.
        /// </summary>
        public static double GetSize(double diag, double resolution)
        {
            return diag / resolution;
        }

        public double PatchAngleTol { get; set; }
    }
}
