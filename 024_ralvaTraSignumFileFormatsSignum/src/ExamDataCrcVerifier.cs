using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.DataIntegrity
{
	/// <summary>
	/// Keeps one CRC file per segment next to the exam file ("&lt;exam&gt;.&lt;segment start ticks&gt;.crc"),
	/// with a 16-byte entry per stored chunk of at most one second: chunk start (DateTime.ToBinary),
	/// sample data length and CRC-32 of the sample data. A finalized exam gets no new entries.
	/// </summary>
	public class ExamDataCrcVerifier
	{
		private const string _crcExtension = ".crc";
		private const int _entrySize = 16;
		private readonly string _examFilePath;
		private readonly bool _isFinalized;

		public struct CrcEntry
		{
			public DateTime Timestamp;
			public int DataLength;
			public uint Crc32;
		}

		public class SegmentCrcFileInfo
		{
			public DateTime SegmentStartTime { get; set; }
			public string FilePath { get; set; }
			public int EntryCount { get; set; }
		}

		public ExamDataCrcVerifier(string examFilePath, bool isFinalized)
		{
			_examFilePath = examFilePath;
			_isFinalized = isFinalized;
		}

		/// <summary>Seconds of data one entry covers.</summary>
		public static double GetCrcChunkDuration()
		{
			return 1.0;
		}

		public CrcEntry? WriteCrcEntry(DateTime segmentStartTime, StoragePacket packet)
		{
			if (_isFinalized || packet == null)
			{
				return null;
			}

			var entry = new CrcEntry { Timestamp = packet.Timestamp, DataLength = packet.GetTotalSampleDataSize(), Crc32 = packet.ComputeSampleDataCrc32() };
			using (var stream = new FileStream(_GetCrcFilePath(segmentStartTime), FileMode.Append, FileAccess.Write, FileShare.Read))
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(entry.Timestamp.ToBinary());
				writer.Write(entry.DataLength);
				writer.Write(entry.Crc32);
			}
			return entry;
		}

		/// <summary>
		/// Entries that start inside [start, start + duration), in time order; unverifiedDuration is
		/// the part of the range they don't cover.
		/// </summary>
		public List<CrcEntry> ReadCrcEntriesInRange(DateTime segmentStartTime, DateTime start, double durationSeconds, out double unverifiedDuration)
		{
			var end = start.AddSeconds(durationSeconds);
			var entries = _ReadEntries(_GetCrcFilePath(segmentStartTime)).Where(e => e.Timestamp >= start && e.Timestamp < end).OrderBy(e => e.Timestamp).ToList();
			unverifiedDuration = Math.Max(0.0, durationSeconds - entries.Count * GetCrcChunkDuration());
			return entries;
		}

		/// <summary>
		/// The smaller of desiredStep and the time from currentTime that consecutive entries cover;
		/// zero when no entry covers currentTime.
		/// </summary>
		public TimeSpan GetDesiredRangeFromVerification(DateTime segmentStartTime, DateTime currentTime, TimeSpan desiredStep)
		{
			var chunk = TimeSpan.FromSeconds(GetCrcChunkDuration());
			DateTime coveredUntil = currentTime;
			foreach (var entry in _ReadEntries(_GetCrcFilePath(segmentStartTime)).OrderBy(e => e.Timestamp))
			{
				if (entry.Timestamp <= coveredUntil && entry.Timestamp + chunk > coveredUntil)
				{
					coveredUntil = entry.Timestamp + chunk;
				}
			}
			var covered = coveredUntil - currentTime;
			return covered < desiredStep ? covered : desiredStep;
		}

		public List<SegmentCrcFileInfo> GetCrcFileInfo()
		{
			var infos = new List<SegmentCrcFileInfo>();
			foreach (var file in _GetCrcFiles())
			{
				var ticks = Path.GetExtension(Path.GetFileNameWithoutExtension(file)).TrimStart('.');
				if (long.TryParse(ticks, NumberStyles.Integer, CultureInfo.InvariantCulture, out var binary))
				{
					infos.Add(new SegmentCrcFileInfo { SegmentStartTime = DateTime.FromBinary(binary), FilePath = file, EntryCount = (int)(new FileInfo(file).Length / _entrySize) });
				}
			}
			return infos;
		}

		public void DeleteAllCrcFiles()
		{
			foreach (var file in _GetCrcFiles())
			{
				File.Delete(file);
			}
		}

		private string _GetCrcFilePath(DateTime segmentStartTime)
		{
			return Path.ChangeExtension(_examFilePath, null) + "." + segmentStartTime.ToBinary().ToString(CultureInfo.InvariantCulture) + _crcExtension;
		}

		private string[] _GetCrcFiles()
		{
			var directory = Path.GetDirectoryName(Path.GetFullPath(_examFilePath));
			return Directory.GetFiles(directory, Path.GetFileNameWithoutExtension(_examFilePath) + ".*" + _crcExtension);
		}

		private static List<CrcEntry> _ReadEntries(string crcFilePath)
		{
			var entries = new List<CrcEntry>();
			if (!File.Exists(crcFilePath))
			{
				return entries;
			}

			using (var reader = new BinaryReader(new FileStream(crcFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				while (reader.BaseStream.Length - reader.BaseStream.Position >= _entrySize)
				{
					entries.Add(new CrcEntry { Timestamp = DateTime.FromBinary(reader.ReadInt64()), DataLength = reader.ReadInt32(), Crc32 = reader.ReadUInt32() });
				}
			}
			return entries;
		}
	}

	/// <summary>
	/// CRC-32 (IEEE 802.3) of the sample data of a storage packet.
	/// </summary>
	public static class StoragePacketCrcExtensions
	{
		private static readonly uint[] _table = Enumerable.Range(0, 256).Select(n =>
		{
			uint c = (uint)n;
			for (int k = 0; k < 8; k++)
			{
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			}
			return c;
		}).ToArray();

		public static int GetTotalSampleDataSize(this StoragePacket packet)
		{
			return packet.GetSampleDataOnly().Length;
		}

		public static uint ComputeSampleDataCrc32(this StoragePacket packet)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (var b in packet.GetSampleDataOnly())
			{
				crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return ~crc;
		}
	}
}
