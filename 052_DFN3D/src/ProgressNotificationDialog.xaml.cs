/*
 * Shows progress for background work run by a ModelSpace3DControl. The view model's progress,
 * cancel and completion handlers are registered with the control, and a "CloseProgressBar" change
 * from the view model closes the window. Both the Cancel button and any window close ask the
 * control to cancel its work.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CADModelSpace3D;
using DFN3DModel;
using devDept.Eyeshot;
using Tooler;
using static devDept.Eyeshot.Environment;

namespace DFN3D
{
	/// <summary>
	/// Interaction logic for ProgressNotificationDialog.xaml
	/// </summary>
	public partial class ProgressNotificationDialog : ToolWindow
	{
		#region Public ctor

		public ProgressNotificationDialog(Window parent, ModelSpace3DControl ms,
			string task_name) : base(parent)
		{
			_MS = ms;
			_VM = new ProgressNotificationViewModel(task_name);
			
			this.DataContext = _VM;
			if (_VM != null)
			{
				_VM.PropertyChanged += _VM_PropertyChanged;

				_MS?.AddWorkUnitEvents(_VM.ProgressChanged, 
					_VM.WorkCancelled, 
					_VM.WorkCompleted);
			}

			InitializeComponent();
		}

		#endregion Public ctor

		#region Private methods

		private void _VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CloseProgressBar")
				this.Close();
			else
				NotifyPropertyChanged(nameof(_VM.ProgressChanged));
		}

		private void CancelButtonClick(object sender, RoutedEventArgs e)
		{
			_MS?.CancelWork();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close, including the one started by CloseProgressBar, so CancelWork is
			// also called after the work has ended.
			_MS?.CancelWork();
			base.OnClosing(e);
		}

		private ProgressNotificationViewModel _VM { get; set; }
		private ModelSpace3DControl _MS { get; set; }

		#endregion Private methods
	}

	/// <summary>
	/// Holds a single in-progress flag, set from the constructor and writable afterwards.
	/// </summary>
	class BackgroundWorkState
	{
		public BackgroundWorkState(bool initial_state)
		{
			InProgress = initial_state;
		}

		public bool InProgress { get; set; }
	}
}
