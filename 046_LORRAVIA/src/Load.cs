/*
 * Abstract base for a load's magnitude data. Subclasses must supply a deep clone and defaults for
 * given units, and may override copying, XML reading and writing, and unit conversion, which
 * otherwise do nothing.
 */
using devDept.Geometry;

namespace LORRAVIA
{
	public abstract class Load: PropertyChangedRaiser, IXMLConvertible
	{        
        public abstract Load clone(); //Deep Clone
        public abstract void restoreDefaults(Units units);

        public virtual void copyFrom(Load temp)
        {
        }

        public virtual XObjectElement toXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
            return xLoad;
        }

        public virtual void fromXML(XObjectElement xLoad, XDocumentWithMetadata xDoc)
        {
        }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            return;
        }
    }
}
