/*
 * Three result color modes, whose values are 0, 1 and 2 in declaration order.
 */
namespace ImageSegmentation.Models
{
    public enum colorResultMode
    {
        AVERAGE,
        DISTINCT,
        MATERIAL
    }
}
