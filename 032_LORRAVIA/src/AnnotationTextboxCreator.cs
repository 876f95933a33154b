/*
 * Places the text from AnnotationWithTextParameters as a zoom-invariant text entity at the
 * polyline's first vertex, tied to the project viewport layout. Other vertices are ignored, and
 * the labels list is not used.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class AnnotationTextboxCreator : AnnotationCreator
	{
		private string _uid;

		public AnnotationTextboxCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid)
			: base(projectViewContext, polyline, aparams)
		{
			_uid = uid;
		}

		public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters anparams)
		{
			List<Entity> annotationEntities = new List<Entity>();

			if (_polyline.Vertices.Count() == 0) return annotationEntities;

			AnnotationWithTextParameters parameter = anparams as AnnotationWithTextParameters;

			var origin = _polyline.Vertices[0];
			// font_size is cast to int, so any fractional part is dropped before the Text is
			// built.
			var label = new ZoomInvariantText(new devDept.Eyeshot.Entities.Text(origin.X, origin.Y, origin.Z, parameter.text, (int)parameter.font_size), ProjectViewContext.ViewportLayout);

			annotationEntities.Add(label);

			return annotationEntities;
		}
	}
}
