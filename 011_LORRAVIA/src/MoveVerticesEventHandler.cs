/*
 * Holds three vertex-based move tools. The vertex movers keep only the vertex picks that lie on
 * Polyline2DNode instances and wrap them in one TranslateableVertices, and the singular variant
 * allows a single pick. MoveLineToVertexEventHandler takes two single picks, a polyline and then a
 * vertex. It completes as soon as both are made. It then runs a TranslateLineToVertexAction
 * through the project's ActionManager, which shifts the whole line by the offset between the
 * line's first point and that vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LORRAVIA.AppActions;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
	public class MoveVerticesEventHandler : TranslateEventHandler
	{
		public override string OperationString
		{
			get { return "MoveVertices"; }
		}

		public MoveVerticesEventHandler(CAD2DProjectViewContext context)
			: base(context.CAD2DProject, context.viewContext)
		{
		}

		protected override IEnumerable<ITranslateable> getObjectsToTranslate()
		{
			// Vertices on nodes that are not Polyline2DNode are discarded; an empty selection
			// still yields one TranslateableVertices over an empty map.
			Dictionary<CAD2DGeometryNode, HashSet<int>> vertices = GetSelectedVertices(SelectStep.MAIN);
			var poly_vertices = new Dictionary<Polyline2DNode, HashSet<int>>();
			foreach(var vert in vertices)
			{
				if(vert.Key is Polyline2DNode poly)
				{
					poly_vertices[poly] = vert.Value;
				}
			}
			// A single translateable object covers every selected polyline.
			return new List<ITranslateable>() { new TranslateableVertices(poly_vertices) };
		}

		protected override void setupSelectionModes()
		{
			addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectVertices);
		}

		protected override void setupSelectionTypes()
		{
			addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select vertices to move");
		}

		protected override string GetPromptComponent()
		{
			if(IsSelectionComplete())
				return "Enter offset for selected vertices";
			else
				return base.GetPromptComponent();
		}
	}

	public class MoveVertexEventHandler : MoveVerticesEventHandler
	{
		public override string OperationString
		{
			get { return "MoveVertex"; }
		}

		public MoveVertexEventHandler(CAD2DProjectViewContext context)
			: base(context)
		{
		}

		protected override void setupSelectionTypes()
		{
			base.setupSelectionTypes();
			// Keeps the base's Polyline2DNode type and only adds the one-pick limit.
			setStepIsSingleSelection(SelectStep.MAIN);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select vertex to move");
		}

		protected override string GetPromptComponent()
		{
			if(IsSelectionComplete())
				return "Enter offset for selected vertex";
			else
				return base.GetPromptComponent();
		}
	}

	public class MoveLineToVertexEventHandler : SelectionBasedEventHandler
   {
      public override string OperationString
      { get { return "MoveLineToVertex"; } }

		public MoveLineToVertexEventHandler(CAD2DProjectViewContext context)
			: base(context.viewContext, 2)
		{
			// Stored because completion runs its action through project.ActionManager.
			project = context.CAD2DProject;
		}

      protected override void setupSelectionModes()
      {
         // The first step picks a whole node; the second picks a vertex, and each step accepts
         // exactly one pick.
         addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectNodes);
         addValidSelectionMode(SelectStep.ENDING_VERTEX, eSelectionMode.SelectVertices);
         setStepIsSingleSelection(SelectStep.MAIN);
         setStepIsSingleSelection(SelectStep.ENDING_VERTEX);
      }

      protected override void setupSelectionTypes()
      {
			addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
			// The target vertex must sit on a Polyline2DNode, because Do later treats the vertex's
			// node as one.
			addValidSelectionType(SelectStep.ENDING_VERTEX, typeof(Polyline2DNode), true);
      }

      protected override void setupSelectionHighlights()
      { setSelectionHighlightPen(SelectStep.MAIN, ThemeControl.CurrentModePenDictionary["BlueHighlight"]); }

      protected override void setupSelectionPrompts()
      {
         setSelectionCustomPrompt(SelectStep.MAIN, "Select line to move");
         setSelectionCustomPrompt(SelectStep.ENDING_VERTEX, "Select vertex to move to");
      }

      protected override bool IsComplete()
      { return CanComplete(); }

      public override bool CanComplete()
      { return IsSelectionComplete(); }

      protected override bool PerformEventCompletionActions()
      {
         // The cast holds because the MAIN step only accepts Polyline2DNode.
         var line_to_move = (Polyline2DNode)GetSelectedNode(SelectStep.MAIN);
         var location_to_move_to = GetSelectedVertex(SelectStep.ENDING_VERTEX);
			TranslateLineToVertexAction translate_action = new TranslateLineToVertexAction(stagedProject as ICAD2DStagedProject, line_to_move, location_to_move_to);
         // If the action manager reports failure, the action's rule errors are shown and false is
         // returned.
         bool completed = project.ActionManager.Do(translate_action);

         if(!completed)
            ShowErrorMessages(translate_action.RuleErrorMessages);
         return completed;
      }
   }

   /// <summary>
   /// Database action that translates one polyline so that its first point is paired with a chosen
   /// vertex on some polyline node.
   /// </summary>
   public class TranslateLineToVertexAction : CAD2DDatabaseAction
   {
      private readonly Polyline2DNode _line;
      /// <summary>
      /// Item1 is the node holding the vertex, and Item2 is the vertex index within that node's
      /// polyline.
      /// </summary>
      private readonly Tuple<CAD2DGeometryNode, int> _vertex;
      /// <summary>
      /// Computed on the first Do and reused afterwards, so a repeated Do applies the same
      /// displacement even though the line has already moved.
      /// </summary>
      private LORRAVIA2DVector _offset;

      public override string Name
      { get { return "Move line to vertex"; } }

		public TranslateLineToVertexAction(ICAD2DStagedProject project, Polyline2DNode line, Tuple<CAD2DGeometryNode, int> vertex)
			: base(project)
		{
			_line = line;
			_vertex = vertex;
			// Marks the action as a geometry change.
			_affects.Add(AppActions.Affect.AffectTargets.Geometry);
		}

      public override bool Do()
      {
         if(_offset == null)
         {
            var vertex_node = _vertex.Item1 as Polyline2DNode;
            // Only the line's first point serves as the anchor; every other point moves by the
            // same offset.
            _offset = new LORRAVIA2DVector(_line.Polyline.Points.First(), vertex_node.Polyline.GetVertex(_vertex.Item2));
         }
         _line.Translate(_offset, false);
         return true;
      }

      /// <summary>
      /// Only the moved line is reported, not the node that owns the target vertex.
      /// </summary>
      public override IList<CADNode> AffectedNodes
      { get { return new[] { _line }; } }
   }
}
