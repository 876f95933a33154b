/*
 * Enums for the kind of a searchable property and for where its selector lives.
 */
namespace LORRAVIA
{
    public enum SearchablePropertyKind { Default, Selector, Collection };
    public enum SearchableSelectorLocation { InDeclaringClass, InSearchEngine };
}
