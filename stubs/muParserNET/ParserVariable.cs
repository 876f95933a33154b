// Stand-in for ParserVariable (outside library not served by any registry): a variable defined on
// a Parser; a value set here is the one the next evaluation uses, and an assignment in the
// expression sets it.
namespace muParserNET
{
    public class ParserVariable
    {
        internal ParserVariable(double value)
        {
            Value = value;
        }

        public double Value { get; set; }
    }
}
