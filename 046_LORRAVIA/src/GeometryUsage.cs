/*
 * Describes how a piece of geometry is used by pairing a role string with a validation profile,
 * and builds the matching usage object from a UsageEnum value. Every concrete usage class sets its
 * role and profile only through base constructors. Each Clone calls its own class's copy
 * constructor, so the copy keeps its concrete type. Null role or profile arguments fall back to
 * the construction role and an UnassignedProfile, so neither is null once the base constructor has
 * run.
 */
using System;

namespace LORRAVIA
{
    public abstract class GeometryUsage : ICloneable
    {
        private string _role;
        private ValidationProfile _profile;

        public abstract object Clone();

        /// <summary>
        /// Private, so no derived class can chain to a parameterless base; each must supply a role
        /// and a profile, or another usage to copy.
        /// </summary>
        private GeometryUsage() { }

        /// <summary>
        /// Passes on the other usage's Role and Profile references as they are; a null other gives
        /// the defaults of the two-argument constructor.
        /// </summary>
        public GeometryUsage(GeometryUsage other) : this(other?.Role, other?.Profile) { }

        public GeometryUsage(string role, ValidationProfile profile)
        {
            Role = role ?? CAD3DGraph.CONSTRUCTION_ROLE;
            Profile = profile ?? new UnassignedProfile();
        }

        public string Role { get => _role; protected set => _role = value; }

        public ValidationProfile Profile { get => _profile; protected set => _profile = value; }

        /// <summary>
        /// Returns a new usage instance with a new profile object for each call. OTHER maps to
        /// OtherSurfUse with the construction role. WaterSurfUse, GeoUse and ExcaUse are never
        /// returned from here.
        /// </summary>
        public static GeometryUsage Get(UsageEnum e)
        {
            GeometryUsage retVal = null;
            switch (e)
            {
                case UsageEnum.GEOLOGY_SURFACE:
                    retVal = new GeoSurfUse();
                    break;
                case UsageEnum.EXCAVATION_SURFACE:
                    retVal = new ExcaSurfUse();
                    break;
                case UsageEnum.GEOLOGY_VOLUME:
                    retVal = new GeoVolUse();
                    break;
                case UsageEnum.EXCAVATION_VOLUME:
                    retVal = new ExcaVolUse();
                    break;
                case UsageEnum.OTHER:
                    retVal = new OtherSurfUse();
                    break;
                // Any value not listed falls through to the UNASSIGNED case, so the result is
                // never null.
                default:
                case UsageEnum.UNASSIGNED:
                    retVal = new UnassignedUse();
                    break;
            }
            return retVal;
        }
    }

    public class UnassignedUse : GeometryUsage
    {
        public UnassignedUse() : base(CAD3DGraph.CONSTRUCTION_ROLE, new UnassignedProfile()) { }
        public UnassignedUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new UnassignedUse(this);
        }
    }

    public class OtherSurfUse : GeometryUsage
    {
        public OtherSurfUse() : base(CAD3DGraph.CONSTRUCTION_ROLE, new OtherSurfaceProfile()) { }
        public OtherSurfUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new OtherSurfUse(this);
        }
    }


    public class WaterSurfUse : GeometryUsage
    {
        public WaterSurfUse() : base(CAD3DGraph.WATERSURFACE_ROLE, new OtherSurfaceProfile()) { }
        public WaterSurfUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new WaterSurfUse(this);
        }
    }

    public class GeoUse : GeometryUsage
    {
        public GeoUse() : base("Geology", new OtherSurfaceProfile()) { }
        /// <summary>
        /// Lets the volume and surface subclasses keep the Geology role while choosing their own
        /// profile; null falls back to OtherSurfaceProfile.
        /// </summary>
        protected GeoUse(ValidationProfile profile) : base("Geology", profile ?? new OtherSurfaceProfile()) { }
        public GeoUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new GeoUse(this);
        }

    }

    /// <summary>
    /// Geology role with a BoolVolumeProfile; GeoSurfUse below is the same except that it uses a
    /// BoolSurfaceProfile.
    /// </summary>
    public class GeoVolUse : GeoUse
    {
        public GeoVolUse() : base(new BoolVolumeProfile()) { }
        public GeoVolUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new GeoVolUse(this);
        }
    }

    public class GeoSurfUse : GeoUse
    {
        public GeoSurfUse() : base(new BoolSurfaceProfile()) { }
        public GeoSurfUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new GeoSurfUse(this);
        }
    }

    public class ExcaUse : GeometryUsage
    {
        public ExcaUse() : base(CAD3DGraph.EXCAVATION_ROLE, new OtherSurfaceProfile()) { }
        /// <summary>
        /// Same pattern as GeoUse: the excavation role is fixed and each subclass picks the
        /// profile, with OtherSurfaceProfile used for null.
        /// </summary>
        protected ExcaUse(ValidationProfile profile) : base(CAD3DGraph.EXCAVATION_ROLE, profile ?? new OtherSurfaceProfile()) { }
        public ExcaUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new ExcaUse(this);
        }
    }

    public class ExcaVolUse : ExcaUse
    {
        public ExcaVolUse() : base(new BoolVolumeProfile()) { }
        public ExcaVolUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new ExcaVolUse(this);
        }
    }

    public class ExcaSurfUse : ExcaUse
    {
        public ExcaSurfUse() : base(new BoolSurfaceProfile()) { }
        public ExcaSurfUse(GeometryUsage other) : base(other) { }
        public override object Clone()
        {
            return new ExcaSurfUse(this);
        }
    }
}
