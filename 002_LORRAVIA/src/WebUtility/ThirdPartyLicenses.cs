/*
 * Holds the global third-party credits address as a constant.
 */
namespace LORRAVIA.WebUtility
{
    public static class ThirdPartyLicenses
    {
        public const string GlobalURL = "https://www.dallatix.example/support/credits";
    }
}
