/*
 * Lets an object return a double result for a numeric data type key.
 */
namespace Examine3
{
    public interface IResultHolder
    {
        double GetResult(ulong dataType);
    }
}
