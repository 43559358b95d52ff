/*
 * Opens the patient database through Entity Framework's ObjectContext and answers a few questions
 * about this installation: its own server id, the main server it syncs with, the bed of this
 * computer, the active workarea of a site and the site of an exam. Every constructor turns lazy
 * loading on, so navigation properties of loaded entities fetch related rows the first time they
 * are read. Each entity set is created on first access and kept for the life of the context, so
 * all queries made through one context share the same sets and the same change tracking.
 * SetOrValidateMainServerId reads through GetMainServerId before it writes, so the first id given
 * is stored and later ids are only compared with it.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Linq;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The patient database context; its model (PatientModel.csdl/.ssdl/.msl) ships as resources of this assembly
    /// and ConnectionStringHelper.ConnectionString names it.
    /// </summary>
    public partial class PatientEntities : ObjectContext, IPatientManagementRepository
    {
        /// <summary>
        /// The "name=PatientEntities" form makes Entity Framework read the connection string named
        /// PatientEntities from the application configuration. The second argument is the default
        /// container name, so unqualified entity set names such as "Exams" are looked up in that
        /// container. All four constructors use the same container name.
        /// </summary>
        public PatientEntities()
            : base("name=PatientEntities", "PatientEntities")
        {
            // Lazy loading is set in each constructor rather than in shared code, so any new
            // constructor must set it too, or navigation properties stay empty until they are
            // loaded explicitly.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// The string may be a full EntityClient connection string or the "name=..." form that
        /// points into the configuration, as the default constructor uses.
        /// </summary>
        public PatientEntities(string connectionString)
            : base(connectionString, "PatientEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Same as the string form, with the command timeout in seconds.
        /// </summary>
        public PatientEntities(string connectionString, int commandTimeout)
            : this(connectionString)
        {
            // This is set after the chained constructor has run, so lazy loading is already on.
            // The value applies to every command this context sends; for example, 300 lets each
            // query run up to five minutes before it times out.
            CommandTimeout = commandTimeout;
        }

        /// <summary>
        /// The caller builds the connection, so its metadata must describe the PatientEntities
        /// container, or the entity set names used below will not resolve.
        /// </summary>
        public PatientEntities(EntityConnection connection)
            : base(connection, "PatientEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Id of this patient server (its Server row of type Local).
        /// </summary>
        public Guid GetServerId()
        {
            // First throws InvalidOperationException when no Server row has the Local type. The
            // query has no ordering, so if several Local rows exist, the database decides which
            // one's id is returned.
            return Servers.First(s => s.ServerTypeId == Data.ServerTypes.Local).ServerId;
        }

        /// <summary>
        /// Id of the main (sync) server this database belongs to, stored as parameter SyncServerId;
        /// Guid.Empty when none is stored.
        /// </summary>
        public Guid GetMainServerId()
        {
            Guid id;
            // A missing parameter and a stored text that does not parse as a Guid both give
            // Guid.Empty, so callers cannot tell the two apart.
            return Guid.TryParse(this.GetParameter(Data.Parameters.SyncServerId), out id) ? id : Guid.Empty;
        }

        /// <summary>
        /// Stores the main server id when none is stored yet; otherwise tells whether it is the
        /// stored one.
        /// </summary>
        public bool SetOrValidateMainServerId(Guid mainServerId)
        {
            // Because the read goes through GetMainServerId, an unparsable stored value counts as
            // "none stored" and gets overwritten by the new id.
            var stored = GetMainServerId();
            if (stored == Guid.Empty)
            {
                // The Guid is stored in its default text form, which Guid.TryParse in
                // GetMainServerId reads back. Example: the first call with id A stores A and
                // returns true; a later call with A returns true, and a call with another id B
                // returns false and leaves A stored.
                this.SetParameter(Data.Parameters.SyncServerId, mainServerId.ToString());
                return true;
            }
            // Only the comparison happens here; a mismatch changes nothing in the database.
            return stored == mainServerId;
        }

        /// <summary>
        /// The exam space (bed) of this computer, by computer name; null when there is none.
        /// </summary>
        public Bed GetLocalBedForComputer()
        {
            // The match uses the machine name as Environment reports it, so the Bed row's
            // ComputerName must hold exactly that name.
            var computerName = Environment.MachineName;
            // Beds whose Deleted flag is true are skipped. No ordering is applied, so if several
            // live beds carry this computer's name, the database picks which one is returned.
            return Beds.FirstOrDefault(b => b.ComputerName == computerName && b.Deleted != true);
        }

        /// <summary>
        /// The current, connected workarea of the site (of no site when siteId is null), by priority.
        /// </summary>
        public Workarea GetCurrentActiveWorkarea(Guid? siteId)
        {
            // Only the Current and Disconnected filters run in the database. AsEnumerable moves
            // the SiteId test into memory, where C# equality makes a null siteId match workareas
            // whose SiteId is null. Ordering by Priority ascending takes the lowest value first:
            // priorities 3, 1 and 2 give the workarea with 1. FirstOrDefault returns null when no
            // workarea qualifies.
            return Workareas.Where(w => w.Current == true && w.Disconnected != true).AsEnumerable()
                .Where(w => w.SiteId == siteId)
                .OrderBy(w => w.Priority)
                .FirstOrDefault();
        }

        /// <summary>
        /// The site of the visit the exam belongs to; null when the visit has no site.
        /// </summary>
        public Site GetSiteOfExam(Guid examId)
        {
            // The exam's VisitId is joined to Visits in one query that yields only the visit's
            // SiteId. Single throws when no exam has this id, or when the join yields more than
            // one row.
            var siteId = Exams.Where(e => e.ExamId == examId).Select(e => e.VisitId).Join(Visits, v => v, v => v.VisitId, (e, v) => v.SiteId).Single();
            // A null SiteId returns null without a second query. Otherwise Sites.Single throws if
            // no site row has that id.
            return siteId == null ? null : Sites.Single(s => s.SiteId == siteId.Value);
        }

        /// <summary>
        /// Each set property below follows the same pattern: the ObjectSet is created on first read
        /// and cached in its private field, so it is built at most once per context. The string
        /// passed to CreateObjectSet is the entity set name and must match the set's name in the
        /// model's PatientEntities container exactly, or creation fails at run time.
        /// </summary>
        public ObjectSet<Abnormality> Abnormalities
        {
            // The ?? assignment is not guarded against concurrent callers. Like the context
            // itself, these properties are meant to be used from one thread at a time.
            get { return _Abnormalities ?? (_Abnormalities = CreateObjectSet<Abnormality>("Abnormalities")); }
        }
        /// <summary>
        /// The backing field stays null until the first read, so a context that never touches a set
        /// never creates it.
        /// </summary>
        private ObjectSet<Abnormality> _Abnormalities;

        public ObjectSet<AnalysisSession> AnalysisSessions
        {
            get { return _AnalysisSessions ?? (_AnalysisSessions = CreateObjectSet<AnalysisSession>("AnalysisSessions")); }
        }
        private ObjectSet<AnalysisSession> _AnalysisSessions;

        public ObjectSet<AtlasExamPatientView> AtlasExamPatientViews
        {
            get { return _AtlasExamPatientViews ?? (_AtlasExamPatientViews = CreateObjectSet<AtlasExamPatientView>("AtlasExamPatientViews")); }
        }
        private ObjectSet<AtlasExamPatientView> _AtlasExamPatientViews;

        public ObjectSet<AuditAction> AuditActions
        {
            get { return _AuditActions ?? (_AuditActions = CreateObjectSet<AuditAction>("AuditActions")); }
        }
        private ObjectSet<AuditAction> _AuditActions;

        public ObjectSet<AuditActionView> AuditActionViews
        {
            get { return _AuditActionViews ?? (_AuditActionViews = CreateObjectSet<AuditActionView>("AuditActionViews")); }
        }
        private ObjectSet<AuditActionView> _AuditActionViews;

        public ObjectSet<AuditTrail> AuditTrails
        {
            get { return _AuditTrails ?? (_AuditTrails = CreateObjectSet<AuditTrail>("AuditTrails")); }
        }
        private ObjectSet<AuditTrail> _AuditTrails;

        public ObjectSet<AuditTrailType> AuditTrailTypes
        {
            get { return _AuditTrailTypes ?? (_AuditTrailTypes = CreateObjectSet<AuditTrailType>("AuditTrailTypes")); }
        }
        private ObjectSet<AuditTrailType> _AuditTrailTypes;

        public ObjectSet<Backup> Backups
        {
            get { return _Backups ?? (_Backups = CreateObjectSet<Backup>("Backups")); }
        }
        private ObjectSet<Backup> _Backups;

        /// <summary>
        /// GetLocalBedForComputer queries this set by computer name.
        /// </summary>
        public ObjectSet<Bed> Beds
        {
            get { return _Beds ?? (_Beds = CreateObjectSet<Bed>("Beds")); }
        }
        private ObjectSet<Bed> _Beds;

        public ObjectSet<Bed2ExamType> Bed2ExamTypes
        {
            get { return _Bed2ExamTypes ?? (_Bed2ExamTypes = CreateObjectSet<Bed2ExamType>("Bed2ExamTypes")); }
        }
        private ObjectSet<Bed2ExamType> _Bed2ExamTypes;

        public ObjectSet<CostOperation> CostOperations
        {
            get { return _CostOperations ?? (_CostOperations = CreateObjectSet<CostOperation>("CostOperations")); }
        }
        private ObjectSet<CostOperation> _CostOperations;

        public ObjectSet<CptCode> CptCodes
        {
            get { return _CptCodes ?? (_CptCodes = CreateObjectSet<CptCode>("CptCodes")); }
        }
        private ObjectSet<CptCode> _CptCodes;

        public ObjectSet<CustomExamProperty> CustomExamProperties
        {
            get { return _CustomExamProperties ?? (_CustomExamProperties = CreateObjectSet<CustomExamProperty>("CustomExamProperties")); }
        }
        private ObjectSet<CustomExamProperty> _CustomExamProperties;

        public ObjectSet<CustomExamPropertyValue> CustomExamPropertyValues
        {
            get { return _CustomExamPropertyValues ?? (_CustomExamPropertyValues = CreateObjectSet<CustomExamPropertyValue>("CustomExamPropertyValues")); }
        }
        private ObjectSet<CustomExamPropertyValue> _CustomExamPropertyValues;

        public ObjectSet<DataBase> DataBases
        {
            get { return _DataBases ?? (_DataBases = CreateObjectSet<DataBase>("DataBases")); }
        }
        private ObjectSet<DataBase> _DataBases;

        /// <summary>
        /// GetSiteOfExam starts its join from this set, filtered to a single ExamId.
        /// </summary>
        public ObjectSet<Exam> Exams
        {
            get { return _Exams ?? (_Exams = CreateObjectSet<Exam>("Exams")); }
        }
        private ObjectSet<Exam> _Exams;

        public ObjectSet<Exam2Tag> Exam2Tags
        {
            get { return _Exam2Tags ?? (_Exam2Tags = CreateObjectSet<Exam2Tag>("Exam2Tags")); }
        }
        private ObjectSet<Exam2Tag> _Exam2Tags;

        public ObjectSet<ExamAccess> ExamAccesses
        {
            get { return _ExamAccesses ?? (_ExamAccesses = CreateObjectSet<ExamAccess>("ExamAccesses")); }
        }
        private ObjectSet<ExamAccess> _ExamAccesses;

        public ObjectSet<ExamAccessesView> ExamAccessesViews
        {
            get { return _ExamAccessesViews ?? (_ExamAccessesViews = CreateObjectSet<ExamAccessesView>("ExamAccessesViews")); }
        }
        private ObjectSet<ExamAccessesView> _ExamAccessesViews;

        public ObjectSet<ExamAcquireFlag> ExamAcquireFlags
        {
            get { return _ExamAcquireFlags ?? (_ExamAcquireFlags = CreateObjectSet<ExamAcquireFlag>("ExamAcquireFlags")); }
        }
        private ObjectSet<ExamAcquireFlag> _ExamAcquireFlags;

        public ObjectSet<ExamDataVerification> ExamDataVerifications
        {
            get { return _ExamDataVerifications ?? (_ExamDataVerifications = CreateObjectSet<ExamDataVerification>("ExamDataVerifications")); }
        }
        private ObjectSet<ExamDataVerification> _ExamDataVerifications;

        public ObjectSet<ExamPatientView> ExamPatientViews
        {
            get { return _ExamPatientViews ?? (_ExamPatientViews = CreateObjectSet<ExamPatientView>("ExamPatientViews")); }
        }
        private ObjectSet<ExamPatientView> _ExamPatientViews;

        public ObjectSet<ExamPeriod> ExamPeriods
        {
            get { return _ExamPeriods ?? (_ExamPeriods = CreateObjectSet<ExamPeriod>("ExamPeriods")); }
        }
        private ObjectSet<ExamPeriod> _ExamPeriods;

        public ObjectSet<ExamType> ExamTypes
        {
            get { return _ExamTypes ?? (_ExamTypes = CreateObjectSet<ExamType>("ExamTypes")); }
        }
        private ObjectSet<ExamType> _ExamTypes;

        public ObjectSet<ExamTypeHelpPage> ExamTypeHelpPages
        {
            get { return _ExamTypeHelpPages ?? (_ExamTypeHelpPages = CreateObjectSet<ExamTypeHelpPage>("ExamTypeHelpPages")); }
        }
        private ObjectSet<ExamTypeHelpPage> _ExamTypeHelpPages;

        public ObjectSet<ExamWorkflowMovement> ExamWorkflowMovements
        {
            get { return _ExamWorkflowMovements ?? (_ExamWorkflowMovements = CreateObjectSet<ExamWorkflowMovement>("ExamWorkflowMovements")); }
        }
        private ObjectSet<ExamWorkflowMovement> _ExamWorkflowMovements;

        public ObjectSet<ExamsToScheduleView> ExamsToScheduleViews
        {
            get { return _ExamsToScheduleViews ?? (_ExamsToScheduleViews = CreateObjectSet<ExamsToScheduleView>("ExamsToScheduleViews")); }
        }
        private ObjectSet<ExamsToScheduleView> _ExamsToScheduleViews;

        public ObjectSet<Exclusion> Exclusions
        {
            get { return _Exclusions ?? (_Exclusions = CreateObjectSet<Exclusion>("Exclusions")); }
        }
        private ObjectSet<Exclusion> _Exclusions;

        public ObjectSet<ExternalAlgorithm> ExternalAlgorithms
        {
            get { return _ExternalAlgorithms ?? (_ExternalAlgorithms = CreateObjectSet<ExternalAlgorithm>("ExternalAlgorithms")); }
        }
        private ObjectSet<ExternalAlgorithm> _ExternalAlgorithms;

        public ObjectSet<FENVEZADescription> FENVEZADescriptions
        {
            get { return _FENVEZADescriptions ?? (_FENVEZADescriptions = CreateObjectSet<FENVEZADescription>("FENVEZADescriptions")); }
        }
        private ObjectSet<FENVEZADescription> _FENVEZADescriptions;

        public ObjectSet<FileFormat> FileFormats
        {
            get { return _FileFormats ?? (_FileFormats = CreateObjectSet<FileFormat>("FileFormats")); }
        }
        private ObjectSet<FileFormat> _FileFormats;

        public ObjectSet<FolderAccess> FolderAccesses
        {
            get { return _FolderAccesses ?? (_FolderAccesses = CreateObjectSet<FolderAccess>("FolderAccesses")); }
        }
        private ObjectSet<FolderAccess> _FolderAccesses;

        public ObjectSet<Impression> Impressions
        {
            get { return _Impressions ?? (_Impressions = CreateObjectSet<Impression>("Impressions")); }
        }
        private ObjectSet<Impression> _Impressions;

        public ObjectSet<LicenseUsage> LicenseUsages
        {
            get { return _LicenseUsages ?? (_LicenseUsages = CreateObjectSet<LicenseUsage>("LicenseUsages")); }
        }
        private ObjectSet<LicenseUsage> _LicenseUsages;

        public ObjectSet<LicenseUsageView> LicenseUsageViews
        {
            get { return _LicenseUsageViews ?? (_LicenseUsageViews = CreateObjectSet<LicenseUsageView>("LicenseUsageViews")); }
        }
        private ObjectSet<LicenseUsageView> _LicenseUsageViews;

        /// <summary>
        /// Unlike most sets here, this set name has no plural form. The string must match the
        /// container's name for it as written, not a pluralised guess.
        /// </summary>
        public ObjectSet<LicenseUsageView2> LicenseUsageView2
        {
            get { return _LicenseUsageView2 ?? (_LicenseUsageView2 = CreateObjectSet<LicenseUsageView2>("LicenseUsageView2")); }
        }
        private ObjectSet<LicenseUsageView2> _LicenseUsageView2;

        public ObjectSet<LoginLog> LoginLogs
        {
            get { return _LoginLogs ?? (_LoginLogs = CreateObjectSet<LoginLog>("LoginLogs")); }
        }
        private ObjectSet<LoginLog> _LoginLogs;

        public ObjectSet<Modality> Modalities
        {
            get { return _Modalities ?? (_Modalities = CreateObjectSet<Modality>("Modalities")); }
        }
        private ObjectSet<Modality> _Modalities;

        public ObjectSet<MonitoringLog> MonitoringLogs
        {
            get { return _MonitoringLogs ?? (_MonitoringLogs = CreateObjectSet<MonitoringLog>("MonitoringLogs")); }
        }
        private ObjectSet<MonitoringLog> _MonitoringLogs;

        public ObjectSet<MonitoringType> MonitoringTypes
        {
            get { return _MonitoringTypes ?? (_MonitoringTypes = CreateObjectSet<MonitoringType>("MonitoringTypes")); }
        }
        private ObjectSet<MonitoringType> _MonitoringTypes;

        public ObjectSet<MonitoringUserGroupView> MonitoringUserGroupViews
        {
            get { return _MonitoringUserGroupViews ?? (_MonitoringUserGroupViews = CreateObjectSet<MonitoringUserGroupView>("MonitoringUserGroupViews")); }
        }
        private ObjectSet<MonitoringUserGroupView> _MonitoringUserGroupViews;

        public ObjectSet<Parameter> Parameters
        {
            get { return _Parameters ?? (_Parameters = CreateObjectSet<Parameter>("Parameters")); }
        }
        private ObjectSet<Parameter> _Parameters;

        public ObjectSet<Patient> Patients
        {
            get { return _Patients ?? (_Patients = CreateObjectSet<Patient>("Patients")); }
        }
        private ObjectSet<Patient> _Patients;

        public ObjectSet<PatientApplication> PatientApplications
        {
            get { return _PatientApplications ?? (_PatientApplications = CreateObjectSet<PatientApplication>("PatientApplications")); }
        }
        private ObjectSet<PatientApplication> _PatientApplications;

        public ObjectSet<PatientApplicationType> PatientApplicationTypes
        {
            get { return _PatientApplicationTypes ?? (_PatientApplicationTypes = CreateObjectSet<PatientApplicationType>("PatientApplicationTypes")); }
        }
        private ObjectSet<PatientApplicationType> _PatientApplicationTypes;

        public ObjectSet<RecordedExamsOnLocalSystem> RecordedExamsOnLocalSystems
        {
            get { return _RecordedExamsOnLocalSystems ?? (_RecordedExamsOnLocalSystems = CreateObjectSet<RecordedExamsOnLocalSystem>("RecordedExamsOnLocalSystems")); }
        }
        private ObjectSet<RecordedExamsOnLocalSystem> _RecordedExamsOnLocalSystems;

        public ObjectSet<ReportCalculator> ReportCalculators
        {
            get { return _ReportCalculators ?? (_ReportCalculators = CreateObjectSet<ReportCalculator>("ReportCalculators")); }
        }
        private ObjectSet<ReportCalculator> _ReportCalculators;

        public ObjectSet<ReportField> ReportFields
        {
            get { return _ReportFields ?? (_ReportFields = CreateObjectSet<ReportField>("ReportFields")); }
        }
        private ObjectSet<ReportField> _ReportFields;

        public ObjectSet<ReportFieldProvider> ReportFieldProviders
        {
            get { return _ReportFieldProviders ?? (_ReportFieldProviders = CreateObjectSet<ReportFieldProvider>("ReportFieldProviders")); }
        }
        private ObjectSet<ReportFieldProvider> _ReportFieldProviders;

        public ObjectSet<ReportHistory> ReportHistories
        {
            get { return _ReportHistories ?? (_ReportHistories = CreateObjectSet<ReportHistory>("ReportHistories")); }
        }
        private ObjectSet<ReportHistory> _ReportHistories;

        public ObjectSet<ReportResult> ReportResults
        {
            get { return _ReportResults ?? (_ReportResults = CreateObjectSet<ReportResult>("ReportResults")); }
        }
        private ObjectSet<ReportResult> _ReportResults;

        public ObjectSet<ReportResultView> ReportResultViews
        {
            get { return _ReportResultViews ?? (_ReportResultViews = CreateObjectSet<ReportResultView>("ReportResultViews")); }
        }
        private ObjectSet<ReportResultView> _ReportResultViews;

        public ObjectSet<ReportSection> ReportSections
        {
            get { return _ReportSections ?? (_ReportSections = CreateObjectSet<ReportSection>("ReportSections")); }
        }
        private ObjectSet<ReportSection> _ReportSections;

        public ObjectSet<ReportType> ReportTypes
        {
            get { return _ReportTypes ?? (_ReportTypes = CreateObjectSet<ReportType>("ReportTypes")); }
        }
        private ObjectSet<ReportType> _ReportTypes;

        public ObjectSet<ReportType2UserGroup> ReportType2UserGroups
        {
            get { return _ReportType2UserGroups ?? (_ReportType2UserGroups = CreateObjectSet<ReportType2UserGroup>("ReportType2UserGroups")); }
        }
        private ObjectSet<ReportType2UserGroup> _ReportType2UserGroups;

        public ObjectSet<ReportTypeImage> ReportTypeImages
        {
            get { return _ReportTypeImages ?? (_ReportTypeImages = CreateObjectSet<ReportTypeImage>("ReportTypeImages")); }
        }
        private ObjectSet<ReportTypeImage> _ReportTypeImages;

        public ObjectSet<ReportValueType> ReportValueTypes
        {
            get { return _ReportValueTypes ?? (_ReportValueTypes = CreateObjectSet<ReportValueType>("ReportValueTypes")); }
        }
        private ObjectSet<ReportValueType> _ReportValueTypes;

        public ObjectSet<ResultToFieldValue> ResultToFieldValues
        {
            get { return _ResultToFieldValues ?? (_ResultToFieldValues = CreateObjectSet<ResultToFieldValue>("ResultToFieldValues")); }
        }
        private ObjectSet<ResultToFieldValue> _ResultToFieldValues;

        public ObjectSet<Role> Roles
        {
            get { return _Roles ?? (_Roles = CreateObjectSet<Role>("Roles")); }
        }
        private ObjectSet<Role> _Roles;

        public ObjectSet<SearchFilter> SearchFilters
        {
            get { return _SearchFilters ?? (_SearchFilters = CreateObjectSet<SearchFilter>("SearchFilters")); }
        }
        private ObjectSet<SearchFilter> _SearchFilters;

        /// <summary>
        /// GetServerId reads this set and expects a row of the Local server type to exist.
        /// </summary>
        public ObjectSet<Server> Servers
        {
            get { return _Servers ?? (_Servers = CreateObjectSet<Server>("Servers")); }
        }
        private ObjectSet<Server> _Servers;

        public ObjectSet<ServerType> ServerTypes
        {
            get { return _ServerTypes ?? (_ServerTypes = CreateObjectSet<ServerType>("ServerTypes")); }
        }
        private ObjectSet<ServerType> _ServerTypes;

        /// <summary>
        /// GetSiteOfExam reads this set only after the visit's SiteId has been found to be
        /// non-null.
        /// </summary>
        public ObjectSet<Site> Sites
        {
            get { return _Sites ?? (_Sites = CreateObjectSet<Site>("Sites")); }
        }
        private ObjectSet<Site> _Sites;

        public ObjectSet<Site2PerspectiveSync> Site2PerspectiveSyncs
        {
            get { return _Site2PerspectiveSyncs ?? (_Site2PerspectiveSyncs = CreateObjectSet<Site2PerspectiveSync>("Site2PerspectiveSyncs")); }
        }
        private ObjectSet<Site2PerspectiveSync> _Site2PerspectiveSyncs;

        public ObjectSet<Task> Tasks
        {
            get { return _Tasks ?? (_Tasks = CreateObjectSet<Task>("Tasks")); }
        }
        private ObjectSet<Task> _Tasks;

        public ObjectSet<Task2User> Task2Users
        {
            get { return _Task2Users ?? (_Task2Users = CreateObjectSet<Task2User>("Task2Users")); }
        }
        private ObjectSet<Task2User> _Task2Users;

        public ObjectSet<TaskProgressView> TaskProgressViews
        {
            get { return _TaskProgressViews ?? (_TaskProgressViews = CreateObjectSet<TaskProgressView>("TaskProgressViews")); }
        }
        private ObjectSet<TaskProgressView> _TaskProgressViews;

        public ObjectSet<TaskType> TaskTypes
        {
            get { return _TaskTypes ?? (_TaskTypes = CreateObjectSet<TaskType>("TaskTypes")); }
        }
        private ObjectSet<TaskType> _TaskTypes;

        public ObjectSet<TaskView> TaskViews
        {
            get { return _TaskViews ?? (_TaskViews = CreateObjectSet<TaskView>("TaskViews")); }
        }
        private ObjectSet<TaskView> _TaskViews;

        public ObjectSet<UpdatedTableProperty> UpdatedTableProperties
        {
            get { return _UpdatedTableProperties ?? (_UpdatedTableProperties = CreateObjectSet<UpdatedTableProperty>("UpdatedTableProperties")); }
        }
        private ObjectSet<UpdatedTableProperty> _UpdatedTableProperties;

        public ObjectSet<User> Users
        {
            get { return _Users ?? (_Users = CreateObjectSet<User>("Users")); }
        }
        private ObjectSet<User> _Users;

        public ObjectSet<User2UserGroupView> User2UserGroupViews
        {
            get { return _User2UserGroupViews ?? (_User2UserGroupViews = CreateObjectSet<User2UserGroupView>("User2UserGroupViews")); }
        }
        private ObjectSet<User2UserGroupView> _User2UserGroupViews;

        public ObjectSet<UserGroup> UserGroups
        {
            get { return _UserGroups ?? (_UserGroups = CreateObjectSet<UserGroup>("UserGroups")); }
        }
        private ObjectSet<UserGroup> _UserGroups;

        public ObjectSet<UserSetting> UserSettings
        {
            get { return _UserSettings ?? (_UserSettings = CreateObjectSet<UserSetting>("UserSettings")); }
        }
        private ObjectSet<UserSetting> _UserSettings;

        public ObjectSet<UserSetting2ExamType> UserSetting2ExamTypes
        {
            get { return _UserSetting2ExamTypes ?? (_UserSetting2ExamTypes = CreateObjectSet<UserSetting2ExamType>("UserSetting2ExamTypes")); }
        }
        private ObjectSet<UserSetting2ExamType> _UserSetting2ExamTypes;

        /// <summary>
        /// GetSiteOfExam joins Exams to this set on VisitId to reach the visit's SiteId.
        /// </summary>
        public ObjectSet<Visit> Visits
        {
            get { return _Visits ?? (_Visits = CreateObjectSet<Visit>("Visits")); }
        }
        private ObjectSet<Visit> _Visits;

        public ObjectSet<VisitPermission> VisitPermissions
        {
            get { return _VisitPermissions ?? (_VisitPermissions = CreateObjectSet<VisitPermission>("VisitPermissions")); }
        }
        private ObjectSet<VisitPermission> _VisitPermissions;

        public ObjectSet<VisitView> VisitViews
        {
            get { return _VisitViews ?? (_VisitViews = CreateObjectSet<VisitView>("VisitViews")); }
        }
        private ObjectSet<VisitView> _VisitViews;

        /// <summary>
        /// GetCurrentActiveWorkarea filters this set in two stages: flags in the database and site
        /// in memory.
        /// </summary>
        public ObjectSet<Workarea> Workareas
        {
            get { return _Workareas ?? (_Workareas = CreateObjectSet<Workarea>("Workareas")); }
        }
        private ObjectSet<Workarea> _Workareas;

        public ObjectSet<WorkareaGlacierParameter> WorkareaGlacierParameters
        {
            get { return _WorkareaGlacierParameters ?? (_WorkareaGlacierParameters = CreateObjectSet<WorkareaGlacierParameter>("WorkareaGlacierParameters")); }
        }
        private ObjectSet<WorkareaGlacierParameter> _WorkareaGlacierParameters;

        public ObjectSet<WorkareaType> WorkareaTypes
        {
            get { return _WorkareaTypes ?? (_WorkareaTypes = CreateObjectSet<WorkareaType>("WorkareaTypes")); }
        }
        private ObjectSet<WorkareaType> _WorkareaTypes;

        public ObjectSet<Workflow2ExamType> Workflow2ExamTypes
        {
            get { return _Workflow2ExamTypes ?? (_Workflow2ExamTypes = CreateObjectSet<Workflow2ExamType>("Workflow2ExamTypes")); }
        }
        private ObjectSet<Workflow2ExamType> _Workflow2ExamTypes;

        public ObjectSet<WorkflowState> WorkflowStates
        {
            get { return _WorkflowStates ?? (_WorkflowStates = CreateObjectSet<WorkflowState>("WorkflowStates")); }
        }
        /// <summary>
        /// Last of the cached sets. A new entity set added to the model needs a property and field
        /// pair here in the same pattern, with the exact container set name, or it cannot be
        /// queried through this context.
        /// </summary>
        private ObjectSet<WorkflowState> _WorkflowStates;
    }
}
