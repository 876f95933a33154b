/*
 * Holds the project's user-defined support functions in an observable collection and stores them
 * as a UserDefinedSupports XML element. fromXML builds a new collection from that element's
 * children and swaps it in through the property. toXML appends one child per function.
 */
using System.Collections.ObjectModel;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// The project's functions: the user-defined support functions the bolts can take.
    /// </summary>
    public class GarveNixFunctionLibrary : FunctionLibrary
    {
        /// <summary>
        /// The collection starts empty, so a library that was never loaded still writes an empty
        /// UserDefinedSupports element.
        /// </summary>
        ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport> _userDefinedSupportFunctions = new ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport>();

        public ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport> UserDefinedSupportFunctions
        {
            get { return _userDefinedSupportFunctions; }
            set
            {
                // This is a reference comparison: assigning the same collection again raises no
                // notice, and edits to its items are not reported through this property.
                if (_userDefinedSupportFunctions != value)
                {
                    _userDefinedSupportFunctions = value;
                    RaisePropertyChanged("UserDefinedSupportFunctions");
                }
            }
        }

        public override void fromXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            // A null element leaves the current functions in place.
            if (xFunctionLibrary == null)
                return;

            var functions = new ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport>();
            // Without a UserDefinedSupports child, the empty list still replaces the current
            // functions.
            XObjectElement xSupports = xFunctionLibrary.ObjectElement("UserDefinedSupports");
            if (xSupports != null)
            {
                foreach (XObjectElement xSupport in xSupports.ObjectElements())
                {
                    var support = new LORRAVIA.UserDefSupport.UserDefinedSupport();
                    support.fromXML(xSupport, xDoc);
                    functions.Add(support);
                }
            }
            // Assigning once, after every support is read, raises a single change notice for the
            // whole load.
            UserDefinedSupportFunctions = functions;
        }

        public override XObjectElement toXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            // The element is created even when there are no functions, so the output always
            // contains it.
            XObjectElement xSupports = new XObjectElement("UserDefinedSupports", typeof(ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport>));
            foreach (LORRAVIA.UserDefSupport.UserDefinedSupport support in UserDefinedSupportFunctions)
            {
                xSupports.Add(support.toXML(new XObjectElement("UserDefinedSupport", typeof(LORRAVIA.UserDefSupport.UserDefinedSupport)), xDoc));
            }
            xFunctionLibrary.Add(xSupports);
            return xFunctionLibrary;
        }
    }
}
