namespace JointBlock_Model.Model
{
    /// <summary>
    /// What the seismic load actions need: the project's seismic loading.
    /// </summary>
    public interface ISeismicLoadActionProvider : IGraphActionProvider
    {
        JointBlockSeismicLoading SeismicLoading { get; }
        void UpdateSeismicLoading(JointBlockSeismicLoading seismicLoading);
        void SignalSeismicOverlayUpdate();
    }
}
