namespace LORRAVIA
{
    /// <summary>
    /// The ValidationProfile is the abstract base class for all profiles used for validating geometry imported
    /// into the application. The ValidationProfile allows user to determine which properties of the geometry
    /// are required to be validated
    /// </summary>
    public abstract class ValidationProfile : PropertyChangedRaiser
    {
        private bool _holes;
        private bool _inner_holes;
        private bool _degeneracies;
        private bool _self_intersectoins;
        private bool _non_manifold;
        private bool _near_folding;


        /// <summary>
        /// Every flag defaults to false, so a derived profile checks only the properties it names;
        /// a profile that passes nothing validates nothing.
        /// </summary>
        public ValidationProfile(bool non_manifold = false, bool self_intersection = false, bool degeneracy = false,
            bool inner_hole = false, bool hole = false, bool near_folding = false)
        {
            // Going through the setters rather than the fields raises a change notification for
            // each flag that starts out true.
            Holes               = hole;
            InnerHoles          = inner_hole;
            Degeneracies        = degeneracy;
            SelfIntersections   = self_intersection;
            NonManifold         = non_manifold;
            NearFolding         = near_folding;
        }


        public bool Holes
        {
            get { return _holes; }
            set
            {
                // The old value is kept so the notification can carry it, and none is raised when
                // the value does not change.
                bool oldValue = _holes;
                _holes = value;
                if (oldValue != value)
                    RaisePropertyChanged("Holes", oldValue, value);
            }
        }

        public bool InnerHoles
        {
            get { return _inner_holes; }
            set
            {
                bool oldValue = _inner_holes;
                _inner_holes = value;
                if (oldValue != value)
                    RaisePropertyChanged("InnerHoles", oldValue, value);
            }
        }

        public bool Degeneracies
        {
            get { return _degeneracies; }
            set
            {
                bool oldValue = _degeneracies;
                _degeneracies = value;
                if (oldValue != value)
                    RaisePropertyChanged("Degeneracies", oldValue, value);
            }
        }

        public bool SelfIntersections
        {
            // The backing field keeps its own spelling; the property name passed on with the
            // notification is the one that matters to listeners.
            get { return _self_intersectoins; }
            set
            {
                bool oldValue = _self_intersectoins;
                _self_intersectoins = value;
                if (oldValue != value)
                    RaisePropertyChanged("SelfIntersections", oldValue, value);
            }
        }

        public bool NonManifold
        {
            get { return _non_manifold; }
            set
            {
                bool oldValue = _non_manifold;
                _non_manifold = value;
                if (oldValue != value)
                    RaisePropertyChanged("NonManifold", oldValue, value);
            }
        }

        public bool NearFolding
        {
            get { return _near_folding; }
            set
            {
                bool oldValue = _near_folding;
                _near_folding = value;
                if (oldValue != value)
                    RaisePropertyChanged("NearFolding", oldValue, value);
            }
        }
    }


    /// <summary>
    /// This is a default model input profile designed to be used when a user selects a model
    /// as unassigned. This profile does not validate or check geometry so it is left up to the user
    /// to make sure the model is in an acceptable form for operations
    /// </summary>
    public class UnassignedProfile : ValidationProfile
    {
        /// <summary>
        /// All six flags are false here, the same result as the base defaults, so nothing is
        /// checked.
        /// </summary>
        public UnassignedProfile()
            : base(non_manifold: false, self_intersection: false, degeneracy: false, inner_hole: false, hole: false, near_folding: false)
        {

        }
    }


    /// <summary>
    /// This model profile is assigned to other surface type and should be used for
    /// loading res2d layers
    /// </summary>
    public class OtherSurfaceProfile : ValidationProfile
    {
        /// <summary>
        /// Hole and inner-hole checks are off, so open surfaces can pass validation.
        /// </summary>
        public OtherSurfaceProfile()
            : base(non_manifold: true, self_intersection: true, degeneracy: true, inner_hole: false, hole: false, near_folding: true)
        {

        }
    }


    /// <summary>
    /// This model profile is assigned for surface boolean inputs. It validates
    /// non manifold geometry, self intersections, degeneracies, inner holes and near folded geometry
    /// </summary>
    public class BoolSurfaceProfile : ValidationProfile
    {
        /// <summary>
        /// Inner holes are checked but outer holes are not, so a surface with an open boundary is
        /// still accepted.
        /// </summary>
        public BoolSurfaceProfile()
            : base(non_manifold: true, self_intersection: true, degeneracy: true, inner_hole: true, hole: false, near_folding: true)
        {
        }
    }


    /// <summary>
    /// This model profile is assigned for volume boolean inputs. It validates
    /// non manifold geometry, self intersections, degeneracies, holes and near folded geometry
    /// </summary>
    public class BoolVolumeProfile : ValidationProfile
    {
        /// <summary>
        /// Holes are checked for volume inputs, which are expected to be closed.
        /// </summary>
        public BoolVolumeProfile()
            : base(non_manifold: true, self_intersection: true, degeneracy: true, inner_hole: false, hole: true, near_folding: true)
        {
        }
    }
}
