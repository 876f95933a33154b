namespace LORRAVIA
{
    /// <summary>
    /// The integer form of LORRAVIADoubleValidation: the text must be a whole number inside the
    /// range string.
    /// </summary>
    public class LORRAVIAIntValidation
    {
        private readonly LORRAVIADoubleValidation _range;

        public LORRAVIAIntValidation(string rangeString, object backingClass)
        {
            _range = new LORRAVIADoubleValidation(rangeString, backingClass);
        }

        /// <summary>
        /// True when the text is an integer inside the range; otherwise message says why.
        /// </summary>
        public bool ParseInput(string input, out string message)
        {
            int value;
            if (!int.TryParse(input, out value))
            {
                message = "Input must be an integer";
                return false;
            }

            return _range.CheckRange(value, out message);
        }
    }
}
