/*
 * Holds one row of a partial-factor table. Value rows take a title, value, icon and multiply flag;
 * the title-only constructor makes a header row with value 0 and the null icon.
 */
namespace DesignStandards
{
	public class PartialFactor
	{
		public string Title { get; set; }
		public double Value { get; set; }
		public string IconName { get; set; }
		public bool IsMultiply { get; set; }
		public bool IsHeader { get; set; }

		public PartialFactor( string title, double value, string icon, bool isMultiply)
		{
			Title = title;
			Value = value;
			IconName = icon;
			IsHeader = false;
			IsMultiply = isMultiply;
		}

		public PartialFactor(string title)
		{
			Title = title;
			Value = 0.0;
			IconName = "/ScientificComputing;component/Icons/null.ico";
			IsHeader = true;
			IsMultiply = true;
		}
	}
}
