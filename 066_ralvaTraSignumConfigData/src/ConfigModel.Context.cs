/*
 * Defines the Entity Framework object context for the configuration model, which opens the store,
 * exposes one ObjectSet per entity type and adds new entities to their sets. Each constructor
 * passes the container name ConfigEntities to ObjectContext and turns on lazy loading, so
 * navigation properties such as CfgTransformation.CfgFilterGroup load related rows on first access
 * while the context is alive. Each ObjectSet is created on first read and cached for the lifetime
 * of the context instance. The AddTo methods and the two function-import wrappers refer to entity
 * sets and functions by string name, and those names must match the model. The last constructor
 * sets a command timeout on top of the connection-string constructor.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    
    /// <summary>
    /// Unit of work over the configuration store. Entities queried or added through an instance are
    /// tracked by that instance, and their lazy loads need it to stay undisposed.
    /// </summary>
    public class ConfigEntities : ObjectContext
    {
        /// <summary>
        /// Looks up the connection string named ConfigEntities in the application configuration, so
        /// that entry must exist and be an entity connection string.
        /// </summary>
        public ConfigEntities()
            : base("name=ConfigEntities", "ConfigEntities")
        {
            // Set in every constructor so all entry points behave alike. Without it, navigation
            // properties stay null or empty until they are loaded explicitly.
            this.ContextOptions.LazyLoadingEnabled = true;        
        }

        /// <summary>
        /// Takes a full entity connection string, with metadata, provider and provider connection
        /// string, instead of a configuration name.
        /// </summary>
        public ConfigEntities(string connectionString)
            : base(connectionString, "ConfigEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;        
        }

        /// <summary>
        /// Wraps an existing EntityConnection. The container name is still ConfigEntities, so the
        /// entity set names used below resolve the same way.
        /// </summary>
        public ConfigEntities(System.Data.EntityClient.EntityConnection connection)
            : base(connection, "ConfigEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;        
        }
    
        /// <summary>
        /// Every set property follows one pattern. The ObjectSet is created by entity set name on
        /// first access and cached in a field, so repeated reads return the same instance bound to
        /// this context.
        /// </summary>
        public ObjectSet<CfgEventCategory> CfgEventCategories
        {
            get
            {
                if ((_CfgEventCategories == null))
                {
                    // CreateObjectSet throws if the container has no set with this name for the
                    // entity type, so the string must match the model exactly.
                    _CfgEventCategories = base.CreateObjectSet<CfgEventCategory>("CfgEventCategories");
                }
                return _CfgEventCategories;
            }
        }
        /// <summary>
        /// Holds the cached set; it stays null until the property is first read.
        /// </summary>
        private ObjectSet<CfgEventCategory> _CfgEventCategories;

        public ObjectSet<CfgEventPriority> CfgEventPriorities
        {
            get
            {
                if ((_CfgEventPriorities == null))
                {
                    _CfgEventPriorities = base.CreateObjectSet<CfgEventPriority>("CfgEventPriorities");
                }
                return _CfgEventPriorities;
            }
        }
        private ObjectSet<CfgEventPriority> _CfgEventPriorities;

        public ObjectSet<CfgFilter> CfgFilters
        {
            get
            {
                if ((_CfgFilters == null))
                {
                    _CfgFilters = base.CreateObjectSet<CfgFilter>("CfgFilters");
                }
                return _CfgFilters;
            }
        }
        private ObjectSet<CfgFilter> _CfgFilters;

        public ObjectSet<CfgLabelCombination> CfgLabelCombinations
        {
            get
            {
                if ((_CfgLabelCombinations == null))
                {
                    _CfgLabelCombinations = base.CreateObjectSet<CfgLabelCombination>("CfgLabelCombinations");
                }
                return _CfgLabelCombinations;
            }
        }
        private ObjectSet<CfgLabelCombination> _CfgLabelCombinations;

        public ObjectSet<CfgMontage> CfgMontages
        {
            get
            {
                if ((_CfgMontages == null))
                {
                    _CfgMontages = base.CreateObjectSet<CfgMontage>("CfgMontages");
                }
                return _CfgMontages;
            }
        }
        private ObjectSet<CfgMontage> _CfgMontages;

        public ObjectSet<CfgOverviewParameter> CfgOverviewParameters
        {
            get
            {
                if ((_CfgOverviewParameters == null))
                {
                    _CfgOverviewParameters = base.CreateObjectSet<CfgOverviewParameter>("CfgOverviewParameters");
                }
                return _CfgOverviewParameters;
            }
        }
        private ObjectSet<CfgOverviewParameter> _CfgOverviewParameters;

        public ObjectSet<CfgOverviewSetup> CfgOverviewSetups
        {
            get
            {
                if ((_CfgOverviewSetups == null))
                {
                    _CfgOverviewSetups = base.CreateObjectSet<CfgOverviewSetup>("CfgOverviewSetups");
                }
                return _CfgOverviewSetups;
            }
        }
        private ObjectSet<CfgOverviewSetup> _CfgOverviewSetups;

        public ObjectSet<CfgTraceCombination> CfgTraceCombinations
        {
            get
            {
                if ((_CfgTraceCombinations == null))
                {
                    _CfgTraceCombinations = base.CreateObjectSet<CfgTraceCombination>("CfgTraceCombinations");
                }
                return _CfgTraceCombinations;
            }
        }
        private ObjectSet<CfgTraceCombination> _CfgTraceCombinations;

        /// <summary>
        /// Queries on this set return CfgTransformation entities whose CfgFilterGroup is fetched on
        /// demand through the lazy loading turned on in the constructors.
        /// </summary>
        public ObjectSet<CfgTransformation> CfgTransformations
        {
            get
            {
                if ((_CfgTransformations == null))
                {
                    _CfgTransformations = base.CreateObjectSet<CfgTransformation>("CfgTransformations");
                }
                return _CfgTransformations;
            }
        }
        private ObjectSet<CfgTransformation> _CfgTransformations;

        /// <summary>
        /// The filter groups here are the ones that CfgTransformation reaches through
        /// FK_Transformation_FilterGroup.
        /// </summary>
        public ObjectSet<CfgFilterGroup> CfgFilterGroups
        {
            get
            {
                if ((_CfgFilterGroups == null))
                {
                    _CfgFilterGroups = base.CreateObjectSet<CfgFilterGroup>("CfgFilterGroups");
                }
                return _CfgFilterGroups;
            }
        }
        private ObjectSet<CfgFilterGroup> _CfgFilterGroups;

        public ObjectSet<CfgLabelSystem> CfgLabelSystems
        {
            get
            {
                if ((_CfgLabelSystems == null))
                {
                    _CfgLabelSystems = base.CreateObjectSet<CfgLabelSystem>("CfgLabelSystems");
                }
                return _CfgLabelSystems;
            }
        }
        private ObjectSet<CfgLabelSystem> _CfgLabelSystems;

        public ObjectSet<CfgLabel> CfgLabels
        {
            get
            {
                if ((_CfgLabels == null))
                {
                    _CfgLabels = base.CreateObjectSet<CfgLabel>("CfgLabels");
                }
                return _CfgLabels;
            }
        }
        private ObjectSet<CfgLabel> _CfgLabels;

        public ObjectSet<CfgSeriesDescription> CfgSeriesDescriptions
        {
            get
            {
                if ((_CfgSeriesDescriptions == null))
                {
                    _CfgSeriesDescriptions = base.CreateObjectSet<CfgSeriesDescription>("CfgSeriesDescriptions");
                }
                return _CfgSeriesDescriptions;
            }
        }
        private ObjectSet<CfgSeriesDescription> _CfgSeriesDescriptions;

        public ObjectSet<CfgMeasurementTool> CfgMeasurementTools
        {
            get
            {
                if ((_CfgMeasurementTools == null))
                {
                    _CfgMeasurementTools = base.CreateObjectSet<CfgMeasurementTool>("CfgMeasurementTools");
                }
                return _CfgMeasurementTools;
            }
        }
        private ObjectSet<CfgMeasurementTool> _CfgMeasurementTools;

        public ObjectSet<CfgOverview> CfgOverviews
        {
            get
            {
                if ((_CfgOverviews == null))
                {
                    _CfgOverviews = base.CreateObjectSet<CfgOverview>("CfgOverviews");
                }
                return _CfgOverviews;
            }
        }
        private ObjectSet<CfgOverview> _CfgOverviews;

        public ObjectSet<CfgEventPalette> CfgEventPalettes
        {
            get
            {
                if ((_CfgEventPalettes == null))
                {
                    _CfgEventPalettes = base.CreateObjectSet<CfgEventPalette>("CfgEventPalettes");
                }
                return _CfgEventPalettes;
            }
        }
        private ObjectSet<CfgEventPalette> _CfgEventPalettes;

        public ObjectSet<CfgEventType> CfgEventTypes
        {
            get
            {
                if ((_CfgEventTypes == null))
                {
                    _CfgEventTypes = base.CreateObjectSet<CfgEventType>("CfgEventTypes");
                }
                return _CfgEventTypes;
            }
        }
        private ObjectSet<CfgEventType> _CfgEventTypes;

        public ObjectSet<CfgTrace> CfgTraces
        {
            get
            {
                if ((_CfgTraces == null))
                {
                    _CfgTraces = base.CreateObjectSet<CfgTrace>("CfgTraces");
                }
                return _CfgTraces;
            }
        }
        private ObjectSet<CfgTrace> _CfgTraces;

        public ObjectSet<CfgMontageDisplayParameter> CfgMontageDisplayParameters
        {
            get
            {
                if ((_CfgMontageDisplayParameters == null))
                {
                    _CfgMontageDisplayParameters = base.CreateObjectSet<CfgMontageDisplayParameter>("CfgMontageDisplayParameters");
                }
                return _CfgMontageDisplayParameters;
            }
        }
        private ObjectSet<CfgMontageDisplayParameter> _CfgMontageDisplayParameters;

        /// <summary>
        /// This entity set is named Parameters with no Cfg prefix, and the property and the AddTo
        /// method use the same name.
        /// </summary>
        public ObjectSet<Parameter> Parameters
        {
            get
            {
                if ((_Parameters == null))
                {
                    _Parameters = base.CreateObjectSet<Parameter>("Parameters");
                }
                return _Parameters;
            }
        }
        private ObjectSet<Parameter> _Parameters;

        public ObjectSet<CfgAllChannelControl> CfgAllChannelControls
        {
            get
            {
                if ((_CfgAllChannelControls == null))
                {
                    _CfgAllChannelControls = base.CreateObjectSet<CfgAllChannelControl>("CfgAllChannelControls");
                }
                return _CfgAllChannelControls;
            }
        }
        private ObjectSet<CfgAllChannelControl> _CfgAllChannelControls;

        public ObjectSet<CfgPerspective> CfgPerspectives
        {
            get
            {
                if ((_CfgPerspectives == null))
                {
                    _CfgPerspectives = base.CreateObjectSet<CfgPerspective>("CfgPerspectives");
                }
                return _CfgPerspectives;
            }
        }
        private ObjectSet<CfgPerspective> _CfgPerspectives;

        /// <summary>
        /// This set name is singular, and the property keeps it as it is; CfgMontage2UserGroup
        /// below follows the same form.
        /// </summary>
        public ObjectSet<CfgPerspective2UserGroup> CfgPerspective2UserGroup
        {
            get
            {
                if ((_CfgPerspective2UserGroup == null))
                {
                    _CfgPerspective2UserGroup = base.CreateObjectSet<CfgPerspective2UserGroup>("CfgPerspective2UserGroup");
                }
                return _CfgPerspective2UserGroup;
            }
        }
        private ObjectSet<CfgPerspective2UserGroup> _CfgPerspective2UserGroup;

        public ObjectSet<CfgMontage2UserGroup> CfgMontage2UserGroup
        {
            get
            {
                if ((_CfgMontage2UserGroup == null))
                {
                    _CfgMontage2UserGroup = base.CreateObjectSet<CfgMontage2UserGroup>("CfgMontage2UserGroup");
                }
                return _CfgMontage2UserGroup;
            }
        }
        private ObjectSet<CfgMontage2UserGroup> _CfgMontage2UserGroup;

        public ObjectSet<CfgAmplifier> CfgAmplifiers
        {
            get
            {
                if ((_CfgAmplifiers == null))
                {
                    _CfgAmplifiers = base.CreateObjectSet<CfgAmplifier>("CfgAmplifiers");
                }
                return _CfgAmplifiers;
            }
        }
        private ObjectSet<CfgAmplifier> _CfgAmplifiers;

        public ObjectSet<CfgAmplifierInput> CfgAmplifierInputs
        {
            get
            {
                if ((_CfgAmplifierInputs == null))
                {
                    _CfgAmplifierInputs = base.CreateObjectSet<CfgAmplifierInput>("CfgAmplifierInputs");
                }
                return _CfgAmplifierInputs;
            }
        }
        private ObjectSet<CfgAmplifierInput> _CfgAmplifierInputs;

        public ObjectSet<CfgAmplifierInputType> CfgAmplifierInputTypes
        {
            get
            {
                if ((_CfgAmplifierInputTypes == null))
                {
                    _CfgAmplifierInputTypes = base.CreateObjectSet<CfgAmplifierInputType>("CfgAmplifierInputTypes");
                }
                return _CfgAmplifierInputTypes;
            }
        }
        private ObjectSet<CfgAmplifierInputType> _CfgAmplifierInputTypes;

        public ObjectSet<CfgAmplifierSetup> CfgAmplifierSetups
        {
            get
            {
                if ((_CfgAmplifierSetups == null))
                {
                    _CfgAmplifierSetups = base.CreateObjectSet<CfgAmplifierSetup>("CfgAmplifierSetups");
                }
                return _CfgAmplifierSetups;
            }
        }
        private ObjectSet<CfgAmplifierSetup> _CfgAmplifierSetups;

        public ObjectSet<CfgAmplifierSetupInput> CfgAmplifierSetupInputs
        {
            get
            {
                if ((_CfgAmplifierSetupInputs == null))
                {
                    _CfgAmplifierSetupInputs = base.CreateObjectSet<CfgAmplifierSetupInput>("CfgAmplifierSetupInputs");
                }
                return _CfgAmplifierSetupInputs;
            }
        }
        private ObjectSet<CfgAmplifierSetupInput> _CfgAmplifierSetupInputs;

        /// <summary>
        /// Last set property. A new entity type needs a property like these with the exact set name
        /// and, if inserts are needed, a matching AddTo method.
        /// </summary>
        public ObjectSet<CfgCameraSetting> CfgCameraSettings
        {
            get
            {
                if ((_CfgCameraSettings == null))
                {
                    _CfgCameraSettings = base.CreateObjectSet<CfgCameraSetting>("CfgCameraSettings");
                }
                return _CfgCameraSettings;
            }
        }
        private ObjectSet<CfgCameraSetting> _CfgCameraSettings;

        /// <summary>
        /// Each AddTo method puts the entity into the Added state in the named set. The row is
        /// inserted only when SaveChanges runs on this context. An entity already tracked by
        /// another context cannot be added here.
        /// </summary>
        public void AddToCfgEventCategories(CfgEventCategory cfgEventCategory)
        {
            base.AddObject("CfgEventCategories", cfgEventCategory);
        }
    
        public void AddToCfgEventPriorities(CfgEventPriority cfgEventPriority)
        {
            base.AddObject("CfgEventPriorities", cfgEventPriority);
        }
    
        public void AddToCfgFilters(CfgFilter cfgFilter)
        {
            base.AddObject("CfgFilters", cfgFilter);
        }
    
        public void AddToCfgLabelCombinations(CfgLabelCombination cfgLabelCombination)
        {
            base.AddObject("CfgLabelCombinations", cfgLabelCombination);
        }
    
        public void AddToCfgMontages(CfgMontage cfgMontage)
        {
            base.AddObject("CfgMontages", cfgMontage);
        }
    
        public void AddToCfgOverviewParameters(CfgOverviewParameter cfgOverviewParameter)
        {
            base.AddObject("CfgOverviewParameters", cfgOverviewParameter);
        }
    
        public void AddToCfgOverviewSetups(CfgOverviewSetup cfgOverviewSetup)
        {
            base.AddObject("CfgOverviewSetups", cfgOverviewSetup);
        }
    
        public void AddToCfgTraceCombinations(CfgTraceCombination cfgTraceCombination)
        {
            base.AddObject("CfgTraceCombinations", cfgTraceCombination);
        }
    
        /// <summary>
        /// AddObject also adds related objects reachable from the entity that are not yet tracked.
        /// An entity built with the Transformation-based constructor is therefore saved together
        /// with its new CfgFilterGroup and that group's CfgFilters.
        /// </summary>
        public void AddToCfgTransformations(CfgTransformation cfgTransformation)
        {
            base.AddObject("CfgTransformations", cfgTransformation);
        }
    
        public void AddToCfgFilterGroups(CfgFilterGroup cfgFilterGroup)
        {
            base.AddObject("CfgFilterGroups", cfgFilterGroup);
        }
    
        public void AddToCfgLabelSystems(CfgLabelSystem cfgLabelSystem)
        {
            base.AddObject("CfgLabelSystems", cfgLabelSystem);
        }
    
        public void AddToCfgLabels(CfgLabel cfgLabel)
        {
            base.AddObject("CfgLabels", cfgLabel);
        }
    
        public void AddToCfgSeriesDescriptions(CfgSeriesDescription cfgSeriesDescription)
        {
            base.AddObject("CfgSeriesDescriptions", cfgSeriesDescription);
        }
    
        public void AddToCfgMeasurementTools(CfgMeasurementTool cfgMeasurementTool)
        {
            base.AddObject("CfgMeasurementTools", cfgMeasurementTool);
        }
    
        public void AddToCfgOverviews(CfgOverview cfgOverview)
        {
            base.AddObject("CfgOverviews", cfgOverview);
        }
    
        public void AddToCfgEventPalettes(CfgEventPalette cfgEventPalette)
        {
            base.AddObject("CfgEventPalettes", cfgEventPalette);
        }
    
        public void AddToCfgEventTypes(CfgEventType cfgEventType)
        {
            base.AddObject("CfgEventTypes", cfgEventType);
        }
    
        public void AddToCfgTraces(CfgTrace cfgTrace)
        {
            base.AddObject("CfgTraces", cfgTrace);
        }
    
        public void AddToCfgMontageDisplayParameters(CfgMontageDisplayParameter cfgMontageDisplayParameter)
        {
            base.AddObject("CfgMontageDisplayParameters", cfgMontageDisplayParameter);
        }
    
        /// <summary>
        /// Uses the plain Parameters set name, matching the Parameters property above.
        /// </summary>
        public void AddToParameters(Parameter parameter)
        {
            base.AddObject("Parameters", parameter);
        }
    
        public void AddToCfgAllChannelControls(CfgAllChannelControl cfgAllChannelControl)
        {
            base.AddObject("CfgAllChannelControls", cfgAllChannelControl);
        }
    
        public void AddToCfgPerspectives(CfgPerspective cfgPerspective)
        {
            base.AddObject("CfgPerspectives", cfgPerspective);
        }
    
        /// <summary>
        /// The set name passed here is singular, matching the CfgPerspective2UserGroup property.
        /// </summary>
        public void AddToCfgPerspective2UserGroup(CfgPerspective2UserGroup cfgPerspective2UserGroup)
        {
            base.AddObject("CfgPerspective2UserGroup", cfgPerspective2UserGroup);
        }
    
        public void AddToCfgMontage2UserGroup(CfgMontage2UserGroup cfgMontage2UserGroup)
        {
            base.AddObject("CfgMontage2UserGroup", cfgMontage2UserGroup);
        }
    
        public void AddToCfgAmplifiers(CfgAmplifier cfgAmplifier)
        {
            base.AddObject("CfgAmplifiers", cfgAmplifier);
        }
    
        public void AddToCfgAmplifierInputs(CfgAmplifierInput cfgAmplifierInput)
        {
            base.AddObject("CfgAmplifierInputs", cfgAmplifierInput);
        }
    
        public void AddToCfgAmplifierInputTypes(CfgAmplifierInputType cfgAmplifierInputType)
        {
            base.AddObject("CfgAmplifierInputTypes", cfgAmplifierInputType);
        }
    
        public void AddToCfgAmplifierSetups(CfgAmplifierSetup cfgAmplifierSetup)
        {
            base.AddObject("CfgAmplifierSetups", cfgAmplifierSetup);
        }
    
        public void AddToCfgAmplifierSetupInputs(CfgAmplifierSetupInput cfgAmplifierSetupInput)
        {
            base.AddObject("CfgAmplifierSetupInputs", cfgAmplifierSetupInput);
        }
    
        public void AddToCfgCameraSettings(CfgCameraSetting cfgCameraSetting)
        {
            base.AddObject("CfgCameraSettings", cfgCameraSetting);
        }
    
        /// <summary>
        /// Runs the DeleteMontage function import and returns its nullable int results. The
        /// ObjectResult can be enumerated only once, so a caller that needs the values twice must
        /// copy them, for example with ToList.
        /// </summary>
        public ObjectResult<Nullable<int>> DeleteMontage(Nullable<global::System.Guid> montageId)
        {
            ObjectParameter montageIdParameter;
            // With a value, the parameter carries the montage id. Without one, a parameter typed
            // as Guid but holding no value is passed, so the function receives a database null.
            if (montageId.HasValue)
            {
                montageIdParameter = new ObjectParameter("montageId", montageId);
            }
            else
            {
                // The type is still needed so the parameter can be bound to the function's Guid
                // argument even though it has no value.
                montageIdParameter = new ObjectParameter("montageId", typeof(global::System.Guid));
            }
    
            // The function name must match the function import in the container, or
            // ExecuteFunction throws.
            return base.ExecuteFunction<Nullable<int>>("DeleteMontage", montageIdParameter);
        }
    
        /// <summary>
        /// Runs the GenerateInsertsForTable function import with the given query text and returns
        /// each string row it produces as a single-use ObjectResult.
        /// </summary>
        public ObjectResult<string> GenerateInsertsForTable(string query)
        {
            ObjectParameter queryParameter;
            // A null query becomes a string-typed parameter with no value, which mirrors the null
            // handling in DeleteMontage.
            if (query != null)
            {
                // The parameter name Query is capitalized here and must match the function
                // import's parameter name exactly.
                queryParameter = new ObjectParameter("Query", query);
            }
            else
            {
                queryParameter = new ObjectParameter("Query", typeof(string));
            }
    
            return base.ExecuteFunction<string>("GenerateInsertsForTable", queryParameter);
        }

        /// <summary>
        /// Chains to the connection-string constructor, so lazy loading is already on before the
        /// timeout is set. CommandTimeout is in seconds and applies to the commands this context
        /// runs; for example, 120 allows a call two minutes before it fails.
        /// </summary>
        public ConfigEntities(string connectionString, int timeout) : this(connectionString)
        {
            this.CommandTimeout = timeout;
        }
    }
}
