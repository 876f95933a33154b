/*
 * Contract for an event handler that holds, sets and clears a WPF Window.
 */
using System.Windows;

namespace LORRAVIA
{
  public interface IEventHandlerWithWindow
  {
    Window event_window { get; set; }
    void SetEventWindow(Window win);
    void SetWindowNull();
  }

}
