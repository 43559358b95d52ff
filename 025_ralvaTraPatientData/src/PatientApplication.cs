/*
 * Defines the Entity Framework entity for an application record keyed by a Guid, with a static
 * factory that fills every non-nullable scalar. Each scalar setter wraps its assignment in
 * ReportPropertyChanging and ReportPropertyChanged so the object context's change tracker sees the
 * edit, and passes the value through StructuralObject.SetValidValue. The PatientApplicationType
 * property keeps PatientApplicationTypeId in step with whichever type object is assigned. UniqueId
 * exposes ApplicationId as the entity's Guid identity.
 */
namespace ralvaTra.Patient.Data
{
	using System;
	using System.Data.Objects.DataClasses;
	using System.Runtime.Serialization;

	[DataContract(IsReference = true)]
	[Serializable()]
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="PatientApplication")]
	public class PatientApplication : EntityObject, ISyncable
	{
		/// <summary>
		/// Sets only the non-nullable scalars, so LastUpdated stays null and PatientApplicationType
		/// stays unset until assigned. Each string argument goes through its setter, so a null one
		/// throws there instead of producing a half-filled entity.
		/// </summary>
		public static PatientApplication CreatePatientApplication(System.Guid applicationId, global::System.String name, global::System.String innerUrl, global::System.String outerUrl, global::System.String identity, global::System.Int32 patientApplicationTypeId)
		{
			PatientApplication patientApplication = new PatientApplication();
			patientApplication.ApplicationId = applicationId;
			patientApplication.Name = name;
			patientApplication.InnerUrl = innerUrl;
			patientApplication.OuterUrl = outerUrl;
			patientApplication.Identity = identity;
			patientApplication.PatientApplicationTypeId = patientApplicationTypeId;
			return patientApplication;
		}
		private System.Guid _ApplicationId;
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public System.Guid ApplicationId
		{
			get
			{
				return _ApplicationId;
			}
			set
			{
				// The key setter skips notification when the value is unchanged, unlike the other
				// setters here, which report every assignment even of an equal value.
				if (_ApplicationId != value)
				{
					ReportPropertyChanging("ApplicationId");
					_ApplicationId = StructuralObject.SetValidValue(value, "ApplicationId");
					ReportPropertyChanged("ApplicationId");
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
				// Passing false marks the string as non-nullable, so null throws instead of being
				// stored; InnerUrl, OuterUrl and Identity below follow the same rule.
				_Name = StructuralObject.SetValidValue(value, false, "Name");
				ReportPropertyChanged("Name");
			}
		}
		private global::System.String _InnerUrl;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.String InnerUrl
		{
			get
			{
				return _InnerUrl;
			}
			set
			{
				ReportPropertyChanging("InnerUrl");
				_InnerUrl = StructuralObject.SetValidValue(value, false, "InnerUrl");
				ReportPropertyChanged("InnerUrl");
			}
		}
		private global::System.String _OuterUrl;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.String OuterUrl
		{
			get
			{
				return _OuterUrl;
			}
			set
			{
				ReportPropertyChanging("OuterUrl");
				_OuterUrl = StructuralObject.SetValidValue(value, false, "OuterUrl");
				ReportPropertyChanged("OuterUrl");
			}
		}
		private global::System.String _Identity;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.String Identity
		{
			get
			{
				return _Identity;
			}
			set
			{
				ReportPropertyChanging("Identity");
				_Identity = StructuralObject.SetValidValue(value, false, "Identity");
				ReportPropertyChanged("Identity");
			}
		}
		private global::System.Int32 _PatientApplicationTypeId;
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public global::System.Int32 PatientApplicationTypeId
		{
			get
			{
				return _PatientApplicationTypeId;
			}
			set
			{
				ReportPropertyChanging("PatientApplicationTypeId");
				_PatientApplicationTypeId = StructuralObject.SetValidValue(value, "PatientApplicationTypeId");
				ReportPropertyChanged("PatientApplicationTypeId");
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

		private PatientApplicationType _patientApplicationType;
		/// <summary>
		/// A plain CLR property with no EDM or DataMember attribute, so it is neither mapped nor
		/// serialized with the contract; only PatientApplicationTypeId travels with the entity.
		/// </summary>
		public PatientApplicationType PatientApplicationType
		{
			get { return _patientApplicationType; }
			set
			{
				// Keeps the foreign key aligned with the assigned type through the
				// PatientApplicationTypeId setter, which reports the change. Null clears
				// the reference but keeps the id.
				if (value != null && value.PatientApplicationTypeId != this._PatientApplicationTypeId)
				{
					// Going through the setter rather than the field raises the tracked change for
					// the id. Example: with the id at 3, assigning a type whose id is 7 sets the
					// id to 7 first, then stores the reference.
					this.PatientApplicationTypeId = value.PatientApplicationTypeId;
				}
				this._patientApplicationType = value;
				// OnPropertyChanged raises only PropertyChanged for listeners; it does not go
				// through ReportPropertyChanging and ReportPropertyChanged, because the reference
				// is not a mapped value the tracker records.
				OnPropertyChanged("PatientApplicationType");
			}
		}

		/// <summary>
		/// Returns the entity key itself, so two instances with the same ApplicationId have the
		/// same UniqueId.
		/// </summary>
		public Guid UniqueId
		{
			get
			{
				return _ApplicationId;
			}
			set { throw new NotImplementedException(); }
		}
	}
}
