/*
 * Path component that stores a boolean combinator. Its Value is the boxed enum, so the inherited
 * HasValue is always true. Its text is the enum member name.
 */
using GeneralLib;

namespace LORRAVIA
{
    public class SearchPathCollectionParameterComponent : SearchPathComponent
    {
        #region Fields and Properties

        public BooleanCombininatorType BooleanCombinator { get; }

        public override object Value => BooleanCombinator;

        #endregion

        public SearchPathCollectionParameterComponent(BooleanCombininatorType booleanCombinator) : base()
        {
            BooleanCombinator = booleanCombinator;
        }

        public override string ToString()
        {
            return BooleanCombinator.ToString();
        }
    }
}
