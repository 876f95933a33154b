
/*
 * View options for a load geometry node: label visibility, a label count capped at the parent
 * view's maximum, and a FlipDirection that reads and writes FlipOrientation on the LoadConditions
 * applied by the node's parent operation. Each setter raises its change notification only when the
 * new value differs.
 */
namespace LORRAVIA
{
	public class LoadViewOptions : BoundaryApplicationViewOptions
	{
		private bool _showLabels;
		private int _maxLabelCount;
		private int _labelCount;
		private LoadNodeView _parent;

		public LoadViewOptions(CADProjectViewContext context, LoadGeometryNode node, LoadNodeView parent ) : base(context, node)
		{
			_showLabels = true;
			// The maximum and the starting count are copied from the parent once, at construction.
			_maxLabelCount = parent.MaxLabelCount;
			_labelCount = parent.LabelCount;
			_parent = parent;
		}

		public bool FlipDirection
		{
			get { return ((this.Node.ParentOperation as LoadOperationNode).AppliedProperty as LoadConditions).FlipOrientation;  }
			set { if (((this.Node.ParentOperation as LoadOperationNode).AppliedProperty as LoadConditions).FlipOrientation != value) { ((this.Node.ParentOperation as LoadOperationNode).AppliedProperty as LoadConditions).FlipOrientation = value; RaisePropertyChanged(FLIP_DIRECTION); } }
		}

		[System.ComponentModel.Category("View Options")]
		[System.ComponentModel.DisplayName("Show Labels")]
		public bool ShowLabels
		{
			get
			{
				return _showLabels;
			}
			set
			{
				if(_showLabels != value)
				{
					_showLabels = value;
					RaisePropertyChanged(nameof(ShowLabels));
				}
			}
		}

		[System.ComponentModel.Category("View Options")]
		[System.ComponentModel.DisplayName("Label Count")]
		public int LabelCount
		{
			get
			{
				return _labelCount;
			}
			set
			{
				if(_labelCount != value)
				{
					int before = _labelCount;
					// Capped only from above: with a maximum of 50, setting 80 stores 50, while
					// smaller values, negatives included, are stored as given.
					_labelCount = value > _maxLabelCount ? _maxLabelCount : value;
					RaisePropertyChanged(nameof(LabelCount), before, value);
				}
			}
		}

		#region Helpers

		LoadGeometryNode _loadnode {get {return this.Node as LoadGeometryNode;}}

		#endregion
	}
}
