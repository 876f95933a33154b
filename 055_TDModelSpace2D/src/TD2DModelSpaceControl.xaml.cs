using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using CADModelSpace;
using CADModelSpace2D;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;

using LORRAVIA;

using Tooler.Utils;

namespace TDModelSpace2D
{
    /// <summary>
    /// Interaction logic for TD2DModelSpaceControl.xaml
    /// </summary>
    public class TD2DModelSpaceControl : UserControl, IComponentConnector
    {
        #region Constructors and Destructors

        #region TD 2D Model Space Control

        public TD2DModelSpaceControl()
        {
            _ModelSpaceVM = new TD2DModelSpaceViewModel();
            
            _TD2DVM = _ModelSpaceVM.TD2DVM;
            DataContext = _ModelSpaceVM;
            
            OnContentRendered = new RelayCommand(p =>
                                                 {
                                                     Initialize();
                                                 },
                                                 p => IsLoaded);
            
            InitializeComponent();
        }

        #endregion

        #endregion

        #region Public Delegates and Events

        /// <summary>
        /// Is Initialize Done
        /// </summary>
        public event EventHandler IsInitializeDone;

        /// <summary>
        /// Throws if Tunnel Profile has been changed by user
        /// </summary>
        public event EventHandler<ProfileChangedEventArgs> ProfileChanged;

        /// <summary>
        /// Path has been changed
        /// </summary>
        public event EventHandler<PathChangedEventArgs> PathChanged;

        /// <summary>
        /// Material has been changed
        /// </summary>
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;

        /// <summary>
        /// Boundary conditions has been changed
        /// </summary>
        public event EventHandler<SelectedItemsArgs> BCSupportChanged;

        #endregion

        public void SetHelpURL(string url)
        {
            this._TD2DVM.SetHelpURL(url);
        }

        public void CleanUp()
        {
            ((CADViewModel)_TD2DVM)?.CleanUp();
            _TD2DVM = null;
        }

        #region Public Properties

        /// <summary>
        /// Render Command
        /// </summary>
        public RelayCommand OnContentRendered { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// On Tunnel Design Changed
        /// </summary>
        public void OnTunnelDesignChanged(IList<devDept.Eyeshot.Entities.Entity> entities, 
                                          IList<devDept.Eyeshot.Labels.Label> labels,
                                          VMType selectedVMType, IList<string> selectedEntities)
        {
            this._TD2DVM.OnTunnelDesignChanged(entities, labels, selectedVMType, selectedEntities);
        }

        /// <summary>
        /// On Selected Sequence Changed
        /// Graph row is selected
        /// </summary>
        public void OnSelectedSequenceChanged(VMType selectedVMType, IList<string> selectedEntities)
        {
            this._TD2DVM.OnSelectedSequenceChanged(selectedVMType, selectedEntities);
        }

        /// <summary>
        /// On Entities Change
        /// </summary>
        public void OnEntitiesChange(EntityActionArgs args)
        {
            this._TD2DVM.OnEntitiesChange(args);
        }

        /// <summary>
        /// On Labels Change
        /// </summary>
        public void OnLabelsChange(LabelActionArgs args)
        {
            this._TD2DVM.OnLabelsChange(args);
        }

        /// <summary>
        /// On Tool Context Change
        /// </summary>
        public void OnToolContextChange(ToolContext c)
        {
            this._TD2DVM.DoToolContext(c);
        }

        /// <summary>
        /// Set Default Tool ViewModel
        /// </summary>
        public void SetDefaultToolContext(VMType c)
        {
            this._TD2DVM.SetDefaultToolContext(c);
        }

        /// <summary>
        /// Cancel Action
        /// </summary>
        public void CancelAction()
        {
            this._TD2DVM.EndCommand.Execute(null);
        }

        /// <summary>
        /// End Active Action
        /// </summary>
        public void EndActiveAction()
        {
            this._TD2DVM.EndActiveAction();
        }

        public void ZoomFit()
        {
            _TD2DVM.ZoomFit();
        }

        #endregion

        #region Methods

        #region Initialization

        /// <summary>
        /// Initialize CAD 2D Control
        /// </summary>
        private void Initialize()
        {
            // Initialize TD 2D Control
            if(this.ModelGroup.Items == null|| !this.ModelGroup.Items.Any())
            {
                DXMessageBox.Show("Unexpected error. Can not initialize TD 2D Control.",
                                  "Error",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Error);
                return;
            }
            var td2d = AuxVisualElements.FindVisualChild<CADModelSpace2D.CAD2DControl>(this.ModelGroup.Items.First());
            if(td2d == null || this._ModelSpaceVM == null || this._TD2DVM == null)
            {
                DXMessageBox.Show("Unexpected error. Can not find TD 2D Control or its expected contexts.",
                                  "Error",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Error);
                return;
            }

            this._TD2DVM.Initialize(td2d);
            this._TD2DVM.PropertyChangedExtended += this.TD2DVMPropertyChangedExtended;
            IsInitializeDone?.Invoke(this, null);
        }

        private void TD2DVMPropertyChangedExtended(object sender, LORRAVIA.PropertyChangedExtendedEventArgs args)
        {
            // TD2DVMPropertyChangedExtended
            // Some subscriber want to process this factors.
            if(args.PropertyName == VMType.PROFILE.GetDescription())
            {
                // Tunnel Profile
                if (args.NewValue is ProfileChangedEventArgs profile)
                {
                    this.ProfileChanged?.Invoke(sender, profile);
                    return;
                }
            }
            if(args.PropertyName == VMType.PATH.GetDescription())
            {
                // Change Path
                if (args.NewValue is PathChangedEventArgs path)
                {
                    this.PathChanged?.Invoke(sender, path);
                    return;
                }
            }
            if (args.PropertyName == VMType.MATERIALS.GetDescription())
            {
                // Change Material
                if (args.NewValue is MaterialChangedEventArgs material)
                {
                    this.MaterialChanged?.Invoke(sender, material);
                    return;
                }
            }
            if (args.PropertyName == VMType.BCS_SIDE.GetDescription() ||
                args.PropertyName == VMType.BCS_FACE.GetDescription())
            {
                // Change Boundary conditions
                if (args.NewValue is SelectedItemsArgs bcs)
                {
                    BCSupportChanged?.Invoke(sender, bcs);
                }
            }
        }

        #endregion

        private void StatusBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Collapse Tools
            this.DockLayoutManager.Collapse(animation: false);
        }

        private void ModelGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Collapse Tools
            this.DockLayoutManager.Collapse(animation: false);
        }

        #endregion

        #region Fields

        internal DockLayoutManager DockLayoutManager;

        internal AutoHideGroup TunnelToolGroup;

        internal AutoHideGroup DrawToolGroup;

        internal AutoHideGroup CommonToolGroup;

        internal LayoutGroup ModelGroup;

        internal CADModelSpace.StatusView StatusBar;

        private bool _contentLoaded;

        #endregion

        #region TD 2D Model Space

        /// <summary>
        /// Model Space View Model
        /// </summary>
        private TD2DModelSpaceViewModel _ModelSpaceVM { get; set; }

        private TD2DViewModel _TD2DVM { get; set; }

        #endregion
       
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.11.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/ScientificComputing;component/td2dmodelspacecontrol.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "9.0.11.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.DockLayoutManager = (DockLayoutManager)target;
                return;
            case 2:
                this.TunnelToolGroup = (AutoHideGroup)target;
                return;
            case 3:
                this.DrawToolGroup = (AutoHideGroup)target;
                return;
            case 4:
                this.CommonToolGroup = (AutoHideGroup)target;
                return;
            case 5:
                this.ModelGroup = (LayoutGroup)target;
                this.ModelGroup.MouseEnter += this.ModelGroup_MouseEnter;
                return;
            case 6:
                this.StatusBar = (CADModelSpace.StatusView)target;
                this.StatusBar.MouseEnter += this.StatusBar_MouseEnter;
                return;
            default:
                this._contentLoaded = true;
                return;
            }
        }
    }
}
