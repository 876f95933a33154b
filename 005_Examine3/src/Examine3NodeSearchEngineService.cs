using GeneralLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Examine3
{
    /// <summary>
    /// An implementation of <see cref="RFC.NodeSearchEngineService"/> specifically for Examine3.
    /// Includes a <see cref="RFC.TypeDecorator"/> for <see cref="MaterialData"/>.
    /// </summary>
    public class Examine3NodeSearchEngineService : LORRAVIA.NodeSearchEngineService
    {
        public LORRAVIA.TypeDecorator MaterialTypeDecorator { get; protected set; }

        public Examine3NodeSearchEngineService() : base()
        {

        }

        /// <summary>
        /// Override which only ignores the Slide3_Model assembly, since it doesn't exist in Examine3.
        /// </summary>
        /// <returns></returns>
        protected override List<Assembly> GenerateInitRelevantAssemblies()
        {
            // Every assembly loaded at this moment is scanned, apart from those whose full name
            // contains Slide3_Model. Assemblies loaded later are not included.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.FullName.Contains("Slide3_Model")).ToList();
        }

        /// <summary>
        /// Additional override to add <see cref="MaterialTypeDecorator"/> to Examine3.
        /// </summary>
        /// <param name="relevantAssemblies"></param>
        /// <returns></returns>
        protected override List<LORRAVIA.TypeDecorator> GenerateInitTypeDecorators(IEnumerable<Assembly> relevantAssemblies)
        {
            // The base decorators are kept. The material decorator is appended after them and also
            // kept in MaterialTypeDecorator for direct access.
            var toReturn = base.GenerateInitTypeDecorators(relevantAssemblies);

            MaterialTypeDecorator = new LORRAVIA.TypeDecorator(
                "Material",
                LORRAVIA.TypeDecoratorKind.STAGED,
                typeof(MaterialData).FindAllDerivedTypes(relevantAssemblies, true)
                );
            toReturn.Add(MaterialTypeDecorator);

            return toReturn;
        }
    }
}
