using devDept.Geometry;

using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The information about a geometry import
    /// </summary>
    public class GeometryImportDataViewModel
    {
        /// <summary>
        /// Constructs an instance of the GeometryImportDataViewModel
        /// </summary>
        /// <param name="importData"></param>
        public GeometryImportDataViewModel(GeometryImportData importData)
        {
            GeometryData = importData;
            // Wraps the point lists of the import data so that edits made through the view models
            // reach GeometryData.
            point3DViewModels = new ObservableCollectionViewModel<Point3D, Point3DViewModel>(importData.points, Point3DViewModel.StandardPoint3DViewModelCreator, Point3DViewModel.StandardPoint3DModelExtractor);
            point4DViewModels = new SuppressablePreviewableObservableCollectionViewModel<Point4D, Point4DViewModel>(importData.points4d, Point4DViewModel.StandardPoint4DViewModelCreator, Point4DViewModel.StandardPoint4DModelExtractor);
        }

        /// <summary>
        /// A view-independent, intermediate representation of the data geometry 
        /// </summary>
        public GeometryImportData GeometryData { get; set; }

        /// <summary>
        /// A view model representation of the Point3D objects in GeometryData
        /// </summary>
        public ObservableCollectionViewModel<Point3D, Point3DViewModel> point3DViewModels { get; set; }

        /// <summary>
        /// A view model representation of the Point4D objects in GeometryData
        /// </summary>
        public SuppressablePreviewableObservableCollectionViewModel<Point4D, Point4DViewModel> point4DViewModels { get; set; }
    }
}
