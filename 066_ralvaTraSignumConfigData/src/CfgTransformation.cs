/*
 * Maps a transformation setting between the runtime Transformation settings object and an Entity
 * Framework entity in the ConfigModel. The constructor that takes a Transformation copies its
 * scalar values onto the entity. When a pre-filter group id is set, it also builds a related
 * CfgFilterGroup holding one CfgFilter per source filter. ConvertToInfo goes the other way: it
 * reads the backing fields and the related group's filters into a new Transformation. Each scalar
 * setter wraps its write in ReportPropertyChanging and ReportPropertyChanged so EntityObject
 * change tracking sees it. The filter group has no field of its own and is read and written
 * through the RelationshipManager under the FK_Transformation_FilterGroup relationship.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;

using ralvaTra.Signum.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Entity for one row of the CfgTransformations set. Because the DataContract has IsReference
    /// set, serialized graphs keep shared references and cycles between this entity and its filter
    /// group instead of writing duplicate copies.
    /// </summary>
    [Serializable]
    [DataContractAttribute(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgTransformation")]
    public class CfgTransformation : EntityObject, ICfgBase
    {
        /// <summary>
        /// Used by Entity Framework when it materializes rows and by CreateCfgTransformation. It
        /// leaves every field at its default and attaches no filter group.
        /// </summary>
        public CfgTransformation()
        {

        }

        /// <summary>
        /// Each assignment goes through the public setter, so change notifications fire and any
        /// required string that arrives as null is rejected by SetValidValue. Parameters is not
        /// assigned here and stays null.
        /// </summary>
        public CfgTransformation(Transformation trans)
        {
            TransformationId = trans.TransformationId;
            TransformationName = trans.TransformationName;
            TransformationShortName = trans.TransformationShortName;
            TypeName = trans.TypeName;
            AssemblyName = trans.AssemblyName;
            UIAssemblyName = trans.UIAssemblyName;
            UITypeName = trans.UITypeName;
            UIAssemblyName = trans.UIAssemblyName;
            BlockSize = trans.BlockSize;
            Overlap = trans.Overlap;
            MinLabels = trans.MinLabels;
            MaxLabels = trans.MaxLabels;
            // Copied first so the scalar always starts as the source id. The check below then
            // turns an empty id into null.
            PreFilterGroupId = trans.PreFilterGroupId;
            // Guid.Empty marks a transformation without a pre-filter group; none is attached.
            if (trans.PreFilterGroupId == Guid.Empty)
            {
                // Returning here skips building the group, so the source's Filters collection is
                // not read at all when the group id is empty.
                PreFilterGroupId = null;
                return;
            }
            // A new group object is created rather than looked up. Assigning it through the
            // navigation property registers the link in the relationship manager. For example, a
            // source with group id G and three filters yields one group with id G holding three
            // CfgFilter entities.
            CfgFilterGroup = new CfgFilterGroup();
            CfgFilterGroup.FilterGroupId = trans.PreFilterGroupId;
            foreach (Filter f in trans.Filters)
            {
                // Filters are added in the order trans.Filters enumerates them, and each one is
                // given the same group id that the parent group carries.
                CfgFilterGroup.CfgFilters.Add(new CfgFilter(f, trans.PreFilterGroupId));
            }
        }

        /// <summary>
        /// Rebuilds a Transformation from the entity's current state for callers that work with
        /// ISettingsInfo. It reads the private backing fields directly, so no change notifications
        /// are raised.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            List<Filter> filters = new List<Filter>();
            // When the navigation property yields null, the list stays empty and an empty array,
            // not null, is passed on.
            if (CfgFilterGroup != null)
            {
                foreach (CfgFilter currCfgFilter in CfgFilterGroup.CfgFilters)
                {
                    // The filters keep the order in which the group's CfgFilters collection
                    // enumerates them.
                    filters.Add(currCfgFilter.ConvertToInfo() as Filter);
                }
            }

            // PreFilterGroupId is not among the arguments; only the filters derived from the group
            // are passed, followed by the raw Parameters string, which may be null.
            Transformation info = new Transformation(_TransformationId, _TransformationName, _TransformationShortName, 
                _TypeName, _AssemblyName, _UITypeName, _UIAssemblyName,
                _BlockSize, _Overlap, _MinLabels, _MaxLabels,
                filters.ToArray(),
                 _Parameters);
            return info;
        }


        /// <summary>
        /// Factory that sets every non-nullable scalar in one call. PreFilterGroupId, Parameters
        /// and the filter group stay unset, which matches the two columns marked nullable in the
        /// model.
        /// </summary>
        public static CfgTransformation CreateCfgTransformation(global::System.Guid transformationId, global::System.String transformationName, global::System.String transformationShortName, global::System.String typeName, global::System.String assemblyName, global::System.String uITypeName, global::System.String uIAssemblyName, global::System.Double blockSize, global::System.Double overlap, global::System.Int32 minLabels, global::System.Int32 maxLabels)
        {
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

        #region Primitive Properties

        /// <summary>
        /// Entity key of the row. Entity Framework uses it to identify this entity within a
        /// context, so two entities with the same id cannot both be tracked by one context.
        /// </summary>
        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        public global::System.Guid TransformationId
        {
            get
            {
                return _TransformationId;
            }
            set
            {
                // Unlike the other setters, this one reports a change only when the value differs,
                // so assigning the same key again raises no notifications.
                if (_TransformationId != value)
                {
                    ReportPropertyChanging("TransformationId");
                    _TransformationId = StructuralObject.SetValidValue(value, "TransformationId");
                    ReportPropertyChanged("TransformationId");
                }
            }
        }
        private global::System.Guid _TransformationId;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.String TransformationName
        {
            get
            {
                return _TransformationName;
            }
            set
            {
                ReportPropertyChanging("TransformationName");
                // Passing false for isNullable makes SetValidValue throw a ConstraintException on
                // null. ReportPropertyChanging has already run by then, while the field keeps its
                // old value.
                _TransformationName = StructuralObject.SetValidValue(value, false, "TransformationName");
                ReportPropertyChanged("TransformationName");
            }
        }
        private global::System.String _TransformationName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.String _TransformationShortName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.String TypeName
        {
            get
            {
                return _TypeName;
            }
            set
            {
                ReportPropertyChanging("TypeName");
                // Same required-string rule as TransformationName: TypeName, AssemblyName and the
                // two UI names all reject null.
                _TypeName = StructuralObject.SetValidValue(value, false, "TypeName");
                ReportPropertyChanged("TypeName");
            }
        }
        private global::System.String _TypeName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.String _AssemblyName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.String _UITypeName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.String _UIAssemblyName;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Double BlockSize
        {
            get
            {
                return _BlockSize;
            }
            set
            {
                ReportPropertyChanging("BlockSize");
                // Any double is accepted, including zero, negative values or NaN; no range is
                // enforced here.
                _BlockSize = StructuralObject.SetValidValue(value, "BlockSize");
                ReportPropertyChanged("BlockSize");
            }
        }
        private global::System.Double _BlockSize;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.Double _Overlap;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        public global::System.Int32 MinLabels
        {
            get
            {
                return _MinLabels;
            }
            set
            {
                ReportPropertyChanging("MinLabels");
                // Nothing ties MinLabels to MaxLabels here, so an entity with MinLabels 5 and
                // MaxLabels 2 is stored as given.
                _MinLabels = StructuralObject.SetValidValue(value, "MinLabels");
                ReportPropertyChanged("MinLabels");
            }
        }
        private global::System.Int32 _MinLabels;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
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
        private global::System.Int32 _MaxLabels;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<global::System.Guid> PreFilterGroupId
        {
            get
            {
                return _PreFilterGroupId;
            }
            set
            {
                ReportPropertyChanging("PreFilterGroupId");
                // Null means no filter group. The Transformation-based constructor produces null
                // from Guid.Empty.
                _PreFilterGroupId = StructuralObject.SetValidValue(value, "PreFilterGroupId");
                ReportPropertyChanged("PreFilterGroupId");
            }
        }
        private Nullable<global::System.Guid> _PreFilterGroupId;

        [DataMemberAttribute()]
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        public global::System.String Parameters
        {
            get 
            {
                return _Parameters;
            }
            set 
            {
                ReportPropertyChanging("Parameters");
                // Passing true allows null, so Parameters is the one string on this entity that
                // may be left unset.
                _Parameters = StructuralObject.SetValidValue(value, true, "Parameters");
                ReportPropertyChanged("Parameters");
            }

        }

        private global::System.String _Parameters;

        #endregion

        #region Navigation Properties

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Transformation_FilterGroup", "CfgFilterGroup")]
        public CfgFilterGroup CfgFilterGroup
        {
            get
            {
                // Looks up the reference through the relationship manager on every read. For an
                // attached entity with lazy loading on, reading Value can load the group from the
                // store. It yields null when no group is related.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup").Value;
            }
            // Assigning Value adds or replaces the single related group, and assigning null
            // removes the relationship.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<CfgFilterGroup> CfgFilterGroupReference
        {
            get
            {
                // Returns the EntityReference itself, so callers can call Load on it or read its
                // EntityKey without going through Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup");
            }
            set
            {
                // Null is ignored, so the existing reference is kept. InitializeRelatedReference
                // is intended for deserialization, when an incoming reference object must be wired
                // to this entity's relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<CfgFilterGroup>("ConfigModel.FK_Transformation_FilterGroup", "CfgFilterGroup", value);
                }
            }
        }

        #endregion
    }
}
