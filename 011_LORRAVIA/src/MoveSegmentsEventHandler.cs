/*
 * Moves polyline segments by an entered offset. The user picks segments, and only picks that
 * belong to Polyline2DNode instances are kept. These are handed to the translate base as a single
 * TranslateableSegments object. The single-segment variant reuses all of this, but limits the main
 * step to one pick and rewords the prompts.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
	public class MoveSegmentsEventHandler : TranslateEventHandler
	{
		public override string OperationString
		{
			get { return "MoveSegments"; }
		}

		public MoveSegmentsEventHandler(CAD2DProjectViewContext context)
			: base(context.CAD2DProject, context.viewContext)
		{
		}

		protected override IEnumerable<ITranslateable> getObjectsToTranslate()
		{
			// Picks on nodes that are not Polyline2DNode are dropped. If none remain, a
			// TranslateableSegments over an empty map is still returned.
			Dictionary<CAD2DGeometryNode, HashSet<int>> segments = GetSelectedSegments(SelectStep.MAIN);
			var poly_segments = new Dictionary<Polyline2DNode, HashSet<int>>();
			foreach(var seg in segments)
			{
				if(seg.Key is Polyline2DNode poly)
				{
					poly_segments[poly] = seg.Value;
				}
			}
			// The list always holds exactly one element, however many polylines are involved.
			return new List<ITranslateable>() { new TranslateableSegments(poly_segments) };
		}

		protected override void setupSelectionModes()
		{
			addValidSelectionMode(SelectStep.MAIN, eSelectionMode.SelectSegments);
		}

		protected override void setupSelectionTypes()
		{
			addValidSelectionType(SelectStep.MAIN, typeof(Polyline2DNode), true);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select segments to move");
		}

		protected override string GetPromptComponent()
		{
			// After selection the prompt asks for the offset; before that the base prompt is
			// shown.
			if(IsSelectionComplete())
				return "Enter offset for selected segments";
			else
				return base.GetPromptComponent();
		}
	}

	public class MoveSegmentEventHandler : MoveSegmentsEventHandler
	{
		public override string OperationString
		{
			get { return "MoveSegment"; }
		}

		public MoveSegmentEventHandler(CAD2DProjectViewContext context)
			: base(context)
		{
		}

		protected override void setupSelectionTypes()
		{
			base.setupSelectionTypes();
			// The inherited valid types are kept, and only the pick count is narrowed to one.
			setStepIsSingleSelection(SelectStep.MAIN);
		}

		protected override void setupSelectionPrompts()
		{
			setSelectionCustomPrompt(SelectStep.MAIN, "Select segment to move");
		}

		protected override string GetPromptComponent()
		{
			if(IsSelectionComplete())
				return "Enter offset for selected segment";
			else
				return base.GetPromptComponent();
		}
	}
}
