
/*
 * Values tied to a Stage that can be read and reassigned.
 */
namespace LORRAVIA
{
    public interface IStageableValues
    {
        Stage Stage { get; set; }
    }
}
