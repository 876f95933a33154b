/*
 * View model for a load collection; it only keeps its LoadCollectionModel and answers every
 * ReApply with false, so reapplying changes nothing.
 */
using devDept.Geometry;

using LORRAVIA;


namespace TunnelDesigner
{
    class LoadCollectionViewModel:SequenceViewModel
    {
        private LoadCollectionModel _LoadCollectionModel;
        public LoadCollectionViewModel(LoadCollectionModel l, object parentVM) : base(l, parentVM)
        {
            this._LoadCollectionModel = l;
        }

        public override bool ReApply(object args)
        {
            return false;
        }
    }
}
