 /*
  * Undoable actions that partition or replace the external host geometry of an Examine3 model
  * graph. Ex3PartitionVirtualExternalAction replaces the base node-adding step with the graph's
  * divide-all call. Examine3SetExternalAction rewrites the new node's per-stage material
  * assignments before deferring to its base Do, and restores them before its base Undo.
  * Examine3SetVirtualExternalAction queues an AddGeometryLessAction named "Host Rock" when the
  * graph has no external node. Its Do then takes that pre-action's new node as the value to set.
  */
 using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using TunnelProfilerModel;

namespace Examine3
{
    public class Ex3PartitionVirtualExternalAction : PartitionVirtualExternalAction
    {
        public Ex3PartitionVirtualExternalAction(Examine3ModelGraph graph,
            IEnumerable<IGraphGeometryNode> inactv_exps = null,
            IEnumerable<IGraphGeometryNode> inactv_spls = null)
            :base(graph, inactv_exps, inactv_spls)
        {

        }

        /// <summary>
        /// The divide result is stored in _op. The method reports failure when the graph is not an
        /// Examine3ModelGraph, because Ex3Graph is then null, or when the divide call returns null.
        /// </summary>
        protected override bool addNode()
        {
            return (_op = Ex3Graph?.addExternalLessDivideAll(_inactvExps, _inactvSpls, GeomArgs, Worker)) != null;
        }

        public Examine3ModelGraph Ex3Graph
        {
            get
            {
                return _graph as Examine3ModelGraph;
            }
        }
    }

    public class Examine3SetExternalAction : SetExternalAction
    {
        protected Examine3Project _ex3Project = null;
        protected Examine3ModelGraph _ex3Graph = null;
        /// <summary>
        /// Stage and property pairs as they stood before Do, filled in Do and replayed in order by
        /// Undo.
        /// </summary>
        protected List<Tuple<Stage, PropertyData>> _oldAssignments = null;

        protected internal Examine3SetExternalAction(Examine3Project ex3Project, Examine3ModelGraph ex3Graph, GeometryNode newVal) : this(ex3Project, ex3Graph, newVal, true){}
        protected internal Examine3SetExternalAction(Examine3Project ex3Project, Examine3ModelGraph ex3Graph, GeometryNode newVal, bool removeDivided) : base(ex3Project, ex3Graph, newVal, removeDivided)
        {
            _ex3Project = ex3Project;
            _ex3Graph = ex3Graph;
            _oldAssignments = new List<Tuple<Stage, PropertyData>>();
        }

        public override bool Do()
        {
            if (_newVal != null)
            {
                List<Tuple<Stage, PropertyData>> newAssignments = new List<Tuple<Stage, PropertyData>>();
                // Replacements are gathered first and applied after the loop, so AppliedProperties
                // is not changed while it is being enumerated.
                foreach (var kvp in _newVal.AppliedProperties)
                {
                    _oldAssignments.Add(new Tuple<Stage, PropertyData>(kvp.Key, kvp.Value));
                    // A stage holding the excavated material gets the graph's current default
                    // property instead. Every other stage is reapplied with its own property
                    // unchanged.
                    if(kvp.Value == _ex3Project.ExcavatedMaterialOb())
                    {
                        newAssignments.Add(new Tuple<Stage, PropertyData>(kvp.Key, _ex3Graph.GetCurrentDefaultProperty()));
                    }
                    else
                    {
                        newAssignments.Add(new Tuple<Stage, PropertyData>(kvp.Key, kvp.Value));
                    }
                }

                foreach (var pair in newAssignments)
                {
                    _newVal.ApplyProperty(pair.Item1, pair.Item2);
                }
            }
            return base.Do();
        }

        public override bool Undo()
        {
            if (_newVal != null)
            {
                foreach(var pair in _oldAssignments)
                {
                    _newVal.ApplyProperty(pair.Item1, pair.Item2);
                }
            }
            return base.Undo();
        }
    }

    public class Examine3SetVirtualExternalAction : Examine3SetExternalAction
    {
        /// <summary>
        /// No node exists yet, so null is passed as the new value. Do fills _newVal from the queued
        /// pre-action.
        /// </summary>
        protected internal Examine3SetVirtualExternalAction(Examine3Project ex3Project) : base(ex3Project, ex3Project?.Examine3ModelGraph, null, true)
        {
            Examine3ModelGraph graph = ex3Project?.Examine3ModelGraph;
            if(graph != null && graph.External == null)
            {
                PreActions.Add(new AddGeometryLessAction(ex3Project.Examine3ModelGraph, "Host Rock"));
            }
        }

        public override bool Do()
        {

            if (PreActions != null)
            {
                // The node is taken only when exactly one AddGeometryLessAction is queued. If the
                // graph already had an external, none is queued, _newVal stays null, and Do
                // returns false without calling the base.
                if (PreActions.Where((a) => { return a is AddGeometryLessAction; }).Count() == 1)
                {
                    _newVal = (PreActions.OfType<AddGeometryLessAction>()).First().NewNode;
                }
            }
            return _newVal != null && base.Do();
        }
    }
}
