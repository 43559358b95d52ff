/*
 * Wraps an IDeviceCommunication link behind the TxAdapter interface and turns each read attempt
 * into a TxAdapterReadState. Open takes the link object from its caller and opens it, retrying
 * once after a one-second pause; any exception during Open drops the link. Read passes the work to
 * Read_Internal, which classifies the outcome, and then reacts to it. A missing, closed or failing
 * link, or ten seconds without data after data once arrived, triggers ReOpen and reports
 * Reconnecting. mNumBytesRead is shared by Read_Internal and Read, and while Open is in progress
 * Read returns its last value without touching the link.
 */
using System;
using System.IO.Ports;
using System.Threading;

using System.Net.Sockets;
using TrackIt;

namespace WiBNAccess.TxAdapters
{
	public class TxAdaptComPortV2 : TxAdapter
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TxAdaptComPortV2));

		String            mComPortString;
		TrackIt.IDeviceCommunication mSerialPort;
		/// <summary>
		/// Set only for the duration of Open; Read checks it and reports Reconnecting instead of
		/// reading the link.
		/// </summary>
		bool              mAttemptingOpen;
		/// <summary>
		/// Byte count of the latest read, reset to 0 at the start of each Read_Internal call, so
		/// every result other than DataRead leaves 0 here.
		/// </summary>
		int               mNumBytesRead;
		/// <summary>
		/// Null until the first DataRead, which keeps the ten-second silence check in Read from
		/// firing before any data has arrived.
		/// </summary>
		DateTime?         mDtLastDataRead;

		public TxAdaptComPortV2()
		{
		}

		//---------------------------------
		public override bool Close()
		{
			// Returns false when no link is held; the link reference is kept after closing, so
			// GetState still reports Open.
			if(mSerialPort != null)
			{
				_logger.Debug("Closing");
				mSerialPort.Close();
				mIsDataFlowing = mIsOpen = mIsConnected = false;
				return true;
			}
			return false;
		}

		//---------------------------------
		public override string GetState()
		{
			if (mSerialPort == null)
				return "Not Open";
			return "Open";
		}

		//---------------------------------
		public override bool Open(Object obj, out String errMsg)
		{
			try
			{
				// Closing first clears the connection flags of any previous link before the new
				// one replaces it.
				Close();
				mAttemptingOpen = true;
				// The caller's object must implement IDeviceCommunication; a failed cast lands in
				// the catch and leaves the adapter without a link.
				mSerialPort = (TrackIt.IDeviceCommunication)obj;
				SoltezaLogger.AddLineFlush(String.Format("TxAdaptComPortV2.Open Attempt to open {0}", mComPortString));
				mSerialPort.Open();
				mIsConnected = mIsOpen = mSerialPort.IsOpened();
				if(!mIsConnected)
				{
					// Retry the open
					Thread.Sleep(1000);
					mSerialPort.Open();

					mIsConnected = mIsOpen = mSerialPort.IsOpened();
				}
			}
			catch(Exception ex)
			{
				mSerialPort = null;
				mIsConnected = mIsOpen = false;
				// Messages containing "timeout" or "not connected", matched case-insensitively,
				// are kept out of the error log.
				if((!ex.Message.ToLower().Contains("timeout")) && (!ex.Message.ToLower().Contains("not connected")))
					_logger.Error(String.Format("Could not connect to WiFENVEZA Module: {0}  ({1})", ex.Message, mComPortString));
			}
			mAttemptingOpen = false;
			errMsg = "";
			// Success means a link object is held, not that it opened; mIsConnected tells whether
			// it did.
			return mSerialPort != null;
		}

		//---------------------------------------------------
		public override int Read(byte[] buff, int cnt, out TxAdapterReadState readState)
		{
			TimeSpan elapsed;
			String errMsg;
			Read_Result rr;
			bool     readInfoLog = false;

			readState = TxAdapterReadState.Unknown;

			if(mAttemptingOpen)
			{
				readState = TxAdapterReadState.Reconnecting;
				return mNumBytesRead;
			}

			rr = Read_Internal(buff, cnt);

			// Status logging is throttled: it runs on every call until data first arrives, then
			// only once two or more seconds have passed since the last data.
			if(!mDtLastDataRead.HasValue)
				readInfoLog = true;
			else if((DateTime.Now - mDtLastDataRead.Value).TotalSeconds >= 2)
				readInfoLog = true;
			if(readInfoLog)
				SoltezaLogger.AddLine(String.Format("TxAdaptComPortV2.Read rr={0} numBytesRead={1}", rr.ToString(), mNumBytesRead));

			switch(rr)
			{
				case Read_Result.PortNull://- when after connecting mSerialPort is never constructed
					readState = TxAdapterReadState.Reconnecting;	
					ReOpen(out errMsg);
					break;
				case Read_Result.PortNotOpen:
					readState = TxAdapterReadState.Reconnecting;
					ReOpen(out errMsg);
					break;
				case Read_Result.NoDataAvailable:
					readState = TxAdapterReadState.Connected;
					// Silence only counts once data has flowed: last data at t=0 s and a read at
					// t=10 s gives elapsed 10, so the link is reopened and data flow is marked
					// stopped.
					if(mDtLastDataRead.HasValue)
					{
						elapsed    = DateTime.Now - mDtLastDataRead.Value;
						if (elapsed.TotalSeconds >= 10)
						{
							ReOpen(out errMsg);
							readState = TxAdapterReadState.Reconnecting;
							mIsDataFlowing = false;
						}
					}
					break;
				case Read_Result.DataRead:
					readState = TxAdapterReadState.Connected;
					mDtLastDataRead = DateTime.Now;
					mIsDataFlowing = true;
					break;
				case Read_Result.Exception:
					readState = TxAdapterReadState.Reconnecting;
					ReOpen(out errMsg);
					break;
			}

			return mNumBytesRead;
		}

		//---------------------------------------------------
		private Read_Result Read_Internal(byte[] buff, int cnt)
		{
			try
			{
				mNumBytesRead = 0;
				if(mSerialPort == null)
					return Read_Result.PortNull;

				if(!mSerialPort.IsOpened())
					return Read_Result.PortNotOpen;
	
				// Reads up to the full buffer length; cnt plays no part in the limit.
				mNumBytesRead = (int)mSerialPort.Read(buff, (uint)buff.Length);
				return mNumBytesRead > 0 ? Read_Result.DataRead : Read_Result.NoDataAvailable;
			}
			catch(Exception ex)
			{
				String err = ex.Message;
				return Read_Result.Exception;
			}
		}


        private void mSerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            SignalErrorToUser(e.ToString());
        }

		//---------------------------------
		public override bool ReOpen(out String errMsg)
		{
			// Pauses one second, then closes and opens the link, retrying the open once; the
			// result is whether the link reports itself open.
			SoltezaLogger.AddLineFlush(String.Format("TxAdaptComPortV2.ReOpen {0}", mComPortString));
			Thread.Sleep(1000);
			// With no link there is nothing to reopen; Read keeps reporting PortNull.
			if(mSerialPort == null)
			{
				errMsg = "";
				return false;
			}
			mSerialPort.Close();
			mSerialPort.Open();
			if(!mSerialPort.IsOpened())
				mSerialPort.Open();
			errMsg = "";
			return mSerialPort.IsOpened();
		}

	}//class
}//namespace
