/*
 * Polls a recorder server on a timer and passes the packets it returns, plus info changes from its
 * own InfoManager, to the processors downstream. ConnectToRecorderServer pings the server on a
 * worker until it answers, then marks the proxy initialized and registers it as a thumbnail
 * display client. StartRefresh separately starts the timer whose ticks pull, deserialize and push
 * packets. A failing fetch sets Initialized back to false, which raises ConnectionFailed once for
 * each drop from true.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.RecorderServer.Logics;
using log4net;
using System.Threading.Tasks;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Processors;
using Timer = System.Timers.Timer;
using System.ComponentModel;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels
{
	/// <summary>
	/// This proxy works as a cloned information layer of the server.
	/// Create the proxy in the same order as the recorder.
	/// Initialize it by calling ConnectToRecorderServer.
	/// When timeout events occurs the recorder proxy inform the subscribers.
	/// </summary>
	public class ThumbnailRecorderProxy : AProcessor, INotifyPropertyChanged
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ThumbnailRecorderProxy));
		
		private Timer _timer;
		private IRecorderServer _recorderServer;
		private readonly int _minRefreshInterval;
		private CancellationTokenSource _pingCancellationToken;
		private bool _initialized;
		/// <summary>
		/// Holds 0 or 1 and is swapped with Interlocked, so a timer tick that starts while another
		/// is still pulling is skipped.
		/// </summary>
		private int _refreshing;

		public event EventHandler ConnectionFailed;
		
		public bool Initialized
		{
			get { return _initialized; }
			private set
			{
				// ConnectionFailed fires only on a change from true to false; a handler exception
				// is logged so the value is still stored and the change still raised.
				if (value == false && _initialized)
					try
					{
						ConnectionFailed?.Invoke(this, EventArgs.Empty);
					}
					catch (Exception ex)
					{
						_logger.Error(ex);
					}

				_initialized = value;
				_SendPropertyChanged("Initialized");
			}
		}

		public TimeSpan Timeout { get; private set; }

		public ThumbnailRecorderProxy(Guid accessCode, EndpointAddress endpoint = null) : this(accessCode, null, endpoint)
		{

		}

		public ThumbnailRecorderProxy(Guid accessCode, IRecorderServer recorder, EndpointAddress endpoint = null)
		{
			InfoManager = new ExtendedInfoManager(ContextTypes.MontageTypeId.ReviewMontage);

			// The config defaults are a 30 ms minimum refresh interval and a 30 s server timeout.
			if (!Int32.TryParse(ConfigurationManager.AppSettings["RecorderProxyReadIntervalMs"], out _minRefreshInterval))
				_minRefreshInterval = 30;

			int timeout;
			if (!Int32.TryParse(ConfigurationManager.AppSettings["RecorderServerProxyTimeout"], out timeout))
				timeout = 30;

			// Without a supplied recorder, a resilient proxy is built from the endpoint, the
			// timeout and the access code.
			_recorderServer = recorder ?? new ThumbnailRecorderServerResilientProxy(endpoint, timeout, accessCode);
			Timeout = TimeSpan.FromSeconds(timeout);
		}

		/// <summary>
		/// Run in thread non blocking
		/// it throws an exception when you create an usecase where you close before the connection is established.
		/// </summary>
		public async Task ConnectToRecorderServer(CancellationTokenSource cancellationToken)
		{
			_pingCancellationToken = cancellationToken;
			await _Initialize();
		}

		private async Task _Initialize()
		{
			await Task.Run(async () =>
			{
				// wait for the recorderserver to connect
				var isReady = false;
				// Pings every 5 s until Ping returns true, checking cancellation before each
				// attempt; a ping that throws is logged and retried. Even after a successful ping,
				// the 5 s delay runs before Initialized is set.
				while (!isReady)
				{
					if (_pingCancellationToken == null || _pingCancellationToken.IsCancellationRequested)
						return;

					try
					{
						isReady = _recorderServer.Ping();
						await Task.Delay(5000).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						_logger.Error(ex);
						await Task.Delay(5000).ConfigureAwait(false);
					}
				}


				Initialized = true;
				_recorderServer.SetRemoteClientType(RemoteClientType.ThumbnailRecordingDisplay);
			}, _pingCancellationToken.Token);
		}

		public void StopRefresh()
		{
			if (_timer == null) return;
			_timer.Stop();
			_timer.Dispose();
			_timer = null;
		}

		public void StartRefresh(int ms = 0)
		{
			// Replaces any running timer. Intervals below the minimum are raised to it, so the
			// default of 0 gives 30 ms with the default setting.
			StopRefresh();

			if (ms < _minRefreshInterval)
				ms = _minRefreshInterval;

			_timer = new Timer(ms);
			_timer.Elapsed += _RefreshTimerElapsed;
			_timer.Start();

			_SendPropertyChanged("RefreshTimerInterval");
		}

		
		#region IProcessor

		protected override ILog _GetLogger()
		{
			return _logger;
		}

		public override void Reset()
		{

		}

		protected override void _InfoChanged(object sender, InfoChangedEventArgs e)
		{
			// Forwards each info change downstream as an InfoPacket.
			_PushToPostProcessors(new InfoPacket(e.Info));
		}
		
		#endregion

		#region Private methods

		private void _RefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on pool threads, so ticks can overlap; this swap
			// lets only one pull run at a time. Timeouts are dropped silently, other errors are
			// logged, and the flag is cleared in finally.
			if (Interlocked.CompareExchange(ref _refreshing, 1, 0) == 0)
				try
				{
					var packets = _Pull();
					foreach (var packet in packets)
					{
						_PushToPostProcessors(packet);
					}
				}
				catch (TimeoutException)
				{

				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
				finally
				{
					Interlocked.Exchange(ref _refreshing, 0);
				}
		}

		/// <summary>
		/// As an iterator, this only calls GetData once the tick's foreach starts enumerating. A
		/// fetch that throws is logged and clears Initialized, and a null or empty reply yields no
		/// packets.
		/// </summary>
		private IEnumerable<IPacket> _Pull()
		{
			if (_recorderServer == null)
				yield break;

			byte[] serverList = null;

			try // If ThumbnailRecorderServer is not responding
			{
				serverList = _recorderServer.GetData();
			}
			catch (Exception ex)
			{
				_logger.Info(ex.Message);
				Initialized = false;
			}

			if (serverList == null || serverList.Length == 0) yield break;

			var packets = PacketSerializer.Deserialize(serverList);
			foreach (var packet in packets)
				yield return packet;
		}
		
		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			throw new NotSupportedException("recorder proxy should not perform any processing");
		}

		#endregion
		
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
  
		protected void _SendPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The timer is stopped first so that no new tick starts against the disposed
				// server.
				StopRefresh();
				((IDisposable)_recorderServer).Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
