/*
 * Hosts a 3D CAD viewport as a WPF user control and forwards its public methods to `CAD3DVM`, the
 * CAD view model inside `ModelSpace3DViewModel`. The constructor builds that view model and makes
 * it the data context, and a command defers setup until the control is loaded. `Initialize` then
 * finds the `CAD3DControl` inside the first item of `ModelGroup`, hands it to `CAD3DVM.Initialize`
 * and raises `IsInitializeDone`. Methods that reach the viewport through `CAD3DVM` (zoom, section
 * view, progress, work units, blocks) need that call to have succeeded first, since the view model
 * holds no control before it.
 */
using Tooler.Utils;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using CADModelSpace;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using System;
using devDept.Eyeshot;
using devDept.Geometry;
using static devDept.Eyeshot.Environment;

namespace CADModelSpace3D
{
    /// <summary>
    /// 3D ModelSpace PArt User Control
    /// </summary>
    public partial class ModelSpace3DControl : UserControl
    {
        /// <summary>
        /// ViewModel for this User Control
        /// </summary>
        private ModelSpace3DViewModel _ModelSpace3DVM;

        /// <summary>
        /// Constructor
        /// </summary>
        public ModelSpace3DControl()
        {
            // Creating the view model before `InitializeComponent` means the XAML bindings already
            // find their data context when the markup is loaded.
            _ModelSpace3DVM = new ModelSpace3DViewModel();
            DataContext = _ModelSpace3DVM;

            // Its execute action runs `Initialize`, and its can-execute returns `IsLoaded`, so the
            // visual-tree search for the viewport is only allowed once the control is loaded.
            OnContentRendered = new RelayCommand((p) => { Initialize(); }, (p) => { return this.IsLoaded; });

            InitializeComponent();
        }




        /// <summary>
        /// Assigned once in the constructor; the private setter keeps outside code from replacing
        /// it.
        /// </summary>
        public RelayCommand OnContentRendered { get; private set; }





        #region Public Functions

        /// <summary>
        /// Clean up function should be called before application is closed 
        /// </summary>
        public void Cleanup()
        {
            _ModelSpace3DVM.CAD3DVM.CleanUp();
        }

        /// <summary>
        /// Raised with null event data, and only when `Initialize` gets past both of its checks; on
        /// failure a message box is shown instead and no event fires.
        /// </summary>
        public event EventHandler IsInitializeDone;

        /// <summary>
        /// Remove all geometry
        /// </summary>
        public void ClearGeometry()
        {
            _ModelSpace3DVM.CAD3DVM.EntitiesVM.Clear();
        }

        /// <summary>
        /// Layers are registered before the entities that reference them, with one entry per
        /// distinct layer name. For example, entities on layers A, A and B give {A: Black, B:
        /// Black}.
        /// </summary>
        public void AddGeometry(IList<Entity> e)
        {
            Dictionary<string, Color> layer_color_dict = GetLayerColorDictionary(e);

            _ModelSpace3DVM.CAD3DVM.LayersVM.AddLayers(layer_color_dict);
            _ModelSpace3DVM.CAD3DVM.EntitiesVM.AddRange(e);
        }

        public void AddBlocks(IReadOnlyDictionary<devDept.Eyeshot.Block, BlockReference> b)
        {
            // Block references are cast to `Entity` so that the same layer-collecting helper can
            // be used for them.
            Dictionary<string, Color> layer_color_dict = GetLayerColorDictionary(b.Values.Cast<Entity>().ToList());

            _ModelSpace3DVM.CAD3DVM.LayersVM.AddLayers(layer_color_dict);
            _ModelSpace3DVM.CAD3DVM.AddBlocks(b);
        }

        public void AddBlock(devDept.Eyeshot.Block b, BlockReference bref)
        {
            // Unlike the bulk methods, which register layers as black, a single block's layer is
            // registered with a transparent colour.
            _ModelSpace3DVM.CAD3DVM.LayersVM.TryAddLayer(bref.LayerName, Colors.Transparent);
            _ModelSpace3DVM.CAD3DVM.AddBlock(b, bref);
        }

        public void RemoveBlock(string block_name)
        {
            _ModelSpace3DVM.CAD3DVM.RemoveBlock(block_name);
        }

        /// <summary>
        /// Retrieve a list of geometry 
        /// </summary>
        public IReadOnlyList<Entity> Geometry()
        {
            // `ToList` copies the live entity collection, so the returned read-only list is a
            // snapshot that later viewport changes do not alter.
            return _ModelSpace3DVM.CAD3DVM.GetEntities().ToList().AsReadOnly();
        }

        /// <summary>
        /// Invalidate 3DControl
        /// </summary>
        public void Invalidate3DControl()
        {
            _ModelSpace3DVM.CAD3DVM.Invalidate3DControl();
        }


        /// <summary>
        /// Do zoom fit
        /// </summary>
        public void DoZoomFit()
        {
            _ModelSpace3DVM.CAD3DVM.DoZoomFit();
        }

        /// <summary>
        /// Hide the selection view.
        /// </summary>
        public void HideSelectionTab()
        {
            // Removing the panel from `DockViews` drops it from the docked views. Nothing shown
            // here adds it back, and removing a panel that is already gone does nothing.
            _ModelSpace3DVM.DockViews.Remove(_ModelSpace3DVM.CAD3DVM.SelectionVM);
        }

        public void HideDisplayTab()
        {
            _ModelSpace3DVM.DockViews.Remove(_ModelSpace3DVM.CAD3DVM.DisplayVM);
        }

        public void HideFileTab()
        {
            _ModelSpace3DVM.DockViews.Remove(_ModelSpace3DVM.CAD3DVM.FileIOVM);
        }

        public void HideContextMenu()
        {
            _ModelSpace3DVM.CAD3DVM.ContextMenu.Clear();
        }

        /// <summary>
        /// When `pt` is null, the view model places the plane at the centre of the entities'
        /// bounding box.
        /// </summary>
        public void DoSectionView(AXISALIGNPLANETYPE pln_type, Point3D pt = null)
        {
            _ModelSpace3DVM.CAD3DVM.DoSectionView(pln_type, pt);
        }

        /// <summary>
        /// Reports `NONE` and the current plane origin when no section is active.
        /// </summary>
        public void GetActiveSectionParameters(out AXISALIGNPLANETYPE pln_type, out Point3D pt)
        {
            _ModelSpace3DVM.CAD3DVM.GetSectionView(out pln_type, out pt);
        }

        public void CancelSectionView()
        {
            _ModelSpace3DVM.CAD3DVM.CancelSectionView();
        }

        /// <summary>
        /// Show or hide the progress bar below the CAD3DControl
        /// </summary>
        public void IsProgressBarVisible(bool is_visible)
        {
            _ModelSpace3DVM.CAD3DVM.IsProgressBarVisible(is_visible);
        }

        /// <summary>
        /// Start a new work unit
        /// </summary>
        public void StartWork(WorkUnit w)
        {
            _ModelSpace3DVM.CAD3DVM.StartWork(w);
        }

        /// <summary>
        /// Cancel the work unit
        /// </summary>
        public void CancelWork()
        {
            _ModelSpace3DVM.CAD3DVM.CancelWork();
        }

        public void AddWorkUnitEvents(ProgressChangedEventHandler onChangedEvent, WorkCancelledEventHandler onCancelledEvent, WorkCompletedEventHandler onCompleteEvent)
        {
            _ModelSpace3DVM.CAD3DVM.AddWorkUnitEvents(onChangedEvent,
                                                      onCancelledEvent,
                                                      onCompleteEvent);
        }


        #endregion




        #region Private and Protected Functions





        /// <summary>
        /// Every layer name maps to black; repeated names just overwrite the same key. An empty
        /// list gives an empty dictionary.
        /// </summary>
        private Dictionary<string, Color> GetLayerColorDictionary(IList<Entity> es)
        {
            Dictionary<string, Color> D = new Dictionary<string, Color>();
            foreach (var e in es)
            {
                D[e.LayerName] = Colors.Black;
            }
            return D;
        }




        void Initialize()
        {
            // Without at least one item in `ModelGroup`, there is nothing to search for the
            // viewport.
            if (ModelGroup.Items == null ||
            	!ModelGroup.Items.Any()
            )
            {
                DXMessageBox.Show("Unexpected error. Can not initialize CAD 3D Control.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            
            // Only the visual subtree of the first item is searched.
            CAD3DControl CAD3DControl = AuxVisualElements.FindVisualChild<CAD3DControl>(ModelGroup.Items.First());
            if (CAD3DControl == null || _ModelSpace3DVM == null || _ModelSpace3DVM.CAD3DVM == null)
            {
                DXMessageBox.Show("Unexpected error. Can not find CAD 3D Control or its expected contexts.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // This is the call that gives the view model its viewport. Zoom, section and block
            // methods use that viewport, so they depend on it.
            _ModelSpace3DVM.CAD3DVM.Initialize(CAD3DControl);

            IsInitializeDone?.Invoke(this, null);
        }

        void StatusBar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Collapse the docking favorite
            DockLayoutManager.Collapse(false);
        }

        #endregion
    }
}
