using System;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// An App that uses the LORRAVIA.Core libraries.
    /// </summary>
    public abstract class CAD2DApp : RFCApp
    {
        /// <summary>
        /// The template selector used for generating properties.
        /// </summary>
        protected override GeneratingPropertyTemplateSelector _generatingPropertyTemplateSelector
        {
            // A new selector is created on every read of this property; no instance is cached.
            get { return new Generating2DPropertyTemplateSelector(); }
        }

        /// <summary>
        /// What is the template name for a generating property when the coordinates update
        /// </summary>
        protected override string _generatingCoordinateTemplateKey
        {
            // The key comes from the 2D generator context's static member, so it stays in step
            // with the context handed out by GetPropertyGeneratorContext.
            get { return LORRAVIA2DPropertyGeneratorContext.GetCoordinateTemplateNameStatic(); }
        }

        public override LORRAVIAPropertyGenerator GetPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.All, Window parent = null)
        {
            // The parent window is accepted but never passed on to the 2D generator.
            return new LORRAVIA2DPropertyGenerator(newProperty, units, regenerationAction, propertyLauncher, activeProject, filter);
        }

        public override LORRAVIAStatsPropertyGenerator GetStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, Window parent = null)
        {
            // As with GetPropertyGenerator, the parent window is ignored here.
            return new LORRAVIA2DStatsPropertyGenerator(newProperty, units, regenerationAction, propertyLauncher, activeProject);
        }

        /// <summary>
        /// Gets the object that manages data used to populate property forms for a specific UI framework and project type
        /// </summary>
        public override LORRAVIAPropertyGeneratorContext GetPropertyGeneratorContext()
        {
            return new LORRAVIA2DPropertyGeneratorContext();
        }
    }
}
