/*
 * A non-selectable stipple line that starts hidden at the origin, is added to a model at most
 * once, and is redrawn with fresh endpoints and color on each update; the snap flag switches its
 * dash pattern.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class GuideExtension : ZoomInvariantStippleLine
    {
        private bool _snap;

        public GuideExtension() : base(Point3D.Origin, Point3D.Origin)
        {
            Selectable = false;
            Visible = false;
            LineWeight = 1;
            this.RegenMode = regenType.RegenOnModification;
        }

        public void RemoveFromViewportLayout(devDept.Eyeshot.Model vl)
        {
            vl?.Entities?.Remove( this );
        }
        
        public void AddToViewportLayout(devDept.Eyeshot.Model vl)
        {
            if (vl?.Entities == null)
                return;

            // The Contains check keeps repeated calls from adding the same entity twice.
            if (!vl.Entities.Contains(this))
                vl.Entities.Add(this);
        }

        public  void UpdateExtension(Point3D p0, Point3D p1, bool snapped )
        {
            // Reuses the current Color, so only the endpoints and snap state change.
            UpdateExtension(p0, p1, Color, snapped);
        }

        public void UpdateExtension(Point3D p0, Point3D p1, Color color, bool snapped)
        {
            // Cloned so the guide holds its own points, not the caller's objects.
            StartPoint = p0 != null ? (Point3D) p0.Clone() : null;
            EndPoint = p1 != null ? (Point3D)p1.Clone() : null;

            Color = Color.FromArgb(color.A, color.R, color.G, color.B);
            Snap = snapped;
            Visible = true;
            Regen(0.0);
        }
      

        public bool Snap
        {
            get => _snap;
            private set
            {
                _snap = value;
                // The all-ones pattern draws a solid line when snapped; otherwise the 0xff18
                // pattern applies.
                Stipple = _snap ? (ushort)0xffff : (ushort)0xff18;
            }
        }

        public void Hide()
        {
            // Also resets the stipple to the unsnapped pattern.
            Snap = false;
            Visible = false;
        }

    }
}
