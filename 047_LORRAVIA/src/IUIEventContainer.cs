/*
 * Container contract to read and replace the current UIEventHandler.
 */
namespace LORRAVIA
{
  public interface IUIEventContainer
  {
    UIEventHandler getCurrentEvent();
    void setCurrentEvent(UIEventHandler h);
  }
}
