using System;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the values (factors) that a property takes at one stage. Each kind writes and reads
    /// itself, its stage included by UID.
    /// </summary>
    public abstract class StageableValues : PropertyChangedRaiser, IStageableValues, IXMLConvertible, ICloneable
    {
        protected Stage _stage;

        /// <summary>
        /// The stage these values belong to.
        /// </summary>
        public Stage Stage
        {
            get { return _stage; }
            set
            {
                if (_stage != value)
                {
                    _stage = value;
                    RaisePropertyChanged("Stage");
                }
            }
        }

        public abstract XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);

        public abstract void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);

        /// <summary>
        /// A member-wise copy; kinds holding lists override it.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
