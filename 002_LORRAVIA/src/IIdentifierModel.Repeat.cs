/*
 * Contract for a model with a UID, a name and a description.
 */
namespace LORRAVIA
{
    public interface IIdentifierModel
    {
        string UID
        {
            get;
        }
        string Name
        {
            get;
        }
        string getDescription();
    }
}
