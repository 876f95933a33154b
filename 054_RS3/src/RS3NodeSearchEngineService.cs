/*
 * Customises the base node search service by narrowing which loaded assemblies it scans and by
 * adding one extra staged type decorator for every type derived from MaterialData. The base
 * service calls the two overrides during its own setup; MaterialTypeDecorator stays null until
 * that decorator list is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GeneralLib;
using LORRAVIA;

namespace RS3
{
	public class RS3NodeSearchEngineService : NodeSearchEngineService
	{
		public TypeDecorator MaterialTypeDecorator { get; protected set; } = null;

		public RS3NodeSearchEngineService() : base() { }

		/// <summary>
		/// Scans every assembly loaded in the current AppDomain except those whose full name
		/// contains "Slide3_Model".
		/// </summary>
		protected override List<Assembly> GenerateInitRelevantAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.FullName.Contains("Slide3_Model")).ToList();
		}

		protected override List<TypeDecorator> GenerateInitTypeDecorators(IEnumerable<Assembly> relevantAssemblies)
		{
			List<TypeDecorator> typeDecorators = base.GenerateInitTypeDecorators(relevantAssemblies);

			//MaterialData
			MaterialTypeDecorator = new TypeDecorator("Material", TypeDecoratorKind.STAGED, typeof(MaterialData).FindAllDerivedTypes(relevantAssemblies, true));
			// The material decorator is appended after the base list, and the same instance is
			// kept in MaterialTypeDecorator for later lookups.
			typeDecorators.Add(MaterialTypeDecorator);

			return typeDecorators;
		}
	}
}
