using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// datastructure used to help with applying beam supports to tunnel excavations
    /// </summary>
    public class BeamAux
    {
        /// <summary>
        /// entityPieces to help determine tunnel surface
        /// </summary>
        public List<EntityPiece> ents;

        /// <summary>
        /// Tunnel surface defined as a list of Region
        /// </summary>
        public List<Region> surfs { get; set; }

        public BeamAux()
        {

        }
    }

    public class BeamAuxRefs
    {
        /// <summary>
        /// entityPieces to help determine tunnel surface
        /// </summary>
        public List<Tuple<string, int, EntityLevel>> ents_refs;

        /// <summary>
        /// Tunnel surface defined as a list of Region
        /// </summary>
        public List<Region> surfs { get; set; }

        public BeamAuxRefs()
        {

        }
    }

    /// <summary>
    /// Stored reapplication data for one operation: a region id and the planes that go with it.
    /// </summary>
    public class ReapplicationFlat
    {
        /// <summary>
        /// Matches the region_id_ that perform reads from the tessellation auxiliary data.
        /// </summary>
        public int region_id;
        public List<Plane> planes;

        public ReapplicationFlat(int region_id_, List<Plane> planes_)
        {
            region_id = region_id_;
            planes = planes_;            
        }

    }
}
