using log4net;
using SelraLor.Packets;
using System;
using System.Net.Sockets;
using System.Threading;

namespace SelraLor
{
    /// <summary>
    /// Runs a background thread that keeps trying to open one TCP connection until it succeeds or
    /// Close is called. The address comes either from a fixed IPaddrAndType or, on every attempt,
    /// from a ConnectionHelper.
    /// </summary>
    public class TcpConnectionHelper
    {
		private static ILog _logger = LogManager.GetLogger(typeof(TcpConnectionHelper));
		private Thread _thread;
		private TcpClient _tcpClient;
		private bool _isTcpConnected;
		private ConnectionHelper _connectionHelper;
		private IPaddrAndType _tryIpAddrAndType;
		private int _port;
		private long _isRunning = 1;

		/// <summary>
		/// Connect to a specific IP and port.
		/// </summary>
		/// <param name="ipAndType"></param>
		/// <param name="port"></param>
		public TcpConnectionHelper(IPaddrAndType ipAndType, int port)
		{
			_tryIpAddrAndType = ipAndType;
			_port = port;

			_logger.Debug(string.Format(
				"ctor called. IP={0}, port={1}",
				_tryIpAddrAndType,
				_port));

			// The thread starts before the constructor returns, so IsConnected can turn true at
			// any time after this.
			_StartWorkThread();
		}

		/// <summary>
		/// Connect to a specific connection.
		/// </summary>
		/// <param name="connectionHelper"></param>
		/// <param name="port"></param>
		public TcpConnectionHelper(ConnectionHelper connectionHelper, int port)
		{
			_connectionHelper = connectionHelper;
			_port = port;

			_logger.Debug(string.Format(
				"ctor called. IP={0}, port={1}",
				_connectionHelper.GetIPlistString(),
				_port));

			_StartWorkThread();
		}

		/// <summary>
		/// Needs to be called to stop the tcp connection thread. (only)
		/// </summary>
		public void Close()
		{
			// Close may be called more than once. The running flag makes only the first call join
			// the thread, while the client is closed on every call.
			try
			{
				if (Interlocked.Read(ref _isRunning) > 0)
				{
					_logger.Debug("Stopping try connect thread.");

					// mark the thread to stop running
					Interlocked.Exchange(ref _isRunning, 0);

					// shutdown the thread
					if (_thread != null)
					{
						_WaitForThreadToStopOrAbort(_thread);
					}
				}

				// close the tcp client if still set
				if (_tcpClient != null)
				{
					_tcpClient.Close();
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Close failed. Error: ", ex);
			}
		}

		/// <summary>
		/// True iff we're connected via tcp.
		/// </summary>
		public bool IsConnected { get { return _isTcpConnected; } }

		/// <summary>
		/// Returns the tcp client after connected.
		/// </summary>
		/// <returns></returns>
		public TcpClient TransferTcpClient()
		{
			// Hands the connected client to the caller and clears the field, so a later Close on
			// this helper does not close the transferred socket.
			TcpClient client = _tcpClient;
			_tcpClient = null;

			return client;
		}

		/// <summary>
		/// The IP address and ethernet type being tried.
		/// </summary>
		public IPaddrAndType IpAddrAndType { get { return _tryIpAddrAndType; } }

		#region private methods

		/// <summary>
		/// Starts the work thread.
		/// </summary>
		private void _StartWorkThread()
		{
			_thread = new Thread(_WorkThread);
			_thread.IsBackground = true;
			_thread.Start();
		}

		/// <summary>
		/// Work to do continuously till a connection is achieved or the .Close() method is called.
		/// </summary>
		private void _WorkThread()
		{
			_logger.Debug("_WorkThread thread started.");

			EthernetType connType = EthernetType.Unknown;
			int tries = 0;
			int retriesPerThisConnType = 0; // how many times we've tried with this conn type
			int delay = 10;
			while (Interlocked.Read(ref _isRunning) > 0)
			{
				if (_connectionHelper != null)
				{
					// The address is fetched again on every attempt, so a list update in the
					// ConnectionHelper takes effect on the next try.
					_tryIpAddrAndType = _connectionHelper.GetIPaddress();
				}

				// A change of ethernet type restarts the WiFi back-off count and delay.
				if (connType != _tryIpAddrAndType.Type)
				{
					// this is a new connection type
					connType = _tryIpAddrAndType.Type;
					retriesPerThisConnType = 0;
					delay = 10;
				}

				// Only the first 30 attempts log at debug level. The notice prints once, when
				// tries is exactly 30.
				bool logDebugging = tries < 30;
				if (!logDebugging && tries == 30)
				{
					_logger.Debug("_TryConnect will not be logged again.");
				}

				TcpClient client = _TryConnect(logDebugging);
				tries++;
				retriesPerThisConnType++;
				if (client != null)
				{
					_isTcpConnected = true;
					_tcpClient = client;
					break;
				}
				else if (connType == EthernetType.WiFi)
				{
					// WiFi takes longer to connect. If the connection isn't responsive, increase the delay.
					delay = retriesPerThisConnType >= 20 ? 2700 : (retriesPerThisConnType >= 10 ? 700 : 10);
				}

				Thread.Sleep(delay);
			}

			// ends the work thread
			Interlocked.Exchange(ref _isRunning, 0);

			_logger.Debug("_WorkThread thread ends.");
		}

		/// <summary>
		/// Super thread waiting.
		/// </summary>
		/// <param name="thread"></param>
		private void _WaitForThreadToStopOrAbort(Thread thread)
		{
			// Gives the thread 1 second to leave on its own before Abort is used.
			bool exited = false;

			try
			{
				// allow the thread to exit
				exited = thread.Join(1000);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}

			if (!exited)
			{
				try
				{
					// abort the thread
					thread.Abort();
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
		}

		/// <summary>
		/// Tries to connect.
		/// </summary>
		/// <returns>Returns null if connection failed</returns>
		private TcpClient _TryConnect(bool isDebugLoggingWanted)
		{
			TcpClient client = new TcpClient();
			try
			{
				if (isDebugLoggingWanted)
				{
					_logger.Debug(string.Format("_TryConnect - {0} : {1}.", _tryIpAddrAndType, _port));
				}

				// Each attempt waits at most 300 ms. If the wait times out the socket is closed
				// below and null is returned.
				if (client.ConnectAsync(_tryIpAddrAndType.IP, _port).Wait(300))
				{
					// Reads on this stream time out after 1 second, which the amplifier client
					// relies on to keep its loop from blocking.
					client.GetStream().ReadTimeout = 1000; // 1 second

					_logger.Info(string.Format("Connected - {0} : {1}.", _tryIpAddrAndType, _port));

					return client;
				}
			}
			catch (ArgumentNullException ex)
			{
				_logger.Error("_TryConnect - argument null error: ", ex);
			}
			catch (SocketException ex)
			{
				// Casts the native error code to SocketErrorEx only to give the log a readable
				// name.
				SocketErrorEx message = (SocketErrorEx)ex.ErrorCode;
				_logger.Error(string.Format("_TryConnect - socket error {0} {1}: ", ex.ErrorCode, message), ex);
			}
			catch (ObjectDisposedException ex)
			{
				_logger.Error("_TryConnect - _tcpClient was disposed error: ", ex);
			}
			catch (Exception ex)
			{
				_logger.Error("_TryConnect failed. Error: ", ex);
			}

			if (client != null)
			{
				// this tries to gracefully close when failing to connect
				client.Close();
			}

			return null;
		}

		#endregion private methods
	}
}
