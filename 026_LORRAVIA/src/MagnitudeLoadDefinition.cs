/*
 * Builds concrete load definitions on LoadDefinition: a single magnitude, a distributed form with
 * no extra data, a triangular form with a second magnitude, and an induced form pinned to
 * NormalToBoundary. Each copy constructor passes the source up the chain and copies only the
 * values the source actually has. Each Clone goes through its own copy constructor, so the clone
 * keeps its concrete type.
 */
using RFCJson;

namespace LORRAVIA {
public class MagnitudeLoadDefinition : LoadDefinition
    {
        [Serializable]
        public double Magnitude
        {
            get { return _magnitude; }
            set
            {
                if (_magnitude != value)
                {
                    _magnitude = value;
                    RaisePropertyChanged("Magnitude");
                }
            }
        }

        /// <summary>
        /// Defaults to 1, which is kept when copying from a source that is not a
        /// MagnitudeLoadDefinition.
        /// </summary>
        private double _magnitude = 1;

        public MagnitudeLoadDefinition() { }
        public MagnitudeLoadDefinition(LoadDefinition other) : base(other)
        {
            if (other is MagnitudeLoadDefinition magDef)
            {
                Magnitude = magDef.Magnitude;
            }
        }
        public override object Clone()
        {
            return new MagnitudeLoadDefinition(this);
        }
    }
    public class DistributedLoadDefinition : MagnitudeLoadDefinition
    {
        public DistributedLoadDefinition() { }
        public DistributedLoadDefinition(LoadDefinition other) : base(other) { }
        public override object Clone()
        {
            return new DistributedLoadDefinition(this);
        }
    }
    public class TriangularLoadDefinition : DistributedLoadDefinition
    {
        [Serializable]
        public double Magnitude2
        {
            get { return _magnitude2; }
            set
            {
                if (_magnitude2 != value)
                {
                    _magnitude2 = value;
                    RaisePropertyChanged("Magnitude2");
                }
            }
        }

        private double _magnitude2 = 1;
        public TriangularLoadDefinition() { }
        /// <summary>
        /// A triangular source supplies Magnitude2 directly, and any other magnitude source reuses
        /// its one Magnitude for both ends. E.g. copying a distributed load of 5 gives Magnitude 5
        /// and Magnitude2 5; other sources keep the default 1.
        /// </summary>
        public TriangularLoadDefinition(LoadDefinition other) : base(other)
        {
            if (other is TriangularLoadDefinition triLoad)
            {
                Magnitude2 = triLoad.Magnitude2;
            }
            else if (other is MagnitudeLoadDefinition magDef)
            {
                Magnitude2 = magDef.Magnitude;
            }
        }
        public override object Clone()
        {
            return new TriangularLoadDefinition(this);
        }
    }
    public class InducedLoadDefinition : DistributedLoadDefinition
    {
        public InducedLoadDefinition()
            {
            Orientation = eLoadOrientation.NormalToBoundary;
            }
        /// <summary>
        /// The orientation is set here; the other values of the source are copied by the base constructors.
        /// </summary>
        public InducedLoadDefinition(LoadDefinition other) : base(other)
        {
            Orientation = eLoadOrientation.NormalToBoundary;
        }
        #region Orientation Property Override
        /// <summary>
        /// Reads return NormalToBoundary and writes store NormalToBoundary through the base setter,
        /// whatever value is passed, so the base copy constructor's copy of the source orientation
        /// has no effect.
        /// </summary>
        public override eLoadOrientation Orientation
        {
            get { return eLoadOrientation.NormalToBoundary; }
            set
            {
                base.Orientation = eLoadOrientation.NormalToBoundary;
            }
        }
        #endregion
        public override object Clone()
        {
            return new InducedLoadDefinition(this);
        }
    }
}
