namespace ralvaTra.Patient.Data.HL7
{
	using System;
	using System.ComponentModel;
	using System.Data.Objects.DataClasses;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ActiveSubComponent")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class ActiveSubComponent : EntityObject
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new ActiveSubComponent object.
		/// </summary>
		/// <param name="activeSubComponentId">Initial value of the ActiveSubComponentId property.</param>
		/// <param name="activeComponentId">Initial value of the ActiveComponentId property.</param>
		/// <param name="parentIndex">Initial value of the ParentIndex property.</param>
		/// <param name="childIndex">Initial value of the ChildIndex property.</param>
		/// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
		/// <param name="lastChanged">Initial value of the LastChanged property.</param>
		public static ActiveSubComponent CreateActiveSubComponent(global::System.Guid activeSubComponentId, global::System.Guid activeComponentId, global::System.Int32 parentIndex, global::System.Int32 childIndex, global::System.Int32 simpleFieldId, global::System.DateTime lastChanged)
		{
            ActiveSubComponent activeSubComponent = new ActiveSubComponent();
			activeSubComponent.ActiveSubComponentId = activeSubComponentId;
			activeSubComponent.ActiveComponentId = activeComponentId;
			activeSubComponent.ParentIndex = parentIndex;
			activeSubComponent.ChildIndex = childIndex;
			activeSubComponent.SimpleFieldId = simpleFieldId;
			activeSubComponent.LastChanged = lastChanged;
			return activeSubComponent;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Guid ActiveSubComponentId
		{
			get
			{
				return _ActiveSubComponentId;
			}
            set
			{
                if (_ActiveSubComponentId != value)
				{
                    ReportPropertyChanging("ActiveSubComponentId");
                    _ActiveSubComponentId = StructuralObject.SetValidValue(value, "ActiveSubComponentId");
                    ReportPropertyChanged("ActiveSubComponentId");
                }
			}
		}
        private global::System.Guid _ActiveSubComponentId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Guid ActiveComponentId
		{
			get
			{
				return _ActiveComponentId;
			}
            set
			{
                    ReportPropertyChanging("ActiveComponentId");
                    _ActiveComponentId = StructuralObject.SetValidValue(value, "ActiveComponentId");
                    ReportPropertyChanged("ActiveComponentId");
            }
		}
        private global::System.Guid _ActiveComponentId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ParentIndex
		{
			get
			{
				return _ParentIndex;
			}
            set
			{
                    ReportPropertyChanging("ParentIndex");
                    _ParentIndex = StructuralObject.SetValidValue(value, "ParentIndex");
                    ReportPropertyChanged("ParentIndex");
            }
		}
        private global::System.Int32 _ParentIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ChildIndex
		{
			get
			{
				return _ChildIndex;
			}
            set
			{
                    ReportPropertyChanging("ChildIndex");
                    _ChildIndex = StructuralObject.SetValidValue(value, "ChildIndex");
                    ReportPropertyChanged("ChildIndex");
            }
		}
        private global::System.Int32 _ChildIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SimpleFieldId
		{
			get
			{
				return _SimpleFieldId;
			}
            set
			{
                    ReportPropertyChanging("SimpleFieldId");
                    _SimpleFieldId = StructuralObject.SetValidValue(value, "SimpleFieldId");
                    ReportPropertyChanged("SimpleFieldId");
            }
		}
        private global::System.Int32 _SimpleFieldId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.DateTime LastChanged
		{
			get
			{
				return _LastChanged;
			}
            set
			{
                    ReportPropertyChanging("LastChanged");
                    _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                    ReportPropertyChanged("LastChanged");
            }
		}
        private global::System.DateTime _LastChanged;

        #endregion

    }
    
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ActiveSubComponentOrg")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class ActiveSubComponentOrg : EntityObject
	{
        #region Factory Method
	
		/// <summary>
		/// Create a new ActiveSubComponentOrg object.
		/// </summary>
		/// <param name="activeSubComponentId">Initial value of the ActiveSubComponentId property.</param>
		/// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
		/// <param name="parentIndex">Initial value of the ParentIndex property.</param>
		/// <param name="childIndex">Initial value of the ChildIndex property.</param>
		/// <param name="incoming">Initial value of the Incoming property.</param>
		/// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
		/// <param name="lastChanged">Initial value of the LastChanged property.</param>
		public static ActiveSubComponentOrg CreateActiveSubComponentOrg(global::System.Guid activeSubComponentId, global::System.Int32 componentTypeId, global::System.Int32 parentIndex, global::System.Int32 childIndex, global::System.Boolean incoming, global::System.Int32 simpleFieldId, global::System.DateTime lastChanged)
		{
            ActiveSubComponentOrg activeSubComponentOrg = new ActiveSubComponentOrg();
			activeSubComponentOrg.ActiveSubComponentId = activeSubComponentId;
			activeSubComponentOrg.ComponentTypeId = componentTypeId;
			activeSubComponentOrg.ParentIndex = parentIndex;
			activeSubComponentOrg.ChildIndex = childIndex;
			activeSubComponentOrg.Incoming = incoming;
			activeSubComponentOrg.SimpleFieldId = simpleFieldId;
			activeSubComponentOrg.LastChanged = lastChanged;
			return activeSubComponentOrg;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Guid ActiveSubComponentId
		{
			get
			{
				return _ActiveSubComponentId;
			}
            set
			{
                if (_ActiveSubComponentId != value)
				{
                    ReportPropertyChanging("ActiveSubComponentId");
                    _ActiveSubComponentId = StructuralObject.SetValidValue(value, "ActiveSubComponentId");
                    ReportPropertyChanged("ActiveSubComponentId");
                }
			}
		}
        private global::System.Guid _ActiveSubComponentId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ComponentTypeId
		{
			get
			{
				return _ComponentTypeId;
			}
            set
			{
                if (_ComponentTypeId != value)
				{
                    ReportPropertyChanging("ComponentTypeId");
                    _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                    ReportPropertyChanged("ComponentTypeId");
                }
			}
		}
        private global::System.Int32 _ComponentTypeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ParentIndex
		{
			get
			{
				return _ParentIndex;
			}
            set
			{
                if (_ParentIndex != value)
				{
                    ReportPropertyChanging("ParentIndex");
                    _ParentIndex = StructuralObject.SetValidValue(value, "ParentIndex");
                    ReportPropertyChanged("ParentIndex");
                }
			}
		}
        private global::System.Int32 _ParentIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ChildIndex
		{
			get
			{
				return _ChildIndex;
			}
            set
			{
                if (_ChildIndex != value)
				{
                    ReportPropertyChanging("ChildIndex");
                    _ChildIndex = StructuralObject.SetValidValue(value, "ChildIndex");
                    ReportPropertyChanged("ChildIndex");
                }
			}
		}
        private global::System.Int32 _ChildIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Boolean Incoming
		{
			get
			{
				return _Incoming;
			}
            set
			{
                if (_Incoming != value)
				{
                    ReportPropertyChanging("Incoming");
                    _Incoming = StructuralObject.SetValidValue(value, "Incoming");
                    ReportPropertyChanged("Incoming");
                }
			}
		}
        private global::System.Boolean _Incoming;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SimpleFieldId
		{
			get
			{
				return _SimpleFieldId;
			}
            set
			{
                if (_SimpleFieldId != value)
				{
                    ReportPropertyChanging("SimpleFieldId");
                    _SimpleFieldId = StructuralObject.SetValidValue(value, "SimpleFieldId");
                    ReportPropertyChanged("SimpleFieldId");
                }
			}
		}
        private global::System.Int32 _SimpleFieldId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.DateTime LastChanged
		{
			get
			{
				return _LastChanged;
			}
            set
			{
                if (_LastChanged != value)
				{
                    ReportPropertyChanging("LastChanged");
                    _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                    ReportPropertyChanged("LastChanged");
                }
			}
		}
        private global::System.DateTime _LastChanged;

        #endregion

    }
    
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ActiveToSimpleView")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class ActiveToSimpleView : EntityObject
	{
        #region Factory Method
	
		/// <summary>
		/// Create a new ActiveToSimpleView object.
		/// </summary>
		/// <param name="simpleField">Initial value of the SimpleField property.</param>
		/// <param name="componentType">Initial value of the ComponentType property.</param>
		/// <param name="incoming">Initial value of the Incoming property.</param>
		/// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
		/// <param name="segmentTypeId">Initial value of the SegmentTypeId property.</param>
		/// <param name="simpleFieldId">Initial value of the SimpleFieldId property.</param>
		/// <param name="description">Initial value of the Description property.</param>
		/// <param name="segmentType">Initial value of the SegmentType property.</param>
		/// <param name="activeSubComponentId">Initial value of the ActiveSubComponentId property.</param>
		/// <param name="childIndex">Initial value of the ChildIndex property.</param>
		/// <param name="parentIndex">Initial value of the ParentIndex property.</param>
		public static ActiveToSimpleView CreateActiveToSimpleView(global::System.String simpleField, global::System.String componentType, global::System.Boolean incoming, global::System.Int32 componentTypeId, global::System.Int32 segmentTypeId, global::System.Int32 simpleFieldId, global::System.String description, global::System.String segmentType, global::System.Guid activeSubComponentId, global::System.Int32 childIndex, global::System.Int32 parentIndex)
		{
            ActiveToSimpleView activeToSimpleView = new ActiveToSimpleView();
			activeToSimpleView.SimpleField = simpleField;
			activeToSimpleView.ComponentType = componentType;
			activeToSimpleView.Incoming = incoming;
			activeToSimpleView.ComponentTypeId = componentTypeId;
			activeToSimpleView.SegmentTypeId = segmentTypeId;
			activeToSimpleView.SimpleFieldId = simpleFieldId;
			activeToSimpleView.Description = description;
			activeToSimpleView.SegmentType = segmentType;
			activeToSimpleView.ActiveSubComponentId = activeSubComponentId;
			activeToSimpleView.ChildIndex = childIndex;
			activeToSimpleView.ParentIndex = parentIndex;
			return activeToSimpleView;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.String SimpleField
		{
			get
			{
				return _SimpleField;
			}
            set
			{
                if (_SimpleField != value)
				{
                    ReportPropertyChanging("SimpleField");
                    _SimpleField = StructuralObject.SetValidValue(value, false, "SimpleField");
                    ReportPropertyChanged("SimpleField");
                }
			}
		}
        private global::System.String _SimpleField;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.String ComponentType
		{
			get
			{
				return _ComponentType;
			}
            set
			{
                if (_ComponentType != value)
				{
                    ReportPropertyChanging("ComponentType");
                    _ComponentType = StructuralObject.SetValidValue(value, false, "ComponentType");
                    ReportPropertyChanged("ComponentType");
                }
			}
		}
        private global::System.String _ComponentType;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Boolean Incoming
		{
			get
			{
				return _Incoming;
			}
            set
			{
                if (_Incoming != value)
				{
                    ReportPropertyChanging("Incoming");
                    _Incoming = StructuralObject.SetValidValue(value, "Incoming");
                    ReportPropertyChanged("Incoming");
                }
			}
		}
        private global::System.Boolean _Incoming;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ComponentTypeId
		{
			get
			{
				return _ComponentTypeId;
			}
            set
			{
                if (_ComponentTypeId != value)
				{
                    ReportPropertyChanging("ComponentTypeId");
                    _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                    ReportPropertyChanged("ComponentTypeId");
                }
			}
		}
        private global::System.Int32 _ComponentTypeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SegmentTypeId
		{
			get
			{
				return _SegmentTypeId;
			}
            set
			{
                if (_SegmentTypeId != value)
				{
                    ReportPropertyChanging("SegmentTypeId");
                    _SegmentTypeId = StructuralObject.SetValidValue(value, "SegmentTypeId");
                    ReportPropertyChanged("SegmentTypeId");
                }
			}
		}
        private global::System.Int32 _SegmentTypeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Int32> ComponentIndex
		{
			get
			{
				return _ComponentIndex;
			}
            set
			{
                    ReportPropertyChanging("ComponentIndex");
                    _ComponentIndex = StructuralObject.SetValidValue(value, "ComponentIndex");
                    ReportPropertyChanged("ComponentIndex");
            }
		}
        private Nullable<global::System.Int32> _ComponentIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SimpleFieldId
		{
			get
			{
				return _SimpleFieldId;
			}
            set
			{
                if (_SimpleFieldId != value)
				{
                    ReportPropertyChanging("SimpleFieldId");
                    _SimpleFieldId = StructuralObject.SetValidValue(value, "SimpleFieldId");
                    ReportPropertyChanged("SimpleFieldId");
                }
			}
		}
        private global::System.Int32 _SimpleFieldId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.String Description
		{
			get
			{
				return _Description;
			}
            set
			{
                if (_Description != value)
				{
                    ReportPropertyChanging("Description");
                    _Description = StructuralObject.SetValidValue(value, false, "Description");
                    ReportPropertyChanged("Description");
                }
			}
		}
        private global::System.String _Description;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.String SegmentType
		{
			get
			{
				return _SegmentType;
			}
            set
			{
                if (_SegmentType != value)
				{
                    ReportPropertyChanging("SegmentType");
                    _SegmentType = StructuralObject.SetValidValue(value, false, "SegmentType");
                    ReportPropertyChanged("SegmentType");
                }
			}
		}
        private global::System.String _SegmentType;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Guid ActiveSubComponentId
		{
			get
			{
				return _ActiveSubComponentId;
			}
            set
			{
                if (_ActiveSubComponentId != value)
				{
                    ReportPropertyChanging("ActiveSubComponentId");
                    _ActiveSubComponentId = StructuralObject.SetValidValue(value, "ActiveSubComponentId");
                    ReportPropertyChanged("ActiveSubComponentId");
                }
			}
		}
        private global::System.Guid _ActiveSubComponentId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ChildIndex
		{
			get
			{
				return _ChildIndex;
			}
            set
			{
                if (_ChildIndex != value)
				{
                    ReportPropertyChanging("ChildIndex");
                    _ChildIndex = StructuralObject.SetValidValue(value, "ChildIndex");
                    ReportPropertyChanged("ChildIndex");
                }
			}
		}
        private global::System.Int32 _ChildIndex;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ParentIndex
		{
			get
			{
				return _ParentIndex;
			}
            set
			{
                if (_ParentIndex != value)
				{
                    ReportPropertyChanging("ParentIndex");
                    _ParentIndex = StructuralObject.SetValidValue(value, "ParentIndex");
                    ReportPropertyChanged("ParentIndex");
                }
			}
		}
        private global::System.Int32 _ParentIndex;

        #endregion

    }
    
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ComponentType")]
    [Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class ComponentType : EntityObject
	{
	    #region Factory Method
	
		/// <summary>
		/// Create a new ComponentType object.
		/// </summary>
		/// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="compositeId">Initial value of the CompositeId property.</param>
		/// <param name="repeats">Initial value of the Repeats property.</param>
		/// <param name="segmentTypeId">Initial value of the SegmentTypeId property.</param>
		public static ComponentType CreateComponentType(global::System.Int32 componentTypeId, global::System.String name, global::System.Int32 compositeId, global::System.Int32 repeats, global::System.Int32 segmentTypeId)
		{
            ComponentType componentType = new ComponentType();
			componentType.ComponentTypeId = componentTypeId;
			componentType.Name = name;
			componentType.CompositeId = compositeId;
			componentType.Repeats = repeats;
			componentType.SegmentTypeId = segmentTypeId;
			return componentType;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 ComponentTypeId
		{
			get
			{
				return _ComponentTypeId;
			}
            set
			{
                if (_ComponentTypeId != value)
				{
                    ReportPropertyChanging("ComponentTypeId");
                    _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                    ReportPropertyChanged("ComponentTypeId");
                }
			}
		}
        private global::System.Int32 _ComponentTypeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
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
        private global::System.String _Name;
        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 CompositeId
		{
			get
			{
				return _CompositeId;
			}
            set
			{
                    ReportPropertyChanging("CompositeId");
                    _CompositeId = StructuralObject.SetValidValue(value, "CompositeId");
                    ReportPropertyChanged("CompositeId");
            }
		}
        private global::System.Int32 _CompositeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Boolean> Required
		{
			get
			{
				return _Required;
			}
            set
			{
                    ReportPropertyChanging("Required");
                    _Required = StructuralObject.SetValidValue(value, "Required");
                    ReportPropertyChanged("Required");
            }
		}
        private Nullable<global::System.Boolean> _Required;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 Repeats
		{
			get
			{
				return _Repeats;
			}
            set
			{
                    ReportPropertyChanging("Repeats");
                    _Repeats = StructuralObject.SetValidValue(value, "Repeats");
                    ReportPropertyChanged("Repeats");
            }
		}
        private global::System.Int32 _Repeats;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Int32> Length
		{
			get
			{
				return _Length;
			}
            set
			{
                    ReportPropertyChanging("Length");
                    _Length = StructuralObject.SetValidValue(value, "Length");
                    ReportPropertyChanged("Length");
            }
		}
        private Nullable<global::System.Int32> _Length;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Int32> DefTableId
		{
			get
			{
				return _DefTableId;
			}
            set
			{
                    ReportPropertyChanging("DefTableId");
                    _DefTableId = StructuralObject.SetValidValue(value, "DefTableId");
                    ReportPropertyChanged("DefTableId");
            }
		}
        private Nullable<global::System.Int32> _DefTableId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Boolean> Supported
		{
			get
			{
				return _Supported;
			}
            set
			{
                    ReportPropertyChanging("Supported");
                    _Supported = StructuralObject.SetValidValue(value, "Supported");
                    ReportPropertyChanged("Supported");
            }
		}
        private Nullable<global::System.Boolean> _Supported;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SegmentTypeId
		{
			get
			{
				return _SegmentTypeId;
			}
            set
			{
                    ReportPropertyChanging("SegmentTypeId");
                    _SegmentTypeId = StructuralObject.SetValidValue(value, "SegmentTypeId");
                    ReportPropertyChanged("SegmentTypeId");
            }
		}
        private global::System.Int32 _SegmentTypeId;
        #endregion

    }
    
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="Composite")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class Composite : EntityObject
	{
        #region Factory Method
	
		/// <summary>
		/// Create a new Composite object.
		/// </summary>
		/// <param name="compositeId">Initial value of the CompositeId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="description">Initial value of the Description property.</param>
		public static Composite CreateComposite(global::System.Int32 compositeId, global::System.String name, global::System.String description)
		{
            Composite composite = new Composite();
			composite.CompositeId = compositeId;
			composite.Name = name;
			composite.Description = description;
			return composite;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 CompositeId
		{
			get
			{
				return _CompositeId;
			}
            set
			{
                if (_CompositeId != value)
				{
                    ReportPropertyChanging("CompositeId");
                    _CompositeId = StructuralObject.SetValidValue(value, "CompositeId");
                    ReportPropertyChanged("CompositeId");
                }
			}
		}
        private global::System.Int32 _CompositeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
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
        private global::System.String _Name;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.String Description
		{
			get
			{
				return _Description;
			}
            set
			{
                    ReportPropertyChanging("Description");
                    _Description = StructuralObject.SetValidValue(value, false, "Description");
                    ReportPropertyChanged("Description");
            }
		}
        private global::System.String _Description;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
        public Nullable<global::System.Boolean> HasSub
		{
			get
			{
				return _HasSub;
			}
            set
			{
                    ReportPropertyChanging("HasSub");
                    _HasSub = StructuralObject.SetValidValue(value, "HasSub");
                    ReportPropertyChanged("HasSub");
            }
		}
        private Nullable<global::System.Boolean> _HasSub;

        #endregion

	}

    /// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="CompositeToComposite")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class CompositeToComposite : EntityObject
	{
        #region Factory Method
	
		/// <summary>
		/// Create a new CompositeToComposite object.
		/// </summary>
		/// <param name="index">Initial value of the Index property.</param>
		/// <param name="compositeId">Initial value of the CompositeId property.</param>
		/// <param name="subCompositeId">Initial value of the SubCompositeId property.</param>
		/// <param name="name">Initial value of the Name property.</param>
		/// <param name="required">Initial value of the Required property.</param>
		/// <param name="anyLength">Initial value of the AnyLength property.</param>
		/// <param name="max">Initial value of the Max property.</param>
		public static CompositeToComposite CreateCompositeToComposite(global::System.Int32 index, global::System.Int32 compositeId, global::System.Int32 subCompositeId, global::System.String name, global::System.Boolean required, global::System.Boolean anyLength, global::System.Int32 max)
		{
            CompositeToComposite compositeToComposite = new CompositeToComposite();
			compositeToComposite.Index = index;
			compositeToComposite.CompositeId = compositeId;
			compositeToComposite.SubCompositeId = subCompositeId;
			compositeToComposite.Name = name;
			compositeToComposite.Required = required;
			compositeToComposite.AnyLength = anyLength;
			compositeToComposite.Max = max;
			return compositeToComposite;
        }
        #endregion
        #region Primitive Properties
		
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 Index
		{
			get
			{
				return _Index;
			}
            set
			{
                if (_Index != value)
				{
                    ReportPropertyChanging("Index");
                    _Index = StructuralObject.SetValidValue(value, "Index");
                    ReportPropertyChanged("Index");
                }
			}
		}
        private global::System.Int32 _Index;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 CompositeId
		{
			get
			{
				return _CompositeId;
			}
            set
			{
                if (_CompositeId != value)
				{
                    ReportPropertyChanging("CompositeId");
                    _CompositeId = StructuralObject.SetValidValue(value, "CompositeId");
                    ReportPropertyChanged("CompositeId");
                }
			}
		}
        private global::System.Int32 _CompositeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 SubCompositeId
		{
			get
			{
				return _SubCompositeId;
			}
            set
			{
                if (_SubCompositeId != value)
				{
                    ReportPropertyChanging("SubCompositeId");
                    _SubCompositeId = StructuralObject.SetValidValue(value, "SubCompositeId");
                    ReportPropertyChanged("SubCompositeId");
                }
			}
		}
        private global::System.Int32 _SubCompositeId;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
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
                    ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false, "Name");
                    ReportPropertyChanged("Name");
                }
			}
		}
        private global::System.String _Name;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Boolean Required
		{
			get
			{
				return _Required;
			}
            set
			{
                if (_Required != value)
				{
                    ReportPropertyChanging("Required");
                    _Required = StructuralObject.SetValidValue(value, "Required");
                    ReportPropertyChanged("Required");
                }
			}
		}
        private global::System.Boolean _Required;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Boolean AnyLength
		{
			get
			{
				return _AnyLength;
			}
            set
			{
                if (_AnyLength != value)
				{
                    ReportPropertyChanging("AnyLength");
                    _AnyLength = StructuralObject.SetValidValue(value, "AnyLength");
                    ReportPropertyChanged("AnyLength");
                }
			}
		}
        private global::System.Boolean _AnyLength;

        /// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
        public global::System.Int32 Max
		{
			get
			{
				return _Max;
			}
            set
			{
                if (_Max != value)
				{
                    ReportPropertyChanging("Max");
                    _Max = StructuralObject.SetValidValue(value, "Max");
                    ReportPropertyChanged("Max");
                }
			}
		}
        private global::System.Int32 _Max;
        #endregion
	}
}
