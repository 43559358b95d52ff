#pragma warning disable 1591

using System;

namespace Customers.Data
{
	#region Entities

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="SystemView")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public partial class SystemView : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new SystemView object.
		/// </summary>
		/// <param name="systemId">Initial value of the SystemId property.</param>
		/// <param name="certificateSubject">Initial value of the CertificateSubject property.</param>
		/// <param name="installDate">Initial value of the InstallDate property.</param>
		/// <param name="customerName">Initial value of the CustomerName property.</param>
		/// <param name="distrubutorName">Initial value of the DistrubutorName property.</param>
		/// <param name="thumbprint">Initial value of the Thumbprint property.</param>
		/// <param name="activated">Initial value of the Activated property.</param>
		/// <param name="timeZoneId">Initial value of the TimeZoneId property.</param>
		/// <param name="currentVersion">Initial value of the CurrentVersion property.</param>
		/// <param name="customerId">Initial value of the CustomerId property.</param>
		public static SystemView CreateSystemView(global::System.Guid systemId, global::System.String certificateSubject, global::System.DateTime installDate, global::System.String customerName, global::System.String distrubutorName, global::System.String thumbprint, global::System.Boolean activated, global::System.String timeZoneId, global::System.String currentVersion, global::System.Guid customerId)
		{
			SystemView systemView = new SystemView();
			systemView.SystemId = systemId;
			systemView.CertificateSubject = certificateSubject;
			systemView.InstallDate = installDate;
			systemView.CustomerName = customerName;
			systemView.DistrubutorName = distrubutorName;
			systemView.Thumbprint = thumbprint;
			systemView.Activated = activated;
			systemView.TimeZoneId = timeZoneId;
			systemView.CurrentVersion = currentVersion;
			systemView.CustomerId = customerId;
			return systemView;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid SystemId
		{
			get
			{
				return _SystemId;
			}
			set
			{
				if (_SystemId != value)
				{
					OnSystemIdChanging(value);
					ReportPropertyChanging("SystemId");
					_SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("SystemId");
					OnSystemIdChanged();
				}
			}
		}
		private global::System.Guid _SystemId;
		partial void OnSystemIdChanging(global::System.Guid value);
		partial void OnSystemIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String CertificateSubject
		{
			get
			{
				return _CertificateSubject;
			}
			set
			{
				if (_CertificateSubject != value)
				{
					OnCertificateSubjectChanging(value);
					ReportPropertyChanging("CertificateSubject");
					_CertificateSubject = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("CertificateSubject");
					OnCertificateSubjectChanged();
				}
			}
		}
		private global::System.String _CertificateSubject;
		partial void OnCertificateSubjectChanging(global::System.String value);
		partial void OnCertificateSubjectChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime InstallDate
		{
			get
			{
				return _InstallDate;
			}
			set
			{
				if (_InstallDate != value)
				{
					OnInstallDateChanging(value);
					ReportPropertyChanging("InstallDate");
					_InstallDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("InstallDate");
					OnInstallDateChanged();
				}
			}
		}
		private global::System.DateTime _InstallDate;
		partial void OnInstallDateChanging(global::System.DateTime value);
		partial void OnInstallDateChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String CustomerName
		{
			get
			{
				return _CustomerName;
			}
			set
			{
				if (_CustomerName != value)
				{
					OnCustomerNameChanging(value);
					ReportPropertyChanging("CustomerName");
					_CustomerName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("CustomerName");
					OnCustomerNameChanged();
				}
			}
		}
		private global::System.String _CustomerName;
		partial void OnCustomerNameChanging(global::System.String value);
		partial void OnCustomerNameChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String DistrubutorName
		{
			get
			{
				return _DistrubutorName;
			}
			set
			{
				if (_DistrubutorName != value)
				{
					OnDistrubutorNameChanging(value);
					ReportPropertyChanging("DistrubutorName");
					_DistrubutorName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("DistrubutorName");
					OnDistrubutorNameChanged();
				}
			}
		}
		private global::System.String _DistrubutorName;
		partial void OnDistrubutorNameChanging(global::System.String value);
		partial void OnDistrubutorNameChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Thumbprint
		{
			get
			{
				return _Thumbprint;
			}
			set
			{
				if (_Thumbprint != value)
				{
					OnThumbprintChanging(value);
					ReportPropertyChanging("Thumbprint");
					_Thumbprint = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("Thumbprint");
					OnThumbprintChanged();
				}
			}
		}
		private global::System.String _Thumbprint;
		partial void OnThumbprintChanging(global::System.String value);
		partial void OnThumbprintChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Boolean Activated
		{
			get
			{
				return _Activated;
			}
			set
			{
				if (_Activated != value)
				{
					OnActivatedChanging(value);
					ReportPropertyChanging("Activated");
					_Activated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("Activated");
					OnActivatedChanged();
				}
			}
		}
		private global::System.Boolean _Activated;
		partial void OnActivatedChanging(global::System.Boolean value);
		partial void OnActivatedChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=true, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String HardwareString
		{
			get
			{
				return _HardwareString;
			}
			set
			{
				OnHardwareStringChanging(value);
				ReportPropertyChanging("HardwareString");
				_HardwareString = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("HardwareString");
				OnHardwareStringChanged();
			}
		}
		private global::System.String _HardwareString;
		partial void OnHardwareStringChanging(global::System.String value);
		partial void OnHardwareStringChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String TimeZoneId
		{
			get
			{
				return _TimeZoneId;
			}
			set
			{
				if (_TimeZoneId != value)
				{
					OnTimeZoneIdChanging(value);
					ReportPropertyChanging("TimeZoneId");
					_TimeZoneId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("TimeZoneId");
					OnTimeZoneIdChanged();
				}
			}
		}
		private global::System.String _TimeZoneId;
		partial void OnTimeZoneIdChanging(global::System.String value);
		partial void OnTimeZoneIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=true, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public Nullable<global::System.Int32> CurrentMonthUsage
		{
			get
			{
				return _CurrentMonthUsage;
			}
			set
			{
				OnCurrentMonthUsageChanging(value);
				ReportPropertyChanging("CurrentMonthUsage");
				_CurrentMonthUsage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("CurrentMonthUsage");
				OnCurrentMonthUsageChanged();
			}
		}
		private Nullable<global::System.Int32> _CurrentMonthUsage;
		partial void OnCurrentMonthUsageChanging(Nullable<global::System.Int32> value);
		partial void OnCurrentMonthUsageChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String CurrentVersion
		{
			get
			{
				return _CurrentVersion;
			}
			set
			{
				if (_CurrentVersion != value)
				{
					OnCurrentVersionChanging(value);
					ReportPropertyChanging("CurrentVersion");
					_CurrentVersion = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("CurrentVersion");
					OnCurrentVersionChanged();
				}
			}
		}
		private global::System.String _CurrentVersion;
		partial void OnCurrentVersionChanging(global::System.String value);
		partial void OnCurrentVersionChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=true, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public Nullable<global::System.Boolean> Suspended
		{
			get
			{
				return _Suspended;
			}
			set
			{
				OnSuspendedChanging(value);
				ReportPropertyChanging("Suspended");
				_Suspended = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Suspended");
				OnSuspendedChanged();
			}
		}
		private Nullable<global::System.Boolean> _Suspended;
		partial void OnSuspendedChanging(Nullable<global::System.Boolean> value);
		partial void OnSuspendedChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid CustomerId
		{
			get
			{
				return _CustomerId;
			}
			set
			{
				if (_CustomerId != value)
				{
					OnCustomerIdChanging(value);
					ReportPropertyChanging("CustomerId");
					_CustomerId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("CustomerId");
					OnCustomerIdChanged();
				}
			}
		}
		private global::System.Guid _CustomerId;
		partial void OnCustomerIdChanging(global::System.Guid value);
		partial void OnCustomerIdChanged();

		#endregion

	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="TariffItem2")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public partial class TariffItem2 : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new TariffItem2 object.
		/// </summary>
		/// <param name="tariffItemId">Initial value of the TariffItemId property.</param>
		/// <param name="tariffItemTypeId">Initial value of the TariffItemTypeId property.</param>
		/// <param name="tariffItemCategoryId">Initial value of the TariffItemCategoryId property.</param>
		/// <param name="tariffItemName">Initial value of the TariffItemName property.</param>
		/// <param name="maxChannels">Initial value of the MaxChannels property.</param>
		/// <param name="baseDuration">Initial value of the BaseDuration property.</param>
		/// <param name="extraTime">Initial value of the ExtraTime property.</param>
		/// <param name="basePrice">Initial value of the BasePrice property.</param>
		/// <param name="extraTimePrice">Initial value of the ExtraTimePrice property.</param>
		/// <param name="videoBasePremium">Initial value of the VideoBasePremium property.</param>
		/// <param name="videoExtraTimePremium">Initial value of the VideoExtraTimePremium property.</param>
		public static TariffItem2 CreateTariffItem2(global::System.Int32 tariffItemId, global::System.Int32 tariffItemTypeId, global::System.Int32 tariffItemCategoryId, global::System.String tariffItemName, global::System.Int32 maxChannels, global::System.Int32 baseDuration, global::System.Int32 extraTime, global::System.Int32 basePrice, global::System.Int32 extraTimePrice, global::System.Int32 videoBasePremium, global::System.Int32 videoExtraTimePremium)
		{
			TariffItem2 tariffItem2 = new TariffItem2();
			tariffItem2.TariffItemId = tariffItemId;
			tariffItem2.TariffItemTypeId = tariffItemTypeId;
			tariffItem2.TariffItemCategoryId = tariffItemCategoryId;
			tariffItem2.TariffItemName = tariffItemName;
			tariffItem2.MaxChannels = maxChannels;
			tariffItem2.BaseDuration = baseDuration;
			tariffItem2.ExtraTime = extraTime;
			tariffItem2.BasePrice = basePrice;
			tariffItem2.ExtraTimePrice = extraTimePrice;
			tariffItem2.VideoBasePremium = videoBasePremium;
			tariffItem2.VideoExtraTimePremium = videoExtraTimePremium;
			return tariffItem2;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TariffItemId
		{
			get
			{
				return _TariffItemId;
			}
			set
			{
				if (_TariffItemId != value)
				{
					OnTariffItemIdChanging(value);
					ReportPropertyChanging("TariffItemId");
					_TariffItemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("TariffItemId");
					OnTariffItemIdChanged();
				}
			}
		}
		private global::System.Int32 _TariffItemId;
		partial void OnTariffItemIdChanging(global::System.Int32 value);
		partial void OnTariffItemIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TariffItemTypeId
		{
			get
			{
				return _TariffItemTypeId;
			}
			set
			{
				OnTariffItemTypeIdChanging(value);
				ReportPropertyChanging("TariffItemTypeId");
				_TariffItemTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TariffItemTypeId");
				OnTariffItemTypeIdChanged();
			}
		}
		private global::System.Int32 _TariffItemTypeId;
		partial void OnTariffItemTypeIdChanging(global::System.Int32 value);
		partial void OnTariffItemTypeIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TariffItemCategoryId
		{
			get
			{
				return _TariffItemCategoryId;
			}
			set
			{
				OnTariffItemCategoryIdChanging(value);
				ReportPropertyChanging("TariffItemCategoryId");
				_TariffItemCategoryId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TariffItemCategoryId");
				OnTariffItemCategoryIdChanged();
			}
		}
		private global::System.Int32 _TariffItemCategoryId;
		partial void OnTariffItemCategoryIdChanging(global::System.Int32 value);
		partial void OnTariffItemCategoryIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String TariffItemName
		{
			get
			{
				return _TariffItemName;
			}
			set
			{
				OnTariffItemNameChanging(value);
				ReportPropertyChanging("TariffItemName");
				_TariffItemName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("TariffItemName");
				OnTariffItemNameChanged();
			}
		}
		private global::System.String _TariffItemName;
		partial void OnTariffItemNameChanging(global::System.String value);
		partial void OnTariffItemNameChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 MaxChannels
		{
			get
			{
				return _MaxChannels;
			}
			set
			{
				OnMaxChannelsChanging(value);
				ReportPropertyChanging("MaxChannels");
				_MaxChannels = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("MaxChannels");
				OnMaxChannelsChanged();
			}
		}
		private global::System.Int32 _MaxChannels;
		partial void OnMaxChannelsChanging(global::System.Int32 value);
		partial void OnMaxChannelsChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 BaseDuration
		{
			get
			{
				return _BaseDuration;
			}
			set
			{
				OnBaseDurationChanging(value);
				ReportPropertyChanging("BaseDuration");
				_BaseDuration = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("BaseDuration");
				OnBaseDurationChanged();
			}
		}
		private global::System.Int32 _BaseDuration;
		partial void OnBaseDurationChanging(global::System.Int32 value);
		partial void OnBaseDurationChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 ExtraTime
		{
			get
			{
				return _ExtraTime;
			}
			set
			{
				OnExtraTimeChanging(value);
				ReportPropertyChanging("ExtraTime");
				_ExtraTime = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("ExtraTime");
				OnExtraTimeChanged();
			}
		}
		private global::System.Int32 _ExtraTime;
		partial void OnExtraTimeChanging(global::System.Int32 value);
		partial void OnExtraTimeChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 BasePrice
		{
			get
			{
				return _BasePrice;
			}
			set
			{
				OnBasePriceChanging(value);
				ReportPropertyChanging("BasePrice");
				_BasePrice = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("BasePrice");
				OnBasePriceChanged();
			}
		}
		private global::System.Int32 _BasePrice;
		partial void OnBasePriceChanging(global::System.Int32 value);
		partial void OnBasePriceChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 ExtraTimePrice
		{
			get
			{
				return _ExtraTimePrice;
			}
			set
			{
				OnExtraTimePriceChanging(value);
				ReportPropertyChanging("ExtraTimePrice");
				_ExtraTimePrice = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("ExtraTimePrice");
				OnExtraTimePriceChanged();
			}
		}
		private global::System.Int32 _ExtraTimePrice;
		partial void OnExtraTimePriceChanging(global::System.Int32 value);
		partial void OnExtraTimePriceChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 VideoBasePremium
		{
			get
			{
				return _VideoBasePremium;
			}
			set
			{
				OnVideoBasePremiumChanging(value);
				ReportPropertyChanging("VideoBasePremium");
				_VideoBasePremium = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("VideoBasePremium");
				OnVideoBasePremiumChanged();
			}
		}
		private global::System.Int32 _VideoBasePremium;
		partial void OnVideoBasePremiumChanging(global::System.Int32 value);
		partial void OnVideoBasePremiumChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 VideoExtraTimePremium
		{
			get
			{
				return _VideoExtraTimePremium;
			}
			set
			{
				OnVideoExtraTimePremiumChanging(value);
				ReportPropertyChanging("VideoExtraTimePremium");
				_VideoExtraTimePremium = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("VideoExtraTimePremium");
				OnVideoExtraTimePremiumChanged();
			}
		}
		private global::System.Int32 _VideoExtraTimePremium;
		partial void OnVideoExtraTimePremiumChanging(global::System.Int32 value);
		partial void OnVideoExtraTimePremiumChanged();

		#endregion

		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_TariffItem_TariffItemCategory", "TariffItemCategory")]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public TariffItemCategory TariffItemCategory
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemCategory>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItemCategory").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemCategory>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItemCategory").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.Browsable(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<TariffItemCategory> TariffItemCategoryReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemCategory>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItemCategory");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TariffItemCategory>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItemCategory", value);
				}
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_TariffItem_TariffItemType", "TariffItemType")]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public TariffItemType TariffItemType
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemType>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItemType").Value;
			}
			set
			{
				((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemType>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItemType").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.ComponentModel.Browsable(false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityReference<TariffItemType> TariffItemTypeReference
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TariffItemType>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItemType");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TariffItemType>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItemType", value);
				}
			}
		}

		#endregion

	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="TariffItemCategory")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public partial class TariffItemCategory : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new TariffItemCategory object.
		/// </summary>
		/// <param name="tariffItemCategoryId">Initial value of the TariffItemCategoryId property.</param>
		/// <param name="tariffItemCategoryName">Initial value of the TariffItemCategoryName property.</param>
		public static TariffItemCategory CreateTariffItemCategory(global::System.Int32 tariffItemCategoryId, global::System.String tariffItemCategoryName)
		{
			TariffItemCategory tariffItemCategory = new TariffItemCategory();
			tariffItemCategory.TariffItemCategoryId = tariffItemCategoryId;
			tariffItemCategory.TariffItemCategoryName = tariffItemCategoryName;
			return tariffItemCategory;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TariffItemCategoryId
		{
			get
			{
				return _TariffItemCategoryId;
			}
			set
			{
				if (_TariffItemCategoryId != value)
				{
					OnTariffItemCategoryIdChanging(value);
					ReportPropertyChanging("TariffItemCategoryId");
					_TariffItemCategoryId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("TariffItemCategoryId");
					OnTariffItemCategoryIdChanged();
				}
			}
		}
		private global::System.Int32 _TariffItemCategoryId;
		partial void OnTariffItemCategoryIdChanging(global::System.Int32 value);
		partial void OnTariffItemCategoryIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String TariffItemCategoryName
		{
			get
			{
				return _TariffItemCategoryName;
			}
			set
			{
				OnTariffItemCategoryNameChanging(value);
				ReportPropertyChanging("TariffItemCategoryName");
				_TariffItemCategoryName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("TariffItemCategoryName");
				OnTariffItemCategoryNameChanged();
			}
		}
		private global::System.String _TariffItemCategoryName;
		partial void OnTariffItemCategoryNameChanging(global::System.String value);
		partial void OnTariffItemCategoryNameChanged();

		#endregion

		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_TariffItem_TariffItemCategory", "TariffItem")]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityCollection<TariffItem2> TariffItems
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TariffItem2>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItem");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TariffItem2>("FENVEZACustomersModel.FK_TariffItem_TariffItemCategory", "TariffItem", value);
				}
			}
		}

		#endregion

	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="TariffItemType")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public partial class TariffItemType : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new TariffItemType object.
		/// </summary>
		/// <param name="tariffItemTypeId">Initial value of the TariffItemTypeId property.</param>
		/// <param name="tariffItemTypeName">Initial value of the TariffItemTypeName property.</param>
		public static TariffItemType CreateTariffItemType(global::System.Int32 tariffItemTypeId, global::System.String tariffItemTypeName)
		{
			TariffItemType tariffItemType = new TariffItemType();
			tariffItemType.TariffItemTypeId = tariffItemTypeId;
			tariffItemType.TariffItemTypeName = tariffItemTypeName;
			return tariffItemType;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Int32 TariffItemTypeId
		{
			get
			{
				return _TariffItemTypeId;
			}
			set
			{
				if (_TariffItemTypeId != value)
				{
					OnTariffItemTypeIdChanging(value);
					ReportPropertyChanging("TariffItemTypeId");
					_TariffItemTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("TariffItemTypeId");
					OnTariffItemTypeIdChanged();
				}
			}
		}
		private global::System.Int32 _TariffItemTypeId;
		partial void OnTariffItemTypeIdChanging(global::System.Int32 value);
		partial void OnTariffItemTypeIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String TariffItemTypeName
		{
			get
			{
				return _TariffItemTypeName;
			}
			set
			{
				OnTariffItemTypeNameChanging(value);
				ReportPropertyChanging("TariffItemTypeName");
				_TariffItemTypeName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("TariffItemTypeName");
				OnTariffItemTypeNameChanged();
			}
		}
		private global::System.String _TariffItemTypeName;
		partial void OnTariffItemTypeNameChanging(global::System.String value);
		partial void OnTariffItemTypeNameChanged();

		#endregion

		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Xml.Serialization.XmlIgnoreAttribute()]
		[global::System.Xml.Serialization.SoapIgnoreAttribute()]
		[global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_TariffItem_TariffItemType", "TariffItem")]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Data.Objects.DataClasses.EntityCollection<TariffItem2> TariffItems
		{
			get
			{
				return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TariffItem2>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItem");
			}
			set
			{
				if ((value != null))
				{
					((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TariffItem2>("FENVEZACustomersModel.FK_TariffItem_TariffItemType", "TariffItem", value);
				}
			}
		}

		#endregion

	}
	
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="UsageView")]
	[global::System.Serializable()]
	[global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
	public partial class UsageView : global::System.Data.Objects.DataClasses.EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new UsageView object.
		/// </summary>
		/// <param name="systemId">Initial value of the SystemId property.</param>
		/// <param name="installDate">Initial value of the InstallDate property.</param>
		/// <param name="certificateSubject">Initial value of the CertificateSubject property.</param>
		/// <param name="customerId">Initial value of the CustomerId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="discountLevel">Initial value of the DiscountLevel property.</param>
		/// <param name="distributorId">Initial value of the DistributorId property.</param>
		/// <param name="expr1">Initial value of the Expr1 property.</param>
		public static UsageView CreateUsageView(global::System.Guid systemId, global::System.DateTime installDate, global::System.String certificateSubject, global::System.Guid customerId, global::System.String name, global::System.Double discountLevel, global::System.Guid distributorId, global::System.String expr1)
		{
			UsageView usageView = new UsageView();
			usageView.SystemId = systemId;
			usageView.InstallDate = installDate;
			usageView.CertificateSubject = certificateSubject;
			usageView.CustomerId = customerId;
			usageView.Name = name;
			usageView.DiscountLevel = discountLevel;
			usageView.DistributorId = distributorId;
			usageView.Expr1 = expr1;
			return usageView;
		}

		#endregion

		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid SystemId
		{
			get
			{
				return _SystemId;
			}
			set
			{
				if (_SystemId != value)
				{
					OnSystemIdChanging(value);
					ReportPropertyChanging("SystemId");
					_SystemId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("SystemId");
					OnSystemIdChanged();
				}
			}
		}
		private global::System.Guid _SystemId;
		partial void OnSystemIdChanging(global::System.Guid value);
		partial void OnSystemIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.DateTime InstallDate
		{
			get
			{
				return _InstallDate;
			}
			set
			{
				if (_InstallDate != value)
				{
					OnInstallDateChanging(value);
					ReportPropertyChanging("InstallDate");
					_InstallDate = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("InstallDate");
					OnInstallDateChanged();
				}
			}
		}
		private global::System.DateTime _InstallDate;
		partial void OnInstallDateChanging(global::System.DateTime value);
		partial void OnInstallDateChanged();

		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=true, EntityKeyProperty=false)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public Nullable<global::System.Int32> CurrentMonthUsage
		{
			get
			{
				return _CurrentMonthUsage;
			}
			set
			{
				OnCurrentMonthUsageChanging(value);
				ReportPropertyChanging("CurrentMonthUsage");
				_CurrentMonthUsage = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
				ReportPropertyChanged("CurrentMonthUsage");
				OnCurrentMonthUsageChanged();
			}
		}
		private Nullable<global::System.Int32> _CurrentMonthUsage;
		partial void OnCurrentMonthUsageChanging(Nullable<global::System.Int32> value);
		partial void OnCurrentMonthUsageChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String CertificateSubject
		{
			get
			{
				return _CertificateSubject;
			}
			set
			{
				if (_CertificateSubject != value)
				{
					OnCertificateSubjectChanging(value);
					ReportPropertyChanging("CertificateSubject");
					_CertificateSubject = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("CertificateSubject");
					OnCertificateSubjectChanged();
				}
			}
		}
		private global::System.String _CertificateSubject;
		partial void OnCertificateSubjectChanging(global::System.String value);
		partial void OnCertificateSubjectChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid CustomerId
		{
			get
			{
				return _CustomerId;
			}
			set
			{
				if (_CustomerId != value)
				{
					OnCustomerIdChanging(value);
					ReportPropertyChanging("CustomerId");
					_CustomerId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("CustomerId");
					OnCustomerIdChanged();
				}
			}
		}
		private global::System.Guid _CustomerId;
		partial void OnCustomerIdChanging(global::System.Guid value);
		partial void OnCustomerIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (_Name != value)
				{
					OnNameChanging(value);
					ReportPropertyChanging("Name");
					_Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("Name");
					OnNameChanged();
				}
			}
		}
		private global::System.String _Name;
		partial void OnNameChanging(global::System.String value);
		partial void OnNameChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Double DiscountLevel
		{
			get
			{
				return _DiscountLevel;
			}
			set
			{
				if (_DiscountLevel != value)
				{
					OnDiscountLevelChanging(value);
					ReportPropertyChanging("DiscountLevel");
					_DiscountLevel = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("DiscountLevel");
					OnDiscountLevelChanged();
				}
			}
		}
		private global::System.Double _DiscountLevel;
		partial void OnDiscountLevelChanging(global::System.Double value);
		partial void OnDiscountLevelChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.Guid DistributorId
		{
			get
			{
				return _DistributorId;
			}
			set
			{
				if (_DistributorId != value)
				{
					OnDistributorIdChanging(value);
					ReportPropertyChanging("DistributorId");
					_DistributorId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value);
					ReportPropertyChanged("DistributorId");
					OnDistributorIdChanged();
				}
			}
		}
		private global::System.Guid _DistributorId;
		partial void OnDistributorIdChanging(global::System.Guid value);
		partial void OnDistributorIdChanged();
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(IsNullable=false, EntityKeyProperty=true)]
		[global::System.Runtime.Serialization.DataMemberAttribute()]
		public global::System.String Expr1
		{
			get
			{
				return _Expr1;
			}
			set
			{
				if (_Expr1 != value)
				{
					OnExpr1Changing(value);
					ReportPropertyChanging("Expr1");
					_Expr1 = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
					ReportPropertyChanged("Expr1");
					OnExpr1Changed();
				}
			}
		}
		private global::System.String _Expr1;
		partial void OnExpr1Changing(global::System.String value);
		partial void OnExpr1Changed();

		#endregion

	}

	#endregion

	
}

#pragma warning restore 1591
