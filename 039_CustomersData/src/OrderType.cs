/*
 * Order kinds; None is 0, the value of any unset OrderType.
 */
namespace Customers.Data
{
    public enum OrderType
    {
        None, ArchiveOverdue
    }
}
