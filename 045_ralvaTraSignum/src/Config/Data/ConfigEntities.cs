/*
 * Serves as the Entity Framework ObjectContext over the ConfigModel container, exposing one
 * ObjectSet per entity set plus wrappers for five store functions. Each set is created on its
 * first property access with CreateObjectSet and cached in a private field for the life of the
 * context. Repeated reads therefore return the same instance, bound to this context's state
 * manager. The AddTo methods place a new entity in its named set in the Added state, and
 * SaveChanges on this context writes it. The function wrappers turn .NET arguments into
 * ObjectParameter values and call ExecuteFunction directly. Every constructor turns on lazy
 * loading, so navigation properties such as CfgAmplifierUnitInfoItem.CfgAmplifierUnit load on
 * demand while the context is alive.
 */
namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// The context owns the tracked entities and the connection it opens; dispose it when done,
    /// after which lazy loading on entities it loaded no longer works.
    /// </summary>
    public class ConfigEntities : global::System.Data.Objects.ObjectContext
    {
        /// <summary>
        /// Each field starts null and only its own property getter writes it, so a null field means
        /// only that this set has not been read yet.
        /// </summary>
        private global::System.Data.Objects.ObjectSet<CfgEventCategory> _CfgEventCategories;
        private global::System.Data.Objects.ObjectSet<CfgEventPriority> _CfgEventPriorities;
        private global::System.Data.Objects.ObjectSet<CfgFilter> _CfgFilters;
        private global::System.Data.Objects.ObjectSet<CfgLabelCombination> _CfgLabelCombinations;
        private global::System.Data.Objects.ObjectSet<CfgMontage> _CfgMontages;
        private global::System.Data.Objects.ObjectSet<CfgOverviewParameter> _CfgOverviewParameters;
        private global::System.Data.Objects.ObjectSet<CfgOverviewSetup> _CfgOverviewSetups;
        private global::System.Data.Objects.ObjectSet<CfgTraceCombination> _CfgTraceCombinations;
        private global::System.Data.Objects.ObjectSet<CfgTransformation> _CfgTransformations;
        private global::System.Data.Objects.ObjectSet<CfgFilterGroup> _CfgFilterGroups;
        private global::System.Data.Objects.ObjectSet<CfgLabelSystem> _CfgLabelSystems;
        private global::System.Data.Objects.ObjectSet<CfgSeriesDescription> _CfgSeriesDescriptions;
        private global::System.Data.Objects.ObjectSet<CfgMeasurementTool> _CfgMeasurementTools;
        private global::System.Data.Objects.ObjectSet<CfgOverview> _CfgOverviews;
        private global::System.Data.Objects.ObjectSet<CfgEventPalette> _CfgEventPalettes;
        private global::System.Data.Objects.ObjectSet<CfgTrace> _CfgTraces;
        private global::System.Data.Objects.ObjectSet<CfgMontageDisplayParameter> _CfgMontageDisplayParameters;
        private global::System.Data.Objects.ObjectSet<Parameter> _Parameters;
        private global::System.Data.Objects.ObjectSet<CfgAllChannelControl> _CfgAllChannelControls;
        private global::System.Data.Objects.ObjectSet<CfgPerspective2UserGroup> _CfgPerspective2UserGroup;
        private global::System.Data.Objects.ObjectSet<CfgMontage2UserGroup> _CfgMontage2UserGroup;
        private global::System.Data.Objects.ObjectSet<CfgAmplifier> _CfgAmplifiers;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierInput> _CfgAmplifierInputs;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierInputType> _CfgAmplifierInputTypes;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierSetup> _CfgAmplifierSetups;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierSetupInput> _CfgAmplifierSetupInputs;
        private global::System.Data.Objects.ObjectSet<CfgPhoticProgram> _CfgPhoticPrograms;
        private global::System.Data.Objects.ObjectSet<CfgPhoticProgramItem> _CfgPhoticProgramItems;
        private global::System.Data.Objects.ObjectSet<CfgPerspective> _CfgPerspectives;
        private global::System.Data.Objects.ObjectSet<CfgPanelItem> _CfgPanelItems;
        private global::System.Data.Objects.ObjectSet<CfgEventType> _CfgEventTypes;
        private global::System.Data.Objects.ObjectSet<CfgCameraSetting> _CfgCameraSettings;
        private global::System.Data.Objects.ObjectSet<CfgLabel> _CfgLabels;
        private global::System.Data.Objects.ObjectSet<CfgLayout> _CfgLayouts;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierUnitInfo> _CfgAmplifierUnitInfoes;
        private global::System.Data.Objects.ObjectSet<CfgAmplifierUnitInfoItem> _CfgAmplifierUnitInfoItems;
    
        /// <summary>
        /// Reads the connection string named ConfigEntities from the application configuration
        /// file. The second argument is the default container name, which lets the short set names
        /// passed to CreateObjectSet and AddObject resolve without a container prefix.
        /// </summary>
        public ConfigEntities() : base("name=ConfigEntities", "ConfigEntities")
        {
            // With lazy loading on, reading a navigation property issues a query on demand; turned
            // off, related objects would stay empty unless loaded with Include or Load.
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Takes a full entity connection string (metadata, provider and provider connection
        /// string) or a name= reference in place of the fixed configuration name.
        /// </summary>
        public ConfigEntities(string connectionString) : base(connectionString, "ConfigEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
    
        /// <summary>
        /// Uses an EntityConnection built by the caller; the context does not dispose that
        /// connection, so the caller keeps ownership of it.
        /// </summary>
        public ConfigEntities(global::System.Data.EntityClient.EntityConnection connection) : base(connection, "ConfigEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        /// <summary>
        /// The set is built on first read rather than in the constructor, so a context that never
        /// touches a table never creates its set.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CfgEventCategory> CfgEventCategories
        {
            get
            {
                if ((this._CfgEventCategories == null))
                {
                    // The string must equal the entity set name in the ConfigEntities container;
                    // CreateObjectSet throws if no set of that name holds the requested entity
                    // type.
                    this._CfgEventCategories = base.CreateObjectSet<CfgEventCategory>("CfgEventCategories");
                }
                // Returning the cached set means queries started from it and objects added through
                // it share this context's identity map.
                return this._CfgEventCategories;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgEventPriority> CfgEventPriorities
        {
            get
            {
                if ((this._CfgEventPriorities == null))
                {
                    this._CfgEventPriorities = base.CreateObjectSet<CfgEventPriority>("CfgEventPriorities");
                }
                return this._CfgEventPriorities;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgFilter> CfgFilters
        {
            get
            {
                if ((this._CfgFilters == null))
                {
                    this._CfgFilters = base.CreateObjectSet<CfgFilter>("CfgFilters");
                }
                return this._CfgFilters;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgLabelCombination> CfgLabelCombinations
        {
            get
            {
                if ((this._CfgLabelCombinations == null))
                {
                    this._CfgLabelCombinations = base.CreateObjectSet<CfgLabelCombination>("CfgLabelCombinations");
                }
                return this._CfgLabelCombinations;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgMontage> CfgMontages
        {
            get
            {
                if ((this._CfgMontages == null))
                {
                    this._CfgMontages = base.CreateObjectSet<CfgMontage>("CfgMontages");
                }
                return this._CfgMontages;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgOverviewParameter> CfgOverviewParameters
        {
            get
            {
                if ((this._CfgOverviewParameters == null))
                {
                    this._CfgOverviewParameters = base.CreateObjectSet<CfgOverviewParameter>("CfgOverviewParameters");
                }
                return this._CfgOverviewParameters;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgOverviewSetup> CfgOverviewSetups
        {
            get
            {
                if ((this._CfgOverviewSetups == null))
                {
                    this._CfgOverviewSetups = base.CreateObjectSet<CfgOverviewSetup>("CfgOverviewSetups");
                }
                return this._CfgOverviewSetups;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgTraceCombination> CfgTraceCombinations
        {
            get
            {
                if ((this._CfgTraceCombinations == null))
                {
                    this._CfgTraceCombinations = base.CreateObjectSet<CfgTraceCombination>("CfgTraceCombinations");
                }
                return this._CfgTraceCombinations;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgTransformation> CfgTransformations
        {
            get
            {
                if ((this._CfgTransformations == null))
                {
                    this._CfgTransformations = base.CreateObjectSet<CfgTransformation>("CfgTransformations");
                }
                return this._CfgTransformations;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgFilterGroup> CfgFilterGroups
        {
            get
            {
                if ((this._CfgFilterGroups == null))
                {
                    this._CfgFilterGroups = base.CreateObjectSet<CfgFilterGroup>("CfgFilterGroups");
                }
                return this._CfgFilterGroups;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgLabelSystem> CfgLabelSystems
        {
            get
            {
                if ((this._CfgLabelSystems == null))
                {
                    this._CfgLabelSystems = base.CreateObjectSet<CfgLabelSystem>("CfgLabelSystems");
                }
                return this._CfgLabelSystems;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgSeriesDescription> CfgSeriesDescriptions
        {
            get
            {
                if ((this._CfgSeriesDescriptions == null))
                {
                    this._CfgSeriesDescriptions = base.CreateObjectSet<CfgSeriesDescription>("CfgSeriesDescriptions");
                }
                return this._CfgSeriesDescriptions;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgMeasurementTool> CfgMeasurementTools
        {
            get
            {
                if ((this._CfgMeasurementTools == null))
                {
                    this._CfgMeasurementTools = base.CreateObjectSet<CfgMeasurementTool>("CfgMeasurementTools");
                }
                return this._CfgMeasurementTools;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgOverview> CfgOverviews
        {
            get
            {
                if ((this._CfgOverviews == null))
                {
                    this._CfgOverviews = base.CreateObjectSet<CfgOverview>("CfgOverviews");
                }
                return this._CfgOverviews;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgEventPalette> CfgEventPalettes
        {
            get
            {
                if ((this._CfgEventPalettes == null))
                {
                    this._CfgEventPalettes = base.CreateObjectSet<CfgEventPalette>("CfgEventPalettes");
                }
                return this._CfgEventPalettes;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgTrace> CfgTraces
        {
            get
            {
                if ((this._CfgTraces == null))
                {
                    this._CfgTraces = base.CreateObjectSet<CfgTrace>("CfgTraces");
                }
                return this._CfgTraces;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgMontageDisplayParameter> CfgMontageDisplayParameters
        {
            get
            {
                if ((this._CfgMontageDisplayParameters == null))
                {
                    this._CfgMontageDisplayParameters = base.CreateObjectSet<CfgMontageDisplayParameter>("CfgMontageDisplayParameters");
                }
                return this._CfgMontageDisplayParameters;
            }
        }
    
        /// <summary>
        /// The set name passed must match the model exactly, here Parameters with no Cfg prefix,
        /// and the same spelling is used by AddToParameters.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<Parameter> Parameters
        {
            get
            {
                if ((this._Parameters == null))
                {
                    this._Parameters = base.CreateObjectSet<Parameter>("Parameters");
                }
                return this._Parameters;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgAllChannelControl> CfgAllChannelControls
        {
            get
            {
                if ((this._CfgAllChannelControls == null))
                {
                    this._CfgAllChannelControls = base.CreateObjectSet<CfgAllChannelControl>("CfgAllChannelControls");
                }
                return this._CfgAllChannelControls;
            }
        }
    
        /// <summary>
        /// This set name is singular, CfgPerspective2UserGroup, as is CfgMontage2UserGroup below;
        /// each spelling appears again in its AddTo method, and both strings must change together
        /// with the model.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CfgPerspective2UserGroup> CfgPerspective2UserGroup
        {
            get
            {
                if ((this._CfgPerspective2UserGroup == null))
                {
                    this._CfgPerspective2UserGroup = base.CreateObjectSet<CfgPerspective2UserGroup>("CfgPerspective2UserGroup");
                }
                return this._CfgPerspective2UserGroup;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgMontage2UserGroup> CfgMontage2UserGroup
        {
            get
            {
                if ((this._CfgMontage2UserGroup == null))
                {
                    this._CfgMontage2UserGroup = base.CreateObjectSet<CfgMontage2UserGroup>("CfgMontage2UserGroup");
                }
                return this._CfgMontage2UserGroup;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgAmplifier> CfgAmplifiers
        {
            get
            {
                if ((this._CfgAmplifiers == null))
                {
                    this._CfgAmplifiers = base.CreateObjectSet<CfgAmplifier>("CfgAmplifiers");
                }
                return this._CfgAmplifiers;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgAmplifierInput> CfgAmplifierInputs
        {
            get
            {
                if ((this._CfgAmplifierInputs == null))
                {
                    this._CfgAmplifierInputs = base.CreateObjectSet<CfgAmplifierInput>("CfgAmplifierInputs");
                }
                return this._CfgAmplifierInputs;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgAmplifierInputType> CfgAmplifierInputTypes
        {
            get
            {
                if ((this._CfgAmplifierInputTypes == null))
                {
                    this._CfgAmplifierInputTypes = base.CreateObjectSet<CfgAmplifierInputType>("CfgAmplifierInputTypes");
                }
                return this._CfgAmplifierInputTypes;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgAmplifierSetup> CfgAmplifierSetups
        {
            get
            {
                if ((this._CfgAmplifierSetups == null))
                {
                    this._CfgAmplifierSetups = base.CreateObjectSet<CfgAmplifierSetup>("CfgAmplifierSetups");
                }
                return this._CfgAmplifierSetups;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgAmplifierSetupInput> CfgAmplifierSetupInputs
        {
            get
            {
                if ((this._CfgAmplifierSetupInputs == null))
                {
                    this._CfgAmplifierSetupInputs = base.CreateObjectSet<CfgAmplifierSetupInput>("CfgAmplifierSetupInputs");
                }
                return this._CfgAmplifierSetupInputs;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgPhoticProgram> CfgPhoticPrograms
        {
            get
            {
                if ((this._CfgPhoticPrograms == null))
                {
                    this._CfgPhoticPrograms = base.CreateObjectSet<CfgPhoticProgram>("CfgPhoticPrograms");
                }
                return this._CfgPhoticPrograms;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgPhoticProgramItem> CfgPhoticProgramItems
        {
            get
            {
                if ((this._CfgPhoticProgramItems == null))
                {
                    this._CfgPhoticProgramItems = base.CreateObjectSet<CfgPhoticProgramItem>("CfgPhoticProgramItems");
                }
                return this._CfgPhoticProgramItems;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgPerspective> CfgPerspectives
        {
            get
            {
                if ((this._CfgPerspectives == null))
                {
                    this._CfgPerspectives = base.CreateObjectSet<CfgPerspective>("CfgPerspectives");
                }
                return this._CfgPerspectives;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgPanelItem> CfgPanelItems
        {
            get
            {
                if ((this._CfgPanelItems == null))
                {
                    this._CfgPanelItems = base.CreateObjectSet<CfgPanelItem>("CfgPanelItems");
                }
                return this._CfgPanelItems;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgEventType> CfgEventTypes
        {
            get
            {
                if ((this._CfgEventTypes == null))
                {
                    this._CfgEventTypes = base.CreateObjectSet<CfgEventType>("CfgEventTypes");
                }
                return this._CfgEventTypes;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgCameraSetting> CfgCameraSettings
        {
            get
            {
                if ((this._CfgCameraSettings == null))
                {
                    this._CfgCameraSettings = base.CreateObjectSet<CfgCameraSetting>("CfgCameraSettings");
                }
                return this._CfgCameraSettings;
            }
        }

        public global::System.Data.Objects.ObjectSet<CfgLabel> CfgLabels
        {
            get
            {
                if ((this._CfgLabels == null))
                {
                    this._CfgLabels = base.CreateObjectSet<CfgLabel>("CfgLabels");
                }
                return this._CfgLabels;
            }
        }
    
        public global::System.Data.Objects.ObjectSet<CfgLayout> CfgLayouts
        {
            get
            {
                if ((this._CfgLayouts == null))
                {
                    this._CfgLayouts = base.CreateObjectSet<CfgLayout>("CfgLayouts");
                }
                return this._CfgLayouts;
            }
        }
    
        /// <summary>
        /// The set name CfgAmplifierUnitInfoes is used verbatim here and in
        /// AddToCfgAmplifierUnitInfoes. Its entities are what
        /// CfgAmplifierUnitInfoItem.CfgAmplifierUnit points to through
        /// FK_CfgAmplifierUnitInfoItem_CfgAmplifierUnitInfo.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CfgAmplifierUnitInfo> CfgAmplifierUnitInfoes
        {
            get
            {
                if ((this._CfgAmplifierUnitInfoes == null))
                {
                    this._CfgAmplifierUnitInfoes = base.CreateObjectSet<CfgAmplifierUnitInfo>("CfgAmplifierUnitInfoes");
                }
                return this._CfgAmplifierUnitInfoes;
            }
        }
    
        /// <summary>
        /// Items are keyed by AmplifierUnitNicId. A query such as CfgAmplifierUnitInfoItems.Where(i
        /// =&gt; !i.IsDeleted) runs in the database only when enumerated, since ObjectSet is an
        /// IQueryable.
        /// </summary>
        public global::System.Data.Objects.ObjectSet<CfgAmplifierUnitInfoItem> CfgAmplifierUnitInfoItems
        {
            get
            {
                if ((this._CfgAmplifierUnitInfoItems == null))
                {
                    this._CfgAmplifierUnitInfoItems = base.CreateObjectSet<CfgAmplifierUnitInfoItem>("CfgAmplifierUnitInfoItems");
                }
                return this._CfgAmplifierUnitInfoItems;
            }
        }

        /// <summary>
        /// AddObject puts the entity in the Added state of the named set, and nothing reaches the
        /// database until SaveChanges. It also adds any unattached related objects reachable
        /// through navigation properties, and it throws if the entity is already tracked by another
        /// context.
        /// </summary>
        public void AddToCfgEventCategories(CfgEventCategory cfgEventCategory)
        {
            // Uses the set-name overload and does not touch the cached field, so adding works
            // whether or not the matching property was ever read.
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
    
        public void AddToCfgTraces(CfgTrace cfgTrace)
        {
            base.AddObject("CfgTraces", cfgTrace);
        }
    
        public void AddToCfgMontageDisplayParameters(CfgMontageDisplayParameter cfgMontageDisplayParameter)
        {
            base.AddObject("CfgMontageDisplayParameters", cfgMontageDisplayParameter);
        }
    
        public void AddToParameters(Parameter parameter)
        {
            base.AddObject("Parameters", parameter);
        }
    
        public void AddToCfgAllChannelControls(CfgAllChannelControl cfgAllChannelControl)
        {
            base.AddObject("CfgAllChannelControls", cfgAllChannelControl);
        }
    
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
    
        public void AddToCfgPhoticPrograms(CfgPhoticProgram cfgPhoticProgram)
        {
            base.AddObject("CfgPhoticPrograms", cfgPhoticProgram);
        }
    
        public void AddToCfgPhoticProgramItems(CfgPhoticProgramItem cfgPhoticProgramItem)
        {
            base.AddObject("CfgPhoticProgramItems", cfgPhoticProgramItem);
        }
    
        public void AddToCfgPerspectives(CfgPerspective cfgPerspective)
        {
            base.AddObject("CfgPerspectives", cfgPerspective);
        }
    
        public void AddToCfgPanelItems(CfgPanelItem cfgPanelItem)
        {
            base.AddObject("CfgPanelItems", cfgPanelItem);
        }
    
        public void AddToCfgEventTypes(CfgEventType cfgEventType)
        {
            base.AddObject("CfgEventTypes", cfgEventType);
        }
    
        public void AddToCfgCameraSettings(CfgCameraSetting cfgCameraSetting)
        {
            base.AddObject("CfgCameraSettings", cfgCameraSetting);
        }
    
        public void AddToCfgLabels(CfgLabel cfgLabel)
        {
            base.AddObject("CfgLabels", cfgLabel);
        }
    
        public void AddToCfgLayouts(CfgLayout cfgLayout)
        {
            base.AddObject("CfgLayouts", cfgLayout);
        }
    
        public void AddToCfgAmplifierUnitInfoes(CfgAmplifierUnitInfo cfgAmplifierUnitInfo)
        {
            base.AddObject("CfgAmplifierUnitInfoes", cfgAmplifierUnitInfo);
        }
    
        /// <summary>
        /// Adding an item whose CfgAmplifierUnit holds an unattached CfgAmplifierUnitInfo adds that
        /// parent to CfgAmplifierUnitInfoes as well, so one SaveChanges inserts both.
        /// </summary>
        public void AddToCfgAmplifierUnitInfoItems(CfgAmplifierUnitInfoItem cfgAmplifierUnitInfoItem)
        {
            base.AddObject("CfgAmplifierUnitInfoItems", cfgAmplifierUnitInfoItem);
        }

        /// <summary>
        /// The EdmFunction attribute names the store-side function this method stands for; the call
        /// below runs the function import of the same name in the context's container.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmFunction("ConfigModel.Store", "DeleteMontage")]
        public global::System.Data.Objects.ObjectResult<global::System.Nullable<int>> DeleteMontage(global::System.Nullable<global::System.Guid> montageId)
        {
            global::System.Data.Objects.ObjectParameter montageIdParameter;
            // A null Guid cannot supply its type, so the else branch creates the parameter from
            // typeof(Guid) with no value, which is sent as a database NULL; with a value, that
            // Guid is passed as montageId.
            if (montageId.HasValue)
            {
                montageIdParameter = new global::System.Data.Objects.ObjectParameter("montageId", montageId);
            }
            else
            {
                montageIdParameter = new global::System.Data.Objects.ObjectParameter("montageId", typeof(global::System.Guid));
            }
    
            // ExecuteFunction runs the command right away. The returned ObjectResult can be
            // enumerated only once, so a caller that needs the values twice must copy them, for
            // example with ToList; each element is int? because the column may be NULL.
            return base.ExecuteFunction<global::System.Nullable<int>>("DeleteMontage", montageIdParameter);
        }
    
        [global::System.Data.Objects.DataClasses.EdmFunction("ConfigModel.Store", "GenerateInsertsForTable")]
        public global::System.Data.Objects.ObjectResult<string> GenerateInsertsForTable(string query)
        {
            global::System.Data.Objects.ObjectParameter queryParameter;
            // Same null handling as DeleteMontage, but the parameter name is Query with a capital
            // Q; names must match the function import's parameters exactly.
            if (query != null)
            {
                queryParameter = new global::System.Data.Objects.ObjectParameter("Query", query);
            }
            else
            {
                queryParameter = new global::System.Data.Objects.ObjectParameter("Query", typeof(string));
            }
    
            // Yields one string per result row. The query text travels as a parameter value and is
            // not spliced into a command here.
            return base.ExecuteFunction<string>("GenerateInsertsForTable", queryParameter);
        }
    
        [global::System.Data.Objects.DataClasses.EdmFunction("ConfigModel.Store", "GetCfgEventType2EventPaletteTable")]
        public global::System.Data.Objects.ObjectResult<GetCfgEventType2EventPaletteTable_Result> GetCfgEventType2EventPaletteTable()
        {
            // Takes no parameters; rows become GetCfgEventType2EventPaletteTable_Result objects as
            // the result is enumerated, under the same single-enumeration rule.
            return base.ExecuteFunction<GetCfgEventType2EventPaletteTable_Result>("GetCfgEventType2EventPaletteTable");
        }
    
        [global::System.Data.Objects.DataClasses.EdmFunction("ConfigModel.Store", "GetPerspectiveLastUpdated")]
        public int GetPerspectiveLastUpdated()
        {
            // The non-generic ExecuteFunction reads no result set and returns the rows-affected
            // count that the provider reports, so this int is that count and any rows the function
            // selects are not read; GetPerspectiveLastUpdatedDS below reads rows.
            return base.ExecuteFunction("GetPerspectiveLastUpdated");
        }
    
        [global::System.Data.Objects.DataClasses.EdmFunction("ConfigModel.Store", "GetPerspectiveLastUpdatedDS")]
        public global::System.Data.Objects.ObjectResult<PerspectiveLastUpdatedDS_Result> GetPerspectiveLastUpdatedDS()
        {
            // Reads rows into PerspectiveLastUpdatedDS_Result objects; the command executes at
            // once and the result can be enumerated a single time.
            return base.ExecuteFunction<PerspectiveLastUpdatedDS_Result>("GetPerspectiveLastUpdatedDS");
        }

        /// <summary>
        /// Chains to the connection-string constructor, so lazy loading is on here too, then sets
        /// CommandTimeout in seconds for each command this context runs: queries, SaveChanges and
        /// function calls alike. Example: with timeout 30, a command still waiting after 30 seconds
        /// fails with a timeout exception from the provider.
        /// </summary>
        public ConfigEntities(string connectionString, int timeout) : this(connectionString)
        {
            this.CommandTimeout = timeout;
        }
    }
}
