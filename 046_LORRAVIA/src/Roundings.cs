namespace LORRAVIA
{
    /// <summary>
    /// The significant digits kept when a value is converted between unit systems
    /// (Units.SpecialConversions), by kind of value.
    /// </summary>
    public static class Roundings
    {
        /// <summary>
        /// Pressures and the other liner quantities: 3, the default of Units.SpecialConversions.
        /// </summary>
        public const int pressure = 3;
    }
}
