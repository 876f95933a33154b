/*
 * Base for path steps: each exposes a Value, which counts as present when non-null.
 */
namespace LORRAVIA
{
    public abstract class SearchPathComponent
    {
        #region Fields and Properties

        public abstract object Value { get; }

        public virtual bool HasValue => Value != null;

        #endregion
    }
}
