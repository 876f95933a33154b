using System.Collections.ObjectModel;
using Tooler;

namespace CADModelSpace2D
{
	/// <summary>
	/// Top Level VM that contains DockMVVMView toolbars
	/// </summary>
	public class ModelSpace2DViewModel : LORRAVIA.PropertyChangedRaiser
	{
		public ModelSpace2DViewModel()
		{
			// The order of additions sets the order of the dock panels, with the CAD view first
			// and the annotate panel last.
			DockViews = new ObservableCollection<object>();

			// CAD2DVM must be built before the adds below, because each panel is read from it and
			// a null here would add a null entry.
			CAD2DVM = new CAD2DViewModel();
			DockViews.Add(CAD2DVM);					//CAD Visualization VM
			DockViews.Add(CAD2DVM.SelectionVM);     //Selection Manager VM
			DockViews.Add(CAD2DVM.LayersVM);		//Layers Manager VM
			DockViews.Add(CAD2DVM.DisplayVM);       //Display Manager VM
			DockViews.Add(CAD2DVM.FileIOVM);        //FileIO Manager VM
			DockViews.Add(CAD2DVM.DrawVM);			//Draw Manager VM
			DockViews.Add(CAD2DVM.EditVM);			//Edit Manager VM
			DockViews.Add(CAD2DVM.SnappingVM);		//Snap Manager VM
			DockViews.Add(CAD2DVM.AnnotateVM);		//Annotate 2D Models

		}

		public ObservableCollection<object> DockViews { get; private set; }
		public CAD2DViewModel CAD2DVM { get; private set; }

	}
}
