/*
 * Builds the views that draw annotation nodes in the 2D CAD view. An abstract base takes the
 * node's display settings and adds two display-settings commands to the properties pane. Four
 * concrete views each wrap the node's polyline in one kind of annotation entity. Each concrete
 * constructor runs the base constructor first, so entDisplaySettings is already set when its own
 * ConstructEntity call builds the entity.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
	public abstract class CAD2DAnnotationNodeView : Polyline2DNodeView
	{
		/// <summary>
		/// Casts the base Node on every read, so a node that is not an AnnotationPolylineNode makes
		/// this throw InvalidCastException.
		/// </summary>
		public AnnotationPolylineNode AnnotationPolyNode { get { return (AnnotationPolylineNode)Node; } }
		protected CAD2DAnnotationNodeView(AnnotationPolylineNode node, CAD2DViewContext viewContext) : base(node, viewContext)
		{
			entDisplaySettings = AnnotationPolyNode.displaySettings;
		}


		public override IEnumerable<UICommandModel> GetExtraCommandsForPropertiesPane()
		{
			var extras = new List<UICommandModel>();
			try
			{
				// FindResource throws ResourceReferenceKeyNotFoundException for a missing key, and
				// the catch below swallows it. If this first lookup throws, the second lookup is
				// skipped too. A null from the 'as' cast only leaves that one command out.
				var cm = System.Windows.Application.Current.FindResource("ResetDisplaySettingsToDefaultUICommand") as UICommandModel;
				if (cm != null)
				{
					extras.Add(cm);
				}
				cm = System.Windows.Application.Current.FindResource("ApplyDisplaySettingsToAllUICommand") as UICommandModel;
				if(cm != null)
				{
					extras.Add(cm);
				}

			}
			catch (System.Windows.ResourceReferenceKeyNotFoundException) { }

			// The base class's commands are appended after the two display-settings commands, so
			// those two head the list.
			extras.AddRange(base.GetExtraCommandsForPropertiesPane());
			return extras;
		}
	}

	public class AnnotationPolylineNodeView : CAD2DAnnotationNodeView
	{
		public AnnotationPolylineNodeView(AnnotationPolylineNode node, CAD2DViewContext context) : base(node, context)
		{
			ConstructEntity();
		}

		protected override void ConstructEntity()
		{
			// The four concrete views differ only in the entity type they create here. Each passes
			// the node's polyline, the node, the view context and the settings that the base
			// constructor copied.
			ViewedEntities.Add(new AnnotationPolyEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
			ViewedEntities.ForceNotification();
		}
	}

	public class AnnotationDimLengthNodeView : CAD2DAnnotationNodeView
	{
		public AnnotationDimLengthNodeView(AnnotationDimLengthNode node, CAD2DViewContext context) : base(node, context)
		{
			ConstructEntity();
		}

		protected override void ConstructEntity()
		{
			ViewedEntities.Add(new AnnotationDimLengthEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
			ViewedEntities.ForceNotification();
		}
	}

	public class AnnotationDimXNodeView : CAD2DAnnotationNodeView
	{
		public AnnotationDimXNodeView(AnnotationDimXNode node, CAD2DViewContext context) : base(node, context)
		{
			ConstructEntity();
		}

		protected override void ConstructEntity()
		{
			ViewedEntities.Add(new AnnotationDimXEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
			ViewedEntities.ForceNotification();
		}
	}

	public class AnnotationDimYNodeView : CAD2DAnnotationNodeView
	{
		public AnnotationDimYNodeView(AnnotationDimYNode node, CAD2DViewContext context) : base(node, context)
		{
			ConstructEntity();
		}

		protected override void ConstructEntity()
		{
			ViewedEntities.Add(new AnnotationDimYEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
			ViewedEntities.ForceNotification();
		}
	}
}
