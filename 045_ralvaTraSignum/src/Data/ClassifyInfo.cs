using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
	/// <summary>
	/// Used to report the progress of the classification made by ClassifyPacket.
	/// </summary>
	[DataContract]
	public class ClassifyInfo : SignumDataBase, IInfoBase
	{
		[DataMember]
		private double _classifyProgress;

		/// <summary>
		/// The field is left out of the serialized form when null. No member here ever assigns it,
		/// so a reader must handle null.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		private EventMarker[] _classifiedEvents;

		[DataMember]
		private string _error;

		/// <summary>
		/// Progress is expected between zero and one. A non-null error marks the classification as
		/// failed, whatever the progress value.
		/// </summary>
		public ClassifyInfo(double progress, string error)
		{
			ClassifyProgress = progress;
			Error = error;
		}

		/// <summary>
		/// Progress of classification. Ranges from zero to one, one is 100% done.
		/// </summary>
		public double ClassifyProgress
		{
			get { return _classifyProgress; }
			private set { _classifyProgress = value; }
		}

		/// <summary>
		/// Used to report the events classified/located so far. As the classify
		/// algorithm runs and more events are found, this variable holds the list
		/// of events found so far.
		/// </summary>
		public EventMarker[] ClassifiedEvents
		{
			get { return _classifiedEvents; }
		}

		/// <summary>
		/// Reports errors that occured when classifying. If this value is not null,
		/// then the classification failed and the resulting event list is not
		/// valid. The event list is not complete if error is not null.
		/// </summary>
		public string Error
		{
			get { return _error; }
			private set { _error = value; }
		}

		#region IInfoBase Members

		public Guid InfoType
		{
			get { return InfoTypes.ClassifyInfo; }
		}

		public string UniqueId
		{
			// A fresh id is returned on every read, so two reads of the same object never match.
			// Callers cannot use it to recognise repeated reports.
			get { return System.Guid.NewGuid().ToString(); }
		}

		#endregion
	}
}
