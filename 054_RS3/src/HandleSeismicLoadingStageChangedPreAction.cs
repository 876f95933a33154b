/*
 * This copies the whole seismic loading when it is constructed, before the stages change. Undo
 * copies that snapshot back into the project's existing seismic loading object.
 */
using LORRAVIA;

namespace RS3
{
    public class HandleSeismicLoadingStageChangedPreAction : StageChangedPreAction
    {
        private readonly RS3Project _proj;
        private readonly RS3SeismicLoading _oldLoading;

        public HandleSeismicLoadingStageChangedPreAction(RS3Project proj)
        {
            _proj = proj;
            RS3SeismicLoading sl = proj.SeismicLoad;
            _oldLoading = new RS3SeismicLoading(sl);
        }

        public override bool Undo()
        {
            _proj.SeismicLoad.copyFrom(_oldLoading);
            return true;
        }
    }
}
