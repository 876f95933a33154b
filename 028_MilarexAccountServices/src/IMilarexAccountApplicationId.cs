/*
 * Describes an application by id, product name and category.
 */
namespace Milarex.AccountServices
{
    public interface IMilarexAccountApplicationId
    {
        string ApplicationId { get; }

        string ProductName { get; }

        string Category { get; }
    }
}
