namespace SelraLor
{
    /// <summary>
    /// Windows Sockets error codes, as SocketException.ErrorCode reports them, by name for the log.
    /// </summary>
    public enum SocketErrorEx
    {
        WSAEINTR = 10004,
        WSAEACCES = 10013,
        WSAEINVAL = 10022,
        WSAEWOULDBLOCK = 10035,
        WSAEADDRINUSE = 10048,
        WSAEADDRNOTAVAIL = 10049,
        WSAENETDOWN = 10050,
        WSAENETUNREACH = 10051,
        WSAECONNABORTED = 10053,
        WSAECONNRESET = 10054,
        WSAENOTCONN = 10057,
        WSAETIMEDOUT = 10060,
        WSAECONNREFUSED = 10061,
        WSAEHOSTDOWN = 10064,
        WSAEHOSTUNREACH = 10065,
    }
}
