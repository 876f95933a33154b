using math = System.Math;
using System;
using LORRAVIA;
using System.Windows.Controls;

namespace Examine3
{
    /// <summary>
    /// Base class of the strength criteria of a joint
    /// </summary>
    /// <remarks>
    /// <para>Revisions:</para>
    /// <para>2020-02-27: add member for FailureCriterionType and
    /// convenors</para>
    /// </remarks>
    [SubSectionProperty("Strength Criterion Properties", SubSectionPropertyAttribute.SectionType.OUTER)]
    public abstract class JointFailureCriterion : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        #region Members
        /// <summary>
        /// This is left null when the constructor receives null. The FailureCriterionType accessors
        /// then throw.
        /// </summary>
        protected JointData _joint;
        #endregion

        #region Methods
        /// <summary>
        /// Builds the property tree of this criterion
        /// </summary>
        /// <param name="proj"></param>
        abstract public RFCPropertyTree buildTree(IStagedProject proj);

        /// <summary>
        /// Probably should use a file load prefix to avoid naming clashes
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="xDoc"></param>
        abstract public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);

        /// <summary>
        /// Save contents to JointData
        /// </summary>
        /// <param name="xElement"></param>
        abstract public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);

        /// <summary>
        /// Creates a copy of this criterion for the given joint.
        /// </summary>
        /// <param name="parentData"></param>
        abstract public JointFailureCriterion clone(JointData parentData);

        abstract public void RestoreDefaults(Units units);

        /// <summary>
        /// Converts the criterion between unit systems
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        abstract public void ConvertToUnit(Units oldUnit, Units newUnit);
        #endregion

        #region Constructor
        protected JointFailureCriterion(JointData parentData)
        {
            // A null parent is ignored rather than rejected.
            if (parentData != null)
            {
                _joint = parentData;
            }
        } 
        #endregion

        #region Properties
        /// <summary>
        /// The strength criterion type, held by the parent joint
        /// </summary>
        /// <remarks>
        /// <para>2020-08-26: this is default enabled
        /// by class PropertyChangedRaiser</para>
        /// </remarks>
        [SearchableProperty()]
        [LORRAVIA.DisplayProperty("Strength Criterion", "FailureCriterionType")]
        [LORRAVIA.ComboProperty(typeof(JointFailureCriterionType))]
        [LORRAVIA.ResettingProperty]
        public JointFailureCriterionType FailureCriterionType
        {
            // The type is not stored here. It reflects the parent joint, so every criterion of one
            // joint reports the same value.
            get
            {
                //2020-02-27: start use superclass reference for convinence
                return _joint.FailureCriterionType;
            }
            set
            {
                // Setting the type through any criterion changes the parent's selection and raises
                // the parent's notifications, not this object's.
                _joint.FailureCriterionType = value;
                //2020-02-27: Make event handled by parent class
            }
        }
        #endregion
    } 
}
