using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;

using EntityOperators;

namespace LORRAVIA
{
    /// <summary>
    /// Plane used to constrain the guide to a certain plane
    /// </summary>
    /// <remarks>
    /// Definition either set in:
    /// --> The current snapped project state (by default, XY plane - but progressive state based)
    /// --> Selection of an existing plane entity
    /// --> Selection of an existing surface, finding the plane of that definition
    /// </remarks>
    public class GuidePlane : PropertyChangedRaiser
    {
        public const string VISIBLE_CHANGED = "DisplayGuidePlane";
        public const string PLANE_CHANGED = "PlaneChanged";

        public Plane Default { get; private set; } = Plane.XY;
        public Plane Plane { get; private set; }

        public bool IsProtected = false;
        public bool PlaneLocked = false;

        private bool _is_visible = false;

        // Base constructor
        public GuidePlane(Plane default_plane)
        {
            // The default is aligned once here so every reset starts from an aligned plane.
            this.Default = default_plane != null ? EntityOperators.Guide.PlaneAlign(default_plane) : this.Default;
            // A clone, so updates to the working plane never change the default.
            this.Plane = this.Default.Clone() as Plane;
        }

        public bool IsVisible
        {
            get { return _is_visible; }
            set
            {
                if (_is_visible != value)
                {
                    _is_visible = value;
                    // The old value is sent as the negation of the new one, which is correct only
                    // because the value just changed.
                    RaisePropertyChanged(VISIBLE_CHANGED, !_is_visible, _is_visible, null);
                }
            }
        }

        public void Update( ISelectableEntityModel piece )
        {
            Update(EntityOperators.Custom.GetPlane(piece?.Entity));
        }
        public void Update( Plane plane )
        {
            // A locked plane ignores every update, including null resets to the default.
            if (this.PlaneLocked) { return; }

            var old = this.Plane;

            this.Plane = this._usable_plane(plane);            

            // A change only in X/Y orientation about the same normal and origin raises no event;
            // the tolerance is 0.001.
            var r_update = !EntityOperators.CustomVector.AreTheSame(old.AxisZ.AsPoint, this.Plane.AxisZ.AsPoint, 0.001);
            var o_update = !EntityOperators.CustomVector.AreTheSame(old.Origin, this.Plane.Origin, 0.001);
            if (r_update || o_update)
            {
                RaisePropertyChanged(PLANE_CHANGED, old, this.Plane, null);
            }
        }


        private Plane _usable_plane(Plane pl)
        {
            // Null, such as an entity with no plane, falls back to a copy of the default.
            if (pl == null) { return (this.Default.Clone() as Plane); }

            // Cloned before aligning so the caller's plane is not changed.
            return EntityOperators.Guide.PlaneAlign(pl.Clone() as Plane);
        }
    }
}
