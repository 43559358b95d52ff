using System;

namespace WiBNAccess
{
    /// <summary>
    /// Raised with the reader's status as a WiBNReadEventArgs.
    /// </summary>
    public delegate void WiBNReadEventHandler( WiBNReadEventArgs args );

    public delegate void WiBNSetDataPointHandler( int channelId, double ms, short value );

    /// <summary>
    /// Impedance arrives as a raw 16-bit word with a 32-bit seconds value, left for the receiver to
    /// interpret.
    /// </summary>
    public delegate void WiBNSetImpedanceHandler( UInt32 secs, UInt16 impedanceWord );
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
