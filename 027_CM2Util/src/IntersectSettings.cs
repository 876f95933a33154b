/*
 * Holds the options for an intersection step: a tolerance choice, a tolerance value kept between
 * MinTol and MaxTol, an iteration count kept positive, several flags, and a CM2IntersectCLI
 * reference. An instance starts from restoreDefaults or from a copy of another instance, and
 * Configure can then adjust it by mode. ToleranceOption and DiscardUnresolved report changes
 * through RaisePropertyChanged. toSerialObject and fromSerialObject handle the same eight values
 * in one fixed order, so the two must change together.
 */
using CM2Interop;
using System;

namespace CM2Util
{

    public class IntersectSettings : LORRAVIA.PropertyChangedRaiser, ICM2Settings, ICloneable, LORRAVIA.ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Lowest tolerance set by restoreDefaults; it becomes both MinTol and the starting Tol.
        /// </summary>
        public const double EFFECTIVE_MIN_TOL = 1E-06;

        /// <summary>
        /// Fallback used by MaxIterations whenever a value below 1 is assigned.
        /// </summary>
        public const int DEFAULT_MAX_ITERATION = 1;

        public enum Mode
        {
            [LORRAVIA.DescriptionWithFileLabel("Once", "Once")]
            Once,

            [LORRAVIA.DescriptionWithFileLabel("Multi-Iterations", "MultiIterations")]
            MultiIterations
        }

        public enum ToleranceOptions
        {
            [LORRAVIA.DescriptionWithFileLabel("High", "High")]
            High,

            [LORRAVIA.DescriptionWithFileLabel("Medium", "Medium")]
            Medium,

            [LORRAVIA.DescriptionWithFileLabel("Low", "Low")]
            Low,

            [LORRAVIA.DescriptionWithFileLabel("Custom", "Custom")]
            Custom
        }

        private ToleranceOptions _toleranceOption;

        private double _tol;
        private int _max_iterations;
        private bool _discardUnresolved;
        public bool Run;
        public double MinTol;
        public double MaxTol;
        public bool RequireSomeIntersection;
        /// <summary>
        /// Copy and serialization leave this out; only Clone carries it over, so the clone uses the
        /// same intersector object.
        /// </summary>
        public CM2IntersectCLI Intersector;

        /// <summary>
        /// With no source the defaults are applied; otherwise every setting except Intersector is
        /// copied from s.
        /// </summary>
        public IntersectSettings(IntersectSettings s = null)
        {
            if (s == null)
                this.restoreDefaults();
            else
                this.Copy(s);
        }

        public IntersectSettings(IntersectSettings.Mode mode)
        {
            this.restoreDefaults();
            this.Configure(mode);
        }

        #region ICM2Settings Members
        public void restoreDefaults()
        {
            this.ToleranceOption = ToleranceOptions.Low;
            this.Run = true;
            this.MinTol = EFFECTIVE_MIN_TOL;
            this.MaxTol = Double.MaxValue;
            // Set after MinTol and MaxTol because the setter clamps against whatever limits are
            // present; with these limits it stays at 1E-06.
            this.Tol = EFFECTIVE_MIN_TOL;
            this.MaxIterations = DEFAULT_MAX_ITERATION;
            this.DiscardUnresolved = false;
            this.RequireSomeIntersection = false;
        }

        public void Copy(IntersectSettings s)
        {
            // A null source leaves this instance unchanged.
            if (s == null)
                return;

            this.ToleranceOption = s.ToleranceOption;
            this.Run = s.Run;
            this.MinTol = s.MinTol;
            this.MaxTol = s.MaxTol;
            // Copied after the limits so the clamp uses the source's MinTol and MaxTol; it then
            // equals s.Tol whenever that value already lay within them.
            this.Tol = s.Tol;
            this.MaxIterations = s.MaxIterations;
            this.DiscardUnresolved = s.DiscardUnresolved;
            this.RequireSomeIntersection = s.RequireSomeIntersection;
        }

        public object Clone()
        {
            // Copy skips Intersector, so it is assigned here afterwards.
            return new IntersectSettings(this) { Intersector = this.Intersector };
        }
        #endregion

        public void Configure(IntersectSettings.Mode mode)
        {
            // Each listed mode assigns MaxIterations only; an enum value not listed changes
            // nothing.
            switch (mode)
            {
                case Mode.Once:
                    {
                        this.MaxIterations = DEFAULT_MAX_ITERATION;
                        break;
                    }
                case Mode.MultiIterations:
                    {
                        this.MaxIterations = DEFAULT_MAX_ITERATION;
                        break;
                    }
            }
        }

        public ToleranceOptions ToleranceOption
        {
            get { return this._toleranceOption; }
            set
            {
                if (_toleranceOption != value)
                {
                    _toleranceOption = value;
                    this.RaisePropertyChanged("ToleranceOption");
                }
            }
        }

        public double Tol
        {
            get { return _tol; }
            set
            {
                _tol = value;
                // Clamps to MinTol first and then to MaxTol, e.g. assigning 0 with MinTol 1E-06
                // stores 1E-06; if MinTol were above MaxTol, MaxTol would win.
                _tol = (_tol > MinTol) ? _tol : MinTol;
                _tol = (_tol < MaxTol) ? _tol : MaxTol;
            }
        }

        public int MaxIterations
        {
            get { return this._max_iterations; }
            // Zero or negative input is replaced, e.g. assigning -3 stores 1.
            set { this._max_iterations = (value > 0) ? value : DEFAULT_MAX_ITERATION; }
        }

        public bool DiscardUnresolved
        {
            get { return this._discardUnresolved; }
            set
            {
                if (_discardUnresolved != value)
                {
                    _discardUnresolved = value;
                    this.RaisePropertyChanged("DiscardUnresolved");
                }
            }
        }

        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // This write order is the stored layout; fromSerialObject reads the same fields in the
            // same order.
            shObject.WriteEnum(this.ToleranceOption);
            shObject.Write(this.Run);
            shObject.Write(this.Tol);
            shObject.Write(this.MinTol);
            shObject.Write(this.MaxTol);
            shObject.Write(this.MaxIterations);
            shObject.Write(this.DiscardUnresolved);
            shObject.Write(this.RequireSomeIntersection);

            return shObject;
        }

        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.ToleranceOption = shObject.ReadEnum<ToleranceOptions>();
            this.Run = shObject.ReadBoolean();
            // Tol is stored before MinTol and MaxTol, so it is held until the stored limits are
            // read and then clamped against them.
            double tol = shObject.ReadDouble();
            this.MinTol = shObject.ReadDouble();
            this.MaxTol = shObject.ReadDouble();
            this.Tol = tol;
            this.MaxIterations = shObject.ReadInt32();
            this.DiscardUnresolved = shObject.ReadBoolean();
            this.RequireSomeIntersection = shObject.ReadBoolean();
        }

    }
}
