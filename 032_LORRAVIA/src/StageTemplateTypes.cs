/*
 * Stage template choices with explicit values 0 to 3, so reordering the members keeps their
 * numbers.
 */
namespace LORRAVIA
{
	public enum StageTemplateTypes
	{
		Full = 0, NameOnly = 1, NumberOnly = 2, Min = 3
	}
}
