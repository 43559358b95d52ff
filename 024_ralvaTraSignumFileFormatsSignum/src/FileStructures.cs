/*
 * Defines fixed-layout records for segments and video sync points in a structured file, each
 * tagged with a GUID for its record kind. A segment record becomes a plain Segment or a
 * PruneSegment, depending on its prune fields, and CopyFrom builds the record back from a segment.
 * Sync records round-trip a VideoFENVEZASyncPoint: times are stored as DateTime.ToBinary values
 * and the video position as seconds.
 */
using System.Runtime.InteropServices;
using System;
using ralvaTra.Signum.Data;
using Toolbox.StructuredFile;

namespace ralvaTra.Signum.FileFormats.Signum
{
	#region Guids
	/// <summary>
	/// StructGuid holds the tag stored in a record, while MyID returns the fixed GUID for the
	/// record type.
	/// </summary>
	internal class FileStructGuids
	{
		#region GuidName Uses
		static internal Guid SegmentStructGuid = Guid.Parse("E0C692FB-D3EB-474D-9F4D-1A24274544DC");
		static internal Guid SyncStructGuid = Guid.Parse("{4D3AE845-1964-430E-87CC-F4C83C7F1955}");
		#endregion
	} //FileStructGuids
	#endregion

	#region Segments

	/// <summary>
	/// With Pack = 1 there is no padding between fields, so the record's byte layout is the field
	/// sizes in declaration order, then 112 reserved bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SegmentStruct : IFileStructure
	{
		internal Guid _segmentStructGuid;
		internal long _startTime;
		internal long _endTime;
		internal int _pruneType;
		internal int _pruneVideoType;
		internal ulong _first_sample_counter;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 112)]
		public byte[] RESERVEDBYTES;

		public Guid StructGuid { get { return _segmentStructGuid; } set { _segmentStructGuid = value; } }
		public Guid MyID { get { return FileStructGuids.SegmentStructGuid; } }
		public Segment Segment
		{
			get
			{
				// If both prune fields are zero, the record is a plain segment that keeps its
				// first sample counter. Any non-zero value yields a PruneSegment, which is built
				// without the counter.
				if (this._pruneType == 0 && this._pruneVideoType == 0)
					return new Segment(DateTime.FromBinary(this._startTime), DateTime.FromBinary(this._endTime), this._first_sample_counter);
				else
					return new PruneSegment(DateTime.FromBinary(this._startTime), DateTime.FromBinary(this._endTime), (ralvaTra.Patient.Data.PruneTypes)this._pruneType, (ralvaTra.Patient.Data.PruneVideoTypes)this._pruneVideoType);
			}
		}

		public static SegmentStruct CopyFrom(Segment segment)
		{
			SegmentStruct ss = new SegmentStruct();
			ss._segmentStructGuid = FileStructGuids.SegmentStructGuid;
			ss._startTime = segment.StartTime.ToBinary();
			ss._endTime = segment.EndTime.ToBinary();
			ss._first_sample_counter = segment.FirstSampleCounter;

			// A plain Segment leaves both prune fields at their default of 0, so reading the
			// record back gives a plain Segment again.
			var seg = segment as PruneSegment;
			if (seg == null)
				return ss;

			ss._pruneType = (int)seg.PruneType;
			// A missing PruneVideoType is stored as the enum default value, 0.
			ss._pruneVideoType = (int)seg.PruneVideoType.GetValueOrDefault();

			return ss;
		}
	} //SegmentStruct
	#endregion

	#region Sync

	public struct SyncStruct : IFileStructure
	{
		internal Guid _structGuid;

		internal double _videoPosition;
		internal long _pcPosition;
		internal long _fenvezaPosition;
		internal bool _isGoodSyncPoint;

		/// <summary>
		/// ByValTStr marshals the name into a fixed 256-character buffer, so longer names are cut
		/// off when marshalled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		internal string _videoFileName;

		//Multistream
		internal ushort _streamNo;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
		byte[] _RESERVED;

		public Guid MyID { get { return FileStructGuids.SyncStructGuid; } }
    public Guid StructGuid { get { return this._structGuid; } set { this._structGuid = value; } }

    /// <summary>
    /// DateTime.ToBinary keeps the DateTime's Kind, so DateTime.FromBinary in SyncPoint restores
    /// the same times. The TimeSpan is stored as a double number of seconds.
    /// </summary>
    internal static SyncStruct CopyFrom(VideoFENVEZASyncPoint point)
		{
			SyncStruct ss = new SyncStruct();

			//Multistream
			ss._streamNo = point.StreamNo;

			ss._fenvezaPosition = point.FENVEZAPosition.ToBinary();
			ss._isGoodSyncPoint = point.IsGoodSyncPoint;
			ss._pcPosition = point.PcPosition.ToBinary();
			ss._structGuid = FileStructGuids.SyncStructGuid;
			ss._videoFileName = point.VideoFileName;
			ss._videoPosition = point.VideoPosition.TotalSeconds;

			return ss;
		}

		/// <summary>
		/// Reverses CopyFrom field by field, including the stream number.
		/// </summary>
		internal VideoFENVEZASyncPoint SyncPoint
		{
			get
			{
				//Multistream
				return new VideoFENVEZASyncPoint(DateTime.FromBinary(this._fenvezaPosition), this._isGoodSyncPoint, DateTime.FromBinary(this._pcPosition), TimeSpan.FromSeconds(this._videoPosition), this._videoFileName, _streamNo);
			}
		}
	}
	#endregion
} //ns
