using System.Collections.ObjectModel;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Geometry problem that has visual representation (label) will inherit this interface.
    /// (Ex. Min / Max Limit Error, Intersection Error)
    /// </summary>
    public interface IGeometryProblemViewModel
    {
        /// <summary>
        /// Text shown on the problem's label.
        /// </summary>
        string Label {get;}

        bool IsVisible {get;set;}
        void forceIsVisible(bool value);

        bool IsSelected {get;set;}
        void forceIsSelected(bool value);

        Entity ViewedGeometry {get;}
        /// <summary>
        /// Problems form a tree, and an observable collection lets bound UI follow added or removed
        /// children.
        /// </summary>
        ObservableCollection<IGeometryProblemViewModel> ProblemChildren {get;}
    }
}
