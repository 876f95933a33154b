/*
 * Identity contract: a string UID and a name, plus a description method.
 */
namespace LORRAVIA
{
    public interface IIdentifierModel
    {
        string UID { get; }
        string Name { get; }
        string getDescription();
    }
}
