/*
 * Plain interface, not a WCF contract, that looks up a Person by a name string.
 */
namespace Customers.Data
{
    public interface ICustomerDatabase
    {
        Person GetPerson(string name);
    }
}
