/*
 * Contract that exposes whether the stage is implicit through IsStageImplicit.
 */
namespace LORRAVIA
{
    public interface IProjectDependency
    {
        bool IsStageImplicit
        {
            get;
        }
    }
}
