/*
 * Holds the search terms read by the AND-combining parse strategy. There is a free-text keyword
 * term, a property term with a path, an optional operator and a value, and a staged property term
 * that adds a stage range and a combine mode.
 */
using GeneralLib;

namespace LORRAVIA
{
	using we = System.Windows.Media;

	public class NodeKeywordSearchTerm : INodeSearchTerm
	{
		/// <summary>
		/// Nothing assigns this, so it always holds the enum's default value.
		/// </summary>
		public NodeSearchTermKind Kind { get; }

		public string Keyword { get; }

		public NodeKeywordSearchTerm(string keyword)
		{
			this.Keyword = keyword;
		}
	}

	public class NodePropertySearchTerm : INodeSearchTerm
	{
		public SearchPath PropertyPath { get; }
		public PropertyComparisonOperator? PropertyOperator { get; }
		public object PropertyValue { get; }
		public bool HasPropertyValue { get; }

		public virtual NodeSearchTermKind Kind { get; } = NodeSearchTermKind.PropertySearch;

		public NodePropertySearchTerm(SearchPath path, PropertyComparisonOperator? propertyOperator, object propertyValue)
		{
			this.PropertyPath = path;
			this.PropertyOperator = propertyOperator;
			this.PropertyValue = propertyValue;

			// An empty string counts as no value, so "" gives false. Any other non-null value,
			// including 0 or false, gives true.
			if (this.PropertyValue is string)
			{
				this.HasPropertyValue = !string.IsNullOrEmpty((string)this.PropertyValue);
			}
			else
			{ 
				this.HasPropertyValue = (this.PropertyValue != null);
			}
		}
	}
	public class NodeStagedPropertySearchTerm : NodePropertySearchTerm
	{
		/// <summary>
		/// The override has its own initializer, so Kind reads StagedPropertySearch even through a
		/// NodePropertySearchTerm reference.
		/// </summary>
		public override NodeSearchTermKind Kind { get; } = NodeSearchTermKind.StagedPropertySearch;

		public BooleanCombininatorType StageSearchMode { get; }

		/// <summary>
		/// The start and end indexes are stored as given, without checks of order or range.
		/// </summary>
		public int StageStartIndex { get; }

		public int StageEndIndex { get; }

		public NodeStagedPropertySearchTerm(SearchPath path, PropertyComparisonOperator? propertyOperator, object propertyValue
			, BooleanCombininatorType stageSearchMode, int startStage, int endStage)
			: base(path, propertyOperator, propertyValue)
		{
			this.StageSearchMode = stageSearchMode;
			this.StageStartIndex = startStage;
			this.StageEndIndex = endStage;
		}
	}
}
