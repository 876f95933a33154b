/*
 * Hosts the 3D tunnel view as a WPF user control that forwards tunnel design, selection, entity,
 * label and preview updates to a single TD3DViewModel. The constructor builds the model-space view
 * model and makes it the DataContext. Once the control is loaded, the OnContentRendered command
 * runs Initialize, which hands the CAD3DControl found in the first model group item to that view
 * model and then raises IsInitializeDone. PreviewActionArgs carries preview changes into the same
 * view model.
 */
using CADModelSpace;
using CADModelSpace3D;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TDModelSpace2D;
using LORRAVIA;

namespace TDModelSpace3D
{
    /// <summary>
    /// Carries one preview change: the action plus a list of (block, block reference, id) entries.
    /// The id is the key under which the view model stores each pair, so a REMOVE must pass the
    /// same id that was used for the ADD.
    /// </summary>
    public class PreviewActionArgs
    {
        public PreviewActionArgs(PreviewAction a)
        {
            Action = a;
            BBR = new List<(devDept.Eyeshot.Block b, devDept.Eyeshot.Entities.BlockReference bref, string id)>();
        }
        /// <summary>
        /// Builds args holding exactly one entry. CLEAR args made with the one-argument constructor
        /// keep an empty list, which CLEAR never reads.
        /// </summary>
        public PreviewActionArgs(PreviewAction a, devDept.Eyeshot.Block b, devDept.Eyeshot.Entities.BlockReference bref, string id)
            : this(a)
        {
            BBR.Add((b, bref, id));

        }
        public PreviewAction Action { get; }
        public IList<(devDept.Eyeshot.Block b, devDept.Eyeshot.Entities.BlockReference bref, string id)> BBR { get; }
    }
    public enum PreviewAction
    {
        ADD,
        REMOVE,
        CLEAR
    }

    /// <summary>
    /// Interaction logic for TD3DModelSpaceControl.xaml
    /// </summary>
    public partial class TD3DModelSpaceControl : UserControl
    {
        public event EventHandler IsInitializeDone = null;

        public event EventHandler<ProfileChangedEventArgs> ProfileChanged = null;
        public event EventHandler<PathChangedEventArgs> PathChanged = null;
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged = null;
        public event EventHandler<SelectedItemsArgs> BCSupportChanged = null;

        public TD3DModelSpaceControl()
        {
            // The view model and DataContext are set before InitializeComponent so the XAML
            // bindings find them when the markup loads. _TD3DVM is the same instance that the
            // model-space view model exposes.
            _ModelSpaceVM = new TD3DModelSpaceViewModel();
            _TD3DVM = _ModelSpaceVM.TD3DVM;
            DataContext = _ModelSpaceVM;

            // This can execute only while the control is loaded, so Initialize does not run before
            // the visual tree that holds the CAD control exists.
            OnContentRendered = new RelayCommand(p =>
            {
                Initialize();
            }, p => IsLoaded);

            InitializeComponent();
        }

        public void SetHelpURL(string url)
        {
            _TD3DVM.SetHelpURL(url);
        }
        public void CleanUp()
        {
            // The null check lets CleanUp run more than once. The forwarding methods below
            // dereference _TD3DVM without a check.
            _TD3DVM?.CleanUp();
            _TD3DVM = null;
        }
        public void ZoomFit()
        {
            _TD3DVM.ZoomFit();
        }
        public RelayCommand OnContentRendered { get; private set; }

        public void OnTunnelDesignChanged(IList<devDept.Eyeshot.Entities.Entity> entities,
                                          IList<devDept.Eyeshot.Labels.Label> labels,
                                          VMType selectedVMType,
                                          IList<string> selectedEntities)
        {
            _TD3DVM.OnTunnelDesignChanged(entities, labels, selectedVMType, selectedEntities);
        }
        public void OnSelectedSequenceChanged(VMType selectedVMType, IList<string> selectedEntities)
        {
            _TD3DVM.OnSelectedSequenceChanged(selectedVMType, selectedEntities);
        }

        public void OnEntitiesChange(EntityActionArgs args)
        {
            _TD3DVM.OnEntitiesChange(args);
        }

        public void OnLabelsChange(LabelActionArgs args)
        {
            _TD3DVM.OnLabelsChange(args);
        }

        public void OnPreviewChange(PreviewActionArgs args)
        {
            _TD3DVM.OnPreviewChange(args);
        }
        private void Initialize()
        {
            if (ModelGroup.Items == null || !ModelGroup.Items.Any())
            {
                DXMessageBox.Show("Unexpected error. Can not initialize CAD 2D Control.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The CAD control is searched only in the visual tree of the first model group item.
            // Either early return skips both the view model's Initialize and the IsInitializeDone
            // event.
            CAD3DControl cadMV = ModelGroup.Items.First().FindVisualChild<CAD3DControl>();
            if (cadMV == null || _ModelSpaceVM == null || _ModelSpaceVM.TD3DVM == null)
            {
                DXMessageBox.Show("Unexpected error. Can not find CAD 3D Control or its expected contexts.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            _ModelSpaceVM.TD3DVM.Initialize(cadMV);

            // Raised with null event args, and only after the view model has received the CAD
            // control.
            IsInitializeDone?.Invoke(this, null);
        }
        private TD3DModelSpaceViewModel _ModelSpaceVM { get; set; }
        private TD3DViewModel _TD3DVM { get; set; }



        private void StatusBar_MouseEnter(object sender, MouseEventArgs e)
        {
            DockLayoutManager.Collapse(false);
        }

        private void ModelGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            DockLayoutManager.Collapse(false);
        }
    }
}
