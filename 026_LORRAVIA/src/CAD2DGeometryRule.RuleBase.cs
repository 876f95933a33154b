using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
	/// <summary>
	/// Base for geometry rules: keeps the primary and secondary node types that a rule reads from
	/// the database.
	/// </summary>
	public abstract class CAD2DGeometryRule
	{
		/// <summary>
		/// Node types, and bool indicates whether to include subtypes.
		/// </summary>
		private List<Tuple<TypeInfo, bool>> _primaryNodeTypes = new List<Tuple<TypeInfo, bool>>();
		/// <summary>
		/// Each entry pairs a type with whether its subtypes are included when nodes are fetched.
		/// </summary>
		private List<Tuple<TypeInfo, bool>> _secondaryNodeTypes = new List<Tuple<TypeInfo, bool>>();

		#region Public functions - getters and modifiers

		public List<Tuple<TypeInfo, bool>> GetPrimaryNodeTypes()
		{
			return _primaryNodeTypes;
		}

		public List<Tuple<TypeInfo, bool>> GetSecondaryNodeTypes()
		{
			return _secondaryNodeTypes;
		}

		/// <summary>
		/// Adds list of types to be used as primary types for this rule.
		/// </summary>
		/// <param name="types"></param>
		/// <param name="includeSubType">If true, sub-Types of the indicated types will also be returned when retrieving nodes.</param>
		public virtual void AddPrimaryNodeTypeList(IList<TypeInfo> types, IList<bool> includeSubTypes = null)
		{
			AddToNodeTypeList(_primaryNodeTypes, types, includeSubTypes);
		}

		/// <summary>
		/// Adds list of types to be used as secondary types for this rule.
		/// </summary>
		/// <param name="types"></param>
		/// <param name="includeSubType">If true, sub-Types of the indicated types will also be returned when retrieving nodes.</param>
		public virtual void AddSecondaryNodeTypeList(IList<TypeInfo> types, IList<bool> includeSubTypes = null)
		{
			AddToNodeTypeList(_secondaryNodeTypes, types, includeSubTypes);
		}

		#endregion

		#region Protected - helper functions to add types, check class types, and retrieve nodes from a database

		protected void AddPrimaryNodeType(TypeInfo type, bool includeSubTypes)
		{
			AddNodeType(_primaryNodeTypes, type, includeSubTypes);
		}

		protected void AddSecondaryNodeType(TypeInfo type, bool includeSubTypes)
		{
			AddNodeType(_secondaryNodeTypes, type, includeSubTypes);
		}

		/// <summary>
		/// Adds node types given into typeListm and checks each type with IsCorrectNodeType
		/// </summary>
		/// <param name="typeList">List to add type into</param>
		/// <param name="types">Type info to check correctness for nodes</param>
		/// <param name="includeSubTypes">whether to include subtypes</param>
		protected void AddToNodeTypeList(List<Tuple<TypeInfo, bool>> typeList, IList<TypeInfo> types, IList<bool> includeSubTypes)
		{
            for(int i = 0; i < types.Count; i++)
            {
                // When includeSubTypes is null, subtypes are included; otherwise it must have at
                // least as many entries as types.
                AddNodeType(typeList, types[i], includeSubTypes != null ? includeSubTypes[i] : true);
            }
		}

		protected void AddNodeType(List<Tuple<TypeInfo, bool>> typeList, TypeInfo type, bool includeSubTypes)
		{
			if (IsCorrectNodeType(type))
			{
				// Types rejected by IsCorrectNodeType are dropped without any error.
				typeList.Add(new Tuple<TypeInfo, bool>(type, includeSubTypes));
			}
		}

		/// <summary>
		/// This is some extra checking to see if the nodes fit a certain form
		/// Rules which require that a selected node be of a certain type (especially important for the tool drop down menu) should override this class.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		protected virtual bool IsCorrectNodeType(TypeInfo type)
		{
			if (type.IsOrIsSubclassOf(typeof(CADNode)))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		protected List<CADNode> RetrievePrimaryNodes(CAD2DDatabase database)
		{
			return RetrieveNodes(_primaryNodeTypes, database);
		}

		protected List<CADNode> RetrieveSecondaryNodes(CAD2DDatabase database)
		{
			return RetrieveNodes(_secondaryNodeTypes, database);
		}

		protected virtual List<CADNode> RetrieveNodes(List<Tuple<TypeInfo, bool>> typeList, CAD2DDatabase database)
		{
			List<CADNode> foundNodes = new List<CADNode>();
			foreach(var nodeType in typeList)
			{
				// A node matching more than one listed type can be added more than once.
				foundNodes.AddRange(database.GetNodes(nodeType.Item1, nodeType.Item2));
			}
			return foundNodes;
		}

		#endregion

		#region Epsilon-related functions

		/// <summary>
		/// Retrieves epsilon values from all Polyline2DNode, where the epsilon is equal
		/// to the largest epsilon value found or the inital_eps value. The epsilon for
		/// initial_eps should be some check value for defining distance between points,
		/// such as LORRAVIAGlobal.PointingPrecision.
		/// </summary>
		/// <param name="polyNodes"></param>
		/// <param name="initial_eps"></param>
		/// <returns></returns>
		public static double GetEpsilon(IList<Polyline2DNode> polyNodes, double initial_eps)
		{
			double polyEps = GetEpsilon(polyNodes);
			// The larger of the node tolerance and the given value is used; for example, 1e-6 and
			// 1e-3 give 1e-3.
			initial_eps = Math.Max(polyEps, initial_eps);
			return initial_eps;
		}

        public static double GetEpsilon(IList<Polyline2DNode> polyNodes)
        {
            // Starting from negative infinity lets an empty node list be detected and fall back to
            // 1e-09.
            double polyEps = double.NegativeInfinity;
            foreach (var polyNode in polyNodes)
            {
                polyEps = Math.Max(polyEps, BCGeometry.GetEpsilon(polyNode.Polyline));
            }
            return double.IsNegativeInfinity(polyEps) ? 1e-09 : polyEps;
        }
        #endregion

        public bool DoesRuleApply(TypeInfo typeInfo)
		{
			// The subtype flag is ignored here; a subclass of any listed type always counts.
			for (int i = 0; i < _primaryNodeTypes.Count; i++)
			{
				if (typeInfo.IsOrIsSubclassOf(_primaryNodeTypes[i].Item1))
				{
					return true;
				}
			}
			if(_secondaryNodeTypes != null)
			{
				for (int i = 0; i < _secondaryNodeTypes.Count; i++)
				{
					if (typeInfo.IsOrIsSubclassOf(_secondaryNodeTypes[i].Item1))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
