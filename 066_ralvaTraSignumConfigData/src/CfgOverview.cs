/*
 * Stores an Overview settings object in an Entity Framework entity as identifiers plus a view
 * portion. The converting constructor reduces the overview's montage and transformation to their
 * ids. ConvertToInfo builds a new Overview around new Transformation and Montage objects that hold
 * only those ids. OverviewId is the entity key. OverviewSetupId, MontageId and TransformationId
 * are plain Guid properties, and this class has no navigation properties to the rows they name.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using ralvaTra.Signum.Data;

using ralvaTra.Signum.Config.Data.Context;
#endregion

namespace ralvaTra.Signum.Config.Data
{
	#region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgOverview")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgOverview : EntityObject , ICfgBase
    {

        /// <summary>
        /// Initialize a new CfgOverview object.
        /// </summary>
        /// 
        public CfgOverview()
        { 
        }
        /// <summary>
        /// Writes the backing fields directly, so no change notifications are raised. The overview
        /// and both its Montage and Transformation must be non-null, because their ids are read
        /// without checks.
        /// </summary>
        public CfgOverview(Overview overview)
        {
            _OverviewId = overview.OverviewId;
            _OverviewSetupId = overview.OverviewSetupId;
            _MontageId = overview.Montage.MontageId;
            _TransformationId = overview.Transformation.TransformationId;
            _ViewPortion = overview.ViewPortion;
        }



        /// <summary>
        /// Only identifiers survive the round trip. Any montage channels or transformation settings
        /// the original overview held are not stored in this entity and are absent from the result.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var transFormation = new Transformation();
            transFormation.TransformationId = TransformationId;
            // The montage is constructed from a null channel id sequence, so it receives no
            // channel ids from this entity.
            IEnumerable<Guid> channelIds = null;
            var montage = new Montage(channelIds);
            montage.MontageId = MontageId;

            // The arguments go in the order id, setup id, transformation, montage, view portion.
            // The factory below also takes the transformation id before the montage id.
            var result = new Overview(OverviewId, OverviewSetupId, transFormation, montage, ViewPortion);
            return result;
        }


        #region Factory Method
    	
        /// <summary>
        /// Create a new CfgOverview object.
        /// </summary>
        /// <param name="overviewId">Initial value of the OverviewId property.</param>
        /// <param name="overviewSetupId">Initial value of the OverviewSetupId property.</param>
        /// <param name="transformationId">Initial value of the TransformationId property.</param>
        /// <param name="montageId">Initial value of the MontageId property.</param>
        /// <param name="viewPortion">Initial value of the ViewPortion property.</param>
        public static CfgOverview CreateCfgOverview(global::System.Guid overviewId, global::System.Guid overviewSetupId, global::System.Guid transformationId, global::System.Guid montageId, global::System.Double viewPortion)
        {
            // Assigns through the setters, so each value raises the change-tracking pair on the
            // new entity.
            CfgOverview cfgOverview = new CfgOverview();
            cfgOverview.OverviewId = overviewId;
            cfgOverview.OverviewSetupId = overviewSetupId;
            cfgOverview.TransformationId = transformationId;
            cfgOverview.MontageId = montageId;
            cfgOverview.ViewPortion = viewPortion;
            return cfgOverview;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverviewId
        {
            get
            {
                return _OverviewId;
            }
            set
            {
                // Only the key setter skips equal values; the other four setters report every
                // assignment.
                if (_OverviewId != value)
                {
                    this.ReportPropertyChanging("OverviewId");
                    _OverviewId = StructuralObject.SetValidValue(value, "OverviewId");
                    this.ReportPropertyChanged("OverviewId");
                }
            }
        }
        private global::System.Guid _OverviewId;

    
        /// <summary>
        /// Links the overview to a setup by id only; nothing in this class checks that a matching
        /// CfgOverviewSetup exists.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                this.ReportPropertyChanging("OverviewSetupId");
                _OverviewSetupId = StructuralObject.SetValidValue(value, "OverviewSetupId");
                this.ReportPropertyChanged("OverviewSetupId");
            }
        }
        private global::System.Guid _OverviewSetupId;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Guid TransformationId
        {
            get
            {
                return _TransformationId;
            }
            set
            {
                this.ReportPropertyChanging("TransformationId");
                _TransformationId = StructuralObject.SetValidValue(value, "TransformationId");
                this.ReportPropertyChanged("TransformationId");
            }
        }
        private global::System.Guid _TransformationId;

        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid MontageId
        {
            get
            {
                return _MontageId;
            }
            set
            {
                this.ReportPropertyChanging("MontageId");
                _MontageId = StructuralObject.SetValidValue(value, "MontageId");
                this.ReportPropertyChanged("MontageId");
            }
        }
        private global::System.Guid _MontageId;

        /// <summary>
        /// ViewPortion is copied unchanged in both directions, and this class enforces no range on
        /// it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public global::System.Double ViewPortion
        {
            get
            {
                return _ViewPortion;
            }
            set
            {
                this.ReportPropertyChanging("ViewPortion");
                _ViewPortion = StructuralObject.SetValidValue(value, "ViewPortion");
                this.ReportPropertyChanged("ViewPortion");
            }
        }
        private global::System.Double _ViewPortion;

        #endregion
    }

    #endregion
    
}
