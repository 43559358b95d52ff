/*
 * Connection states of an adapter's reading; Unknown is the default value.
 */
namespace WiBNAccess.TxAdapters
{
    public enum TxAdapterReadState
    {
        Unknown,
        Connecting,
        Connected,
        Reconnecting,
        Aborted
    }
}
