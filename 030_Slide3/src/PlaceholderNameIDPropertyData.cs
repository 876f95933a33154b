using System;

namespace Slide3
{
  /// <summary>
  /// This is basically a data membership check, there is never a UI for it.
  /// </summary>

  public class PlaceholderNameIDPropertyData : LORRAVIA.PropertyData
  {
    /// <summary>
    /// Colour is fixed to black and the last base argument is null, since this data is never shown.
    /// </summary>
    public PlaceholderNameIDPropertyData(string name, string id, string type = "") : base(name, System.Windows.Media.Colors.Black, type, null)
    {
      ID = id;
    }
    public override void copyProperties(LORRAVIA.PropertyData other)
    {
      // Copying is not allowed; any caller of copyProperties on this type gets an exception.
      throw new NotSupportedException();
    }
  }
}
