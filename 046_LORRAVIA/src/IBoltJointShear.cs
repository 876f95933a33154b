/*
 * Declares a settable flag for whether joint shear applies.
 */
namespace LORRAVIA
{
    public interface IBoltJointShear
    {
        bool IsJointShear { get; set; }
    }
}
