/*
 * Runs a worker thread that pulls bytes from a TxAdapter into a WiBNReadBuffer, splits them into
 * WiBNRecord packets, and hands out per-channel samples through OnSetDataPoint and impedance
 * results through OnSetImpedance. StartThread opens the connection from a port string, a serial
 * connection or a Bluetooth connection. It then starts Process, or ProcessSim when an
 * OnGetDataPoint handler is attached to generate the samples. Times are milliseconds relative to
 * the first sample's device timestamp, and gaps in block numbers are filled with placeholder
 * samples. Adapter, buffer and silence failures become WiBNReadEventArgs through AddEvent, and
 * read errors marked stop-recording close the adapter and end the worker through StopRecording and
 * StopThread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using WiBNAccess.TxAdapters;
using TrackIt;
using ralvaTra.Signum.Amplifiers.WiFENVEZA;

namespace WiBNAccess
{

	/// <summary>
	/// channelID comes from ChannelIxToChannelId, and milliSec0 is milliseconds since the first
	/// sample.
	/// </summary>
	public delegate void   WiBNSetDataPointHandler(int channelID, double milliSec0, short val);
	public delegate ushort WiBNGetDataPointHandler(int channelID, double milliSec0);
	public delegate void   WiBNSetImpedanceHandler(uint secs, ushort impedBits);
	public delegate void   WiBNResetAnnotationsHandler();
	public delegate void   WiBNMultipleTransmitters();

	public class WiBNReader
	{
		private const String kWiBNReader_ThreadName = "WiBNReader";
		const       bool     kStopRecording         = true;
		const       bool     kDoNotStopRecording    = false;
		const       bool     kNotifyUser            = true;
		const       bool     kDoNotNotifyUser       = false;


		public event EventHandler<ChangedModeEventArgs> ChangeMode;

		private WiBNReaderMode _currentMode = WiBNReaderMode.Unknown;

		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WiBNReader));

		/// <summary>
		/// ChangeMode fires only when the value actually changes, so a run of packets of the same
		/// type raises it once.
		/// </summary>
		public WiBNReaderMode CurrentMode
		{
			get { return _currentMode; }
			set
			{
				if(_currentMode == value)
					return;
				var newMode = value;
				_currentMode = value;
				if(ChangeMode != null)
				{
					ChangeMode(this, new ChangedModeEventArgs() { NewMode = newMode });
				}
			}
		}

		StringBuilder mSbDump = new StringBuilder();
		WiBNAccess.TxAdapters.TxAdapter mTxAdapter;
		Thread      mThread;
		bool        mContinue;
		WiBNReadBuffer mWiBNReadBuffer;
		String      mErrMsg;
		/// <summary>
		/// Device timestamp of the first data sample; 0 means not yet captured, and SaveRecordData
		/// sets it and passes it on to the read buffer.
		/// </summary>
		double      mMilliSecsBase;
		/// <summary>
		/// Largest relative time written so far; MilliSecsMax clamps negative values to 0.
		/// </summary>
		double      mMilliSecsMax;
		double      mMilliSecsPerDataPoint = 5;//Ext Mode, 200 samp/sec -> 5 ms/sample
		//   Internal Mode is 256 samp/sec -> 3.90625 ms/sample
		uint        mTransmitterIDSelected;
		List<uint>  mTransmitterIDs = new List<uint>();
		/// <summary>
		/// Keeps OnMultipleTransmitters from firing more than once.
		/// </summary>
		bool        mMultipleTransmitterIDSignaled;
		/// <summary>
		/// Last battery reading in volts; AddEvent flags a low battery below 4.00.
		/// </summary>
		double      mVoltsLast;

		DateTime mDtStartOfStudy;
		/// <summary>
		/// Set to five seconds after a disconnect; OpenPort clears it.
		/// </summary>
		DateTime? mDtReconnect;

		public bool IsConnected
		{
			get
			{
				if(mTxAdapter == null)
					return false;
				else
					return mTxAdapter.IsConnected;
			}
		}

		BluetoothTransmitterId mBlueTmId;
		String      mComPortString;
		bool        mUserRequestedStopRecording;

		/// <summary>
		/// Study seconds of the latest accepted record, used to timestamp events.
		/// </summary>
		uint        mSecsLast;

		int[]       mImpedOkCnt = new int[9];
		int[]       mImpedOhms = new int[9];

		bool        mHasImpedance;
		/// <summary>
		/// Study second whose impedance ranges are being summed; a record from a different second
		/// flushes the sums to annotations.
		/// </summary>
		uint        mImpedanceSec;
		int         mRangeMaxMinSumCnt;
		/// <summary>
		/// Per-channel sums of RangeDataValue over the current impedance second, divided by
		/// mRangeMaxMinSumCnt to give the average.
		/// </summary>
		int[]       mRangeMaxMinSum = new int[8];

		/// <summary>
		/// Stays -1 until the first data record; it is then used to detect skipped block numbers.
		/// </summary>
		int         mBlockNumLastRead = -1;
		DateTime    mDtLastAnnotateBatteryLevel = DateTime.MinValue;

		/// <summary>
		/// Set once Reconnecting has been reported, so exactly one Regained message follows when
		/// bytes flow again.
		/// </summary>
		bool        mReconnectingDlgHasBeenDisplayed;

		public static bool TestImpedanceFake = false; //fake impedance data during simulation of FENVEZA reader.

		public event WiBNGetDataPointHandler       OnGetDataPoint;
		public event WiBNSetDataPointHandler       OnSetDataPoint;
		public event WiBNSetImpedanceHandler       OnSetImpedance;
		public event WiBNMultipleTransmitters      OnMultipleTransmitters;
		public event WiBNReadEventHandler          OnEvent;

		public WiBNReader()
		{
			mThread = null;
			mContinue = false;
			mBlockNumLastRead = -1;

			ImpedValsReset();
		}

		//##########################################################
		public void AddEvent(WiBNReadCondition condition, uint secs,
		 string description, bool notifyEventListener,
		 bool notifyUser, bool stopRecording)
		{
			// Builds the event, taking the adapter's connection flag and treating data as flowing
			// whenever an adapter exists. Low battery needs both flags plus mVoltsLast under 4.00:
			// 3.9 V while connected gives IsBatteryLow true. The event always goes to
			// SoltezaLogger, but reaches OnEvent only when notifyEventListener is set.
			WiBNReadEventArgs args = new WiBNReadEventArgs();

			args.DtEvent       = DateTime.Now;
			args.Secs          = secs;
			args.Condition     = condition;
			args.Description   = description;
			args.NotifyUser    = notifyUser;
			args.StopRecording = stopRecording;

			if(mTxAdapter!=null)
			{
				args.IsConnected   = mTxAdapter.IsConnected;
				args.IsDataFlowing = true;
			}
			else
			{
				args.IsConnected   = false;
				args.IsDataFlowing = false;
			}
			args.IsBatteryLow = args.IsConnected && args.IsDataFlowing && mVoltsLast < 4.00;

			if(notifyEventListener && OnEvent != null)
				OnEvent(args);

			SoltezaLogger.AddEventLine(args);
		}

		//----------------------------------------------
		private bool CheckTransmitterID(WiBNRecord rec)
		{
			// Records every new transmitter id, then decides whether to accept the record. With
			// none selected, records pass until a second id appears; from then on
			// OnMultipleTransmitters fires once and every record is rejected. With one selected,
			// only matching records pass.
			bool picImOkToLog = true;

			if(!mTransmitterIDs.Contains(rec.TransmitterID))
			{
				mTransmitterIDs.Add(rec.TransmitterID);
			}
			if(mTransmitterIDSelected == 0)
			{
				if(mTransmitterIDs.Count > 1)
				{
					if(!mMultipleTransmitterIDSignaled)
					{
						mMultipleTransmitterIDSignaled = true;
						OnMultipleTransmitters();
					}
					picImOkToLog = false;
				}
			}
			else
				picImOkToLog = rec.TransmitterID == mTransmitterIDSelected;
			return picImOkToLog;
		}

		//----------------------------------------------
		public DateTime GetDateTimeStartOfStudy()
		{
			return mDtStartOfStudy;
		}

		//----------------------------------------------
		public double MilliSecsMax
		{
			get
			{
				double ms = mMilliSecsMax;
				if(ms < 0)
					ms = 0;
				return ms;
			}
		}

		//----------------------------------------------
		public double MilliSecsPerDataPoint
		{
			get { return mMilliSecsPerDataPoint; }
			set { mMilliSecsPerDataPoint = value; }
		}

		//----------------------------------------------
		private void ImpedValsReset()
		{
			for(int i = 0; i < mImpedOkCnt.Length; i++)
			{
				mImpedOkCnt[i] = 0;
				mImpedOhms[i] = 0;
			}
		}


		//----------------------------------------------
		public void InitComPort()
		{
			// Creates the adapter that OpenBluetooth and OpenSerialConnection open, so it must run
			// before either of them; the port-string path in StartThread builds its own adapter
			// through OpenPort instead.
			mTxAdapter = new TxAdaptComPortV2();

			mTxAdapter.OnConnect    += mTxAdapter_OnConnect;
			mTxAdapter.OnDisconnect += mTxAdapter_OnDisconnect;
			mTxAdapter.OnError      += mTxAdapter_OnError;

			return;
		}

		//----------------------------------------------
		private void ClosePortWCL()
		{
			if(mTxAdapter!=null)
			{
				mTxAdapter.Close();
				mTxAdapter = null;
			}
			// Cleared so the next adapter's state is announced afresh by ProcessEnsureConnected.
			mPortStateLast = "";
		}

		//----------------------------------------------
		private void NotifyNoImpedance(uint secs)
		{
			// Sends a zero impedance word at most once per study second.
			if(mImpedanceSec != secs)
			{
				if(OnSetImpedance != null)
					OnSetImpedance(secs, 0);
				mImpedanceSec = secs;
			}
		}

		//----------------------------------------------
		private bool OpenPort(String comPortString, out String errMsg)
		{
			// Builds a fresh adapter, wires its events, and clears the reconnect time and last
			// state so that ProcessEnsureConnected reports the new adapter's state.
			mTxAdapter = new TxAdaptComPortV2();

			mTxAdapter.OnConnect    += mTxAdapter_OnConnect;
			mTxAdapter.OnDisconnect += mTxAdapter_OnDisconnect;
			mTxAdapter.OnError      += mTxAdapter_OnError;

			mDtReconnect = null;
			mPortStateLast = "";

			return mTxAdapter.Open(comPortString, out errMsg);
		}

		public bool OpenBluetooth(BluetoothConnection connection)
		{
			string errMsg;
			// Uses mTxAdapter as it stands, so InitComPort must already have run.
			return mTxAdapter.Open(connection, out errMsg);
		}

		public bool OpenSerialConnection(WiFENVEZASerialConnection connection)
		{
			string errMsg;
			return mTxAdapter.Open(connection, out errMsg);
		}

		//----------------------------------------------
		void mTxAdapter_OnError(object sender, SoltezaErrorEventArgs args)
		{
			// Adapter errors are logged, sent to listeners and marked stop-recording; the adapter
			// decides whether the user is notified.
			AddEvent(WiBNReadCondition.ExceptionError, args.SecsElapsed, args.Message, true, args.NotifyUser, true);
		}

		//----------------------------------------------
		void mTxAdapter_OnDisconnect(object sender, SoltezaErrorEventArgs args)
		{
			// The condition depends on whether StopRecording was called as user-requested. The
			// event is raised only when OnEvent has a listener, while the reconnect time five
			// seconds ahead is recorded either way.
			DateTime dt = DateTime.Now;

			if(OnEvent != null)
			{
				if(mUserRequestedStopRecording)
					AddEvent(WiBNReadCondition.DisconnectedByOperator, mSecsLast, args.Message, true, args.NotifyUser, true);
				else
					AddEvent(WiBNReadCondition.DisconnectedInternalError, mSecsLast, args.Message, true, args.NotifyUser, true);
			}
			mDtReconnect = DateTime.Now.AddSeconds(5);
		}

		//----------------------------------------------
		void mTxAdapter_OnConnect()
		{
			// Connection events reach listeners but never notify the user or stop recording.
			AddEvent(WiBNReadCondition.Connected, mSecsLast, "Connected", true, false, false);
		}

		//----------------------------------------------
		void Process()
		{
			// A single record instance is reused for every parse. Each pass checks the adapter,
			// reads, drains the complete records, then sleeps 10 ms. Exceptions are swallowed, so
			// the loop ends only when mContinue is cleared, and the final reset of mThread is what
			// StopThread waits for.
			WiBNRecord rec = new WiBNRecord();

			while(mContinue)
			{
				try
				{
					if(ProcessEnsureConnected())
					{
						ProcessReadSerialPort();
						ProcessRecordsInBuffer(rec);
					}
					Thread.Sleep(10);
				}
				catch(System.Exception ex)
				{
					String msg = ex.Message;
				}
			}//while
			mThread = null;
		}

		//----------------------------------------------
		String mPortStateLast = "";

		bool ProcessEnsureConnected()
		{
			//ensure connected

			if(mTxAdapter != null)
			{
				// Each state change is logged and sent to listeners once, as a Connecting event;
				// an unchanged state produces nothing.
				String state = mTxAdapter.GetState();
				if(!mPortStateLast.Equals(state))
				{
					SoltezaLogger.AddLine(String.Format("TxAdapter state: {0}", state));

					var eventArgs = new WiBNReadEventArgs();

					eventArgs.DtEvent         = DateTime.Now;
					eventArgs.Condition       = WiBNReadCondition.Connecting;
					eventArgs.Description     = String.Format("TxAdapter state: {0}", state);
					
					eventArgs.IsConnected     = mTxAdapter.IsConnected;
					eventArgs.IsBatteryLow    = false;
					eventArgs.IsDataFlowing   = false;
					
					eventArgs.Secs            = mSecsLast;
					
					if(OnEvent != null)
						OnEvent(eventArgs);

					mPortStateLast = state;
				}
			}
			else
			{
				SoltezaLogger.AddLine(String.Format("TxAdapter null"));
				// Without an adapter the loop skips reading and logs this on every 10 ms pass.
				return false;
			}
			return true;
		}

		//----------------------------------------------
		bool ProcessReadSerialPort()
		{
			// A new 32 KB buffer on each pass; only numBytesRead of it is appended to the read
			// buffer.
			byte[] buff = new byte[32 * 1024];

			int numBytesRead;
			// A false from Read means the read failed or the session is being stopped, so nothing
			// is appended.
			if(Read(buff, buff.Length, out numBytesRead, out mErrMsg) == true)
			{
				mWiBNReadBuffer.AddToBuffer( buff, numBytesRead );
			}
			else
				return false;

			if(numBytesRead < 0)
				return false;
			else if(numBytesRead == 0)
				SoltezaLogger.AddLine("WiBNReader.Process numBytesRead=0, sleep");

			return true;
		}

		//----------------------------------------------
		void ProcessRecordsInBuffer(WiBNRecord rec)
		{
			//build data point for each sample
			while(mWiBNReadBuffer.GetNextRecord(rec) > 0)
			{
				// GetNextRecord fills rec in place for each complete record. Records from rejected
				// transmitters leave the mode, the battery reading and the seconds untouched.
				if(CheckTransmitterID(rec))
				{
					uint secsThis;

					switch(rec.PacketType)
					{
						case WiBNRecord.PacketTypeData:
							// PacketTypeImpedanceBlue matches neither switch, so it changes no
							// mode and saves nothing, though its volts and seconds are still
							// taken.
							CurrentMode = WiBNReaderMode.FENVEZAData;
							break;
						case WiBNRecord.PacketTypeImpedance:
							CurrentMode = WiBNReaderMode.Impedance;
							break;
					}

					// Whole seconds since the first sample: a base of 10000 ms and a record
					// starting at 73500 ms give (73500-10000)/1000 = 63. While the base is still 0
					// this is the raw device time in seconds.
					secsThis = (uint)((rec.MilliSecs[0] - mMilliSecsBase) / 1000);

					switch(rec.PacketType)
					{
						case WiBNRecord.PacketTypeData:
							SaveRecordData(rec);
							break;
						case WiBNRecord.PacketTypeImpedance:
							if(rec.PacketType == WiBNRecord.PacketTypeImpedance || TestImpedanceFake)
							{
								SaveImpedanceDataNew(rec, secsThis);
							}
							else
							{
								NotifyNoImpedance(secsThis);
							}
							break;
					}
					// VoltsTimes10 is in tenths of a volt: 41 becomes 4.1 V.
					mVoltsLast = ((double)rec.VoltsTimes10) / 10;
					mSecsLast = secsThis;

					if((DateTime.Now - mDtLastAnnotateBatteryLevel).TotalMinutes >= 30)
					{
						mDtLastAnnotateBatteryLevel = DateTime.Now;
					}

				}
			}
		}

		//----------------------------------------------
		void ProcessSim()
		{
			// Generates samples on a virtual clock. Each pass emits every sample time that
			// wall-clock time has already passed, asking OnGetDataPoint for each of the 8 channels
			// and passing the value to OnSetDataPoint.
			DateTime dtEpoch = DateTime.Now;
			DateTime dtNVM = dtEpoch;//NextVirtualMillisec
			short val;
			double milliSec0;
			int chId;
			int secsLast = -1;

			SoltezaLogger.AddLine(String.Format("ProcessSim Start msPerDp={0}", mMilliSecsPerDataPoint));
			// DateTime ticks are 100 ns, so ms times 10000 gives ticks: 5 ms gives 50000, and
			// 3.90625 ms gives 39062 after truncation.
			long ticksPerDataPoint = (long)(mMilliSecsPerDataPoint * 1000 * 10);

			while(mContinue)
			{
				try
				{
					while(DateTime.Now > dtNVM)
					{
						// Converts ticks back to milliseconds since the simulation began.
						milliSec0 = (dtNVM.Ticks - dtEpoch.Ticks) / 10000.0;
						for(int chIx = 0; chIx < 8; chIx++)
						{
							chId = ChannelIxToChannelId(chIx);
							val = (short)OnGetDataPoint(chId, milliSec0);

							OnSetDataPoint(chId, milliSec0, val);
						}
						if(mMilliSecsMax < milliSec0)
							mMilliSecsMax = milliSec0;
						int secs = (int)(milliSec0 / 1000);
						if(secs != secsLast)
						{
							SoltezaLogger.AddLine(String.Format("ProcessSim secs={0}", secs));
							secsLast = secs;
						}

						dtNVM = dtNVM.AddTicks(ticksPerDataPoint);
					}
				}
				catch(System.Exception ex)
				{
					String msg = ex.Message;
				}
				// A 1 ms sleep between passes; the inner loop catches up on any sample times
				// missed in bulk.
				Thread.Sleep(1);
			}//while
			mThread = null;
		}

		//------------------------------------------------------
		private bool Read(byte[] buffer, int numBytesToRead, out int numBytesRead, out String errMsg)
		{
            // Silence is measured from the read buffer's last complete block, and it never counts
            // before a block has arrived (MinValue). More than 5 s of silence together with an
            // empty read ends the session: the error is signalled with stop-recording, which
            // closes the adapter and stops the worker.
            TimeSpan elapsed       = DateTime.Now - mWiBNReadBuffer.DtLastBlockReceived;
            bool     timeForReopen = false;

            numBytesRead = 0;
			errMsg = "";

            if( mWiBNReadBuffer.DtLastBlockReceived != DateTime.MinValue )
            {
                timeForReopen = elapsed.TotalSeconds > 5;
            }

            try
			{
				if(mTxAdapter != null)
				{
					TxAdapterReadState readState;
					numBytesRead = mTxAdapter.Read(buffer, numBytesToRead, out readState);
					// Reconnecting is reported to listeners on every such read without stopping
					// the recording; the first later read that returns bytes sends one Regained
					// message.
					if(readState == TxAdapterReadState.Reconnecting)
					{
						mReconnectingDlgHasBeenDisplayed = true;
						SignalReadError(string.Format("Connection to WiFENVEZA Module '{0}' lost - Reconnecting.", mBlueTmId!=null ? mBlueTmId.DeviceName : "?"), true, false);
					}
					if(numBytesRead > 0 && mReconnectingDlgHasBeenDisplayed)
					{
						mReconnectingDlgHasBeenDisplayed = false;
						SignalReadError(string.Format("Connection to WiFENVEZA Module '{0}' Regained", mBlueTmId != null ? mBlueTmId.DeviceName : "?"), true, false);
					}

				}

                if(numBytesRead == 0  &&  timeForReopen)
                {
	                errMsg           = string.Format("The WiFENVEZA Module has been silent for over {0} seconds. This FENVEZA recording session will be terminated.", 5);
					SignalReadError(errMsg, true, true);
					AddEvent(WiBNReadCondition.DisconnectingTimeout, 0, "No data for 2 seconds", true, true, true);
					SoltezaLogger.AddLine(errMsg);
					return false;
				}
				return true;
			}
			catch(TxAdapterReadTimeoutException ex)
			{
				errMsg = String.Format("Serial Read Error: {0}", ex.Message);
				SignalReadError(errMsg, true, timeForReopen);
				SoltezaLogger.AddLine(errMsg);
				return false;
			}
			catch(System.Exception ex)
			{
				errMsg = String.Format("Serial Read Error: {0}", ex.Message);
				SignalReadError(errMsg, true, true);
				SoltezaLogger.AddLine(errMsg);
				return false;
			}
		}

		//---------------------------------------
		private void SaveImpedanceDataNew(WiBNRecord rec, uint secsThis)
		{
			// Impedance ranges are averaged per study second. When a record from a new second
			// arrives, the previous second's sums are flushed to annotations before summing
			// restarts.
			if(mImpedanceSec != secsThis)
			{
				SaveImpedanceToAnnotations(mImpedanceSec);
				mHasImpedance = false;
			}

			if(rec.HasImpedance || TestImpedanceFake)
			{
				if(!mHasImpedance)
				{
					// The sums and the counter are zeroed on the first record of each second.
					for(int i = 0; i < mRangeMaxMinSum.Length; i++)
						mRangeMaxMinSum[i] = mRangeMaxMinSumCnt = 0;

					mImpedanceSec = secsThis;
					mRangeMaxMinSumCnt = 0;
					mHasImpedance = true;
				}

				if(TestImpedanceFake)
				{
					for(int i = 0; i < mRangeMaxMinSum.Length; i++)
						mRangeMaxMinSum[i] += (i & 1)==0 ? 425 : 475;
				}
				else
				{
					for(int i = 0; i < mRangeMaxMinSum.Length; i++)
						mRangeMaxMinSum[i] += rec.RangeDataValue[i];
				}
				mRangeMaxMinSumCnt++;

			}
		}

		//————————————————————————————————————————
		private void SaveImpedanceToAnnotations(uint secs)
		{
			int	   rangeAvg;
			bool   impedIsOk;
			int    chId;
			Channel ch;

			// Builds one impedance word over all 8 channels; a channel is OK when its average
			// range is at most 450, so sums of 900 over 2 records give 450, which is OK. Without
			// gathered data the listener still gets a word of 0 for that second.
			ushort impedanceBits = 0;

			if(mHasImpedance && mRangeMaxMinSumCnt > 0)
			{
				StringBuilder sbAnnotation = new StringBuilder();
				sbAnnotation.Append("Impedance:");

				for(int i = 0; i < mRangeMaxMinSum.Length; i++)
				{
					// Integer division truncates the average.
					rangeAvg = mRangeMaxMinSum[i] / mRangeMaxMinSumCnt;
					impedIsOk = rangeAvg <= 450;
					chId      = ChannelIxToChannelId(i);
					ch        = Channels.ChannelIdToChannel(chId);

					sbAnnotation.Append(string.Format(" {0}={1}", ch.ToString(), impedIsOk ? "OK" : "High"));

					ImpedanceWord.SetImpedance(chId, impedIsOk, ref impedanceBits);

					// Clamped to the short range before the cast so that large averages do not
					// wrap.
					if(rangeAvg > Int16.MaxValue)
						rangeAvg = Int16.MaxValue;
					else if(rangeAvg < Int16.MinValue)
						rangeAvg = Int16.MinValue;

					// Sent on the electrode's own id: in impedance mode WiFENVEZAAmplifier reads the
					// average from that channel's buffer. The time is in ms, like the data points.
					if(OnSetDataPoint != null)
						OnSetDataPoint((short)chId, secs * 1000.0, (short)rangeAvg);
					// Called after each channel, so the listener sees the word build up and
					// receives the complete word last.
					if(OnSetImpedance != null)
						OnSetImpedance(secs, impedanceBits);
				}
			}
			else if(OnSetImpedance != null)
				OnSetImpedance(secs, impedanceBits);

			// Cleared on both paths so the next second starts a fresh average.
			mHasImpedance = false;
		}

		//----------------------------------------------
		private void SaveRecordData(WiBNRecord rec)
		{
			double milliSecs0 = 0.0;
			try
			{
				// A block number other than last+1 means blocks were skipped, and the gap is
				// filled before this record's samples are emitted.
				if(mBlockNumLastRead != -1)
				{
					if(mBlockNumLastRead + 1 != rec.BlockNum)
						SaveRecordDataFill(rec.BlockNum);
				}
				short dataValue;
				int chId;
				for(int i = 0; i < rec.NumSets; i++)
				{
					// The first sample ever seen fixes the time base, which is shared with the
					// read buffer.
					if(mMilliSecsBase == 0)
					{
						mMilliSecsBase = rec.MilliSecs[i];
						mWiBNReadBuffer.MilliSecsBase = mMilliSecsBase;
					}
					milliSecs0 = rec.MilliSecs[i] - mMilliSecsBase;

					for(int chIx = 0; chIx < 8; chIx++)
					{
						chId = ChannelIxToChannelId(chIx);
						// Each of the NumSets sample sets carries 8 channel values, mapped from
						// index to channel id and cast to short.
						dataValue = (short)rec.DataValues[i, chIx];
						if(OnSetDataPoint != null)
							OnSetDataPoint(chId, milliSecs0, dataValue);
					}
					if(mMilliSecsMax < milliSecs0)
						mMilliSecsMax = milliSecs0;

					mBlockNumLastRead = (int)rec.BlockNum;
				}
			}
			catch(System.Exception ex)
			{
				String msg = ex.Message;
				// Any failure while emitting samples notifies the user and ends the recording.
				SignalReadError(msg, kNotifyUser, kStopRecording);
			}
		}

		//---------------------------------------------------------
		//create new data packets to fix problems like this
		//FENVEZA-V		FENVEZA-SP	DATA PACKET ERRORS								
		//, 17.6	, 7.7	, BlockNum 134 to 143								
		//0	, 4976	seconds		start	zero	-32761	-32768	-32768	-32768	
		//4	, 4977	seconds		start	zero	-15092	-10791	-32768	-32768	
		//8	, 4978	seconds		start	zero	-32761	-32768	-32768	-32768	
		//12, 4979	seconds		start	zero	28087	32767	-32768	-32768	
		//16, 4980	seconds		start	zero	-21441	-69	-32768	-32768	
		//20, 4981	seconds		start	zero	-12083	1051	-32768	-32768	
		//24, 4982	seconds		start	zero	20665	-32768	-32768	-32768	
		//28, 4983	seconds		start	zero	24897	-32768	-32768	-32768		
		private void SaveRecordDataFill(uint blockNumNext)
		{
			double milliSecs0 = 0.0;
			string msg = string.Format("WiBNReader.SaveRecordDataFill blockNum {0} to {1}", mBlockNumLastRead + 1, blockNumNext - 1);
			Console.WriteLine(msg);
			SoltezaLogger.AddLine(msg, true);

			short dataValue;
			int chId;
			// Each missing block stands for 4 sample sets, and every set gets -32768, the smallest
			// short value, on all 8 channels.
			for(int myBlockNum = mBlockNumLastRead + 1; myBlockNum < blockNumNext; myBlockNum++)
			{
				// Time comes from the block number: at 5 ms per point, block 134 starts at 134*5*4
				// = 2680, then each of its 4 sets advances by 5 before mMilliSecsBase is
				// subtracted.
				int microSecs = (int)(myBlockNum * mMilliSecsPerDataPoint * 4);
				for(int i = 0; i < 4; i++)
				{
					milliSecs0 = microSecs - mMilliSecsBase;

					for(int chIx = 0; chIx < 8; chIx++)
					{
						chId = ChannelIxToChannelId(chIx);
						dataValue = -32768;
						OnSetDataPoint(chId, milliSecs0, dataValue);
					}
					if(mMilliSecsMax < milliSecs0)
						mMilliSecsMax = milliSecs0;
					microSecs += (int)mMilliSecsPerDataPoint;
				}
				// Leaves mBlockNumLastRead at blockNumNext-1, so the update in SaveRecordData
				// continues the sequence.
				mBlockNumLastRead = myBlockNum;
			}
		}

		//---------------------------------------
		public void SetSampleRate(int sampleRate)
		{
			// Floating-point division: 256 samples/s gives 3.90625.
			mMilliSecsPerDataPoint = 1000.0/sampleRate;
			// The buffer gets the value truncated to whole milliseconds, so 3.90625 becomes 3,
			// while the reader keeps the fraction.
			if(mWiBNReadBuffer != null)
				mWiBNReadBuffer.MilliSecsPerDataPoint = (uint)mMilliSecsPerDataPoint;
		}

		//----------------------------------------------
		private void SignalReadError(String errMsg, bool notifyUser, bool stopRecording)
		{
			// notifyUser also decides whether listeners get the event. stopRecording closes the
			// adapter and stops the worker, and when this runs on the worker itself StopThread
			// returns without waiting.
			AddEvent(WiBNReadCondition.ExceptionError, mSecsLast, errMsg, notifyUser, notifyUser, stopRecording);
			if(stopRecording)
				StopRecording(false);
		}

		//----------------------------------------------
		public void StartThread(object connection, object obj2 = null)
		{
			// Stops any earlier worker first, then builds a fresh read buffer using the current
			// ms-per-point truncated to whole ms, and resets the study start and the stop flag
			// before opening the connection.
			StopThread();

			mContinue = true;
			mWiBNReadBuffer = new WiBNReadBuffer();
			mWiBNReadBuffer.MilliSecsPerDataPoint = (uint)mMilliSecsPerDataPoint;
			mWiBNReadBuffer.OnReadBufferError += mWiBNReadBuffer_OnReadBufferError;
			mWiBNReadBuffer.OnAbort += mWiBNReadBuffer_OnAbort;

			mDtStartOfStudy = DateTime.Now;

			mBlueTmId = null;

			mUserRequestedStopRecording = false;
			// A string creates a new port adapter, while the serial and Bluetooth paths reuse the
			// adapter from InitComPort. The open results are not used here; the worker picks up
			// the connection state through the adapter.
			if(connection is String)
			{
				mComPortString = connection as String;

				// Goes to listeners without asking to notify the user or stop recording.
				AddEvent(WiBNReadCondition.Connecting, mSecsLast, String.Format("Connecting to WiFENVEZA Module via '{0}'", mComPortString), kNotifyUser, kDoNotStopRecording, kDoNotStopRecording);

				String errMsg;
				OpenPort(mComPortString, out errMsg);
			}
			else if (connection is WiFENVEZASerialConnection)
			{
				OpenSerialConnection(connection as WiFENVEZASerialConnection);
			}
			else if(connection is BluetoothConnection)
			{
				OpenBluetooth(connection as BluetoothConnection);
			}

			mHasImpedance = false;

			if(mThread != null)
			{
				try			{ mThread.Abort(); }
				catch		{}
				mThread = null;
			}


			// An OnGetDataPoint handler switches the worker to the simulator, which takes its
			// samples from that handler instead of the device.
			if(OnGetDataPoint == null)
			{
				mThread = new Thread(new ThreadStart(Process));
			}
			else//Simulate results in EmulateBackground
			{
				mThread = new Thread(new ThreadStart(ProcessSim));
			}
			mThread.Name = kWiBNReader_ThreadName;
			mThread.Start();
		}

		//-------------------------------------------------------
		void mWiBNReadBuffer_OnReadBufferError(object sender, SoltezaErrorEventArgs args)
		{
			// Buffer errors reach listeners only when the error asks for user notification, and
			// they never notify the user or stop recording.
			AddEvent(WiBNReadCondition.ExceptionError, args.SecsElapsed, args.Message, args.NotifyUser, kDoNotNotifyUser, false);
		}

		//------------------------------------------------
		void mWiBNReadBuffer_OnAbort(string reason)
		{
			// A buffer abort is logged, notified and marked stop-recording like a silence timeout.
			AddEvent(WiBNReadCondition.DisconnectingTimeout, mSecsLast, reason, true, true, true);
		}
		//##########################################################
		//Stop Thread
		public void StopRecording(bool userRequested)
		{
			// Set before closing, so the disconnect event that may follow is classed as
			// operator-requested or internal.
			mUserRequestedStopRecording = userRequested;
			if(mTxAdapter != null)
				mTxAdapter.Close();

			StopThread();
		}

		//----------------------------------------------
		public void StopThread()
		{
			// Clears the loop flag and then polls every 100 ms until the worker sets mThread to
			// null on exit; on the worker itself it returns at once, since waiting there would
			// never end.
			mContinue = false;
			
			if(mThread != null)
			{
				if(Thread.CurrentThread.Equals(mThread))
					return;//become a rogue thread and do not wait for main thread to exit

				while(mThread != null)
				{
					_logger.Debug("Waiting for worker thread to close");
					Thread.Sleep(100);
				}
			}
		}

		//----------------------------------------------
		public uint TransmitterIDSelected
		{
			get { return mTransmitterIDSelected; }
			set { mTransmitterIDSelected = value; }
		}

		//----------------------------------------------
		public List<uint> TransmitterIDs
		{
			// Returns the live list that CheckTransmitterID appends to.
			get { return mTransmitterIDs; }
			set { mTransmitterIDs = value; }
		}

		//----------------------------------------------
		public double TransmitterVolts
		{
			get { return mVoltsLast; }
		}

		//----------------------------------------------
		public int ChannelIdToChannelIndex(int channelId)
		{
			// Inverse of ChannelIxToChannelId for indexes 0 to 16; any other id gives -1.
			switch(channelId)
			{
				case Ch.LeftMastoid  : return 0;
				case Ch.F7           : return 1;
				case Ch.LeftEarlobe  : return 2;
				case Ch.F8           : return 3;
				case Ch.Fz           : return 4;
				case Ch.RightEarlobe : return 5;
				case Ch.MiddleLines  : return 6;
				case Ch.RightMastoid : return 7;

				case Ch.Impedance_LeftMastoid  : return 8;
				case Ch.Impedance_F7           : return 9;
				case Ch.Impedance_LeftEarlobe  : return 10;
				case Ch.Impedance_F8           : return 11;
				case Ch.Impedance_Fz           : return 12;
				case Ch.Impedance_RightEarlobe : return 13;
				case Ch.Impedance_RightMastoid : return 14;
				case Ch.Impedance_Middlelines  : return 15;
			
				case Ch.Sao2                   : return 16;
				default : return -1;
			}
		}

		//----------------------------------------------
		public int ChannelIxToChannelId(int channelIx)
		{
			// Indexes 0 to 7 follow the order of the 8 values in each record's sample set.
			switch(channelIx)
			{
				case  0: return Ch.LeftMastoid;  
				case  1: return Ch.F7;           
				case  2: return Ch.LeftEarlobe;  
				case  3: return Ch.F8;           
				case  4: return Ch.Fz;           
				case  5: return Ch.RightEarlobe; 
				case  6: return Ch.MiddleLines;  
				case  7: return Ch.RightMastoid; 
				case  8: return Ch.Impedance_LeftMastoid;  
				case  9: return Ch.Impedance_F7;           
				case 10: return Ch.Impedance_LeftEarlobe;  
				case 11: return Ch.Impedance_F8;           
				case 12: return Ch.Impedance_Fz;           
				case 13: return Ch.Impedance_RightEarlobe; 
				case 14: return Ch.Impedance_RightMastoid; 
				case 15: return Ch.Impedance_Middlelines;   
				case 16: return Ch.Sao2;   
				default: return -1; 
			}
		}

		//----------------------------------------------
		public int ChannelIxToImpedanceChannelId(int channelIx)
		{
			// Uses a different order from ChannelIxToChannelId: here index 6 is
			// Impedance_RightMastoid and 7 is Impedance_Middlelines, and 8 maps to Ch.Battery.
			switch(channelIx)
			{
				case  0: return Ch.Impedance_LeftMastoid;  
				case  1: return Ch.Impedance_F7;           
				case  2: return Ch.Impedance_LeftEarlobe;  
				case  3: return Ch.Impedance_F8;           
				case  4: return Ch.Impedance_Fz;           
				case  5: return Ch.Impedance_RightEarlobe; 
				case  6: return Ch.Impedance_RightMastoid; 
				case  7: return Ch.Impedance_Middlelines;  
				case  8: return Ch.Battery; 
				default: return -1; 
			}
		}

		//---------------------------------
		internal void Close()
		{
			//See also StopRecording
			mTxAdapter.Close();
		}
	}
}//namespace WiBNAccess
