/*
 * Holds one rule failure: a fixed message plus lists of the nodes and points it concerns, which
 * start empty and grow only through the two add methods that the constructors also call.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace LORRAVIA
{
	public class RuleErrorMessage
	{
		public string errorMessage { get; }
		/// <summary>
		/// The property is get-only, but the list itself can still be changed by callers.
		/// </summary>
		public List<LORRAVIA2DPoint> errorPoints { get; } = new List<LORRAVIA2DPoint>();
		public List<CADNode> errorNodes { get; } = new List<CADNode>();

		public RuleErrorMessage(string errorMessage_)
		{
			errorMessage = errorMessage_;
		}
		public RuleErrorMessage(string errorMessage_, CADNode errorNode_)
		{
			errorMessage = errorMessage_;
			AddErrorNode(errorNode_);
		}
		public RuleErrorMessage(string errorMessage_, LORRAVIA2DPoint point_)
		{
			errorMessage = errorMessage_;
			AddErrorPoint(point_);
		}
		public RuleErrorMessage(string errorMessage_, CADNode errorNode_, LORRAVIA2DPoint point_)
		{
			errorMessage = errorMessage_;
			AddErrorNode(errorNode_);
			AddErrorPoint(point_);
		}

		/// <summary>
		/// A null point is stored like any other.
		/// </summary>
		public void AddErrorPoint(LORRAVIA2DPoint point_)
		{
			errorPoints.Add(point_);
		}
		public void AddErrorNode(CADNode errorNode_)
		{
			errorNodes.Add(errorNode_);
		}
	}
}
