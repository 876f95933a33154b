using CADModelSpace3D;
using DFN3DModel;
using System.Linq;
using LORRAVIA;

namespace DFN3D
{
    /// <summary>
    /// View svm for VenezianoDFNModel instances
    /// </summary>
    class VenezianoDFNViewModel : StochasticDFNViewModel
    {
        #region Declarations
        private VenezianoDFNModel _VenezianoDFN;
        #endregion Declarations

        /// <summary>
        /// Explicit public constructor to facilitate the initialization of properties
        /// that depend on values being propagated from the parent View Model.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dfn"></param>
        public VenezianoDFNViewModel(DFNSetViewModel parent, VenezianoDFNModel dfn)
            : base(parent, dfn)
        {
            // Keeps the Veneziano-typed reference so the model can be used without casting the
            // base field.
            _VenezianoDFN = dfn; // attach to the DFN in this svm
        }

        #region Initialization
        protected void InitializePropertyGrid()
        {
        }
        #endregion Initialization

        public override string this[string property]
        {
            get
            {
                // Returns no validation error for any property.
                return "";
            }
        }
    }
}
