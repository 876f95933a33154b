/*
 * View model for one load; it keeps its LoadModel, exposes install and removal stages as plain
 * auto-properties that are not connected to the model, and always returns false from ReApply.
 */
using devDept.Geometry;

using LORRAVIA;


namespace TunnelDesigner
{
    class LoadViewModel : SequenceViewModel
    {

        private LoadModel _LoadModel;

        public LoadViewModel(LoadModel l, object parentVM) : base(l, parentVM)
        {
            this._LoadModel = l;

        }

        public Stage InStage
        {
            get; set;
        }

        public Stage RmStage
        {
            get; set;

        }

        
        public override bool ReApply(object args)
        {
            return false;
        }


    }



}
