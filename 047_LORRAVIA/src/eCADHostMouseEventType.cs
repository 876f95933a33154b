/*
 * Mouse event kinds, numbered from zero in declaration order.
 */
namespace LORRAVIA
{
  public enum eCADHostMouseEventType
  {
    MouseLeftButtonDown = 0,
    MouseLeftButtonUp,
    MouseRightButtonDown,
    MouseMove,
    MouseLeftButtonDoubleClick
  }
}
