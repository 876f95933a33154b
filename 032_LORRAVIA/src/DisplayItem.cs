namespace LORRAVIA
{
    /// <summary>
    /// A fixed entry of a combo box that has no display path: it shows its value's text, as the
    /// "Selected Entities" and "MULTIPLE" entries of the slope limit entity box do.
    /// </summary>
    public class DisplayItem<T>
    {
        private readonly T _value;

        public DisplayItem(T value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value?.ToString() ?? string.Empty;
        }
    }
}
