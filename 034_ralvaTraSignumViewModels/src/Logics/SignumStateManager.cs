/*
 * Feeds packet data to the UI from a dedicated read thread. Callers queue commands under a lock on
 * _commands, and the loop takes them one at a time. Read fetches one block and publishes it
 * through Current and DataReady on the UI dispatcher. AutoPage reads pages ahead into
 * _autoPageQueue, up to 50 entries, which MoveNext takes from. Stop clears that queue and Abort
 * ends the loop. AsyncReadCommand carries a timestamp and duration and steps the timestamp forward
 * through the state manager's Segments. Closing the exam stops the loop and tears everything down
 * on a cleanup thread, while unexpected errors make the loop wait out reconnection and start a new
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Logics
{
	/// <summary>
	/// Two commands are equal when command, timestamp and duration all match; EnqueueCommand uses
	/// this to drop repeats.
	/// </summary>
	internal class AsyncReadCommand : IEquatable<AsyncReadCommand>
	{
		/// <summary>
		/// Leaves _state null, so it suits only commands that never call Advance, such as the Abort
		/// built in Abort().
		/// </summary>
		public AsyncReadCommand()
		{
		}

		public AsyncReadCommand(SignumStateManager state)
		{
			_state = state;

			_commandId = AsyncReadCommands.Abort;
			_timestamp = DateTime.MinValue;
			_duration = TimeSpan.Zero;
		}
		public AsyncReadCommands Command
		{
			get { return _commandId; }
			set { _commandId = value; }
		}

		public DateTime Timestamp
		{
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public TimeSpan Duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public bool Advance()
		{
			// A zero duration cannot step, so multi-page reads stop after one page.
			if (_duration.TotalSeconds == 0)
				return false;

			// The step length is the duration floored to whole seconds, so 2.7 s steps by 2 s.
			// MinValue, MaxValue or an unchanged timestamp count as no valid step and leave
			// _timestamp as it was.
			var newStep = _state.Segments.Step(_timestamp, Tools.FromSeconds(Math.Floor(_duration.TotalSeconds)));
			bool isLegal = newStep != DateTime.MinValue && newStep != DateTime.MaxValue && _timestamp != newStep;
			if (isLegal)
				_timestamp = newStep;

			return isLegal;
		}

		public bool Equals(AsyncReadCommand other)
		{
			return Command == other.Command && Timestamp == other.Timestamp && Duration == other.Duration;
		}

		private AsyncReadCommands _commandId;
		private DateTime _timestamp;
		private TimeSpan _duration;
		private SignumStateManager _state;
	}
	
	public class AsyncReadSupplier
	{
		public event Action DataReady;

		/// <summary>
		/// Held for the whole life of a loop, so a restarted thread waits up to one minute for the
		/// previous loop to exit and gives up after that.
		/// </summary>
		private readonly object _threadLoopLock = new object();
		public AsyncReadSupplier(Dispatcher dispatcher, Guid supplier, SignumStateManager state, ReadServiceProxy reader)
		{
			_UIdispatcher = dispatcher;
			_supplierId = supplier;
			_state = state;
			_readService = reader;

			_usePerformanceOptimization = true;

			_loopRunning = false;

			_commands = new Queue<AsyncReadCommand>();
			_autoPageQueue = new Queue<IPacket[]>();
			_currentPackets = null;

			_maxqueLength = 50;

			// The thread starts before the ExamClosed subscription exists.
			_RestartThreadLoop();
			_state.ExamClosed += _ExamClosed;

		}

		void _RestartThreadLoop()
		{
			_readThread = new Thread(_ThreadLoop);
			// A foreground thread keeps the process alive while the loop runs.
			_readThread.IsBackground = false;
			_readThread.Start();
		}

		~AsyncReadSupplier()
		{
		}

		public double MilliSecondsPerRead
		{
			get
			{
				// _ReadToQueue writes _millisecondsPrRead under this same lock.
				lock (_autoPageQueue)
				{
					return this._millisecondsPrRead;
				}
			}
		}

		public void _ExamClosed()
		{
			try
			{
				_loopRunning = false;
				_state.ExamClosed -= _ExamClosed;
				var CleanupThread = new System.Threading.Thread(() =>
				{
					// Runs on its own thread so the ExamClosed raiser is not blocked; if the loop
					// does not end within 5 s, the thread is aborted.
					if (!_readThread.Join(5000))
					{
						_readThread.Abort();
					}

					_readThread = null;
					_readService = null;
					_currentPackets = null;
					_state = null;
					_UIdispatcher = null;

					lock (_commands)
					{
						_commands.Clear();
					}

					lock (_autoPageQueue)
					{
						_autoPageQueue.Clear();
					}

					_commands = null;
					_autoPageQueue = null;
					this.DataReady = null;
				});
				CleanupThread.Start();
			}
			catch (Exception ex)
			{
				_logger.Error("Error closing AsyncReadSupplier: ", ex);
				throw;
			}
		}

		internal bool EnqueueCommand(AsyncReadCommands commandId, DateTime timestamp, TimeSpan duration)
		{
			var c = new AsyncReadCommand(this._state as ReaderStateManager);
			c.Command = commandId;
			c.Timestamp = timestamp;
			c.Duration = duration;

			// A new AutoPage command discards pages read ahead for the previous one.
			if (commandId == AsyncReadCommands.AutoPage)
			{
				lock (_autoPageQueue)
				{
					_logger.Debug("The AutoPageQueue was cleared!");
					this._autoPageQueue.Clear();
				}
			}

			lock (_commands)
			{

				// An equal command already waiting is not queued again, and the method returns
				// false.
				foreach (var command in _commands)
					if (c.Equals(command))
					{
						_logger.Debug("Command already in buffer!");
						return false;
					}

				this._commands.Enqueue(c);
			}

			return true;
		}

		public IPacket[] Current
		{
			get { return _currentPackets; }
		}

		public void ClearQueue()
		{
			lock (_autoPageQueue)
			{
				this._autoPageQueue.Clear();
			}
		}

		public void Abort()
		{
			var ab = new AsyncReadCommand();
			ab.Command = AsyncReadCommands.Abort;

			lock (_commands)
			{
				// Pending commands are dropped so the loop takes Abort next.
				this._commands.Clear();
				this._commands.Enqueue(ab);
			}
		}

		private void _ThreadLoop()
		{
			// Only one loop runs at a time, which lets a restarted thread wait for the old one.
			if (Monitor.TryEnter(_threadLoopLock, TimeSpan.FromMinutes(1)) == false)
				return;
			var unexpectedException = false;
			try
			{
				int ms = 1;

				// commandId starts as None, so nothing runs until a command is dequeued.
				AsyncReadCommand command = new AsyncReadCommand(_state);
				AsyncReadCommands commandId = AsyncReadCommands.None;
				_loopRunning = true;
				while (_loopRunning)
				{
					lock (_commands)
					{
						// commandId carries over between iterations, so an AutoPage keeps
						// repeating until it cannot advance or a new command arrives, while Read
						// runs once.
						if (_commands.Count > 0)
						{
							command = _commands.Dequeue();
							commandId = command.Command;
						}
					}

					switch (commandId)
					{
						case AsyncReadCommands.Read:
							{
								if (!_loopRunning) return;

								var p = _Read(command);
								if (p != null)
								{
									this._currentPackets = p;

									if (DataReady != null)
									{
										// The loop waits for the UI to run the handlers at idle
										// priority before taking another command.
										var op = _UIdispatcher.InvokeAsync(DataReady, DispatcherPriority.ApplicationIdle);
										op.Wait();
									}
								}

								commandId = AsyncReadCommands.None;
							}
							break;
						case AsyncReadCommands.AutoPage:
							{
								int qLen = 0;
								lock (_autoPageQueue)
								{

									qLen = this._autoPageQueue.Count;
								}

								// When the queue is full, commandId stays AutoPage and the loop
								// polls every millisecond until MoveNext makes room.
								if (qLen < this._maxqueLength)
								{
									// The last batch is still queued before paging stops.
									if (!_ReadToQueue(command))
										commandId = AsyncReadCommands.None;
								}
							}
							break;
						case AsyncReadCommands.Stop:
							commandId = AsyncReadCommands.None;
							this.ClearQueue();
							break;
						case AsyncReadCommands.Abort:
							return;
						case AsyncReadCommands.None:
							break;
					}
					Thread.Sleep(ms);
				}
			}

			catch (ReaderConnectionNotAvailableException ex)
			{
				// Errors raised after shutdown began end the loop quietly.
				if (!_loopRunning)
				{
					unexpectedException = false;
					return;
				}

				_logger.Error("Error# Reader connection is down", ex);
				_state.Error = ex;
				unexpectedException = true;
			}
			catch (ThreadAbortException)
			{
				unexpectedException = false;
				return;
			}
			catch (Exception ex)
			{
				if (!_loopRunning || _state == null)
				{
					unexpectedException = false;
					return;
				}
				unexpectedException = true;
				_logger.Warn("Error# AsyncReadSupplier was killed (need to Restart)! \n", ex);
				_state.Error = ex;
			}
			finally
			{
				_loopRunning = false;
				// Waits in 1-second steps while the state reports reconnecting, then starts a new
				// thread. That thread blocks on TryEnter until this one leaves the lock below.
				if (unexpectedException)
				{
					do
					{
						Thread.Sleep(1000);
					} while (_state.IsReconnecting);

					_RestartThreadLoop();
				}
				Monitor.Exit(_threadLoopLock);
			}
		}

		private IPacket[][] _ReadPages(AsyncReadCommand command, int pages, out bool canAdvance)
		{
			canAdvance = true;
			IPacket[][] data;
			lock (_readService)
			{
				_logger.Debug("Asking for Packet @ " + command.Timestamp.ToString());
				// Duration() takes the absolute value and the ceiling rounds up, so -2.3 s gives
				// 3.
				var duration = Math.Ceiling(command.Duration.Duration().TotalSeconds);

				var ts = new List<DateTime>();
				var tDurations = new List<TimeSpan>();
				// Collects up to `pages` timestamps and advances the shared command each time, so
				// the next AutoPage iteration continues where this one stopped. The first
				// timestamp is always added, even if Advance fails at once.
				for (var i = 0; i < pages; i++)
				{
					ts.Add(command.Timestamp);
					tDurations.Add(Tools.FromSeconds(duration));

					canAdvance = command.Advance();
					if (!canAdvance)
						break;
				}
				if (_usePerformanceOptimization == true)
				{
					data = _readService.ReadPages(ts.ToArray(), tDurations.ToArray(), _supplierId);
				}
				else
				{
					// Without optimization, only the first timestamp is read.
					data = new[] { _readService.Read(ts[0], tDurations[0], _supplierId) };
				}
			}
			return data;
		}

		private IPacket[] _Read(AsyncReadCommand command)
		{
			IPacket[] data;
			List<IPacket> packets;
			lock (_readService)
			{
				_logger.Debug("Asking for Packet @ " + command.Timestamp.ToString());
				var duration = Math.Ceiling(command.Duration.Duration().TotalSeconds);
				data = this._readService.Read(command.Timestamp, TimeSpan.FromSeconds(duration), _supplierId);
			}

			packets = new List<IPacket>();
			foreach (var p in data)
			{
				// Issue packets are left out of the result, and a verification warning is shown at
				// most once per timestamp.
				if (p is IssuePacket)
				{
					IssuePacket ip = p as IssuePacket;
					if (ip.Header.ExtraMessage.Contains("Data verification failed") && command.Timestamp != _lastDataVerificationWarning)
					{
						_logger.Error(ip.Header.ExtraMessage);
						_lastDataVerificationWarning = command.Timestamp;
						_state.DisplayErrorMessage(ip.Header.ExtraMessage, false);
					}
				}
				else
				{
					packets.Add(p);
				}
			}

			return packets.ToArray();
		}

		private bool _ReadToQueue(AsyncReadCommand command)
		{
			var duration = Math.Ceiling(command.Duration.Duration().TotalSeconds);
			int pages = 1;
			if (_usePerformanceOptimization == true)
			{
				// Example: 10 s pages give 150/10 = 15 pages, 40 s gives 3.75, truncated to 3, and
				// 200 s gives 0.75, raised to 1.
				pages = (int)Math.Max(1, 150 / duration); //How many pages to read? Only increase the amount for small pages
			}
			Stopwatch performanceMeasure = System.Diagnostics.Stopwatch.StartNew();
			bool canAdvance = true;
			var data = this._ReadPages(command, pages, out canAdvance);
			var millisecondsElapsed = performanceMeasure.Elapsed.TotalMilliseconds;
			// Time per page is averaged with the previous value, so 30 ms then 50 ms reports 40
			// ms; on the first read both values are the same.
			var msPrRead = millisecondsElapsed / pages;
			if (this._lastMillisecondsPrRead == 0)
				this._lastMillisecondsPrRead = msPrRead;
			lock (_autoPageQueue)
			{
				this._millisecondsPrRead = (msPrRead + this._lastMillisecondsPrRead) / 2;
				this._lastMillisecondsPrRead = msPrRead;
				bool hasSentVerificationWarning = false;
				// Each page becomes one queue entry without issue packets, and the warning is
				// shown at most once per batch.
				foreach (var d in data)
				{
					List<IPacket> noIssueData = new List<IPacket>();
					foreach (var p in d)
					{
						if (p is IssuePacket)
						{
							IssuePacket ip = p as IssuePacket;
							if (ip.Header.ExtraMessage.Contains("Data verification failed") && command.Timestamp != _lastDataVerificationWarning)
							{
								if (hasSentVerificationWarning == false)
								{
									_logger.Error(ip.Header.ExtraMessage);
									hasSentVerificationWarning = true;
									_lastDataVerificationWarning = command.Timestamp;
									_state.DisplayErrorMessage(ip.Header.ExtraMessage, true);
								}
							}
						}
						else
						{
							noIssueData.Add(p);
						}
					}
					_autoPageQueue.Enqueue(noIssueData.ToArray());
				}
			}
			// False means the command could not step past its last page, which ends AutoPage.
			return canAdvance;
		}

		double _millisecondsPrRead;
		readonly bool _usePerformanceOptimization;
		DateTime _lastDataVerificationWarning = DateTime.MinValue;
		double _lastMillisecondsPrRead = 0;
		/// <summary>
		/// Moves to the next set in the autoQueue
		/// </summary>
		/// <returns> If successfull the q length is greater than zero </returns>
		internal int MoveNext()
		{
			IPacket[] data = null;
			int qLen = 0;
			// The count is taken before the dequeue, so 1 means the last queued entry was just
			// taken.
			lock (this._autoPageQueue)
			{
				if (this._autoPageQueue.Count == 0)
					return 0;

				qLen = this._autoPageQueue.Count;
				_logger.Debug("Queue length: " + this._autoPageQueue.Count.ToString());
				data = this._autoPageQueue.Dequeue();
			}

			this._currentPackets = data;
			return qLen;
		}


		private Thread _readThread;
		private Dispatcher _UIdispatcher;
		private Queue<AsyncReadCommand> _commands;

		private Queue<IPacket[]> _autoPageQueue;
		private IPacket[] _currentPackets;

		private Guid _supplierId;
		/// <summary>
		/// Volatile because _ExamClosed and the read thread both read and write it.
		/// </summary>
		private volatile bool _loopRunning;

		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AsyncReadSupplier));

		private SignumStateManager _state;

		private ReadServiceProxy _readService;

		private int _maxqueLength;

	}

}
