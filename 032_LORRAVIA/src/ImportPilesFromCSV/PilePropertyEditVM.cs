using LORRAVIA.ImportStructuralElementsFromCSV;
using System.Collections.Generic;

namespace LORRAVIA.ImportPilesFromCSV
{
    /// <summary>
    /// Property Edit VM for Piles, which contains both the base and the pile-sepcific attributes
    /// </summary>
    public class PilePropertyEditVM : PropertyEditVM
    {
        /// <summary>
        /// Gets the application properties.
        /// </summary>
        /// <value>
        /// The application properties.
        /// </value>
        public PFPApplicationProperties AppProps { get; }

        /// <summary>
        /// Gets this instance as its base property edit view model.
        /// </summary>
        /// <returns>An instance of ImportStructuralElementsFromCSV.PropertyEditVM.</returns>
        public PropertyEditVM BasePropertyEditVM => this;

        /// <summary>
        /// Initializes a new instance of the <see cref="PilePropertyEditVM"/> class.
        /// </summary>
        /// <param name="proj">The stage proj.</param>
        /// <param name="multiStage">if set to <c>true</c> [multi stage].</param>
        /// <param name="propertiesLibrary">The properties library.</param>
        /// <param name="propertyLabel">The property label.</param>
        /// <param name="state">The state.</param>
        public PilePropertyEditVM(IStagedProject proj, bool multiStage, IReadOnlyList<PropertyData> propertiesLibrary, string propertyLabel, LineSegmentNodeEditState state, PFPApplicationProperties appProps)
            : base(proj, multiStage, propertiesLibrary, propertyLabel, state)
        {
            // The settings are copied so edits in the dialog do not change the node's AppProps
            // until the action applies them.
            AppProps = new PFPApplicationProperties(appProps);
        }
    }
}
