/*
 * Covers properties that name a group, and properties split into tabs, with a header list per
 * project and a property tree built for one header.
 */
namespace LORRAVIA
{
    public interface IGroupableProperty
    {
        string GroupName { get; }
    }
    public interface ITabbedProperty
    {
        System.Collections.Generic.List<string> GetTabHeaders(IStagedProject proj);
        RFCPropertyTree GetTabPropertyTree(string tabHeader, IStagedProject proj);
    }
}
