using System;
using System.Windows;
using System.Windows.Input;
using log4net;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Photic stimulator panel: shows the status the recorder's photic device reports and stops it.
	/// Packets from the recorder arrive through Process (it is a post-processor of the recorder proxy).
	/// </summary>
	public class PhoticViewModel : RecorderViewModelBase, IProcessor
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(PhoticViewModel));

		private PhoticStatus _photicStatus;
		private Window _popOut;

		public PhoticViewModel(MainViewModel main, RecorderProxy recorder) : base(main, recorder)
		{
			StopNowCommand = new Command(_CanStopNow, ExecuteStopNowCommand);
			RecorderProxy.AddPostProcessor(this, false);
		}

		/// <summary>
		/// The last status of the photic device; null until the recorder reports one.
		/// </summary>
		public PhoticStatus PhoticStatus
		{
			get => _photicStatus;
			private set
			{
				_photicStatus = value;
				_SendPropertyChanged(nameof(PhoticStatus));
			}
		}

		public Window PopOut
		{
			get => _popOut;
			set
			{
				if (_popOut != value)
				{
					_popOut = value;
					_SendPropertyChanged(nameof(PopOut));
				}
			}
		}

		public Command StopNowCommand { get; }

		private bool _CanStopNow()
		{
			return PhoticStatus != null && PhoticStatus.IsPhoticConnected;
		}

		/// <summary>
		/// Stops flashing and any running photic program at once.
		/// </summary>
		public void ExecuteStopNowCommand()
		{
			try
			{
				RecorderProxy.SetInfo(new PhoticCommandInfo { Action = PhoticCommandAction.StopNow });
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Keys pressed in the popped-out photic window get the operator's shortcuts (events, deblock, stimulus).
		/// </summary>
		public bool HandleKeyDown(Key key, Key systemKey)
		{
			return MainViewModel?.OperatorViewModel?.HandleCommonKeyEventArgs(key, systemKey) == true;
		}

		#region IProcessor

		public IInfoManager InfoManager { set { } }
		public string PreProcessDefault { get; }
		public TimeSpan Delay { get; set; }
		public TimeSpan LeftMargin { get; set; }
		public bool UpdatePacketSize { get; set; }
		public IProcessor PreProcessor { get; set; }

		public bool Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			// Only observes: every packet passes unchanged.
			packetsOut = new[] { packetIn };
			if ((packetIn as InfoPacket)?.Info is PhoticStatus status)
				PhoticStatus = status;
			return true;
		}

		public void Push(IPacket packet)
		{
			Process(packet, out _);
		}

		public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
		{
			throw new NotSupportedException();
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
		{
			throw new NotSupportedException();
		}

		public byte[] GetData(int dataType, out int originalsize)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
