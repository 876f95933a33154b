/*
 * Settings for the rockfall engine that hold no values of their own except slope partitioning.
 * Each other property reads and writes a field of the wrapped RF3Engine condition object and
 * raises a change notification only when the value differs. buildTree offers a few of these
 * settings for editing, toXML and fromXML save and load fifteen of them by property name, and
 * copy_settings copies the same fifteen from another instance. Because reads go to the wrapper,
 * changes made to it elsewhere show up here directly.
 */
using System;
using LORRAVIA;
using static LORRAVIA.XObjectElement;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Serialization;
using System.Xml.Linq;
using LORRAVIA.Unit;

namespace Rocfall3
{
    public class EngineConditions : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, ICopyableSettings
    {
        private readonly RF3Engine.EngineConditionWrapper _engineConditionsModel; // class that wraps the RF3Engine.EngineConditions class.

        /// <summary>
        /// The wrapper is held, not copied. The properties below read and write it, so a setting
        /// changed here changes the engine object passed in.
        /// </summary>
        public EngineConditions(RF3Engine.EngineConditionWrapper conditionsModel)
        {
            _engineConditionsModel = conditionsModel;
        }

        /// <summary>
        /// Of the fifteen saved settings, at most four go into the tree: the step limit, the
        /// maximum timestep and, in lumped mass mode, the two velocity cutoffs.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            tree.AddNodeToRoot(nameof(max_steps_per_rock));

            // The two velocity cutoffs are only offered in the normal (lumped mass) simulation
            // mode. Switching modes does not rebuild the tree by itself, so the tree must be built
            // again for the change to show.
            if (EngineConditionsModel.simulationMode == RF3Engine.eSimulationModeWrapper.LumpedMass)
            {
                tree.AddNodeToRoot(nameof(stopped_velocity_cutoff));
                tree.AddNodeToRoot(nameof(normal_velocity_cutoff));
            }

            tree.AddNodeToRoot(nameof(maximum_timestep));

            return tree;
        }


        /// <summary>
        /// A null element leaves every setting as it is. Each read passes the property's name and
        /// current value and assigns through the property setter, so a notification is raised for
        /// every setting whose value differs.
        /// </summary>
        public void fromXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            if (xOE == null)
            {
                return;
            }

            max_steps_per_rock = xOE.Item(nameof(max_steps_per_rock), max_steps_per_rock);
            stopped_velocity_cutoff = xOE.Item(nameof(stopped_velocity_cutoff), stopped_velocity_cutoff);
            normal_velocity_cutoff = xOE.Item(nameof(normal_velocity_cutoff), normal_velocity_cutoff);
            maximum_timestep = xOE.Item(nameof(maximum_timestep), maximum_timestep);
            // slopePartition is assigned through its setter, which stores into slopePartition_,
            // while the getter still reports GRID_3D.
            slopePartition = xOE.Item(nameof(slopePartition), slopePartition);
            initial_rock_projection = xOE.Item(nameof(initial_rock_projection), initial_rock_projection);
            g_x = xOE.Item(nameof(g_x), g_x);
            g_y = xOE.Item(nameof(g_y), g_y);
            g_z = xOE.Item(nameof(g_z), g_z);
            angular_drag_coeff = xOE.Item(nameof(angular_drag_coeff), angular_drag_coeff);
            contact_drag_coeff = xOE.Item(nameof(contact_drag_coeff), contact_drag_coeff);
            sliding_spheres = xOE.Item(nameof(sliding_spheres), sliding_spheres);
            dissipation_mode = xOE.Item(nameof(dissipation_mode), dissipation_mode);
            couple_impulses = xOE.Item(nameof(couple_impulses), couple_impulses);
            interpolation_timestep = xOE.Item(nameof(interpolation_timestep), interpolation_timestep);

        }

        /// <summary>
        /// Writes the same fifteen names that fromXML reads, in the same order, into the given
        /// element and returns that element. The keys come from nameof, so renaming a C# property
        /// changes the saved key.
        /// </summary>
        public XObjectElement toXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            xOE.Item(nameof(max_steps_per_rock), max_steps_per_rock);
            xOE.Item(nameof(stopped_velocity_cutoff), stopped_velocity_cutoff);
            xOE.Item(nameof(normal_velocity_cutoff), normal_velocity_cutoff);
            xOE.Item(nameof(maximum_timestep), maximum_timestep);
            xOE.Item(nameof(slopePartition), slopePartition);
            xOE.Item(nameof(initial_rock_projection), initial_rock_projection);
            xOE.Item(nameof(g_x), g_x);
            xOE.Item(nameof(g_y), g_y);
            xOE.Item(nameof(g_z), g_z);
            xOE.Item(nameof(angular_drag_coeff), angular_drag_coeff);
            xOE.Item(nameof(contact_drag_coeff), contact_drag_coeff);
            xOE.Item(nameof(sliding_spheres), sliding_spheres);
            xOE.Item(nameof(dissipation_mode), dissipation_mode);
            xOE.Item(nameof(couple_impulses), couple_impulses);
            xOE.Item(nameof(interpolation_timestep), interpolation_timestep);

            return xOE;
        }

        /// <summary>
        /// otherObj must be an EngineConditions; any other type makes the as cast give null, and
        /// the first read throws. Copying goes through the setters, so notifications fire for
        /// changed values only.
        /// </summary>
        public void copy_settings(object otherObj)
        {
            EngineConditions conditions = (otherObj as EngineConditions);

            max_steps_per_rock = conditions.max_steps_per_rock;
            stopped_velocity_cutoff = conditions.stopped_velocity_cutoff;
            normal_velocity_cutoff = conditions.normal_velocity_cutoff;
            maximum_timestep = conditions.maximum_timestep;
            slopePartition = conditions.slopePartition;
            initial_rock_projection = conditions.initial_rock_projection;
            g_x = conditions.g_x;
            g_y = conditions.g_y;
            g_z = conditions.g_z;
            angular_drag_coeff = conditions.angular_drag_coeff;
            contact_drag_coeff = conditions.contact_drag_coeff;
            sliding_spheres = conditions.sliding_spheres;
            couple_impulses = conditions.couple_impulses;
            dissipation_mode = conditions.dissipation_mode;
            interpolation_timestep = conditions.interpolation_timestep;
        }

        public RF3Engine.EngineConditionWrapper EngineConditionsModel
        {
            get { return _engineConditionsModel; }
        }

        // Property Grid stuff begins here

        [DisplayPropertyAttribute("Maximum Steps per Rock", "[0,inf)", UnitType.UNITLESS, "max_steps_per_rock")]
        public int max_steps_per_rock
        {
            get { return _engineConditionsModel.max_steps_per_rock; }
            // This is the setter pattern for every engine-backed property: compare with the
            // wrapper's field, write only on a change, then raise PropertyChanged with the
            // property name. Setting an equal value raises nothing.
            set { if (value != _engineConditionsModel.max_steps_per_rock) { _engineConditionsModel.max_steps_per_rock = value; RaisePropertyChanged(nameof(max_steps_per_rock)); } }
        }

        /// <summary>
        /// The range string uses interval notation, where a bracket includes its bound and a
        /// parenthesis excludes it, so this cutoff may be 0.
        /// </summary>
        [DisplayPropertyAttribute("Stopped Velocity Cutoff", "[0,inf)", UnitType.LENGTH_PER_TIME, nameof(stopped_velocity_cutoff))]
        public Double stopped_velocity_cutoff
        {
            // The wrapper field is named stopped_vel_cutoff, but the XML key follows the C#
            // property name.
            get { return _engineConditionsModel.stopped_vel_cutoff; }
            set { if (value != _engineConditionsModel.stopped_vel_cutoff) { _engineConditionsModel.stopped_vel_cutoff = value; RaisePropertyChanged(nameof(stopped_velocity_cutoff)); } }
        }

        /// <summary>
        /// Unlike the stopped cutoff, this one declares a lower bound of 0.00001 rather than 0.
        /// </summary>
        [DisplayPropertyAttribute("Normal Velocity Cutoff", "[0.00001,inf)", UnitType.LENGTH_PER_TIME, nameof(normal_velocity_cutoff))]
        public Double normal_velocity_cutoff
        {
            get { return _engineConditionsModel.normal_vel_cutoff; }
            set { if (value != _engineConditionsModel.normal_vel_cutoff) { _engineConditionsModel.normal_vel_cutoff = value; RaisePropertyChanged(nameof(normal_velocity_cutoff)); } }
        }

        /// <summary>
        /// Both timesteps declare (0,inf), which excludes zero.
        /// </summary>
        [DisplayPropertyAttribute("Interpolation Timestep", @"(0,inf)", UnitType.TIME, nameof(interpolation_timestep))]
        public Double interpolation_timestep
        {
            get { return _engineConditionsModel.interpolation_timestep; }
            set { if (value != _engineConditionsModel.interpolation_timestep) { _engineConditionsModel.interpolation_timestep = value; RaisePropertyChanged(nameof(interpolation_timestep)); } }
        }

        [DisplayPropertyAttribute("Maximum Timestep", @"(0,inf)", UnitType.TIME, nameof(maximum_timestep))]
        public Double maximum_timestep
        {
            // Saved as maximum_timestep but stored in the wrapper's max_timestep.
            get { return _engineConditionsModel.max_timestep; }
            set { if (value != _engineConditionsModel.max_timestep) { _engineConditionsModel.max_timestep = value; RaisePropertyChanged(nameof(maximum_timestep)); } }
        }


        [DisplayPropertyAttribute("Initial Rock Projection", "[0,inf)", UnitType.UNITLESS, "initial_rock_projection")]
        public bool initial_rock_projection
        {
            get { return _engineConditionsModel.b_initial_rock_projection; }
            set { if (value != _engineConditionsModel.b_initial_rock_projection) { _engineConditionsModel.b_initial_rock_projection = value; RaisePropertyChanged(nameof(initial_rock_projection)); } }
        }

        [DisplayPropertyAttribute("X Gravity", "[0,inf)", UnitType.ACCELERATION, "g_x")]
        public double g_x
        {
            get { return _engineConditionsModel.g_x; }
            set { if (value != _engineConditionsModel.g_x) { _engineConditionsModel.g_x = value; RaisePropertyChanged(nameof(g_x)); } }
        }

        [DisplayPropertyAttribute("Y Gravity", "[0,inf)", UnitType.ACCELERATION, "g_y")]
        public double g_y
        {
            get { return _engineConditionsModel.g_y; }
            set { if (value != _engineConditionsModel.g_y) { _engineConditionsModel.g_y = value; RaisePropertyChanged(nameof(g_y)); } }
        }

        [DisplayPropertyAttribute("Z Gravity", "[0,inf)", UnitType.ACCELERATION, "g_z")]
        public double g_z
        {
            get { return _engineConditionsModel.g_z; }
            set { if (value != _engineConditionsModel.g_z) { _engineConditionsModel.g_z = value; RaisePropertyChanged(nameof(g_z)); } }
        }

        [DisplayPropertyAttribute("Angular Drag Coefficient", "[0,inf)", UnitType.UNITLESS, "angular_drag_coeff")]
        public double angular_drag_coeff
        {
            get { return _engineConditionsModel.angular_drag_coeff; }
            set { if (value != _engineConditionsModel.angular_drag_coeff) { _engineConditionsModel.angular_drag_coeff = value; RaisePropertyChanged(nameof(angular_drag_coeff)); } }
        }

        [DisplayPropertyAttribute("Contact Drag Coefficient", "[0,inf)", UnitType.UNITLESS, "contact_drag_coeff")]
        public double contact_drag_coeff
        {
            get { return _engineConditionsModel.contact_drag_coeff; }
            set { if (value != _engineConditionsModel.contact_drag_coeff) { _engineConditionsModel.contact_drag_coeff = value; RaisePropertyChanged(nameof(contact_drag_coeff)); } }
        }

        /// <summary>
        /// Attributes with only a label and a key declare no range or unit.
        /// </summary>
        [DisplayPropertyAttribute("Use Spheres v1.005 and earlier", "sliding_spheres")]
        public bool sliding_spheres
        {
            get { return _engineConditionsModel.sliding_spheres; }
            set { if (value != _engineConditionsModel.sliding_spheres) { _engineConditionsModel.sliding_spheres = value; RaisePropertyChanged(nameof(sliding_spheres)); } }
        }

        [DisplayPropertyAttribute("Couple normal and tangential impulses", "couple_impulses")]
        public bool couple_impulses
        {
            get { return _engineConditionsModel.couple_impulses; }
            set { if (value != _engineConditionsModel.couple_impulses) { _engineConditionsModel.couple_impulses = value; RaisePropertyChanged(nameof(couple_impulses)); } }
        }


        [DisplayPropertyAttribute("Frictional Dissipation Method", "dissipation_mode")]
        public Rocfall3ProjectSettings.eFrictionalDissipationMethods dissipation_mode
        {
            // The wrapper stores the method as an int, which the getter casts to the enum and the
            // setter compares and stores as an int. An int with no matching member passes through
            // the getter without error.
            get { return (Rocfall3ProjectSettings.eFrictionalDissipationMethods)_engineConditionsModel.dissipation_mode; }
            set
            {
                if ((int)value != _engineConditionsModel.dissipation_mode)
                {
                    _engineConditionsModel.dissipation_mode = (int)value;
                    RaisePropertyChanged(nameof(dissipation_mode));
                }
            }
        }
        public enum eSlopeParition
        {
            [DescriptionWithFileLabel("Brute Force", "BruteForce")]
            BRUTE_FORCE,
            [DescriptionWithFileLabel("Grid (3D)", "Grid3D")]
            GRID_3D,
            [DescriptionWithFileLabel("Octree", "Octree")]
            OCTREE
        }
        /// <summary>
        /// Holds the last value set; the getter does not read it.
        /// </summary>
        private eSlopeParition slopePartition_;
        [DisplayPropertyAttribute("Slope Partitioning", nameof(slopePartition))]
        [ComboPropertyAttribute(typeof(eSlopeParition))]
        public eSlopeParition slopePartition
        {
            // There is no actual underlying property for slope paritioning in the EngineConditionWrapper class
            // It is hard coded to guide the user in the proper settings for various collision testing methods
            get
            {
                return eSlopeParition.GRID_3D;

            }
            // The comparison is with the stored field, not with what the getter returns.
            set
            {
                if (value != slopePartition_)
                {
                    slopePartition_ = value;
                    RaisePropertyChanged(nameof(slopePartition));
                }
            }
        }
    }


}
