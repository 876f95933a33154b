/*
 * Holds an editable search preset through ITaperDepthOfSearch, flagged by IsEditable returning
 * true, labelled "User Defined" on screen and "UserDefined" in files. All four values live in
 * fields, starting at 3 displayed surfaces, 8 search teams, 3500 initial surfaces and 10 altering
 * iterations. Each setter raises its notification only when the value differs.
 */
namespace Slide3
{
    public class UserDefinedDepthOfSearch : LORRAVIA.PropertyChangedRaiser, ITaperDepthOfSearch
    {
        public const string NAME = "User Defined";

        /// <summary>
        /// These starting values match what MediumDepthOfSearch returns.
        /// </summary>
        private int _numDisplayedSurfaces = 3;
        private int _numberOfSearchTeams = 8;
        private int _numberOfInitialSurfaces = 3500;
        private int _surfaceAlteringIterations = 10;

        public UserDefinedDepthOfSearch() { }

        /// <summary>
        /// Copies the four values straight into the fields, so the new instance raises no
        /// notifications. A null other throws NullReferenceException on the first read.
        /// </summary>
        public UserDefinedDepthOfSearch(UserDefinedDepthOfSearch other)
        {
            _numDisplayedSurfaces = other.NumDisplayedSurfaces;

            _numberOfSearchTeams = other.NumberOfSearchTeams;
            _numberOfInitialSurfaces = other.NumberOfInitialSurfaces;
            _surfaceAlteringIterations = other.SurfaceAlteringIterations;
        }

        public string FileLabel
        {
            get { return "UserDefined"; }
        }

        public string Name
        {
            get { return NAME; }
        }

        public bool IsEditable
        {
            get { return true; }
        }

        public int NumDisplayedSurfaces
        {
            get { return _numDisplayedSurfaces; }
            set
            {
                if (_numDisplayedSurfaces != value)
                {
                    _numDisplayedSurfaces = value;
                    RaisePropertyChanged("NumDisplayedSurfaces");
                }
            }
        }

        /// <summary>
        /// Any int is stored as given, including zero or a negative count; the same holds for the
        /// other setters.
        /// </summary>
        public int NumberOfSearchTeams
        {
            get { return _numberOfSearchTeams; }
            set
            {
                if (_numberOfSearchTeams != value)
                {
                    _numberOfSearchTeams = value;
                    RaisePropertyChanged("NumberOfSearchTeams");
                }
            }
        }

        public int NumberOfInitialSurfaces
        {
            get { return _numberOfInitialSurfaces; }
            set
            {
                if (_numberOfInitialSurfaces != value)
                {
                    _numberOfInitialSurfaces = value;
                    RaisePropertyChanged("NumberOfInitialSurfaces");
                }
            }
        }

        public int SurfaceAlteringIterations
        {
            get { return _surfaceAlteringIterations; }
            set
            {
                if (_surfaceAlteringIterations != value)
                {
                    _surfaceAlteringIterations = value;
                    RaisePropertyChanged("SurfaceAlteringIterations");
                }
            }
        }
    }
}
