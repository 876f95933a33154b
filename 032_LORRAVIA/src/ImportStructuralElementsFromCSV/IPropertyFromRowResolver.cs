/*
 * Contract that turns a name read from a row cell into a PropertyData.
 */
namespace LORRAVIA.ImportStructuralElementsFromCSV {
	public interface IPropertyFromRowResolver {
		PropertyData GetOrCreateProperty(string nameFromCell);
	}
}
