/*
 * Drives selection in a CADControl from a docking tool panel. It holds switches for selection
 * mode, highlighting, grouping and which geometry kinds (entity, face, edge, vertex) can be
 * picked, and turns them into actions on the control. Initialize must run first, since it stores
 * the control, the entities view model and the status-bar handler the commands use; every
 * CanExecute returns false without the control. The IsSelectionOn and IsHighlightOn setters only
 * store a flag and raise a change event, and their matching commands apply it to the control.
 * SetTempSelectionState and RestoreSelectionState follow the same set-then-execute pattern. Clear,
 * invert, delete and select-all act on viewport labels instead of entities in pick-label mode,
 * then redraw and report an idle status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using Tooler.Utils;
using DevExpress.Xpf.Docking;
using devDept.Eyeshot;

namespace CADModelSpace
{
    public class SelectionViewModel : PropertyChangedRaiser, IMVVMDockingProperties
    {
        #region Constructors

        public SelectionViewModel()
        {
            Caption = "Select";
        }

        #endregion Constructors

        /// <summary>
        /// Static multi-line help text describing the mouse selection gestures, one gesture per
        /// line.
        /// </summary>
        public static string SelectToolTip =   "Selection:" + System.Environment.NewLine + "     Left Mouse Button = Select/Deselect" + System.Environment.NewLine +
                                "     Left Mouse Button + Drag left to right = Select/Deselect all enclosed by box" + System.Environment.NewLine +
                                "     Left Mouse Button + Drag right to left = Select/Deselect all crossing box" + System.Environment.NewLine +
                                "     Ctrl + <Any Left Mouse Button Press> = Add to/Remove from Selection" + System.Environment.NewLine +
                                "     Left Mouse Button Press on Empty Space = Deselect All" + System.Environment.NewLine;

        #region Initialize

        /// <summary>
        /// Explicit interface member. The panel's docking target is always the fixed group name
        /// "CommonToolGroup", and assigning it throws NotSupportedException.
        /// </summary>
        string IMVVMDockingProperties.TargetName
        {
            get
            {
                return "CommonToolGroup";
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public string Caption { get; set; }

        /// <summary>
        /// The status-bar handler is added with +=, so calling Initialize twice subscribes it twice
        /// and each update is then delivered twice. Action mode, operation mode and highlighting
        /// are set from the current flags, which default to selection on and highlighting off.
        /// IsEntitySelectionOn is set only after _CADMV is assigned because its setter adds Entity
        /// to the control's selectable geometry types. The other geometry kinds start off.
        /// </summary>
        public virtual void Initialize(CADControl cadMV, EntitiesViewModel entityVM, EventHandler<StatusBarData> statusBarUpdater)
        {
            _CADMV = cadMV;
            _EntitiesVM = entityVM;
            _UpdateStatusBar += statusBarUpdater;

            if (_IsSelectionOn)
            {
                _CADMV.ActionMode = devDept.Eyeshot.actionType.SelectByBox;
                _CADMV.SetOperationMode(CADControl.OperationMode.SELECT);
            }
            else
            {
                _CADMV.ActionMode = devDept.Eyeshot.actionType.None;
                _CADMV.SetOperationMode(CADControl.OperationMode.IDLE);
            }

            _CADMV.IsHighlightingOn = _IsHighlightOn;

            IsEntitySelectionOn = true;

            SelectAllSVG = AuxVisualElements.GetSVGRelativeURI(nameof(CADModelSpace), @"Icons/Select", "select-all.svg");
            SelectClearSVG = AuxVisualElements.GetSVGRelativeURI(nameof(CADModelSpace), @"Icons/Select", "select-clear.svg");
            SelectInverseSVG = AuxVisualElements.GetSVGRelativeURI(nameof(CADModelSpace), @"Icons/Select", "select-inverse.svg");
            TestSVG = AuxVisualElements.GetSVGRelativeURI(nameof(CADModelSpace), @"Icons", "select.svg");

            // The raised name "SelectionViewModel.Initialize" matches no property, so listeners
            // must look for that exact string.
            RaisePropertyChanged("SelectionViewModel.Initialize");
        }

        #endregion Initialize

        #region Data Binding

        /// <summary>
        /// This colour, the highlight colour and the line width factor are only stored here with
        /// change notification; nothing in this class applies them to the control.
        /// </summary>
        public System.Windows.Media.Color SelectionColor
        {
            get { return _selectionColor; }
            set
            {
                if (_selectionColor != value)
                {
                    _selectionColor = value;
                    RaisePropertyChanged(nameof(SelectionColor));
                }
            }
        }

        public System.Windows.Media.Color SelectionHighlightColor
        {
            get { return _selectionHighlightColor; }
            set
            {
                if (_selectionHighlightColor != value)
                {
                    _selectionHighlightColor = value;
                    RaisePropertyChanged(nameof(SelectionHighlightColor));
                }
            }
        }

        public float SelectionLineWidthScaleFactor
        {
            get { return _selectionLineWidthScaleFactor; }
            set
            {
                if (_selectionLineWidthScaleFactor != value)
                {
                    _selectionLineWidthScaleFactor = value;
                    RaisePropertyChanged(nameof(SelectionLineWidthScaleFactor));
                }
            }
        }

        /// <summary>
        /// Defaults to true, so Initialize starts the control in box-selection mode unless the flag
        /// was turned off beforehand.
        /// </summary>
        private bool _IsSelectionOn = true;

        /// <summary>
        /// Setting this only records the flag; the control is switched over when
        /// IsSelectionOnCommand runs.
        /// </summary>
        public bool IsSelectionOn
        {
            get
            {
                return _IsSelectionOn;
            }
            set
            {
                if (_IsSelectionOn != value)
                {
                    _IsSelectionOn = value;
                    RaisePropertyChanged(nameof(IsSelectionOn));
                }
            }
        }

        private RelayCommand _IsSelectionOnCmd;

        public RelayCommand IsSelectionOnCommand
        {
            get
            {
                if (_IsSelectionOnCmd == null)
                {
                    _IsSelectionOnCmd = new RelayCommand(p => OnIsSelectionOn(p), q => CanIsSelectionOn(q));
                }

                return _IsSelectionOnCmd;
            }
        }

        private bool CanIsSelectionOn(object parameter)
        {
            return _CADMV == null ? false : true;
        }

        /// <summary>
        /// Applies the current _IsSelectionOn. Both branches first clear data left over from the
        /// previous command, then either enter box selection in SELECT mode or drop to no action in
        /// IDLE mode. Grouping is turned back on every time, and the idle status is marked for
        /// refresh before it is sent to the status bar.
        /// </summary>
        private void OnIsSelectionOn(object parameter)
        {
            IsGroupingOn = true;


            if (_IsSelectionOn)
            {
                ClearPreviousSelection();

                _CADMV.ActionMode = devDept.Eyeshot.actionType.SelectByBox;
                _CADMV.SetOperationMode(CADControl.OperationMode.SELECT);
            }
            else
            {
                ClearPreviousSelection();

                _CADMV.ActionMode = devDept.Eyeshot.actionType.None;
                _CADMV.SetOperationMode(CADControl.OperationMode.IDLE);
            }

            StatusBarData.Idle.RefreshIdle = true;
            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }

        /// <summary>
        /// Saves the selection flag only once. Later calls keep the first saved value until
        /// RestoreSelectionState clears it.
        /// </summary>
        public void CacheSelectionState()
        {
            if (!_CachedSelectionState.HasValue)
            {
                _CachedSelectionState = IsSelectionOn;
            }
        }

        /// <summary>
        /// Does nothing unless a state has been cached, so CacheSelectionState must come first. For
        /// example, with selection on, calling Cache and then SetTempSelectionState(false) turns
        /// selection off, and RestoreSelectionState turns it back on.
        /// </summary>
        public void SetTempSelectionState(bool is_selection_on)
        {
            if (!_CachedSelectionState.HasValue)
            {
                return;
            }

            IsSelectionOn = is_selection_on;
            IsSelectionOnCommand.Execute(null);
        }

        public void RestoreSelectionState()
        {
            var val = _CachedSelectionState;

            // With nothing cached, the current flag is kept, but the command below still runs and
            // re-applies it to the control.
            IsSelectionOn = val.HasValue ? val.Value : IsSelectionOn;
            _CachedSelectionState = null;

            IsSelectionOnCommand.Execute(null);
        }

        private bool _IsHighlightOn;

        /// <summary>
        /// As with IsSelectionOn, setting this flag leaves the control unchanged until
        /// IsHighlightOnCommand runs.
        /// </summary>
        public bool IsHighlightOn
        {
            get
            {
                return _IsHighlightOn;
            }
            set
            {
                if (_IsHighlightOn != value)
                {
                    _IsHighlightOn = value;
                    RaisePropertyChanged(nameof(IsHighlightOn));
                }
            }
        }

        private RelayCommand _IsHighlightOnCmd;

        public RelayCommand IsHighlightOnCommand
        {
            get
            {
                if (_IsHighlightOnCmd == null)
                {
                    _IsHighlightOnCmd = new RelayCommand(p => OnIsHighlightOn(p), q => CanIsHighlightOn(q));
                }

                return _IsHighlightOnCmd;
            }
        }

        /// <summary>
        /// Highlighting can be toggled only while selection mode is on.
        /// </summary>
        private bool CanIsHighlightOn(object parameter)
        {
            return _CADMV == null ? false : _IsSelectionOn;
        }

        private void OnIsHighlightOn(object parameter)
        {
            _CADMV.IsHighlightingOn = _IsHighlightOn;
        }

        private RelayCommand _SelectionChangedCmd;

        public RelayCommand SelectionChangedCommand
        {
            get
            {
                if (_SelectionChangedCmd == null)
                {
                    _SelectionChangedCmd = new RelayCommand(p => OnSelectionChanged(p), q => CanSelectionChanged(q));
                }

                return _SelectionChangedCmd;
            }
        }

        /// <summary>
        /// Accepts only a tuple of a control and Eyeshot SelectionChangedEventArgs; any other
        /// parameter disables the command.
        /// </summary>
        private bool CanSelectionChanged(object parameter)
        {
            var model = parameter as Tuple<CADControl, devDept.Eyeshot.Environment.SelectionChangedEventArgs>;

            if (model == null)
                return false;

            return _CADMV == null ? false : true;
        }

        private void OnSelectionChanged(object parameter)
        {
            var model = parameter as Tuple<CADControl, devDept.Eyeshot.Environment.SelectionChangedEventArgs>;

            var count = _CADMV.Entities.Count(g => g.Selected);

            var countAdd = model.Item2.AddedItems.Count;
            var countRemove = model.Item2.RemovedItems.Count;
        }

        private RelayCommand _ClearSelectionCmd;

        public RelayCommand ClearSelectionCommand
        {
            get
            {
                if (_ClearSelectionCmd == null)
                {
                    _ClearSelectionCmd = new RelayCommand(p => OnClearSelection(p), q => CanClearSelection(q));
                }

                return _ClearSelectionCmd;
            }
        }

        /// <summary>
        /// Clear, invert, delete and select-all are each enabled only when a control is present and
        /// selection mode is on.
        /// </summary>
        private bool CanClearSelection(object parameter)
        {
            return _CADMV == null ? false : _IsSelectionOn;
        }

        private void OnClearSelection(object parameter)
        {
            // In pick-label mode the operation targets the labels of the first viewport instead of
            // the entities. Invert, delete and select-all use the same branch.
            if (_CADMV.ActionMode == devDept.Eyeshot.actionType.SelectVisibleByPickLabel)
            {
                _CADMV.Viewports[0].Labels.ClearSelection();
            }
            else
            {
                _CADMV.ClearSelection();
            }

            _CADMV.Invalidate();

            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }

        /// <summary>
        /// Asks the control to clear any data kept from the previous command. It runs before every
        /// selection-mode switch.
        /// </summary>
        private void ClearPreviousSelection()
        {
            _CADMV.ClearAllPreviousCommandData();
        }

        private RelayCommand _InvertSelectionCmd;

        public RelayCommand InvertSelectionCommand
        {
            get
            {
                if (_InvertSelectionCmd == null)
                {
                    _InvertSelectionCmd = new RelayCommand(p => OnInvertSelection(p), q => CanInvertSelection(q));
                }

                return _InvertSelectionCmd;
            }
        }

        private bool CanInvertSelection(object parameter)
        {
            return _CADMV == null ? false : _IsSelectionOn;
        }

        private void OnInvertSelection(object parameter)
        {
            if (_CADMV.ActionMode == devDept.Eyeshot.actionType.SelectVisibleByPickLabel)
            {
                _CADMV.Viewports[0].Labels.InvertSelection();
            }
            else
            {
                _CADMV.InvertSelection();
            }

            _CADMV.Invalidate();

            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }

        private RelayCommand _DeleteSelectionCmd;

        public RelayCommand DeleteSelectionCommand
        {
            get
            {
                if (_DeleteSelectionCmd == null)
                {
                    _DeleteSelectionCmd = new RelayCommand(p => OnDeleteSelection(p), q => CanDeleteSelection(q));
                }

                return _DeleteSelectionCmd;
            }
        }

        private bool CanDeleteSelection(object parameter)
        {
            return _CADMV == null ? false : _IsSelectionOn;
        }

        private void OnDeleteSelection(object parameter)
        {
            if (_CADMV.ActionMode == devDept.Eyeshot.actionType.SelectVisibleByPickLabel)
            {
                _CADMV.Viewports[0].Labels.DeleteSelected();
            }
            else
            {
                // Entity deletion goes through the entities view model rather than directly
                // through the control.
                _EntitiesVM.DeleteSelected();
            }

            _CADMV.Invalidate();

            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }

        private RelayCommand _SelectAllCmd;

        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_SelectAllCmd == null)
                {
                    _SelectAllCmd = new RelayCommand(p => OnSelectAll(p), q => CanSelectAll(q));
                }

                return _SelectAllCmd;
            }
        }

        private bool CanSelectAll(object parameter)
        {
            return _CADMV == null ? false : _IsSelectionOn;
        }

        private void OnSelectAll(object parameter)
        {
            if (_CADMV.ActionMode == devDept.Eyeshot.actionType.SelectVisibleByPickLabel)
            {
                _CADMV.Viewports[0].Labels.SelectAll();
            }
            else
            {
                _CADMV.SelectAll();
            }

            _CADMV.Invalidate();

            _UpdateStatusBar?.Invoke(this, StatusBarData.Idle);
        }

        /// <summary>
        /// Defaults to on, and the selection-mode command forces it back on each time it runs.
        /// </summary>
        private bool _IsGroupingOn = true;

        public bool IsGroupingOn
        {
            get
            {
                return _IsGroupingOn;
            }
            set
            {
                if (_IsGroupingOn != value)
                {
                    _IsGroupingOn = value;
                    RaisePropertyChanged(nameof(IsGroupingOn));
                }
            }
        }

        private RelayCommand _GroupSelectionCmd;

        public RelayCommand GroupSelectionCommand
        {
            get
            {
                if (_GroupSelectionCmd == null)
                {
                    _GroupSelectionCmd = new RelayCommand(p => OnGroupSelection(p), q => CanGroupSelection(q));
                }

                return _GroupSelectionCmd;
            }
        }

        private bool CanGroupSelection(object parameter)
        {
            // Needs both the grouping flag and selection mode. It groups the current selection in
            // the control's root block.
            return _CADMV == null ? false : _IsGroupingOn && _IsSelectionOn;
        }

        private void OnGroupSelection(object parameter)
        {
            _CADMV.RootBlock.GroupSelection();
        }

        private bool _IsEntitySelectionOn;
        public bool IsEntitySelectionOn
        {
            get
            {
                return _IsEntitySelectionOn;
            }
            set
            {
                // Each geometry flag adds its kind to, or removes it from, the control's
                // SelectGeometryType collection, so Initialize must have run first. The equality
                // check keeps a kind from being added twice, or removed when it is already absent.
                if(_IsEntitySelectionOn != value)
                {
                    _IsEntitySelectionOn = value;

                    if(value)
                    {
                        _CADMV.SelectGeometryType.Add(CADControl.SelectableGeometryType.Entity);
                    }
                    else
                    {
                        _CADMV.SelectGeometryType.Remove(CADControl.SelectableGeometryType.Entity);
                    }

                    RaisePropertyChanged(nameof(IsEntitySelectionOn));
                }
            }
        }

        private bool _IsFaceSelectionOn;
        public bool IsFaceSelectionOn
        {
            get
            {
                return _IsFaceSelectionOn;
            }
            set
            {
                if (_IsFaceSelectionOn != value)
                {
                    _IsFaceSelectionOn = value;

                    if (value)
                    {
                        _CADMV.SelectGeometryType.Add(CADControl.SelectableGeometryType.Face);
                    }
                    else
                    {
                        _CADMV.SelectGeometryType.Remove(CADControl.SelectableGeometryType.Face);
                    }
                    RaisePropertyChanged(nameof(IsFaceSelectionOn));
                }
            }
        }

        private bool _IsEdgeSelectionOn;
        public bool IsEdgeSelectionOn
        {
            get
            {
                return _IsEdgeSelectionOn;
            }
            set
            {
                if (_IsEdgeSelectionOn != value)
                {
                    _IsEdgeSelectionOn = value;

                    if (value)
                    {
                        _CADMV.SelectGeometryType.Add(CADControl.SelectableGeometryType.Edge);
                    }
                    else
                    {
                        _CADMV.SelectGeometryType.Remove(CADControl.SelectableGeometryType.Edge);
                    }
                    RaisePropertyChanged(nameof(IsEdgeSelectionOn));
                }
            }
        }

        private bool _IsVertexSelectionOn;
        public bool IsVertexSelectionOn
        {
            get
            {
                return _IsVertexSelectionOn;
            }
            set
            {
                if (_IsVertexSelectionOn != value)
                {
                    _IsVertexSelectionOn = value;

                    if (value)
                    {
                        _CADMV.SelectGeometryType.Add(CADControl.SelectableGeometryType.Vertex);
                    }
                    else
                    {
                        _CADMV.SelectGeometryType.Remove(CADControl.SelectableGeometryType.Vertex);
                    }
                    RaisePropertyChanged(nameof(IsVertexSelectionOn));
                }
            }
        }

        /// <summary>
        /// Icon paths set by Initialize. They raise no change event of their own.
        /// </summary>
        public string SelectAllSVG { get; set; }
        public string SelectClearSVG { get; set; }
        public string SelectInverseSVG { get; set; }
        public string TestSVG { get; set; }

        #endregion Data Binding

        #region Private Data Members

        private CADControl _CADMV;
        private EntitiesViewModel _EntitiesVM;

        /// <summary>
        /// Defaults: selection drawn in OrangeRed, highlight in YellowGreen, line width scaled by
        /// 3.
        /// </summary>
        private System.Windows.Media.Color _selectionColor = System.Windows.Media.Colors.OrangeRed;
        private System.Windows.Media.Color _selectionHighlightColor = System.Windows.Media.Colors.YellowGreen;
        private float _selectionLineWidthScaleFactor = 3;

        /// <summary>
        /// Null means no selection state is cached; CacheSelectionState sets it and
        /// RestoreSelectionState clears it.
        /// </summary>
        private bool? _CachedSelectionState;

        #endregion Private Data Members

        #region Events

        private event EventHandler<StatusBarData> _UpdateStatusBar;

        /// <summary>
        /// Lets derived classes report status through the same handlers, since the event itself is
        /// private.
        /// </summary>
        protected virtual void InvokeUpdateStatusBar(StatusBarData d)
        {
            _UpdateStatusBar?.Invoke(this, d);
        }

        #endregion Events
    }
}
