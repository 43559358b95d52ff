/*
 * Single callback, OnDataReady, taking no arguments and returning nothing.
 */
namespace ralvaTra.Signum.Data;

public interface IDataHandler
{
    void OnDataReady();
}
