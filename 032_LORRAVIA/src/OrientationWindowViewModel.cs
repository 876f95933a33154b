/*
 * Dialog view model for defining an orientation: it holds the LinearDirection being edited and an
 * optional extra-parameters control, raising a change notification whenever that control is
 * assigned.
 */
using System.Windows.Controls;
using devDept.Geometry;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA
{
	public class OrientationWindowViewModel : DialogViewModelBase
	{
		private UserControl _extraParamsUserControl;

		public OrientationWindowViewModel(LinearDirection direction)
		{
			Direction = direction;
		}

		public LinearDirection Direction {get; set;}

		public UserControl extraParamsUserControl
		{
			get { return _extraParamsUserControl; }
			set
			{
				_extraParamsUserControl = value;
				NotifyPropertyChanged("extraParamsUserControl");
			}
		}

		
		public override string DefaultTitle => "Define Orientation";

		#region Public Methods

		/// <summary>
		/// Does nothing here; subclasses may override it.
		/// </summary>
		public virtual void UnregisterName()
		{

		}

		#endregion
	}
}
