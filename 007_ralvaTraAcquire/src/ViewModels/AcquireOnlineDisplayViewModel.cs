using System;
using System.Windows.Input;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Acquire.ViewModels
{
	/// <summary>
	/// Live display of the recording, fed as a post-processor of the recorder proxy. The cursor is the
	/// end of the newest data; pages are DisplayInfo.Duration long and start at whole multiples of it,
	/// so the cursor sweeps across the page. Infos from the recorder (montage, display info) go to the
	/// display's info manager.
	/// </summary>
	public class AcquireOnlineDisplayViewModel : DisplayViewModelBase, ILiveDisplay, IProcessor
	{
		public AcquireOnlineDisplayViewModel(MainViewModel main, RecorderProxy recorder)
			: base(main.State, main.DataSource, main.PatientState)
		{
			SingleChannelControlViewModel = new SingleChannelControlViewModel(main.State, main.PatientState, true);
			recorder.AddPostProcessor(this, true);
		}

		public override SingleChannelControlViewModel SingleChannelControlViewModel { get; }

		public DateTime CursorTime { get; private set; }

		public DateTime CursorTimeForMarkers => CursorTime;

		public double CursorPixel => ToPixel(CursorTime);

		protected override DateTime _PageStart
		{
			get
			{
				var page = DisplayInfo.Duration;
				if (page <= TimeSpan.Zero)
					return CursorTime;
				return new DateTime(CursorTime.Ticks - CursorTime.Ticks % page.Ticks);
			}
		}

		public override bool OnKeyDown(Key key, Key modifier, bool keyDown = true)
		{
			return false;
		}

		public override void OnMouseWheel(MouseWheelEventArgs e)
		{
		}

		#region IProcessor

		IInfoManager IProcessor.InfoManager { set { } }
		public string PreProcessDefault { get; }
		public TimeSpan Delay { get; set; }
		public TimeSpan LeftMargin { get; set; }
		public bool UpdatePacketSize { get; set; }
		public IProcessor PreProcessor { get; set; }

		public bool Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			packetsOut = new[] { packetIn };
			if (packetIn is DataPacket data)
			{
				var end = data.Timestamp + data.Duration;
				if (end > CursorTime)
				{
					CursorTime = end;
					_SendPropertyChanged(nameof(CursorPixel));
				}
			}
			else if ((packetIn as InfoPacket)?.Info is ISettingsInfo info)
			{
				_SetInfo(info);
			}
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
			CursorTime = default(DateTime);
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
