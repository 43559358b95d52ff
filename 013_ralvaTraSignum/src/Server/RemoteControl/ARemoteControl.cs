/*
 * Base for a remote-control endpoint that exchanges byte-encoded commands with
 * RemoteControllerLogics. Incoming commands go straight to the logics. Outgoing ones wait in a
 * thread-safe queue until the next PushAndPull returns them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.Montages;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.Server.RemoteControl
{
	public abstract class ARemoteControl : IRemoteControlHelper, IDisposable
	{
		protected ConcurrentQueue<byte[]> _commandsToPush;

		protected RemoteControllerLogics _logics;

		protected Guid _accessCode;

		public ARemoteControl(RemoteControllerLogics logics, Guid accessCode)
		{
			_logics = logics;
			_accessCode = accessCode;
			_commandsToPush = new ConcurrentQueue<byte[]>();
		}

		/// <summary>
		/// Queued outgoing commands are concatenated in FIFO order into one array. An empty array
		/// means nothing was waiting.
		/// </summary>
		public virtual byte[] PushAndPull(byte[] commands)
		{
			_logics.ProcessCommands(_accessCode, RemoteClientType.SignumClient, commands);

			var l = new List<byte>();
			byte[] bytes;
			while (_commandsToPush.TryDequeue(out bytes))
			{
				l.AddRange(bytes);
			}
			return l.ToArray();
		}

		internal virtual void PushAsync(byte[] command)
		{
			_commandsToPush.Enqueue(command);
		}

		public virtual bool Ping()
		{
			return true;
		}

		public virtual bool IsClient()
		{
			return false;
		}

		public Guid AccessCode { get { return _accessCode; } }

		#region IDisposable
		/// <summary>
		/// Both fields are set to null, so PushAndPull and PushAsync cannot be used after Dispose.
		/// </summary>
		public virtual void Dispose()
		{
			_commandsToPush = null;
			_logics = null;
		}
		#endregion
	}
}
