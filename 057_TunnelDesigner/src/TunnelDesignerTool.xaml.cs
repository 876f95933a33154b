/*
 * Hosts the tunnel design window: it builds a TunnelToolViewModel from the project, property data
 * and tunnel library, and shows a tree of designs beside a 2D drawing control and a 3D view. Setup
 * is deferred until both CAD controls report they are ready; only then are the views initialized
 * and view-model changes followed. Each tree selection change is packed into one event argument
 * and sent to both the 2D and 3D view models, and the selected item's type decides which view is
 * brought to the front. The property commands raise public events for the host to handle, then
 * refresh the cached library and assign any newly chosen property. While drawing, the tree,
 * buttons, OK/Cancel and tab switching are locked. OK validates every tunnel, then writes the
 * results back into the argument object.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CADModelSpace;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Tooler;
using Tooler.Utils;
using devDept.Geometry;
using System.Reflection;

namespace TunnelDesigner
{
    /// <summary>
    /// Interaction logic for TunnelDesignerTool.xaml
    /// </summary>
    public partial class TunnelDesignerTool
        : ToolWindow
    {
        /// <summary>
        /// Chooses which of a material sequence's two slots OnShowMaterialDialog reads and
        /// replaces: DEFAULT uses DefaultMaterial, BACKFILL uses BackfillDefaultMaterial.
        /// </summary>
        private enum MaterialUseType
        {
            DEFAULT,
            BACKFILL
        }

        /// <summary>
        /// Set by ViewControlsInitializeDone as each CAD control reports readiness. Initialize runs
        /// once both are true, and selection changes are ignored until then.
        /// </summary>
        private bool IsDraw2DControlInitialized;
        private bool IsCAD3DViewInitialized;

        /// <summary>
        /// Backing fields for the command properties below. Each is created on first access, so
        /// bindings get the same instance every time.
        /// </summary>
        private RelayCommand _ShowDefaultMaterialDialog;
        private RelayCommand _ShowBackfillMaterialDialog;
        private RelayCommand _ShowBoltDialog;
        private RelayCommand _ShowLiningDialog;
        private RelayCommand _ShowBeamDialog;
        private RelayCommand _HelpCmd;

        /// <summary>
        /// Fixed at construction from the args. It decides the title, whether the property buttons
        /// are shown, and which library update OK performs.
        /// </summary>
        public bool IsEditMode { get; private set; }
        public string WindowTitle
        {
            get { return IsEditMode ? "Edit Tunnel" : "Tunnel Designer"; }
        }
        private string _Help_Page_Link { get; set; } = "";


        /// <summary>
        /// The order of steps matters. DataContext is set before InitializeComponent so XAML
        /// bindings find the view model. The 2D and 3D view models are created afterwards because
        /// they wrap the controls that InitializeComponent creates. The IsInitializeDone
        /// subscriptions start the deferred Initialize.
        /// </summary>
        public TunnelDesignerTool(Window parent, StagedProject proj,
            devDept.Geometry.Vector3D globalOffset, TunnelPropertyData props, IList<TunnelDesignModel> tunnellib,
            TunnelToolArgs args, string help_url = "")
            : base(parent)
        {
            IsEditMode = args.IsEditMode;

            _ViewArgs = args;
            _VM = new TunnelToolViewModel(proj, props, tunnellib);
            _Help_Page_Link = help_url;

            DataContext = _VM;
            InitializeComponent();

            Title = WindowTitle;
            

            // In edit mode the property buttons are hidden and disabled. ResumeDefaultMode applies
            // the same !IsEditMode rule again when drawing ends.
            PropertyButtons.IsEnabled = !IsEditMode;
            PropertyButtons.Visibility = IsEditMode ? Visibility.Hidden : Visibility.Visible;

            View2D = new View2DViewModel(CAD2DDraw);
            View3D = new View3DViewModel(CAD3DView);

            TunnelDesignsTreeListControl.SelectedItemChanged += TunnelDesignSelectedItemChanged;
            // Both view models listen to the same private event, so one tree selection updates
            // both views together. OnClosed removes these subscriptions.
            SelectedTunnelDesignChangedEventHandler += View2D.OnSelectedTunnelDesignChanged;
            SelectedTunnelDesignChangedEventHandler += View3D.OnSelectedTunnelDesignChanged;
            SequencingTabControl.SelectionChanging += SequencingTabControlSelectionChanging;

            KeyUp += this.OnKeyUp;

            // Both controls report through one handler, which tells them apart by their control
            // type.
            CAD2DDraw.IsInitializeDone += ViewControlsInitializeDone;
            CAD3DView.IsInitializeDone += ViewControlsInitializeDone;
            // Asks WPF to re-query CanExecute, so the property commands pick up whether the host
            // has subscribed to the edit events.
            CommandManager.InvalidateRequerySuggested();
            ResizeMode = ResizeMode.CanResizeWithGrip;

            // Shows an error box when the property library does not pass IsOK. The constructor
            // carries on either way.
            IsProjectOK();
        }

        /// <summary>
        /// Creates a hidden, zero-size DataSheetWindow with no taskbar entry and no activation, on
        /// its own thread, and has it close itself from its Loaded handler. An application-wide
        /// property flag lets this happen at most once per application.
        /// </summary>
        private void PreloadSpreadsheet()
        {
            // loading devx spreadsheet takes a while and since it is always used it makes
            // sense to preload it while the UI is initializing.

            if (Application.Current.Properties.Contains("loaded_sreadsheet_dlls"))
                return;

            // The flag is set before the thread starts, so a second call made while a preload is
            // still running also returns early.
            Application.Current.Properties["loaded_sreadsheet_dlls"] = true;

            Thread t = new Thread(() =>
            {
                var win = new DataSheetWindow(null, "Tunnel Path");
                win.Loaded += (s, ee) => ((DataSheetWindow)s).Close();
                win.Visibility = Visibility.Hidden;
                win.ShowInTaskbar = false;
                win.ShowActivated = false;
                win.WindowStyle = System.Windows.WindowStyle.None;
                win.Width = 0;
                win.Height = 0;
                win.Show();
            });

            // WPF windows can only be created on a single-threaded apartment thread; without this
            // the window constructor would throw.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public Units Units
        {
            get
            {
                return _VM.Units;
            }
        }

        TunnelToolViewModel _VM { get; set; }

        private TunnelToolArgs _ViewArgs { get; set; }

        private View2DViewModel View2D { get; set; }
        private View3DViewModel View3D { get; set; }
        private event EventHandler<SelectedTunnelChangedEventArgs> SelectedTunnelDesignChangedEventHandler;

        public event EventHandler EditMaterialPropertyEvent;

        public event EventHandler EditLiningPropertyEvent;

        public event EventHandler EditBoltPropertyEvent;

        public event EventHandler EditPileForepolePropertyEvent;

        public event EventHandler EditBeamPropertyEvent;

        /// <summary>
        /// ToList makes a new list on each read, so later additions to or removals from the view
        /// model's library do not show in a list already returned. The design objects themselves
        /// are shared, not copied.
        /// </summary>
        public IReadOnlyList<TunnelDesignModel> UpdatedTunnelDesigns
        {
            get
            {
                return _VM.TunnelLibrary.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Pushes pending edits into the library through UpdateTunnelLibrary before taking the
        /// snapshot. Unlike the OK path, it does this the same way in edit mode.
        /// </summary>
        public IReadOnlyList<TunnelDesignModel> ExplicityUpdateAndGetTunnelDesigns()
        {
            _VM.UpdateTunnelLibrary();
            return UpdatedTunnelDesigns;
        }

        public object CopyPasteClipboard { get; set; }

        /// <summary>
        /// Whichever control finishes first only sets its flag. For example, if the 3D view reports
        /// first, nothing else happens; when the 2D control follows, both flags are true and
        /// Initialize runs.
        /// </summary>
        private void ViewControlsInitializeDone(object sender, EventArgs e)
        {
            if (sender is TDModelSpace2D.TD2DModelSpaceControl)
                IsDraw2DControlInitialized = true;
            if (sender is TDModelSpace3D.TD3DModelSpaceControl)
                IsCAD3DViewInitialized = true;

            if (IsDraw2DControlInitialized && IsCAD3DViewInitialized)
            {
                Initialize();
            }
        }

        /// <summary>
        /// One-time setup after both controls are ready. It sets the help URL on both controls and
        /// starts with the 2D view shown. It selects the tunnel requested in the args, initializes
        /// both views with the current selection, and only then listens for draw-mode changes, so
        /// those handlers always find initialized views.
        /// </summary>
        private void Initialize()
        {
            // Unsubscribing here keeps Initialize to a single run even if a control reports
            // readiness again.
            CAD2DDraw.IsInitializeDone -= ViewControlsInitializeDone;
            CAD3DView.IsInitializeDone -= ViewControlsInitializeDone;

            CAD2DDraw.SetHelpURL(_Help_Page_Link);
            CAD3DView.SetHelpURL(_Help_Page_Link);


            CAD3DView.Visibility = Visibility.Hidden;
            CAD2DDraw.Visibility = Visibility.Visible;

            // select default Tunnel Design Model
            // this will trigger
            // SelectedTunnelDesignChanged 
            // event and View2D, View3D initialize method.

            if (_ViewArgs != null &&
                _ViewArgs.SelectedTunnel != null &&
                _VM.TryGetTunnelDesign(_ViewArgs.SelectedTunnel.ID, out var tdesign))
            {
                // Setting SelectedItem raises SelectedItemChanged, and because both ready flags
                // are now set, the view event fires. A tunnel whose ID is not in the library
                // leaves the tree's current selection in place.
                TunnelDesignsTreeListControl.SelectedItem = tdesign;
            }

            // Resolves the selected tree item to a TunnelViewModel, which both views are
            // initialized with.
            var archPath = _VM.GetTunnelDesignFrom(TunnelDesignsTreeListControl.SelectedItem);

            View2D.Initialize(archPath);
            View3D.Initialize(archPath);

            _VM.PropertyChanged += _VM_PropertyChanged;
        }

        /// <summary>
        /// Escape cancels the 2D control's current drawing action, but only while in DRAW mode.
        /// Other keys, and Escape in DEFAULT mode, are ignored.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (Mode != ActionMode.DRAW)
                return;

            switch (e.Key)
            {
                case Key.Escape:
                    CAD2DDraw.CancelAction();
                    break;
            }
        }

        /// <summary>
        /// Once the tree has loaded, it selects the first tunnel if nothing is selected and then
        /// expands the active node. With an empty tunnel list it does nothing.
        /// </summary>
        private void TunnelDesignsLoaded(object sender, RoutedEventArgs e)
        {
            if (!_VM.TunnelItems.Any())
                return;

            // A selection already made by Initialize from the args is kept.
            if (TunnelDesignsTreeListControl.SelectedItem == null)
                TunnelDesignsTreeListControl.SelectedItem = _VM.TunnelItems.First();

            ExpandSelectedTunnelDesign();
        }

        private void TunnelDesignSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Ignored when the sender is not a TreeListControl or nothing is selected.
            if (!(sender is TreeListControl treeListControl) || 
                    treeListControl.SelectedItems.Count <= 0)
                return;

            // Changes arriving before both controls are ready are dropped. Initialize later sets
            // up both views from whatever is selected at that moment.
            if (!IsDraw2DControlInitialized || !IsCAD3DViewInitialized)
                return;

            TunnelViewModel stopPreviewIn3d = _VM.GetTunnelDesignFrom(e.OldItem);
            TunnelViewModel startPreviewIn3d = _VM.GetTunnelDesignFrom(e.NewItem);

            // The sequence fields are filled only for sequence items. For example, moving from a
            // sequence to a tunnel node gives s_old = that sequence and s_new = null, so the views
            // can stop the old support preview.
            SequenceViewModel stopSupportPreviewIn3d = (e.OldItem is SequenceViewModel)
                ? e.OldItem as SequenceViewModel : null;
            SequenceViewModel startSupportPreviewIn3d = (e.NewItem is SequenceViewModel)
                ? e.NewItem as SequenceViewModel : null;

            var s = new SelectedTunnelChangedEventArgs(
                               t_old: stopPreviewIn3d,
                               t_new: startPreviewIn3d,
                               s_old: stopSupportPreviewIn3d,
                               s_new: startSupportPreviewIn3d,
                               pause_view_updates:_VM.PauseViewUpdates);

            // Preview designs are attached after construction so both views get the same list
            // along with the selection.
            s.Previews = _VM.GetPreviewDesigns();

            SelectedTunnelDesignChangedEventHandler?.Invoke(this, s);

            // bring CAD2DDraw or CAD3DView to Front
            // depending on which item is selected in LHS UI
            if (e.NewItem != null)
            {
                // Profile items show the 2D view, path items the 3D view, and BCS sequences the 2D
                // view. Any other item type leaves the layout as it is, and in split view these
                // calls change nothing.
                if (e.NewItem is ProfileGeometryViewModel)
                    View2DToFront();
                else if (e.NewItem is PathGeometryViewModel)
                    View3DToFront();
                else if (e.NewItem is BCSSequenceViewModel)
                {
                    View2DToFront();
                }

            }

            // The "preview in 3D" check item mirrors the selected tunnel's flag. For a sequence it
            // uses the owning tunnel through TunnelVM.
            if(e.NewItem is TunnelViewModel)
            {
                var ttvms = e.NewItem as TunnelViewModel;
                PreviewIn3DBarCheckItem.IsChecked = ttvms.IsShownIn3DView;
            } else if(e.NewItem is SequenceViewModel)
            {
                SequenceViewModel ttvms = e.NewItem as SequenceViewModel;
                PreviewIn3DBarCheckItem.IsChecked = ttvms.TunnelVM.IsShownIn3DView;
            }


            ExpandSelectedTunnelDesign();
        }

        /// <summary>
        /// Finds the tree node for the active sequence and expands it when it is collapsed. Tunnel
        /// nodes are left closed unless they have a profile with a defined outer boundary. When no
        /// node is found, nothing happens, not even a refresh.
        /// </summary>
        private void ExpandSelectedTunnelDesign()
        {
            var node = TunnelDesignsTreeListView.GetNodeByContent(_VM.ActiveSequence);
            if (node == null)
                return;

            // don't expand closed tunnels
            if (node.Content is TunnelViewModel)
            {
                var tvm = node.Content as TunnelViewModel;
                if (tvm.Profile == null)
                    return;

                if (!tvm.Profile.IsOuterDefined)
                    return;
            }

            // Only collapsed nodes are expanded. A collapsed profile or path geometry node is
            // expanded even without children; a collapsed node of any other type is expanded only
            // if it has children.
            if (!node.IsExpanded)
            {
                if (node.HasChildren ||
                      node.Content is ProfileGeometryViewModel ||
                      node.Content is PathGeometryViewModel)
                {
                    TunnelDesignsTreeListView.ExpandNode(node.RowHandle);

                }
            }
            // Runs whenever a node was found, even if nothing was expanded.
            TunnelDesignsTreeListControl.RefreshData();
        }

        /// <summary>
        /// Blocks tab switching while drawing, so the sequence being drawn cannot change
        /// mid-action.
        /// </summary>
        private void SequencingTabControlSelectionChanging(object sender, TabControlSelectionChangingEventArgs e)
        {
            if (Mode == ActionMode.DRAW)
                e.Cancel = true;
        }

        private void AddButtonHandler(object sender, RoutedEventArgs args)
        {
            _VM.AddNewDesign();
        }

        private void DeleteButtonHandler(object sender, RoutedEventArgs args)
        {
            // DeleteDesign returns false when it refuses to delete; the message covers both
            // refusal cases, the last remaining design and a design in use.
            if (!_VM.DeleteDesign())
            {
                DXMessageBox.Show("There must be at least one tunnel design. " + Environment.NewLine + " Otherwise, if the tunnel design in use, it can not be deleted at the moment.", "Can not delete.", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void OnlyUsedPropertiesButton(object sender, EventArgs args)
        {
            // IsChecked is a nullable bool, so null counts as unchecked. While only used designs
            // are shown, Add and Delete are disabled.
            if (filterButton.IsChecked != null && filterButton.IsChecked == true)
            {
                AddButton.IsEnabled = false;
                deleteButton.IsEnabled = false;

                _VM.ShowOnlyUsedDesigns();
            }
            else
            {
                AddButton.IsEnabled = true;
                deleteButton.IsEnabled = true;

                _VM.ShowAllDesigns();
            }
        }

        private void MoveUpButtonHandler(object sender, RoutedEventArgs args)
        {
            DXMessageBox.Show("", "Coming Soon!", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        private void MoveDownButtonHandler(object sender, RoutedEventArgs args)
        {
            DXMessageBox.Show("", "Coming Soon!", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        private void CopyButtonHandler(object sender, EventArgs args)
        {
            // Copying needs an active design. Without one the user is told, and nothing is copied.
            if(_VM.ActiveTunnelDesign == null)
            {
                DXMessageBox.Show("Please select a tunnel design from which to copy.", "Copy", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            _VM.CopyDesign();
        }

        private void CustomOkayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Validation comes first, and any tunnel with HasError blocks saving. For example,
            // tunnels named A and B give the header, a blank line, two indented name lines, a
            // blank line and the instruction.
            var invalidTunnelDesigns = _VM.TunnelItems.Where(t => t.HasError()).ToList();
            if (invalidTunnelDesigns.Any())
            {
                string msg = "The following tunnels have invalid geometry:" + Environment.NewLine + Environment.NewLine;
                foreach(var tunnel in invalidTunnelDesigns)
                {
                    msg += "     " + tunnel.Name + Environment.NewLine;
                }
                msg += Environment.NewLine;
                msg += "Please correct before saving.";

                DXMessageBox.Show(msg, "Can not save Tunnels", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Edit mode and create mode write back through different view-model methods.
            if(IsEditMode)
            {
                var success = _VM.UpdateEditedTunnelLibrary();
            } else
            {
                var success = _VM.UpdateTunnelLibrary();
            }

            // _ViewArgs is the object the caller passed in, so the caller reads the results from
            // it. SelectedTunnel becomes null when no design is active.
            _ViewArgs.SelectedTunnel = _VM.ActiveTunnelDesign?.TunnelM;
            _ViewArgs.UpdatedTunnelLibrary = UpdatedTunnelDesigns;


            // Both views stop listening before the base OK handling runs. The cancel path does the
            // same.
            View2D.DetachListeners();
            View3D.DetachListeners();

            base.OKButtonHandler(sender, args);
        }

        /// <summary>
        /// Removes the handlers attached in the constructor, then cleans up both CAD controls and
        /// the view model. Nulling the control references and DataContext drops this window's hold
        /// on them and on the bindings.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            TunnelDesignsTreeListControl.SelectedItemChanged -= TunnelDesignSelectedItemChanged;

            SelectedTunnelDesignChangedEventHandler -= View2D.OnSelectedTunnelDesignChanged;
            SelectedTunnelDesignChangedEventHandler -= View3D.OnSelectedTunnelDesignChanged;

            SequencingTabControl.SelectionChanging -= SequencingTabControlSelectionChanging;

            CAD2DDraw?.CleanUp();
            CAD3DView?.CleanUp();
            CAD3DView = null;
            CAD2DDraw = null;
            _VM?.CleanUp();
            DataContext = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// Cancel only detaches the view listeners; neither the library nor _ViewArgs is updated.
        /// </summary>
        private void CustomCancelButtonHandler(object sender, RoutedEventArgs args)
        {
            View2D.DetachListeners();
            View3D.DetachListeners();

            base.CancelButtonHandler(sender, args);
        }


        private void CAD3DViewButton_Click(object sender, RoutedEventArgs e)
        {
            View3DToFront();
        }

        private void CAD2DViewButton_Click(object sender, RoutedEventArgs e)
        {
            View2DToFront();
        }

        /// <summary>
        /// Puts the 2D control in the top row and the 3D view in the bottom row, with both visible.
        /// The checked Split button makes View2DToFront and View3DToFront return without changes.
        /// </summary>
        private void SplitViewButton_Click(object sender, RoutedEventArgs e)
        {
            Grid.SetRow(CAD2DDraw, 0);
            Grid.SetRow(CAD3DView, 1);
            Grid.SetRowSpan(CAD2DDraw, 1);
            Grid.SetRowSpan(CAD3DView, 1);
            CAD2DDraw.Visibility = Visibility.Visible;
            CAD3DView.Visibility = Visibility.Visible;
            SplitViewButton.IsChecked = true;
        }

        private bool IsProjectOK()
        {
            bool isOK = _VM.PropertyLibrary.IsOK();
            if (!isOK)
            {
                DXMessageBox.Show(
                            "Unexpected error. The project or its properties is not defined correctly.",
                            "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return isOK;
        }

        /// <summary>
        /// CanExecute is true only while the host is subscribed to EditMaterialPropertyEvent. The
        /// command parameter must be a MaterialSequenceViewModel, otherwise execution does nothing.
        /// </summary>
        public RelayCommand ShowDefaultMaterialDialog
        {
            get
            {
                if (_ShowDefaultMaterialDialog == null)
                {
                    _ShowDefaultMaterialDialog = new RelayCommand(
                            (p) => { OnShowMaterialDialog(p, MaterialUseType.DEFAULT); },
                            (p) => { return CanShowMaterialDialog(p); }
                        );
                }
                return _ShowDefaultMaterialDialog;
            }
        }

        private bool CanShowMaterialDialog(object parameter)
        {
            return EditMaterialPropertyEvent != null;
        }

        /// <summary>
        /// The host handles the event and fills in args. If nothing was edited, it stops. Otherwise
        /// the material library cache is replaced even when the choice is unchanged. A different,
        /// non-empty final UID is looked up and stored in the slot chosen by use. For example,
        /// initial "m1" and final "m2" assigns the m2 material; final "m1" only refreshes the
        /// library.
        /// </summary>
        private void OnShowMaterialDialog(object parameter, MaterialUseType use)
        {
            if (!(parameter is MaterialSequenceViewModel mat))
                return;

            var defaultMaterial = use == MaterialUseType.BACKFILL ? mat.BackfillDefaultMaterial : mat.DefaultMaterial;
            var args = new EditPropertyDataEventArgs(defaultMaterial.ID);
            EditMaterialPropertyEvent?.Invoke(this, args);

            if (!args.IsEdited)
                return;


            // update cached items
            _VM.SetMaterialLibrary(args.NewPropertyLibrary);


            // did the user pick a new material UID?
            // if so update the sequence with the material property in cache
            if (string.IsNullOrEmpty(args.FinalPropertyUID) || String.Equals(args.InitialPropertyUID, args.FinalPropertyUID))
                return;

            
            // The lookup runs after the cache update above. If the UID is not found, the sequence
            // keeps its current material.
            if (!_VM.PropertyLibrary.MaterialLibrary.GetProperty<MaterialProperty>(args.FinalPropertyUID, out var newMaterial))
                return;

            // update user choice
            if(use == MaterialUseType.DEFAULT)
            {
                mat.DefaultMaterial  = newMaterial;
            } else if( use == MaterialUseType.BACKFILL)
            {
                mat.BackfillDefaultMaterial = newMaterial;
            }

        }

        /// <summary>
        /// Same rules as ShowDefaultMaterialDialog, but it edits the backfill slot.
        /// </summary>
        public RelayCommand ShowBackfillMaterialDialog
        {
            get
            {
                if (_ShowBackfillMaterialDialog == null)
                {
                    _ShowBackfillMaterialDialog = new RelayCommand(
                            (p) => { OnShowMaterialDialog(p, MaterialUseType.BACKFILL); },
                            (p) => { return CanShowMaterialDialog(p); }
                        );
                }
                return _ShowBackfillMaterialDialog;
            }
        }

        /// <summary>
        /// Enabled only while the host is subscribed to EditBoltPropertyEvent.
        /// </summary>
        public RelayCommand ShowBoltDialog
        {
            get
            {
                if (_ShowBoltDialog == null)
                {
                    _ShowBoltDialog = new RelayCommand(
                            (p) => { OnShowBoltDialog(p); },
                            (p) => { return CanShowBoltDialog(p); }
                        );
                }
                return _ShowBoltDialog;
            }
        }

        private bool CanShowBoltDialog(object parameter)
        {
            return EditBoltPropertyEvent != null;
        }
        /// <summary>
        /// Follows the same flow as the material dialog for a BCS sequence's bolt_prop. It
        /// refreshes the Bolt support library whenever the host reports an edit, and assigns the
        /// bolt looked up by the new UID only when that UID differs from the initial one and is
        /// found.
        /// </summary>
        private void OnShowBoltDialog(object parameter)
        {
            if(!(parameter is BCSSequenceViewModel bolt))
                return;

            var data = bolt.bolt_prop;

            var args = new EditPropertyDataEventArgs(data.ID);

            // Raise Event with argument, Main file App will listens and do the UI things
            EditBoltPropertyEvent?.Invoke(this, args);


            if (!args.IsEdited)
                return;

            // update cached items, so the dialog will reload from cache
            // with new items
            _VM.SetSupportLibrary(BCSType.Bolt, args.NewPropertyLibrary);

            
            // did the user pick a new bolt UID?
            // if so update the sequence with the bolt property in cache
            if (String.IsNullOrEmpty(args.FinalPropertyUID) || String.Equals(args.InitialPropertyUID, args.FinalPropertyUID))
                return;

            if (!_VM.PropertyLibrary.BoltLibrary.GetProperty<BoltData>(args.FinalPropertyUID, out var FinalP))
                return;

            // update user choice
            bolt.bolt_prop = FinalP;

        }

        /// <summary>
        /// Enabled only while the host is subscribed to EditLiningPropertyEvent.
        /// </summary>
        public RelayCommand ShowLiningDialog
        {
            get
            {
                if (_ShowLiningDialog == null)
                {
                    _ShowLiningDialog = new RelayCommand(
                            (p) => { OnShowLiningDialog(p); },
                            (p) => { return CanShowLiningDialog(p); }
                        );
                }
                return _ShowLiningDialog;
            }
        }

        private bool CanShowLiningDialog(object parameter)
        {
            return EditLiningPropertyEvent != null;
        }
        /// <summary>
        /// Same flow as the bolt dialog, applied to liner_prop and the Liner support library. An
        /// empty or unchanged final UID, or one missing from LiningLibrary, leaves the sequence's
        /// lining as it was.
        /// </summary>
        private void OnShowLiningDialog(object parameter)
        {
            if (!(parameter is BCSSequenceViewModel lining))
                return;

            var data = lining.liner_prop;
            var args = new EditPropertyDataEventArgs(data.ID);

            // Raise Event with argument, Main file App will listens and do the UI things
            EditLiningPropertyEvent?.Invoke(this, args);

            if (!args.IsEdited)
                return;

            // update cached items, so the dialog will reload from cache
            // with new items
            _VM.SetSupportLibrary(BCSType.Liner, args.NewPropertyLibrary);


            // did the user pick a new lining UID?
            // if so update the sequence with the lining property in cache
            if (String.IsNullOrEmpty(args.FinalPropertyUID) || String.Equals(args.InitialPropertyUID, args.FinalPropertyUID))
                return;

            if (!_VM.PropertyLibrary.LiningLibrary.GetProperty<LiningData>(args.FinalPropertyUID, out var FinalP))
                return;

            // update user choice
            lining.liner_prop = FinalP;

        }
        /// <summary>
        /// Enabled only while the host is subscribed to EditBeamPropertyEvent.
        /// </summary>
        public RelayCommand ShowBeamDialog
        {
            get
            {
                if (_ShowBeamDialog == null)
                {
                    _ShowBeamDialog = new RelayCommand(
                            (p) => { OnShowBeamDialog(p); },
                            (p) => { return CanShowBeamDialog(p); }
                        );
                }
                return _ShowBeamDialog;
            }
        }

        private bool CanShowBeamDialog(object parameter)
        {
            return EditBeamPropertyEvent != null;
        }
        /// <summary>
        /// Same flow as the bolt dialog, applied to beam_prop and the Beam support library. The
        /// beam is only replaced when BeamLibrary contains the new UID.
        /// </summary>
        private void OnShowBeamDialog(object parameter)
        {
            if (!(parameter is BCSSequenceViewModel beam))
                return;

            var data = beam.beam_prop;
            var args = new EditPropertyDataEventArgs(data.ID);

            // Raise Event with argument, Main file App will listens and do the UI things
            EditBeamPropertyEvent?.Invoke(this, args);

            if (!args.IsEdited)
                return;

            // update cached items, so the dialog will reload from cache
            // with new items
            _VM.SetSupportLibrary(BCSType.Beam, args.NewPropertyLibrary);


            // did the user pick a new beam UID?
            // if so update the sequence with the beam property in cache
            if (String.IsNullOrEmpty(args.FinalPropertyUID) || String.Equals(args.InitialPropertyUID, args.FinalPropertyUID))
                return;


            if (!_VM.PropertyLibrary.BeamLibrary.GetProperty<BeamData>(args.FinalPropertyUID, out var FinalP))
                return;

            // update user choice
            beam.beam_prop = FinalP;

        }

        /// <summary>
        /// Always executable; OnHelp itself does nothing without a help link.
        /// </summary>
        public RelayCommand HelpCommand
        {
            get
            {
                if (_HelpCmd == null)
                {
                    _HelpCmd = new RelayCommand(
                            (p) => { OnHelp(p); },
                            (p) => { return true; }
                        );
                }
                return _HelpCmd;
            }
        }

        void OnHelp(object c)
        {
            if (String.IsNullOrEmpty(_Help_Page_Link))
                return;

            Process.Start("https://" + _Help_Page_Link);
        }

        /// <summary>
        /// Matches on substrings of the property name, so any name containing "DrawMode" goes to
        /// the first branch. Draw mode is on if either the profile or the path of the active design
        /// is drawing. The handler dereferences ActiveTunnelDesign, Profile and Path directly, so
        /// it expects an active design whenever these properties change.
        /// </summary>
        void _VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Contains("DrawMode") || e.PropertyName.Contains("DrawMode"))
            {
                if (_VM.ActiveTunnelDesign.Profile.DrawMode || _VM.ActiveTunnelDesign.Path.DrawMode)
                {
                    EnableDrawMode();
                }
                else
                {
                    ResumeDefaultMode();
                }
            }

            else if (e.PropertyName.Contains("DrawPointMode"))
            {
                if (_VM.ActiveTunnelDesign.Profile.DrawPointMode)
                {
                    EnableDrawMode();
                }
                else
                {
                    ResumeDefaultMode();
                }
            }
        }

        /// <summary>
        /// Either DRAW or DEFAULT. OnKeyUp and the tab-change guard read it.
        /// </summary>
        internal ActionMode Mode { get; private set; }

        /// <summary>
        /// Locks the tree, the sequence heading, the property buttons and OK/Cancel so only the
        /// drawing area stays usable. It then brings the 2D view forward, which changes nothing in
        /// split view.
        /// </summary>
        void EnableDrawMode()
        {
            Mode = ActionMode.DRAW;
            TunnelDesignsTreeListControl.IsEnabled = false;
            SequenceHeading.IsEnabled = false;
            PropertyButtons.IsEnabled = false;
            OkayCancelButtonStackPanel.IsEnabled = false;
            View2DToFront();
        }

        /// <summary>
        /// Undoes EnableDrawMode, except that the property buttons stay disabled in edit mode. The
        /// tab control's layout and view properties are then refreshed.
        /// </summary>
        void ResumeDefaultMode()
        {
            Mode = ActionMode.DEFAULT;
            TunnelDesignsTreeListControl.IsEnabled = true;
            SequenceHeading.IsEnabled = true;
            PropertyButtons.IsEnabled = !IsEditMode;
            OkayCancelButtonStackPanel.IsEnabled = true;
            SequencingTabControl.UpdateLayout();
            SequencingTabControl.UpdateViewProperties();
        }

        /// <summary>
        /// Gives the 2D control both grid rows and hides the 3D view. In split view it returns
        /// without changes, so the split layout is kept.
        /// </summary>
        private void View2DToFront()
        {
            if (SplitViewButton.IsChecked == true)
                return; // no need if we are already split

            Grid.SetRow(CAD2DDraw, 0);
            Grid.SetRowSpan(CAD2DDraw, 2);
            CAD3DView.Visibility = Visibility.Hidden;
            CAD2DDraw.Visibility = Visibility.Visible;
            CAD2DViewButton.IsChecked = true;
        }

        /// <summary>
        /// Mirror of View2DToFront: the 3D view takes both rows and the 2D control is hidden,
        /// except in split view.
        /// </summary>
        private void View3DToFront()
        {
            if (SplitViewButton.IsChecked == true)
                return; // no need if we are already split

            Grid.SetRow(CAD3DView, 0);
            Grid.SetRowSpan(CAD3DView, 2);
            CAD2DDraw.Visibility = Visibility.Hidden;
            CAD3DView.Visibility = Visibility.Visible;
            CAD3DViewButton.IsChecked = true;
        }
    }
}
