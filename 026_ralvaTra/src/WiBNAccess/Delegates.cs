using System;

namespace WiBNAccess
{
    public delegate void SoltezaErrorEventHandler( object sender, SoltezaErrorEventArgs args );

    /// <summary>
    /// Raised with the reason when the read buffer gives up on the data flow.
    /// </summary>
    public delegate void WiBNReadBufferAbortDelegate( string reason );
}

namespace WiBNAccess.TxAdapters
{
    /// <summary>
    /// Disconnect and error share one signature so both can carry a SoltezaErrorEventArgs.
    /// </summary>
    public delegate void TxAdapterDisconnectHandler( object sender, SoltezaErrorEventArgs args );
    public delegate void TxAdapterErrorHandler( object sender, SoltezaErrorEventArgs args );
    public delegate void TxAdapterConnectHandler();
}
