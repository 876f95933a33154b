/*
 * Holds the measured joints of a survey, each a 3D location with the ID of the joint property it
 * takes, together with the shear model choice. copyProperties takes the option and joint list of
 * another MeasuredJointData and copies each joint into a new instance. toXML writes the option and
 * then one child element per joint, in list order. fromXML reads the joints back in that order,
 * and it replaces the whole list only when the joints element is present.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The joints measured in the field (from a joint survey), each at its location, and how
    /// their shear strength is modelled.
    /// </summary>
    public class MeasuredJointData : PropertyData
    {
        /// <summary>
        /// The same text is passed to the base constructor and also set as FileLabel in the
        /// constructor.
        /// </summary>
        public const string FILELABEL = "Measured Joint Data";

        /// <summary>
        /// New data starts with StepPath (see shearModelOption), and the Description attributes
        /// give each choice a readable label.
        /// </summary>
        public enum ShearModelOption
        {
            /// <summary>
            /// Each measured joint takes the joint property it names.
            /// </summary>
            [Description("Step Path")]
            StepPath,
            /// <summary>
            /// Each measured joint carries its own friction angle.
            /// </summary>
            [Description("Friction Angle")]
            FRICTION_ANGLE
        }

        /// <summary>
        /// One measured joint: where it was measured and the joint property it takes.
        /// </summary>
        public class IndividualMeasuredJoint : IJointStrength
        {
            /// <summary>
            /// Each new joint gets a fresh GUID string. The copy constructor and fromXML overwrite
            /// it, and MeasuredJointsNode names each joint definition by it.
            /// </summary>
            public string ID { get; set; } = System.Guid.NewGuid().ToString();

            public string JointPropID { get; set; } = string.Empty;

            public double LocationX { get; set; }

            public double LocationY { get; set; }

            public double LocationZ { get; set; }

            public IndividualMeasuredJoint() { }

            /// <summary>
            /// The copy takes the ID too, so it stands for the same measured joint rather than a
            /// new one.
            /// </summary>
            public IndividualMeasuredJoint(IndividualMeasuredJoint other)
            {
                ID = other.ID;
                JointPropID = other.JointPropID;
                LocationX = other.LocationX;
                LocationY = other.LocationY;
                LocationZ = other.LocationZ;
            }
        }

        public MeasuredJointData(IStagedProject project) : base(FILELABEL, project)
        {
            FileLabel = FILELABEL;
        }

        public List<IndividualMeasuredJoint> individualMeasuredJoints { get; set; } = new List<IndividualMeasuredJoint>();

        public ShearModelOption shearModelOption { get; set; } = ShearModelOption.StepPath;

        public override void copyProperties(PropertyData other)
        {
            MeasuredJointData m = other as MeasuredJointData;
            // A null or other kind of PropertyData leaves this object unchanged.
            if (m == null)
                return;
            shearModelOption = m.shearModelOption;
            // Each joint is copied into a new instance, so later edits to one object's joints do
            // not reach the other. A null list on the source stays null here.
            individualMeasuredJoints = m.individualMeasuredJoints?.Select(j => new IndividualMeasuredJoint(j)).ToList();
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            shearModelOption = xData.Item("shearModelOption", shearModelOption);
            XObjectElement xJoints = xData.ObjectElement("individualMeasuredJoints");
            // With no joints element, the current list is kept as it is.
            if (xJoints != null)
            {
                // A new list replaces the old one, so reading twice does not duplicate joints.
                individualMeasuredJoints = new List<IndividualMeasuredJoint>();
                foreach (XObjectElement xJoint in xJoints.ObjectElements())
                {
                    var joint = new IndividualMeasuredJoint();
                    joint.ID = xJoint.Item("ID", joint.ID);
                    joint.JointPropID = xJoint.Item("JointPropID", joint.JointPropID);
                    joint.LocationX = xJoint.Item("LocationX", joint.LocationX);
                    joint.LocationY = xJoint.Item("LocationY", joint.LocationY);
                    joint.LocationZ = xJoint.Item("LocationZ", joint.LocationZ);
                    individualMeasuredJoints.Add(joint);
                }
            }
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("shearModelOption", shearModelOption);
            XObjectElement xJoints = new XObjectElement("individualMeasuredJoints", typeof(List<IndividualMeasuredJoint>));
            // A null list is written as an empty joints element, which fromXML reads back as an
            // empty list.
            foreach (var joint in individualMeasuredJoints ?? new List<IndividualMeasuredJoint>())
            {
                XObjectElement xJoint = new XObjectElement("IndividualMeasuredJoint", typeof(IndividualMeasuredJoint));
                xJoint.Item("ID", joint.ID);
                // A null property ID is written as an empty string, the same value a new joint
                // starts with.
                xJoint.Item("JointPropID", joint.JointPropID ?? string.Empty);
                xJoint.Item("LocationX", joint.LocationX);
                xJoint.Item("LocationY", joint.LocationY);
                xJoint.Item("LocationZ", joint.LocationZ);
                xJoints.Add(xJoint);
            }
            xData.Add(xJoints);
            return xData;
        }
    }
}
