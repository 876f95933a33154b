/*
 * Adds no members to its base, so only its type sets it apart.
 */
namespace LORRAVIA
{
    public class IntersectedPoint : LORRAVIA2DPoint
    {
        public IntersectedPoint(LORRAVIA2DPoint point) :
            base(point)
        {
        }
    }
}
