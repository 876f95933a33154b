/*
 * Holds the edit panel's shared dependencies and their wiring. Initialize stores the CAD control,
 * entities view-model and selection view-model in fields that every command handler uses, adds the
 * status-bar callback, subscribes to coordinate-edit and edit-done events, and fills the icon
 * properties. Before Initialize runs, every public command reports that it cannot execute, since
 * each CanExecute check tests the control or the entities view-model.
 */
using CADModelSpace;
using DevExpress.Xpf.Core;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Windows;

namespace CADModelSpace2D
{
    using WindowsPoint = System.Windows.Point;

    public partial class EditViewModel : LORRAVIA.PropertyChangedRaiser, DevExpress.Xpf.Docking.IMVVMDockingProperties, IUndoableCommands
    {
        #region DevExpress.Xpf.Docking.IMVVMDockingProperties

        /// <summary>
        /// The docking target is fixed, and assigned values are ignored.
        /// </summary>
        string DevExpress.Xpf.Docking.IMVVMDockingProperties.TargetName
        {
            get => "DrawToolGroup";
            set { }
        }

        public string Caption { get; set; }

        #endregion
        private CAD2DControl _CAD2DMV;
        private EntitiesViewModel _EntitiesVM;
        private SelectionViewModel _SelectVM;

        #region Constructors
        public EditViewModel()
        {
            Caption = "Edit";
        }
        #endregion

        #region Public Properties

        #region IUndoableCommands Implementation

        public event EventHandler<UndoRedoCommandItem> AddUndoableCommand;

        /// <summary>
        /// Both always report false, so this view-model never offers to undo or redo an operation
        /// that is still in progress.
        /// </summary>
        public bool CanActiveOperationUndo => false;

        public bool CanActiveOperationRedo => false;

        #endregion
        public event EventHandler OnPreEditAction;
        public event EventHandler<string> OnEditDone;

        /// <summary>
        /// Filled by Initialize with the status-bar callback; every tool prompt goes through it,
        /// and the null-conditional invokes make it optional.
        /// </summary>
        protected event EventHandler<StatusBarData> _UpdateStatusBar;

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any command executes, because the handlers use these three fields
        /// without checking them. Subscribing EditEntityCoordEditEvent lets coordinate edits enter
        /// the undo history, and OnEditActionDone finishes interactive tools.
        /// </summary>
        public void Initialize(CAD2DControl cadMV,
                               EntitiesViewModel entitiesVM,
                               SelectionViewModel selectVM,
                               EventHandler<StatusBarData> statusBarUpdater)
        {
            _CAD2DMV = cadMV;
            _EntitiesVM = entitiesVM;
            _SelectVM = selectVM;
            _UpdateStatusBar += statusBarUpdater;

            _EntitiesVM.EntityCoordEditedEvent += EditEntityCoordEditEvent;
            _CAD2DMV.OnEditActionDone += OnEditActionDone;

            ExtendSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-extend.svg");
            JoinCurvesSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-join-curves.svg");
            MirrorSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-mirror.svg");
            MoveSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-move.svg");
            OffsetSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-offset.svg");
            RotateSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-rotate.svg");
            ScaleSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-scale.svg");
            TrimSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons/Edit", "edit-trim.svg");

            TestSVG = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons", "move.svg");
            TestSVG2 = AuxVisualElements.GetSVGRelativeURI("CADModelSpace2D", "Icons", "pencil.svg");

            RaisePropertyChanged("EditViewModel.Initialize");
        }

        #endregion
    }
}
