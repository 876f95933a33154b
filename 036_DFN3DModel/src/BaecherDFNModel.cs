/*
 * Builds a stochastic set of planar fractures inside the parent model's outer box and keeps them
 * as one aggregate mesh. ResampleDistributions fills parallel per-fracture lists, one entry per
 * fracture: centres drawn uniformly in the box, with the count set by P30 or P32, plus two
 * lengths, dip, dip direction and angle from the configured distributions, and Fisher-sampled dip
 * and dip direction. CreatePolygons turns index i of every list into one rectangle or fitted
 * shape, optionally clipped to the box, and GenerateGeometry concatenates the results into
 * _Geometry. SetExtents must run before resampling, and resampling before geometry generation.
 * toXML/fromXML and CloneData carry the same fields so that a saved or copied model can be
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Random;
using LORRAVIA;
using Tooler;
using System.Xml.Linq;

namespace DFN3DModel
{
    /// <summary>
    /// Stochastic DFN model whose sample lists are index-aligned, so the value at position i in
    /// each list describes the same fracture.
    /// </summary>
    public class BaecherDFNModel : StochasticDFNModel
    {
        /// <summary>
        /// Uniform sampler over the outer box corners. ResampleDistributions and Initialize rebuild
        /// it from _OuterBoxMin/_OuterBoxMax, so changed extents reach it only through those calls.
        /// </summary>
        private TriVariateUniformDistributionModel _XYZ_DM;

        #region Input Attributes

        /// <summary>
        /// Fractures per unit volume. It is an input when FractureFreqType is P30; under P32 it is
        /// overwritten with joint count / box volume after geometry is built.
        /// </summary>
        public double P30FractureDensity { get; set; } = 0.2;
        /// <summary>
        /// Fracture area per unit volume, with area taken as mean length1 × mean length2. It is an
        /// input under P32 and recomputed from the joint count under P30.
        /// </summary>
        public double P32FractureIntensity { get; set; } = 0.2;

        /// <summary>
        /// DIPDIPDIR makes CreatePolygons use _Dip_Samples/_DipDir_Samples; any other value makes
        /// it use the Fisher-sampled lists.
        /// </summary>
        public OrientationDistributionType OrientationDistType { get; set; } = OrientationDistributionType.DIPDIPDIR;

        /// <summary>
        /// Mean dip and dip direction in degrees. They are read only by ResampleFisherDipDipDir.
        /// </summary>
        public double MeanDip { get; set; } = 36.0;
        public double MeanDipDir { get; set; } = 135.0;
        /// <summary>
        /// Fisher concentration kappa, or, when UseStdDev is true, an angle in degrees that
        /// ResampleFisherDipDipDir converts into kappa.
        /// </summary>
        public double FisherK { get; set; } = 5.0;

        /// <summary>
        /// Set to the parent box centre by Initialize, then serialized and cloned. None of the
        /// sampling or geometry steps in this class read it.
        /// </summary>
        public Point3D InitialLocation { get; set; } = new Point3D(0.0, 0.0, 0.0);

        #endregion


        #region Result related Attributes

        /// <summary>
        /// One fracture centre per entry; its count sets how many values every other sample list
        /// draws.
        /// </summary>
        private IList<Point3D> _Location_Samples = new List<Point3D>();

        /// <summary>
        /// Fracture extent along the plane's local y axis, as used by CreatePolygons.
        /// </summary>
        private IList<double> _Length2_Samples = new List<double>();

        /// <summary>
        /// Fracture extent along the plane's local x axis.
        /// </summary>
        private IList<double> _Length1_Samples = new List<double>();

        /// <summary>
        /// Dip and dip-direction samples in degrees, used when OrientationDistType is DIPDIPDIR.
        /// </summary>
        private IList<double> _Dip_Samples = new List<double>();

        private IList<double> _DipDir_Samples = new List<double>();

        /// <summary>
        /// Fisher-sampled dip in degrees, filled in step with _Fisher_DipDir_Samples by
        /// ResampleFisherDipDipDir.
        /// </summary>
        private IList<double> _Fisher_Dip_Samples = new List<double>();

        private IList<double> _Fisher_DipDir_Samples = new List<double>();

        /// <summary>
        /// In-plane rotation angle passed to GetOrientationTransformation for either orientation
        /// mode.
        /// </summary>
        private IList<double> _Angle_Samples = new List<double>();

        /// <summary>
        /// Per-fracture meshes after shape fitting and clipping; ConstructAggregateGeometry merges
        /// them into a single entity.
        /// </summary>
        private IList<Mesh> _Polygons_As_Mesh = new List<Mesh>();

        #endregion


        #region Constructors

        /// <summary>
        /// Initialize builds default distributions from the parent box and samples them;
        /// GenerateGeometry then turns those samples into meshes.
        /// </summary>
        public BaecherDFNModel(DFNSetModel parent, string name) : base(parent, name, "BaecherModel")
        {
            if (!IsPreConditionOK())
                return;

            Initialize();
            GenerateGeometry();
        }

        /// <summary>
        /// Copy constructor: base copies the shared data and CloneData deep-copies the Baecher
        /// fields. No geometry is generated here.
        /// </summary>
        public BaecherDFNModel(DFNSetModel parent, BaecherDFNModel d) : base(parent, d)
        {
            CloneData(d);
        }

        /// <summary>
        /// Same copy as the two-argument constructor, then replaces the copied ID with the given
        /// one.
        /// </summary>
        public BaecherDFNModel(DFNSetModel parent, BaecherDFNModel d, string id) : this(parent, d)
        {
            this.ID = id;
        }
        #endregion

        #region Properties

        public override StochasticDFNType StochasticType
        {
            get { return DFN3DModel.StochasticDFNType.BAECHER; }
        }
        /// <summary>
        /// QUAD keeps the triangulated rectangle; any other value goes through FitShapeAsMesh using
        /// the same plane and lengths.
        /// </summary>
        public ShapeType Shape { get; set; }
        public DistributionModels Dimension1_DM { get; private set; }
        public DistributionModels Dimension2_DM { get; private set; }
        /// <summary>
        /// Chooses whether P30 or P32 drives the fracture count. With neither value,
        /// ResampleDistributions leaves the previous locations in place.
        /// </summary>
        public FractureFrequencyType FractureFreqType { get; set; }

        /// <summary>
        /// When true, FisherK is read as an angular standard deviation in degrees instead of kappa.
        /// </summary>
        public bool UseStdDev { get; set; }
        public DistributionModels Dip_DM { get; private set; }
        public DistributionModels DipDir_DM { get; private set; }
        public DistributionModels Angle_DM { get; private set; }

        public bool IsInitialLocationStochastic { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// Recolours the existing entities only; no samples or meshes are rebuilt.
        /// </summary>
        public override void UpdateProperties()
        {
            foreach (Entity e in _Geometry)
            {
                e.Color = _PropertyColor;
            }
        }

        /// <summary>
        /// Rebuilds meshes from the current samples without redrawing them, so distribution edits
        /// show only after RefreshGeometry. Clearing BoxMin/BoxMax makes UpdateBoxCorners recompute
        /// them.
        /// </summary>
        public override void UpdateGeometry()
        {
            base._Geometry.Clear();
            this.BoxMin = null;
            this.BoxMax = null;

            SetExtents();

            GenerateGeometry();
        }

        /// <summary>
        /// Like UpdateGeometry but redraws every sample first. SetExtents must come before
        /// ResampleDistributions because that method reads _OuterBox and the outer corners.
        /// </summary>
        public override void RefreshGeometry()
        {
            base._Geometry.Clear();
            this.BoxMin = null;
            this.BoxMax = null;

            SetExtents();

            ResampleDistributions();
            GenerateGeometry();
        }

        /// <summary>
        /// Method assumes one-sided truncation
        /// </summary>
        public override void TruncateGeometry()
        {
            // Works on the existing meshes instead of resampling; extents are refreshed first so
            // truncation uses the current outer box.
            SetExtents();

            if (_Polygons_As_Mesh == null)
                return;

            if (!_Polygons_As_Mesh.Any())
                return;

            // Passes a read-only copy of the current list and replaces the field with the returned
            // list.
            _Polygons_As_Mesh = TruncatePolygonsToOuter(_Polygons_As_Mesh.ToList().AsReadOnly());

            // Only a non-empty result replaces _Geometry, the box corners and the joint count.
            if (_Polygons_As_Mesh.Any())
            {
                _Geometry.Clear();
                ConstructAggregateGeometry();

                this.UpdateBoxCorners();

                if (this._ParentModel.BoxMin == null || this._ParentModel.BoxMax == null)
                    this._ParentModel.UpdateBoxCorners();

                _NumberOfJoints = _Polygons_As_Mesh.Count;

                // The measure that did not drive sampling is recomputed from the surviving count.
                // Example: 50 joints, means 2 and 3, volume 1000 gives P32 = 50·2·3/1000 = 0.3.
                if (FractureFreqType == FractureFrequencyType.P30_FractureDensity)
                {
                    Size3D box_size = this._OuterBox.BoxSize;
                    double box_volume = box_size.X * box_size.Y * box_size.Z;

                    this.P32FractureIntensity = _NumberOfJoints * Dimension1_DM.Distribution.Mean * Dimension2_DM.Distribution.Mean / (box_volume);
                }

                else if (FractureFreqType == FractureFrequencyType.P32_FractureIntensity)
                {
                    Size3D box_size = this._OuterBox.BoxSize;
                    double box_volume = box_size.X * box_size.Y * box_size.Z;

                    // Example: 50 joints in a volume of 1000 gives P30 = 0.05.
                    this.P30FractureDensity = _NumberOfJoints / (box_volume);
                }
            }
        }

        public void ResampleDistributions()
        {
            // Recreated so that location draws match the current outer extents.
            _XYZ_DM = new TriVariateUniformDistributionModel(_OuterBoxMin, _OuterBoxMax);

            if (FractureFreqType == FractureFrequencyType.P30_FractureDensity)
            {
                Size3D box_size = this._OuterBox.BoxSize;

                double volume = box_size.X * box_size.Y * box_size.Z;

                // Count = ceil(volume × P30); a 10×10×10 box at 0.2 gives 200. Any positive
                // product rounds up to at least one fracture.
                int number_of_samples = Convert.ToInt32(Math.Ceiling(volume * P30FractureDensity));

                _Location_Samples = _XYZ_DM.GetSamples(number_of_samples);
            }

            else if (FractureFreqType == FractureFrequencyType.P32_FractureIntensity)
            {
                Size3D box_size = this._OuterBox.BoxSize;

                double volume = box_size.X * box_size.Y * box_size.Z;

                // Count = ceil(volume × P32 / mean area). Volume 1000, P32 0.2 and means 2 and 4
                // give ceil(200/8) = 25.
                int number_of_samples = Convert.ToInt32(Math.Ceiling(volume * P32FractureIntensity / (Dimension1_DM.Distribution.Mean * Dimension2_DM.Distribution.Mean)));

                _Location_Samples = _XYZ_DM.GetSamples(number_of_samples);
            }

            // Every attribute list is drawn with the location count so that indices line up.
            // Locations must therefore be sampled first.
            ResampleLength2();
            ResampleLength1();
            ResampleDip();
            ResampleDipDirection();
            ResampleAngle();
            ResampleFisherDipDipDir();
        }

        /// <summary>
        /// The single-list resamples size themselves to the current locations; CreatePolygons uses
        /// the shortest list if counts ever differ.
        /// </summary>
        public void ResampleLength2()
        {
            _Length2_Samples = Dimension2_DM.Distribution.GetTruncatedSamples(_Location_Samples.Count());
        }

        public void ResampleLength1()
        {
            _Length1_Samples = Dimension1_DM.Distribution.GetTruncatedSamples(_Location_Samples.Count());
        }

        public void ResampleDip()
        {
            _Dip_Samples = Dip_DM.Distribution.GetTruncatedSamples(_Location_Samples.Count());
        }

        public void ResampleDipDirection()
        {
            _DipDir_Samples = DipDir_DM.Distribution.GetTruncatedSamples(_Location_Samples.Count());
        }

        public void ResampleAngle()
        {
            _Angle_Samples = Angle_DM.Distribution.GetTruncatedSamples(_Location_Samples.Count());
        }

        /// <summary>
        /// Draws one Fisher-distributed orientation per location around the mean plane. It samples
        /// the angular deviation by inverting the Fisher CDF, picks a uniform azimuth, rotates that
        /// vector onto the mean pole, and converts it back to dip and dip direction in degrees.
        /// </summary>
        public void ResampleFisherDipDipDir()
        {
            _Fisher_Dip_Samples = new List<double>(_Location_Samples.Count());
            _Fisher_DipDir_Samples = new List<double>(_Location_Samples.Count());

            SystemRandomSource rng = SystemRandomSource.Default;
            double TWO_PI = 2.0 * Math.PI;
            for (int k = 0; k < _Location_Samples.Count(); k++)
            {
                //The Fisher 'k' and 'StdDev' are 'inversely' related.
                //A 'small' to 'moderate' value for 'k' (10 to 25) corresponds to 'approximately' a 3 to 6 degrees standard deviation.
                double kappa = UseStdDev == true ? Math.Log(0.3173) / (Math.Cos(Utility.DegToRad(FisherK)) - 1) : FisherK;

                // Generate a random cosine in the range[-1,1].
                //   Note that we're actually calculating 1 + cos t, which is prone to catestrophic
                //   cancellation. See numerical recipes in C, second edition chapter 5.1 for some info.
                //   This will also lead to situations where calculating log p may be -Inf, but the book
                //   says that that's OK.
                double cosT = double.MinValue;
                // Starting at double.MinValue forces at least one draw. Since ln(denom) ≤ 0, cosT
                // never exceeds 1, and draws below −1 are redrawn. Example: kappa 5 and denom 0.5
                // give cosT = 1 − 0.693/5 ≈ 0.861, about 30.6° from the mean.
                while (cosT < -1.0 || cosT > 1.0) // Avoid numerical errors!
                {
                    // NextDouble lies in [0,1), so denom lies in (0,1]; the guard still skips a
                    // zero denominator before taking the log.
                    double unif = rng.NextDouble();
                    double denom = 1.0 - unif;
                    if (denom > 0.0)
                        cosT = Math.Log(denom) / kappa + 1.0;
                }

                // Generate a random uniformly distributed angle in the range [0, 2 PI].
                double randAngle = rng.NextDouble();

                // The point on the spherical cap makes an approximately equal angle with
                // all datum directions.  The angle is 2 * asin(alpha), and alpha has an
                // approximate Gaussian distribution (since exp(kappa cos) is approximately
                // Gaussian for large kappa) with
                //    std dev = 1 / sqrt(kappa)

                double t = Math.Acos(cosT);
                // Uniform azimuth of the sampled vector around the mean pole.
                double p = randAngle * TWO_PI;

                //3D Rotation Matrix to ORIENT the point on the spherical cap point to the mean dip direction...
                //dd and d are the dip azimuth and dip to convert to spherical. First angle is ccw from vertical. Second angle is from 0 degrees (x-axis) in the ccw direction towards the vertical.
                double phi = Utility.DegToRad(MeanDipDir + 180);
                double theta = Utility.DegToRad(90 - MeanDip);

                //Special Case when dip direction = 360 and not zero...
                if (phi > TWO_PI)
                    phi -= TWO_PI;

                //Do the ROTATION ON THE CAP Matrix and placed in a Vector
                double[,] m = { {Math.Cos(phi + Math.PI/2.0), Math.Sin(theta) * Math.Cos(phi + Math.PI), Math.Cos(theta) * Math.Cos(phi)},
                                {Math.Sin(phi + Math.PI/2.0), Math.Sin(theta) * Math.Sin(phi + Math.PI), Math.Cos(theta) * Math.Sin(phi)},
                                {0,  Math.Cos(theta),  Math.Sin(theta)} 
                              };

                //x = sin t cos p, y = sin t sin p and z = cos t
                double[] x = new double[3] { Math.Cos(p) * Math.Sin(t), Math.Sin(p) * Math.Sin(t), Math.Cos(t) };

                // Sampled pole in world coordinates; its z component gives the plunge.
                double[] x_rotated = devDept.Geometry.Matrix.Multiply(m, x);
                // Asin yields a plunge in [−π/2, π/2].
                double dip_rotated = Math.Asin(x_rotated[2]);
                double dip_dir_rotated = 0.0;

                // A vertical pole has no defined azimuth, so dip direction stays 0 in that case.
                if (dip_rotated != Math.PI / 2.0)
                {
                    // Atan2 returns a value in (−π, π]; adding π turns the pole azimuth into the
                    // opposite direction for every value below π.
                    dip_dir_rotated = Math.Atan2(x_rotated[1], x_rotated[0]);

                    if (dip_dir_rotated < Math.PI)
                    {
                        dip_dir_rotated += (Math.PI);
                    }
                }

                // An upward pole is flipped to the lower hemisphere by negating the plunge and
                // turning the azimuth by π.
                if (dip_rotated < 0)
                {
                    dip_rotated = -1.0 * dip_rotated;
                    dip_dir_rotated += Math.PI;
                }

                // After the earlier shifts the azimuth can exceed 2π, up to about 3π, so one
                // subtraction brings it back into range.
                if (dip_dir_rotated > TWO_PI)
                {
                    dip_dir_rotated -= TWO_PI;
                }

                _Fisher_DipDir_Samples.Add(Utility.RadToDeg(dip_dir_rotated));
                // Dip is 90° minus the pole plunge; a 54° plunge gives a 36° dip.
                _Fisher_Dip_Samples.Add(90.0 - Utility.RadToDeg(dip_rotated));
            }
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Each key below matches the name toXML writes, and the current value is the default
            // when a key is missing.
            base.fromXML(xData, xDoc);

            this.Shape = xData.Item("Shape", this.Shape);
            this.Dimension1_DM = this.fromXML_DistributionModel(xData, xDoc, "Dimension1_DM");
            this.Dimension2_DM = this.fromXML_DistributionModel(xData, xDoc, "Dimension2_DM");
            this.FractureFreqType = xData.Item("FractureFreqType", this.FractureFreqType);
            this.P30FractureDensity = xData.Item("P30FractureDensity", this.P30FractureDensity);
            this.P32FractureIntensity = xData.Item("P32FractureIntensity", this.P32FractureIntensity);
            this.OrientationDistType = xData.Item("OrientationDistType", this.OrientationDistType);
            this.MeanDip = xData.Item("MeanDip", this.MeanDip);
            this.MeanDipDir = xData.Item("MeanDipDir", this.MeanDipDir);
            this.FisherK = xData.Item("FisherK", this.FisherK);
            // The key name differs from the property name; both methods must be changed together.
            this.UseStdDev = xData.Item("FisherKStdDev", this.UseStdDev);
            this.Dip_DM = this.fromXML_DistributionModel(xData, xDoc, "Dip_DM");
            this.DipDir_DM = this.fromXML_DistributionModel(xData, xDoc, "DipDir_DM");
            this.Angle_DM = this.fromXML_DistributionModel(xData, xDoc, "Angle_DM");

            this.IsInitialLocationStochastic = xData.Item("IsInitialLocationStochastic", this.IsInitialLocationStochastic);

            double x = xData.Item("InitialLocation_X", this.InitialLocation.X);
            double y = xData.Item("InitialLocation_Y", this.InitialLocation.Y);
            double z = xData.Item("InitialLocation_Z", this.InitialLocation.Z);

            this.InitialLocation = new Point3D(x, y, z);

            // A missing element leaves the current sampler in place.
            XObjectElement xOLocations = xData.ObjectElement("_XYZ_DM");

            if (xOLocations != null)
            {
                // The placeholder corners are overwritten by the sampler's own fromXML.
                _XYZ_DM = new TriVariateUniformDistributionModel(new Point3D(), new Point3D());
                _XYZ_DM.fromXML(xOLocations, xDoc);
            }

            // Locations are stored as a count plus keys X0, Y0, Z0, X1 and so on; a missing
            // coordinate reads as 0.0.
            int no_of_locations = xData.Item("_Location_Samples", 0);

            _Location_Samples = new List<Point3D>(no_of_locations);

            for (int j = 0; j < no_of_locations; j++)
            {
                double xlj = xData.Item("X" + j.ToString(), 0.0);
                double ylj = xData.Item("Y" + j.ToString(), 0.0);
                double zlj = xData.Item("Z" + j.ToString(), 0.0);

                _Location_Samples.Add(new Point3D(xlj, ylj, zlj));
            }

            _Length2_Samples = this.fromXML_ListDouble(xData, "_Length2_Samples");
            _Length1_Samples = this.fromXML_ListDouble(xData, "_Length1_Samples");
            _Dip_Samples = this.fromXML_ListDouble(xData, "_Dip_Samples");
            _DipDir_Samples = this.fromXML_ListDouble(xData, "_DipDir_Samples");
            _Fisher_Dip_Samples = this.fromXML_ListDouble(xData, "_Fisher_Dip_Samples");
            _Fisher_DipDir_Samples = this.fromXML_ListDouble(xData, "_Fisher_DipDir_Samples");
            _Angle_Samples = this.fromXML_ListDouble(xData, "_Angle_Samples");

            // Restores the per-fracture meshes; _Geometry itself is not rebuilt in this method.
            _Polygons_As_Mesh = this.fromXML_ListEntity<Mesh>(xData, xDoc, "_Polygons_As_Mesh");
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Writes keys in the same naming scheme fromXML reads; the two must stay in step.
            base.toXML(xData, xDoc);

            xData.Item("Shape", this.Shape);
            this.toXML_DistributionModel(xData, xDoc, this.Dimension1_DM, "Dimension1_DM");
            this.toXML_DistributionModel(xData, xDoc, this.Dimension2_DM, "Dimension2_DM");
            xData.Item("FractureFreqType", this.FractureFreqType);
            xData.Item("P30FractureDensity", this.P30FractureDensity);
            xData.Item("P32FractureIntensity", this.P32FractureIntensity);
            xData.Item("OrientationDistType", this.OrientationDistType);
            xData.Item("MeanDip", this.MeanDip);
            xData.Item("MeanDipDir", this.MeanDipDir);
            xData.Item("FisherK", this.FisherK);
            xData.Item("FisherKStdDev", this.UseStdDev);
            this.toXML_DistributionModel(xData, xDoc, this.Dip_DM, "Dip_DM");
            this.toXML_DistributionModel(xData, xDoc, this.DipDir_DM, "DipDir_DM");
            this.toXML_DistributionModel(xData, xDoc, this.Angle_DM, "Angle_DM");

            xData.Item("IsInitialLocationStochastic", this.IsInitialLocationStochastic);

            xData.Item("InitialLocation_X", this.InitialLocation.X);
            xData.Item("InitialLocation_Y", this.InitialLocation.Y);
            xData.Item("InitialLocation_Z", this.InitialLocation.Z);

            // The sampler is written only when set, which fromXML treats as keeping its own.
            if (_XYZ_DM != null)
            {
                XObjectElement xOLocations = new XObjectElement("_XYZ_DM", typeof(TriVariateUniformDistributionModel));

                xData.Add(_XYZ_DM.toXML(xOLocations, xDoc));
            }

            // The count is written first so fromXML knows how many indexed X/Y/Z keys to read.
            xData.Item("_Location_Samples", _Location_Samples.Count);

            for (int j = 0; j < _Location_Samples.Count(); j++)
            {
                xData.Item("X" + j.ToString(), _Location_Samples[j].X);
                xData.Item("Y" + j.ToString(), _Location_Samples[j].Y);
                xData.Item("Z" + j.ToString(), _Location_Samples[j].Z);
            }

            this.toXML_ListDouble(xData, _Length2_Samples, "_Length2_Samples");
            this.toXML_ListDouble(xData, _Length1_Samples, "_Length1_Samples");
            this.toXML_ListDouble(xData, _Dip_Samples, "_Dip_Samples");
            this.toXML_ListDouble(xData, _DipDir_Samples, "_DipDir_Samples");
            this.toXML_ListDouble(xData, _Fisher_Dip_Samples, "_Fisher_Dip_Samples");
            this.toXML_ListDouble(xData, _Fisher_DipDir_Samples, "_Fisher_DipDir_Samples");
            this.toXML_ListDouble(xData, _Angle_Samples, "_Angle_Samples");
            this.toXML_ListEntity<Mesh>(xData, xDoc, _Polygons_As_Mesh, "_Polygons_As_Mesh");

            return xData;
        }

        public override object Clone(DFNSetModel parent_model)
        {
            // The name constructor builds defaults and fresh samples from parent_model's box;
            // CloneData then overwrites them with copies from this model.
            BaecherDFNModel input = new BaecherDFNModel(parent_model, this.Name);
            input.CloneData(this);
            return input;
        }

        protected override void CloneData(ToolData other)
        {
            // Other types are ignored without touching this instance.
            if (!(other is BaecherDFNModel))
                return;

            base.CloneData(other);

            // Distributions, points and meshes get new instances so later edits to either model do
            // not affect the other.
            BaecherDFNModel __other = (other as BaecherDFNModel);

            this.Shape = __other.Shape;
            this.Dimension1_DM = new DistributionModels(__other.Dimension1_DM);
            this.Dimension2_DM = new DistributionModels(__other.Dimension2_DM);
            this.FractureFreqType = __other.FractureFreqType;
            this.P30FractureDensity = __other.P30FractureDensity;
            this.P32FractureIntensity = __other.P32FractureIntensity;
            this.OrientationDistType = __other.OrientationDistType;
            this.MeanDip = __other.MeanDip;
            this.MeanDipDir = __other.MeanDipDir;
            this.FisherK = __other.FisherK;
            this.UseStdDev = __other.UseStdDev;
            this.Dip_DM = new DistributionModels(__other.Dip_DM);
            this.DipDir_DM = new DistributionModels(__other.DipDir_DM);
            this.Angle_DM = new DistributionModels(__other.Angle_DM);

            this.IsInitialLocationStochastic = __other.IsInitialLocationStochastic;

            this.InitialLocation = new Point3D(__other.InitialLocation.X, __other.InitialLocation.Y, __other.InitialLocation.Z);

            // A source without _XYZ_DM leaves this instance without one as well.
            this._XYZ_DM = __other._XYZ_DM == null ? null : new TriVariateUniformDistributionModel(__other._XYZ_DM);

            // The sample lists are cleared and refilled in place rather than reassigned.
            _Location_Samples.Clear();

            foreach(var ls in __other._Location_Samples)
            {
                this._Location_Samples.Add(new Point3D(ls.X, ls.Y, ls.Z));
            }

            _Length2_Samples.Clear();

            foreach(var ls in __other._Length2_Samples)
            {
                this._Length2_Samples.Add(ls);
            }


            _Length1_Samples.Clear();

            foreach (var ls in __other._Length1_Samples)
            {
                this._Length1_Samples.Add(ls);
            }

            _Dip_Samples.Clear();

            foreach (var ls in __other._Dip_Samples)
            {
                this._Dip_Samples.Add(ls);
            }

            _DipDir_Samples.Clear();

            foreach (var ls in __other._DipDir_Samples)
            {
                this._DipDir_Samples.Add(ls);
            }

            _Fisher_Dip_Samples.Clear();

            foreach (var ls in __other._Fisher_Dip_Samples)
            {
                this._Fisher_Dip_Samples.Add(ls);
            }

            _Fisher_DipDir_Samples.Clear();

            foreach (var ls in __other._Fisher_DipDir_Samples)
            {
                this._Fisher_DipDir_Samples.Add(ls);
            }

            _Angle_Samples.Clear();

            foreach (var ls in __other._Angle_Samples)
            {
                this._Angle_Samples.Add(ls);
            }

            // A new list is assigned here, and each mesh is cloned individually.
            _Polygons_As_Mesh = new List<Mesh>();

            foreach (var m in __other._Polygons_As_Mesh)
            {
                _Polygons_As_Mesh.Add(m.Clone() as Mesh);
            }
        }

        private void Initialize()
        {
            // Defaults are derived from the parent box. The Size3D-to-Point2D cast keeps the X and
            // Y extents used for the two lengths.
            Point3D box_min = _ParentModel.BoxMin;
            Point3D box_max = _ParentModel.BoxMax;
            Point2D size = (Point2D)(new Size3D(box_min, box_max));

            double mean, dev;
            double min, max;


            // Length defaults: mean is a fifth of the extent, deviation is half the mean, bounds
            // are ±3 deviations with a floor of 0.1. A 100-wide box gives mean 20, deviation 10,
            // range 0.1 to 50.
            mean = size.X / 5.0;

            //Dimension
            dev = 0.5 * mean;
            min = Math.Max(0.1, mean - 3 * dev);
            max = mean + 3 * dev;

            //set initial box
            InitialLocation = (box_min + box_max) / 2;

            // Must precede the sampler construction, which reads _OuterBoxMin/_OuterBoxMax.
            SetExtents();

            _XYZ_DM = new TriVariateUniformDistributionModel(_OuterBoxMin, _OuterBoxMax);

            Dimension1_DM = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters() { Mean = mean, StdDev = dev, Min = min, Max = max });

            mean = size.Y / 5.0;

            //Dimension
            dev = 0.5 * mean;
            min = Math.Max(0.1, mean - 3 * dev);
            max = mean + 3 * dev;

            Dimension2_DM = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters() { Mean = mean, StdDev = dev, Min = min, Max = max });


            //Orientation
            mean = 36;
            // Dip default: mean 36, deviation 10.8, range 3.6 to 68.4.
            dev = 0.3 * mean;

            min = Math.Max(0.1, mean - 3 * dev);
            max = mean + 3 * dev;

            Dip_DM = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters() { Mean = mean, StdDev = dev, Min = min, Max = max });

            // Dip-direction default: mean 135, deviation 40.5, range 13.5 to 256.5.
            mean = 135;
            dev = 0.3 * mean;

            min = Math.Max(0.1, mean - 3 * dev);
            max = mean + 3 * dev;

            DipDir_DM = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters() { Mean = mean, StdDev = dev, Min = min, Max = max });

            // Angle default: mean 5, deviation 1, range 2 to 8.
            mean = 5;
            dev = 1;

            min = Math.Max(0.1, mean - 3 * dev);
            max = mean + 3 * dev;

            Angle_DM = new DistributionModels(UnivariateDistributionType.NORMAL, new UnivariateParameters() { Mean = mean, StdDev = dev, Min = min, Max = max });

            // Sampling here supplies the data that the constructor's GenerateGeometry call needs.
            ResampleDistributions();
        }

        private void GenerateGeometry()
        {
            // If no polygon is produced, _Geometry, the joint count and both intensities keep
            // their previous values.
            _Polygons_As_Mesh = CreatePolygons();

            if (_Polygons_As_Mesh.Any())
            {
                ConstructAggregateGeometry();

                this.UpdateBoxCorners();

                // Parent corners are computed only when not already set.
                if (this._ParentModel.BoxMin == null || this._ParentModel.BoxMax == null)
                    this._ParentModel.UpdateBoxCorners();

                _NumberOfJoints = _Polygons_As_Mesh.Count;

                // Same derivation as in TruncateGeometry: the non-driving measure is recomputed
                // from the produced count.
                if (FractureFreqType == FractureFrequencyType.P30_FractureDensity)
                {
                    Size3D box_size = this._OuterBox.BoxSize;
                    double box_volume = box_size.X * box_size.Y * box_size.Z;

                    this.P32FractureIntensity = _NumberOfJoints * Dimension1_DM.Distribution.Mean * Dimension2_DM.Distribution.Mean / (box_volume);
                }

                else if (FractureFreqType == FractureFrequencyType.P32_FractureIntensity)
                {
                    Size3D box_size = this._OuterBox.BoxSize;
                    double box_volume = box_size.X * box_size.Y * box_size.Z;

                    this.P30FractureDensity = _NumberOfJoints / (box_volume);
                }
            }
        }

        private void ConstructAggregateGeometry()
        {
            if (!_Polygons_As_Mesh.Any())
                return;

            // All fractures are merged into one mesh, so _Geometry gains a single entity on the
            // layer named after the model.
            Mesh m = Aux.ConcatMeshes(_Polygons_As_Mesh);

            m.LayerName = Name;
            m.ColorMethod = colorMethodType.byLayer;
            m.Color = _PropertyColor;

            _Geometry.Add(m);
        }

        private IList<Mesh> CreatePolygons()
        {
            // The shortest list bounds the loop, so mismatched list lengths cannot index past the
            // end of the listed lists.
            double min = (new List<double>() {
                _Length1_Samples.Count(),
                _Length2_Samples.Count(),
                _Location_Samples.Count(),
                _Dip_Samples.Count(),
                _DipDir_Samples.Count(),
                _Angle_Samples.Count()
            }).Min();

            List<Mesh> polygons_as_meshes = new List<Mesh>();

            for (int i = 0; i < min; i++)
            {
                // Builds the rotation from the sampled orientation; rotating the unit z vector by
                // it gives the fracture plane's normal.
                Transformation gvt = OrientationDistType == OrientationDistributionType.DIPDIPDIR ? GetOrientationTransformation(_Dip_Samples[i], _DipDir_Samples[i], _Angle_Samples[i], Point3D.Origin) : GetOrientationTransformation(_Fisher_Dip_Samples[i], _Fisher_DipDir_Samples[i], _Angle_Samples[i], Point3D.Origin);
                Vector3D vector = new Vector3D(0, 0, 1);
                vector.TransformBy(gvt);
                Plane plane = new Plane(_Location_Samples[i], vector);

                double length1 = _Length1_Samples[i];
                double length2 = _Length2_Samples[i];

                // Rectangle centred on the sampled location, with length1 along local x and
                // length2 along local y, closed by repeating the first corner.
                double start_x = -length1 / 2;
                double start_y = -length2 / 2;

                List<Point2D> Pts2D = new List<Point2D>()
                {
                    new Point2D(start_x, start_y),
                    new Point2D(start_x + length1, start_y),
                    new Point2D(start_x + length1, start_y + length2),
                    new Point2D(start_x, start_y + length2),
                    new Point2D(start_x, start_y)
                };

                ICurve cp = new LinearPath(plane, Pts2D.ToArray());

                // The 3D corners of the path, used for triangulation and for the box test.
                List<Point3D> polygon_corners = (cp as Entity).Vertices.ToList();

                Mesh polygon_as_mesh = TriangulatePolygon(polygon_corners);

                if (polygon_as_mesh != null)
                {
                    // Without clipping, every valid mesh is kept whole.
                    if (!_ParentModel.ClipDFNsToBoundingBox)
                    {
                        polygon_as_mesh = Shape == ShapeType.QUAD ? polygon_as_mesh : FitShapeAsMesh(Shape, cp, plane, length1, length2);

                        if (polygon_as_mesh.IsValid())
                            polygons_as_meshes.Add(polygon_as_mesh);
                    }
                    else
                    {

                        //quick check if corners are outside box
                        var is_inside_outside = ArePointsInsideOutside(this._OuterBoxMin, this._OuterBoxMax, polygon_corners);

                        // The pair from ArePointsInsideOutside decides the case: Item2 true drops
                        // the fracture, Item1 true keeps it unclipped, and any other case is
                        // clipped to the box.
                        if (!is_inside_outside.Item2)
                        {
                            polygon_as_mesh = Shape == ShapeType.QUAD ? polygon_as_mesh : FitShapeAsMesh(Shape, cp, plane, length1, length2);

                            if (polygon_as_mesh.IsValid())
                            {
                                if (is_inside_outside.Item1)
                                {
                                    polygons_as_meshes.Add(polygon_as_mesh);
                                }
                                else
                                {
                                    // The clipped mesh is added only when clipping succeeds;
                                    // otherwise the fracture is dropped.
                                    if (CanClipPolygonAsMeshToVolume(_OuterBox, polygon_as_mesh, out Mesh clipped))
                                    {
                                        polygons_as_meshes.Add(clipped);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return polygons_as_meshes;
        }

        private Transformation GetOrientationTransformation(double d, double dd, double a, Point3D ctr)
        {
            // Wraps the three angles in a DipDipDirectionPlaneModel and defers to the overload
            // that takes a model and centre.
            DipDipDirectionPlaneModel dip_model = new DipDipDirectionPlaneModel() { Dip = d, DipDirection = dd, Angle = a };

            return GetOrientationTransformation(dip_model, ctr);
        }
        #endregion
    }
}
