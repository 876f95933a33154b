/*
 * Presents the active CAD project's entity-level selection filter as one boolean per EntityLevel
 * flag, plus a command that clears the current selection. The workspace's ActiveProject change and
 * the display control's EntityLevelSelectionFilter change both lead to RaisePropertyChanged calls,
 * which keep bound controls in step. The shared state is the cached _project: the getters read its
 * filter, the setters flip single bits of it, and the handlers keep it and its event subscription
 * current. When there is no active project, every getter returns false and the clear command
 * cannot run.
 */
using LORRAVIA.UserInterface;
using System.Windows.Input;
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class SelectViewModel : ToolViewModel
    {
        /// <summary>
        /// Subscribes to the workspace's persistent property changes so that a later switch of
        /// ActiveProject is seen and the filter subscription can follow it.
        /// </summary>
        public SelectViewModel(ICAD3DWorkspace ws) : base("Selection Modes")
        {
            _workspace = ws;
            (_workspace as Workspace).PersistentPropertyChangedExtended += this.OnActiveProjectChanged;

            // The first project's filter event is hooked here; a later ActiveProject change
            // moves that handler.
            _project = _workspace.ActiveCADProject;
            // With no active project at construction, no filter handler is attached until an
            // ActiveProject change supplies one.
            if (_project != null)
            {
                _project.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += this.OnEntityLevelSelectionFilterChanged;
            }
        }

        #region event handlers
        //needed because the active project in this work space can be changed.
        protected void OnActiveProjectChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // The order matters: the handler leaves the old project's display control before the
            // new one is cached. Otherwise filter changes in a project that is no longer active
            // would still raise notifications here, and switching back would attach the handler a
            // second time.
            if (e.PropertyName == "ActiveProject")
            {
                if (_project != null)
                {
                    _project.GeomGraph.GeometryDisplayControl.PropertyChangedExtended -= this.OnEntityLevelSelectionFilterChanged;
                }
                _project = _workspace.ActiveCADProject;
                if (_project != null)
                {
                    _project.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += this.OnEntityLevelSelectionFilterChanged;
                }

                // Every bound property reads from _project, so all of them are re-raised after the
                // switch, including ValidProject.
                RaisePropertyChanged("ValidProject");
                RaisePropertyChanged("SelectEntity");
                RaisePropertyChanged("SelectFace");
                RaisePropertyChanged("SelectEdge");
                RaisePropertyChanged("SelectVertex");
                RaisePropertyChanged("SelectAny");
                RaisePropertyChanged("SelectNone");
                RaisePropertyChanged("CanSelectAutoEdge");
                RaisePropertyChanged("SelectAutoEdge");
                RaisePropertyChanged("CanSelectAutoVertex");
                RaisePropertyChanged("SelectAutoVertex");
            }
        }

        /// <summary>
        /// Runs whenever the current project's filter changes, whether a setter below changed it or
        /// another source did, so every checkbox reflects the new mask.
        /// </summary>
        protected void OnEntityLevelSelectionFilterChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "EntityLevelSelectionFilter")
            {
                RaisePropertyChanged("SelectEntity");
                RaisePropertyChanged("SelectFace");
                RaisePropertyChanged("SelectEdge");
                RaisePropertyChanged("SelectVertex");
                RaisePropertyChanged("SelectAny");
                RaisePropertyChanged("SelectNone");
                RaisePropertyChanged("CanSelectAutoEdge");
                RaisePropertyChanged("SelectAutoEdge");
                RaisePropertyChanged("CanSelectAutoVertex");
                RaisePropertyChanged("SelectAutoVertex");
            }
        }
        #endregion


        /// <summary>
        /// Pattern shared by each flag property: the getter tests the flag with HasFlag, and the
        /// setter XORs the flag in only when the requested value differs from the current one, so
        /// setting a value it already has leaves the mask alone. Example: the mask is FACE|EDGE.
        /// Setting SelectEntity to true adds ENTITY. Setting SelectFace to false clears FACE and
        /// leaves EDGE|ENTITY.
        /// </summary>
        public bool SelectEntity
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.ENTITY);
                }
                return result;
            }
            set
            {
                // The current bit is read first so that the XOR below acts as a set or clear, not
                // a blind toggle.
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.ENTITY);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.ENTITY;
                }
            }
        }
        public bool SelectFace
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.FACE);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.FACE);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.FACE;
                }
            }
        }
        public bool SelectEdge
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.EDGE);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.EDGE);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.EDGE;
                }
            }
        }
        public bool SelectVertex
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.VERTEX);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.VERTEX);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.VERTEX;
                }
            }
        }
        /// <summary>
        /// HasFlag is true only when every bit of the given flag value is present in the mask, so
        /// this reports ANY only when all of its bits are set.
        /// </summary>
        public bool SelectAny
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.ANY);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.ANY);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.ANY;
                }
            }
        }
        public bool SelectNone
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.NONE);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.NONE);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.NONE;
                }
            }
        }

        public bool CanSelectAutoEdge
        {
            get
            {
                if (_project != null)
                {
                    var selectFaceFilter = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.FACE);
                }
                return false;
            }
        }
        /// <summary>
        /// Same test-then-XOR pattern as the flags above, applied to AUTO_EDGE.
        /// </summary>
        public bool SelectAutoEdge
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.AUTO_EDGE);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.AUTO_EDGE);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.AUTO_EDGE;
                }
            }
        }
        public bool CanSelectAutoVertex
        {
            get
            {
                if (_project != null)
                {
                    var selectEdgeFilter = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter;
                }
                return false;
            }
        }
        /// <summary>
        /// Same test-then-XOR pattern, applied to AUTO_VERTEX.
        /// </summary>
        public bool SelectAutoVertex
        {
            get
            {
                bool result = false;
                if (_project != null)
                {
                    result = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.AUTO_VERTEX);
                }
                return result;
            }
            set
            {
                bool current_value = _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter.HasFlag(EntityLevel.AUTO_VERTEX);
                if (value != current_value)
                {
                    _project.GeomGraph.GeometryDisplayControl.EntityLevelSelectionFilter ^= EntityLevel.AUTO_VERTEX;
                }
            }
        }
        #region ClearSelection
        /// <summary>
        /// Built lazily on first access and then reused, so every binding shares one RelayCommand
        /// instance.
        /// </summary>
        public ICommand ClearSelectionCommand
        {
            get
            {
                if (_clearSelectionCommand == null)
                    _clearSelectionCommand = new RelayCommand(param => this.OnClearSelection(param), param => this.CanClearSelection(param));

                return _clearSelectionCommand;
            }
        }
        /// <summary>
        /// The command is enabled only when a project is active and at least one geometry item is
        /// selected. An empty selection or a missing project disables it.
        /// </summary>
        private bool CanClearSelection(object parameter)
        {
            bool result = false;
            if (_project != null)
            {
                result = _project.GeomGraph.GeometryDisplayControl.SelectedGeometry.Count > 0;
            }
            return result;
        }
        private void OnClearSelection(object parameter)
        {
            // Passes this view model as the source of the clear request to the display control.
            _project.GeomGraph.GeometryDisplayControl.ClearSelection(this);
        }

        #endregion
        /// <summary>
        /// Re-raised on every ActiveProject change, so controls bound to it follow whether any
        /// project is active.
        /// </summary>
        public bool ValidProject
        {
            get => _project != null;
        }
        #region attributes
        RelayCommand _clearSelectionCommand = null;
        private ICAD3DWorkspace _workspace;
        /// <summary>
        /// Cached active project whose display control currently carries
        /// OnEntityLevelSelectionFilterChanged. Only the constructor and OnActiveProjectChanged
        /// assign it.
        /// </summary>
        private ICAD3DProject _project;
        #endregion
    }
}
