namespace LORRAVIA
{
    /// <summary> Provides info on how slope limits STL to be viewed </summary>
    public interface IHaveSlopeLimitVisibilityInfo
    {
        /// <summary> Flag that indicates whether slope limits should be visible in all tabs </summary>
        bool ShowSlopeLimitsAllTabs { get; }

        /// <summary> Returns whether the slope limit should be visible in this tab </summary>
        /// <param name="tabMode"> Tab mode string </param>
        bool ShowSlopeLimitsInThisTab(string tabMode);
    }
}
