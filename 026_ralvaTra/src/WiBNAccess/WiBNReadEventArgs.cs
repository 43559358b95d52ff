/*
 * Carries one reader event: its condition and description, connection, data-flow and battery
 * flags, whether to notify the user or stop recording, and both the elapsed seconds and the
 * wall-clock moment, with formatted views for display and logging.
 */
using System;

namespace WiBNAccess
{
	public delegate void WiBNReadEventHandler(WiBNReadEventArgs args);

	public class WiBNReadEventArgs : EventArgs
	{
		public uint         Secs;
		public bool         IsConnected;
		public bool         IsDataFlowing;
		public bool         IsBatteryLow;
		public bool         NotifyUser;
		public bool         StopRecording;
		public String       Description { get; set; }
		/// <summary>
		/// Stamped at construction; AddEvent in WiBNReader overwrites it with its own timestamp.
		/// </summary>
		public DateTime     DtEvent             = DateTime.Now;
		public WiBNReadCondition Condition;

		/// <summary>
		/// Copies all nine values into the given instance, including DtEvent, so the target ends up
		/// identical to this event.
		/// </summary>
		public void CopyTo(WiBNReadEventArgs args)
		{
			args.Condition     = this.Condition;
			args.Description   = this.Description;
			args.DtEvent       = this.DtEvent;
			args.IsBatteryLow  = this.IsBatteryLow;
			args.IsConnected   = this.IsConnected;
			args.IsDataFlowing = this.IsDataFlowing;
			args.NotifyUser    = this.NotifyUser;
			args.Secs          = this.Secs;
			args.StopRecording = this.StopRecording;
		}

		public String ClockTime
		{
			get 
			{ 
				return DtEvent.ToShortTimeString(); 
			}
		}

		/// <summary>
		/// Secs holds the reader's study seconds, not the wall-clock time; ClockTime gives the
		/// latter.
		/// </summary>
		public String ElapsedTime
		{
			get
			{
				return MilliSecUtils.FormatSecsToSecs(Secs);
			}
		}

		public override String ToString()
		{
			return String.Format("Condition: {0}, Description: {1}, Timestamp: {2}, IsBatteryLow: {3}, IsConnected: {4}, IsDataFlowing: {5}, NotifyUser: {6}, Secs: {7}, StopRecording: {8}",
				this.Condition, this.Description, this.DtEvent, this.IsBatteryLow, this.IsConnected, this.IsDataFlowing, this.NotifyUser, this.Secs, this.StopRecording);
		}
	}
}
