/*
 * Defines the Entity Framework entity for an application type keyed by an int, with a factory for
 * its two non-nullable scalars and change-reporting setters like those on PatientApplication.
 * UniqueId turns the int key into a Guid so this type can offer a Guid identity too.
 */
namespace ralvaTra.Patient.Data
{
	using System;
	using System.Data.Objects.DataClasses;
	using System.Runtime.Serialization;

	[DataContract(IsReference = true)]
	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="PatientApplicationType")]
	public class PatientApplicationType : EntityObject, ISyncable
	{
		public static PatientApplicationType CreatePatientApplicationType(global::System.Int32 patientApplicationTypeId, global::System.String name)
		{
			PatientApplicationType patientApplicationType = new PatientApplicationType();
			patientApplicationType.PatientApplicationTypeId = patientApplicationTypeId;
			patientApplicationType.Name = name;
			return patientApplicationType;
		}
		private global::System.Int32 _PatientApplicationTypeId;
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.Int32 PatientApplicationTypeId
		{
			get
			{
				return _PatientApplicationTypeId;
			}
			set
			{
				// Only the key setter checks for an unchanged value before reporting; Name and
				// LastUpdated report every assignment.
				if (_PatientApplicationTypeId != value)
				{
					ReportPropertyChanging("PatientApplicationTypeId");
					_PatientApplicationTypeId = StructuralObject.SetValidValue(value, "PatientApplicationTypeId");
					ReportPropertyChanged("PatientApplicationTypeId");
				}
			}
		}
		private global::System.String _Name;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return _Name;
			}
			set
			{
				ReportPropertyChanging("Name");
				_Name = StructuralObject.SetValidValue(value, false, "Name");
				ReportPropertyChanged("Name");
			}
		}
		private global::System.Nullable<global::System.DateTime> _LastUpdated;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public global::System.Nullable<global::System.DateTime> LastUpdated
		{
			get
			{
				return _LastUpdated;
			}
			set
			{
				ReportPropertyChanging("LastUpdated");
				_LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
				ReportPropertyChanged("LastUpdated");
			}
		}
	
		public Guid UniqueId
		{
			get
			{
				// Int32.GetHashCode returns the value itself, so distinct ids give distinct hashes
				// and therefore distinct Guids.
				var hash = _PatientApplicationTypeId.GetHashCode();
				var result = new byte[16];
				// The four hash bytes fill the start of the array in machine byte order and the
				// other twelve stay zero. Example on a little-endian machine: id 5 gives bytes 05
				// 00 00 00 followed by zeros, which the Guid constructor reads as
				// 00000005-0000-0000-0000-000000000000.
				BitConverter.GetBytes(hash).CopyTo(result, 0);
				return new Guid(result);
			}
			set { throw new NotImplementedException(); }
		}
	}
}
