/*
 * Hosts a CAD view as a dockable panel and exposes the editing, clipboard, undo and
 * background-work commands it binds to. The constructor only creates the sub-view-models
 * (entities, status, display, selection, file I/O, print, layers, help, context menu). Initialize
 * then attaches one CADControl and wires the sub-view-models to it and to each other. Commands are
 * RelayCommands built on first access. Most of their CanExecute checks need an attached control,
 * so they stay disabled until Initialize and again after CleanUp. Done, cancel, undo and redo are
 * not carried out here but raised as protected events for subclasses to handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Mvvm.UI;


using Tooler.Utils;
using LORRAVIA;

using devDept.Geometry;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using DevExpress.Xpf.Docking;

namespace CADModelSpace
{
    public class CADViewModel : PropertyChangedRaiser, IMVVMDockingProperties
    {
        #region Targeting
        /// <summary>
        /// The explicit interface property always reports "ModelGroup", and its setter discards any
        /// value, so the docking target cannot be changed from outside.
        /// </summary>
        string IMVVMDockingProperties.TargetName
        {
            get { return "ModelGroup"; }
            set { }
        }

        #endregion

        #region Panel properties

        /// <summary>
        /// Docking Framework of DevEx requires this! Do not remove!
        /// </summary>
        public string Caption { get; set; }


        #endregion
        /// <summary>
        /// Only creates the sub-view-models, unconnected; the context menu stays empty and
        /// control-dependent commands stay disabled until Initialize runs.
        /// </summary>
        public CADViewModel()
        {
            Caption = "CAD Model View";
            EntitiesVM = new EntitiesViewModel();
            StatusVM = new StatusViewModel() ;
            DisplayVM = new DisplayViewModel();
            SelectionVM = new SelectionViewModel();
            FileIOVM = new FileIOViewModel();
            PrintImageVM = new PrintImageViewModel();
            LayersVM = new LayersViewModel();
            HelpVM = new HelpViewModel();
            ContextMenu = new ContextMenuViewModel();
        }

        #region Initialization and cleanup

        /// <summary>
        /// The following events are raised by this class's command handlers and
        /// InvokeUpdateStatusBar. CanDoneCmd and CanEndCmd also require a handler on the Done and
        /// End events, so those menu items stay disabled until something subscribes.
        /// </summary>
        protected event EventHandler<StatusBarData> _UpdateStatusBar;
        protected event EventHandler<object> _OnDoneEvent;
        protected event EventHandler<object> _OnEndEvent;
        protected event EventHandler<object> _OnUndoEvent;
        protected event EventHandler<object> _OnRedoEvent;
        protected event EventHandler<object> _OnUndoActiveActionEvent;
        protected event EventHandler<object> _OnRedoActiveActionEvent;

        /// <summary>
        /// The control attached by Initialize and released by CleanUp; null means no control is
        /// attached, which the CanExecute checks test for.
        /// </summary>
        protected CADControl _CADMV = null;

        /// <summary>
        /// Cleans up the control, then drops the reference so control-dependent commands disable; a
        /// second call does nothing because of the null-conditional call.
        /// </summary>
        public void CleanUp()
        {
            _CADMV?.CleanUp();
            _CADMV = null;
        }

        /// <summary>
        /// Call once per control: the control is initialized first, and EntitiesVM before the
        /// view-models that receive it, with StatusVM last because it takes EntitiesVM, SelectionVM
        /// and LayersVM. A second call would add another CollectionChanged subscription and append
        /// a second set of context-menu items.
        /// </summary>
        virtual public void Initialize(CADControl cadMV)
        {
            _CADMV = cadMV;
            cadMV.Initialize();
            EntitiesVM.Initialize(cadMV, LayersVM);
            DisplayVM.Initialize(cadMV);
            SelectionVM.Initialize(cadMV, EntitiesVM, StatusVM.UpdateStatusBar);
            FileIOVM.Initialize(cadMV);
            PrintImageVM.Initialize(cadMV);
            LayersVM.Initialize(cadMV, EntitiesVM );
            HelpVM.Initialize(cadMV);
            StatusVM.Initialize(cadMV, EntitiesVM, SelectionVM, LayersVM );

            // Entity collection changes from EntitiesVM are forwarded to the control's handler.
            EntitiesVM.CollectionChanged += _CADMV.OnSelectedCollectionChanged;

            // FileIOVM is given the print and help view-models only after all three have been
            // initialized against the control.
            FileIOVM.PrintImageVM = PrintImageVM;
            FileIOVM.HelpVM = HelpVM;

            InitializeContextMenu();

            // Redraws the scene once wiring is complete and gives the control keyboard focus.
            _CADMV.Invalidate();
            _CADMV.Focus();
        }

        /// <summary>
        /// Requires an attached control, since _CADMV is dereferenced without a null check; empties
        /// the preview list and redraws.
        /// </summary>
        virtual public void ClearTempEntities()
        {
            _CADMV.TempEntities.Clear();
            _CADMV.Invalidate();
        }

        /// <summary>
        /// Each entity is changed in place: it is regenerated with a tolerance of 0.1, painted in
        /// the preview colour, and set to byEntity so its own colour is drawn instead of its
        /// layer's. All of them are then added in one AddRange followed by a single redraw. An
        /// empty list only triggers the redraw.
        /// </summary>
        virtual public void AddTempEntities( IList< Entity > es )
        {
            foreach( var e in es )
            {
                e.Regen( 0.1 ); // may need this to edit certain geometries
                e.Color = ColourManagement.PREVIEW_COLOUR;
                e.ColorMethod = colorMethodType.byEntity;
            }

            _CADMV.TempEntities.AddRange( es );
            _CADMV.Invalidate();
        }

        
        #endregion

        #region VMs

        /// <summary>
        /// Initialize wires whichever instances these properties hold, so a subclass that swaps one
        /// through the protected setter must do so before Initialize.
        /// </summary>
        public EntitiesViewModel EntitiesVM { get; protected set; } = null;
        public StatusViewModel StatusVM { get; protected set; } = null;
        public SelectionViewModel SelectionVM { get; protected set; } = null;
        public LayersViewModel LayersVM { get; protected set; } = null;
        public DisplayViewModel DisplayVM { get; protected set; } = null;
        public FileIOViewModel FileIOVM { get; protected set; } = null;
        public PrintImageViewModel PrintImageVM { get; protected set; } = null;
        public HelpViewModel HelpVM { get; protected set; } = null;
        public ContextMenuViewModel ContextMenu { get; private set; } = null;

        #endregion


        #region Functions




        /// <summary>
        /// Both are false here, so the undo and redo commands stay disabled unless a subclass
        /// overrides them.
        /// </summary>
        protected virtual bool CanUndo => false;
        protected virtual bool CanRedo => false;



        /// <summary>
        /// When true, OnWorkCompleted rotates freshly loaded entities a quarter turn about the X
        /// axis before adding them to the scene.
        /// </summary>
        private bool _yAxisUp { get; set; }

        private bool _IsIdle = true;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so repeated assignments of
        /// the same value stay silent.
        /// </summary>
        public bool IsIdle
        {
            get => _IsIdle;
            set
            {
                if( _IsIdle != value )
                {
                    _IsIdle = value;
                    RaisePropertyChanged( "IsIdle" );
                }
            }
        }


        /// <summary>
        /// False when EntitiesVM is null or nothing is selected; this gates Delete, Cut and Copy.
        /// </summary>
        protected bool AnyEntitiesSelected()
        {
            return EntitiesVM != null && EntitiesVM.NumberSelectedEntities > 0;
        }

        /// <summary>
        /// Raises the status-bar event only if a handler is attached; virtual so subclasses can
        /// change how the update is raised.
        /// </summary>
        protected virtual void InvokeUpdateStatusBar( object t, StatusBarData d )
        {
            _UpdateStatusBar?.Invoke( t, d );
        }

        #endregion

        #region Command Properties and logic


        #region Common commands

        RelayCommand _MouseDownCmd;
        /// <summary>
        /// Like every command property below, this builds its RelayCommand on first read and caches
        /// it, so bindings always see the same instance.
        /// </summary>
        public RelayCommand MouseDownCommand
        {
            get
            {
                if( _MouseDownCmd == null )
                {
                    _MouseDownCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnMouseDown( p );
                    },

                    ( p ) =>
                    {
                        return CanMouseDown( p );
                    } );
                }
                return _MouseDownCmd;
            }
        }
        private bool CanMouseDown( object parameter )
        {
            return true;
        }
        /// <summary>
        /// Expects the Tuple produced by CADControlMouseEventArgsConverter; any other parameter
        /// type returns immediately.
        /// </summary>
        private void OnMouseDown( object parameter )
        {
            if( !( parameter is Tuple<CADControl, System.Windows.Input.MouseEventArgs> ) ) { return; }
            var sender = ( parameter as Tuple<CADControl, System.Windows.Input.MouseEventArgs> ).Item1;
            var e = ( parameter as Tuple<CADControl, System.Windows.Input.MouseEventArgs> ).Item2;

            if( sender.ActionMode == actionType.None && e.LeftButton == MouseButtonState.Pressed )
            {
                
            }
        }


      

        
        RelayCommand _EscKeyCmd;
        public RelayCommand EscKeyCommand
        {
            get
            {
                if( _EscKeyCmd == null )
                {
                    _EscKeyCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnEscKey( p );
                    },

                    ( p ) =>
                    {
                        return CanEscKey( p );
                    } );
                }
                return _EscKeyCmd;
            }
        }
        /// <summary>
        /// Esc is enabled whenever a control is attached. It runs the same path as the Cancel menu
        /// item, but without CanEndCmd's checks for an End handler or an active operation.
        /// </summary>
        private bool CanEscKey( object parameter )
        {
            return _CADMV != null;
        }
        private void OnEscKey( object parameter )
        {
            OnEndCmd( parameter );
        }

        RelayCommand _EnterKeyCmd;
        public RelayCommand EnterKeyCommand
        {
            get
            {
                if( _EnterKeyCmd == null )
                {
                    _EnterKeyCmd = new RelayCommand( ( p ) =>
                     {
                         OnEnterKey( p );
                     },

                   ( p ) =>
                   {
                       return CanEnterKey( p );
                   } );
                }
                return _EnterKeyCmd;
            }
        }
        /// <summary>
        /// Enter runs the Done path, gated only on an attached control, so the Done event may have
        /// no handler here; the null-conditional raise covers that.
        /// </summary>
        private bool CanEnterKey( object parameter )
        {
            return _CADMV != null;
        }
        private void OnEnterKey( object parameter )
        {
            OnDoneCmd( parameter );
        }


        RelayCommand _DeleteCmd;
        public RelayCommand DeleteCommand
        {
            get
            {
                if( _DeleteCmd == null )
                {
                    _DeleteCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnDelete( p );
                    },

                    ( p ) =>
                    {
                        return CanDelete( p );
                    } );
                }
                return _DeleteCmd;
            }
        }
        /// <summary>
        /// Enabled only with an attached control and at least one selected entity; deletes through
        /// EntitiesVM, then redraws.
        /// </summary>
        private bool CanDelete( object parameter )
        {
            return _CADMV != null && AnyEntitiesSelected();
        }
        private void OnDelete( object parameter )
        {
            EntitiesVM.DeleteSelected();
            _CADMV.Invalidate();
        }


        RelayCommand _CutCmd;
        public RelayCommand CutCommand
        {
            get
            {
                if( _CutCmd == null )
                {
                    _CutCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnCut( p );
                    },

                    ( p ) =>
                    {
                        return CanCut( p );
                    } );
                }
                return _CutCmd;
            }
        }
        /// <summary>
        /// Same gating as Delete; the cut goes through EntitiesVM, followed by a redraw.
        /// </summary>
        private bool CanCut( object parameter )
        {
            return _CADMV != null && AnyEntitiesSelected();
        }
        private void OnCut( object parameter )
        {
            EntitiesVM.CutSelection();
            _CADMV.Invalidate();
        }

        RelayCommand _CopyCmd;
        public RelayCommand CopyCommand
        {
            get
            {
                if( _CopyCmd == null )
                {
                    _CopyCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnCopy( p );
                    },

                    ( p ) =>
                    {
                        return CanCopy( p );
                    } );
                }
                return _CopyCmd;
            }
        }
        private bool CanCopy( object parameter )
        {
            return _CADMV != null && AnyEntitiesSelected();
        }
        /// <summary>
        /// Unlike Cut, Delete and Paste, Copy does not invalidate the control.
        /// </summary>
        private void OnCopy( object parameter )
        {
            EntitiesVM.CopySelection();
        }


        RelayCommand _PasteCmd;
        public RelayCommand PasteCommand
        {
            get
            {
                if( _PasteCmd == null )
                {
                    _PasteCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnPaste( p );
                    },

                    ( p ) =>
                    {
                        return CanPaste( p );
                    } );
                }
                return _PasteCmd;
            }
        }
        /// <summary>
        /// Enabled whenever a control is attached, whatever the clipboard holds; EntitiesVM.Paste
        /// does the work, then the scene is redrawn.
        /// </summary>
        private bool CanPaste( object parameter )
        {
            return _CADMV != null;
        }
        private void OnPaste( object parameter )
        {
            EntitiesVM.Paste();
            _CADMV.Invalidate();
        }



        RelayCommand _UndoCmd;
        public RelayCommand UndoCommand
        {
            get
            {
                if( _UndoCmd == null )
                {
                    _UndoCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnUndoCmd( p );
                    },
                    ( p ) =>
                    {
                        return CanUndoCmd( p );
                    } );
                }
                return _UndoCmd;
            }
        }
        /// <summary>
        /// Needs an attached control and a subclass override of CanUndo returning true.
        /// </summary>
        private bool CanUndoCmd( object parameter )
        {
            return _CADMV != null && CanUndo;
        }
        /// <summary>
        /// While the control reports an active undoable operation, undo goes to the active-action
        /// event; otherwise it goes to the general undo event. Only one of the two is raised.
        /// </summary>
        private void OnUndoCmd( object parameter )
        {
            if( _CADMV.IsActiveUndoableOperation)
            {
                _OnUndoActiveActionEvent?.Invoke( this, parameter );
            }
            else
            {
                _OnUndoEvent?.Invoke( this, parameter );
            }          
        }

        RelayCommand _RedoCmd;
        public RelayCommand RedoCommand
        {
            get
            {
                if( _RedoCmd == null )
                {
                    _RedoCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnRedoCmd( p );
                    },
                    ( p ) =>
                    {
                        return CanRedoCmd( p );
                    } );
                }
                return _RedoCmd;
            }
        }
        private bool CanRedoCmd( object parameter )
        {
            return _CADMV != null && CanRedo;
        }
        /// <summary>
        /// Mirrors OnUndoCmd: the active-operation redo event or the general redo event, never
        /// both.
        /// </summary>
        private void OnRedoCmd( object parameter )
        {
            if( _CADMV.IsActiveUndoableOperation )
            {
                _OnRedoActiveActionEvent?.Invoke( this, parameter );
            }
            else
            {
                _OnRedoEvent?.Invoke( this, parameter );
            }
        }

        /// <summary>
        /// Recomputed on each completed file read; true when a ReadFile's file body carried a
        /// camera.
        /// </summary>
        private bool _skipZoomFit { get; set; } = false;
        RelayCommand _WorkCompletedChangedCmd;
        public RelayCommand WorkCompletedCommand
        {
            get
            {
                if( _WorkCompletedChangedCmd == null )
                {
                    _WorkCompletedChangedCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnWorkCompleted( p );
                    },

                    ( p ) =>
                    {
                        return CanWorkCompleted( p );
                    } );
                }
                return _WorkCompletedChangedCmd;
            }
        }
        private bool CanWorkCompleted( object parameter )
        {
            return true;
        }
        /// <summary>
        /// The parameter must be the Tuple from CADControlEventArgsConverter, and Item2 must be a
        /// WorkCompletedEventArgs; otherwise e is null and reading e.WorkUnit throws. IsIdle goes
        /// false then true within this one synchronous call, so observers get two notifications.
        /// </summary>
        private void OnWorkCompleted( object parameter )
        {
            if( !( parameter is Tuple<CADControl, object> ) ) { return; }
            var sender = ( parameter as Tuple<CADControl, object> ).Item1;
            var e = ( parameter as Tuple<CADControl, object> ).Item2 as WorkCompletedEventArgs;

            IsIdle = false;

            // Only ReadFileAsync work units are loaded into the scene; any other completed unit
            // just toggles IsIdle and triggers a redraw.
            if( e.WorkUnit is ReadFileAsync )
            {
                var reader = (ReadFileAsync)e.WorkUnit;

                // A ReadFile whose body has a camera keeps that view; every other reader resets
                // the flag, so the view is re-fitted.
                if( e.WorkUnit is ReadFile rF )
                {
                    _skipZoomFit = rF.FileSerializer.FileBody.Camera != null;
                }
                else
                    _skipZoomFit = false;

                // Math.PI / 2.0 rotates by 90 degrees about X, and only when the reader produced
                // entities.
                if( reader.Entities != null && _yAxisUp )
                    reader.RotateEverythingAroundX( Math.PI / 2.0d );

                // The entities go into the control that raised the event, which may differ from
                // _CADMV.
                reader.AddToScene( sender, null, false, null ); // adds data to the scene

                // if user had camera set, then don't reset view
                if( !_skipZoomFit )
                    sender.SetView( viewType.Trimetric, true, false );

                // Layer state is rebuilt once, after the bulk load has added everything to the
                // scene.
                LayersVM.InitializeAfterBulkLoading();
            }

            IsIdle = true;

            // Null-conditional, so a completion that arrives after CleanUp does not throw.
            _CADMV?.Invalidate();
        }


        RelayCommand _WorkCancelledChangedCmd;
        public RelayCommand WorkCancelledCommand
        {
            get
            {
                if( _WorkCancelledChangedCmd == null )
                {
                    _WorkCancelledChangedCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnWorkCancelled( p );
                    },

                    ( p ) =>
                    {
                        return CanWorkCancelled( p );
                    } );
                }
                return _WorkCancelledChangedCmd;
            }
        }
        private bool CanWorkCancelled( object parameter )
        {
            return true;
        }
        /// <summary>
        /// Cancelled and failed work leave the scene as it was and only restore IsIdle.
        /// </summary>
        private void OnWorkCancelled( object parameter )
        {
            IsIdle = true;
        }

        RelayCommand _WorkFailedChangedCmd;
        public RelayCommand WorkFailedCommand
        {
            get
            {
                if( _WorkFailedChangedCmd == null )
                {
                    _WorkFailedChangedCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnWorkFailed( p );
                    },

                    ( p ) =>
                    {
                        return CanWorkFailed( p );
                    } );
                }
                return _WorkFailedChangedCmd;
            }
        }
        private bool CanWorkFailed( object parameter )
        {
            return true;
        }
        private void OnWorkFailed( object parameter )
        {
            IsIdle = true;
        }


        RelayCommand _CameraMoveBeginCmd;
        public RelayCommand CameraMoveBeginCommand
        {
            get
            {
                if( _CameraMoveBeginCmd == null )
                {
                    _CameraMoveBeginCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnCameralMoveBegin( p );
                    },

                    ( p ) =>
                    {
                        return CanCameralMoveBegin( p );
                    } );
                }
                return _CameraMoveBeginCmd;
            }
        }
        private bool CanCameralMoveBegin( object parameter )
        {
            return true;
        }
        private void OnCameralMoveBegin( object parameter )
        {
        }



        #endregion

        #region context menus commands and logic

        /// <summary>
        /// Resolves the SVG icon paths, then appends items in the order Done, Cancel, separator,
        /// Edit, separator, Undo, Redo, separator, Cut, Copy, Paste, Delete. It only appends, so
        /// calling it again would duplicate every entry. Each item holds the cached command
        /// instance, so its enabled state follows that command's CanExecute.
        /// </summary>
        protected virtual void InitializeContextMenu()
        {
            // Top-level items
            string cancelIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-cancel.svg" );
            string copyIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-copy.svg" );
            string cutIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-cut.svg" );
            string deleteIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-delete.svg" );
            string doneIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-done.svg" );
            string editIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-edit.svg" );
            string pasteIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-paste.svg" );
            string redoIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-redo.svg" );
            string undoIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons/ContextMenu", "right-click-undo.svg" );
            string menuIconPath = AuxVisualElements.GetSVGRelativeURI( "CADModelSpace", "Icons", "threelines.svg" );


            var doneItem = new ContextMenuItem( "Done", doneIconPath, DoneCommand );
            // The Cancel item is bound to EndCommand, the same path as the Esc key.
            var cancelItem = new ContextMenuItem( "Cancel", cancelIconPath, EndCommand );

            var editItem = new ContextMenuItem( "Edit", editIconPath, EditCommand );
            
            var cutItem = new ContextMenuItem( "Cut", cutIconPath, CutCommand );
            var copyItem = new ContextMenuItem( "Copy", copyIconPath, CopyCommand );
            var pasteItem = new ContextMenuItem( "Paste", pasteIconPath, PasteCommand );
            var deleteItem = new ContextMenuItem( "Delete", deleteIconPath, DeleteCommand );

            var undoItem = new ContextMenuItem( "Undo", undoIconPath, UndoCommand );
            var redoItem = new ContextMenuItem( "Redo", redoIconPath, RedoCommand );

            ContextMenu.AddItem( doneItem );
            ContextMenu.AddItem( cancelItem );
            ContextMenu.AddSeparator();
            ContextMenu.AddItem( editItem );
            ContextMenu.AddSeparator();
            ContextMenu.AddItem( undoItem );
            ContextMenu.AddItem( redoItem );
            ContextMenu.AddSeparator();
            ContextMenu.AddItem( cutItem );
            ContextMenu.AddItem( copyItem );
            ContextMenu.AddItem( pasteItem );
            ContextMenu.AddItem( deleteItem );
        }

        RelayCommand _DoneCmd;
        public RelayCommand DoneCommand
        {
            get
            {
                if( _DoneCmd == null )
                {
                    _DoneCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnDoneCmd( p );
                    },

                    ( p ) =>
                    {
                        return CanDoneCmd( p );
                    } );
                }
                return _DoneCmd;
            }
        }
        /// <summary>
        /// Needs a Done handler, an attached control, and an active undoable operation that the
        /// control also reports as doneable.
        /// </summary>
        private bool CanDoneCmd( object parameter )
        {
            return _OnDoneEvent != null && _CADMV != null && _CADMV.IsActiveUndoableOperation && _CADMV.IsActiveOperationDoneable;
        }
        /// <summary>
        /// Handlers run first, then the control's previous command data is cleared.
        /// </summary>
        private void OnDoneCmd( object parameter )
        {
            _OnDoneEvent?.Invoke( this, parameter );
            _CADMV.ClearAllPreviousCommandData();
        }


        RelayCommand _EndCmd;
        public RelayCommand EndCommand
        {
            get
            {
                if( _EndCmd == null )
                {
                    _EndCmd = new RelayCommand(
                    ( p ) =>
                    {
                        OnEndCmd( p );
                    },

                    ( p ) =>
                    {
                        return CanEndCmd( p );
                    } );
                }
                return _EndCmd;
            }
        }
        /// <summary>
        /// Like CanDoneCmd but without the doneable check, so an operation can be cancelled even
        /// when it cannot be finished.
        /// </summary>
        private bool CanEndCmd( object parameter )
        {
            return _OnEndEvent != null && _CADMV != null && _CADMV.IsActiveUndoableOperation;
        }
        /// <summary>
        /// Order: notify handlers, stop the control's background work, then clear its command data.
        /// </summary>
        private void OnEndCmd( object parameter )
        {
            _OnEndEvent?.Invoke( this, parameter );
            _CADMV.CancelWork();
            _CADMV.ClearAllPreviousCommandData();
        }


        RelayCommand _EditCmd;
        public RelayCommand EditCommand
        {
            get
            {
                if( _EditCmd == null )
                {
                    _EditCmd = new RelayCommand( ( p ) =>
                     {
                         OnEditCmd( p );
                     },

                   ( p ) =>
                   {
                       return CanEditCmd( p );
                   } );
                }
                return _EditCmd;
            }
        }
        /// <summary>
        /// Edit is a pass-through: both enablement and execution come from
        /// StatusVM.EditEntityCommand, with the same parameter.
        /// </summary>
        private bool CanEditCmd( object parameter )
        {
            return StatusVM.EditEntityCommand.CanExecute( parameter );
        }
        private void OnEditCmd( object parameter )
        {
            StatusVM.EditEntityCommand.Execute( parameter );
        }
        #endregion

        #endregion

    }
}
