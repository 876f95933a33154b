/*
 * Runs the tunnel shape tool of a 2D CAD view. After Initialize supplies the CAD control, the
 * entity and layer view models and a status-bar handler, TunnelShapeCommand ends any running
 * action, shows a modal profile dialog, clones the returned outer and top heading curves onto
 * layers chosen by whether an outer contour already exists, adds them to the entity collection,
 * records an undo item and raises OnTunnelToolDone. UnEntity and ReEntity remove and re-add entity
 * lists for undo and redo. ReplaceOuterCommand only signals listeners through OnReplaceOuterEvent
 * while IsReplaceOuter is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Core;

using LORRAVIA;
using Tooler.Utils;

using CADModelSpace;
using CADModelSpace2D;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

using TunnelProfiler;
using TunnelProfilerModel;

using Environment = System.Environment;

namespace TDModelSpace2D
{
    /// <summary>
    /// EventArgs for TunnelProfile tool.
    /// </summary>
    public class TunnelShapeEventArg : EventArgs
    {
        #region Ctor

        /// <summary>
        /// Carries the profile returned by the dialog together with the cloned entities that were
        /// added to the scene, so listeners get both the source model and what is actually drawn.
        /// </summary>
        public TunnelShapeEventArg(TunnelProfileModel ts, IList<Entity> eTS)
        {
            TunnelShape = ts;

            Entities = eTS;
        }
        #endregion

        #region API

        public TunnelProfileModel TunnelShape { get; }
        public IList<Entity> Entities { get; }

        #endregion
    }

    /// <summary>
    /// Tool provide drop-down selections of Window Forms user controls.
    /// </summary>
    public class TunnelProfileViewModel : PropertyChangedRaiser, IMVVMDockingProperties, IUndoableCommands
    {
        #region Ctor

        public TunnelProfileViewModel()
        {
            Caption = "Tunnel";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Fixed docking target group for this tool; the setter throws NotSupportedException, so
        /// the target cannot be reassigned.
        /// </summary>
        string IMVVMDockingProperties.TargetName
        {
            get { return "TunnelToolGroup"; }
            set { throw new NotSupportedException(); }
        }
        public string Caption { get; set; }

        public double NearOuterFactor { get; set; } = 100.0;

        #endregion

        #region IUndoCommands

        public event EventHandler<UndoRedoCommandItem> AddUndoableCommand;
        /// <summary>
        /// Both report false, so no in-progress step of this tool is undone or redone here; a
        /// finished tunnel shape is undone through the item raised on AddUndoableCommand.
        /// </summary>
        public bool CanActiveOperationUndo => false;
        public bool CanActiveOperationRedo => false;

        /// <summary>
        /// True only while the synchronous OnReplaceOuterEvent call in OnReplaceOuter runs, so
        /// handlers can read it to recognise a replace-outer request.
        /// </summary>
        public bool IsReplaceOuter { get; set; }

        #endregion

        #region Initialization
        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="cad2DMV"></param>
        /// <param name="layersVM"></param>
        /// <param name="entitiesVM"></param>
        /// <param name="statusBarUpdater"></param>
        public void Initialize(CAD2DControl cad2DMV, EntitiesViewModel entitiesVM, LayersViewModel layersVM, EventHandler<StatusBarData> statusBarUpdater)
        {
            // Until these fields are set, CanTunnelShape and CanReplaceOuter return false, so
            // Initialize must run before either command can execute.
            _CAD2DMV = cad2DMV;
            _EntitiesVM = entitiesVM;
            _LayerVM = layersVM;

            // Each call adds the handler again, so calling Initialize twice would deliver every
            // status update twice.
            _UpdateStatusBar += statusBarUpdater;

            // SVGs
            TunnelShapesSVG = AuxVisualElements.GetSVGRelativeURI("TDModelSpace2D", "Icons", "tunnel-shapes.svg");
            ReplaceOuterSVG = AuxVisualElements.GetSVGRelativeURI("TDModelSpace2D", "Icons", "tunnel-replace-outer.svg");

            RaisePropertyChanged("TunnelProfileViewModel.Initialize");
        }

        #endregion

        #region Cutom Events

        public event EventHandler OnPreTunnelAction;
        /// <summary>
        /// Closes whatever the CAD control was doing before the tunnel tool starts: ends the
        /// action, drops collection-change listeners, switches to the top view, clears the 2D
        /// operation mode, then raises OnPreTunnelAction with null event args.
        /// </summary>
        private void EndPreviousCommand()
        {
            _CAD2DMV.EndAction();

            _EntitiesVM.ClearCollectionChangedListeners();
            _CAD2DMV.SetView(viewType.Top, false, true);
            _CAD2DMV.SetOperationMode2D(CAD2DControl.OperationMode2D.NONE);

            OnPreTunnelAction?.Invoke(this, null);
        }
        /// <summary>
        /// Raised with null args when the dialog is cancelled or yields no outer curve, and with a
        /// TunnelShapeEventArg on success, so handlers must check for null.
        /// </summary>
        public event EventHandler<TunnelShapeEventArg> OnTunnelToolDone;
        public event EventHandler OnReplaceOuterEvent;

        #endregion

        #region Privates

        private CAD2DControl _CAD2DMV;
        private EntitiesViewModel _EntitiesVM;
        private LayersViewModel _LayerVM { get; set; }
        private event EventHandler<StatusBarData> _UpdateStatusBar;
        #endregion

        #region Tunnel Tools

        private UndoRedoRelayCommand _TunnelShapeCmd;
        public UndoRedoRelayCommand TunnelShapeCommand
        {
            get
            {
                // Created once on first access and then reused, so the undo item raised in
                // OnTunnelShape refers to this same command instance.
                if (_TunnelShapeCmd == null)
                    _TunnelShapeCmd = new UndoRedoRelayCommand(p => OnTunnelShape(p), p => UnEntity(p), p => ReEntity(p), p => CanTunnelShape(p));
                return _TunnelShapeCmd;
            }
        }
        private bool CanTunnelShape(object parameter)
        {
            if (_CAD2DMV != null && _EntitiesVM != null)
                return true;
            return false;

        }
        private void OnTunnelShape(object parameter)
        {
            /// all previous commands need to be closed.
            EndPreviousCommand();


            string strData = "Selected Tunnel Shape ..." + Environment.NewLine;
            StatusBarData STB = new StatusBarData("Tunnel Shape", strData);
            _UpdateStatusBar?.Invoke(this, STB);

            _CAD2DMV.SetDrawMode(CAD2DControl.DrawMode.NONE);

            // Modal dialog owned by the active window, the one that holds the CAD control; code after it runs only
            // once the dialog closes.
            TunnelProfileWindow profWindow = new TunnelProfileWindow(Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive));
            bool? result = profWindow.ShowDialog();

            // The result is nullable: both false and null count as a cancel.
            if (result != true)
            {
                OnTunnelToolDone?.Invoke(this, null);
                return;
            }

            // if successful build TunnelProfile from custom window
            TunnelProfileModel tpModel;
            tpModel = profWindow.getProfile();
            // A profile without an outer curve is treated like a cancel: nothing is added and no
            // undo item is recorded.
            if(tpModel.OuterCompositeCurve == null) 
            {
                OnTunnelToolDone?.Invoke(this, null);
                return;
            }

            // entities to be pushed onto the Active scene, i.e. entitiesVM.
            List<Entity> eLists = new List<Entity>();


            #region OuterCurve(s) CompositeCurve
            if (tpModel.OuterCompositeCurve != null)
            {
                CompositeCurve cc1;

                // The clone, not the dialog's curve, goes to the scene. Example: with an existing
                // non-empty Outer Curves layer the clone is put on Inner Curves, so a second shape
                // becomes an inner contour; on a drawing without one it goes to Outer Curves.
                cc1 = (tpModel.OuterCompositeCurve as Entity).Clone() as CompositeCurve;  // preserve original
                (cc1 as Entity).LayerName = IsOuterDefined ? LayerType.INNER_CURVES.GetDescription() : LayerType.OUTER_CURVES.GetDescription();

                eLists.Add(cc1);
                // Makes sure the target layer exists, using the curve's own colour converted for
                // the layer list.
                _LayerVM.TryAddLayer((cc1 as Entity).LayerName, ColourManagement.ConvertColour((cc1 as Entity).Color)); // problem not configure to frozen layer.

            }
            #endregion


            #region TopHeading CompositeCurve
            if(tpModel.TopHeadingCompositeCurve != null)
            {
                CompositeCurve cc;

                // Same rule as the outer curve, except that without an existing outer contour the
                // top heading goes to its own Top Heading Curves layer.
                cc = (tpModel.TopHeadingCompositeCurve as Entity).Clone() as CompositeCurve;  // preserve original
                (cc as Entity).LayerName = IsOuterDefined ? LayerType.INNER_CURVES.GetDescription() : LayerType.TOP_HEADING_CURVES.GetDescription();

                eLists.Add(cc);
                _LayerVM.TryAddLayer((cc as Entity).LayerName, ColourManagement.ConvertColour((cc as Entity).Color)); // problem not configure to frozen layer.
            }
            #endregion


            #region Push out compositeCurves
            // Both clones are added in one call, after their layers have been ensured.
            _EntitiesVM.AddRange(eLists);
            #endregion



            #region Add Undo
            // Records this command with eLists as its data; that list is also what
            // OnTunnelToolDone reports below.
            AddUndoableCommand?.Invoke(this, new UndoRedoCommandItem(TunnelShapeCommand, eLists));
            #endregion

            OnTunnelToolDone?.Invoke(this, new TunnelShapeEventArg(tpModel, eLists));

        }

        // False also while the outer layer does not exist yet.
        private bool IsOuterDefined => _LayerVM.HasLayer(LayerType.OUTER_CURVES.GetDescription()) && !_LayerVM.IsLayerEmpty(LayerType.OUTER_CURVES.GetDescription());

        private RelayCommand _ReplaceOuterCmd;
        public RelayCommand ReplaceOuterCommand
        {
            get
            {
                if (_ReplaceOuterCmd == null)
                    _ReplaceOuterCmd = new RelayCommand(p => OnReplaceOuter(p), p => CanReplaceOuter(p));
                return _ReplaceOuterCmd;
            }
        }
        /// <summary>
        /// Enabled only when the Outer Curves layer exists and holds entities, since otherwise
        /// there is no outer contour to replace.
        /// </summary>
        private bool CanReplaceOuter(object parameter)
        {
            if (_CAD2DMV != null && _EntitiesVM != null && IsOuterDefined)
                return true;
            return false;
        }
        private void OnReplaceOuter(object parameter)
        {
            IsReplaceOuter = true;
            OnReplaceOuterEvent?.Invoke(this, new EventArgs());
            IsReplaceOuter = false;
        }
        public HintText GetReplaceOuterHint()
        {
            // The body is built line by line with Environment.NewLine separators and lists the
            // tools that can produce a new outer contour.
            HintText H = new HintText(300) { Title = "Replace Outer" };
            string strBody = "";
            strBody += "Construct a new outer contour." + Environment.NewLine;
            strBody += Environment.NewLine;
            strBody += "Please select a 2D geometry tool." + Environment.NewLine;
            strBody += "Choose from:" + Environment.NewLine;
            strBody += "  (1) Tunnel > Tunnel Shapes ..." + Environment.NewLine;
            strBody += "  (2) Draw > Polyline, Circles ..." + Environment.NewLine;
            strBody += "  (3) Draw > Data Table (.txt, .csv, .xslx) ..." + Environment.NewLine;
            strBody += "  (4) I/O > Import (.dxf, .dwg)." + Environment.NewLine;
            strBody += Environment.NewLine;
            strBody += "Press ESC to cancel this operation" + Environment.NewLine;

            H.Body = strBody;

            return H;

        }

        void UnEntity(object parameter)
        {
            // The parameter must be an entity sequence; anything else, including null, shows an
            // error box and changes nothing.
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Undo: ", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Removes the entities, then redraws the control so the removal shows at once.
            _EntitiesVM.RemoveRange(parameter as IEnumerable<Entity>, false);
            _CAD2DMV.Invalidate();

        }
        void ReEntity(object parameter)
        {
            if (!(parameter is IEnumerable<Entity>))
            {
                DXMessageBox.Show("Redo", "Incorrect usage. ", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Re-adds the same entity objects, then calls RedoDone on the entity view model before
            // redrawing.
            _EntitiesVM.AddRange(parameter as IEnumerable<Entity>, true);
            _EntitiesVM.RedoDone();
            _CAD2DMV.Invalidate();
        }

        public string TunnelShapesSVG { get; set; }
        public string ReplaceOuterSVG { get; set; }

        public string TestSVG { get; set; }
        #endregion

    }
}
