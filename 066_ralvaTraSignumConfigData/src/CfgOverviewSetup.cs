/*
 * Stores an OverviewSetup settings object, meaning its id, name and height, in an Entity Framework
 * entity keyed by OverviewSetupId. The converting constructor copies the three values straight
 * into the backing fields. ConvertToInfo copies them back through an object initializer, and the
 * factory builds a new entity through the property setters.
 */
#region Using Directives

using System;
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
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgOverviewSetup")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgOverviewSetup : EntityObject , ICfgBase
    {

        /// <summary>
        /// Initialize a new CfgOverviewSetup object.
        /// </summary>
        /// 
        public CfgOverviewSetup()
        { 
        }
        /// <summary>
        /// Fills the backing fields directly, so no change notifications are raised, and a null
        /// argument throws on the first read. Name is not checked for null here, unlike in the Name
        /// setter.
        /// </summary>
        public CfgOverviewSetup(OverviewSetup overviewsetup)
        {

            _Name = overviewsetup.Name;
            _Height = overviewsetup.Height;
            _OverviewSetupId = overviewsetup.OverviewSetupId;
        }




        /// <summary>
        /// Reads through the public getters, so the result holds the same Name string, Height and
        /// key as the entity at the time of the call.
        /// </summary>
        public ISettingsInfo ConvertToInfo()
        {
            var result = new OverviewSetup
            {
                Name = Name,
                Height = Height,
                OverviewSetupId = OverviewSetupId
            };
            return result;
        }


        #region Factory Method
    	
        /// <summary>
        /// Create a new CfgOverviewSetup object.
        /// </summary>
        /// <param name="overviewSetupId">Initial value of the OverviewSetupId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="height">Initial value of the Height property.</param>
        public static CfgOverviewSetup CreateCfgOverviewSetup(global::System.Guid overviewSetupId, global::System.String name, global::System.Int32 height)
        {
            // Because the values go through the setters, a null name makes the factory throw
            // before any entity is returned.
            CfgOverviewSetup cfgOverviewSetup = new CfgOverviewSetup();
            cfgOverviewSetup.OverviewSetupId = overviewSetupId;
            cfgOverviewSetup.Name = name;
            cfgOverviewSetup.Height = height;
            return cfgOverviewSetup;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid OverviewSetupId
        {
            get
            {
                return _OverviewSetupId;
            }
            set
            {
                // Assigning the current key again is ignored; only this setter compares values
                // before reporting.
                if (_OverviewSetupId != value)
                {
                    this.ReportPropertyChanging("OverviewSetupId");
                    _OverviewSetupId = StructuralObject.SetValidValue(value, "OverviewSetupId");
                    this.ReportPropertyChanged("OverviewSetupId");
                }
            }
        }
        private global::System.Guid _OverviewSetupId;

    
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
                this.ReportPropertyChanging("Name");
                // The false argument declares the value non-nullable, so SetValidValue throws on a
                // null name instead of storing it.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 Height
        {
            get
            {
                return _Height;
            }
            // Height is copied unchanged in both directions, and this class enforces no range on
            // it.
            set
            {
                this.ReportPropertyChanging("Height");
                _Height = StructuralObject.SetValidValue(value, "Height");
                this.ReportPropertyChanged("Height");
            }
        }
        private global::System.Int32 _Height;

        #endregion
    }

    #endregion
    
}
