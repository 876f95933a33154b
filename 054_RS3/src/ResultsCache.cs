using LORRAVIA;

namespace RS3
{
    public class ResultsCache : PropertyChangedRaiser
    {
        public ResultsCache(RS3Project proj)
        {
            Project = proj;
        }

        public RS3Project Project { get; private set; }
    }
}
