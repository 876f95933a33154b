/*
 * Wraps an anisotropic surface's data in a view-model collection over its points. The collection
 * is built once in the constructor from the data's points list, using the standard Point3D creator
 * and extractor, with 0.01 as the last argument.
 */
using LORRAVIA.UserInterface;
using devDept.Geometry;

namespace LORRAVIA
{
    public class AnisotropicSurfaceByLocationDataViewModel
    {
        public AnisotropicSurfaceByLocationDataViewModel(AnisotropicSurfaceByLocationData anisotropicSurfaceData) {
            anisotropicSurfaceByLocationData = anisotropicSurfaceData;
            point3DViewModels = new DelayedObservableCollectionViewModel<Point3D, Point3DViewModel>(anisotropicSurfaceData.points,
                Point3DViewModel.StandardPoint3DViewModelCreator,
                Point3DViewModel.StandardPoint3DModelExtractor,
                0.01);
        }

        public AnisotropicSurfaceByLocationData anisotropicSurfaceByLocationData { get; set; }
        public DelayedObservableCollectionViewModel<Point3D, Point3DViewModel> point3DViewModels { get; set; }
    }
}
