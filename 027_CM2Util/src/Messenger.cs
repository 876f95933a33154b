/*
 * Collects non-empty text messages into Msg and raises PropertyChanged after each append and after
 * Flush empties it, so that Metric and Misc can report progress and errors.
 */
using System;
using System.ComponentModel;

namespace CM2Util
{
  public class Messenger : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void on_property_changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public string Msg { get; private set; } = "";

    public void Update(string msg)
    {
      if (String.IsNullOrEmpty(msg)) return;

      Msg += msg;   
      
      on_property_changed(msg);
    }

    public void Flush()
    {
      Msg = "";

      on_property_changed("");
    }



  }// Messenger
}
