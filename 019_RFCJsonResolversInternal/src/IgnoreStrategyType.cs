namespace RFCJson
{
  /// <summary>
  /// What the ignore formatter of a type does with its values.
  /// </summary>
  public enum IgnoreStrategyType
  {
    /// <summary>Writes null and reads past whatever value stands there, giving default.</summary>
    Skip,
    /// <summary>Refuses: writing or reading a value of the type throws.</summary>
    Throw,
  }
}
