namespace LORRAVIA.Bolts
{
  /// <summary>
  /// Way of finding the snapping location of a bolt on a mesh.
  /// </summary>
  public enum SnapBoltsType
  {
    /// <summary>
    /// The second argument is the file label; keep it unchanged when renaming the member or the
    /// display text.
    /// </summary>
    [DescriptionWithFileLabel("Intersection point (in bolt direction)", "BoltDirection")]
    BoltDirection,

    [DescriptionWithFileLabel("Closest point", "ClosestPoint")]
    ClosestPoint
  }
}
