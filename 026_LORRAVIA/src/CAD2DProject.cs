/*
 * A base project that ties the action manager to geometry rules. The action manager asks
 * PreviewAddAction before an action is added; database actions are refused when CheckRules fails.
 * After actions that affect geometry, DoPostActions clears the vertex connections and runs every
 * fix rule. Subclasses supply the database, temporary geometry, settings and the rule lists
 * through SetupGeometryRules. That method runs inside this base constructor, before any derived
 * constructor body, so it cannot rely on fields the derived constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public abstract class CAD2DProject : Project, ICAD2DProject, LORRAVIA.AppActions.IAppActionManagerContainer
    {
        public LORRAVIA.AppActions.AppActionManager ActionManager { get; }

        public PersistentCAD2DProjectData PersistDocData { get; set; }

        public abstract CAD2DDatabase Database { get; }
        public abstract CAD2DTemporaryGeometry TemporaryGeometry { get; }
        public abstract CAD2DProjectSettings ProjectSettings { get; }

        public ConnectedVertices VertexConnections { get; }

        //Geometry creation rules
        protected List<CAD2DGeometryRule> _geometryRules = new List<CAD2DGeometryRule>();
        /// <summary>
        /// Evaluated by CheckRules against the nodes an action affects.
        /// </summary>
        protected List<CAD2DGeometryCheckRule> _geometryCheckRules = new List<CAD2DGeometryCheckRule>();
        protected abstract void SetupGeometryRules();
        public CAD2DProject(string location, bool tempLoc, ILongActionHandler longActionHandler, string tempTitle) : base(location, tempLoc, longActionHandler, tempTitle)
        {
            // DoPostActions fills two of the listener slots; PreviewAddAction fills the third.
            ActionManager = new LORRAVIA.AppActions.AppActionManager(new LORRAVIA.AppActions.AppActionManager.Listeners(DoPostActions, DoPostActions, PreviewAddAction));
            VertexConnections = new ConnectedVertices();
            // Called after ActionManager and VertexConnections exist, so rules set up here can use
            // them.
            SetupGeometryRules();
        }

        /// <summary>
        /// Only actions implementing IAffects that list Geometry trigger work. Connections are
        /// cleared before the fix rules run, and only CAD2DGeometryFixRule entries of
        /// _geometryRules execute, in list order.
        /// </summary>
        protected virtual void DoPostActions(LORRAVIA.AppActions._IAppAction action)
        {
            var action_affects = action as LORRAVIA.AppActions.Affect.IAffects;
            if(action_affects!=null && action_affects.Affects.Contains(LORRAVIA.AppActions.Affect.AffectTargets.Geometry))
            {
                VertexConnections.ClearConnections();
                foreach (var geom_rule in _geometryRules)
                {
                    if (geom_rule is CAD2DGeometryFixRule fixRule)
                    {
                        fixRule.Execute(this);
                    }
                }
            }
        }

        /// <summary>
        /// Actions that are not database actions are always allowed. Rule messages are collected
        /// into the action's own RuleErrorMessages.
        /// </summary>
        protected virtual bool PreviewAddAction(LORRAVIA.AppActions._IAppAction action)
        {
            CAD2DDatabaseAction databaseAction = action as CAD2DDatabaseAction;
            return databaseAction == null || CheckRules(databaseAction.AffectedNodes, databaseAction.RuleErrorMessages);
        }

        //Geometry checking rules
        public virtual bool CheckRules(IList<CADNode> affectedNodes, List<RuleErrorMessage> errorMessages = null)
        {
            // Each check rule is kept once if it applies to the type of at least one affected
            // node; the break stops further node checks for that rule. Empty affectedNodes selects
            // no rule and yields true.
            List<CAD2DGeometryCheckRule> rules_to_check = new List<CAD2DGeometryCheckRule>(_geometryCheckRules.Count);
            foreach (var rule in _geometryCheckRules)
            {
                foreach (var node in affectedNodes)
                {
                    if (rule.DoesRuleApply(node.GetType().GetTypeInfo()))
                    {
                        rules_to_check.Add(rule);
                        break;
                    }
                }
            }

            // The &= does not short-circuit, so RulePasses is called on every selected rule even
            // after one fails.
            bool rule_result = true;
            foreach (var rule in rules_to_check)
            {
                rule_result &= rule.RulePasses(this, errorMessages);
            }
            return rule_result;
        }

        /// <summary>
        /// Dispatches on the simple type name and returns null for any other type. name is used
        /// only for Polyline2DNode, defaulting to "Polyline" when blank.
        /// </summary>
        public virtual CAD2DGeometryNode GetNew2DGeometryNode(Type type, List<LORRAVIA2DPoint> pts, IStagedProject proj, string name = "")
        {
            switch (type.Name)
            {
                case "AnnotationPolylineNode":
                    return new AnnotationPolylineNode(new LORRAVIA2DPolyline(pts, false), eAnnotationType.ANNOTATION_POLYLINE, proj, new AnnotationPolylineDisplaySettings(eAnnotationType.ANNOTATION_POLYLINE));
                case "Polyline2DNode":
                    var newPly = new LORRAVIA2DPolyline(pts, false);
                    return new Polyline2DNode(newPly, string.IsNullOrWhiteSpace(name) ? "Polyline" : name,  proj);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the project reports no external node type.
        /// </summary>
        public TypeInfo GetExternalNodeTypeInfo()
        {
            var nodeType = GetExternalNodeType();
            if (nodeType == null) { return null; }
            return nodeType.GetTypeInfo();
        }
        public virtual Type GetExternalNodeType()
        {
            return null;
        }

        /// <summary>
        /// Keeps the order of GetMeshableNodeTypes; the base version returns an empty list.
        /// </summary>
        public IList<TypeInfo> GetMeshableNodeTypeInfos(bool include_external = true)
        {
            IList<Type> types = GetMeshableNodeTypes(include_external);
            List<TypeInfo> type_infos = new List<TypeInfo>(types.Count);
            for (int i = 0; i < types.Count; i++)
            {
                type_infos.Add(types[i].GetTypeInfo());
            }
            return type_infos;
        }
        public virtual IList<Type> GetMeshableNodeTypes(bool include_external = true)
        {
            return new List<Type>();
        }
        /// <summary>
        /// Explicit interface members forward to the Project base properties.
        /// </summary>
        string ICAD2DProject.Location { get => base.Location; }
        string ICAD2DProject.Title { get => base.Title; }
        Units ICAD2DProject.Units => base.Units;
    }
}
