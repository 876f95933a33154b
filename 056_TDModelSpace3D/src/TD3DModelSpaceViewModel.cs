/*
 * Builds the view model behind the 3D control: a single TD3DViewModel, exposed through TD3DVM,
 * plus the dock view list that holds it followed by its file, layer, selection and display panels.
 */
using System.Collections.ObjectModel;
using CADModelSpace;
using Tooler.Utils;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System.Windows;
using CADModelSpace3D;
using LORRAVIA;

namespace TDModelSpace3D
{
    public class TD3DModelSpaceViewModel 
    {
        public TD3DModelSpaceViewModel()
        {
            DockViews = new ObservableCollection<object>();
            TD3DVM = new TD3DViewModel();
            DockViews.Add(TD3DVM);
            DockViews.Add(TD3DVM.FileIOVM);
            DockViews.Add(TD3DVM.LayersVM);
            DockViews.Add(TD3DVM.SelectionVM);
            DockViews.Add(TD3DVM.DisplayVM);
        }
        public ObservableCollection<object> DockViews { get; private set; }

        public TD3DViewModel TD3DVM { get; private set; }
    }
}
