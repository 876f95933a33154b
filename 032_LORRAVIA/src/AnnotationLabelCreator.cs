/*
 * Turns a two-vertex polyline into a leader-and-text label. The second vertex positions the
 * LeaderAndText with zero offset, and the first anchors the label model appended to labels. Colors
 * come from the viewport theme. No entities are produced, so the returned list is always empty.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
	public class AnnotationLabelCreator : AnnotationCreator
    {
		private string _uid;

		public AnnotationLabelCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid) 
			: base(projectViewContext, polyline, aparams)
		{
			_uid = uid;
		}

		public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters anparams)
		{
			List<Entity> annotationEntities = new List<Entity>();

			if (_polyline.Vertices.Count() != 2) return annotationEntities;

			Point3D origin = _polyline.Vertices[0];
			Point3D pos = _polyline.Vertices[1];

			AnnotationWithTextParameters parameter = anparams as AnnotationWithTextParameters;

			// The parameters must be AnnotationWithTextParameters; font_style is parsed ignoring
			// case, and an unknown style name throws.
			string text = parameter.text;

			LeaderAndText lat = new LeaderAndText(pos, text, new Font(parameter.font_name, parameter.font_size, (FontStyle)Enum.Parse(typeof(FontStyle), parameter.font_style, true)),
				ThemeControl.GetViewportColor("NodeTextColor"), new Vector2D(0, 0));

			lat.FillColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");

			AnnotationLabelModel labelModel = new AnnotationLabelModel(_uid, origin, (TextOnly)lat);
			labels.Add(labelModel);

			return annotationEntities;
        }
	}
}
