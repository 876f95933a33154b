using System.Collections.Generic;

namespace LORRAVIA
{
	/// <summary>
	/// All Rules are checked through DFS, so other rules pick up on changes each rule makes.
	/// 
	/// SET UP FOR CHECK IN CAD2DProject::SetUpRules()
	/// 
	/// 1. Create a subclass of this type
	///		-DO NOT overload AABB generating functions (only subclasses of FixPolyline rule do this)
	///		-Override RulePasses, providing logic and error messages, and specific error types
	///	3. Add the rule to CAD2DProject.SetUpRules()
	///		-Determines the order rules are checked in
	/// 
	/// </summary>
	public abstract class CAD2DGeometryCheckRule : CAD2DGeometryRule
	{
		/// <summary>
		/// When checking rules, this function determines if the given node passes the rule.
		/// If any node does not pass, the project is invalid - the collection of error messages is used to give feedback to the user.
		/// </summary>
		/// <param name="cadProject"></param>
		/// <returns></returns> Returns true if the node passes the rule, otherwise false.
		public abstract bool RulePasses(CAD2DProject cadProject, List<RuleErrorMessage> errorMessages);
	}
}
