/*
 * Supplies a fixed search preset through ITaperDepthOfSearch that cannot be edited: 8 search
 * teams, 3500 initial surfaces and 10 surface-altering iterations. It shows as "Moderate" but its
 * FileLabel is "Medium", so the two strings are not interchangeable when matching a stored label.
 */
namespace Slide3
{
    public class MediumDepthOfSearch : LORRAVIA.PropertyChangedRaiser, ITaperDepthOfSearch
    {
        /// <summary>
        /// Public constant returned by NumberOfInitialSurfaces, readable without an instance.
        /// </summary>
        public const int NUM_INITIAL_SURFACES = 3500;
        public const string NAME = "Moderate";

        public string FileLabel
        {
            get { return "Medium"; }
        }

        public string Name
        {
            get { return NAME; }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        private int _numDisplayedSurfaces = 3;
        public int NumDisplayedSurfaces
        {
            get { return _numDisplayedSurfaces; }
            set
            {
                if( _numDisplayedSurfaces != value )
                {
                    _numDisplayedSurfaces = value;
                    RaisePropertyChanged("NumDisplayedSurfaces");
                }
            }
        }

        public int NumberOfSearchTeams
        {
            get { return 8; }
            // Assignments are discarded, so the getter keeps returning 8.
            set {}
        }

        public int NumberOfInitialSurfaces
        {
            get { return NUM_INITIAL_SURFACES; }
            set {}
        }

        public int SurfaceAlteringIterations
        {
            get { return 10; }
            set {}
        }
    }
}
