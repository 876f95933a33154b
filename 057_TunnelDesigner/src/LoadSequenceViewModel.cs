/*
 * View model for a single load sequence; it keeps the LoadSequenceModel it was built with and
 * answers every ReApply request with false.
 */
using devDept.Geometry;

using LORRAVIA;


namespace TunnelDesigner
{
    class LoadSequenceViewModel : SequenceViewModel
    {

        private LoadSequenceModel _LoadSequenceModel;

        public LoadSequenceViewModel(LoadSequenceModel l, object parentVM) : base(l, parentVM)
        {
            this._LoadSequenceModel = l;

        }
        public override bool ReApply(object args)
        {
            return false;
        }
    }
}
