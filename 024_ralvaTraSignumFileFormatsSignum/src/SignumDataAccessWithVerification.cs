using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using ralvaTra.Signum.DataIntegrity;

namespace ralvaTra.Signum.FileFormats.Signum
{
	/// <summary>
	/// Adds a CRC record for each one-second frame of stored data and checks read data against
	/// those records. CRC failures are logged and never stop the base read or write.
	/// </summary>
	public class SignumDataAccessWithVerification : SignumDataAccess
	{
		private ExamDataCrcVerifier _crcVerifier;
		/// <summary>
		/// Frame length that each CRC entry covers. Shorter packets are padded up to this before
		/// writing.
		/// </summary>
		private TimeSpan _verificationFrameDuration = TimeSpan.FromSeconds( 1.0 );
		/// <summary>
		/// Total seconds of missing CRC entries that verification tolerates before it fails.
		/// </summary>
		private double _allowedGapInCrcDataSeconds = 1.0;

		public SignumDataAccessWithVerification() : base()
		{
		}

		protected override string _Create( Guid examId, string createByUser, string path,
			FileOptions? fileOptions, bool overwrite )
		{
			// First create the Signum file normally
			path = base._Create( examId, createByUser, path, fileOptions, overwrite );

			// Get the isFinalized status
			bool isFinalized = _GetIsFinalized();

			// Initialize the CRC verifier
			_crcVerifier = new ExamDataCrcVerifier( this.FilePath, isFinalized );

			// Returns FilePath rather than the path the base returned, so the verifier and the
			// caller see the same path.
			return this.FilePath;
		}

		protected override bool _Open( Guid examId, string path, bool readOnly, FileOptions? fileOptions = null )
		{
			bool result = base._Open( examId, path, readOnly, fileOptions );

			if( result )
			{
				// A verifier that fails to start only leaves _crcVerifier null, and the file still
				// opens. Verification then reports true and writes skip CRCs.
				try
				{
					// Initialize the CRC verifier
					bool isFinalized = _GetIsFinalized();
					_crcVerifier = new ExamDataCrcVerifier( this.FilePath, isFinalized );
				}
				catch( Exception ex )
				{
					_logger.Error( "Error openin crcVerifier", ex );
				}
			}

			return result;
		}

		public override void Close()
		{
			base.Close();
			_crcVerifier = null;
		}

		// Extend this method to write CRC data along with packet data
		protected override void _WritePacketToFile( StoragePacket packet )
		{
			// Short frames are zero-filled to one second so every stored frame lines up with
			// exactly one CRC entry. For example, a 0.4 s packet is stored as 1 s of data.
			if( packet != null && packet.Duration < _verificationFrameDuration )
			{
				_logger.Warn( $"Appending frame of duration {packet.Duration} which is shorter than the data frame duration {_verificationFrameDuration}" );
				packet.FillDataFrameWithZeros( _verificationFrameDuration );
			}

			// The CRC is written after the packet so the entry describes data already in the file.
			base._WritePacketToFile( packet );

			// Write CRC data after the packet is written
			_WriteCrcForPacket( packet );
		}

		private bool _GetSegmentStartTime( DateTime timestamp, out DateTime segmentStartTime )
		{
			segmentStartTime = DateTime.MinValue;
			try
			{
				var segment = base.Segments.GetStartTime( timestamp );
				segmentStartTime = segment;
				return true;
			}
			catch( Exception e )
			{
				_logger.Error( $"Failed to get segment start time for timestamp {timestamp:o}", e );
				return false;
			}
		}

		// Get information about all CRC files in the directory
		public List<ExamDataCrcVerifier.SegmentCrcFileInfo> GetCrcFileInfo()
		{
			try
			{
				if( _crcVerifier == null )
				{
					_logger.Warn( "CRC verifier not initialized" );
					return new List<ExamDataCrcVerifier.SegmentCrcFileInfo>();
				}

				return _crcVerifier.GetCrcFileInfo();
			}
			catch( Exception e )
			{
				_logger.Error( "Failed to get CRC file info", e );
				return new List<ExamDataCrcVerifier.SegmentCrcFileInfo>();
			}
		}

		// Delete all CRC files (useful for cleanup or force reverification)
		public void DeleteCrcFiles()
		{
			try
			{
				if( _crcVerifier != null )
				{
					_crcVerifier.DeleteAllCrcFiles();
				}
			}
			catch( Exception e )
			{
				_logger.Error( "Failed to delete CRC files", e );
			}
		}

		private void _WriteCrcForPacket( StoragePacket packet )
		{
			var newCrcEntries = new List<ExamDataCrcVerifier.CrcEntry>();
			try
			{
				// Nothing is recorded until a segment exists, since entries are keyed by segment
				// start time.
				if( _crcVerifier == null || Segments == null || Segments.Count == 0 )
				{
					return;
				}

				// Get the current segment
				var currentSegment = Segments.Last();

				// Entries go under the last segment, on the basis that appends always extend the
				// newest segment.
				DateTime segmentStartTime = currentSegment.StartTime;

				if( packet.Duration <= _verificationFrameDuration )
				{
					var crcEntry = _crcVerifier.WriteCrcEntry( segmentStartTime, packet );
					if( crcEntry.HasValue )
					{
						newCrcEntries.Add( crcEntry.Value );
					}
				}
				else
				{
					// Chunk the packet up into 1 second chunks
					var chunker = packet;
					// Long packets are split into one-second pieces, each getting its own entry. A
					// 3.5 s packet gives entries for 1, 1, 1 and 0.5 s.
					var nextChunk = chunker.Split( TimeSpan.FromSeconds( 1.0 ), out var remainder );
					while( nextChunk != null && nextChunk.Duration > TimeSpan.Zero )
					{
						var crcEntry = _crcVerifier.WriteCrcEntry( segmentStartTime, nextChunk );
						if( crcEntry.HasValue )
						{
							newCrcEntries.Add( crcEntry.Value );
						}

						if( remainder != null && remainder.Duration > TimeSpan.Zero )
						{
							nextChunk = remainder.Split( TimeSpan.FromSeconds( 1.0 ), out remainder );
						}
						else
						{
							nextChunk = null;
						}
					}
				}

				// The read-back check costs a full re-read of the packet, so it runs only when
				// debug logging is on.
				if( _logger.IsDebugEnabled )
				if( newCrcEntries != null && newCrcEntries.Count > 0 )
				{
					try
					{
						// Add detailed validation logging
						_Read( packet.Timestamp, packet.Duration.TotalSeconds, null, out IPacket readBack );
						var readPacket = readBack as StoragePacket;

						// Verify what we just wrote matches what we're about to verify
						if( !_VerifyPacketAgainstCrcEntries( readPacket, newCrcEntries, out var remainingUnverified ) )
						{
							_logger.Error( $"Immediate verification failed for packet at {packet.Timestamp:o}, duration {packet.Duration}s" );
						}
						else if( remainingUnverified > 0.001 )
						{
							_logger.Warn(
								$"Partial verification for packet at {packet.Timestamp:o}: {remainingUnverified}s not verified" );
						}
						else
						{
							_logger.Debug( $"Immediate verification successful for packet at {packet.Timestamp:o}" );
						}
					}
					catch( Exception ex )
					{
						_logger.Error( $"Error during immediate verification for packet at {packet.Timestamp:o}", ex );
					}
				}
			}
			catch( Exception e )
			{
				_logger.Error( "Failed to write CRC data for packet verification", e );
			}
		}

		/// <summary>
		/// Verifies the beginning of a packet against its CRC entries and calculates remaining unverified data
		/// </summary>
		private bool _VerifyPacketAgainstCrcEntries( StoragePacket packet,
			List<ExamDataCrcVerifier.CrcEntry> crcEntries, out double remainingUnverified )
		{
			// Checks consecutive CRC-sized chunks from the start of the packet. It returns false
			// if any chunk mismatches, and it also gives the seconds left uncovered.
			remainingUnverified = 0;

			try
			{
				if( packet == null || crcEntries == null || crcEntries.Count == 0 )
					return false;

				var remainingPacket = packet.Clone() as StoragePacket;
				bool allSuccess = true;
				double verifiedSeconds = 0;

				// Each CRC entry covers crcChunkDuration seconds of data
				double crcChunkDuration = ExamDataCrcVerifier.GetCrcChunkDuration();

				foreach( var crcEntry in crcEntries )
				{
					if( remainingPacket == null || remainingPacket.Duration <= TimeSpan.Zero )
						break;

					// Use the standard CRC chunk duration for splitting
					var durationToSplit = TimeSpan.FromSeconds( crcChunkDuration );

					var splitResult = remainingPacket.Split( durationToSplit, out var remainder );

					bool entryMatches = _CompareCrcEntryToPacket( crcEntry, splitResult );
					if( !entryMatches )
					{
						allSuccess = false;
					}
					else
					{
						// Only matching chunks count as verified, so a mismatch adds to
						// remainingUnverified as well as failing the check.
						verifiedSeconds += crcChunkDuration;
					}

					remainingPacket = remainder;
				}

				// Calculate how much of the packet wasn't verified
				remainingUnverified = packet.Duration.TotalSeconds - verifiedSeconds;
				return allSuccess;
			}
			catch( Exception ex )
			{
				_logger.Error( "Error verifying packet against CRC entries", ex );
				return false;
			}
		}

		/// <summary>
		/// Returns true when verification is not possible (no verifier, no segment, no entries), so
		/// only actual mismatches, excess gaps or errors give false.
		/// </summary>
		public override bool VerifyExamDataIntegrity( StoragePacket packet, out double remainingUnverifiedSeconds )
		{
			remainingUnverifiedSeconds = 0;

			try
			{
				if( packet == null )
				{
					_logger.Error( "Packet is null" );
					return false;
				}

				if( _crcVerifier == null )
				{
					_logger.Warn( "CRC verifier not initialized" );
					// If verifier is not initialized, we can't verify - this might be okay
					// if we're opening a file that wasn't written by this data access layer.
					// So we return true and let the caller decide what to do with that.
					return true;
				}

				// Get segment start time
				if( !_GetSegmentStartTime( packet.Timestamp, out var segmentStartTime ) )
				{
					_logger.Warn(
						$"Could not find segment for timestamp {packet.Timestamp:o}" );
					// If we can't find a segment, we can't verify - this might be okay
					// because we might be opening a file that wasn't written by this data access layer.
					return true; // Don't fail verification in this case
				}

				// Read CRC entries for the packet's time range and get unverified duration
				var crcEntries = _crcVerifier.ReadCrcEntriesInRange(
					segmentStartTime,
					packet.Timestamp,
					packet.Duration.TotalSeconds,
					out double unverifiedDuration );

				if( crcEntries == null || crcEntries.Count == 0 )
				{
					_logger.Warn(
						$"No CRC entries found for packet at {packet.Timestamp:o}, duration {packet.Duration}s" );
					// If we can't find any CRC entries, we can't verify - this might be okay
					// because we might be opening a file that wasn't written by this data access layer.
					// So we return true and let the caller decide what to do with that.
					return true; // Don't fail verification in this case
				}

				// Handle unverified duration
				if( unverifiedDuration > 0 )
				{
					var lastCrc = crcEntries.Last();
					double coveredByCrc = (lastCrc.Timestamp.AddSeconds( ExamDataCrcVerifier.GetCrcChunkDuration() ) - crcEntries.First().Timestamp).TotalSeconds;
					_logger.Info(
						$"Only {coveredByCrc}s of CRC data available for {packet.Duration.TotalSeconds}s packet at {packet.Timestamp:o}" );
					// Uncovered seconds are passed back to the caller, but the covered part is
					// still checked below.
					remainingUnverifiedSeconds = unverifiedDuration;

					// We can still verify what's covered by CRCs
				}

				// Make a copy of the packet to avoid modifying the original
				var remainingPacket = packet.Clone() as StoragePacket;
				var firstCrcIndex = crcEntries.First().Timestamp;
				// If the first CRC entry starts AFTER this packet, skip the uncovered beginning
				if (firstCrcIndex > packet.Timestamp)
				{
					TimeSpan skipDuration = firstCrcIndex - packet.Timestamp;
					//skip this part because we don't have CRC for it
					_logger.Info($"Skipping {skipDuration.TotalSeconds}s before CRC coverage start at {firstCrcIndex:o} (mid-segment CRC start)");
					// For example, a packet at 10:00:00 whose first entry is at 10:00:02 drops its
					// first 2 s before the comparisons, keeping chunk and entry timestamps
					// aligned.
					remainingPacket.Split(skipDuration, out var restOfPacket);
					remainingPacket = restOfPacket;
				}

				bool allEntriesValid = true;
				double totalGapDurationSeconds = 0;

				// Each CRC entry covers crcChunkDuration seconds of data
				var expectedTimestamp = firstCrcIndex;

				// Entries are assumed to be in time order. Each one should start where the
				// previous chunk ended.
				foreach( var crcEntry in crcEntries )
				{
					if( remainingPacket == null || remainingPacket.Duration <= TimeSpan.Zero )
					{
						_logger.Warn( "Ran out of packet data while verifying" );
						break;
					}
					
					// Check for gaps between CRC entries
					if( crcEntry.Timestamp > expectedTimestamp )
					{
						// For example, entries at 5 s and 8 s leave a 2 s gap (6 s to 8 s). With
						// the 1 s tolerance, verification fails.
						TimeSpan gapDuration = crcEntry.Timestamp - expectedTimestamp;
						totalGapDurationSeconds += gapDuration.TotalSeconds;
						
						_logger.Warn(
							$"Gap in CRC entries detected: Missing CRC data from {expectedTimestamp:o} to {crcEntry.Timestamp:o} (gap: {gapDuration.TotalSeconds}s, total: {totalGapDurationSeconds}s)" );
						
						// Check if total gap exceeds allowed tolerance
						if( totalGapDurationSeconds > _allowedGapInCrcDataSeconds )
						{
							_logger.Error(
								$"Total gap in CRC data ({totalGapDurationSeconds}s) exceeds allowed tolerance ({_allowedGapInCrcDataSeconds}s), failing verification" );
							allEntriesValid = false;
							break;
						}
						
						// Skip the packet part that doesn't have CRC coverage
						remainingPacket.Split( gapDuration, out var afterGap );
						remainingPacket = afterGap;
					}

					// Use the standard CRC chunk duration for splitting
					double crcChunkDuration = ExamDataCrcVerifier.GetCrcChunkDuration();
					var durationToSplit = TimeSpan.FromSeconds( crcChunkDuration );

					if( remainingPacket == null || remainingPacket.Duration <= TimeSpan.Zero )
					{
						break;
					}

					var splitResult = remainingPacket.Split( durationToSplit, out var remainder );

					// Compare CRC and metadata with the packet data
					bool valid = _CompareCrcEntryToPacket( crcEntry, splitResult );
					if( !valid )
					{
						allEntriesValid = false;
						// Continue checking other entries to get a complete picture, rather than failing immediately
					}

					// Update expected timestamp for next iteration
					expectedTimestamp = crcEntry.Timestamp.AddSeconds( ExamDataCrcVerifier.GetCrcChunkDuration() );
					remainingPacket = remainder;
				}

				if( !allEntriesValid )
				{
					_logger.Error( $"CRC verification failed for packet at {packet.Timestamp:o}" );
				}

				return allEntriesValid;
			}
			catch( Exception ex )
			{
				_logger.Error( $"Error verifying exam data integrity at {packet.Timestamp:o}", ex );
				// Return false because an error means we couldn't verify - the caller
				// will handle re-verification if needed.
				return false;
			}
		}

		/// <summary>
		/// Returns TimeSpan.Zero when no verifier exists or the lookup throws.
		/// </summary>
		public override TimeSpan GetDesiredRangeFromVerification( DateTime segmentStartTime, DateTime currentTime,
			TimeSpan desiredStep )
		{
			try
			{
				if( _crcVerifier == null )
				{
					_logger.Warn( "CRC verifier not initialized" );
					return TimeSpan.Zero;
				}

				return _crcVerifier.GetDesiredRangeFromVerification( segmentStartTime, currentTime, desiredStep );
			}
			catch( Exception e )
			{
				_logger.Error( "Failed to get data range from verification", e );
				return TimeSpan.Zero;
			}
		}

		public override bool HasExamDataVerificationInfo( DateTime segmentStartTime )
		{
			try
			{
				if( _crcVerifier == null )
				{
					_logger.Warn( "CRC verifier not initialized" );
					return false;
				}

				// Matches the segment start time exactly, so the DateTime must be equal to the
				// tick.
				bool hasInfo = _crcVerifier.GetCrcFileInfo().FirstOrDefault( x => x.SegmentStartTime == segmentStartTime ) != null;

				if( hasInfo )
					_logger.Debug( $"Found crc verification file for segment starting at {segmentStartTime:o}" );
				else
					_logger.Debug( $"Could not find crc verification file for segment starting at {segmentStartTime:o}" );

				return hasInfo;
			}
			catch( Exception e )
			{
				_logger.Error( "Failed to get data range from verification", e );
				return false;
			}
		}


		/// <summary>
		/// Compares a CRC entry to a StoragePacket that has already been split to the appropriate chunk size
		/// </summary>
		/// <returns>True if the CRC and data length match, false otherwise</returns>
		private bool _CompareCrcEntryToPacket( 
			ExamDataCrcVerifier.CrcEntry crcEntry, 
			StoragePacket packet )
		{
			// Check if timestamps match
			if( packet.Timestamp != crcEntry.Timestamp )
			{
				_logger.Error( $"Timestamp mismatch: Expected {crcEntry.Timestamp:o}, got {packet.Timestamp:o}" );
				return false;
			}

			int totalDataSize = packet.GetTotalSampleDataSize();

			// An empty chunk counts as a failure even if the entry records zero length.
			if( totalDataSize == 0 )
			{
				_logger.Error( $"Chunk at {packet.Timestamp:o} has no data" );
				return false;
			}

			if( totalDataSize != crcEntry.DataLength )
			{
				_logger.Error( $"Data length mismatch at {packet.Timestamp:o}: Expected {crcEntry.DataLength}, got {totalDataSize}" );
				return false;
			}

			uint actualCrc = packet.ComputeSampleDataCrc32();

			if( actualCrc != crcEntry.Crc32 )
			{
				_logger.Error( $"CRC mismatch at {packet.Timestamp:o}: Expected {crcEntry.Crc32:X8}, got {actualCrc:X8}" );
				return false;
			}

			return true;
		}
	}
}
