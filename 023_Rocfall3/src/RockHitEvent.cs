/*
 * Records one segment of a rock's motion: the movement kind, how long it lasted and when it ended,
 * the rock's position, local axes, velocity and spin, and the mesh triangles where it started and
 * ended. The constructor calls the virtual init, so a subclass override runs during base
 * construction, before the subclass's own constructor body. set replaces every value at once.
 * Every property except ID has a private setter, so only set and init change them.
 */
using devDept.Geometry;
using System;
using LORRAVIA;

namespace Rocfall3
{
    public class RockHitEvent
    {
        public enum eEventType
        {
            [DescriptionWithFileLabel("Air", "Air")]
            MOVEMENT_TYPE_AIR = 0,

            [DescriptionWithFileLabel("Rolling", "Rolling")]
            MOVEMENT_TYPE_ROLLING = 1,

            [DescriptionWithFileLabel("Sliding", "Sliding")]
            MOVEMENT_TYPE_SLIDING = 2,
            [DescriptionWithFileLabel("Rolling-Sliding", "Rolling-Sliding")]
            MOVEMENT_TYPE_ROLLING_SLIDING = 3,

            [DescriptionWithFileLabel("Barrier", "Barrier")]
            MOVEMENT_TYPE_BARRIER = 4,

            [DescriptionWithFileLabel("Stop", "Stop")]
            MOVEMENT_TYPE_STOP = 5,

            [DescriptionWithFileLabel("Impact", "Impact")]
            MOVEMENT_TYPE_IMPACT = 6,

            [DescriptionWithFileLabel("Air Forest", "AirForest")]
            MOVEMENT_TYPE_AIR_FOREST = 7,

            [DescriptionWithFileLabel("Impact Berm", "ImpactBerm")]
            MOVEMENT_TYPE_BERM = 8
        };

        public RockHitEvent()
        {
            init();
        }

        /// <summary>
        /// Position, the three axes and velocity are copied into new objects, so later changes to
        /// the caller's instances do not alter the event. omega is stored as passed, without a
        /// copy. Being virtual, set can be extended by a subclass.
        /// </summary>
        public virtual void set(int ID_, eEventType eventType_, double duration_, double endTime_, Point3D position_, Vector3D localAxisX_, Vector3D localAxisY_, Vector3D localAxisZ_, Vector3D velocity_, Point3D omega_, int startTriID_, int endTriID_)
        {
            ID = ID_;
            this.eventType = eventType_;
            this.duration = duration_;
            this.endTime = endTime_;
            this.position = new Point3D(position_.X, position_.Y, position_.Z);

            localAxisX = new Vector3D(localAxisX_.X, localAxisX_.Y, localAxisX_.Z);
            localAxisY = new Vector3D(localAxisY_.X, localAxisY_.Y, localAxisY_.Z);
            localAxisZ = new Vector3D(localAxisZ_.X, localAxisZ_.Y, localAxisZ_.Z);

            velocity = new Vector3D(velocity_.X, velocity_.Y, velocity_.Z);
            this.omega = omega_;

            // Triangle movement path.
            this.startTriID = startTriID_;
            this.endTriID = endTriID_;
        }
        /// <summary>
        /// Position, axes, velocity and omega are not set here and stay null until set is called.
        /// </summary>
        protected virtual void init()
        {
            ID = -1;
            this.eventType = eEventType.MOVEMENT_TYPE_AIR;
            this.duration = 0.0;
            this.endTime = 0.0;

            // -Int32.MaxValue is -2147483647, one above Int32.MinValue, and is used for both
            // triangle ids until set supplies real ones.
            this.startTriID = -Int32.MaxValue;
            this.endTriID = -Int32.MaxValue;
        }

        #region Properties
        #region ID
        /// <summary>
        /// This is the only property with a public setter, so callers can renumber an event after
        /// set.
        /// </summary>
        public int ID { get; set; }
        #endregion

        #region type
        public eEventType eventType { get; private set; }
        #endregion

        #region duration
        public double duration { get; private set; }
        #endregion

        #region endTime
        public double endTime { get; private set; }
        #endregion

        #region position
        public Point3D position { get; private set; }
        #endregion

        #region localAxisX
        public Vector3D localAxisX { get; private set; }
        #endregion

        #region localAxisY
        public Vector3D localAxisY { get; private set; }
        #endregion

        #region localAxisZ
        public Vector3D localAxisZ { get; private set; }
        #endregion

        #region velocity
        public Vector3D velocity { get; private set; }
        #endregion

        #region omega
        public Point3D omega { get; private set; }
        #endregion

        #region startTriID
        public int startTriID { get; private set; }

        #endregion

        #region endTriID
        public int endTriID { get; private set; }

        #endregion
        #endregion
    }
}
