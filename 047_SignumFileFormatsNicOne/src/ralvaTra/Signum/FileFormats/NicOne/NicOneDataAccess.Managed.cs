/*
 * Reads exam recordings through a native file wrapper and feeds them to the Signum data layer.
 * Opening allocates and constructs the wrapper, then performs the actual open on a dedicated STA
 * thread while the caller blocks for its result. Patient, exam, visit, segment, label and
 * event-type reads delegate to read helpers, and exam duration sums the native segment lengths.
 * Writing covers only events; packet streaming, creation and matrix reads throw
 * NotImplementedException. Private helpers translate native values: OLE dates, edit-flag bits,
 * sleep-stage codes and C strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.FileFormats.NicOne
{
	/// <summary>
	/// Carries the open arguments to the STA thread and the outcome back to the waiting caller.
	/// </summary>
	public class DataAccessParameters
	{
		public string file;

		public bool readOnly;

		public AutoResetEvent waitHandle;

		/// <summary>
		/// Set by the worker before waitHandle is signalled, so the caller may read it after
		/// WaitOne; stays false if the open throws.
		/// </summary>
		public bool result;

		public DataAccessParameters(string file, [MarshalAs(UnmanagedType.U1)] bool readOnly, AutoResetEvent waitHandle)
		{
			this.file = file;
			this.readOnly = readOnly;
			this.waitHandle = waitHandle;
		}
	}

	public partial class NicOneDataAccess : ADataAccessBase, IExamInfoProvider
	{
		public const string NicOneFileExtension = ".e";

		public const string NervusFileExtension = ".fenveza";

		/// <summary>
		/// Native wrapper used by the segment queries; _Open assigns it before the STA open runs.
		/// </summary>
		private unsafe CFenvezaFileWrapper* _pFile;

		private string _filePath;

		private LabelCollection _labelcollection;

		[return: MarshalAs(UnmanagedType.U1)]
		private bool _StaOpen(string path, [MarshalAs(UnmanagedType.U1)] bool readOnly)
		{
			AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
			Thread thread = new Thread(_ReOpen);
			// The open must run in a single-threaded apartment, so it gets its own thread rather
			// than the caller's.
			thread.SetApartmentState(ApartmentState.STA);
			DataAccessParameters dataAccessParameters = new DataAccessParameters(path, readOnly, autoResetEvent);
			thread.Start(dataAccessParameters);
			// _ReOpen signals this event in a finally block, so the wait ends whether the open
			// returns or throws.
			autoResetEvent.WaitOne();
			return dataAccessParameters.result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe override bool _Open(Guid examId, string path, [MarshalAs(UnmanagedType.U1)] bool readOnly, FileOptions? fileOptions)
		{
			try
			{
				// Allocates 8 bytes of native memory, into which the wrapper is then constructed.
				CFenvezaFileWrapper* memory = (CFenvezaFileWrapper*)Module1.@new(8u);
				CFenvezaFileWrapper* wrapper;
				try
				{
					// A null allocation leaves the wrapper null rather than constructing into it.
					wrapper = memory != null ? Module1.ConstructFileWrapper(memory) : null;
				}
				catch (Exception)
				{
					// If construction throws, the raw block is freed before rethrowing; the outer
					// catch then turns the failure into false.
					Module1.delete((void*)memory);
					throw;
				}
				_pFile = wrapper;
				return _StaOpen(path, readOnly);
			}
			catch (Exception)
			{
			}
			return false;
		}

		private void _ReOpen(object state)
		{
			DataAccessParameters dataAccessParameters = (DataAccessParameters)state;
			try
			{
				try
				{
					// Runs on the STA thread; the two-argument open overload's return value
					// becomes the caller's result.
					dataAccessParameters.result = _Open(dataAccessParameters.file, dataAccessParameters.readOnly);
					return;
				}
				catch (Exception)
				{
					return;
				}
			}
			finally
			{
				dataAccessParameters.waitHandle.Set();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool Open(string path)
		{
			// Opens read-only with an empty exam id.
			return Open(Guid.Empty, path, readOnly: true);
		}

		public override string FilePath => _filePath;

		public override void Append(IPacket packet)
		{
			throw new NotImplementedException();
		}

		public Signum.Data.Segments ReadSegments()
		{
			return _ReadSegments();
		}

		public LabelCollection ReadLabels()
		{
			return _ReadLabels();
		}

		public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
		{
			throw new NotImplementedException();
		}

		public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
		{
			// Only event collections and single events are written; other info types are ignored
			// without error.
			if (settings.InfoType == InfoTypes.EventCollectionInfo)
			{
				_WriteEvents((EventCollection)settings);
				return;
			}
			if (settings.InfoType == InfoTypes.EventInfo)
			{
				_WriteEvent((EventMarker)settings);
				return;
			}
		}

		public override void DeleteInfo(IInfoBase settings)
		{
			// Only single events can be deleted; other info types are ignored.
			if (settings.InfoType == InfoTypes.EventInfo)
			{
				EventMarker eventMarker = (EventMarker)settings;
				_DeleteEvent(eventMarker);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
		{
			// Reports no packet type as supported or appendable, matching Append throwing.
			canAppend = false;
			return false;
		}

		protected override TimeSpan _GetDataFrameDuration()
		{
			throw new NotImplementedException();
		}

		protected override void _OnDequeueBuffer()
		{
			throw new NotImplementedException();
		}

		public PatientInfo Patient => (PatientInfo)_ReadPatientInfo();

		public ExamInfo Exam => (ExamInfo)_ReadExamInfo();

		public VisitInfo Visit => (VisitInfo)_ReadVisitInfo();

		public string[] FileList
		{
			get
			{
				// The exam file comes first, followed by every file directly inside the video
				// directory if it exists.
				List<string> list = new List<string>();
				list.Add(_filePath);
				if (Directory.Exists(VideoDirectory))
				{
					string[] files = Directory.GetFiles(VideoDirectory, "*.*");
					list.AddRange(files);
				}
				return list.ToArray();
			}
		}

		public string FileName => Path.GetFileName(_filePath);

		/// <summary>
		/// Sums segment lengths in seconds; segments of 30.5 and 60 give 90.5 s, so 1 min 30.5 s.
		/// </summary>
		public TimeSpan Duration => TimeSpan.FromSeconds(_ExamDuration());

		protected override string _Create(Guid examId, string createByUser, string path, FileOptions? fileOptions, bool overwrite)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clamps to [min, max]; val 12 in [0, 10] gives 10, and -3 gives 0. Because Max runs last,
		/// min wins if min exceeds max.
		/// </summary>
		protected double _Validate(double val, double min, double max)
		{
			val = Math.Min(val, max);
			val = Math.Max(val, min);
			return val;
		}

		protected override void _OnWrite(IPacket packet)
		{
			throw new NotImplementedException();
		}

		protected override void _OnWriteSynchronusly(IPacket packet)
		{
			throw new NotImplementedException();
		}

		protected unsafe double _ExamDuration()
		{
			// With zero segments the loop is skipped and the duration is 0.
			int segmentCount = Module1.SegmentCount(_pFile);
			double totalSeconds = 0.0;
			for (int i = 0; i < segmentCount; i++)
			{
				totalSeconds += Module1.SegmentDuration(_pFile, i);
			}
			return totalSeconds;
		}

		protected override IInfoBase _ReadEventTypes()
		{
			return _ReadEventTypeInfo();
		}

		protected Signum.Data.EventType.EventEditType _ConvertEventEditType(int n1EditType)
		{
			// Example: 0x0A grants all three flags. 0x30 grants none, but 0x10 alone still grants
			// EventTypeEditable through the 0x20 check.
			Signum.Data.EventType.EventEditType eventEditType = default(Signum.Data.EventType.EventEditType);
			// Colour and default-caption editing are granted when bits 0x10 and 0x20 are clear.
			// (Colour and caption are edits of the event type, the filter group its palette
			// place, visibility a change of the marker.)
			// Filter group and visibility need bits 2 and 8 set. Other bits are ignored.
			if ((n1EditType & 0x10) == 0)
			{
				eventEditType |= Signum.Data.EventType.EventEditType.EventTypeEditable;
			}
			if ((n1EditType & 0x20) == 0)
			{
				eventEditType |= Signum.Data.EventType.EventEditType.EventTypeEditable;
			}
			if ((n1EditType & 2) != 0)
			{
				eventEditType |= Signum.Data.EventType.EventEditType.EventTypePalettable;
			}
			if ((n1EditType & 8) != 0)
			{
				eventEditType |= Signum.Data.EventType.EventEditType.EventMarkerChangeable;
			}
			return eventEditType;
		}

		protected override string _GetFileExtension()
		{
			return NicOneFileExtension;
		}

		protected override VideoSyncInfo _ReadVideoSyncInfo(VideoStreamType streamType)
		{
			return _ReadVideoSync();
		}

		protected override Signum.Data.Segments _GetSegments()
		{
			return _ReadSegments();
		}

		protected override string _GetVideoSubfolderName(string fenvezaFilePath)
		{
			// For "exam1.e" the video subfolder is "exam1".
			return Path.GetFileNameWithoutExtension(fenvezaFilePath);
		}

		private Signum.Data.Label _CreateLabel(string name, [MarshalAs(UnmanagedType.U1)] bool bipolar)
		{
			Signum.Data.Label label = new Signum.Data.Label();
			label.Name = name;
			// Every label gets a FENVEZA series description, differing only in the bipolar flag;
			// DefaultColor is 0.
			SeriesDescription seriesDescription = new SeriesDescription(SeriesDescriptions.FENVEZA);
			seriesDescription.Bipolar = bipolar;
			label.Description = seriesDescription;
			label.DefaultColor = 0u;
			return label;
		}

		private Guid _ConvertEventType(_GUID n1Type)
		{
			// Every native event type maps to Annotation; the argument is not read.
			return EventTypes.Annotation;
		}

		private DateTime _ConvertDate(double dDate, double dFraction)
		{
			// These bounds match the day range DateTime.FromOADate accepts; a day outside them
			// falls back to 0.
			if (dDate < -657435.0 || dDate > 2958466.0)
			{
				dDate = 0.0;
			}
			if (dFraction < 0.0 || dFraction > 1.0)
			{
				// The fraction is added as seconds, so it shifts the result by at most one second;
				// values outside [0, 1] are dropped.
				dFraction = 0.0;
			}
			DateTime dateTime = DateTime.FromOADate(dDate);
			return dateTime.AddSeconds(dFraction);
		}

		private unsafe string _Convert(char* bstr)
		{
			// Reads characters up to the first null terminator.
			return new string(bstr);
		}

		private unsafe string _ConvertFromWchar(char* str)
		{
			return new string(str);
		}

		private Signum.Data.SleepStageReview _GetSleepStage(byte value)
		{
			// Code 1 is REM and 5 is N1; 3 and 4 both map to N3; any value above 6 gives Und.
			switch (value)
			{
			case 0:
				return Signum.Data.SleepStageReview.Wake;
			case 1:
				return Signum.Data.SleepStageReview.Rem;
			case 2:
				return Signum.Data.SleepStageReview.N2;
			case 3:
			case 4:
				return Signum.Data.SleepStageReview.N3;
			case 5:
				return Signum.Data.SleepStageReview.N1;
			case 6:
				return Signum.Data.SleepStageReview.Artifact;
			default:
				return Signum.Data.SleepStageReview.Und;
			}
		}
	}
}
