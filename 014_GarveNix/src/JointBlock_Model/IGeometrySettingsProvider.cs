using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// Gives the model's geometry settings and the display control of its pieces.
    /// </summary>
    public interface IGeometrySettingsProvider
    {
        GeometrySettings geometrySettings { get; }

        ActivePieces GeometryDisplayControl { get; }
    }
}
