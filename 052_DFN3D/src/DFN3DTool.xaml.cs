/*
 * Runs a window for defining or editing DFN sets, with a tree of sets and DFNs next to a 3D CAD
 * view. The constructor builds the view model from the project data and the args, then wires tree
 * selection, view-model property events and the CAD control's initialization event. The 3D view is
 * set up only after that control reports it is ready. When the tree selection changes, the new
 * item goes to the view model, the user is prompted about errors or pending changes in the set
 * being left, and the 3D view is notified. Closing with OK checks every set, applies the active
 * set's pending changes in the background if needed, and then writes the result into the tool
 * args.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Tooler.Utils;
using LORRAVIA;
using DevExpress.Xpf.Grid;
using DFN3DModel;

using DevExpress.Xpf.Core;
using System.Windows.Threading;
using DevExpress.Xpf.Grid.TreeList;
using devDept.Geometry;
using CADModelSpace3D;
using DevExpress.Xpf.Bars;

namespace DFN3D
{
    /// <summary>
    /// Interaction logic for DFN3DTool.xaml
    /// </summary>
    public partial class DFN3DTool : Tooler.ToolWindow
    {
        /// <summary>
        /// Set once the CAD control reports it is ready; DFNSelectedItemChanged ignores every
        /// selection change until then.
        /// </summary>
        bool IsCAD3DViewInitialized = false;

        #region Properties

        /// <summary>
        /// Raised by OnShowDFNPropertyDialog with an EditDFNPropertyArgs; the handler reports back
        /// through IsEdited and the new library, and the dialog command can run only while a
        /// handler is attached.
        /// </summary>
        public event EventHandler EditDFNPropertyEvent;

        private DFN3DToolViewModel _VM { get; set; }
        private DFN3DToolArgs _ToolArgs { get; set; }
        private View3DViewModel View3D { get; set; }
        public bool IsEditMode { get; private set; }

        /// <summary>
        /// Raised after each handled selection change; the constructor subscribes the 3D view model
        /// to it and OnClosed removes that subscription.
        /// </summary>
        private event EventHandler<SelectedDFNChangedEventArgs> SelectedDFNChangedEventHandler;

        internal object CopyPasteClipboard { get; set; }

        #endregion

        #region Constructor

        public DFN3DTool(Window parent,
                           Project proj,
                           Vector3D globaloffset,
                           IReadOnlyList<PropertyData> dfnPropertyData,
                           IList<DFN3DModel.DFNSetModel> dfns,
                           IList<string> usedDFNIDs,
                           DFN3DToolArgs args)
            : base(parent)
        {
            // Edit mode decides the window title and hides and disables the property buttons.
            IsEditMode = args.IsEditMode;

            _ToolArgs = args;

            // The view model is built and set as DataContext before InitializeComponent, so the
            // XAML bindings find it when the controls are created.
            _VM = new DFN3DToolViewModel(proj, globaloffset, dfnPropertyData, dfns, usedDFNIDs,
                                         args.SelectedSetID,
                                         args.DefaultBoxMin,
                                         args.DefaultBoxMax);
            this.DataContext = _VM;

            InitializeComponent();

            // WindowTitle reads IsEditMode, so that flag must be set first.
            Title = WindowTitle;

            PropertyButtons.IsEnabled = !IsEditMode;
            // Hidden, unlike Collapsed, keeps the buttons' layout space.
            PropertyButtons.Visibility = IsEditMode ? Visibility.Hidden : Visibility.Visible;

            // Needs CAD3DView, which exists only after InitializeComponent.
            View3D = new View3DViewModel(CAD3DView, this);

            //binding.. Note that most of the remaining logic is now implemented with thin event-handlers in the code-behind.
            //One could revisit this decision and implement more of the logic in the binding logic.
            DFNTreeListControl.SelectedItemChanged += DFNSelectedItemChanged;
            SelectedDFNChangedEventHandler += View3D.OnSelectedDFNChanged;
            // Multicast handlers run in subscription order, so the 3D view reacts to a property
            // change before OnVMPropertyChanged activates the owner window.
            _VM.PropertyChangedExtended += View3D.OnVMPropertyChanged;
            _VM.PropertyChangedExtended += OnVMPropertyChanged;
            // An empty property library cancels the tool here, but the wiring below still runs.
            IsProjectOK();

            //Wait for CAD3DView to be initialized
            CAD3DView.IsInitializeDone += ViewControlsInitializeDone;

            // Makes WPF re-query CanExecute so the command buttons reflect the new view model.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        public string WindowTitle
        {
            get
            {
                if (!IsEditMode)
                {
                    return "Define DFNs";
                }
                else
                {
                    return "Edit DFN";
                }
            }
        }

        public Units Units => _VM.Units;

        /// <summary>
        /// Only a ModelSpace3DControl sender sets the flag; once it is set, Initialize runs, and
        /// Initialize detaches this handler so it runs once.
        /// </summary>
        private void ViewControlsInitializeDone(object sender, EventArgs e)
        {
            if (sender is ModelSpace3DControl)
                IsCAD3DViewInitialized = true;
            if (IsCAD3DViewInitialized)
                Initialize();
        }

        private void Initialize()
        {
            // One-time
            CAD3DView.IsInitializeDone -= ViewControlsInitializeDone;

            // Restores the DFN named in the args when the view model can find it; otherwise the
            // tree keeps the item DFNsLoaded picked.
            if (_ToolArgs != null
                && _VM.TryGetDFN(_ToolArgs.SelectedDFNID, out DFNSetViewModel initialDFN)
                )
            {
                //reset selection to what was in args
                DFNTreeListControl.SelectedItem = initialDFN;
            }

            // The selection is passed straight to View3D here, because selection changes made
            // before the CAD view was ready were ignored.
            DFNSetViewModel activeVM = _VM.GetDFNSetFrom(DFNTreeListControl.SelectedItem);
            View3D.Initialize(activeVM);

            ShowBoundingBox.IsChecked = true;

            //If the first DFN does not contain any DFN items, there is no need to execute code twice
            if (activeVM != null && !activeVM.DFNItems.Any())
            {
                View3D.ZoomFit();
            }
        }

        private void DFNsLoaded(object sender, RoutedEventArgs e)
        {
            // With no sets there is nothing to select or expand.
            if (!_VM.DFNSets.Any()) { return; }

            // Defaults to the first set only when nothing is selected; Initialize may later
            // replace it with the DFN from the args.
            if (DFNTreeListControl.SelectedItem is null)
            {
                DFNTreeListControl.SelectedItem = _VM.DFNSets.First();
            }

            DFNTreeListView.ExpandAllNodes();
        }

        /// <summary>
        /// Event invoked when DFNTreeView selection changes. Administer logic.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DFNSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(sender is TreeListControl) || (sender as TreeListControl).SelectedItems.Count <= 0
                || !IsCAD3DViewInitialized)
                return;

            // The view model takes the new selection before the steps below read its active set
            // and DFN (the tree's binding would pass it on only after this handler).
            _VM.ActiveDFN = e.NewItem;

            DFNSetViewModel oldVM = _VM.GetDFNSetFrom(e.OldItem);
            DFNSetViewModel activeVM = _VM.GetDFNSetFrom(e.NewItem);

            DFNViewModel oldActive = (e.OldItem is DFNViewModel) ? e.OldItem as DFNViewModel : null;
            DFNViewModel active = (e.NewItem is DFNViewModel) ? e.NewItem as DFNViewModel : null;

            // Carries both the set and the DFN, before and after; when the item is a set rather
            // than a DFN, the DFN fields are null.
            SelectedDFNChangedEventArgs newArgs = new SelectedDFNChangedEventArgs(oldVM, activeVM, oldActive, active);

            // Leaving a set cancels its section view; moving between DFNs inside one set keeps it.
            if (oldVM != activeVM) { _VM.CancelActiveSectionView(); }

            // Only reached when the selection moves to a different set. oldVM and activeVM both
            // come from the tree's old and new items, so the first selection change, which has no
            // old item, has a null oldVM and skips the checks on the set being left.
            if (oldVM != activeVM && oldVM != null && oldVM.HasError)
            {
                // The warning only informs the user; the selection still moves to the new item.
                _ = DXMessageBox.Show("There are errors in the parameters defining the DFNs in " + oldVM.Name + ". Please " +
                                 "correct.", "Errors", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (oldVM != activeVM && oldVM != null && oldVM.HasChangesPending && !oldVM.HasError)
            {
                // Example: leaving set A, which has pending changes and no errors. OK applies A's
                // changes and Cancel calls CancelWork, but in both cases the selection stays on
                // the new item.
                var result = DXMessageBox.Show("There are changes to " + oldVM.Name + " that will be applied.",
                                               "Pending changes",
                                               MessageBoxButton.OKCancel,
                                               MessageBoxImage.Information);
                if (result == MessageBoxResult.OK)
                {
                    oldVM.DoPendingChanges();
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    //cancel or error
                    _VM.CancelWork();
                }
            }

            // PreCancelWork runs only when the set being left, if any, has no work in progress and the
            // newly selected set has no errors. So background work started by DoPendingChanges
            // just above is not pre-cancelled.
            if (oldVM != activeVM && (oldVM == null || !oldVM.IsWork.InProgress) && !activeVM.HasError)
            {
                _VM.PreCancelWork();
            }

            // Listeners such as the 3D view are told only after the prompts and any
            // DoPendingChanges call.
            SelectedDFNChangedEventHandler?.Invoke(this, newArgs);

            ExpandSelectedDFN();
        }

        private void ExpandSelectedDFN()
        {
            // Looks up the node for the ActiveDFN that DFNSelectedItemChanged set, so this must
            // run after that assignment.
            TreeListNode selectedNode = DFNTreeListView.GetNodeByContent(_VM.ActiveDFN);
            if (selectedNode is null)
                return;

            if (!selectedNode.IsExpanded && selectedNode.HasChildren)
            {
                DFNTreeListView.ExpandNode(selectedNode.RowHandle);
            }

            DFNTreeListControl.RefreshData();
        }

        private void OnlyUsedPropertiesButton(object sender, EventArgs args)
        {
            DXMessageBox.Show("", "Coming Soon!", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MoveUpButtonHandler(object sender, RoutedEventArgs args)
        {
            DXMessageBox.Show("", "Coming Soon!", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MoveDownButtonHandler(object sender, RoutedEventArgs args)
        {
            DXMessageBox.Show("", "Coming Soon!", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns true only when no set has errors, an active set exists and it has no pending
        /// changes; otherwise it returns false, and in the pending case closing resumes in
        /// OnOKCloseBackgroundWorkDone.
        /// </summary>
        public bool DoCloseTool()
        {
            //Are the there any geometries with errors?
            var errors = _VM.DFNSets.Where(t => t.HasError).ToList();
            if (errors.Any())
            {
                // Example: invalid sets A and B give this header and a blank line, then A and B
                // each on its own line indented five spaces, then a blank line and the request to
                // correct.
                string mesg = "The following DFN(s) have invalid parameters:" + Environment.NewLine + Environment.NewLine;
                foreach (var geom in errors)
                {
                    mesg += "     " + geom.Name + Environment.NewLine;
                }
                mesg += Environment.NewLine;
                mesg += "Please correct before saving.";
                _ = DXMessageBox.Show(mesg, "Can not save DFN(s)", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }


            //this situation should never occur, but just in case
            if (_VM.ActiveSet is null)
            {
                _ = DXMessageBox.Show("One DFN must be selected.", "Unexpected error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            //because applying pending changes (if any) can take a while, lets perform work in background first before continuing
            if (_VM.ActiveSet.HasChangesPending)
            {
                // Listens for both the cancel event and the completion event, so closing continues
                // whichever way the background work ends.
                _VM.OnCancelBackgroundWorkDone += OnOKCloseBackgroundWorkDone;
                _VM.ActiveSet.OnBackgroundWorkDone += OnOKCloseBackgroundWorkDone;
                _VM.ActiveSet.DoPendingChanges();
                // False stops OnOKCloseDFNToolCmd here; the close is finished later by the
                // background-work handler.
                return false;
            }

            return true;
        }

        private void UpdateToolArgs()
        {
            // Refreshes the library before it is copied into the args.
            _VM.UpdateDFNLibrary();

            // Keyed by set ID: Item1 is whether the geometry changed and Item2 whether a property
            // changed; a repeated ID overwrites the earlier entry.
            Dictionary<string, Tuple<bool, bool>> changes = new Dictionary<string, Tuple<bool, bool>>();
            foreach (var dfn in _VM.DFNSets)
            {
                changes[dfn.ID] = Tuple.Create(dfn.HasGeometryChanged, dfn.HasPropertyChanged);
            }

            IList<PropertyData> newProps = GetNewPropertyData();
            // When the active item is a set rather than a DFN, the DFN ID passed is null.
            _ToolArgs.SetState(_VM.ActiveSet.ID, (_VM.ActiveDFN as DFNViewModel)?.ID,
                               changes, _VM.DFNLibrary.ToList(), newProps);
        }

        private void OnOKCloseBackgroundWorkDone(object sender, EventArgs e)
        {
            // Detached before updating the args, so a later background run of the same set does
            // not trigger another close.
            _VM.ActiveSet.OnBackgroundWorkDone -= OnOKCloseBackgroundWorkDone;
            UpdateToolArgs();

            // Closes as OK directly, without running DoCloseTool's checks again.
            OKButtonHandler(sender, new RoutedEventArgs());
        }

        private void OnVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Matches on substrings, so any property name containing either action description
            // brings focus back to the owner window.
            if (args.PropertyName.Contains(View3DViewModel.ActionType.REFRESH3DVIEW.GetDescription()) ||
                args.PropertyName.Contains(View3DViewModel.ActionType.CLEARVIEW.GetDescription()))
            {
                this.Owner.Activate();
                this.Owner.Focus();
            }
        }

        /// <summary>
        /// Created on first access and then cached.
        /// </summary>
        private RelayCommand _OKCloseDFNToolCmd;
        public RelayCommand OKCloseDFNToolCmd
        {
            get
            {
                if (_OKCloseDFNToolCmd is null)
                {
                    _OKCloseDFNToolCmd = new RelayCommand(p => OnOKCloseDFNToolCmd(p),
                                                    p => CanCloseDFNToolCmd(p));
                }
                return _OKCloseDFNToolCmd;
            }
        }

        private bool CanCloseDFNToolCmd(object parameter)
        {
            // Shared by OK and Cancel, so neither can close the window while the view model
            // reports work in progress.
            return !_VM.IsWorkInProgress;
        }

        private void OnOKCloseDFNToolCmd(object parameter)
        {
            if (!DoCloseTool())
                return;

            UpdateToolArgs();

            OKButtonHandler(this, new RoutedEventArgs());
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaches the handlers that the constructor added, before the CAD view and view model
            // are cleaned up.
            DFNTreeListControl.SelectedItemChanged -= DFNSelectedItemChanged;
            SelectedDFNChangedEventHandler -= View3D.OnSelectedDFNChanged;

            _VM.PropertyChangedExtended -= View3D.OnVMPropertyChanged;

            CAD3DView?.Cleanup();
            // Nulled after cleanup; the null-conditional calls guard later uses.
            CAD3DView = null;

            _VM?.CleanUp();
            this.DataContext = null;

            base.OnClosed(e);
        }

        private RelayCommand _CancelDFNToolCmd;
        public RelayCommand CancelDFNToolCmd
        {
            get
            {
                if (_CancelDFNToolCmd is null)
                {
                    _CancelDFNToolCmd = new RelayCommand(p => OnCancelDFNToolCmd(p),
                                                    p => CanCloseDFNToolCmd(p));
                }
                return _CancelDFNToolCmd;
            }
        }
        private void OnCancelDFNToolCmd(object parameter)
        {
            CancelButtonHandler(this, new RoutedEventArgs());
        }

        private void IsProjectOK()
        {
            // Called from the constructor; a null or empty library shows an error and cancels the
            // tool.
            var props = _VM.DFNPropertyLibrary.Items;
            if (props is null || !props.Any())
            {
                _ = DXMessageBox.Show("Unexpected error. At least 1 DFN property must be defined in project.", "Error",
                               MessageBoxButton.OK, MessageBoxImage.Error);

                OnCancelDFNToolCmd(null);
            }
        }

        private RelayCommand _ShowDFNPropertyDialogCmd;
        public RelayCommand ShowDFNPropertyDialogCmd
        {
            get
            {
                if (_ShowDFNPropertyDialogCmd is null)
                {
                    _ShowDFNPropertyDialogCmd = new RelayCommand(p => OnShowDFNPropertyDialog(p),
                                                    p => CanShowDFNPropertyDialog(p));
                }
                return _ShowDFNPropertyDialogCmd;
            }
        }

        private bool CanShowDFNPropertyDialog(object parameter)
        {
            return EditDFNPropertyEvent != null;
        }

        private void OnShowDFNPropertyDialog(object parameter)
        {
            // The parameter is the property-grid row that invoked the command; a row whose value
            // is not a PropertyData is ignored.
            var gridEditor = (parameter as DevExpress.Xpf.PropertyGrid.RowData);
            if (gridEditor is null || !(gridEditor.Value is PropertyData intialProp))
                return;

            // Passes the editor the current library and colour properties.
            _VM.UpdateDFNLibrary();
            var props = GetNewPropertyData();

            EditDFNPropertyArgs args = new EditDFNPropertyArgs(intialProp.ID, _VM.DFNLibrary.ToList(), props);

            EditDFNPropertyEvent?.Invoke(this, args);
            if (!args.IsEdited)
                return;

            // The library is replaced even when the active item is a set or the chosen property is
            // unchanged; only the assignment below depends on those cases.
            _VM.SetDFNPropertyLibrary(args.NewPropertyLibrary);

            if (_VM.ActiveDFN is DFNSetViewModel)
                return;

            // Nothing is reassigned when there is no final choice or it has the same UID as the
            // initial one.
            if (string.IsNullOrEmpty(args.FinalPropertyUID) || string.Equals(args.InitialPropertyUID, args.FinalPropertyUID))
                return;

            if (!_VM.DFNPropertyLibrary.GetProperty(args.FinalPropertyUID, out PropertyData finalProp))
                return;

            // A cross-jointed DFN has three property slots, and the row's path picks one, with
            // Bedding tested first; a path matching none of them changes nothing.
            if (_VM.ActiveDFN is CrossJointedDFNViewModel xyzSet)
            {
                if (gridEditor.FullPath.Contains("BeddingProperty"))
                {
                    xyzSet.BeddingProperty = finalProp;
                }
                else if (gridEditor.FullPath.Contains("CrossJoint1Property"))
                {
                    xyzSet.CrossJoint1Property = finalProp;
                }
                else if (gridEditor.FullPath.Contains("CrossJoint2Property"))
                {
                    xyzSet.CrossJoint2Property = finalProp;
                }
            }
            else if (_VM.ActiveDFN is DFNViewModel xSet)
            {
                xSet.DFNProperty = finalProp;
            }
        }

        private IList<PropertyData> GetNewPropertyData()
        {
            // Only ColourPropertyData items are sent on as the new property data.
            return _VM.DFNPropertyLibrary.Items.Where(p => p is ColourPropertyData).ToList();
        }

        private void ShowBoundingBoxCheckedChanged(object sender, ItemClickEventArgs e)
        {
            DFNSetViewModel set = _VM.ActiveSet;
            if (set is null)
                return;

            // Reads the state from the clicked item; anything other than a BarCheckItem counts as
            // unchecked.
            bool IsChecked = (e.Item as BarCheckItem)?.IsChecked ?? false;
            View3D?.ShowBoundingBox(IsChecked, set);
        }
    }

    /// <summary>
    /// Labels tree items: a set shows its name, a DFN shows its collection and name, and any other
    /// value gives null.
    /// </summary>
    internal class DFNNameConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is DFNSetViewModel || value is DFNViewModel))
            {
                return null;
            }
            else
            {
                DFNSetViewModel dfnSet = value as DFNSetViewModel;
                if (dfnSet != null)
                {
                    return dfnSet.Name;
                }

                DFNViewModel dfn = value as DFNViewModel;
                if (dfn != null)
                {
                    // Example: a DFN named J1 in collection Joints is shown as "Joints: J1".
                    return dfn.CollectionName + ": " + dfn.Name;
                }
            }
            return "<unknown>";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gives an empty array instead of converting the text back, so the binding works one
            // way only.
            return new object[] { };
        }
    }

    internal class DFNRowTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DFNSetTemplate { get; set; }
        public DataTemplate ImportDFNTemplate { get; set; }
        public DataTemplate StochasticDFNTemplate { get; set; }
        public DataTemplate SimpleTemplate { get; set; }

        /// <summary>
        /// The template for a set, an imported DFN, a stochastic DFN, or anything else.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The checks run in this order, so an item matching more than one type gets the first
            // matching template, and an unmatched item gets SimpleTemplate.
            if (item is DFNSetViewModel)
                return DFNSetTemplate;
            if (item is ImportDFNViewModel)
                return ImportDFNTemplate;
            if (item is StochasticDFNViewModel)
                return StochasticDFNTemplate;
            return SimpleTemplate;
        }
    }
}
