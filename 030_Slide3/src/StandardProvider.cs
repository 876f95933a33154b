namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// Provides the fixed value the user entered.
    /// </summary>
    public class StandardProvider<T> : DataProvider<T>
    {
        public T Value { get; set; }

        public override T GetUnderDefaultContext()
        {
            return Value;
        }

        public void SetUnderDefaultContext(T value)
        {
            Value = value;
        }
    }
}
