using System;

namespace LORRAVIA
{
    /// <summary>
    /// Builds the statistics grid of a property; the program's kind (2D or 3D) supplies the
    /// context.
    /// </summary>
    public abstract class LORRAVIAStatsPropertyGenerator
    {
        protected IRFCProperty _property;
        protected Units _units;
        protected Action _regenerationAction;
        protected LORRAVIAPropertySubDialogLauncher _propertyLauncher;
        protected IStagedProject _activeProject;

        protected LORRAVIAStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject)
        {
            _property = newProperty;
            _units = units;
            _regenerationAction = regenerationAction;
            _propertyLauncher = propertyLauncher;
            _activeProject = activeProject;
        }

        /// <summary>
        /// The context of the program's kind (2D or 3D).
        /// </summary>
        protected abstract LORRAVIAPropertyGeneratorContext _generatorContext { get; }
    }
}
