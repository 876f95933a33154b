
namespace LORRAVIA
{
    //Helper Interface for Properties that want to construct their property tables without RFC Property Infrastructure Code
    public interface IRFCPropertyBuildTableSpecifically : IRFCProperty
    {
        /// <summary>
        /// Still an IRFCProperty, so buildTree is implemented alongside buildTable.
        /// </summary>
        RFCPropertyTree buildTable(IStagedProject proj);
    }
}
