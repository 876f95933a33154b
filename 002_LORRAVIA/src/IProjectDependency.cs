/*
 * Exposes a single flag telling whether the stage is implicit.
 */
namespace LORRAVIA
{
    public interface IProjectDependency
    {
        bool IsStageImplicit { get; }
    }
}
