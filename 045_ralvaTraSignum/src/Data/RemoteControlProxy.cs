/*
 * Proxy for exchanging remote commands through two background threads. Outgoing commands are
 * queued by callers, and every 33 ms the push-pull thread sends them as one batch through the
 * channel and queues the commands returned. The process thread drains that queue and hands each
 * command to the derived class. Dispose stops both loops through the shared running flag.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace ralvaTra.Signum.Data
{
	public abstract class RemoteControlProxy : IDisposable
	{
		#region locals

		protected abstract IRemoteControl _Channel { get; }
		protected abstract void _HandleChannelError(Exception ex);
		protected abstract void _ProcessCommand(RemoteCommand command);

		private ConcurrentQueue<RemoteCommand> _receivedCommands;
		private ConcurrentQueue<RemoteCommand> _commandsToSend;

		private Thread _pushPullThread;
		private Thread _processThread;
		/// <summary>
		/// This plain flag is read by both loops and cleared by Dispose, which ends each loop after
		/// its current tick.
		/// </summary>
		public bool _isRunning;

		private static ILog _logger;

		#endregion locals

		#region ctors

		public RemoteControlProxy(bool startPushPull = true)
		{
			_logger = LogManager.GetLogger(GetType());
			_logger.Info("Create RemoteControlProxy: " + GetHashCode());

			this._commandsToSend = new ConcurrentQueue<RemoteCommand>();
			this._receivedCommands = new ConcurrentQueue<RemoteCommand>();

			this._isRunning = true;
			// The push-pull thread can be created unstarted and started later through
			// StartPushPull.
			this._pushPullThread = new Thread(this._PushAndPull);
			if (startPushPull)
			{
				this._pushPullThread.Start();
			}
			this._processThread = new Thread(this._ProcessCommands);
			this._processThread.Start();
		}

		public void StartPushPull()
		{
			if (_pushPullThread.IsAlive)
			{
				return;
			}
			_pushPullThread.Start();
		}

		#endregion ctors

		#region public functions

		public void PushCommandAsync(RemoteCommand command)
		{
			_commandsToSend.Enqueue(command);
		}

		public void PushCommandsAsync(RemoteCommand[] commands)
		{
			foreach (var command in commands)
			{
				_commandsToSend.Enqueue(command);
			}
		}

		#endregion public functions

		#region locals

		private void _ProcessCommands()
		{
			while (_isRunning)
			{
				Thread.Sleep(33);

				RemoteCommand command;
				{
					// Each tick drains every received command. Null entries are skipped, and a
					// failing command does not stop later ones.
					while (_receivedCommands.TryDequeue(out command))
					{
						if (command != null)
						{
							try
							{
								_ProcessCommand(command);
							}
							catch (Exception ex)
							{
								_logger.Error("Error processing command", ex);
								// The failure is logged and later commands are still processed.
								continue;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The lock is held for the whole channel call, so derived code can take it to avoid using
		/// the channel at the same time.
		/// </summary>
		protected object _channelLock = new object();

		private void _PushAndPull()
		{
			RemoteCommand command = null;
			var toSend = new System.Collections.Generic.List<RemoteCommand>();
			while (_isRunning)
			{
				Thread.Sleep(33);

				// collect commands to send
				toSend.Clear();
				// An empty batch is still sent, so each tick also polls the remote side for
				// commands.
				while (_commandsToSend.TryDequeue(out command))
				{
					toSend.Add(command);
				}

				// lock for sending and receiving
				lock (_channelLock)
				{
					try
					{
						var receivedCommands = this._Channel.PushAndPull(toSend.ToArray());

						{
							foreach (var receivedCommand in receivedCommands)
							{
								this._receivedCommands.Enqueue(receivedCommand);
							}
						}
					}
					catch (Exception ex)
					{
						// On failure the batch already taken from the queue is not queued again,
						// and the derived class decides how to recover.
						_logger.Error(ex);
						this._HandleChannelError(ex);
					}
				}
			}
		}
		#endregion locals

		#region IDisposable implementation

		/// <summary>
		/// kill thread on dispose
		/// </summary>
		public virtual void Dispose()
		{
			_isRunning = false;
			// Unstarted threads are skipped because Join would throw on them. A thread that does
			// not end within 5 s is aborted.
			if (this._pushPullThread != null && this._pushPullThread.ThreadState != System.Threading.ThreadState.Unstarted &&
				!this._pushPullThread.Join(5000))
			{
				try
				{
					this._pushPullThread.Abort();
					this._pushPullThread = null;
				}
				catch (System.Threading.ThreadAbortException)
				{
				}
				catch
				{

				}
			}
			if (this._processThread != null && this._processThread.ThreadState != System.Threading.ThreadState.Unstarted &&
				!this._processThread.Join(5000))
			{
				try
				{
					this._processThread.Abort();
					this._processThread = null;
				}
				catch (System.Threading.ThreadAbortException)
				{
				}
				catch
				{

				}
			}
		}

		#endregion IDisposable implementation
	}
}
