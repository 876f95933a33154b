/*
 * Supplies a fixed search preset through ITaperDepthOfSearch that cannot be edited: 10 search
 * teams, 4000 initial surfaces and 20 surface-altering iterations, labelled "Fine" on screen and
 * in files. The displayed-surface count is the only value that can change, and it starts at 3.
 */
namespace Slide3
{
    public class FineDepthOfSearch : LORRAVIA.PropertyChangedRaiser, ITaperDepthOfSearch
    {
        public const string NAME = "Fine";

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
                // Raises NumDisplayedSurfaces only on an actual change, so reassigning 3 over 3
                // raises nothing.
                if( _numDisplayedSurfaces != value )
                {
                    _numDisplayedSurfaces = value;
                    RaisePropertyChanged("NumDisplayedSurfaces");
                }
            }
        }

        public int NumberOfSearchTeams
        {
            get { return 10; }
            set { }
        }

        public int NumberOfInitialSurfaces
        {
            get { return 4000; }
            set { }
        }

        public int SurfaceAlteringIterations
        {
            get { return 20; }
            set { }
        }
    }
}
