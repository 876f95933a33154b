/// <summary>
/// Compile-time constants giving the assembly's version number, its year and two human-readable
/// version labels.
/// </summary>
internal static class AssemblyVersionInfo
{
  public const string CurrentYear = "2021";

  public const string Version = "14.3.0.63";

  public const string VersionLabel = "2021.3 Dev(VUL-91064,63)";

  public const string VersionDescription = "2021.3 Dev(VUL-91064,14.3.0.63.37c2086e)";
}
