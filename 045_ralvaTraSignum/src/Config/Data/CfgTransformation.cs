/*
 * Maps one stored transformation configuration to an Entity Framework entity and converts between
 * it and the runtime Transformation object. The constructor that takes a Transformation copies its
 * scalar values and, when a pre-filter group id is set, builds a related CfgFilterGroup holding
 * one CfgFilter for each runtime filter. ConvertToInfo goes the other way: it reads the backing
 * fields and collects filters from whatever group is currently related. Every scalar setter
 * brackets its assignment with change-tracking notifications. The filter group is reached only
 * through the entity's RelationshipManager, under the relationship named
 * FK_Transformation_FilterGroup.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Config.Data
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgTransformation")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CfgTransformation : EntityObject, ralvaTra.Signum.Data.ICfgBase
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new CfgTransformation object.
        /// </summary>
        /// <param name="transformationId">Initial value of the TransformationId property.</param>
        /// <param name="transformationName">Initial value of the TransformationName property.</param>
        /// <param name="transformationShortName">Initial value of the TransformationShortName property.</param>
        /// <param name="typeName">Initial value of the TypeName property.</param>
        /// <param name="assemblyName">Initial value of the AssemblyName property.</param>
        /// <param name="uITypeName">Initial value of the UITypeName property.</param>
        /// <param name="uIAssemblyName">Initial value of the UIAssemblyName property.</param>
        /// <param name="blockSize">Initial value of the BlockSize property.</param>
        /// <param name="overlap">Initial value of the Overlap property.</param>
        /// <param name="minLabels">Initial value of the MinLabels property.</param>
        /// <param name="maxLabels">Initial value of the MaxLabels property.</param>
        public static CfgTransformation CreateCfgTransformation(global::System.Guid transformationId, global::System.String transformationName, global::System.String transformationShortName, global::System.String typeName, global::System.String assemblyName, global::System.String uITypeName, global::System.String uIAssemblyName, global::System.Double blockSize, global::System.Double overlap, global::System.Int32 minLabels, global::System.Int32 maxLabels)
        {
            // Only the non-nullable columns are taken as arguments, so PreFilterGroupId,
            // Parameters and LastUpdated stay null on the new object. Each assignment goes through
            // the property setter, so the usual change notifications and null checks apply.
            CfgTransformation cfgTransformation = new CfgTransformation();
            cfgTransformation.TransformationId = transformationId;
            cfgTransformation.TransformationName = transformationName;
            cfgTransformation.TransformationShortName = transformationShortName;
            cfgTransformation.TypeName = typeName;
            cfgTransformation.AssemblyName = assemblyName;
            cfgTransformation.UITypeName = uITypeName;
            cfgTransformation.UIAssemblyName = uIAssemblyName;
            cfgTransformation.BlockSize = blockSize;
            cfgTransformation.Overlap = overlap;
            cfgTransformation.MinLabels = minLabels;
            cfgTransformation.MaxLabels = maxLabels;
            return cfgTransformation;
        }

        #endregion

        /// <summary>
        /// Used by CreateCfgTransformation, which then fills every required property through the
        /// setters.
        /// </summary>
        public CfgTransformation()
        {
            
        }

        /// <summary>
        /// Builds a storable entity from a runtime Transformation. The scalar values are copied
        /// first, and the filter group is only attached afterwards, once PreFilterGroupId shows
        /// that one exists.
        /// </summary>
        public CfgTransformation(Transformation trans)
        {
            this.TransformationId = trans.TransformationId;
            this.TransformationName = trans.TransformationName;
            this.TransformationShortName = trans.TransformationShortName;
            this.TypeName = trans.TypeName;
            this.AssemblyName = trans.AssemblyName;
            this.UIAssemblyName = trans.UIAssemblyName;
            this.UITypeName = trans.UITypeName;
            this.UIAssemblyName = trans.UIAssemblyName;
            this.BlockSize = trans.BlockSize;        
            this.Overlap = trans.Overlap;
            this.MinLabels = trans.MinLabels;    
            this.MaxLabels = trans.MaxLabels;
            // A null PreFilterGroupId means the transformation has no pre-filter group in storage;
            // the runtime object marks that with Guid.Empty.
            this.PreFilterGroupId = trans.PreFilterGroupId;
            // LastUpdated is copied before the early return below, so it is kept even when the
            // transformation has no filter group.
            this.LastUpdated = trans.LastUpdated;
            // Guid.Empty ends the constructor here, after the stored id is reset to null. No group
            // is created, and any entries in trans.Filters are ignored in this case.
            if (trans.PreFilterGroupId == Guid.Empty)
            {
                this.PreFilterGroupId = null;
                return;
            }
            
            // The getter resolves the reference through the RelationshipManager, and a new group
            // is created only when none is related yet.
            if (CfgFilterGroup == null)
            {
                CfgFilterGroup = new CfgFilterGroup();
            }
            // The group's key is given the same Guid as PreFilterGroupId, so the foreign-key value
            // and the related group name the same group.
            CfgFilterGroup.FilterGroupId = trans.PreFilterGroupId;
            // trans.Filters is enumerated directly, so it must be non-null whenever
            // PreFilterGroupId is not Guid.Empty.
            foreach (Filter theFilter in trans.Filters)
            {
                // Each runtime filter is wrapped in a CfgFilter that is also told the owning group
                // id, and is added to the group's CfgFilters collection.
                CfgFilterGroup.CfgFilters.Add(new CfgFilter(theFilter, trans.PreFilterGroupId));
            }
        }

        /// <summary>
        /// Rebuilds a runtime Transformation from this entity's backing fields, which skips the
        /// property getters. Filters come only from the currently related CfgFilterGroup, in its
        /// collection order. If no group is related, the resulting Transformation gets an empty
        /// filter array, not null.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            List<Filter> filters = new List<Filter>();
            if (this.CfgFilterGroup != null)
            {
                foreach (CfgFilter theFilter in this.CfgFilterGroup.CfgFilters)
                {
                    // Each stored filter converts itself, and the result is cast back to Filter so
                    // it can go into the typed list.
                    filters.Add((theFilter.ConvertToInfo() as Filter));
                }
            }

            // Parameters is passed straight from its backing field, so a null value reaches the
            // Transformation constructor unchanged.
            return new Transformation(_TransformationId, _TransformationName, _TransformationShortName, _TypeName, _AssemblyName, _UITypeName, _UIAssemblyName, _BlockSize, _Overlap, _MinLabels, _MaxLabels, filters.ToArray(), _Parameters)
            {
                LastUpdated = LastUpdated
            };
        }

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid TransformationId
        {
            get
            {
                return _TransformationId;
            }
            // Only this key property skips the notifications when the new value equals the current
            // one. The other setters report a change on every assignment, even with the same
            // value.
            set
            {
                if (_TransformationId != value)
                {
                    // ReportPropertyChanging and ReportPropertyChanged surround the assignment so
                    // the change tracker can see the value before and after the change.
                    ReportPropertyChanging("TransformationId");
                    _TransformationId = StructuralObject.SetValidValue(value, "TransformationId");
                    ReportPropertyChanged("TransformationId");
                }
            }
        }
        /// <summary>
        /// Backing field for the entity key, which the constructors and ConvertToInfo read and
        /// write through TransformationId.
        /// </summary>
        private global::System.Guid _TransformationId;
        private string _TransformationName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TransformationName
        {
            get
            {
                return _TransformationName;
            }
            // The false argument marks the column as non-nullable, so assigning null throws. This
            // also makes the factory and the Transformation constructor throw if given a null
            // name.
            set
            {
                ReportPropertyChanging("TransformationName");
                _TransformationName = StructuralObject.SetValidValue(value, false, "TransformationName");
                ReportPropertyChanged("TransformationName");
            }
        }
        private string _TransformationShortName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TransformationShortName
        {
            get
            {
                return _TransformationShortName;
            }
            set
            {
                ReportPropertyChanging("TransformationShortName");
                _TransformationShortName = StructuralObject.SetValidValue(value, false, "TransformationShortName");
                ReportPropertyChanged("TransformationShortName");
            }
        }
        private string _TypeName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String TypeName
        {
            get
            {
                return _TypeName;
            }
            // Like the other required string columns, a null type name is rejected here.
            set
            {
                ReportPropertyChanging("TypeName");
                _TypeName = StructuralObject.SetValidValue(value, false, "TypeName");
                ReportPropertyChanged("TypeName");
            }
        }
        private string _AssemblyName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AssemblyName
        {
            get
            {
                return _AssemblyName;
            }
            set
            {
                ReportPropertyChanging("AssemblyName");
                _AssemblyName = StructuralObject.SetValidValue(value, false, "AssemblyName");
                ReportPropertyChanged("AssemblyName");
            }
        }
        private string _UITypeName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UITypeName
        {
            get
            {
                return _UITypeName;
            }
            set
            {
                ReportPropertyChanging("UITypeName");
                _UITypeName = StructuralObject.SetValidValue(value, false, "UITypeName");
                ReportPropertyChanged("UITypeName");
            }
        }
        private string _UIAssemblyName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UIAssemblyName
        {
            get
            {
                return _UIAssemblyName;
            }
            set
            {
                ReportPropertyChanging("UIAssemblyName");
                _UIAssemblyName = StructuralObject.SetValidValue(value, false, "UIAssemblyName");
                ReportPropertyChanged("UIAssemblyName");
            }
        }
        /// <summary>
        /// BlockSize and Overlap are stored as doubles. No range check is done here, so any double
        /// value is accepted.
        /// </summary>
        private double _BlockSize;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double BlockSize
        {
            get
            {
                return _BlockSize;
            }
            set
            {
                ReportPropertyChanging("BlockSize");
                _BlockSize = StructuralObject.SetValidValue(value, "BlockSize");
                ReportPropertyChanged("BlockSize");
            }
        }
        private double _Overlap;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double Overlap
        {
            get
            {
                return _Overlap;
            }
            set
            {
                ReportPropertyChanging("Overlap");
                _Overlap = StructuralObject.SetValidValue(value, "Overlap");
                ReportPropertyChanged("Overlap");
            }
        }
        /// <summary>
        /// MinLabels and MaxLabels are checked against each other nowhere in this class, so a
        /// minimum larger than the maximum is stored as given.
        /// </summary>
        private int _MinLabels;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MinLabels
        {
            get
            {
                return _MinLabels;
            }
            set
            {
                ReportPropertyChanging("MinLabels");
                _MinLabels = StructuralObject.SetValidValue(value, "MinLabels");
                ReportPropertyChanged("MinLabels");
            }
        }
        private int _MaxLabels;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MaxLabels
        {
            get
            {
                return _MaxLabels;
            }
            set
            {
                ReportPropertyChanging("MaxLabels");
                _MaxLabels = StructuralObject.SetValidValue(value, "MaxLabels");
                ReportPropertyChanged("MaxLabels");
            }
        }
        /// <summary>
        /// Null means no pre-filter group. The Transformation constructor turns a Guid.Empty from
        /// the runtime object into this null.
        /// </summary>
        private Nullable<global::System.Guid> _PreFilterGroupId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> PreFilterGroupId
        {
            get
            {
                return _PreFilterGroupId;
            }
            // A null id is accepted here, because the column is declared nullable.
            set
            {
                ReportPropertyChanging("PreFilterGroupId");
                _PreFilterGroupId = StructuralObject.SetValidValue(value, "PreFilterGroupId");
                ReportPropertyChanged("PreFilterGroupId");
            }
        }
        private string _Parameters;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Parameters
        {
            get
            {
                return _Parameters;
            }
            // Passing true allows null, so Parameters may stay unset without the setter throwing.
            set
            {
                ReportPropertyChanging("Parameters");
                _Parameters = StructuralObject.SetValidValue(value, true, "Parameters");
                ReportPropertyChanged("Parameters");
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
            // A null LastUpdated is stored as null.
            set
            {
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
            }
        }

        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Transformation_FilterGroup", "CfgFilterGroup")]
        public CfgFilterGroup CfgFilterGroup
        {
            // Each read asks the RelationshipManager for the reference again and returns its
            // Value, which is null when no group is related or none has been loaded.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup").Value;
            }
            // Assigning through the reference's Value relates or unrelates the group in the change
            // tracker, instead of storing it in a field of this class.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                // Gives access to the EntityReference object itself, for callers that need more
                // than the related value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // A null assignment is silently ignored. A non-null reference is attached with
                // InitializeRelatedReference, which ties it to this entity's relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }

        #endregion

    }

    #endregion

    
}
#pragma warning restore 1591
