using System;
using System.IO;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.FileFormats.NicOne
{
	/// <summary>
	/// The half of NicOneDataAccess that talks to the native NicoletOne reader (_pFile): opening,
	/// segments, channels and the exam information, as far as the reader gives them. Sample data,
	/// patient details and events are not handed out by the reader here, so they come back empty.
	/// </summary>
	public partial class NicOneDataAccess
	{
		private bool _readOnly = true;

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private unsafe bool _Open(string path, bool readOnly)
		{
			_filePath = path;
			_readOnly = readOnly;
			return Module1.Open(_pFile, path, readOnly);
		}

		public override bool IsReadOnly => _readOnly;

		public unsafe override int ChannelCount => _pFile == null ? 0 : Module1.ChannelCount(_pFile);

		public bool HasVideo => Directory.Exists(VideoDirectory);

		public unsafe override void Close()
		{
			if (_pFile != null)
			{
				Module1.Close(_pFile);
				Module1.delete(_pFile);
				_pFile = null;
			}
			_labelcollection = null;
		}

		/// <summary>
		/// One segment per recorded block, from its start for its duration.
		/// </summary>
		protected unsafe override Segments _ReadSegments()
		{
			var segments = new Segments();
			int count = _pFile == null ? 0 : Module1.SegmentCount(_pFile);
			for (int i = 0; i < count; i++)
			{
				Module1.SegmentStart(_pFile, i, out double date, out double fraction);
				var start = _ConvertDate(date, fraction);
				segments.Add(new Segment(start, start.AddSeconds(Module1.SegmentDuration(_pFile, i))));
			}
			return segments;
		}

		protected unsafe override LabelCollection _ReadLabels()
		{
			if (_labelcollection == null)
			{
				_labelcollection = new LabelCollection();
				for (int i = 0; i < ChannelCount; i++)
				{
					_labelcollection.Add(_CreateLabel(Module1.ChannelName(_pFile, i), false));
				}
			}
			return _labelcollection;
		}

		protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
		{
			packet = null;
		}

		public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
		{
			return new AsRecordedMontageCollection();
		}

		protected override IInfoBase _ReadPatientInfo()
		{
			return new PatientInfo();
		}

		protected override IInfoBase _ReadVisitInfo()
		{
			return new VisitInfo();
		}

		protected override IInfoBase _ReadExamInfo()
		{
			return new ExamInfo { ExamId = ExamId, Path = _filePath, Duration = _ExamDuration(), OriginalDuration = _ExamDuration() };
		}

		private IInfoBase _ReadEventTypeInfo()
		{
			return new EventTypes();
		}

		private VideoSyncInfo _ReadVideoSync()
		{
			return new VideoSyncInfo();
		}

		/// <summary>
		/// The reader keeps no events of ours, so writing and deleting events is refused.
		/// </summary>
		private void _WriteEvents(EventCollection events)
		{
			throw new NotSupportedException("NicoletOne events are read only");
		}

		private void _WriteEvent(EventMarker eventMarker)
		{
			throw new NotSupportedException("NicoletOne events are read only");
		}

		private void _DeleteEvent(EventMarker eventMarker)
		{
			throw new NotSupportedException("NicoletOne events are read only");
		}
	}
}
