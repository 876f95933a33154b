/*
 * Strength model with unbounded shear strength. It adds one flag, AllowSliding, to the base
 * strength, and carries that flag through cloning, resetting to defaults, XML save and load, and
 * the property tree, which shows the flag only for a SlideProject.
 */
using LORRAVIA;


namespace Slide3
{
	public class InfiniteStrength : strength
	{
		bool _allowSliding = false;
		
		public InfiniteStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            // The flag is copied through the property setter, so a true value raises AllowSliding
            // on the new object.
            return new InfiniteStrength(m) { AllowSliding = AllowSliding };
        }

        public override void restoreDefaults(Units units)
		{
			base.restoreDefaults(units);
			_allowSliding = false;
		}

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);

            // Writes the INFINITE_STRENGTH file label under strength_type after the base fields.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.INFINITE_STRENGTH));

			xStrength.Item("AllowSliding", _allowSliding);

            return xStrength;
        }

		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

			// The field is assigned directly, so loading raises no property-changed event; the
			// current value is passed as Item's fallback argument.
			_allowSliding = xStrength.Item("AllowSliding", _allowSliding);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            SlideProject sl = proj as SlideProject;
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // For any other project type the returned tree has no Strength node.
            if (sl != null)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "AllowSliding");
            }
            
            return tree;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
		}
        
		[System.ComponentModel.DisplayName("Allow Sliding")]
		[SearchableProperty()]
		[DisplayProperty("Allow sliding along boundary", "AllowSliding")]
		public bool AllowSliding
		{

		    get { return _allowSliding; }
		    set {
		        // Only a real change raises the event, carrying the old and new values.
		        if (_allowSliding != value) {
		            bool oldV = _allowSliding;
		            _allowSliding = value;
		            RaisePropertyChanged("AllowSliding", oldV, value); 
				} 
			} 
		}

        public override string Formula
        {
            get
            {
                return @"\tau = \infty";
            }
        }
	}
    
}
