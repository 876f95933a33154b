/*
 * Extends the base node search service with three more type groups, for materials, slip surfaces
 * and supports. Each group is built from the types derived from one data class in the scanned
 * assemblies.
 */
namespace Slide3
{
    using LORRAVIA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class SlideSearchEngineService : NodeSearchEngineService
    {
        #region Properties

        public TypeDecorator MaterialTypeDecorator { get; protected set; }
        public TypeDecorator SlipSurfacesTypeDecorator { get; protected set; }
        public TypeDecorator BoltTypeDecorator { get; protected set; }

        #endregion Properties

        #region Constructors

        public SlideSearchEngineService() : base() { }

        #endregion Constructors

        #region Init Factory Methods

        protected override List<Assembly> GenerateInitRelevantAssemblies()
        {
            // Scans the assemblies loaded in the current domain, leaving out any whose full name
            // contains RS3_Model; the match is case-sensitive.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.Contains("RS3_Model")).ToList();
        }

        protected override List<TypeDecorator> GenerateInitTypeDecorators(IEnumerable<Assembly> relevantAssemblies)
        {
            // The three decorators are appended after the base list and also kept in the
            // properties, which stay null until this method has run.
            var ret = base.GenerateInitTypeDecorators(relevantAssemblies);

            MaterialTypeDecorator = new TypeDecorator("Material", TypeDecoratorKind.STAGED, GeneralLib.ReflectionExtension.FindAllDerivedTypes(typeof(MaterialData), relevantAssemblies, true));

            SlipSurfacesTypeDecorator = new TypeDecorator("Slip Surfaces", TypeDecoratorKind.STAGED, GeneralLib.ReflectionExtension.FindAllDerivedTypes(typeof(SlopeLimitData), relevantAssemblies,true));
            BoltTypeDecorator = new TypeDecorator("Support", TypeDecoratorKind.STAGED, GeneralLib.ReflectionExtension.FindAllDerivedTypes(typeof(SlideBoltData), relevantAssemblies, true));
            
            ret.Add(MaterialTypeDecorator);
            ret.Add(SlipSurfacesTypeDecorator);
            ret.Add(BoltTypeDecorator);

            return ret;
        }

        #endregion Init Factory Methods
    }
}
