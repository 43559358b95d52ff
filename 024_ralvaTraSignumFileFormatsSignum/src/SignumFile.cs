using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.PellaNix;
using Toolbox.StructuredFile;
using ralvaTra.Signum.Data.Events;
using ralvaTra.Branding;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.StreamExtensions;

namespace ralvaTra.Signum.FileFormats.Signum
{	
	/// <summary>
	/// An instance is bound to at most one open container at a time: New and Open throw while _file
	/// is set, and Close and RefreshAll clear it so the same instance can be opened again.
	/// </summary>
	public class SignumFile
	{
		#region Private members
		private static ILog _logger = LogManager.GetLogger(typeof (SignumFile));
		/// <summary>
		/// Passed to every StructuredFileStream this class creates, in both New and Open, to tag
		/// the container's file type.
		/// </summary>
		private static Guid _signumFileTypeGuid = new Guid("FF300ABB-505F-4C5A-866C-08867761CDF5");
		/// <summary>
		/// UTF-8 bytes of the closing tag that the serialized data-block list ends with.
		/// _AddDatablock seeks back over it to append one block, then writes it again;
		/// _ReadDataBlocks appends it when the stored bytes do not end with it.
		/// </summary>
		private static readonly byte[] DataBlocksEndTag = Encoding.UTF8.GetBytes("</ArrayOfDataBlock>");

		/// <summary>
		/// Open looks streams up by these exact strings, so renaming one makes that stream
		/// unreachable in files already written with the old name.
		/// </summary>
		private const string _headerStreamName = "Header";
		private const string _staticInfoStreamName = "StaticInfo";
		private const string _dataBlocksStreamName = "DataBlocks";
		private const string _MatrixBlocksStreamName = "MatrixBlocks";
		private const string _timeSeriesStreamName = "TimeSeries16s";
		private const string _segmentsStreamName = "Segments";
		private const string _originalSegmentsStreamName = "OriginalSegments";
		private const string _prunedSegmentsStreamName = "PrunedSegments";
		private const string _montagesStreamName = "Montages";
		private const string _eventsStreamName = "Events";
		private const string _eventTypesStreamName = "EventTypes";
		private const string _labelsStreamName = "Labels";
		private const string _analysisSessionsStreamName = "AnalysisSessions";
        private const string _videoSyncInfoStreamName = "VideoSyncInfo";
        private const string _fenvezaPCSyncStreamName = "FENVEZA_PC_Info";
        private const string _fenvezaAMPSyncStreamName = "FENVEZA_AMP_Info";
		private const string _matrixStreamName = "MatrixPacket";
		private const string _configMontagesStreamName = "ConfigMontages";
		private const string _SoftwareVersionStreamName = "SoftwareVersion";
		private const string _ContinuousImpedanceStreamName = "Impedance";

		/// <summary>
		/// Sizes in bytes passed to AddStream when a stream is created; the two sync streams for
		/// FENVEZA points reuse the video sync size.
		/// </summary>
		private const long _headerPartitionSize = 16384; //is actually empty but keep size anyway.
		private const long _staticInfoPartitionSize = 16384; //only small
		private const long _dataBlocksPartitionSize = 1048576; //1MB		
		private const long _matrixBlocksPartitionSize = 1024*64; //64kb		
		private const long _timeSeriesPartitionSize = 1048576; //1MB ~5.62 hours
		private const long _labelPartitionSize = 1024 * 64; //64kb		
		private const long _segmentsPartitionSize = 16384; //16kb		
		private const long _montagesPartitionSize = 256 * 1024; //256kb
		private const long _eventsPartitionSize = 3 * 1024 * 1024; //~3 MB
		private const long _eventTypesPartitionSize = 5 * 1024 * 1024; //5 MB
		private const long _analysisSessionsPartitionSize = 32768; //32kb
		private const long _videoSyncInfoPartitionSize = 5*1024*1024; //5MB
		private const long _matrixPartitionSize = 1024 * 1024; //1MB
		private const long _configMontagesPartitionSize = 1024 * 1024; //1MB
		private const long _sofwareversionPartitionSize = 2 * 1024; //2 kB 
		private const long _continuousImpedancePartitionSize = 1024 * 16; // 16 kB

		/// <summary>
		/// Set by _DataContractSerialize when a serialization grew _serializeStream past its
		/// capacity; the next call then swaps in a stream of twice the current length and clears
		/// the flag.
		/// </summary>
		private bool _doDoubleBuffer = false;

		/// <summary>
		/// Null until New or Open succeeds, and set back to null by Close and RefreshAll; every
		/// stream below belongs to it.
		/// </summary>
		private StructuredFileStream _file;
		private Stream _headerStream;
		private Stream _staticInfoStream;
		private Stream _dataBlocksStream;
		private Stream _matrixBlocksStream;
		private Stream _timeSeriesStream;
		private Stream _labelsStream;
		private Stream _montagesStream;
		private Stream _segmentsStream;
		/// <summary>
		/// Stays null for files that lack the PrunedSegments stream until WritePrunedSegments
		/// creates it. The sync, matrix-block, config-montage and impedance streams can also be
		/// null after Open for the same reason.
		/// </summary>
		private Stream _prunedSegmentsStream;
		private Stream _eventsStream;
		private Stream _eventTypesStream;
		private Stream _analysisSessionsStream;
		private Stream _videoSyncInfoStream;
		private Stream _fenvezaPCSyncStream;
		private Stream _fenvezaAMPSyncStream;
		private Stream _matrixStream;
		private Stream _configMontagesStream;
		private Stream _continuousImpedanceStream;

		private SignumFileHeader _header;
		private SignumFileStaticInfo _staticInfo;
		private DataBlocks _dataBlocks;
		private MatrixBlocks _matrixBlocks;
		private Segments _segments;
		/// <summary>
		/// When non-null, the Segments property and ReadSegments return this list instead of
		/// _segments, and _ReadSegments skips its merge step.
		/// </summary>
		private Segments _prunedSegments;
		private AsRecordedMontageCollection _montages;
		private EventTypes _eventTypes;
		private ConfigMontageCollection _configMontages;
		private string _filePath;
		/// <summary>
		/// _serializeLock guards _serializeStream, which is reused for every data-contract
		/// serialization and can hold stale bytes past the last write.
		/// </summary>
		private object _serializeLock = new object();
		private MemoryStream _serializeStream = new MemoryStream();
		/// <summary>
		/// Shared scratch buffer for binary records and time-series reads; it only grows, and users
		/// hold _lockBuffer while they fill or read it.
		/// </summary>
		private byte[] _buffer = new byte[0];
		private object _lockBuffer = new object();
		/// <summary>
		/// Reused when a 4-byte integer packet is narrowed to 2-byte samples in
		/// Write(StoragePacket); reallocated whenever the channel length changes.
		/// </summary>
		private short[] _shortBuffer = new short[0];

		#endregion

		internal SignumFile()
		{

		}

	    /// <summary>
	    /// Creates a new container with all regular streams empty and default in-memory objects. An
	    /// existing file is deleted only when overwrite is true; otherwise an ArgumentException is
	    /// thrown.
	    /// </summary>
	    internal void New(string filename, bool overwrite, FileOptions fileOptions = FileOptions.RandomAccess)
		{
			_logger.Debug("New - filename: " + filename + ", overwrite: " + overwrite + ", fileOptions: " + fileOptions);

			if (_file != null)
		    {
                throw new InvalidOperationException("This instance has already been opened or new'd");
		    }

			// The path is normalized before the existence check, so the check and the delete apply
			// to the file that is actually created, which may carry a different extension than the
			// caller passed.
			filename = _GetFilePath(filename);

			if (File.Exists(filename))
			{
				if (overwrite)
				{
					File.Delete(filename);
				}
				else
				{
					throw new ArgumentException(string.Format("The file {0} already exists", filename));
				}
			}
			// The stream set created here matches what Open requires. PrunedSegments and
			// SoftwareVersion are added later, on demand, by WritePrunedSegments and
			// WriteSoftwareVersion.
			_file = new StructuredFileStream(_signumFileTypeGuid, fileOptions);
			_file.New(filename);
		    FilePath = filename;
			_header = new SignumFileHeader();
			_staticInfo = new SignumFileStaticInfo();
			_dataBlocks = new DataBlocks();
			_matrixBlocks = new MatrixBlocks();
			_segments = new Segments();
			_montages = new AsRecordedMontageCollection();
			_configMontages = new ConfigMontageCollection();
			_headerStream = _file.AddStream(_headerStreamName, _headerPartitionSize);
			_staticInfoStream = _file.AddStream(_staticInfoStreamName, _staticInfoPartitionSize);
			_dataBlocksStream = _file.AddStream(_dataBlocksStreamName, _dataBlocksPartitionSize);
			_labelsStream = _file.AddStream(_labelsStreamName, _labelPartitionSize);		
			_segmentsStream = _file.AddStream(_segmentsStreamName, _segmentsPartitionSize);
            _montagesStream = _file.AddStream(_montagesStreamName, _montagesPartitionSize);
            _eventsStream = _file.AddStream(_eventsStreamName, _eventsPartitionSize);
		    _eventTypesStream = _file.AddStream(_eventTypesStreamName, _eventTypesPartitionSize);
            _analysisSessionsStream = _file.AddStream(_analysisSessionsStreamName, _analysisSessionsPartitionSize);
            _videoSyncInfoStream = _file.AddStream(_videoSyncInfoStreamName, _videoSyncInfoPartitionSize);
            _fenvezaPCSyncStream = _file.AddStream(_fenvezaPCSyncStreamName, _videoSyncInfoPartitionSize);
            _fenvezaAMPSyncStream = _file.AddStream(_fenvezaAMPSyncStreamName, _videoSyncInfoPartitionSize);
			_matrixStream = _file.AddStream(_matrixStreamName, _matrixPartitionSize);
			_timeSeriesStream = _file.AddStream(_timeSeriesStreamName, _timeSeriesPartitionSize); 
			_matrixBlocksStream = _file.AddStream(_MatrixBlocksStreamName, _matrixBlocksPartitionSize);
			_configMontagesStream = _file.AddStream(_configMontagesStreamName, _configMontagesPartitionSize);
			_continuousImpedanceStream = _file.AddStream(_ContinuousImpedanceStreamName, _continuousImpedancePartitionSize);
			// Only the header is written now, holding whatever version and frame duration a fresh
			// SignumFileHeader carries; the other streams stay empty until their first write.
			_WriteHeader();

		}
        
        /// <summary>
        /// Attaches to an existing container and loads its state into memory. Streams opened with
        /// GetStream must exist, while the ones checked with HasStream first are optional and leave
        /// their field null when absent.
        /// </summary>
        internal void Open(string filename, bool readOnly, FileOptions fileOptions = FileOptions.RandomAccess)
		{		
			_logger.Debug("Open - filename: " + filename + ", readOnly: " + readOnly + ", fileOptions: " + fileOptions);
            
            if (_file != null)
            {
                throw new InvalidOperationException("This instance has already been opened or new'd");
            }

            _file = new StructuredFileStream(_signumFileTypeGuid, fileOptions);			
			_file.Open(filename, readOnly);
            // The setter normalizes the extension, so FilePath can differ from the name handed to
            // _file.Open; RefreshAll later reopens by FilePath.
            FilePath = filename;
			_headerStream = _file.GetStream(_headerStreamName);
			_staticInfoStream = _file.GetStream(_staticInfoStreamName);
			_dataBlocksStream = _file.GetStream(_dataBlocksStreamName);
			_labelsStream = _file.GetStream(_labelsStreamName);
			_segmentsStream = _file.GetStream(_segmentsStreamName);

			if (_file.HasStream(_prunedSegmentsStreamName))
			{
				_prunedSegmentsStream = _file.GetStream(_prunedSegmentsStreamName);
			}

			_montagesStream = _file.GetStream(_montagesStreamName);
			_eventsStream = _file.GetStream(_eventsStreamName);
			_eventTypesStream = _file.GetStream(_eventTypesStreamName);            
			_videoSyncInfoStream = _file.GetStream(_videoSyncInfoStreamName);

		    if (_file.HasStream(_fenvezaPCSyncStreamName))
		    {
		        _fenvezaPCSyncStream = _file.GetStream(_fenvezaPCSyncStreamName);
		    }

		    if (_file.HasStream(_fenvezaAMPSyncStreamName))
		    {
		        _fenvezaAMPSyncStream = _file.GetStream(_fenvezaAMPSyncStreamName);
		    }

			_matrixStream = _file.GetStream(_matrixStreamName);
			_timeSeriesStream = _file.GetStream(_timeSeriesStreamName); 

			if (_file.HasStream(_MatrixBlocksStreamName))
			{
				_matrixBlocksStream = _file.GetStream(_MatrixBlocksStreamName);
			}

			if (_file.HasStream(_configMontagesStreamName))
			{
				_configMontagesStream = _file.GetStream(_configMontagesStreamName);
			}

			if(_file.HasStream(_ContinuousImpedanceStreamName))
			{
				_continuousImpedanceStream = _file.GetStream(_ContinuousImpedanceStreamName);
			}
			
			// The header must be read first, because static info decryption and the segment format
			// both depend on _header.Version.
			_ReadHeader();
			_ReadStaticInfo();
			_ReadDataBlocks();
			_ReadMatrixBlocks();
			// Reset before reading so _ReadSegments sees no pruned view and applies
			// _FixIssue2822_2868 to the pruned list read just below.
			_prunedSegments = null;
			
			
			if (_prunedSegmentsStream != null && _prunedSegmentsStream.Length > 0)
			{
				_prunedSegments = _ReadSegments(_prunedSegmentsStream);
			}

			if (_prunedSegments != null)
			{
				// Zero-length pruned segments are dropped; ToList takes a snapshot first so
				// removing items does not disturb the enumeration.
				foreach (var item in _prunedSegments.Where(x=>x.Duration == TimeSpan.Zero).ToList())
				{
					_prunedSegments.Remove(item);
				}
			}

			// If a non-empty pruned list was loaded above, _ReadSegments skips its merge step for
			// these main segments and only CorrectSegments is applied.
			_segments = _ReadSegments(_segmentsStream).CorrectSegments(FilePath);

			// When the OriginalSegments stream holds data, the roles swap: the list just read from
			// Segments becomes the pruned view, and the main list is reloaded from
			// OriginalSegments without CorrectSegments.
			if (_file.HasStream(_originalSegmentsStreamName) && _file.GetStream(_originalSegmentsStreamName).Length > 0)
			{
				Stream originalSegmentsStream = _file.GetStream(_originalSegmentsStreamName);

				if (_originalSegmentsStreamName.Length > 0)
				{
					_prunedSegments = _segments;
					_segments = _ReadSegments(originalSegmentsStream);
				}
			}
            
            // Every data block needs a segment, so extra trailing blocks are dropped. For example,
            // 5 blocks and 3 segments leave the first 3 blocks.
            if (_segments.Count < _dataBlocks.Count)
			{
				_logger.Error("Number of segments must be at least the same as the number of datablocks");

				while (_dataBlocks.Count > _segments.Count)
				{
					_dataBlocks.Remove(_dataBlocks.Last());
				}
			}

			// Each segment must start at or after the start of at least one data block. If the
			// first block starts at 10:00:00, a segment starting at 09:59:59 makes Open throw.
			for (int i = 0; i < _segments.Count; ++i)
			{
				if (_dataBlocks.Count(d => d.StartTime <= _segments[i].StartTime) == 0)
				{
					throw new Exception("Segment does not start within datablock");
				}
			}

			// _ReadMontages can leave _montages null when the stored collection is empty or
			// unreadable and no placeholder montage could be built.
			_ReadMontages();

			if (_montages == null)
			{
				_logger.Warn("Montages was null after read, creating new as recorded montage collection. No Montages will be present.");
				_montages = new AsRecordedMontageCollection();
			}

			// _ReadEventTypes swallows only SerializationException; when it hits one, _eventTypes
			// keeps its previous value.
			_ReadEventTypes();
			_ReadConfigMontages();

			_DebugLogSegments();
		}

		/// <summary>
		/// Merges any segment that starts exactly where the one before it ends, provided both map
		/// to data blocks with equal amplifier setups. If the bytes are contiguous across two
		/// blocks, the later block and segment are removed. If both segments use the same block,
		/// only the segment is removed. In both cases the earlier segment is extended to the later
		/// one's end. Any exception is logged and swallowed, and then the queued segment removals
		/// are not applied.
		/// </summary>
		private void _FixIssue2822_2868(ref Segments segments)
		{
			try
			{
				if (segments != null && segments.Count > 0)
				{
					List<Segment> segToDelete = new List<Segment>();
					Segment previous = segments[0];

					for (int i = 1; i < segments.Count; i++)
					{
						bool fixdone = false;
						Segment current = segments[i];

						if (current.StartTime == previous.EndTime && previous.Duration > TimeSpan.Zero)
						{
							// The earlier block is looked up one second before the earlier
							// segment's end, so the lookup lands inside that segment rather than
							// on the boundary where the next block may begin.
							DataBlock previousDataBlock = _dataBlocks.Find(segments, previous.EndTime - TimeSpan.FromSeconds(1));
							DataBlock currentDataBlock = _dataBlocks.Find(segments, segments[i].StartTime);

							if (previousDataBlock.AmplifierSetup != null && previousDataBlock.AmplifierSetup.Equals(currentDataBlock.AmplifierSetup))
							{
								// Expected end of the earlier segment's bytes. For example, block
								// start 0 with DataFrameSize 1000 and 60 s duration gives 60000; a
								// later block starting at byte 60000 counts as contiguous.
								if (previousDataBlock.StartStreamPos + previous.Duration.TotalSeconds * previousDataBlock.DataFrameSize == currentDataBlock.StartStreamPos)
								{
									_logger.Info("NOTE: Removing DataBlock & Segment that starts at the same time as previous end time:" + segments[i].StartTime.ToString());
									_dataBlocks.Remove(currentDataBlock);
									segToDelete.Add(segments[i]);
									previous.SetCorrectedEndTime(current.EndTime);
									fixdone = true;
								}
								else if (previousDataBlock == currentDataBlock)
								{
									_logger.Info("NOTE: Removing Segment that starts at the same time as previous end time:" + segments[i].StartTime.ToString());
									segToDelete.Add(segments[i]);
									previous.SetCorrectedEndTime(current.EndTime);
									fixdone = true;
								}
								else
								{
									_logger.Warn("Segments start time with same tiem as previous end time but Data Blocks do not match" + segments[i].StartTime.ToString());
								}
							}
						}
						// previous advances only when no merge happened, so a third segment that
						// touches the extended end is merged into the same earlier segment.
						if (!fixdone)
						{
							previous = segments[i];
						}
					}

					foreach (var item in segToDelete)
					{
						segments.Remove(item);
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// _file is cleared even when closing throws, so later calls that touch _file fail until
		/// Open is called again. FilePath and the segment list stay available for the log line.
		/// </summary>
		internal void Close()
		{
			try
			{
	            _file.Close();
                _logger.Debug("Close - file: " + FilePath);
                _DebugLogSegments();
			}
			catch (Exception e)
			{
				_logger.Error(e);				
			}
			finally
			{
				_file = null;
			}
		}
        internal string FilePath
        {
            get { return _filePath; }
            private set { _filePath = _GetFilePath(value);}
        }

		/// <summary>
		/// Returns null when no segment exists yet; otherwise the last segment, which is the one
		/// Write extends.
		/// </summary>
		internal Segment CurrentSegment
        {
			get { return _segments.Count == 0 ? null : _segments.Last(); }
        }

		/// <summary>
		/// Starts a new data block at the current end of the time-series stream, along with a
		/// segment beginning at startTime.
		/// </summary>
		internal void StartNewDatablock(DateTime startTime, UInt64 sample_counter, AmplifierSetup amplifierSetup)
		{
			_CheckWrite();
			
			long pos = 0;

			lock (_lockBuffer)
			{
				// The length is read under _lockBuffer because Write appends to the time-series
				// stream under that same lock.
				pos = _timeSeriesStream.Length;
			}

			// This check only logs on failure, so a mismatch never stops the new block from being
			// created.
			_CheckCreationOfNewSegment(startTime, amplifierSetup, pos);

			// The exclusive lock on the data-blocks stream covers the block append, the segment
			// append and the flush, so a reader that takes this lock sees both records or neither.
			using (var a = ((PartStream) _dataBlocksStream).GetStreamLock(FileAccessor.lockType.Exclusive))
			{
				_AddDatablock(startTime, amplifierSetup, pos);
				_AddSegment(startTime, sample_counter);

				_file.Flush(true);
			}
		}

		/// <summary>
		/// When the new block continues the last segment in time with an equal amplifier setup,
		/// compares the expected byte position with the actual one. For example, block start 0,
		/// DataFrameSize 1000 and a 10 s segment give 10000; a stream length of 10000 passes. A
		/// difference larger than the count of seconds in DataFrameDuration raises an exception,
		/// which is caught and logged here.
		/// </summary>
		private void _CheckCreationOfNewSegment(DateTime startTime, AmplifierSetup amplifierSetup, long streamPos)
		{
			try
			{
				if (_dataBlocks.Count > 0 && _segments.Count > 0)
				{
					DataBlock currentDatablock = _dataBlocks.Last();
					Segment currentSegment = _segments.Last();

					if (currentSegment.EndTime == startTime && currentDatablock.AmplifierSetup.Equals(amplifierSetup))
					{
						double stopPos = streamPos;
						double startPos = currentDatablock.StartStreamPos + currentDatablock.DataFrameSize * currentSegment.Duration.TotalSeconds;						

						if (Math.Abs(startPos - stopPos) > this.DataFrameDuration.TotalSeconds)
						{
							throw new Exception(string.Format("Creation of segement failed while bytewise continuity is not valid, " +
							                                  "current stream pos is {0} and expected pos is {1}.",
							                                  Math.Abs(stopPos), Math.Abs(startPos)));
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
				//Ignore as this check is just for logging
			}
		}

        /// <summary>
        /// Opens a new segment inside the current data layout without starting a block. Unlike
        /// StartNewDatablock, it takes no stream lock and does not flush.
        /// </summary>
        internal void StartNewSegment(DateTime startTime, UInt64 sample_counter)
        {
            _CheckWrite();

            // The time must be at or after the start of some existing block; otherwise the caller
            // has to start a data block instead.
            if (_dataBlocks.Count(b => b.StartTime <= startTime) == 0)
            {
                throw new ArgumentException("The specified time is invalid because it does not belong in a datablock. Call the StartNewDatablock method instead.");
            }

            _AddSegment(startTime, sample_counter);
        }

	    /// <summary>
	    /// Records a new data block. The first block writes the whole collection. Later blocks are
	    /// appended by overwriting the closing tag with the new block's serialized form and writing
	    /// the tag back, which avoids rewriting the whole list.
	    /// </summary>
	    private void _AddDatablock(DateTime startTime, AmplifierSetup amplifierSetup, long streamPos)
	    {
            _logger.DebugFormat("Starting new datablock @ position {0}, time {1:HH:mm:ss.fff}", streamPos, startTime);
            DataBlock newDataBlock = new DataBlock(startTime, streamPos, amplifierSetup);            
		    _dataBlocks.Add(newDataBlock);

            if (_dataBlocks.Count == 1)
            {
                _WriteDataBlocks();
            }
            else
            {
                _dataBlocksStream.Seek(-DataBlocksEndTag.Length, SeekOrigin.End);
                lock (_serializeLock)
                {
                    // The stored tail is verified only when the stream is longer than the tag, and
                    // the data is rejected if it is not the expected closing tag. The second seek
                    // rewinds after the read moved the position.
                    if (_dataBlocksStream.Length > DataBlocksEndTag.Length)
                    {
                        byte[] endTag = new byte[DataBlocksEndTag.Length];
                        _dataBlocksStream.Read(endTag, 0, endTag.Length);
                        for (int i = 0; i < DataBlocksEndTag.Length; i++)
                        {
                            if(endTag[i] != DataBlocksEndTag[i]) throw new InvalidDataException("DataBlocksEndTag is missing");
                        }
                        _dataBlocksStream.Seek(-DataBlocksEndTag.Length, SeekOrigin.End);
                    }                    
                    
                    // Only the returned byte count is written, because _serializeStream can hold
                    // leftover bytes from an earlier, larger serialization.
                    long bytes = _DataContractSerialize(ref _serializeStream,  newDataBlock, typeof(DataBlock));

                    _dataBlocksStream.Write(_serializeStream.GetBuffer(), 0, (int)bytes);
                }
                _dataBlocksStream.Write(DataBlocksEndTag, 0, DataBlocksEndTag.Length);
            }                        
	    }

        /// <summary>
        /// A new segment starts with zero duration (start equals end) and is appended as a
        /// fixed-size record. Write then grows it and rewrites that last record in place.
        /// </summary>
        private void _AddSegment(DateTime startTime, UInt64 sample_counter)
        {
            _logger.InfoFormat("Starting new segment @ time {0:HH:mm:ss.fff}", startTime);
            var newSegment = new Segment(startTime, startTime, sample_counter);
            _segments.Add(newSegment);
			_WriteNewStruct(SegmentStruct.CopyFrom(newSegment), _segmentsStream);            
        }

        /// <summary>
        /// Overwrites the final record of the stream. With a 64-byte record and a 640-byte stream,
        /// it writes at position 576. This assumes the stream ends with the record being updated.
        /// </summary>
        private void _WriteLastSegment<T>(T laststruct, Stream stream) where T : struct, IFileStructure
        {
            // The guid is stamped so _GetAllStructures accepts the record; reading stops at the
            // first record whose StructGuid does not match MyID.
            laststruct.StructGuid = laststruct.MyID;

            lock (_lockBuffer)
            {
                long bytes = _BinarySerialize(laststruct, typeof(T));
                long origlength = stream.Length;
                stream.Position = origlength - bytes;
                stream.Write(_buffer, 0, (int)bytes);
            }
        }

        /// <summary>
        /// Appends one record at the end of the stream, whatever the current position is, using the
        /// shared _buffer under _lockBuffer.
        /// </summary>
        private void _WriteNewStruct<T>(T newstruct, Stream stream) where T : struct, IFileStructure
        {
            newstruct.StructGuid = newstruct.MyID;

            lock (_lockBuffer)
            {
                long bytes = _BinarySerialize(newstruct, typeof(T));
                stream.Position = stream.Length;
                stream.Write(_buffer, 0, (int)bytes);
            }
        }

		/// <summary>
		/// Write a single packet with one continuous impedance result.
		/// On write the packet will be appended to existing packets.
		/// </summary>
		internal void Write(ContinuousImpedancePacket packet)
		{
			_WriteContinuousImpedance(new [] {packet}, false);
		}

        /// <summary>
        /// Converts a multi-channel packet into interleaved bytes and appends them through
        /// Write(byte[], int). Within each interval, every channel's samples are stored one channel
        /// after another. For example, channels at 256 Hz and 512 Hz with 1 s intervals and 2-byte
        /// samples give 768 samples and a 1536-byte frame: channel 0 fills bytes 0 to 511 and
        /// channel 1 fills 512 to 1535.
        /// </summary>
        internal void Write(StoragePacket packet)
        {
            // A packet shorter than one frame is padded with zeros up to DataFrameDuration, so a
            // partial frame still lands as a full one.
            if (packet.Duration < DataFrameDuration)
            {
                _logger.Debug(string.Format("Appending frame of duration {0} which is shorter than the data frame duration {1}", packet.Duration, DataFrameDuration));
                packet.FillDataFrameWithZeros(DataFrameDuration);
            }

            if (packet.Duration > TimeSpan.FromSeconds(1))
            {
                // Packets longer than a second must last a whole number of seconds; 2.5 s is
                // rejected.
                if (packet.Duration.TotalSeconds > (int)packet.Duration.TotalSeconds)
                {
                    throw new ArgumentException(string.Format("A frame that is longer than whole integer times {0} can't be appended", DataFrameDuration), "packet");
                }
            }


            _CheckWrite();

            // Only packets with a whole number of seconds are written; others pass the checks
            // above but append nothing.
            int nrsec = (int)packet.Duration.TotalSeconds;

            if (packet.Duration.TotalSeconds == nrsec)
            {
                // Sum of all channel sampling rates, which is the number of samples per second
                // across the packet.
                int samples = packet.Sum(x => (int)x.SamplingRate);
                int sampleSize = SampleSize;
                int frameSize = samples * (int)DataFrameDuration.TotalSeconds * sampleSize;

                var currentDataBlock = _dataBlocks.Last();

                // The frame size must match the one the current data block was created with, so a
                // packet with different channels or rates needs a new data block first.
                if (frameSize != currentDataBlock.FrameSize)
                {
                    throw new Exception("Size of DataPacket does not match Frame Size");
                }

                int offset = 0;
                int interval = (int)DataFrameDuration.TotalSeconds;
                int iterations = nrsec / interval;
                try
                {
                    byte[] bytes = new byte[frameSize * iterations];
                    for (int j = 0; j < iterations; j++)
                    {
                        for (int i = 0; i < packet.Count; i++)
                        {
                            Array arr = packet[i].GetSamples(TimeSpan.FromSeconds(j * interval), TimeSpan.FromSeconds(interval));
                            // Integer samples are narrowed to shorts when the file stores 2-byte
                            // samples; any other sample type must already have the stored size.
                            if (packet.GetStorageSampleType() == typeof(int) && sampleSize == 2)
                            {
                                if (_shortBuffer.Length != arr.Length)
                                {
                                    _shortBuffer = new short[arr.Length];
                                }
                                else
                                {
                                    System.Array.Clear(_shortBuffer, 0, _shortBuffer.Length);
                                }
                                ShortExtensions.Convert(_shortBuffer, (int[])arr);
                                arr = _shortBuffer;
                            }
                            else if (Marshal.SizeOf(packet.GetStorageSampleType()) != sampleSize)
                            {
                                throw new Exception("Invalid Storage Sample Size");
                            }

                            // offset counts samples rather than bytes, so it is scaled by
                            // sampleSize here and advanced by interval times the channel's rate
                            // below.
                            System.Buffer.BlockCopy(arr, 0, bytes, offset * sampleSize, arr.Length * sampleSize);
                            offset += interval * (int)packet[i].SamplingRate;                            
                        }
                    }
                    this.Write(bytes, iterations);

                    if (packet.CatchupSupport)
                    {
                        // Last sample counter written, based on channel 0's rate. For example,
                        // first counter 1000 with 2 intervals of 1 s at 256 Hz gives 1000 + 512 -
                        // 1 = 1511, and the timestamp moves ahead by 2 s.
                        ulong latestSampleCounter = packet.SampleCounterFirst + (ulong)(iterations * interval * packet[0].SamplingRate) -1;
						DateTime timestamp = packet.Timestamp + TimeSpan.FromSeconds(iterations * interval);
						WriteLatestSampleCounterToFile(packet, latestSampleCounter, timestamp);
                    }
                }
                catch (Exception e)
                {

                    _logger.Error(string.Format(
                        "Error in Write(), nr frames: {0}, frame size : {1}",
                        iterations, frameSize), e);
                    throw;
                }
            }
            // The invariant that every data block has a segment is checked after each write.
            if (_segments.Count < _dataBlocks.Count)
            {
                throw new Exception("Number of segments must be at least equal to the number of datablocks");
            }
        }

		/// <summary>
		/// Stores the latest sample counter and the timestamp ticks as two text lines in a file
		/// next to the recording. It makes two attempts, sleeping 10 ms after a failure, and a
		/// final failure is only logged.
		/// </summary>
		public void WriteLatestSampleCounterToFile(StoragePacket packet, ulong latestSampleCounter, DateTime timestamp)
		{
			const int maxTries = 2;
			string file = Path.GetDirectoryName(this.FilePath);
			string fileName = "LatestSampleCounter.txt";
			string path = Path.Combine(file, fileName);
			for (int tries = 0; tries < maxTries; tries++)
			{
				try
				{
					using (FileStream stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
					using (StreamWriter sw = new StreamWriter(stream))
					{
						sw.WriteLine(latestSampleCounter.ToString());
						sw.WriteLine(timestamp.Ticks.ToString());
					}
				}
				catch (Exception e)
				{
					string message = "Unable to write Latest sample counter file: " + path;
					_logger.Error(message, e);

					Thread.Sleep(10);
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Appends raw frame bytes to the time-series stream, extends the last segment by nrframes
		/// frames and rewrites its record in place. For example, 3 frames of 1 s add 3 s to the
		/// segment's duration. The caller must supply whole frames in the current block's layout.
		/// </summary>
		internal void Write(byte[] frames, int nrframes)
        {
            _CheckWrite();
            
			DataBlock currentDatablock = _dataBlocks.Last();
            int size = frames.Length;

            lock (_lockBuffer)
            {
                _timeSeriesStream.Position = _timeSeriesStream.Length;            
                _timeSeriesStream.Write(frames, 0, size);
            }

            // The segment grows only after the bytes are written, so a reader never sees a segment
            // duration that reaches past the data.
            Segment currentSegment = _segments.Last();            
            currentSegment.Increment(TimeSpan.FromSeconds(nrframes * this.DataFrameDuration.TotalSeconds));
			_WriteLastSegment(SegmentStruct.CopyFrom(currentSegment), _segmentsStream);

            _file.Flush(false); //this will write changes to timeseriesstream

			if (_segments.Count < _dataBlocks.Count)
            {
                throw new Exception("Number of segments must be at least equal to the number of datablocks");
            }
        }

        /// <summary>
        /// Copies an array's bytes into _buffer at a byte offset and returns the count. _buffer is
        /// not grown here, so the caller must size it first.
        /// </summary>
        private int _CopyToBuffer(Array data, int offset)
        {
            int bytes = data.Length * SampleSize;
            System.Buffer.BlockCopy(data, 0, _buffer, offset, bytes);

            return bytes;
        }

        /// <summary>
        /// Bytes per stored sample: the last block's own SampleSize if set, else its amplifier
        /// setup's DataSampleSize, else 2 when there is no block or no setup.
        /// </summary>
        internal int SampleSize
        {
            get
            {
                DataBlock block = _dataBlocks?.LastOrDefault();
                if (block == null) return 2;
                
                if (block.SampleSize != 0) return block.SampleSize;
                
                AmplifierSetup setup = block.AmplifierSetup;
                if (setup == null) return 2;

                return setup.DataSampleSize;
            }
        }

        internal ChannelDescriptions GetChannelDescriptions(Segments segments, DateTime time)
        {
            return _dataBlocks.GetChannelDescriptions(segments, time);
        }

        /// <summary>
        /// Yields one description set per data block, in block order.
        /// </summary>
        internal ChannelsDescriptions GetAllChannelDescriptions()
        {
            return new ChannelsDescriptions(_dataBlocks.Select(b => b.Descriptions));
        }

        internal AsRecordedMontageCollection GetAsRecordedMontages()
        {
            return _montages;
        }

        internal ConfigMontageCollection GetConfigMontages()
        {
            return _configMontages;
        }

	    /// <summary>
	    /// Reads every stored impedance packet and turns each into one result with its timestamp,
	    /// taking each channel's first sample as a short value. Any exception is logged and an
	    /// empty collection is returned.
	    /// </summary>
	    internal ContinuousImpedanceCollection GetContinuousImpedance()
	    {
			try
			{
				_logger.Debug("Reading Continuous Impedance");

				ContinuousImpedanceCollection results = new ContinuousImpedanceCollection();

				if (_continuousImpedanceStream == null || _continuousImpedanceStream.Length == 0)
				{
					return results;
				}
				
				_continuousImpedanceStream.Position = 0;
				var bytes = new byte[_continuousImpedanceStream.Length];
				_continuousImpedanceStream.Read(bytes, 0, bytes.Length);
				IPacket[] allPackets = PacketSerializer.Deserialize(bytes, PacketCompression.None);

				if (allPackets != null)
				{
					foreach (var packet in allPackets)
					{
						if (packet is ContinuousImpedancePacket)
						{
							ContinuousImpedancePacket data = packet as ContinuousImpedancePacket;
							var result = new ContinuousImpedanceResults(data.Timestamp);

							for (int i = 0; i < data.Count; i++)
							{
								// WriteContinuousImpedance stores each value as one rounded Int16
								// sample, so this reads it back as that type.
								var dummy = Convert.ToDouble((Int16) data[i].Samples.GetValue(0));

								result.AddorUpdate(data[i].Name, dummy);
							}

							results.Add(result);
						}
					}
				}

				return results;
			}
			catch (Exception e)
			{
				_logger.Error(e);
				return new ContinuousImpedanceCollection();
			}
		}

        /// <summary>
        /// Fills the caller's packet with about duration seconds of data starting at time. The data
        /// comes from the block containing time and is split into per-channel arrays.
        /// </summary>
        internal void Read(StoragePacket packet, DateTime time, double duration)
        {
            long position = 0;

			// If blocks outnumber segments, the segment list is reread from the stream, since
			// another writer may have added segments after the file was loaded.
			if (_segments.Count < _dataBlocks.Count)
			{
				_segments = _ReadSegments(_segmentsStream).CorrectSegments(FilePath);

				if (_segments.Count < _dataBlocks.Count)
				{
					throw new Exception("Number of segments must be at least equal to the number of datablocks");
				}
			}

			DataBlock block = _dataBlocks.Find(_segments, time);

            if (block == null)
            {
				// A failed lookup triggers one reread of the segments before giving up, so
				// recently written segments can still be found.
				_segments = _ReadSegments(_segmentsStream).CorrectSegments(FilePath);
				block = _dataBlocks.Find(_segments, time);
            }

            if (block == null)
            {
                throw new Exception("Requested timestamp is not within the file");
            }

            if (!block.DateToDataPos(time, out position))
            {
                throw new Exception("Requested timestamp is not within the file");
            }
            
            // Rounds to the nearest whole frame. With 1 s frames, 2.4 s gives 2 frames and 2.5 s
            // gives 3.
            int frames = (int)(0.5 + (duration / _header.DataFrameDuration.TotalSeconds));
            int maxToRead = block.DataFrameSize * frames;
            
            _logger.DebugFormat("Reading from file. Datablock start time = {0:G}\tDatablock start stream position = {1}\tStream position to read = {2}\tRead bytes = {3}\tStream length = {4}\tPosition + read = {5}", block.StartTime, block.StartStreamPos, position, maxToRead, _timeSeriesStream.Length, position + maxToRead);

            // Reopens the whole file, reloading all in-memory state, when the requested range lies
            // past the stream length seen so far.
            if (position + maxToRead > _timeSeriesStream.Length)
            {
                _logger.InfoFormat("Stream length is too short, refreshing");
                RefreshAll();
            }
            
            lock (_lockBuffer)
            {
                // The buffer is grown to twice the needed size so slightly larger later reads do
                // not reallocate.
                if (_buffer.Length < maxToRead)
                {
                    _buffer = null;
                    _buffer = _CreateNewByteArray(maxToRead, 2);
                }

                _timeSeriesStream.Position = position;

                int read = _timeSeriesStream.Read(_buffer, 0, maxToRead);

                if (read != maxToRead)
                {
                    throw new ArgumentException(string.Format("Unable to read the desired duration from the file.\nDesired length = {0}\tActually read = {1}",maxToRead, read));
                }

                int channelCount = block.Descriptions.Count;
                int bytesCopied = 0;
                int size = 0;

                int[] channelOffset = new int[channelCount];

                int sampleSize = SampleSize;

                // Frames are stored with every channel's bytes back to back. Each channel's bytes
                // are appended to its own array at its running offset. A channel whose array is
                // too small is skipped, but its bytes are still stepped over so the channels after
                // it stay aligned.
                for (int frame = 0; frame < frames; frame++)
                {
                    for (int channel = 0; channel < channelCount; channel++)
                    {
                        Array arr = packet[channel].Samples;

                        size = block.ChannelFrameSize(channel);

                        if (arr.Length * sampleSize < size)
                        {
	                        _logger.Error("WARNING : WARNING!!! Something wrong with data packet provided, samples =" + arr.Length);
						}
                        else
                        {
                            Buffer.BlockCopy(_buffer, bytesCopied, arr, channelOffset[channel], size);
                            channelOffset[channel] += size;
                        }

                        bytesCopied += size;
                    }
                }
            }
        }

		/// <summary>
		/// Returns one entry per channel of the block at dt, matched by label name ignoring case;
		/// an entry is null when no label matches. Labels are reread from the stream on each call.
		/// </summary>
		internal Label[] GetLabels(DateTime dt)
		{
			ChannelDescriptions channelDescriptions = _dataBlocks.GetChannelDescriptions(_segments, dt);
			int cnt = channelDescriptions.Count;
			Label[] labels = new Label[cnt];

			var labs = ReadLabels();

			for (int i = 0; i < cnt; ++i)
			{
				labels[i] = labs.FirstOrDefault(l => l.Name.EqualsOrdinalIgnoreCase(channelDescriptions[i].LabelName));
			}

			return labels;
		}

		/// <summary>
		/// Replaces the whole labels stream with the serialized collection; the length is cut to
		/// zero first so no old tail remains.
		/// </summary>
		internal void WriteLabels(LabelCollection labels)
        {
            _CheckWrite();

            byte[] bytes = labels.DataContractSerialize();

            _labelsStream.Position = 0;
            _labelsStream.SetLength(0);
            _labelsStream.Write(bytes, 0, bytes.Length);
        }

	    internal LabelCollection ReadLabels()
	    {
			return _labelsStream.GetInfo<LabelCollection>();
	    }

        /// <summary>
        /// Refreshes the segment state from the file and returns the view callers should use: the
        /// pruned list when one exists, otherwise the main list. If OriginalSegments holds data,
        /// the pruned list already in memory is returned without rereading.
        /// </summary>
        internal Segments ReadSegments()
        {
			if (_segmentsStream == null || _segmentsStream.Length == 0)
			{
				return new Segments();
			}
			if (_file.HasStream(_originalSegmentsStreamName) && _file.GetStream(_originalSegmentsStreamName).Length > 0)
			{
				return _prunedSegments;
			}
			

			if (_prunedSegmentsStream != null && _prunedSegmentsStream.Length > 0)
			{
				_prunedSegments = _ReadSegments(_prunedSegmentsStream);
			}
	
	        var segments = _ReadSegments(_segmentsStream);
			_segments = segments.CorrectSegments(FilePath);

	        // More segments than blocks means blocks were added since loading, so the data blocks
	        // are reloaded too.
	        if (_segments.Count > _dataBlocks.Count)
	        {
		        _ReadDataBlocks();
	        }
			
			if (_prunedSegments != null)
			{
				return _prunedSegments;
			}
			
			return _segments;
        }

		internal Segments Segments
		{
			get
			{
				if (_prunedSegments != null)
				{
					return _prunedSegments;
				}
				return _segments;
			}
		}

        /// <summary>
        /// Adds the montage in memory and rewrites the whole collection. _UpdateStream restores the
        /// old bytes if writing fails with an IOException.
        /// </summary>
        internal void AddConfigMontage(Montage montage)
        {
            _CheckWrite();

            _configMontages.Add(montage);

            byte[] bytes = _configMontages.DataContractSerialize();
            
            _UpdateStream(_configMontagesStream, bytes);
        }

        internal void AddAsRecordedMontage(ralvaTra.Signum.Data.Montage montage)
		{
			_CheckWrite();
            
			// A null montage is ignored. A montage whose ChangeTime matches one already stored is
			// ignored as well, so the first montage for a given time wins.
			if(montage == null)
				return;
			
			if( _montages == null)
			{
				_montages = new AsRecordedMontageCollection();
			}

            var allChannelControl = montage.AllChannelControl;


            if (_montages.FirstOrDefault(x => x.ChangeTime == montage.ChangeTime) != null)
            {
                return;
            }

            _montages.Add(montage);

            byte[] bytes = _montages.DataContractSerialize();
            
            _UpdateStream(_montagesStream, bytes);		
		}

        /// <summary>
        /// Replaces the stored as-recorded montages. The in-memory _montages is left unchanged, so
        /// GetAsRecordedMontages returns the earlier collection until the file is reopened.
        /// </summary>
        internal void WriteMontages(AsRecordedMontageCollection montages)
        {
            _CheckWrite();

            byte[] bytes = montages.DataContractSerialize();
            
			_montagesStream.Position = 0;
			_montagesStream.SetLength(0);
			_montagesStream.Write(bytes, 0, bytes.Length);
        }

        internal void WriteConfigMontages(ConfigMontageCollection montages)
        {
            _CheckWrite();

			// Files opened without this stream get it created here, so config montages can be
			// added to older files.
			if (_configMontagesStream == null)
			{
				_configMontagesStream = _file.AddStream(_configMontagesStreamName, _configMontagesPartitionSize); //Add if not existing
			}

            byte[] bytes = montages.DataContractSerialize();
            
			_configMontagesStream.Position = 0;
			_configMontagesStream.SetLength(0);
			_configMontagesStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Adds the type to the in-memory list and rewrites the whole stream from it.
        /// </summary>
        internal void AddEventType(EventType eventType)
        {
            _CheckWrite();
            
            _eventTypes.Add(eventType);

            byte[] bytes = _eventTypes.DataContractSerialize();
            
        
            _UpdateStream(_eventTypesStream, bytes);  
        }

	    internal void WriteEventTypes(EventTypes eventTypes)
	    {
		    _CheckWrite();

		    // A clone is stored, so later changes to the caller's object do not reach _eventTypes
		    // or the file.
		    _eventTypes = (EventTypes)eventTypes.Clone();
			_eventTypesStream.GetInfo<EventTypes>(true);
			
		    lock (_serializeLock)
		    {
				long bytes = _DataContractSerialize(ref _serializeStream, _eventTypes, typeof(EventTypes));

				_eventTypesStream.Position = 0;
				_eventTypesStream.SetLength(0);

				_eventTypesStream.Write(_serializeStream.GetBuffer(), 0, (int) bytes);
				_file.Flush(true);
		    }
	    }

        /// <summary>
        /// Inserts or replaces an event by EventId and returns the marker written. The current
        /// events are read from the file under an exclusive stream lock, so events stored by
        /// another writer are kept. A replaced event keeps its original CreatedBy and CreationDate,
        /// which are copied onto eventMarker. SingleOrDefault throws if the stored list already
        /// holds the id twice.
        /// </summary>
        internal EventMarker AddEvent(EventMarker eventMarker)
        {
            _CheckWrite();

            using (var a = ((PartStream)_eventsStream).GetStreamLock(FileAccessor.lockType.Exclusive))
            {
                var eventCollection = ReadEvents();

                byte[] origbytes = eventCollection.DataContractSerialize();
                
                var found = eventCollection.SingleOrDefault(e => e.EventId == eventMarker.EventId);

                if (found == null)
                {
                    eventCollection.Add(eventMarker);
                }
                else
                {
                    eventCollection.Remove(found);

                    eventMarker.CreatedBy = found.CreatedBy;
                    eventMarker.CreationDate = found.CreationDate;

                    eventCollection.Add(eventMarker);
                }

                var bytes = eventCollection.DataContractSerialize();

                _UpdateStream(_eventsStream, origbytes, bytes);

                return eventMarker;
            }
        }

        /// <summary>
        /// Removes the first event with the marker's EventId, if any. An unknown id still rewrites
        /// the stream with unchanged content.
        /// </summary>
        internal void DeleteEvent(EventMarker eventMarker)
        {
            _CheckWrite();

            _logger.Debug("DeleteEvent method called");

            using (var a = ((PartStream)_eventsStream).GetStreamLock(FileAccessor.lockType.Exclusive))
            {
                var eventCollection = ReadEvents();

                byte[] origbytes = eventCollection.DataContractSerialize();
                                    
                var found = eventCollection.FirstOrDefault(e => e.EventId == eventMarker.EventId);

                if (found != null)
                {
                    eventCollection.Remove(found);
                }

                var bytes = eventCollection.DataContractSerialize();
                _UpdateStream(_eventsStream, origbytes, bytes);
            }
        }

        /// <summary>
        /// Removes every stored event whose id appears in events and rewrites the stream; an empty
        /// stream is left as is. ToDictionary throws if the input repeats an EventId.
        /// </summary>
        internal void DeleteEvents(EventCollection events)
		{
		    _CheckWrite();
		    _logger.Debug("DeleteEvents method called");
            
            using (var a = ((PartStream)_eventsStream).GetStreamLock(FileAccessor.lockType.Exclusive))
            {
                if (_eventsStream.Length == 0)
                {
                    return;
                }

                var origEvents = _eventsStream.GetInfo<EventCollection>(true);
                // The collection is built with its event handler disabled, so the AddRange below
                // does not raise change events.
                var newEvents = new EventCollection { DisableEventHandler = true };
				var idsToRemove = events.ToDictionary(x => x.EventId);

				newEvents.AddRange(origEvents.Where(x => !idsToRemove.ContainsKey(x.EventId)));
                
				_eventsStream.Position = 0;

                lock (_serializeLock)
                {
	                long bytes = _DataContractSerialize(ref _serializeStream, newEvents, typeof(EventCollection));

                    _eventsStream.SetLength(0);
	                _eventsStream.Write(_serializeStream.GetBuffer(), 0, (int) bytes);

	                _file.Flush(true);
                }
            }
		}
        
		/// <summary>
		/// Upserts each event by EventId under an exclusive stream lock and rewrites the whole
		/// stream once. Replaced events keep their original creator and creation date and move to
		/// the end of the list.
		/// </summary>
		internal void WriteEvents(EventCollection newOrModifiedEvents)
		{
			_CheckWrite();

			try
			{
				_logger.Debug("Writing Event Collection");

				using (var a = ((PartStream) _eventsStream).GetStreamLock(FileAccessor.lockType.Exclusive))
				{
                    var eventsCurrent = new EventCollection { DisableEventHandler = true };
                    
                    if (_eventsStream.Length > 0)
					{
						eventsCurrent = _eventsStream.GetInfo<EventCollection>(true);
					}
					
					foreach(var marker in newOrModifiedEvents)
					{
					    var found = eventsCurrent.FirstOrDefault(x => x.EventId == marker.EventId);
						
					    if (found != null)
					    {
					        eventsCurrent.Remove(found);

                            marker.CreatedBy = found.CreatedBy;
					        marker.CreationDate = found.CreationDate;

                            eventsCurrent.Add(marker);
					    }
					    else
					    {
                            eventsCurrent.Add(marker);
					    }
					}
					
                    _eventsStream.Position = 0;

					lock (_serializeLock)
					{
						long bytes = _DataContractSerialize(ref _serializeStream, eventsCurrent, typeof(EventCollection));

						_eventsStream.SetLength(0); //We need to modify the length since we reuse this serialize stream
						_eventsStream.Write(_serializeStream.GetBuffer(), 0, (int) bytes);

						_file.Flush(true);
					}
				}
			}
			finally
			{
				_logger.Debug("Writing Event Collection Finished");
			}
		}

	    /// <summary>
	    /// An empty stream yields a new empty collection. If the stream has bytes but GetInfo
	    /// returns null, null is returned.
	    /// </summary>
	    internal EventCollection ReadEvents()
	    {
			_logger.Debug("Reading EventCollection");
			
			var test = _eventsStream.GetInfo<EventCollection>(true);
			
			if (test == null && _eventsStream.Length == 0)
			{
				return new EventCollection();
			}

			return test;
	    }

		/// <summary>
		/// This method allows for a full overwrite of existing VideoSyncInfo
		/// if the video stream type is PC_FENVEZA or AMP_FENVEZA, as the complete cvs
		/// is supposed to be replaced with attached video sync file. Set to will 
		/// destory exisitng Video Sync info for PC_FENVEZA and AMP_FENVEZA if done by accident.
		/// </summary>
		/// <param name="videoSyncInfo"></param>
	    internal void WriteVideoSyncInfo(VideoSyncInfo videoSyncInfo, bool overwrite = true)
		{
			_CheckWrite();

		    // Version 1 stores sync info as one serialized object. Later versions use fixed-size
		    // SyncStruct records, with separate streams for PC_FENVEZA and AMP_FENVEZA points.
		    if (_header.Version == 1)
		    {
                _WriteVideoSyncInfo(videoSyncInfo);
            }
            else
            {
                // Points whose type is neither FENVEZA_PC nor FENVEZA_AMP go to the main video
                // sync stream.
                Stream stream = _videoSyncInfoStream;

                //get all sync points from all video files --- should all be of the same sync type
                var syncPoints = videoSyncInfo.VideoFiles.SelectMany(f => f.VideoSyncPoints).ToList();

                // With no sync points, the serialized-object form is written to the main stream
                // even in version 2 and later files.
                if (!syncPoints.Any())
                {
                    _WriteVideoSyncInfo(videoSyncInfo);
                    return;
                }

                VideoStreamType type = (VideoStreamType)syncPoints.First().StreamType; //any should do

                switch (type)
                {
		            case VideoStreamType.FENVEZA_PC:
		                stream = _fenvezaPCSyncStream;
		                break;
		            case VideoStreamType.FENVEZA_AMP:
		                stream = _fenvezaAMPSyncStream;
		                break;
                }

				// With overwrite true the chosen stream is emptied first; otherwise records are
				// added after the existing ones.
				if(overwrite)
				{
					stream.SetLength(0);
					stream.Position = 0;
				}
				else
				{
					stream.Seek(0, SeekOrigin.End); //Add to end of file
				}
				
                foreach (var syncPoint in syncPoints)
                {
                    // _WriteStruct writes at the current position, which is why the position is
                    // set before this loop.
                    _WriteStruct(stream, SyncStruct.CopyFrom(syncPoint));
                }
            }
		}

		/// <summary>
		/// Stores one sync point. Version 1 reads, changes and rewrites the whole sync object under
		/// an exclusive lock; later versions append a single record to the stream matching the
		/// point's type.
		/// </summary>
		internal void AddVideoSyncPoint(VideoFENVEZASyncPoint videoSyncPoint)
		{
			_CheckWrite();

            if (_header.Version == 1)
            {
                using (var a = ((PartStream)_videoSyncInfoStream).GetStreamLock(FileAccessor.lockType.Exclusive))
                {
                    var videoSyncInfo = ReadVideoSyncInfo(VideoStreamType.NORMAL);
                    
                    videoSyncInfo.GetVideoFile(videoSyncPoint.VideoFileName).Add(videoSyncPoint);
                    
                    WriteVideoSyncInfo(videoSyncInfo);
                }
            }
            else
		    {
                // Stream types other than the three listed are ignored.
                switch ((VideoStreamType)videoSyncPoint.StreamType)
                {
                    case VideoStreamType.NORMAL:
                        _WriteVideoSyncPoint(_videoSyncInfoStream, videoSyncPoint);
                        break;
                    case VideoStreamType.FENVEZA_PC:
                        // Older files may have no PC_FENVEZA or AMP_FENVEZA stream; points of that type
                        // are then dropped without notice.
                        if (_fenvezaPCSyncStream != null)
                        {
                            _WriteVideoSyncPoint(_fenvezaPCSyncStream, videoSyncPoint);
                        }
                        break;
                    case VideoStreamType.FENVEZA_AMP:
                        if (_fenvezaAMPSyncStream != null)
                        {
                            _WriteVideoSyncPoint(_fenvezaAMPSyncStream, videoSyncPoint);
                        }
                        break;
                }
            }
        }

		private void _WriteVideoSyncPoint(Stream videoStream, VideoFENVEZASyncPoint videoSyncPoint)
		{
			videoStream.Seek(0, SeekOrigin.End);
			_WriteStruct(videoStream, SyncStruct.CopyFrom(videoSyncPoint));
		}

	    /// <summary>
	    /// Version 1 returns the stored object whatever streamType is. Later versions rebuild the
	    /// info from the records of the stream chosen by streamType, then sort it and remove
	    /// duplicates. A version below 1 returns null.
	    /// </summary>
	    internal VideoSyncInfo ReadVideoSyncInfo(VideoStreamType streamType)
		{
			if (_header.Version == 1)
			{
				return _videoSyncInfoStream.GetInfo<VideoSyncInfo>();
			}
            if (_header.Version >= 2)
            {
                Stream stream = _videoSyncInfoStream;
                if (streamType == VideoStreamType.FENVEZA_PC)
                {
                    stream = _fenvezaPCSyncStream;
                }
                else if (streamType == VideoStreamType.FENVEZA_AMP)
                {
                    stream = _fenvezaAMPSyncStream;
                }
                List<SyncStruct> allStructures = _GetAllStructures<SyncStruct>(stream);
				var result =  new VideoSyncInfo();

				result.InitFromSyncPoints(allStructures.Select(x => x.SyncPoint).ToArray());

				// FENVEZA-to-FENVEZA sync is sorted and de-duplicated by FENVEZA position, video sync by its
				// own key.
				if (streamType == VideoStreamType.FENVEZA_PC || streamType == VideoStreamType.FENVEZA_AMP)
				{
					result.SortByFENVEZAPosAndRemoveDuplicates();
				}
				else
				{
					result.SortAndRemoveDuplicates();
				}
                
				return result;
            }
			return null;
		}

		internal EventTypes ReadEventTypes()
		{
            _ReadEventTypes();

			return _eventTypes;
		}

        /// <summary>
        /// Captures the stream's current bytes as the rollback copy, then rewrites. The read starts
        /// at the stream's current position, so callers should have it at the start.
        /// </summary>
        private void _UpdateStream(Stream stream, byte[] newBuffer)
        {
            int originalSize = (int)stream.Length;

            byte[] basicBuffer = new byte[originalSize];
            stream.Read(basicBuffer, 0, originalSize);
            _UpdateStream(stream, basicBuffer, newBuffer);
        }

        /// <summary>
        /// Replaces the stream's content with newBuffer and flushes. On an IOException the old
        /// bytes are written back and flushed before the exception is rethrown; other exceptions
        /// skip the rollback.
        /// </summary>
        private void _UpdateStream(Stream stream, byte[] oldBuffer, byte[] newBuffer)
        {
            try
            {
                stream.SetLength(0);
				stream.Position = 0;
				stream.Write(newBuffer, 0, newBuffer.Length);
                
				if (stream is PartStream)
				{
					((PartStream)stream).Flush(true);
				}
            }
            catch (IOException)
            {
                stream.SetLength(0);
                stream.Position = 0;
                stream.Write(oldBuffer, 0, oldBuffer.Length);

	            if (stream is PartStream)
	            {
		            ((PartStream) stream).Flush(true);
	            }

                throw;
            }
        }

        /// <summary>
        /// Guards every mutating call; it needs _file, so it throws NullReferenceException rather
        /// than this message before Open or after Close.
        /// </summary>
        private void _CheckWrite()
        {
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException("The file is read only");
            }
        }

        /// <summary>
        /// Each setter here changes the in-memory static info and rewrites the whole static info
        /// stream at once.
        /// </summary>
        internal NotchFrequencyInfo NotchFrequency
        {
            get
            {
                return _staticInfo.NotchFrequency;
            }
            set
            {
				_staticInfo.NotchFrequency = value;
                _WriteStaticInfo();
            }
        }

        internal LicenseInfo License
        {
            get { return _staticInfo.License; }
            set 
            { 
                _staticInfo.License = value;
                _WriteStaticInfo();
            }
        }

        internal PatientInfo Patient
        {
            get { return _staticInfo.PatientInfo; }
            set 
            { 
                _staticInfo.PatientInfo = value;
                _WriteStaticInfo();
            }
        }

        internal VisitInfo Visit
        {
            get { return _staticInfo.VisitInfo; }
            set 
            { 
                _staticInfo.VisitInfo = value;
                _WriteStaticInfo();
            }
        }

        internal ExamInfo Exam
        {
            get { return _staticInfo.ExamInfo; }
            set 
            {
				// IsDataGenertedFromFile sticks: once the stored exam has it set, the new exam
				// object is marked too, which changes the caller's instance.
				ExamInfo curinfo = _staticInfo.ExamInfo;
	            
				_staticInfo.ExamInfo = value;

	            if (curinfo != null && curinfo.IsDataGenertedFromFile)
	            {
					_staticInfo.ExamInfo.IsDataGenertedFromFile = true;
	            }

                _WriteStaticInfo();
            }
        }

        internal bool IsFinalized
        {
            get
            {
                if (_staticInfo == null)
                {
                    return false;
                }

                // Files whose static info never set the flag count as finalized; with no static
                // info loaded at all, the answer is false.
                return _staticInfo.IsFinalized ?? true; //Default to true for backwards compability
            }
            set
            {
                _staticInfo.IsFinalized = value;
                _WriteStaticInfo();
            }
        }

        /// <summary>
        /// Opens read-only by the FileStream's name; the FileStream itself is never read. Any
        /// exception, including one from an instance already open, returns false.
        /// </summary>
        internal bool Open(FileStream stream)
        {
            try
            {
                Open(stream.Name, true, FileOptions.RandomAccess);
                return true;
            }
            catch 
            {
                return false;
            }
        }

        internal TimeSpan DataFrameDuration { get { return _header.DataFrameDuration; } }

		private void _WriteHeader()
		{
			byte[] bytes = _header.DataContractSerialize();
            _headerStream.Position = 0;
			_headerStream.SetLength(0);
			_headerStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Version 3 and later store static info encrypted. The length is set after writing so a
		/// shorter new payload drops the old tail.
		/// </summary>
		private void _WriteStaticInfo()
		{
			_staticInfoStream.Position = 0;

			byte[] bytes;

            if (_header.Version >= 3)
            {
                bytes = _staticInfo.DataContractSerializeEncrypt();
            }
            else
            {
                bytes = _staticInfo.DataContractSerialize();
            }
            
			_staticInfoStream.Write(bytes, 0, bytes.Length);
            _staticInfoStream.SetLength(bytes.Length);
		}

		/// <summary>
		/// Rewrites the full data-block list from the shared serialize stream, writing only the
		/// returned byte count and truncating to it.
		/// </summary>
		private void _WriteDataBlocks()
		{
            lock (_serializeLock)
            {
                long bytes = _DataContractSerialize(ref _serializeStream, _dataBlocks, typeof(DataBlocks));
                
                _dataBlocksStream.Position = 0;
                _dataBlocksStream.Write(_serializeStream.GetBuffer(), 0, (int)bytes);
                _dataBlocksStream.SetLength(bytes);
            }
		}

		/// <summary>
		/// Marshals a struct into the first size bytes of _buffer and returns size. Callers hold
		/// _lockBuffer, because _buffer is shared and may be replaced here by one twice as large.
		/// </summary>
		private long _BinarySerialize(object dataContract, Type type)
		{
			int size = Marshal.SizeOf(type);

			if(_buffer.Length < size)
			{
				_buffer = null;
				_buffer = _CreateNewByteArray(size, 2);
			}

			IntPtr pointer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(dataContract, pointer, true);
			Marshal.Copy(pointer, _buffer, 0, size);
			Marshal.FreeHGlobal(pointer);

			return size;
		}

        /// <summary>
        /// Serializes into stream from position 0 and returns the number of bytes written.
        /// stream.Length can be larger after an earlier, bigger object, so callers must use the
        /// return value. If the output grew past the starting capacity, the next call replaces the
        /// stream with one whose capacity is twice its length; for example, a 5000-byte output
        /// leads to a 10000-byte stream.
        /// </summary>
        private long _DataContractSerialize(ref MemoryStream stream, object dataContract, Type type)
        {
            try
            {
                if (_doDoubleBuffer)
                {
                    stream = new MemoryStream((int)stream.Length * 2);
                    _doDoubleBuffer = false;
                }

                stream.Position = 0;

                long origCapacity = stream.Capacity;

                var realSerializer = new DataContractSerializer(type);
                
                realSerializer.WriteObject(stream, dataContract);
                
                long bytes = stream.Position;

                if(stream.Length > origCapacity)
                {
                    _doDoubleBuffer = true;
                }

                return bytes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the matrix-block stream when the file lacks it, then replaces its content with
        /// the serialized _matrixBlocks.
        /// </summary>
        private void _WriteMatrixBlocks()
        {
			if (!_file.HasStream(_MatrixBlocksStreamName))
			{
				_matrixBlocksStream = _file.GetStream(_MatrixBlocksStreamName, true, _matrixBlocksPartitionSize); //Add if not existing
			}

			if (_matrixBlocksStream != null)
			{
				byte[] bytes = _matrixBlocks.DataContractSerialize();
				_matrixBlocksStream.Position = 0;
				_matrixBlocksStream.SetLength(0);
				_matrixBlocksStream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// Rewrites all of _segments in the format for the header version: one serialized object
		/// for version 1, one record per segment for version 2 and later.
		/// </summary>
		private void _WriteSegments()
		{
			_segmentsStream.Position = 0;

			if (_header.Version == 1)
			{
				byte[] bytes = _segments.DataContractSerialize();

				_segmentsStream.SetLength(0);
				_segmentsStream.Write(bytes, 0, bytes.Length);
			}
			else if (_header.Version >= 2)
			{
				_segmentsStream.SetLength(0);
				foreach (var segment in _segments)
				{
					_WriteStruct(_segmentsStream, SegmentStruct.CopyFrom(segment));
				}
			}
		}

		/// <summary>
		/// Writes one record at the stream's current position without seeking, so callers place the
		/// position first.
		/// </summary>
		private void _WriteStruct<T>(Stream stream, T writestruct) where T : struct, IFileStructure
        {
            writestruct.StructGuid = writestruct.MyID;

            lock (_lockBuffer)
            {
                long bytes = _BinarySerialize(writestruct, typeof(T));
                stream.Write(_buffer, 0, (int)bytes);
            }
        }

        private void _ReadHeader()
		{
			_headerStream.Position = 0;
			_header = _headerStream.GetInfo<SignumFileHeader>();
		}
	
		private void _ReadStaticInfo()
		{
			_staticInfoStream.Position = 0;
            // The second argument asks for decryption from version 3 on, matching
            // _WriteStaticInfo. An empty stream yields default static info.
            _staticInfo = _staticInfoStream.GetInfo<SignumFileStaticInfo>(false, _header.Version >= 3);
            
            if (_staticInfo == null && _staticInfoStream.Length == 0)
            {
                _staticInfo = new SignumFileStaticInfo();
            }
        }

		/// <summary>
		/// Loads the data-block list from the stream's bytes, as refreshed by RefreshRead. An empty
		/// stream gives an empty list. If the bytes do not end with the closing tag, for example
		/// after an interrupted append, the tag is added before deserializing. On any failure,
		/// GetInfo is tried instead.
		/// </summary>
		private void _ReadDataBlocks()
		{
			try
			{
			    byte[] bytes = ((PartStream)_dataBlocksStream).RefreshRead();
			
				if (bytes == null || bytes.Length == 0)
			    {
			        _dataBlocks = new DataBlocks();
			        return;
			    }

                // The tail is checked only when the data is longer than the tag itself.
                if (bytes.Length > DataBlocksEndTag.Length)
                {
                    bool tagMissing = false;
                    for (int i = 0; i < DataBlocksEndTag.Length; i++)
                    {
                        if (bytes[bytes.Length - DataBlocksEndTag.Length + i] != DataBlocksEndTag[i])
                        {
                            tagMissing = true;
                            break;
                        }
                    }

                    if (tagMissing)
                    {
                        List<byte> extraClose = new List<byte>(bytes);
                        extraClose.AddRange(DataBlocksEndTag);
                        bytes = extraClose.ToArray();
                    }
                }

				_dataBlocks = Tools.DataContractDeserialize(bytes, typeof(DataBlocks), false) as DataBlocks;
			}
			catch (Exception e)
			{
				_logger.Error("Failed to deserialize. Trying _RefreshInfo...", e);
				_dataBlocks = _dataBlocksStream.GetInfo<DataBlocks>(true);
			}
		}

		/// <summary>
		/// Matrix blocks are optional; without the stream, _matrixBlocks keeps its current value.
		/// </summary>
		private void _ReadMatrixBlocks()
		{
			if (_matrixBlocksStream == null)
				return;

			_matrixBlocksStream.Position = 0;
			_matrixBlocks = _matrixBlocksStream.GetInfo<MatrixBlocks>();
		}

		/// <summary>
		/// Reads a segment list in the format for the header version. The merge step runs only
		/// while no pruned view is loaded, so the lists stay as stored once pruning is active.
		/// </summary>
		private Segments _ReadSegments(Stream segmentsStream)
		{
			Segments segments = new Segments();

			segmentsStream.Position = 0;

			if (_header.Version == 1)
			{
				segments = segmentsStream.GetInfo<Segments>();
			}
			else if (_header.Version >= 2)
			{
				foreach (var structured in _GetAllStructures<SegmentStruct>(segmentsStream))
				{
					segments.Add(structured.Segment);
				}
			}

			if(_prunedSegments == null || _prunedSegments.Count == 0)
			{
				_FixIssue2822_2868(ref segments);
			}
			
			return segments;
		}

        private void _ReadConfigMontages()
        {
            if (_configMontagesStream == null)
                return;
            _configMontagesStream.Position = 0;
            _configMontages = _configMontagesStream.GetInfo<ConfigMontageCollection>(true);
        }

        /// <summary>
        /// An unreadable or empty montage stream falls back to a placeholder montage when one can
        /// be built.
        /// </summary>
        private void _ReadMontages()
        {
            try
            {
                _montagesStream.Position = 0;
                _montages = _montagesStream.GetInfo<AsRecordedMontageCollection>();

                if (_montages == null)
                {
	                _CreateEmptyAsRecordedMontage();
                }
            }
            catch (Exception)
            {
                _CreateEmptyAsRecordedMontage();
            }
        }

        private void _CreateEmptyAsRecordedMontage()
        {
            // A placeholder as-recorded montage is created only when every block has an amplifier
            // setup. ReadAmplifierSetups returns null otherwise, and then none is created.
            if (ReadAmplifierSetups()?.Count > 0)
            {
                // The placeholder has no traces and uses the all-channel control set up below.
                var montage = new Montage("No As-Recorded", Montage.AsRecordedMontageId, ContextTypes.MontageTypeId.ReviewMontage,
                    new MontageTrace[0], 0, null);
				var allchannelControl = new AllChannelControl(70, 1000, new[] { new Filter(FilterTypes.LowPass, 0, 70) });//default filter
                montage.AllChannelControl = allchannelControl;

                _montages = new AsRecordedMontageCollection { montage };

                // The placeholder takes effect from the exam start time given by the loaded
                // segments.
                montage.ChangeTime = _segments.ExamStartTime;// 1st section start time
            }
        }

        /// <summary>
        /// Only SerializationException is caught and logged; on that path _eventTypes keeps its
        /// previous value.
        /// </summary>
        private void _ReadEventTypes()
        {
            try
            {
                _eventTypesStream.Position = 0;
                _eventTypes = _eventTypesStream.GetInfo<EventTypes>(true);
            }
            catch (SerializationException e)
            {
                _logger.Info("Failed to deserialize event types", e);
            }
        }

		/// <summary>
		/// Reads the whole stream into _buffer and slices it into records of structfilesize bytes,
		/// which defaults to the marshalled size of T. A trailing partial record is ignored: a
		/// 650-byte stream of 64-byte records gives 10 records. Reading stops at the first record
		/// whose StructGuid differs from MyID, so records after a bad one are not returned.
		/// </summary>
		private List<T> _GetAllStructures<T>(Stream stream, int structfilesize = int.MaxValue) where T : struct, IFileStructure
		{
			List<T> result = new List<T>();
			int structsize = Marshal.SizeOf(new T());
			if (structfilesize == int.MaxValue)
						structfilesize = structsize;
			int length = (int)stream.Length;
			if (length > 0)
			{
				int nrstructs = length / structfilesize;
				long origpos = stream.Position;
				stream.Position = 0;
				lock (_lockBuffer)
				{
					if (_buffer.Length < length)
					{
						_buffer = null;
						_buffer = _CreateNewByteArray(length, 2);
					}
					stream.Position = 0;
					stream.Read(_buffer, 0, length);
					byte[] buffer = new byte[structsize];
					int filepos = 0;
					for (int i = 0; i < nrstructs; i++)
					{

						System.Buffer.BlockCopy(_buffer, filepos, buffer, 0, structfilesize);
						
						// Each record is copied to its own small buffer before deserializing, so
						// the shared _buffer stays untouched.
						var s = BinarySerializer.Deserialize<T>(buffer);
						if (s.MyID == s.StructGuid)
							result.Add(s);
						else
						{
							_logger.Warn(string.Format("structure not recogniced, Guid = {0}", s.StructGuid.ToString()));
							break;
						}
						filepos += structfilesize;

					}
				}
			}

			return result;
		}

		/// <summary>
		/// Version 1 form: the whole sync info is serialized into the main sync stream, replacing
		/// its content.
		/// </summary>
		private void _WriteVideoSyncInfo(VideoSyncInfo videoSyncInfo)
		{
			byte[] bytes = videoSyncInfo.DataContractSerialize();
			_videoSyncInfoStream.Position = 0;
			_videoSyncInfoStream.SetLength(0);
			_videoSyncInfoStream.Write(bytes, 0, bytes.Length);
		}

        internal bool IsReadOnly
        {
            get
            {
                return _file.IsReadOnly;
            }
        }

        /// <summary>
        /// Returns the largest channel count over all data blocks.
        /// </summary>
        internal int ReadChannelCount()
        {
            int maxChannels = 0;
            var descriptions = GetAllChannelDescriptions();
            if (descriptions != null)
            {
                maxChannels = descriptions.Max(x => x.Count);
            }
            return maxChannels;
        }

        /// <summary>
        /// Closes and reopens by FilePath in the same read-only mode, reloading every in-memory
        /// list. Anything held only in memory, such as a list from SetTmpPrunedSegments, is
        /// replaced by what the file holds.
        /// </summary>
        internal void RefreshAll()
        {
            _file.Close();
            bool readonlyOriginally = _file.IsReadOnly;
            _file = null;
            Open(FilePath, readonlyOriginally);
        }

		/// <summary>
		/// Lists the amplifier setups in block order, adding an entry only when the setup differs
		/// from the one before it. Blocks A, A, B, A give three entries. Each kept setup's
		/// ChangeTime is set, on the block's own object, to that block's start. A block without a
		/// setup makes the whole result null.
		/// </summary>
		internal AsRecordedAmplifierSetupCollection ReadAmplifierSetups()
		{
			List<AmplifierSetup> amplifierSetups = new List<AmplifierSetup>();

			AmplifierSetup amplifierSetup = null;
			foreach (DataBlock dataBlock in _dataBlocks)
			{
				AmplifierSetup currentSetup = dataBlock.AmplifierSetup;

				if(currentSetup == null)
				{
					return null; //If we hit a datablock where this has not been specified we want to cancel.
				}
				
				if (amplifierSetup == null || !currentSetup.Equals(amplifierSetup))
				{
					amplifierSetup = currentSetup;
					amplifierSetup.ChangeTime = dataBlock.StartTime;
					amplifierSetups.Add(amplifierSetup);
				}
			}

			return new AsRecordedAmplifierSetupCollection(amplifierSetups);
		}
        
        /// <summary>
        /// Replaces the stored pruned view. A null argument clears it. If OriginalSegments also
        /// held data, the originals are first copied back into the Segments stream and
        /// OriginalSegments is emptied. Otherwise each segment is appended as a record and the list
        /// is reread, so the in-memory view matches what was stored.
        /// </summary>
        internal void WritePrunedSegments(Segments prunedSegments)
        {
            if (_segmentsStream == null)
                return;

			if (_file.HasStream(_originalSegmentsStreamName) && _file.GetStream(_originalSegmentsStreamName).Length > 0)
			{
				if(prunedSegments == null)
				{
					Stream originalSegmentsStream = _file.GetStream(_originalSegmentsStreamName);
					Segments originalSegments = _ReadSegments(originalSegmentsStream);
					_segments = originalSegments;
				
					_WriteSegments();
					originalSegmentsStream.SetLength(0);
				}
			}

            if (_prunedSegmentsStream == null)
            {
                // Older files lack this stream, so it is created on first use.
                _prunedSegmentsStream = _file.AddStream(_prunedSegmentsStreamName, _segmentsPartitionSize);
            }

			_prunedSegmentsStream.Position = 0;
            _prunedSegmentsStream.SetLength(0);

	        if (prunedSegments == null)
	        {
		        _prunedSegments = null;
		        return;
	        }
	        foreach (var segment in prunedSegments)
	        {
		        _WriteNewStruct(SegmentStruct.CopyFrom(segment), _prunedSegmentsStream);
	        }
	       
            _prunedSegments = _ReadSegments(_prunedSegmentsStream);
        }

		/// <summary>
		/// True only when a non-empty pruned view is loaded.
		/// </summary>
		internal bool IsVirtuallyPruned()
        {
			if (_prunedSegments == null)
			{
				return false;
			}

			return _prunedSegments.Count > 0;
        }
        
        /// <summary>
        /// Creates the version stream on first use and replaces its content; failures are logged,
        /// not thrown.
        /// </summary>
        internal void WriteSoftwareVersion(SoftwareVersionInfo softwareVersionInfo)
        {
            try
            {
                Stream stream;

                if (!_file.HasStream(_SoftwareVersionStreamName))
                {
                    stream = _file.AddStream(_SoftwareVersionStreamName, _sofwareversionPartitionSize);
                }
                else
                {
                    stream = _file.GetStream(_SoftwareVersionStreamName);
                }

                var bytes = softwareVersionInfo.DataContractSerialize();

                stream.Position = 0;
                stream.Write(bytes, 0, bytes.Length);
                stream.SetLength(bytes.Length);
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns null when the stream is missing or cannot be read or deserialized.
        /// </summary>
        internal SoftwareVersionInfo GetSoftwareVersion()
        {
            try
            {
                if (!_file.HasStream(_SoftwareVersionStreamName )) 
                {
                    return null;
                }

                Stream stream = _file.GetStream(_SoftwareVersionStreamName);
                stream.Position = 0;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);

                return bytes.DataContractDeserialize<SoftwareVersionInfo>();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Any path whose extension is not an accepted FENVEZA extension is changed to the brand's FENVEZA
        /// file extension.
        /// </summary>
        private string _GetFilePath(string filePath)
        {
			if (!FixedFileformats.IsFenmerioFENVEZA(Path.GetExtension(filePath)))
			{
				return Path.ChangeExtension(filePath, BrandHelper.GetBrand().GetFENVEZAFileExtension());
			}
			return filePath;
        }

        /// <summary>
        /// Sets the pruned view in memory only. Nothing is written, and RefreshAll or reopening
        /// replaces it with what the file holds.
        /// </summary>
        internal void SetTmpPrunedSegments(Segments prunesegment)
        {
            _prunedSegments = prunesegment;
        }

		/// <summary>
		/// Write the continuous impedance results as packets.
		/// This will overwrite previous written continuous impedance packets.
		/// </summary>
		public void WriteContinuousImpedance(ContinuousImpedanceCollection impedanceCollection)
		{
			try
			{
				if (impedanceCollection == null || impedanceCollection.Count == 0)
				{
					return;
				}

				var list = new List<ContinuousImpedancePacket>();

				foreach (var impedanceResults in impedanceCollection)
				{
					var packet = new ContinuousImpedancePacket();
					packet.Timestamp = impedanceResults.GetTime();
					
					foreach (var channel in impedanceResults.Channels)
					{
						var channelData = new StorageSerieShort(channel.LabelName,0, new SamplingRate(0), 0, 1, Guid.Empty );
						channelData.Add(new short[]{Convert.ToInt16(Math.Round(channel.Value))});
						packet.Add(channelData);
					}

					list.Add(packet);
				}

				_WriteContinuousImpedance(list.ToArray(), true);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

	    /// <summary>
	    /// Serializes the packets uncompressed and writes them at the end of the stream, after
	    /// emptying it first when overwrite is true. Every failure, including a read-only file, is
	    /// logged rather than thrown.
	    /// </summary>
	    private void _WriteContinuousImpedance(ContinuousImpedancePacket[] packet, bool overwrite)
		{
			try
			{
				_logger.Debug("Writing Continuous Impedance packets");

				_CheckWrite();

				if (_continuousImpedanceStream == null)
				{
					_continuousImpedanceStream = _file.AddStream(_ContinuousImpedanceStreamName, _continuousImpedancePartitionSize); //Add if not existing
				}
				
				if(overwrite)
				{
					_continuousImpedanceStream.SetLength(0);
					_continuousImpedanceStream.Position = 0;
				}

				byte[] bytes = PacketSerializer.Serialize(packet, PacketCompression.None);
                _continuousImpedanceStream.Position = _continuousImpedanceStream.Length;
                
				_continuousImpedanceStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
	    }

        /// <summary>
        /// Logs every segment on one line each, adding the first sample counter when it is valid.
        /// </summary>
        private void _DebugLogSegments()
        {
            if(_segments == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            
            foreach (var segment in _segments)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }

                if (segment.IsFirstSampleCounterValid())
                {
                    sb.Append("Start time: " + segment.StartTime + ", End time: " + segment.EndTime + ", Duration: " + segment.Duration +
                              ", Sample counter: " + segment.FirstSampleCounter);
                }
                else
                {
                    sb.Append("Start time: " + segment.StartTime + ", End time: " + segment.EndTime + ", Duration: " + segment.Duration);
                }
            }

            _logger.Debug("Segments:\n" + sb.ToString());
        }

        /// <summary>
        /// Allocates dataSize times multiplier bytes, computed in long so the product cannot
        /// overflow. Above int.MaxValue the size is capped: 1,500,000,000 times 2 gives
        /// 3,000,000,000, so int.MaxValue is used.
        /// </summary>
        private byte[] _CreateNewByteArray(int dataSize, int multiplier)
        {
            long size = (long)dataSize * (long)multiplier;
            if (size > int.MaxValue)
            {
                _logger.Warn("Trying to create an out of range buffer, set to max value");
                return new byte[int.MaxValue];
            }
            return new byte[size];//multiples of data size
        }
    }
}
