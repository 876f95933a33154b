/*
 * Supplies a fixed search preset through ITaperDepthOfSearch that cannot be edited: 5 search
 * teams, 3000 initial surfaces and 10 surface-altering iterations, labelled "Coarse" both on
 * screen and in files. The displayed-surface count is the only value that can change, and it
 * starts at 3.
 */
namespace Slide3
{
    public class CoarseDepthOfSearch : LORRAVIA.PropertyChangedRaiser, ITaperDepthOfSearch
    {
        public const string NAME = "Coarse";

        public string FileLabel
        {
            get { return NAME; }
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
                // Raises the notification only on a real change, so assigning the current value
                // raises nothing.
                if (_numDisplayedSurfaces != value)
                {
                    _numDisplayedSurfaces = value;
                    RaisePropertyChanged("NumDisplayedSurfaces");
                }
            }
        }

        public int NumberOfSearchTeams
        {
            get { return 5; }
            // Assignments are discarded, so reads always return 5; the other two preset counts
            // behave the same way.
            set { }
        }

        public int NumberOfInitialSurfaces
        {
            get { return 3000; }
            set { }
        }

        public int SurfaceAlteringIterations
        {
            get { return 10; }
            set { }
        }
    }
}
