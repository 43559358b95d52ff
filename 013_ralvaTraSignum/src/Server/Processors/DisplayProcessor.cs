/*
 * Converts data packets into display packets whose curves continue from where the previous
 * packet's drawing ended. It also buffers the incoming data so a page's raw samples can be fetched
 * later. The montage, all-channel control and display info come from info packets or the info
 * manager, and the display info is asked for again on every data packet. _lastPacketEnd carries
 * each series' last drawn point from one call to the next, and Reset clears it along with the
 * buffer. GetData and GetAmplitudeMapData drain the same queue, so whichever runs first receives
 * the buffered packets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Server.Packets;
using log4net;
using Toolbox.Utils.Compression;

namespace ralvaTra.Signum.Server.Processors
{
	public class DisplayProcessor : MontageProcessorBase
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(DisplayProcessor));

	    #region Data members

	    protected DisplayInfo _displayInfo;
        private AllChannelControl _accInfo;

		/// <summary>
		/// Holds the last drawn point for each series, keyed by series index, so the next packet
		/// continues the curve; it is null after Reset.
		/// </summary>
		protected Dictionary<int, PointF> _lastPacketEnd;

		private readonly CompressionLogics _compressionLogics = new CompressionLogics(10);

		/// <summary>
		/// Only the parameterless constructor creates this queue, so a processor built with the
		/// bool constructor buffers nothing.
		/// </summary>
		private ConcurrentQueue<DataPacket> _currentPageQueue;

        #endregion

        #region Constructors

        public DisplayProcessor() : this(false)
		{
			_currentPageQueue = new ConcurrentQueue<DataPacket>();
		}

		public DisplayProcessor(bool useInfoPackets) : base(useInfoPackets)
		{
			_preProcessDefault = "ralvaTra.Signum.Server.Processors.FilterProcessor";
			_displayInfo = null;

		}

	    #endregion

        #region Methods

		protected override void _OnNewInfo(IInfoBase info)
		{
			if (info.InfoType == InfoTypes.MontageInfo)
			{
				_montage = info as Montage;
			}
			if (info.InfoType == InfoTypes.DisplayInfo)
			{
				_displayInfo = info as DisplayInfo;
			}
			else if (info.InfoType == InfoTypes.AllChannelInfo)
			{
                _accInfo = info as AllChannelControl;
            }
		}
        
		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
		    // The base result is ignored, and packetsOut is set again on every path below.
		    base._Process(packetIn, out packetsOut);
			try
			{
				// Issue packets pass through with success; any other non-data packet passes
				// through with false.
				if (packetIn.PacketType == PacketTypes.IssuePacket)
				{
					packetsOut = new IPacket[] { packetIn };
					return true;
				}

				if (packetIn.PacketType != PacketTypes.DataPacket)
				{
					packetsOut = new IPacket[] { packetIn };
					return false;
				}
				// The montage and the all-channel control are looked up lazily; without both, the
				// input is returned unchanged.
				if (_montage == null)
				{
					_montage = _infoManager.GetInfo(InfoTypes.MontageInfo, DateTime.Now) as Montage;
				}

			    if (_accInfo == null)
			    {
			        _accInfo = _infoManager.GetInfo(InfoTypes.AllChannelInfo, DateTime.Now) as AllChannelControl;
			    }

                if (_montage == null || _accInfo == null)
				{
					packetsOut = new IPacket[] { packetIn };
					return false;
				}

				DataPacket dataIn = packetIn as DataPacket;
				// Queued before the display-info and count checks, so a packet is buffered even
				// when no display packet is built from it.
				if (_currentPageQueue != null)
				{
					_currentPageQueue.Enqueue(dataIn);
				}

                // The newest display info from the manager wins; the cached one is used when the
                // manager has none.
                var displateInfo = _infoManager.GetInfo(InfoTypes.DisplayInfo, DateTime.Now) as DisplayInfo;
                if (displateInfo != null)
                {
                    _displayInfo = displateInfo;
                }
                else if (_displayInfo == null)
				{
					packetsOut = new IPacket[] { packetIn };
					return false;
				}

				// Only packets of one second or longer must carry exactly one series per visible
				// trace.
				if (dataIn.Duration >= TimeSpan.FromSeconds(1) && _montage.VisibleTraces.Count() != dataIn.Count)
				{
					throw new InvalidOperationException("_montage.VisibleTraces.Count != dataIn.Count");
				}

				List<IPacket> packetListOut = new List<IPacket>();

				DisplayPacket dataList = new DisplayPacketUnsafe();

				// When the series count changes, every series restarts at the x of the first
				// previous end point, or 0, with y 0. For example, if four series ended at x=250
				// and five now arrive, all five start at (250,0). An empty packet keeps the old
				// points.
				if (_lastPacketEnd?.Count != dataIn.Count)
				{
					float x = 0;
					if (_lastPacketEnd?.Count > 0)
					{
						x = _lastPacketEnd?.First().Value.X ?? 0;
					}
					var newLastEnd = dataIn.ToDictionary(s => (int)s.Index, s => new PointF(x, 0));
					if (newLastEnd.Count > 0)
					{
						_lastPacketEnd = newLastEnd;
					}
				}
				

                // Each series is drawn starting from its entry in _lastPacketEnd.
                dataList.FromDataPacket(_lastPacketEnd, dataIn, _montage, _displayInfo, _accInfo);
                // The display info used for building is passed here as well.
                var newDictionaryLastEnd = dataList.GetLastPoints(_displayInfo);
				if (_lastPacketEnd != null && _lastPacketEnd.Count > 0)
				{
					// Series missing from the new end points are dropped. A new point with NaN X
					// never overwrites a known end point, but it still seeds a key that has none.
					var removedKeys = _lastPacketEnd.Keys.Except(newDictionaryLastEnd.Keys).ToList();
					foreach (var key in removedKeys)
					{
						_lastPacketEnd.Remove(key);
					}

					foreach (var item in newDictionaryLastEnd)
					{
						if (!float.IsNaN(item.Value.X))
						{
							_lastPacketEnd[item.Key] = item.Value;
						}
						else if (!_lastPacketEnd.ContainsKey(item.Key))
						{
							_lastPacketEnd[item.Key] = item.Value;
						}
					}

				}
				else
				{
					// With no earlier end points, the new ones are adopted as they are.
					_lastPacketEnd = newDictionaryLastEnd;
				}

				packetListOut.Add(dataList);
				packetsOut = packetListOut.ToArray();

			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw;
			}
			return true;
		}

		public override void Reset()
		{
			// The next packet then starts drawing at x 0, and any buffered page data is discarded.
			_lastPacketEnd = null;
			if (_currentPageQueue != null)
			{
				while (_currentPageQueue.TryDequeue(out _)) ;
			}
		}

		/// <summary>
		/// Empties the queue in arrival order, so each buffered packet is handed out once.
		/// </summary>
		private List<DataPacket> _GetCurrentPageData()
		{
			if (_currentPageQueue == null)
			{
				return new List<DataPacket>();
			}
			List<DataPacket> currentPageData = new List<DataPacket>();
			while (_currentPageQueue.TryDequeue(out DataPacket data))
			{
				currentPageData.Add(data);
			}
			return currentPageData;
		}


		public override byte[] GetData(int dataType, out int originalsize)
		{
			originalsize = 0;
			// Only the RawData flag yields data; otherwise the result is null and originalsize
			// stays 0.
			if (((AdditionalDataTypes)dataType).HasFlag(AdditionalDataTypes.RawData))
			{
				List<FloatDataPacket> floats = new List<FloatDataPacket>();

				foreach (var pDta in _GetCurrentPageData())
				{
					var f = FloatDataPacket.FromDataPacket(pDta);
					floats.Add(f);
				}

				IPacket[] packetsOut = floats.ToArray();
				// The packets are serialized without compression, so originalsize is the
				// uncompressed byte length, and they are compressed afterwards.
				byte[] _bytesOut = PacketSerializer.Serialize(packetsOut, PacketCompression.None);
				originalsize = _bytesOut.Length;
				return _compressionLogics.Compress(_bytesOut);
			}
			return null;
		}

		/// <summary>
		/// Drains the same queue as GetData, so calling one leaves nothing for the other.
		/// </summary>
		public List<FloatDataPacket> GetAmplitudeMapData()
		{
			List<FloatDataPacket> floats = new List<FloatDataPacket>();

			foreach (var pDta in _GetCurrentPageData())
			{
				var f = FloatDataPacket.FromDataPacket(pDta);
				floats.Add(f);
			}

			return floats;
		}

		protected override ILog _GetLogger()
		{
			return _logger;
		}
        #endregion
    }
}
