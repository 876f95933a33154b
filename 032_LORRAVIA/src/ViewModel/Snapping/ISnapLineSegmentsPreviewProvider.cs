/*
 * Contract for running and cleaning up a snap preview and reporting Previewed.
 */
namespace LORRAVIA.ViewModel.Snapping
{
    public interface ISnapLineSegmentsPreviewProvider
    {
        void RunPreview(SnapPreviewContext context);
        void CleanupPreview();
        bool Previewed { get; }
    }
}
