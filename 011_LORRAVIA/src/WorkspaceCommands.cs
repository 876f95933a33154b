/*
 * Provides the view and window commands that menus and toolbars bind to. Each command is a
 * RelayCommand built on the first read of its property and kept in a field, pairing an On method
 * that acts with a Can method that decides whether it is enabled. Most targets are reached through
 * Workspace.This and its active document view, or through the command parameter, which the
 * CommandList helpers unpack. Several Can methods also push a checked state onto the sending
 * widgets, so they run for that side effect as well as for their result. ViewCommands changes the
 * active view, its display settings and the project's groups, and WindowCommands arranges document
 * windows and the dock layout.
 */
using System.Linq;
using LORRAVIA;
using LORRAVIA.AppActions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
	public class ViewCommands : CommandList
	{
		public ViewCommands(Workspace ws) : base(ws)
		{
		}

		#region Options Dialogs

		/// <summary>
		/// Built on the first read and reused afterwards, so every binding gets the same command
		/// object; the other command fields follow the same pattern.
		/// </summary>
		RelayCommand _DisplayOptionsCommand;
		public ICommand DisplayOptionsCommand
		{
			get
			{
				if (_DisplayOptionsCommand == null)
					_DisplayOptionsCommand = new RelayCommand(p => OnDisplayOptions(p), p => CanDisplayOptions(p));
				return _DisplayOptionsCommand;
			}
		}

		private bool CanDisplayOptions(object parameter)
		{
			// Enabled whenever the parameter has the sender-plus-optional-active-object form; no
			// project or view is checked here.
			return AssertValidCommandParameter(parameter, UICommandParameterType.SenderAndOptionalActiveObject);
		}

		private void OnDisplayOptions(object parameter)
		{
			// project is null when the active project is not 2D, and displaySettings is null when
			// the active view is not a CAD2DDocumentViewModel. Both are handed to the window as
			// they are.
			ICAD2DStagedProject project = Workspace.This.ActiveProject as ICAD2DStagedProject;
			CAD2DDisplaySettings displaySettings = (Workspace.This.ActiveDocumentView as CAD2DDocumentViewModel)?.CADProjectViewContext.DisplaySettings;
			GroupedPropertyWindow displayOptionsWindow = new GroupedPropertyWindow(
				Application.Current.MainWindow, project, project?.Units, displaySettings, "Display Options", false, false);
			// Show is modeless, so this returns at once while the window stays open on
			// displaySettings.
			displayOptionsWindow.Show();
		}
		#endregion

		#region GridOptions

		RelayCommand _GridOptionsCommand;
		public ICommand GridOptionsCommand
		{
			get
			{
				if (_GridOptionsCommand == null)
					_GridOptionsCommand = new RelayCommand(p => OnGridOptions(p), p => CanGridOptions(p));
				return _GridOptionsCommand;
			}
		}

		private bool CanGridOptions(object parameter)
		{
			// Unlike CanDisplayOptions, this is enabled only while a 2D document view is active.
			return Workspace.This.ActiveDocumentView is CAD2DDocumentViewModel;
		}

		private void OnGridOptions(object parameter)
		{
			// Stores "Grid" under the same window title that OnDisplayOptions passes, and does so
			// before that window is built by the call below.
			Workspace.This.ActiveProject?.SetWindowLastItemSelected("Display Options", "Grid");
			OnDisplayOptions(parameter);
		}
		#endregion


		#region ViewLock

		RelayCommand _ViewLockCommand;
		public ICommand ViewLockCommand
		{
			get
			{
				if (_ViewLockCommand == null)
					_ViewLockCommand = new RelayCommand(p => OnViewLock(p), p => CanViewLock(p));
				return _ViewLockCommand;
			}
		}

		private bool CanViewLock(object parameter)
		{
			// t1 is null when the workspace is not a CAD2DWorkspace.
			bool? t1 = (Workspace.This as CAD2DWorkspace)?.ViewLock;
			IUICommandWidget sender;
			// The non-short-circuit '|' runs SetCheckedAllPossibleUIModels even when the sender is
			// found, so the checked state follows ViewLock on every can-execute query. The command
			// is enabled if either call returns true.
			if (GetCommandParameterSender(true, parameter, out sender) | SetCheckedAllPossibleUIModels(parameter, sender, t1))
			{
				return true;
			}
			return false;
		}

		private void OnViewLock(object parameter)
		{
			(Workspace.This as CAD2DWorkspace).ViewLock = !(Workspace.This as CAD2DWorkspace).ViewLock;
		}
		#endregion	

		#region PanView
		RelayCommand _PanViewCommand;
		public ICommand PanViewCommand
		{
			get
			{
				if (_PanViewCommand == null)
					_PanViewCommand = new RelayCommand(p => OnPanView(p), p => CanPanView(p));
				return _PanViewCommand;
			}
		}

		private bool CanPanView(object parameter)
		{
			// The command shows as checked while the active 2D view's current event is a
			// PanViewEventHandler. Without a 2D view, test is null and the check is false.
			var test = (Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext)?.getCurrentEvent();
			bool? checkedValue = (test is PanViewEventHandler);
			IUICommandWidget sender;
			if (GetCommandParameterSender(true, parameter, out sender) | SetCheckedAllPossibleUIModels(parameter, sender, checkedValue))
			{
				return true;
			}
			return false;
		}

		private void OnPanView(object parameter)
		{
			CAD2DDocumentViewModel documentViewModel;
			IUICommandWidget sender;
			CAD2DProjectViewContext projectViewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
			// Returns without acting when the parameter lacks a sender or a
			// CAD2DDocumentViewModel.
			if (!GetCommandParameterSenderAndActiveObject(false, parameter, out sender, out documentViewModel))
				return;

			PanViewEventHandler panViewEventHandler = projectViewContext?.getCurrentEvent() as PanViewEventHandler;
			// A click while panning is active ends the pan. Otherwise a new pan handler starts on
			// the parameter's document view, so the command works as a toggle.
			if (panViewEventHandler != null)
			{
				panViewEventHandler.CompleteEvent();
			}
			else
			{
				panViewEventHandler = new PanViewEventHandler(documentViewModel.CADProjectViewContext.viewContext);
				panViewEventHandler.StartActions();
			}
		}
		#endregion	

		#region Zoom
		RelayCommand _ZoomInCommand;
		public ICommand ZoomInCommand
		{
			get
			{
				if (_ZoomInCommand == null)
					_ZoomInCommand = new RelayCommand(p => OnZoomInOut(p, true), p => CanZoomInOut(p));
				return _ZoomInCommand;
			}
		}
		RelayCommand _ZoomOutCommand;
		public ICommand ZoomOutCommand
		{
			get
			{
				if (_ZoomOutCommand == null)
					_ZoomOutCommand = new RelayCommand(p => OnZoomInOut(p, false), p => CanZoomInOut(p));
				return _ZoomOutCommand;
			}
		}

		private bool CanZoomInOut(object parameter)
		{
			return AssertValidCommandParameter(parameter, UICommandParameterType.SenderAndOptionalActiveObject);
		}

		private void OnZoomInOut(object parameter, bool zoom_in)
		{
			CAD2DDocumentViewModel cadViewModel;
			IUICommandWidget sender;

			if (!GetCommandParameterSenderAndActiveObject(false, parameter, out sender, out cadViewModel))
				return;
			// zoom_in sets the direction of the transform change, and the viewport is then
			// invalidated so the new transform is shown.
			cadViewModel.CADProjectViewContext.Viewport.Transform.zoom_in_out(zoom_in);
			cadViewModel.CADProjectViewContext.Viewport.Invalidate(false);
		}

		RelayCommand _zoomFitAllCommand;
		public System.Windows.Input.ICommand ZoomFitAllCommand
		{
			get
			{
				if (_zoomFitAllCommand == null)
					_zoomFitAllCommand = new RelayCommand(p => OnZoomFitAll(p), p => CanZoomFitAll(p));
				return _zoomFitAllCommand;
			}
		}

		private bool CanZoomFitAll(object parameter)
		{
			return AssertValidCommandParameter(parameter, UICommandParameterType.SenderAndOptionalActiveObject);
		}

		private void OnZoomFitAll(object parameter)
		{
			CAD2DDocumentViewModel cadViewModel;
			IUICommandWidget sender;

			if (!GetCommandParameterSenderAndActiveObject(false, parameter, out sender, out cadViewModel))
				return;

			cadViewModel.CADProjectViewContext.Viewport.ZoomFitAll();
		}
		RelayCommand _ZoomFitSelectedCommand;
		public System.Windows.Input.ICommand ZoomFitSelectedCommand
		{
			get
			{
				if (_ZoomFitSelectedCommand == null)
					_ZoomFitSelectedCommand = new RelayCommand(p => OnZoomFitSelected(p), p => CanZoomFitSelected(p));
				return _ZoomFitSelectedCommand;
			}
		}

		private bool CanZoomFitSelected(object parameter)
		{
			// Enabled only when a 2D view is active and its selection reports a selected node. The
			// '== true' turns the null from any missing link into false.
			return (Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext)?.Selection?.IsAnyNodeSelected() == true;
		}

		/// <summary>
		/// Does nothing when the active view is not 2D, because the null-conditional chain stops.
		/// </summary>
		private void OnZoomFitSelected(object parameter)
		{
			(Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext)?.Viewport.ZoomFitSelected();
		}
		RelayCommand _zoomWindowCommand;
		public System.Windows.Input.ICommand ZoomWindowCommand
		{
			get
			{
				if (_zoomWindowCommand == null)
					_zoomWindowCommand = new RelayCommand(p => OnZoomWindow(p), p => CanZoomWindow(p));
				return _zoomWindowCommand;
			}
		}

		private bool CanZoomWindow(object parameter)
		{
			return AssertValidCommandParameter(parameter, UICommandParameterType.SenderAndOptionalActiveObject);
		}

		private void OnZoomWindow(object parameter)
		{
			CAD2DDocumentViewModel cadViewModel;
			IUICommandWidget sender;

			if (!GetCommandParameterSenderAndActiveObject(false, parameter, out sender, out cadViewModel))
				return;

			// Builds a new handler on each call and starts it on the parameter's view context.
			ZoomWindowEventHandler v = new ZoomWindowEventHandler(cadViewModel.CADProjectViewContext.viewContext);
			v.StartActions();
		}
		#endregion

		#region viewContext

		RelayCommand _DrawBoundsRectCommand;
		public ICommand DrawBoundsRectCommand
		{
			get
			{
				if (_DrawBoundsRectCommand == null)
					_DrawBoundsRectCommand = new RelayCommand(p => OnDrawBoundsRect(p), p => CanDrawBoundsRect(p));
				return _DrawBoundsRectCommand;
			}
		}
		public bool CanDrawBoundsRect(object parameter)
		{
			// The checked state mirrors DrawBoundsRect, and it is null when no 2D view or no
			// display settings are active.
			bool? t1 = (Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext)?.DisplaySettings?.DrawBoundsRect;
			IUICommandWidget sender;
			if (GetCommandParameterSender(true, parameter, out sender) | SetCheckedAllPossibleUIModels(parameter, sender, t1))
			{
				return true;
			}
			return false;
		}

		public void OnDrawBoundsRect(object parameter)
		{
			CAD2DProjectViewContext projectViewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
			if (projectViewContext == null)
				return;
			// Flips the setting on the active view's display settings, which CanDrawBoundsRect
			// reads back as the checked state.
			projectViewContext.DisplaySettings.DrawBoundsRect = !projectViewContext.DisplaySettings.DrawBoundsRect;
		}

		RelayCommand _showBoundaryIntersectionsCommand;
		public ICommand ShowBoundaryIntersectionsCommand
		{
			get
			{
				if (_showBoundaryIntersectionsCommand == null)
					_showBoundaryIntersectionsCommand = new RelayCommand(p => OnShowBoundaryIntersections(p), p => CanShowBoundaryIntersections(p));
				return _showBoundaryIntersectionsCommand;
			}
		}
		public bool CanShowBoundaryIntersections(object parameter)
		{
			// The checked state mirrors the view context's ShowBoundaryIntersections flag, which
			// OnShowBoundaryIntersections flips.
			bool? t1 = (Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext)?.viewContext.ShowBoundaryIntersections;
			IUICommandWidget sender;
			if (GetCommandParameterSender(true, parameter, out sender) | SetCheckedAllPossibleUIModels(parameter, sender, t1))
			{
				return true;
			}
			return false;
		}

		public void OnShowBoundaryIntersections(object parameter)
		{
			CAD2DProjectViewContext projectViewContext = Workspace.This?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
			if (projectViewContext == null)
				return;
			projectViewContext.viewContext.ShowBoundaryIntersections = !projectViewContext.viewContext.ShowBoundaryIntersections;
		}
		RelayCommand _showGroupingCommand;
		public ICommand ShowGroupingCommand
		{
			get
			{
				if (_showGroupingCommand == null)
					_showGroupingCommand = new RelayCommand(p => OnShowGrouping(p), p => CanShowGrouping(p));
				return _showGroupingCommand;
			}
		}

		private bool CanShowGrouping(object parameter)
		{
			// This command needs both a sender and a CAD2DDocumentViewModel and is disabled
			// otherwise. Only a CheckableUICommandModel button gets its check set.
			if (GetCommandParameterSenderAndActiveObject(true, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel dm))
			{
				var checkable = sender.ButtonUICommand as CheckableUICommandModel;
				if (checkable != null)
					checkable.IsChecked = dm.CADProjectViewContext.DisplaySettings.VisualizeByGroups;
				return true;
			}

			return false;
		}

		private void OnShowGrouping(object parameter)
		{
			if (GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel dm))
			{								
				// Flips VisualizeByGroups on the parameter's document, the value CanShowGrouping
				// shows as checked.
				dm.CADProjectViewContext.DisplaySettings.VisualizeByGroups = !dm.CADProjectViewContext.DisplaySettings.VisualizeByGroups;				
			}
		}

		RelayCommand _defineGroupsCommand;
		public ICommand DefineGroupsCommand
		{
			get
			{
				if (_defineGroupsCommand == null)
					_defineGroupsCommand = new RelayCommand(p => OnDefineGroups(p), p => CanDefineGroups(p));
				return _defineGroupsCommand;
			}
		}

		private bool CanDefineGroups(object parameter)
		{
			bool v = GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel dm);
			// Disabled while the project runs any other operation, including an open group editor,
			// because DefineGroups holds DefiningGroups until that window closes.
			return v && dm.CADProj.ActiveOperation == OperationMode.Idle;
		}

		public void OnDefineGroups(object parameter)
		{
			if (GetCommandParameterActiveObject(true, parameter, out CAD2DDocumentViewModel dm))
			{
				DefineGroups(dm);
			}
		}

		/// <summary>
		/// Opens the modeless group editor on clones of the project's groups, so edits only reach
		/// the project through CAD2DDefineGroupsAction when the user accepts. The method returns
		/// with nothing done for a null view model or a non-idle project.
		/// </summary>
		public static void DefineGroups(CAD2DDocumentViewModel cadViewModel, GroupModel selectedGroup = null)
		{
			if (cadViewModel == null)
				return;

			// CADProjectViewContext.Project supplies the groups and the operation state, while
			// CADProj supplies the node database and the action manager.
			var cadContext = cadViewModel.CADProjectViewContext;
			var project = cadContext.Project;
			if (project.ActiveOperation != OperationMode.Idle)
				return;

			var cadProject = cadViewModel.CADProj;

			HashSet<string> groupsInModel = new HashSet<string>();
			// Collects the GUID of every group set on any node, skipping null values, and passes
			// the set to the window as groupsInModel.
			foreach (var cn in cadProject.Database.GetAllNodes())
			{
				foreach (var gr in cn.NodeGrouping)
				{
					if (gr.Value != null)
						groupsInModel.Add(gr.Value.GUID);
				}
			}
			// selectedIndex stays -1 when no group is given, and IndexOf also returns -1 for a
			// group not in DefinedGroups.
			int selectedIndex = -1;
			if (selectedGroup != null)
				selectedIndex = project.DefinedGroups.IndexOf(selectedGroup);

			List<GroupModel> groupsCopy = new List<GroupModel>(project.DefinedGroups.Count);
			foreach (var gr in project.DefinedGroups)
				groupsCopy.Add(gr.Clone() as GroupModel);

			// Set before the window opens, so CanDefineGroups and any other Idle check turn down a
			// second editor while this one is open.
			project.ActiveOperation = OperationMode.DefiningGroups;
			var groupWindow = new GroupDefinitionWindow(Application.Current.MainWindow, groupsInModel, groupsCopy, selectedIndex, false);
			groupWindow.Closing += new CancelEventHandler((object sender, CancelEventArgs args) => 
			{
				// ModelessResult decides whether the edits are applied. A false result drops the
				// clones, and DefinedGroups stays as it was.
				if (groupWindow.ModelessResult)
				{
					cadProject.ActionManager.Do(new CAD2DDefineGroupsAction(groupWindow.DefinedGroupList, groupWindow.DeletedGroups, project as CAD2DProject));
				}
				// Runs for both results, so a cancelled editor also returns the project to Idle.
				project.ActiveOperation = OperationMode.Idle;
			});
			groupWindow.Show();
		}

		/// <summary>
		/// The 3D form: opens the same group editor on clones of the 3D project's groups, and when
		/// the user accepts, the edits reach the project through DefineGroupsAction on the
		/// project's undo/redo manager. Nothing is done for a null view model or a non-idle project.
		/// </summary>
		public static void DefineGroups(CADDocumentViewModel cadViewModel, GroupModel selectedGroup = null)
		{
			if (cadViewModel == null)
				return;

			var cadContext = cadViewModel.CADProjectViewContext;
			var project = cadViewModel.Proj;
			if (project.ActiveOperation != OperationMode.Idle)
				return;

			// The GUIDs of the groups assigned to any node at any stage; null entries are skipped.
			HashSet<string> groupsInModel = new HashSet<string>();
			foreach (var node in cadViewModel.CADProj.GeomGraph.Nodes)
			{
				foreach (var gr in node.NodeGrouping.StageValues)
				{
					if (gr.Value != null)
						groupsInModel.Add(gr.Value.GUID);
				}
			}
			int selectedIndex = -1;
			if (selectedGroup != null)
				selectedIndex = project.DefinedGroups.IndexOf(selectedGroup);

			List<GroupModel> groupsCopy = new List<GroupModel>(project.DefinedGroups.Count);
			foreach (var gr in project.DefinedGroups)
				groupsCopy.Add(gr.Clone() as GroupModel);

			project.ActiveOperation = OperationMode.DefiningGroups;
			var groupWindow = new GroupDefinitionWindow(Application.Current.MainWindow, groupsInModel, groupsCopy, selectedIndex, false);
			groupWindow.Closing += new CancelEventHandler((object sender, CancelEventArgs args) =>
			{
				if (groupWindow.ModelessResult)
				{
					// The 3D action takes the view context rather than the project and goes
					// through UndoRedoManager.DoAction instead of an action manager.
					project.UndoRedoManager.DoAction(new DefineGroupsAction(groupWindow.DefinedGroupList, groupWindow.DeletedGroups, cadContext));
				}
				project.ActiveOperation = OperationMode.Idle;
			});
			groupWindow.Show();
		}
		#endregion

		/// <summary>
		/// Selects every leaf of the 3D document's node tree (the shown nodes with no children) that
		/// is a geometry node, adding them to the current selection.
		/// </summary>
		public static void SelectAllLeafNodes(CADDocumentViewModel context)
		{
			// Any missing link in the chain returns with nothing selected.
			var activePieces = context?.CADProj?.GeomGraph?.GeometryDisplayControl;
			if (activePieces == null)
				return;

			// A node that has children is left out even if it is a GeometryNode. Cast only changes
			// the element type to what select takes.
			var leaves = activePieces.ActiveNodeList
				.Where(node => node.Children.Count == 0)
				.OfType<GeometryNode>()
				.Cast<ISelectableEntityModel>()
				.ToList();
			activePieces.select(leaves, true, context);
		}
	}

	public class WindowCommands : CommandList
	{
		public WindowCommands(Workspace ws) : base(ws)
		{
		}

		/// <summary>
		/// The arranging and layout commands work on the main window's dock layout, which only
		/// the 2D main window has; the 3D main windows show one document view at a time.
		/// </summary>
		private static bool HasDockLayout
		{
			get { return Application.Current?.MainWindow is CAD2DMainWindow; }
		}

		#region DocumentWindows

		RelayCommand _newWindowCommand;
		public ICommand NewWindowCommand
		{
			get
			{
				if (_newWindowCommand == null)
					_newWindowCommand = new RelayCommand(p => OnNewWindow(p), p => CanNewWindow(p));
				return _newWindowCommand;
			}
		}

		private bool CanNewWindow(object parameter)
		{
			bool canExecute = false;
			Project cadProj;
			// Enabled only for a parameter holding a Project that is idle, so no window opens
			// during group editing or another operation.
			if (GetCommandParameterActiveObject(true, parameter, out cadProj))
				canExecute = cadProj.ActiveOperation == OperationMode.Idle;
			return canExecute;
		}

		private void OnNewWindow(object parameter)
		{
			Project cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			// NewDocumentView reports failure through its result, which becomes a message naming
			// the project.
			if (!this.WorkspaceContext.NewDocumentView(cadProj))
				MessageBox.Show("Failed to create window for " + cadProj.Title);
		}
		#endregion

		#region CascadeWindows

		RelayCommand _cascadeWindowCommand;
		public ICommand CascadeWindowCommand
		{
			get
			{
				if (_cascadeWindowCommand == null)
					_cascadeWindowCommand = new RelayCommand(p => OnCascadeWindows(p), p => CanCascadeWindows(p));
				return _cascadeWindowCommand;
			}
		}

		private bool CanCascadeWindows(object parameter)
		{
			// Depends only on the main window's type, not on the parameter or on an open project.
			return HasDockLayout;
		}

		/// <summary>
		/// The casts to CAD2DMainWindow rely on the same main-window type that CanCascadeWindows
		/// requires. Without it, dockLayoutManager and documentHost cannot be reached.
		/// </summary>
		private void OnCascadeWindows(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			(WorkspaceContext as CAD2DWorkspace).CascadeAllViews((Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager, (Application.Current.MainWindow as CAD2DMainWindow).documentHost);
		}
		#endregion

		#region TileVerticallyWindows

		RelayCommand _tileVerticallyWindowCommand;
		public ICommand TileVerticallyWindowCommand
		{
			get
			{
				if (_tileVerticallyWindowCommand == null)
					_tileVerticallyWindowCommand = new RelayCommand(p => OnTileVerticallyWindows(p), p => CanTileVerticallyWindows(p));
				return _tileVerticallyWindowCommand;
			}
		}

		private bool CanTileVerticallyWindows(object parameter)
		{
			return HasDockLayout;
		}

		/// <summary>
		/// Passes false to TileAllViews, while the horizontal command passes true; both use the
		/// main window's dock layout manager and document host.
		/// </summary>
		private void OnTileVerticallyWindows(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			(WorkspaceContext as CAD2DWorkspace).TileAllViews(false, (Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager, (Application.Current.MainWindow as CAD2DMainWindow).documentHost);
		}
		#endregion

		#region TileHorizontallyWindows

		RelayCommand _tileHorizontallyWindowCommand;
		public ICommand TileHorizontallyWindowCommand
		{
			get
			{
				if (_tileHorizontallyWindowCommand == null)
					_tileHorizontallyWindowCommand = new RelayCommand(p => OnTileHorizontallyWindows(p), p => CanTileHorizontallyWindows(p));
				return _tileHorizontallyWindowCommand;
			}
		}

		private bool CanTileHorizontallyWindows(object parameter)
		{
			return HasDockLayout;
		}

		private void OnTileHorizontallyWindows(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			(WorkspaceContext as CAD2DWorkspace).TileAllViews(true, (Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager, (Application.Current.MainWindow as CAD2DMainWindow).documentHost);
		}
		#endregion

		#region ResetAllWindows

		RelayCommand _resetAllWindowCommand;

		public ICommand ResetAllWindowCommand
		{
			get
			{
				if (_resetAllWindowCommand == null)
					_resetAllWindowCommand = new RelayCommand(p => OnResetAllWindows(p), p => CanResetAllWindows(p));
				return _resetAllWindowCommand;
			}
		}

		private bool CanResetAllWindows(object parameter)
		{
			return HasDockLayout;
		}

		/// <summary>
		/// Resets every view through the workspace, using the same dock layout manager and document
		/// host as the cascade and tile commands.
		/// </summary>
		private void OnResetAllWindows(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			(WorkspaceContext as CAD2DWorkspace).ResetAllViews((Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager, (Application.Current.MainWindow as CAD2DMainWindow).documentHost);
		}
		#endregion	

		#region Layout

		RelayCommand _SaveLayoutCommand;
		public ICommand SaveLayoutCommand
		{
			get
			{
				if (_SaveLayoutCommand == null)
					_SaveLayoutCommand = new RelayCommand(p => OnSaveLayout(p), p => CanSaveLayout(p));
				return _SaveLayoutCommand;
			}
		}

		private bool CanSaveLayout(object parameter)
		{
			return HasDockLayout;
		}

		/// <summary>
		/// Saves the main window's dock layout through the workspace. The load and defaults
		/// commands below hand the same manager to their workspace calls.
		/// </summary>
		private void OnSaveLayout(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			WorkspaceContext.SaveLayout((Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager);
		}
		RelayCommand _LoadLayoutCommand;
		public ICommand LoadLayoutCommand
		{
			get
			{
				if (_LoadLayoutCommand == null)
					_LoadLayoutCommand = new RelayCommand(p => OnLoadLayout(p), p => CanLoadLayout(p));
				return _LoadLayoutCommand;
			}
		}

		private bool CanLoadLayout(object parameter)
		{
			return HasDockLayout;
		}

		private void OnLoadLayout(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			WorkspaceContext.LoadLayout((Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager);
		}
		RelayCommand _DefaultsLayoutCommand;
		public ICommand DefaultsLayoutCommand
		{
			get
			{
				if (_DefaultsLayoutCommand == null)
					_DefaultsLayoutCommand = new RelayCommand(p => OnDefaultsLayout(p), p => CanDefaultsLayout(p));
				return _DefaultsLayoutCommand;
			}
		}

		private bool CanDefaultsLayout(object parameter)
		{
			return HasDockLayout;
		}

		private void OnDefaultsLayout(object parameter)
		{
			CAD2DProject cadProj;
			GetCommandParameterActiveObject(false, parameter, out cadProj);
			// Restores the default layout on the main window's dock manager, again reached through
			// the CAD2DMainWindow cast that CanDefaultsLayout requires.
			WorkspaceContext.DefaultsLayout((Application.Current.MainWindow as CAD2DMainWindow).dockLayoutManager);
		}
		#endregion
	}
}
