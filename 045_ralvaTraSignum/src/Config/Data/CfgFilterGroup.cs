/*
 * Represents a group of filters in the configuration model and keeps its child filter rows in step
 * with a list of Filter settings objects. The constructors create one CfgFilter per Filter, and
 * every child shares the group's id. Update reconciles the existing children against a new list by
 * deleting, adding or updating rows matched by FilterId. The children are held in an Entity
 * Framework relationship collection rather than a field, so they are reached through the
 * relationship manager.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Signum.Data;
using Signum.VitalSigns.CMS;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Signum.Config.Data
{
	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgFilterGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
	public partial class CfgFilterGroup : EntityObject, ICfgBase
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new CfgFilterGroup object.
		/// </summary>
		public static CfgFilterGroup CreateCfgFilterGroup(global::System.Guid filterGroupId)
		{
			CfgFilterGroup cfgFilterGroup = new CfgFilterGroup();
			cfgFilterGroup.FilterGroupId = filterGroupId;
			return cfgFilterGroup;
		}

		#endregion
		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
		public global::System.Guid FilterGroupId
		{
			get
			{
				return _FilterGroupId;
			}
			set
			{
				// The key setter ignores an assignment of the current value, so no change
				// notification is raised for it.
				if (_FilterGroupId != value)
				{
					OnFilterGroupIdChanging(value);
					ReportPropertyChanging("FilterGroupId");
					_FilterGroupId = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("FilterGroupId");
					OnFilterGroupIdChanged();
				}
			}
		}
		private global::System.Guid _FilterGroupId;
		partial void OnFilterGroupIdChanging(global::System.Guid value);
		partial void OnFilterGroupIdChanged();
    

		#endregion
		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_Filter_FilterGroup", "CfgFilter")]
		public EntityCollection<CfgFilter> CfgFilters
		{
			get
			{
				// The children live in the relationship manager under the FK_Filter_FilterGroup
				// relationship; this class keeps no field for them.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgFilter>("ConfigModel.FK_Filter_FilterGroup", "CfgFilter");
			}
			set
			{
				// A null assignment is ignored and leaves the existing collection in place.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgFilter>("ConfigModel.FK_Filter_FilterGroup", "CfgFilter", value);
				}
			}
		}

        #endregion

        public CfgFilterGroup()
        {

        }
        public CfgFilterGroup(Guid filtergroupId)
        {
            this.FilterGroupId = filtergroupId;
        }

        /// <summary>
        /// Each Filter becomes a child whose FilterGroupId equals the id passed in; an empty
        /// sequence gives a group with no children.
        /// </summary>
        public CfgFilterGroup(IEnumerable<Filter> filters, Guid filterGroupId)
            : this(filterGroupId)
        {
            foreach (var f in filters)
            {
                var cfgfilter = new CfgFilter(f, filterGroupId);
                this.CfgFilters.Add(cfgfilter);
            }
        }
        public CfgFilterGroup(IEnumerable<Filter> filters)
        {
            // The group key is generated here and then stamped on every child created in the loop.
            this.FilterGroupId = Guid.NewGuid();

            foreach (var f in filters)
            {
                var cfgfilter = new CfgFilter(f, this.FilterGroupId);
                this.CfgFilters.Add(cfgfilter);
            }
        }


        public ISettingsInfo ConvertToInfo()
        {
            throw new NotImplementedException();
        }
        public void DeleteSubItems(ref ConfigEntities context)
        {
            throw new NotImplementedException();
        }
        public void Update(IEnumerable<Filter> modifiedFilters, ConfigEntities context)
        {
            // first, cleanup deleted filters
            var deletedFilters = this.CfgFilters.Select(f => f.FilterId).Except(modifiedFilters.Select(mf => mf.FilterId)).ToList();

            // deletedFilters is built with ToList before this loop because the loop removes items
            // from CfgFilters, and enumerating a collection while changing it would fail. Except
            // yields each id only once.
            foreach (var filterIdtoDelete in deletedFilters)
            {
                // Single throws if no child, or more than one child, has this id. Removing the
                // filter from the collection only breaks the relationship; the context lookup
                // below marks the tracked row deleted, so it is removed from the store when the
                // context is saved.
                var filter = CfgFilters.Single(f => f.FilterId == filterIdtoDelete);
                this.CfgFilters.Remove(filter);
                var contextFilter = context.CfgFilters.SingleOrDefault(f => f.FilterId == filterIdtoDelete);
                if (contextFilter != null)
                {
                    context.CfgFilters.DeleteObject(contextFilter);
                }
            }

            // Example: children A and B with a modified list of B and C delete A, update B through
            // CfgFilter.Update and add C as a new child with this group's id. A Filter whose
            // FilterId is Guid.Empty never matches a child, so it is added under a fresh random
            // key.
            foreach (var filterToAddOrUpdate in modifiedFilters)
            {
                var currentFilter = this.CfgFilters.SingleOrDefault(f => f.FilterId == filterToAddOrUpdate.FilterId);
                if (currentFilter == null)
                {
                    this.CfgFilters.Add(new CfgFilter(filterToAddOrUpdate, this.FilterGroupId));
                }
                else
                {
                    currentFilter.Update(filterToAddOrUpdate);
                }
            }
        }
    }
}
