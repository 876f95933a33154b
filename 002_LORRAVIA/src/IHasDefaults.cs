namespace LORRAVIA
{
    //Helper Interface that serves to store in the PropertyDefaultsDatabase program defaults and keep track of defaults as "memory"
    //Useful because it helps to easily determine the correct Property Database to use
    public interface IHasDefaults
    {
        string DescriptionString { get; }
        bool SaveCurrentAsDefaults();
        /// <summary>
        /// Restores the program's own defaults, not those stored by SaveCurrentAsDefaults.
        /// </summary>
        void RestoreOriginalProgramDefaults();
    }
}
