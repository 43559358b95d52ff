using System;

namespace WiBNAccess.TxAdapters
{
    /// <summary>
    /// Base of the transmitter adapters the WiBNReader reads from: open/read/reopen/close, the open, connected and
    /// data-flowing state, and error reporting to OnError.
    /// </summary>
    public abstract class TxAdapter
    {
        protected bool mIsOpen;
        protected bool mIsConnected;
        protected bool mIsDataFlowing;

        public event TxAdapterConnectHandler OnConnect;
        public event TxAdapterDisconnectHandler OnDisconnect;
        public event TxAdapterErrorHandler OnError;

        public bool IsConnected
        {
            get { return mIsConnected; }
        }

        public abstract bool Open(Object obj, out String errMsg);
        public abstract bool ReOpen(out String errMsg);
        public abstract bool Close();
        public abstract string GetState();
        public abstract int Read(byte[] buff, int cnt, out TxAdapterReadState readState);

        protected void SignalErrorToUser(string message)
        {
            if (OnError != null)
                OnError(this, new SoltezaErrorEventArgs(0, message, true));
        }
    }

    /// <summary>
    /// A read that got no answer from the transmitter in time.
    /// </summary>
    public class TxAdapterReadTimeoutException : Exception
    {
        public TxAdapterReadTimeoutException(string message) : base(message)
        {
        }
    }
}
