/*
 * Outcome codes for a run; NotSet is 0, so a default value reads as NotSet.
 */
namespace LORRAVIA
{
    public enum ExitState
    {
        NotSet = 0,
        NotRun = 1,
        Cancelled = 2,
        Error = 3,
        Completed = 4,
        InvalidInput = 5,
    }
}
