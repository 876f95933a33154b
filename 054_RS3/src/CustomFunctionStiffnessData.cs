/*
 * Holds the data for a custom-function stiffness. The parent stiffness's FunctionSource picks one
 * function from an array, and the property tree is built from the function it picks.
 */
namespace RS3
{
	public class CustomFunctionStiffnessData : StiffnessData, LORRAVIA.IRFCProperty
	{
		private CustomFunctionStiffness _stiffness;
		private CustomFunctionFunction[] _functions;
		
		public CustomFunctionFunction[] Functions { get { return _functions; } set { if (value != _functions) { var oldValue = _functions; _functions = value; RaisePropertyChanged("Functions", oldValue, value); } } }
		/// <summary>
		/// Both accessors cast FunctionSource to an int and use it as an index, so Functions must
		/// be assigned and long enough before either one runs.
		/// </summary>
		public CustomFunctionFunction Function { get { return _functions[(int)_stiffness.FunctionSource]; } set { _functions[(int)_stiffness.FunctionSource] = value; } }
		


		public CustomFunctionStiffnessData(CustomFunctionStiffness parentStiffness, bool isUnloading) : base(isUnloading)
		{
			_stiffness = parentStiffness;
		}

		public LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
		{
			var tree = new LORRAVIA.RFCPropertyTree(this);
			tree.AddSubTreeToRoot(Function.buildTree(proj));
			return tree;
		}
	}
}
