
namespace LORRAVIA
{
  /// <summary>
  /// An interface to an object that can determine if OSnap is available
  /// and can perform an OSnap 
  /// </summary>
  public interface IOSnap2DEntity
  {
    /// <summary>
    /// Returns the set of snap types this entity supports, as a mask.
    /// </summary>
    eSnapType GetOSnapTypesMask();
    LORRAVIA2DPoint GetOSnapPoint(OSnap2DParams oSnapParams);
  }
}
