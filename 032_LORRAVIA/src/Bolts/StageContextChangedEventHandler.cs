/*
 * Relays CAD context change notifications to an imported bolts view, refreshing its stage-based
 * visibility only when CurrentStage is among the changed properties.
 */
namespace LORRAVIA.Bolts
{
    internal class StageContextChangedEventHandler
    {
        private readonly ImportedBoltsNodeView _view;

        public StageContextChangedEventHandler(ImportedBoltsNodeView view)
        {
            _view = view;
        }

        public void OnCurrentStageChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(nameof(CADProjectViewContext.CurrentStage)))
            {
                _view.UpdateBoltsEntityOnStageChanged();
            }
        }
    }
}
