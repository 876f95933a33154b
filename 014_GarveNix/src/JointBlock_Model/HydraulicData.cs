/*
 * Wraps one phreatic condition so that a material's water can be observed, copied and saved as its
 * own nested XML element.
 */
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The water a material takes: its phreatic condition.
    /// </summary>
    public class HydraulicData : PropertyChangedRaiser
    {
        /// <summary>
        /// Starts as a new condition, so a fresh object never holds null; only copyFrom can set it
        /// to null.
        /// </summary>
        PhreaticCondition _phreatic = new PhreaticCondition();

        public PhreaticCondition Phreatic
        {
            get { return _phreatic; }
            set
            {
                if (_phreatic != value)
                {
                    _phreatic = value;
                    RaisePropertyChanged("Phreatic");
                }
            }
        }

        public void copyFrom(HydraulicData other)
        {
            // Builds a new condition from the other's, so the two objects do not share one
            // instance; a null source gives null here.
            Phreatic = other.Phreatic == null ? null : new PhreaticCondition(other.Phreatic);
        }

        public void fromXML(XObjectElement xHydraulic, XDocumentWithMetadata xDoc)
        {
            XObjectElement xPhreatic = xHydraulic.ObjectElement("Phreatic");
            // With no Phreatic element the current condition stays. A null condition, which toXML
            // writes nothing for, therefore reloads as the default.
            if (xPhreatic != null)
            {
                var phreatic = new PhreaticCondition();
                phreatic.fromXML(xPhreatic, xDoc);
                // The condition is fully read before it is assigned, so listeners see one change
                // and never a half-loaded condition.
                Phreatic = phreatic;
            }
        }

        public XObjectElement toXML(XObjectElement xHydraulic, XDocumentWithMetadata xDoc)
        {
            if (Phreatic != null)
                xHydraulic.Add(Phreatic.toXML(new XObjectElement("Phreatic", typeof(PhreaticCondition)), xDoc));
            return xHydraulic;
        }
    }
}
