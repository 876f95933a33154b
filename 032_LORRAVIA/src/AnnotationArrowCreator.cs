/*
 * Turns a two-vertex node polyline into a drawable arrow: a plain line between the vertices plus
 * optional cone heads at either end. The base class supplies the polyline, view context and
 * parameters. The parameters must be line parameters, whose head and tail flags and line colour
 * decide the heads.
 */
using devDept.Eyeshot.Entities;
using Eyeshot3DView;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class AnnotationArrowCreator : AnnotationCreator

    {
        public AnnotationArrowCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams) : base(projectViewContext, polyline, aparams)
        {
        }

        public List<Entity> createDrawingEntity()
        {
            // A missing polyline gives null, while any vertex count other than two, or two
            // coincident vertices, gives an empty list instead.
            if (this._polyline == null)
                return null;
            List<Entity> entities = new List<Entity>();
            if (this._polyline.Vertices.Count() != 2)
                return entities;

            Point3D p1 = this._polyline.Vertices[0];
            Point3D p2 = this._polyline.Vertices[1];
            Vector3D lengthVector = new Vector3D(p2, p1);
            // When both vertices coincide this vector stays zero, and the check below stops before
            // anything is built.
            lengthVector.Normalize();

            if (lengthVector.IsZero)
                return entities;

            LinearPath pol1 = new LinearPath(new Point3D[] { p1, p2 });
            pol1.ColorMethod = colorMethodType.byEntity;
            entities.Add(pol1);

            double length = AnnotationNodeView.ARROW_HEAD_LENGTH;
            // Each head is ARROW_HEAD_LENGTH (0.3) long along the line: the head cone ends at p1,
            // and the tail cone starts at p2.
            Point3D arrow_p1 = new Point3D(p1.X - lengthVector.X * length, p1.Y - lengthVector.Y * length, p1.Z - lengthVector.Z * length);
            Point3D arrow_p2 = new Point3D(p2.X - lengthVector.X * length, p2.Y - lengthVector.Y * length, p2.Z - lengthVector.Z * length);

            AnnotationWithLineParameters annoContext = aparams as AnnotationWithLineParameters;
            
            if (annoContext.arrow_at_head == true)
                entities.Add(AnnotationNodeView.CreateArrowHead(true, ProjectViewContext.ViewportLayout, p1, arrow_p1, ColourManagement.ConvertColour(annoContext.line_color)));
            if (annoContext.arrow_at_tail == true)
                entities.Add(AnnotationNodeView.CreateArrowHead(true, ProjectViewContext.ViewportLayout, arrow_p2, p2, ColourManagement.ConvertColour(annoContext.line_color)));

            return entities;
        }

    }
}
