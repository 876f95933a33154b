/*
 * Extends the shared selection view model with a sub-curve selection command for the 2D control.
 * Initialize keeps a typed reference to the control when it is a CAD2DControl, and the command and
 * event handlers use that reference, so Initialize must run with such a control before any of
 * them. Running the command first ends any earlier action, clears stored redo points and resets to
 * a front view, then switches the control into sub-curve selection and posts status bar prompts
 * wired to a coordinate entry callback.
 */
using CADModelSpace;
using devDept.Eyeshot.Entities;
using devDept.Geometry;			
using devDept.Eyeshot;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Windows;
using Tooler;
using DevExpress.Xpf.Docking.Base;

namespace CADModelSpace2D
{
	public class Selection2DViewModel : SelectionViewModel, IUndoableCommands
	{
		private UndoRedoRelayCommand _SubCurveSelectionCmd;


		private CAD2DControl _CAD2DMV;

		private Stack<Point3D> _RedoActivePoints = new Stack<Point3D>();
		public event EventHandler<UndoRedoCommandItem> AddUndoableCommand;

		public Selection2DViewModel() { }

		#region Undo/Redo

		public bool CanActiveOperationUndo { get { return true; } }
		public bool CanActiveOperationRedo { get { return true; } }

		#endregion
		public override void Initialize(CADControl cad2DMV, EntitiesViewModel entitiesVM, EventHandler<StatusBarData> statusBarUpdater)
		{
			base.Initialize(cad2DMV, entitiesVM, statusBarUpdater);
			// The pattern match leaves _CAD2DMV null when another kind of CADControl is passed,
			// and the members below dereference it, so they need a CAD2DControl here.
			if (cad2DMV is CAD2DControl c) _CAD2DMV = c;

			RaisePropertyChanged(nameof(Selection2DViewModel) + ".Initialize");
		}

		internal void UndoActiveActionEvent(object sender, object e)
		{
			if (_CAD2DMV.IsPathSelection)
			{

			}
		}

		internal void RedoActiveActionEvent(object sender, object e)
		{
			if (_CAD2DMV.IsPathSelection)
			{

			}
		}

		#region SubCurveSelection

		public UndoRedoRelayCommand SubCurveSelectionCommand
		{
			get
			{
				if (_SubCurveSelectionCmd == null)
				{
					// Built once on first read and cached, so every binding gets the same command
					// instance.
					_SubCurveSelectionCmd = new UndoRedoRelayCommand(
						param => this.OnSubCurveSelect(param),
						param => this.PopPathSelectionPoint(param),
						param => this.PushPathSelectionPoint(param),
						param => this.CanSubCurveSelect(param));
				}
				return _SubCurveSelectionCmd;
			}
		}
		bool CanSubCurveSelect(object parameter) { return true; }

		void OnSubCurveSelect(Object parameter)
		{
			EndPreviousCommand();

			// Two modes are set: the 2D-specific one to sub-curve selection and the general one to
			// IDLE.
			_CAD2DMV.SetOperationMode2D(CAD2DControl.OperationMode2D.SUBCURVESELECTION);
			_CAD2DMV.SetOperationMode(CADControl.OperationMode.IDLE);

			var StatusBarTitle = "Sub-Curve Selection";
			var StatusBarMessage = "Click and move  mouse to select path." + System.Environment.NewLine;
			var StatusBarDescription = "Press Enter to add";

			// The preview "0 0" and LENGTH unit seed the numeric entry; typed values are routed to
			// OnCoordEntry, and no 3D entry handler is given.
			StatusBarData args = new StatusBarData
				(StatusBarTitle,
				StatusBarMessage, //Initial message
				StatusBarDescription, //Second part of the message in the description area
				"0 0",                  //Coordinate space preview
				Unit.UnitType.LENGTH,   //Unit System
				OnCoordEntry,           //Data entry for the numerical data
				null);                  //Data entry 3d for the numerical data

			InvokeUpdateStatusBar(args);
		}

		void EndPreviousCommand()
		{
			//If there is an earlier command active then remove artifacts
			_CAD2DMV.EndAction();
			// Clearing the redo points here keeps points from an earlier path out of the new
			// command.
			_RedoActivePoints.Clear();
			_CAD2DMV.SetView(viewType.Front, false, true);



		}

		private void PopPathSelectionPoint(object parameter)
		{

		}

		private void PushPathSelectionPoint(object parameter)
		{
		}


		private void OnCoordEntry(Object sender, RectangularNumericalData d)
		{
			// Null entries are ignored.
			if (d == null) return;
			d.CanPoint3D();
		}

		#endregion

	}
}
