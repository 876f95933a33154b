/*
 * Binds one 2D CAD project to its viewing state. The constructor wires together the project, the
 * display settings, a view-model container and a CAD2DViewContext that owns the viewport, the
 * selection and the interaction mode; most properties here just forward to that view context.
 * Viewport mouse input comes back through two handlers. Moves update the coordinate readout and
 * turn the first move after a press into a translate or drag-selection handler. Right clicks
 * update the selection, choose a context menu name and show that menu through the workspace.
 * Subclasses supply the view-model container and the default right-click menu, and may extend the
 * status bar groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public abstract class CAD2DProjectViewContext : StagedProjectViewContext
    {
        #region attributes and properties

        /// <summary>
        /// Assigned in the constructor only after ViewModelContainer exists. Viewport, Selection
        /// and getCurrentEvent all read through it, so CreateViewModelContainer overrides run while
        /// it is still null and must not use them.
        /// </summary>
        public CAD2DViewContext viewContext { get; protected set; }

        public CAD2DProject CAD2DProject
        {
            get
            {
                // Uses an `as` cast, so it is null when the project is not a CAD2DProject. The
                // constructor dereferences it at once, so only CAD2DProject instances can be
                // passed in.
                return Project as CAD2DProject;
            }
        }

        public Project Project { get; private set; }

        public ICAD2DProject CADProject
        {
            get
            {
                // Unlike CAD2DProject, this is a hard cast: reading it on a project that lacks the
                // interface throws InvalidCastException instead of returning null.
                return (ICAD2DProject)Project;
            }
        }

        public ICAD2DStagedProject CADStagedProject
        {
            get
            {
                // Same hard cast as CADProject, so a project that is not an ICAD2DStagedProject
                // throws here rather than yielding null.
                return (ICAD2DStagedProject)Project;
            }
        }

        string _id;
        /// <summary>
        /// The setter raises the change with both the old and the new value, and only when the
        /// value really differs, so assigning the same ID twice sends one notification.
        /// </summary>
        public string ID
        {
            get
            {
                return _id;
            }

            protected set
            {
                if (_id != value)
                {
                    string oldValue = _id;
                    _id = value;
                    RaisePropertyChanged("ID", oldValue, value);
                }
            }
        }

        public CAD2DProjectViewModelContainer ViewModelContainer { get; protected set; }

        public CAD2DDisplaySettings DisplaySettings { get; protected set; }

        public CAD2DViewport Viewport
        {
            get
            {
                return viewContext.Viewport;
            }
        }


        public SelectionContainer Selection
        {
            get
            {
                return viewContext.Selection;
            }
        }

        public UIEventHandler getCurrentEvent()
        {
            return viewContext.getCurrentEvent();
        }

        /// <summary>
        /// Of these three preferences, only the viewport-message one starts out true; the other two
        /// start false.
        /// </summary>
        public bool preferNotificationWindow {get; set;}
        public bool preferMessageBox { get; set; }
        public bool preferViewportMessage { get; set; } = true;
        #endregion


        #region initialize, deinitialize
        /// <summary>
        /// Menu name that get_context_menu_for_entity returns for polyline entities.
        /// </summary>
        protected const string DEFAULT_POLY_CONTEXT_MENU = "PolyDefaultContextMenu";

        /// <summary>
        /// The base receives the project through an `as` cast, so it gets null when proj is not an
        /// IStagedProject. CreateViewModelContainer and InitViewModelContainer are abstract calls
        /// made from a constructor, so a subclass override runs before the subclass's own
        /// constructor body has run.
        /// </summary>
        protected CAD2DProjectViewContext(Project proj, CAD2DDisplaySettings displaySettings) : base(proj as IStagedProject)
        {
            Project = proj;
            DisplaySettings = displaySettings;

            CAD2DProject.PropertyChanged += on_cad2dproject_property_changed;

            CreateViewModelContainer();

            // treat these separately since CAD2DViewContext constructor needs them!
            viewContext = new CAD2DViewContext(displaySettings, ViewModelContainer, proj.Units, CAD2DProject.VertexConnections, proj, false);

            // Routes viewport moves and right-button presses to the handlers below; the
            // right-click handler is virtual, so subclasses can change what a right click does.
            viewContext.Viewport.LORRAVIAMouseMove += OnViewportMouseMove;
            viewContext.Viewport.LORRAVIAMouseRightButtonDown += OnViewportMouseRightButtonDown;

            InitViewModelContainer();

            // init toolbarcontrol commands -- must be called after viewContext is created
            viewContext.StatusBarCommands = InitStatusBarCommands();
        }

        /// <summary>
        /// Removes only the project PropertyChanged subscription made in the constructor; the
        /// viewport mouse subscriptions stay attached.
        /// </summary>
        public void detach()
        {
            CAD2DProject.PropertyChanged -= on_cad2dproject_property_changed;
        }

        protected void OnViewportMouseMove(System.Windows.Point mousePoint)
        {
            // Shows the pointer position with three decimals, e.g. (12.34567, -3) becomes "12.346,
            // -3.000". No culture is passed, so the number format follows the current culture.
            viewContext.Coordinates = string.Format("{0:F3}, {1:F3}", mousePoint.X, mousePoint.Y);

            // A non-null mouseDownPoint means a press is pending; because it is cleared below,
            // only the first move after a press gets into this block.
            if (viewContext.mouseDownPoint != null)
            {
                // Translation starts only if the press landed on something translatable while in
                // SELECT mode. Any other press followed by a move becomes a drag selection from
                // the press point to the current point.
                if (viewContext.mouseOnTranslateableContext && viewContext.interactMode == CAD2DViewContext.InteractMode.SELECT)
                {
                    viewContext.mouseOnTranslateableContext = false;   // will start translating; don't need this flag anymore
                    
                    new DynamicTranslateEventHandler(CAD2DProject,
                                                     viewContext,
                                                     viewContext.getTranslateablesFromSelection(),
                                                     new LORRAVIA2DPoint(viewContext.mouseDownPoint.Value)).StartActions();
                }
                else
                {
                    new DragSelectionEventHandler(viewContext,
                                                  viewContext.mouseDownPoint.Value,
                                                  mousePoint).StartActions();
                }
                // Clearing the press point makes later moves skip this block, so each press starts
                // at most one translate or drag handler.
                viewContext.mouseDownPoint = null; 

                return; // don't want to handle any mouse moves while dragging or translating, but only the events
            }

            // With no pending press, ordinary hover handling goes to the view context.
            viewContext.handleMouseMove(mousePoint);
        }

        void on_cad2dproject_property_changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        #endregion

        #region  postprocessing

        protected override void RaisePostProcessEntitiesAndLabels()
        {
        }

        #endregion


        #region status bar and context menus
        /// <summary>
        /// Builds the status bar groups in display order: Snap, Grid, Selection. The buttons bind
        /// to commands on viewContext and on the workspace's ViewCommandList and
        /// SelectionCommandList, so Workspace.This must be a CAD2DWorkspace whose command lists
        /// already exist. Overrides can call this and then add or remove groups.
        /// </summary>
        protected virtual List<StatusBarGroupModel> InitStatusBarCommands()
        {
            List<StatusBarGroupModel> result = new List<StatusBarGroupModel>();

            StatusBarGroupModel snapToolbar = new StatusBarGroupModel(DisplaySettings)
            {
                Caption = "Snap",
                IconSource = "Snap",
                Tooltip = "Snap, Ortho, OSnap, etc.",
                Commands = new List<StatusBarButtonViewModel>()
                {
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        // Each of the three checkable buttons toggles one snap mode, while the two
                        // plain buttons after the separator switch all modes on or off at once.
                        Caption = "Snap",
                        IconSource = "Snap",
                        Tooltip = "Toggle vertex snap",
                        rCommand = viewContext.SnapOnCommand
                    },
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Ortho",
                        IconSource = "Null",
                        Tooltip = "Toggle orthogonal snap",
                        rCommand = viewContext.OrthoSnapCommand
                    },
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "OSnap",
                        IconSource = "Null",
                        Tooltip = "Toggle object snap",
                        rCommand = viewContext.OSnapCommand
                    },
                    new SeperatorStatusBarButtonViewModel(),
                    new StatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Turn All On",
                        IconSource = "Done",
                        rCommand = viewContext.AllSnapCommand
                    },
                    new StatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Turn All Off",
                        IconSource = "Cancel",
                        rCommand = viewContext.NoSnapCommand
                    }
                }
            };
            // Groups are appended in the order they should appear, so inserting a new group means
            // placing its Add between these.
            result.Add(snapToolbar);

            StatusBarGroupModel gridToolbar = new StatusBarGroupModel(DisplaySettings)
            {
                Caption = "Grid",
                IconSource = "Grid",
                Tooltip = "Grid visibility and options",
                Commands = new List<StatusBarButtonViewModel>()
                {
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Grid",
                        IconSource = "Grid",
                        Tooltip = "Toggle grid visibility",
                        rCommand = viewContext.GridCommand
                    },
                    new SeperatorStatusBarButtonViewModel(),
                    new StatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Grid Options...",
                        IconSource = "DisplayOptions",
                        rCommand = (Workspace.This as CAD2DWorkspace).ViewCommandList.GridOptionsCommand
                    }
                }
            };
            result.Add(gridToolbar);

            StatusBarGroupModel selectionToolbar = new StatusBarGroupModel(DisplaySettings)
            {
                Caption = "Selection",
                IconSource = "Selection",
                Tooltip = "Selection options",
                Commands = new List<StatusBarButtonViewModel>()
                {
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Select only inside drag selection",
                        IconSource = "Selection",
                        Tooltip = "When dragging a window, an object must be completely inside the window to be selected",
                        rCommand = (Workspace.This as CAD2DWorkspace).SelectionCommandList.SelectOnlyInsideDragSelectionCommand
                    },
                    new SeperatorStatusBarButtonViewModel(),
                    new CheckableStatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Show Selected Extents",
                        IconSource = "VisibleDark",
                        Tooltip = "Toggle drawing of the overall extents of all the selected entities",
                        rCommand = (Workspace.This as CAD2DWorkspace).ViewCommandList.DrawBoundsRectCommand
                    },
                    new StatusBarButtonViewModel(DisplaySettings)
                    {
                        Caption = "Filter...",
                        IconSource = "DialogFilterBlack"
                    }
                }
            };
            result.Add(selectionToolbar);


            return result;
        }

        /// <summary>
        /// what to do when mouse button is down on viewport
        /// </summary>
        protected virtual void OnViewportMouseRightButtonDown(Point pt)
        {
            // The selection is updated from the click point first, when selection is allowed, so
            // the menu lookup below runs after the selection has changed.
            if (viewContext.canSelect())
            {
                viewContext.selectFromClick(pt, false);
            }

            string contextMenuName = CAD2DContextMenuClass.get_current_right_click_menu_name(this, pt);
            // Null, empty and whitespace-only names all fall back to the subclass's default menu.
            if (String.IsNullOrWhiteSpace(contextMenuName))
            {
                contextMenuName = get_default_rclick_menu_name();
            }

            // TURN OFF THIS TOOLTIP THAT FLASHES UP ON RIGHT-CLICK
            viewContext.TooltipVisible = false;
            // The tooltip is hidden before the menu opens, and the menu is anchored to the
            // viewport's control.
            Workspace.This.show_context_menu(Viewport.Control, contextMenuName);
        }

        /// <summary>
        /// Maps an entity's type to a context menu name. Tests run in order and the first match
        /// wins, so an entity passing more than one test gets the earlier menu. An entity matching
        /// none yields an empty string. The method is virtual, so subclasses can add types.
        /// </summary>
        public virtual string get_context_menu_for_entity(RFC2DEntity ent)
        {
            string contextMenuName = "";

            if (ent is AnnotationPolyEntity)
            {
                contextMenuName = "AnnotationDefaultContextMenu";
                // Text boxes put their own menu first, then a separator, then the shared
                // annotation menu. An exact AnnotationPolyEntity (not a subclass) gets the shared
                // menu first and the poly menu after it. Any other annotation subclass gets only
                // the shared menu.
                if (ent is AnnotationTextBoxEntity)
                {
                    contextMenuName = ContextMenuHelper.append_menus("AnnotationTextBoxContextMenu", "SeperatorContextMenu", contextMenuName);
                }
                else if (ent.GetType() == typeof(AnnotationPolyEntity))
                {
                    contextMenuName = ContextMenuHelper.append_menus(contextMenuName, "SeperatorContextMenu", "AnnotationPolyContextMenu");
                }
            }
            else if(ent is LineLoadEntity)
            {
                contextMenuName = "LineLoadContextMenu";
            }
            else if (ent is DistributedLoadEntity)
            {
                contextMenuName = "DistributedLoadContextMenu";
            }
            else if(ent is LORRAVIA2DPolylineEntity)
            {
                contextMenuName = CAD2DProjectViewContext.DEFAULT_POLY_CONTEXT_MENU;
            }

            return contextMenuName;
        }

        /// <summary>
        /// Fallback used by the right-click handler whenever the click-based lookup returns a blank
        /// name.
        /// </summary>
        protected abstract string get_default_rclick_menu_name();
        #endregion
    
        /// <summary>
        /// Runs before viewContext exists, and the resulting ViewModelContainer is passed straight
        /// into the CAD2DViewContext constructor.
        /// </summary>
        protected abstract void CreateViewModelContainer();
    
        /// <summary>
        /// Runs after viewContext and the viewport mouse handlers are set up, but before the status
        /// bar commands are assigned.
        /// </summary>
        protected abstract void InitViewModelContainer();
    
        /// <summary>
        /// The default does nothing; subclasses override it to react to changed nodes.
        /// </summary>
        public virtual void ProcessChangesToNodeGroups(IEnumerable<CADNode> changedNodes)
        {

        }
    }
}
