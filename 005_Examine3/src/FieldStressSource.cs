/*
 * Models the stress present before excavation as two interchangeable sources, a constant stress
 * and a gravity stress, and FieldStress owns both of them at all times. StressType decides which
 * source is exposed. StressSource returns the active source, while GravityStress and
 * ConstantStress return null unless their source is the active one. Copying, unit conversion,
 * default restoration and XML reading and writing act on both sources whatever the type. As a
 * result, switching the type later brings back the other source's earlier values.
 */
using System.Windows.Controls;
using LORRAVIA;

namespace Examine3
{
    internal class MessageBox
    {
        public MessageBox() { }
    }

    /// <summary>Describes the field stress that exists before materials are placed and excavated, i.e. the "original stress state."</summary>
    public class FieldStress : PropertyChangedRaiser, IXMLConvertible
    {
        public enum FieldStressType
        {   [DescriptionWithFileLabel("Constant","Constant")]
            FIELD_STRESS_CONSTANT = 0,
            [DescriptionWithFileLabel("Gravity","Gravity")]
            FIELD_STRESS_GRAVITY
        }

        /// <summary>
        /// Stays FIELD_STRESS_CONSTANT (value 0) after the parameterless constructor, since that
        /// constructor does not assign it.
        /// </summary>
        private FieldStressType _stressType;
        private GravityFieldStress _gravityStress;
        private ConstantFieldStress _constantStress;

        public FieldStress() {
            _gravityStress = new GravityFieldStress();
            _constantStress = new ConstantFieldStress();
        }

        /// <summary>
        /// Each source gets a new instance filled by its own copyFrom, so the two FieldStress
        /// objects do not share source instances.
        /// </summary>
        public FieldStress(FieldStress other)
        {
            this._stressType = other._stressType;
            this._gravityStress = new GravityFieldStress();
            this._gravityStress.copyFrom(other._gravityStress);
            this._constantStress = new ConstantFieldStress();
            this._constantStress.copyFrom(other._constantStress);
        }

        /// <summary>
        /// Replaces both source objects with fresh copies instead of copying into the existing
        /// ones. Any reference obtained earlier through StressSource, GravityStress or
        /// ConstantStress then points at a detached object.
        /// </summary>
        public void copyFrom(FieldStress other)
        {
            this._stressType = other._stressType;
            this._gravityStress = new GravityFieldStress();
            this._gravityStress.copyFrom(other._gravityStress);
            this._constantStress = new ConstantFieldStress();
            this._constantStress.copyFrom(other._constantStress);
        }

        public void restoreDefaults(Units units)
        {   this._stressType = FieldStressType.FIELD_STRESS_CONSTANT;
            this._gravityStress.restoreDefaults(units);
            this._constantStress.restoreDefaults(units);
        }

        /// <summary>
        /// Same as restoreDefaults, except that the current StressType is kept.
        /// </summary>
        public void restoreDefaults_unitDependentValues(Units units)
        {   this._gravityStress.restoreDefaults(units);
            this._constantStress.restoreDefaults(units);
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this._gravityStress.ConvertToUnit(oldUnit, newUnit);
            this._constantStress.ConvertToUnit(oldUnit, newUnit);
        }

        public FieldStressType StressType
        {
            get { return _stressType; }
            set
            {
                // The extra notifications are needed because the other three properties are
                // computed from the type. For example, switching to FIELD_STRESS_GRAVITY turns
                // ConstantStress null and makes StressSource return the gravity source.
                if (_stressType != value)
                {
                    var oldValue = _stressType;
                    _stressType = value;
                    RaisePropertyChanged(nameof(StressType), oldValue, value);
                    RaisePropertyChanged(nameof(GravityStress));
                    RaisePropertyChanged(nameof(ConstantStress));
                    RaisePropertyChanged(nameof(StressSource));
                }
            }
        }

        public GravityFieldStress GravityStress
        {
            get {
                GravityFieldStress output = null;
                if (_stressType == FieldStressType.FIELD_STRESS_GRAVITY)
                    output = _gravityStress;
                return output;
            }
        }

        public ConstantFieldStress ConstantStress
        {
            get
            {
                ConstantFieldStress output = null;
                if (_stressType == FieldStressType.FIELD_STRESS_CONSTANT)
                    output = _constantStress;
                return output;
            }
        }

        /// <summary>
        /// Falls back to the constant source for any type other than FIELD_STRESS_GRAVITY, so it
        /// does not return null while _constantStress is set.
        /// </summary>
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject()]
        public FieldStressSource StressSource
        {   get
            {   FieldStressSource output = _constantStress;
                if (_stressType == FieldStressType.FIELD_STRESS_GRAVITY)
                    output = _gravityStress;
                return output;
            }
        }

        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // The current type is passed as the default, so a document without StressType leaves
            // it unchanged.
            _stressType = xElement.Item<FieldStressType>("StressType", _stressType);
            _gravityStress.fromXML(xElement.ObjectElement("GravityStress"), xDoc);
            _constantStress.fromXML(xElement.ObjectElement("ConstantStress"), xDoc);
        }

        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item<FieldStressType>("StressType", this._stressType);
            // Both sources are written even when inactive, so reloading restores the values of the
            // type not in use.
            xElement.Add(_gravityStress.toXML(new XObjectElement("GravityStress", _gravityStress.GetType()), xDoc));
            xElement.Add(_constantStress.toXML(new XObjectElement("ConstantStress", _constantStress.GetType()), xDoc));
            return xElement;
        }

        /// <summary>
        /// Builds one space-separated line ending in a space. It holds the constant stresses in the
        /// order Sigma1, Sigma3, Sigma2, then a literal 0, then the gravity values. Both sources
        /// are written and the selected StressType is not part of the line.
        /// </summary>
        public string getTextForRS2()
        {   string output = _constantStress.Sigma1.ToString() + " " + _constantStress.Sigma3.ToString() + " " + _constantStress.Sigma2.ToString() + " " + 0.ToString() + " " +
            _gravityStress.GroundSurfaceElevation + " " + _gravityStress.UnitWeight.ToString() + " " + _gravityStress.SigmaH1K1.ToString() + " " +
            _gravityStress.SigmaH2K2.ToString() + " " + _gravityStress.SigmaH1LockedIn.ToString() + " " + _gravityStress.SigmaH2LockedIn.ToString() + " " +
            _gravityStress.SigmaH1K1a.ToString() + " " + _gravityStress.SigmaH1K1b.ToString() + " " + _gravityStress.SigmaH1K1c.ToString() + " " +
            _gravityStress.SigmaH2K2a.ToString() + " " + _gravityStress.SigmaH2K2b.ToString() + " " + _gravityStress.SigmaH2K2c.ToString() + " ";
            return output;
        }
    }

    /// <summary>
    /// Shared contract of both concrete sources, which lets StressSource return either one.
    /// </summary>
    public abstract class FieldStressSource : PropertyChangedRaiser, IXMLConvertible
    {
        public abstract void copyFrom(FieldStressSource other);
        public abstract void restoreDefaults(Units units);
        public abstract void ConvertToUnit(Units oldUnit, Units newUnit);
        public abstract void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
        public abstract XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
    }
}
