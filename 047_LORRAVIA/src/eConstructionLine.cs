/*
 * Snap-point marker shapes numbered from zero, and construction line styles with only DASHES.
 */
namespace LORRAVIA
{
  public enum eSnapPointEntityType
  {
    CIRCLE = 0,
    LARGER_CIRCLE,
    CROSSHAIRS,
    X
  };
  public enum eConstructionLineStyle
  {
    DASHES = 0
  };
}
