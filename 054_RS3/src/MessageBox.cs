/*
 * Declares an empty internal MessageBox class with no members in RS3.
 */
namespace RS3
{
    class MessageBox
    {
    }
}
