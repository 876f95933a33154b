/*
 * Declares an empty internal MessageBox class with only a constructor.
 */
namespace LORRAVIA
{
    class MessageBox
    {
        public MessageBox()
        {
        }
    }
}
