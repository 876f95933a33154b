/*
 * Provides four translate tools. Two of them configure the shared node-translate handler: one
 * moves any polylines except the external one, the other moves water tables only.
 * TranslateToEndEventHandler picks one polyline to move and one reference polyline. It offsets the
 * first by the vector between its first point and the reference's last point, applying this
 * through a TranslateAction. TranslateAlongVectorEventHandler waits for selection to finish, then
 * reads two typed coordinates and makes them the offset.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace LORRAVIA
{
	public class TranslatePolylinesEventHandler : NodeTranslateEventHandler
	{
		public TranslatePolylinesEventHandler(CAD2DProjectViewContext context)
			: base(context.CAD2DProject, context.viewContext)
		{
		}

		protected override void setupSelectionTypes()
		{
			addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
			// ExternalNode is itself a Polyline2DNode, so it must be excluded explicitly after all
			// polylines are allowed.
			addInvalidSelectionType(SelectStep.MAIN, typeof(ExternalNode), false);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select polylines to translate excluding the external polyline");
		}
	}

	public class TranslateWaterTablesEventHandler : NodeTranslateEventHandler
	{
		public TranslateWaterTablesEventHandler(CAD2DProjectViewContext context)
			: base(context.CAD2DProject, context.viewContext)
		{
		}

		protected override void setupSelectionTypes()
		{
			addValidSelectionType(SelectStep.MAIN, typeof(WaterTableNode), true);
		}

		/// <summary>
		/// Left empty on purpose, so no highlight pen is set for this tool.
		/// </summary>
		protected override void setupSelectionHighlights()
		{
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select water tables to select");
		}
	}

	public class TranslateToEndEventHandler : SelectionBasedEventHandler
	{
		public override string OperationString
		{
			get { return "TranslatingGeometry"; }
		}

		public TranslateToEndEventHandler(CAD2DProjectViewContext context)
			: base(context.viewContext, 2)
		{
		}

		protected override void setupSelectionModes()
		{
			// Both steps pick whole nodes rather than vertices or segments.
			addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectNodes);
			addValidSelectionMode(SelectStep.ENDPOINT, eSelectionMode.SelectNodes);
		}

		protected override void setupSelectionTypes()
		{
			addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
			addValidSelectionType(SelectStep.ENDPOINT, typeof(Polyline2DNode), true);
			setStepIsSingleSelection(SelectStep.MAIN);
			// Each step takes exactly one polyline, which is why completion can use First().
			setStepIsSingleSelection(SelectStep.ENDPOINT);
		}

		protected override void setupSelectionHighlights()
		{
			setSelectionHighlightPen(SelectStep.MAIN, ThemeControl.CurrentModePenDictionary["BlueHighlight"]);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select polyline to translate");
			setSelectionCustomPrompt(SelectStep.ENDPOINT, "Select polyline to move to");
		}

		protected override bool IsComplete()
		{
			return CanComplete();
		}

		public override bool CanComplete()
		{
			return IsSelectionComplete();
		}

		protected override bool PerformEventCompletionActions()
		{
			// The as-casts cannot yield null because both steps accept only Polyline2DNode.
			Polyline2DNode line_to_move = GetSelectedNodes(SelectStep.MAIN).First() as Polyline2DNode;
			Polyline2DNode reference_line = GetSelectedNodes(SelectStep.ENDPOINT).First() as Polyline2DNode;
			// The vector pairs the moving line's first point with the reference line's last point;
			// the reference line itself is not moved.
			LORRAVIA2DVector offset = new LORRAVIA2DVector(line_to_move.Polyline.Points.First(), reference_line.Polyline.Points.Last());

			// The current ShowBoundaryIntersections view setting is passed through to the action.
			TranslateAction translate_action = new TranslateAction(stagedProject as ICAD2DStagedProject, new []{line_to_move}, offset, viewContext.ShowBoundaryIntersections);
			// On failure, the action's rule errors are shown and false is returned.
			bool completed = project.ActionManager.Do(translate_action);
			if(!completed)
			{
				ShowErrorMessages(translate_action.RuleErrorMessages);
			}
			return completed;
		}
	}


	public class TranslateAlongVectorEventHandler : NodeTranslateEventHandler
	{
		/// <summary>
		/// Filled from typed coordinates after selection: the first entry goes to _pt1 and later
		/// entries go to _pt2.
		/// </summary>
		private LORRAVIA2DPoint _pt1;
		private LORRAVIA2DPoint _pt2;

		public TranslateAlongVectorEventHandler(CAD2DProjectViewContext context)
		   : base(context.CAD2DProject, context.viewContext)
		{
		}

		public override bool ProcessEvent(UIEventAction action)
		{
			Point point;
			bool processed = false;
			// Once selection is done, key entries are first offered to the command handling. Only
			// unhandled, non-blank text that parses as coordinates becomes a point.
			if(IsSelectionComplete())
			{
				KeyClickAction key_action = action as KeyClickAction;
				if(key_action != null)
				{
					processed = IsProcessedByCommands(key_action);
					if(!processed && !string.IsNullOrWhiteSpace(key_action.key_command) && CoordinateStringParser.ParseCoordinates(key_action.key_command, out point))
					{
						LORRAVIA2DPoint translate_point = new LORRAVIA2DPoint(point.X, point.Y);
						// With no prior non-selection events the entry is the start point;
						// otherwise it is the end point.
						if(NumNonSelectionEvents() == 0)
						{
							_pt1 = translate_point;
						}
						else
						{
							_pt2 = translate_point;
						}
						processed = true;
					}
				}
			}
			// Until selection is complete, every event goes to the base handler.
			if(!IsSelectionComplete())
			{
				processed = base.ProcessEvent(action);
			}
			return processed;
		}

		public override bool CanComplete()
		{
			// Requires a finished selection plus exactly two non-selection events, meaning both
			// points.
			return IsSelectionComplete() && NumNonSelectionEvents() == 2;
		}

		protected override bool PerformEventCompletionActions()
		{
			// Sets the inherited _offset from the two typed points just before the base completion
			// runs.
			_offset = new LORRAVIA2DVector(_pt1, _pt2);
			return base.PerformEventCompletionActions();
		}

		protected override string GetPromptComponent()
		{
			// After selection the prompt follows the point count: it asks for the first point
			// while none is entered, and for the second afterwards.
			if(IsSelectionComplete())
			{
				if(NumNonSelectionEvents() == 0)
					return "Enter first point for offset vector";
				else
					return "Enter second point for offset vector";
			}
			else
				return base.GetPromptComponent();
		}
	}
}
