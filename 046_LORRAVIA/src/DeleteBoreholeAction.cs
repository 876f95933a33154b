namespace LORRAVIA {
    using System.Linq;

	/// <summary>
    /// An action to delete a borehole. It will create boreholes using the existing
    /// settings on database. The action runs an inner DefineBoreholesAction.
    /// </summary>
    public class DeleteBoreholeAction : UndoableAction {
        private UndoableAction action;
        private CAD3DGraph graph;
        private BoreholeNode node;

        private ICAD3DProject _proj;
        private BoreholeContainer _container;
        private Stage _initial_stage;
        private bool _add_water;

        /// <summary>
        /// Construct the action.
        /// </summary>
        /// <param name="proj">The graph to operate on.</param>
        /// <param name="node">The borehole node to delete.</param>
        public DeleteBoreholeAction(ICAD3DProject proj, BoreholeNode node_, BoreholeContainer boreholeContainer, Stage initialStage, bool addWater = true) : base("Delete Borehole " + node_.Name) {
            _proj = proj;
            graph = _proj.GeomGraph;
            node = node_;
            _container = boreholeContainer;
            _initial_stage = initialStage;
            _add_water = addWater;

            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// The inner action is created on every Do, so each run reads the current property library;
        /// Undo must follow a Do.
        /// </summary>
        public override bool Do() {
            var oldHoles = new System.Collections.ObjectModel.ObservableCollection<BoreholeData>(_proj.PropertyLibrary.OfType<BoreholeData>());
            var newHoles = new System.Collections.ObjectModel.ObservableCollection<BoreholeData>(
                oldHoles.Where(bn => bn.ID != node.AppliedProperties[_initial_stage].ID));
            // Passing the container's own settings makes the inner action back them up and reapply
            // them unchanged.
            action = new DefineBoreholesAction(_proj, _container, newHoles, oldHoles, _initial_stage, _add_water, _container.BoreholeSettings);
            return action.Do();
        }

        public override bool Undo() {
            return action.Undo();
        }
    }
}
