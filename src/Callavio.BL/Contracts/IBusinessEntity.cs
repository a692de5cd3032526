/*
 * Gives each stored entity the integer Id that the repository finds, sorts, saves and deletes by.
 */
namespace Callavio.BL.Contracts
{
    public interface IBusinessEntity
    {
        int Id { get; set; }
    }
}
