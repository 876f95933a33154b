/*
 * Strategy contract comparing an actual value with a given one under a PropertyComparisonOperator.
 */
namespace LORRAVIA
{
	public interface ISearchByPropertyComparisonStrategy
	{
		bool Compare(object actualValue, object givenValue, PropertyComparisonOperator op);
		bool IsNegatory(PropertyComparisonOperator op);
	}
}
