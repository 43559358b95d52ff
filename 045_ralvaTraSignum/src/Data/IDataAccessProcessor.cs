/*
 * Write-only IDataAccess property: the store can be set but not read back.
 */
namespace ralvaTra.Signum.Data;

public interface IDataAccessProcessor
{
    IDataAccess DataAccess { set; }
}
