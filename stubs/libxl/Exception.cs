// Stand-in for libxl.Exception (outside library not served by any registry): the error a
// workbook raises when a file can't be read or written.
namespace libxl
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
