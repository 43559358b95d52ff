/*
 * Ties a measurement tool id and name to an event type id, serializing them through private
 * fields. Each public setter returns early on an equal value and otherwise raises a change
 * notification through the base class's _SendPropertyChanged, including during construction.
 * Equality compares id, event type id, name and LastUpdated, while the hash uses only the id.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class MeasurementTool : SignumDataBase, ISettingsInfo, INamedInfo, ISyncable
	{
		[DataMember]
		private Guid _measurementToolId;
		[DataMember]
		private String _name;
		[DataMember]
		private Guid _eventTypeId;
		/// <summary>
		/// Left out of the serialized data when null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		private DateTime? _lastUpdated;

		public override string ToString()
		{
			return "MeasurementTool: " + Name;
		}

		public Guid MeasurementToolId
		{
			get { return _measurementToolId; }
			set
			{
				if (value == _measurementToolId)
					return;
				_measurementToolId = value;
				_SendPropertyChanged("MeasurementToolId");
			}
		}

		public Guid EventTypeId
		{
			get { return _eventTypeId; }
			set
			{
				if (value == _eventTypeId)
					return;
				_eventTypeId = value;
				_SendPropertyChanged("EventTypeId");
			}
		}

		public String Name
		{
			get { return _name; }
			set
			{
				if (value == _name)
					return;
				_name = value;
				_SendPropertyChanged("Name");
			}
		}


		/// <summary>
		/// Assigns through the setters, so a notification fires only for values that differ from
		/// the field defaults; an empty Guid id raises none.
		/// </summary>
		public MeasurementTool(Guid measurementToolId, String name, Guid eventTypeId)
		{
			MeasurementToolId = measurementToolId;
			Name = name;
			EventTypeId = eventTypeId;
		}

		#region IInfoBase
		public Guid InfoType
		{
			get { return InfoTypes.MeasurementToolInfo; }
		}

		/// <summary>
		/// Not serialized and not compared in Equals; nothing in this class assigns it.
		/// </summary>
		public EventType EventType { get; set; }

		public string UniqueId
		{
			get { return MeasurementToolId.ToString(); }
		}
		#endregion

		public override void SubscribeToChange()
		{
		}

		#region ISyncable

		public void PreApply()
		{

		}

		public DateTime? LastUpdated
		{
			get { return _lastUpdated; }
			set { _lastUpdated = value; }
		}

		Guid ISyncable.UniqueId
		{
			get { return MeasurementToolId; }
			set { }
		}
		#endregion

		public override bool Equals(object obj)
		{
			var other = obj as MeasurementTool;
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Makes a subclass instance unequal to a base instance even when all fields match.
			if (GetType() != other.GetType())
				return false;

			if (_measurementToolId != other._measurementToolId)
				return false;
			if (_eventTypeId != other._eventTypeId)
				return false;
			if (!Toolbox.Utils.Tools.IsEqualHelper(_name, other._name))
				return false;
			if (LastUpdated != other.LastUpdated)
				return false;
			return true;
		}

		/// <summary>
		/// Equal tools always share an id, so hashing only the id stays consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return _measurementToolId.GetHashCode();
		}
	}
}
