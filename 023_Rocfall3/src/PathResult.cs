/*
 * Holds one rock's simulated run: events keyed by an integer, the reason the run ended, and the
 * rock's starting state and physical properties. A constructor sets up the event map and set()
 * fills the other properties in one call, since every property setter is private. endPosition
 * reads the events and falls back to the start position.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rocfall3
{
    using LORRAVIA;
    using devDept.Geometry;

    public class PathResult
    {
        /// <summary>
        /// The setter is private but the dictionary itself is returned, so events are added through
        /// it directly.
        /// </summary>
        public Dictionary<int, RockHitEvent> events { get; private set; }
        public string seederID { get; private set; }
        public int rockID { get; private set; }
        public double computeTime { get; private set; }
        public eEndReason endReason { get; private set; }
        public Point3D startPosition { get; private set; }
        public Point3D startRotation { get; private set; }
        public Vector3D startVelocity { get; private set; }
        public Point3D startOmega { get; private set; }
        public double mass { get; private set; }
        public double density { get; private set; }
        public double size { get; private set; }
        public Point3D IX { get; private set; }
        public Point3D IY { get; private set; }
        public Point3D IZ { get; private set; }
        /// <summary>
        /// Takes the last event in the dictionary's enumeration order. With no events it returns
        /// the start position.
        /// </summary>
        public Point3D endPosition => events.Count == 0 ? startPosition : events.LastOrDefault().Value.position;


        #region Constructors

        public PathResult()
        {
            events = new Dictionary<int, RockHitEvent>();
            init();
        }
        /// <summary>
        /// This constructor only preallocates the map and skips init(), so rockID stays 0 rather
        /// than -1, while endReason still starts at EDGE_MODEL as the enum's zero value.
        /// </summary>
        public PathResult(int numEvents)
        {
            events = new Dictionary<int, RockHitEvent>(numEvents);
        }

        #endregion

        #region Memebers

        /// <summary>
        /// Defaults for a result whose set() hasn't been called yet: rockID -1, end reason
        /// EDGE_MODEL, and the numeric properties 0.
        /// </summary>
        private void init()
        {
            rockID = -1;
            endReason = eEndReason.EDGE_MODEL;
            computeTime = density = size = mass = 0;
        }

        /// <summary>
        /// Each value carries a display text and a file label without spaces. EDGE_MODEL and
        /// END_EDGE_MODEL share the same text and label.
        /// </summary>
        public enum eEndReason
        {
            [DescriptionWithFileLabel("Edge Model", "EdgeModel")]
            EDGE_MODEL,
            [DescriptionWithFileLabel("CONTINUE", "CONTINUE")]
            CONTINUE,
            [DescriptionWithFileLabel("No collision found", "Nocollisionfound")]
            END_ERROR_NO_COLLISION,
            [DescriptionWithFileLabel("Bad Collision Geometry (location before)", "BadCollisionGeometry(locationbefore)")]
            END_ERROR_LOCATION,
            [DescriptionWithFileLabel("END_ERROR_UNKNOWN", "END_ERROR_UNKNOWN")]
            END_ERROR_UNKNOWN,
            [DescriptionWithFileLabel("Bad collision calculation", "Badcollisioncalculation")]
            END_ERROR_BAD_IMPULSE,
            [DescriptionWithFileLabel("END_ERROR_POSITIVE_GAP", "END_ERROR_POSITIVE_GAP")]
            END_ERROR_POSITIVE_GAP,
            [DescriptionWithFileLabel("Bad Collision Geometry (location after)", "BadCollisionGeometry(locationafter)")]
            END_ERROR_TOUCH_STEP_0,
            [DescriptionWithFileLabel("Rock is freefalling onto a spike or a trough", "Rockisfreefallingontoaspikeoratrough")]
            END_ERROR_FREEFALL_VERTEX,
            [DescriptionWithFileLabel("Bad Collision Geometry (missing intersection)", "BadCollisionGeometry(missingintersection)")]
            END_ERROR_MISS_INTERSECTION,
            [DescriptionWithFileLabel("Bad Collision Geometry (0 intersection)", "BadCollisionGeometry(0intersection)")]
            END_ERROR_ZERO_INTERSECTION,
            [DescriptionWithFileLabel("Error during results reading", "Errorduringresultsreading")]
            END_ERROR_BAD_RESULTS_READ,
            [DescriptionWithFileLabel("Invalid Start Location", "InvalidStartLocation")]
            END_BAD_START,
            [DescriptionWithFileLabel("Invalid Slope Geometry", "InvalidSlopeGeometry")]
            END_BAD_SLOPE,
            [DescriptionWithFileLabel("Invalid bad crest loss definition", "Invalidbadcrestlossdefinition")]
            END_BAD_CREST_LOSS,
            [DescriptionWithFileLabel("Invalid relative size between rock and slope", "Invalidrelativesizebetweenrockandslope")]
            END_BAD_RATIO,
            [DescriptionWithFileLabel("Max Steps", "MaxSteps")]
            END_MAX_STEPS,
            [DescriptionWithFileLabel("Edge Model", "EdgeModel")]
            END_EDGE_MODEL,
            [DescriptionWithFileLabel("Stopped", "Stopped")]
            END_STOPPED,
            [DescriptionWithFileLabel("Stopped (wedged)", "Stopped(wedged)")]
            END_WEDGED,
            [DescriptionWithFileLabel("Stopped (chattering)", "Stopped(chattering)")]
            END_CHATTER,
            [DescriptionWithFileLabel("Hit Barrier", "HitBarrier")]
            END_HIT_BARRIER,
            [DescriptionWithFileLabel("Hit Berm with infinite capacity", "HitBermwithinfinitecapacity")]
            END_HIT_INFIN_BERM
        }

        /// <summary>
        /// Overwrites every property except events. Start position, rotation, velocity and spin are
        /// rebuilt from their components, so later changes to the passed objects don't reach this
        /// result. IX, IY and IZ are stored as passed.
        /// </summary>
        public void set(string seederID_, int rockID_, double computeTime_, eEndReason endReason_,
            Point3D startPosition_, Point3D startRotation_, Vector3D startVelocity_, Point3D startOmega_,
            double mass_, double density_, double size_, Point3D IX_, Point3D IY_, Point3D IZ_)
        {
            seederID = seederID_;
            rockID = rockID_;
            computeTime = computeTime_;
            endReason = endReason_;
            startPosition = new Point3D(startPosition_.X, startPosition_.Y, startPosition_.Z);
            startRotation = new Point3D(startRotation_.X, startRotation_.Y, startRotation_.Z);
            startVelocity = new Vector3D(startVelocity_.X, startVelocity_.Y, startVelocity_.Z);
            startOmega = new Point3D(startOmega_.X, startOmega_.Y, startOmega_.Z);
            mass = mass_;
            density = density_;
            size = size_;
            IX = IX_;
            IY = IY_;
            IZ = IZ_;
        }


        #endregion
    }
}
