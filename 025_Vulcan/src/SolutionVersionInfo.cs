/// <summary>
/// Compile-time constants naming the company and product and giving the version's year, month and
/// day.
/// </summary>
internal static class SolutionVersionInfo
{
  public const string CompanyName = "Milarex";

  public const string ProductName = "Vulcan Envisage";

  public const int VersionDateYear = 2021;

  public const int VersionDateMonth = 5;

  public const int VersionDateDay = 19;
}
