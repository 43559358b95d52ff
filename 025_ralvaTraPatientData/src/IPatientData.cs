/*
 * Declares the WCF service contract through which clients read and change patient, visit, exam,
 * report, user, workflow, task, scheduling, licensing, HL7 and machine-learning data held by a
 * server. The interface has no logic of its own: both the server implementation and any generated
 * client proxy must match these signatures exactly. Because the contract requires sessions, every
 * call from one proxy travels in one WCF session. Operations that take no user argument, such as
 * Logout or GetLoggedInUser, have nothing in their signatures to say whose data they act on. Many
 * operations come in pairs where a numbered variant exchanges byte arrays in place of typed data
 * contracts.
 */
using System;
using ralvaTra.Patient.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse to open the service on any endpoint whose binding
    /// cannot keep a session, for example plain BasicHttpBinding. Changing the host configuration
    /// therefore needs a session-capable binding such as NetTcpBinding or WSHttpBinding.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IPatientData
    {

        /// <summary>
        /// Pairs with GetServerVersion: here the client sends its own version string and gets back
        /// a yes or no, while GetServerVersion hands back the server's string. Neither signature
        /// fixes a version format.
        /// </summary>
        [OperationContract]
        bool IsCompatible(string version);
        [OperationContract]
        string GetServerVersion();
        [OperationContract]
        bool DeleteBed(Guid bedId);
        /// <summary>
        /// Takes whole Exam objects rather than ids, so every exam in the array is serialized in
        /// full into the request.
        /// </summary>
        [OperationContract]
        bool DeleteExams(Exam[] exams);
        [OperationContract]
        bool DeleteExam(Guid examId);
        /// <summary>
        /// DeleteExamForcible2 takes the same arguments but answers with a DeleteExamResult instead
        /// of a bool, so it can report more than plain success or failure.
        /// </summary>
        [OperationContract]
        bool DeleteExamForcible(Guid examId, bool force);
        [OperationContract]
        DeleteExamResult DeleteExamForcible2(Guid examId, bool force);
        [OperationContract]
        bool DeleteExamData(Guid examId);
        [OperationContract]
        bool DeleteExamType(Guid examTypeId);
        [OperationContract]
        bool DeletePatientApplication(Guid patientApplicationId);
        /// <summary>
        /// Report field ids are strings here, unlike the Guid keys used almost everywhere else.
        /// IsReportFieldInUse takes the same string form.
        /// </summary>
        [OperationContract]
        bool DeleteReportField(string ReportFieldId);
        [OperationContract]
        bool DeleteReportType(Guid reportTypeId);
        [OperationContract]
        bool DeleteRole(Guid roleId);
        /// <summary>
        /// Unlike most delete operations in this contract, this one returns nothing. A failure can
        /// only reach the caller as a fault.
        /// </summary>
        [OperationContract]
        void DeleteUser(Guid userId);
        [OperationContract]
        bool DeleteUserGroup(Guid userGroupId);
        [OperationContract]
        Bed[] GetBeds();
        /// <summary>
        /// Takes the same request as GetBeds and replies with a byte array. The signature sets no
        /// layout for the bytes, so sender and receiver must share one encoding. The same holds for
        /// every other byte[] variant in this contract.
        /// </summary>
        [OperationContract]
        byte[] GetBeds2();
        [OperationContract]
        ExamType[] GetExamTypes();
        [OperationContract]
        byte[] GetExamTypes2();
        /// <summary>
        /// The element type is nested inside ExamType, so proxies and serializers refer to it
        /// through that outer type.
        /// </summary>
        [OperationContract]
        ExamType.ExamTypePerspective[] GetPerspectives();
        [OperationContract]
        byte[] GetPerspectives2();
        [OperationContract]
        PatientApplication[] GetPatientApplications();
        [OperationContract]
        byte[] GetPatientApplications2();
        /// <summary>
        /// A Patient instance serves as the filter. GetPatients2 takes the filter as bytes as well
        /// as returning bytes.
        /// </summary>
        [OperationContract]
        Patient[] GetPatients(Patient filter);
        [OperationContract]
        byte[] GetPatients2(byte[] filter);
        [OperationContract]
        ReportCalculator[] GetReportCalculators();
        [OperationContract]
        byte[] GetReportCalculators2();
        [OperationContract]
        ReportSection[] GetReportSections();
        [OperationContract]
        byte[] GetReportSections2();
        [OperationContract]
        ReportType[] GetReportTypes();
        [OperationContract]
        byte[] GetReportTypes2();
        [OperationContract]
        byte[] GetReportTypeTemplate(Guid ReportTypeId);
        [OperationContract]
        byte[] GetReportTypeTemplate2(Guid reportTypeId);
        [OperationContract]
        ReportTypeImage[] GetReportTypeImages(Guid ReportTypeId);
        [OperationContract]
        byte[] GetReportTypeImages2(Guid reportTypeId);
        /// <summary>
        /// Images are addressed by name, the same string that IsImageInDb takes. The list call
        /// returns ReportTypeImage entries per report type.
        /// </summary>
        [OperationContract]
        ReportTypeImage GetReportTypeFullImage(string imageName);
        [OperationContract]
        byte[] GetReportTypeFullImage2(string imageName);
        [OperationContract]
        bool IsReportFieldInUse(string reportFieldId);
        [OperationContract]
        bool IsImageInDb(string imageName);
        [OperationContract]
        ReportValueType[] GetReportValueTypes();
        [OperationContract]
        byte[] GetReportValueTypes2();
        [OperationContract]
        Role[] GetRoles();
        [OperationContract]
        byte[] GetRoles2();
        [OperationContract]
        WorkflowState[] GetWorkflowStates();
        [OperationContract]
        byte[] GetWorkflowStates2();
        [OperationContract]
        UserGroup[] GetUserGroups();
        [OperationContract]
        byte[] GetUserGroups2();
        [OperationContract]
        User[] GetUsers();
        [OperationContract]
        byte[] GetUsers2();
        [OperationContract]
        VisitView[] GetVisitViews(VisitViewFilter filter);
        [OperationContract]
        byte[] GetVisitViews2(byte[] filter);
        [OperationContract]
        VisitView[] GetVisitViewsPagedAndOrdered(VisitViewFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems);
        [OperationContract]
        byte[] GetVisitViewsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems);
        [OperationContract]
        Visit GetVisit(Guid visitId, VisitViewFilter filter = null);
        [OperationContract]
        byte[] GetVisit2(Guid visitId, byte[] filter);
        [OperationContract]
        ExamWorkflowMovement[] GetMovements(Guid examId);
        [OperationContract]
        byte[] GetMovements2(Guid examId);
        [OperationContract]
        Exam GetExam(Guid examId);
        [OperationContract]
        byte[] GetExam2(Guid examId);
        [OperationContract]
        Visit[] GetVisitFromPatientId(Guid patientId, bool newVisit, bool includeExams);
        [OperationContract]
        byte[] GetVisitFromPatientId2(Guid patientId, bool newVisit, bool includeExams);
        [OperationContract]
        Visit[] GetVisitFromPatient(Patient patient, bool newVisit, bool includeExams);
        /// <summary>
        /// Unlike most numbered variants, this one still takes a typed Patient. Only its reply is a
        /// byte array.
        /// </summary>
        [OperationContract]
        byte[] GetVisitFromPatient2(Patient patient, bool newVisit, bool includeExams);
        [OperationContract]
        void InsertBed(Bed bed);
        [OperationContract]
        string GetActiveBedNameForComputer(string computerName);
        [OperationContract]
        bool InsertExam(Exam exam);
        /// <summary>
        ///  inserts a new visit to database. A visit is related to one patient.
        /// </summary>
        /// <param name="visit"></param>
        [OperationContract]
        bool InsertVisit(Visit visit);
        /// <summary>
        /// Carries the patient, visit and exam in one message, where InsertPatient, InsertVisit and
        /// InsertExam each carry one of them.
        /// </summary>
        [OperationContract]
        bool InsertExam2(Patient patient, Visit visit, Exam exam);
        [OperationContract]
        void InsertExamType(ExamType examType);
        [OperationContract]
        bool InsertPatient(Patient patient);
        [OperationContract]
        void DeletePatient(Guid patientId);
        [OperationContract]
        void InsertPatientApplication(PatientApplication patientApplication);
        [OperationContract]
        void InsertReportField(ReportField ReportField);
        [OperationContract]
        void InsertReportResult(ReportResult reportResult);
        [OperationContract]
        void InsertReportType(ReportType reportType);
        [OperationContract]
        void InsertReportTypeImage(ReportTypeImage reportTypeImage);
        [OperationContract]
        void InsertResultToFieldValues(ResultToFieldValue[] resultToFieldValues);
        [OperationContract]
        void InsertRole(Role role);
        [OperationContract]
        void InsertWorkflowState(WorkflowState newState);
        [OperationContract]
        void UpdateWorkflowState(WorkflowState currentState);
        [OperationContract]
        bool DeleteWorkflowState(Guid workflowStateId);
        [OperationContract]
        void InsertUser(User user);
        [OperationContract]
        void InsertUserGroup(UserGroup userGroup);
        [OperationContract]
        void UpdateBed(Bed currentBed);
        [OperationContract]
        bool UpdateExam(Exam currentExam);
        [OperationContract]
        bool UpdateExamProperties(Exam examToSave, string[] v);
        [OperationContract]
        void UpdateExamType(ExamType currentExamType);
        [OperationContract]
        bool UpdatePatient(Patient currentPatient);
        [OperationContract]
        bool UpdatePatientProperties(Patient patient, string[] v);
        [OperationContract]
        void UpdatePatientAndIdAndExam(Patient updatedPatient, Exam updatedExam);
        [OperationContract]
        void UpdatePatientApplication(PatientApplication currentPatientApplication);
        [OperationContract]
        void UpdateReportField(ReportField currentReportField);
        [OperationContract]
        void UpdateReportType(ReportType currentReportType);
        [OperationContract]
        void UpdateRole(Role currentRole);
        [OperationContract]
        void UpdateUser(User currentUser);
        [OperationContract]
        void UpdateUserSettings(UserSetting setting);
        [OperationContract]
        void UpdateSearchFilter(SearchFilter currentApplicationFilter);
        [OperationContract]
        SearchFilter GetSearchFilter(int Application);
        [OperationContract]
        byte[] GetSearchFilter2(int Application);
        [OperationContract]
        void UpdateUserGroup(UserGroup currentUserGroup);
        [OperationContract]
        Guid[] GetPermittedUsers(Guid visitId);
        [OperationContract]
        byte[] GetPermittedUsers2(Guid visitId);
        [OperationContract]
        Guid[] GetPermittedUsersByAccessLevel(Guid visitId, int accessLevel);
        [OperationContract]
        byte[] GetPermittedUsersByAccessLevel2(Guid visitId, int accessLevel);
        [OperationContract]
        bool ChangePassword(string oldPassword, string newPassword);
        [OperationContract]
        void ResetPassword(Guid userId, string newPassword);
        [OperationContract]
        PatientApplicationType[] GetApplicationTypes();
        [OperationContract]
        byte[] GetApplicationTypes2();

        // Locks are requested with this function. The return value is an access code that can be used to get locks off
        [OperationContract]
        Guid RequestAccess(Guid examId, int requestedAccessLevel);
        [OperationContract]
        bool DoesUserHaveAccess(Guid examId, AccessLevel access);

        [OperationContract]
        Guid RequestAccessWithGivenExpirationDate(Guid examId, int requestedAccessLevel, DateTime experationDate);

        [OperationContract]
        Guid RequestAccessManualRelease(Guid examId, int requestedAccessLevel);


        [OperationContract]
        void ReleaseAccess(Guid accessCode);

        [OperationContract]
        [FaultContract(typeof(FaultException))]
        bool Connected();

        [OperationContract]
        User GetLoggedInUser();
        [OperationContract]
        byte[] GetLoggedInUser2();

        [OperationContract]
        Guid[] MoveExamToAnotherPatient(Guid examId, Guid newPatientId, Guid desiredVisitId);
        [OperationContract]
        Guid[] MoveExamToAnotherPatient2(Guid examId, Patient patient, Visit desiredVist);
        [OperationContract]
        void UpdateVisitPermissions(Guid visitId, VisitPermission[] permissions);
        [OperationContract]
        void Logout();
        [OperationContract]
        ReportResultView[] GetReportResults(Guid examId);
        [OperationContract]
        ReportResultView[] GetReportResultsVisit(Guid visitId);
        [OperationContract]
        byte[] GetReportResults2(Guid examId);
        [OperationContract]
        byte[] GetReportResultsVisit2(Guid visitId);
        [OperationContract]
        ReportField[] GetReportFields();
        [OperationContract]
        byte[] GetReportFields2();

        [OperationContract]
        void StartNewReportGeneration(Guid reportTypeId, Guid examId, string reportName, int version, out Guid reportResultId);
        [OperationContract]
        InlineFieldContract[] AddValueToReportFields(Guid reportResultId, InlineFieldContract[] fields, bool newReport);
        [OperationContract]
        ReportResult GetReportInfo(Guid ReportResultId);
        [OperationContract]
        byte[] GetReportInfo2(Guid reportResultId);
        [OperationContract]
        ReportResult GetReportResult(Guid ReportResultId);
        [OperationContract]
        byte[] GetReportResult2(Guid reportResultId);


        [OperationContract]
        double GetReportProgress(Guid ReportResultId);
        [OperationContract]
        bool DeleteReportResult(Guid reportResultId);


        [OperationContract]
        ExamPatientView[] FindExams(ExamFilter filter);
        [OperationContract]
        byte[] FindExamsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems);
        [OperationContract]
        ExamPatientView[] FindExamsPagedAndOrdered(ExamFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems);
        [OperationContract]
        byte[] FindExams2(byte[] filter);

        [OperationContract]
        AtlasExamPatientView[] AtlasFindExams(ExamFilter filter);

        [OperationContract]
        FindExamsForBulkOperation_Result[] FindExamsForBulkOperation(FindExamsForBulkOperationParams parameters);
        [OperationContract]
        byte[] FindExamsForBulkOperation2(FindExamsForBulkOperationParams parameters);

        [OperationContract]
        string GetParameterValue(Guid parameterId);
        [OperationContract]
        void SetParameterValue(Guid parameterId, string value);
        [OperationContract]
        Patient GetPatient(Guid patientId);
        [OperationContract]
        byte[] GetPatient2(Guid patientId);
        [OperationContract]
        AuditTrailType[] GetAuditTrailTypes();
        [OperationContract]
        byte[] GetAuditTrailTypes2();
        [OperationContract]
        AuditAction[] GetAuditActions();
        [OperationContract]
        byte[] GetAuditActions2();
        [OperationContract]
        AuditActionView[] FindAuditTrails(AuditTrailFilter filter);
        [OperationContract]
        byte[] FindAuditTrails2(byte[] filter);
        [OperationContract]
        byte[] FindAuditTrailsEx(byte[] filter);

        [OperationContract]
        string GetWorkArea(Guid examId);
        // set local exam path in the acquire computer
        [OperationContract]
        object SetLocalExamPath(Guid examId, string examName);
        // workarea is in survey file server
        [OperationContract]
        void SetWorkAreaExamPath(Guid examId, string examName);

        [OperationContract]
        void UpdateVisit(Visit visit);
        [OperationContract]
        WorkflowState[] GetPopulatedWorkflowStates();
        [OperationContract]
        byte[] GetPopulatedWorkflowStates2();
        [OperationContract]
        void AddWorkflowStateToExamType(Guid examTypeId, Guid workflowStateId, int workflowOrder);
        [OperationContract]
        void MoveWorkflowState(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement);
        [OperationContract]
        bool MoveWorkflowState2(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement);
        [OperationContract]
        bool RemoveWorkflowStateFromExamType(Guid examTypeId, Guid workflowStateId);
        [OperationContract]
        void UpdateWorkflowStateProperties(Guid examTypeId, Guid workflowStateId, Guid reportTypeId, Guid applicationId);
        [OperationContract]
        void MoveToNextWorkflowState(Guid examId);
        [OperationContract]
        void MoveToPreviousWorkflowState(Guid examId);
        [OperationContract]
        void PrepareInstantRecord(Guid examId);
        [OperationContract]
        void SetWorkflowState(Guid examId, Guid state);
        [OperationContract]
        void InstantArchive(Guid examId);
        [OperationContract]
        void BulkArchive(Guid[] examIds);


        [OperationContract]
        bool UploadDocument(Guid reportResultId, byte[] document, string extension);
        [OperationContract]
        bool UploadDocument2(Guid reportResultId, byte[] document, string extension);

        [OperationContract]
        void UploadReportType(Guid reportTypeId, byte[] template);


        [OperationContract]
        byte[] DownloadDocument(Guid documentId);
        [OperationContract]
        byte[] DownloadDocument2(Guid documentId);
        [OperationContract]
        TaskView GetTask(Guid taskId);
        [OperationContract]
        bool IsTaskUpdatePending();
        [OperationContract]
        TaskProgressView[] GetVisibleTasksForCurrentUser(bool onlyPendingUpdate);
        [OperationContract]
        byte[] GetVisibleTasksForCurrentUser2(bool onlyPendingUpdate);
        [OperationContract]
        void HideTaskForUser(Guid taskId, Guid userId);
        [OperationContract]
        void HideAllCompletedTasksForUser(Guid userId);
        [OperationContract]
        void HideAllCompletedTasksForUser2();
        [OperationContract]
        Guid StartNewExamTask(Guid ExamId, Guid TaskTypeId);
        /// <summary>
        /// Merges the exams into one exam named examName.
        /// </summary>
        [OperationContract]
        void MergeExams(string examName, Guid[] examIds);
        [OperationContract]
        Guid StartNewExamTask2(Guid ExamId, Guid TaskTypeId, string parameters);
        [OperationContract]
        void CancelTask(Guid taskId);
        [OperationContract]
        bool Ping();

        [OperationContract]
        void GetSignumPorts(out int intranetReaderPort, out int internetReaderPort, out int intranetRecorderPort, out int internetRecorderPort);

        // schedule operation
        [OperationContract]
        ExamsToScheduleView[] GetScheduleExams(DateTime from, DateTime to, int start, int count);
        [OperationContract]
        ExamsToScheduleView[] GetScheduleExamsFromExamId(Guid examId, DateTime from, DateTime to, int count, out int start);
        [OperationContract]
        int GetUnScheduledExamsNumberOfPages(int examsPerPage);
        [OperationContract]
        void ScheduleExam(Guid examId, Guid bedId, DateTime scheduledDate);

        [OperationContract]
        void PublishReport(Guid reportResultId, byte[] flowDocument, Guid publishedById, out Guid publishedReportResultId);
        [OperationContract]
        Guid PublishWordReport(Guid reportResultIdToPublish);


        [OperationContract]
        Modality[] GetModalities();
        [OperationContract]
        byte[] GetModalities2();

        [OperationContract]
        FileFormat[] GetFileFormats();
        [OperationContract]
        byte[] GetFileFormats2();
        [OperationContract]
        Guid PruneExam(Guid examId, bool deleteOriginal);
        [OperationContract]
        Guid PruneExamByEventTypes(Guid examId, PruneInfo[] pruneInfo, bool deleteOriginal);

        [OperationContract]
        Guid PruneExamByPruneInfos(Guid examId, PruneInfo2[] pruneInfos, bool deleteOriginal);
        [OperationContract]
        Guid PruneExamByPruneInfos2(Guid examId, PruneInfo3[] pruneInfos, bool deleteOriginal);
        [OperationContract]
        Guid SaveExamAs(Guid examId, SaveAsInfo saveAsInfo);

        [OperationContract]
        void SendExamAccessEmail(string emailAddress, AccessLevel accessLevel, System.Guid examId, DateTime timeStamp, DateTime expiryDate, string message);

        [OperationContract]
        bool CanImportFile(ulong dataFileSize, ulong extraFilesTotalSize, bool includeConversion);
        [OperationContract]
        Guid InitiateExamDataImport(ExamDataImportInfo importInfo);
        [OperationContract]
        byte GetReportResultType(System.Guid reportResultId);
        [OperationContract]
        void RetryTask(Guid taskId);

        [OperationContract]
        void ResetWorkflowStates(WorkflowState[] serverWorkflowStates);
        [OperationContract]
        ExamAccessesView[] GetExamAccesses();
        [OperationContract]
        void RetrieveArchivedExam(Guid ExamId);
        [OperationContract]
        void DeleteRetrievedExamData(Guid ExamId);
        [OperationContract]
        bool CanRetrieveArchivedExam(Guid examId);

        [OperationContract]
        User[] GetAccessingUsers(Guid examId);

        [OperationContract]
        byte[] GetAccessingUsers2(Guid examId);

        [OperationContract]
        long GetExamSize(Guid examId);
        [OperationContract]
        long GetExportExamSize(Guid examId, bool includeVideo);

        [OperationContract]
        string ExportExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode);

        [OperationContract]
        string ExportExam2(Guid examId, string destpath, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode);

        [OperationContract]
        string ExportSelfContainedExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode);

        [OperationContract]
        string ExportExamUnprotected(Guid examId, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode);

        [OperationContract]
        ExamPatientView GetExamPatientView(Guid examId);

        [OperationContract]
        byte[] GetExamPatientView2(Guid examId);

        [OperationContract]
        InlineFieldContract[] AddValueToReportFields2(Guid reportResultId, InlineFieldContract[] fields, bool newReport, int lcid);

        [OperationContract]
        [Obsolete("Use the ConfigSynchronizer class instead")]
        byte[] GetConfigCacheBackup(int majorClientDbVersion, int minorClientDbVersion, int hotfixDbVersion);

        [OperationContract]
        SynchronizedData GetSynchronizedData(long lastServerSyncTicks);

        [OperationContract]
        void SetSynchronizedData(SynchronizedData syncronizedData);

        [OperationContract]
        Guid[] GetExamIdsForSync();

        [OperationContract]
        SynchronizedData GetSynchronizedData2(long lastServerSyncTicks, Guid[] examIds);

        [OperationContract]
        bool LockExam(Guid examId);
        [OperationContract]
        void UnlockExam(Guid examId);

        [OperationContract]
        [Obsolete("Use RegisterExam2 instead")]
        void RegisterExam(Guid examId, string path, DateTime recordedDateTime, bool noFENVEZAData, bool? video);

        [OperationContract]
        void RegisterExam2(Exam examToRegister);

        [OperationContract]
        bool IsLocalOnly();

        [OperationContract]
        bool IsLocal(Guid examId);

        [OperationContract]
        ServerInfo GetServerInfo();

        [OperationContract]
        string GetSerialNumber();

        [OperationContract]
        bool SetOrValidateMainServerId(Guid mainServerId);

        [OperationContract]
        void PrepareSyncExamDataToRemoteServer(Guid examId);

        [OperationContract]
        PatientDataContainer[] GetPatientData(Guid[] dataTypes);

        [OperationContract]
        PatientDataContainer GetCachedPatientData(Guid dataType, string cachedHash);

        [OperationContract]
        int GetTasksCount(Guid? taskTypeId, Guid? examId, int? taskStatus);

        [OperationContract]
        string GetExamRecordingPath(Guid examId);

        [OperationContract]
        void CheckUpdateRecordingExams();

        [OperationContract]
        void UpdateExamTypeHelpPage(Guid examTypeId, ExamTypeHelpPage page);

        [OperationContract]
        ExamFolderProperties GetExamFolderInfo(Guid examId);

        [OperationContract]
        ExamAccess[] GetExamAccesInfo(Guid examId);

        [OperationContract]
        ExamAccess[] GetExamAccessInfo2(Guid examId);

        [OperationContract]
        void ReleaseExamAccess(Guid examId, Guid? userId = null);

        [OperationContract]
        byte[] GetRunningAndRecentTasks();

        [OperationContract]
        bool IsPasswordExpired();

        [OperationContract]
        Guid[] GetChangedPatientsIds(DateTime changedAfter);


        [OperationContract]
        User GetUserByUserId(Guid userId);

        [OperationContract]
        User GetUserByUsername(string username);

        [OperationContract]
        void AddAuditTrail(User user, Guid auditAction, System.Guid examId, string description);

        [OperationContract]
        bool IsServerIdKnown(System.Guid serverId);

        [OperationContract]
        Guid[] GetUserGroupIds(System.Guid userId);

        [OperationContract]
        void AddAuditTrailAccessPatient(User user, System.Guid patientId, string description);

        [OperationContract]
        HL7.ConnectionStatus GetHL7ConnectionStatus();

        [OperationContract]
        HL7.HL7Server[] GetHL7Servers();

        [OperationContract]
        void UpdateHL7Server(HL7.HL7Server server);

        [OperationContract]
        void DeleteHL7Server(HL7.HL7Server server);

        [OperationContract]
        HL7.ComponentType[] GetComponentTypes();

        [OperationContract]
        HL7.ActiveComponent[] GetActiveComponents();

        [OperationContract]
        void AddActiveComponent(HL7.ActiveComponent activeComponent);

        [OperationContract]
        HL7.ActiveToSimpleView[] GetActiveToSimpleViews();

        [OperationContract]
        HL7.MessageType[] GetMessageTypes();

        [OperationContract]
        HL7.Composite[] GetComposites();

        [OperationContract]
        HL7.CompositeToComposite[] GetCompositeToComposites();

        [OperationContract]
        HL7.MessageToSegment[] GetMessageToSegments();

        [OperationContract]
        HL7.SegmentType[] GetSegmentTypes();

        [OperationContract]
        HL7.SimpleField[] GetSimpleFields();

        [OperationContract]
        string GetMessage(int messageTypeId, int messageIndex, bool incoming);

        [OperationContract]
        HL7.MessageLog ParseMessage(string message, bool incoming);

        [OperationContract]
        void UpdateSetupComponent(HL7.SetupComponent setupComponent, int messageTypeId, Guid activeComponentId);

        [OperationContract]
        HL7.LogToSimpleView[] MatchedReportFields(HL7.MessageLog messageLog);

        [OperationContract]
        HL7.SubComponentLog[] UnSupportedValues(HL7.MessageLog messageLog);

        [OperationContract]
        byte[] GetFileInfo(Guid examId, Guid infoType);

        [OperationContract]
        bool CanDeleteExamVideo(Guid examId, bool isReviewApp);

        [OperationContract]
        void SetNicOneRecordingPreventingLogout(bool preventingLogout);

        [OperationContract]
        bool IsNicOneRecordingPreventingLogout();
        [OperationContract]
        bool IsAnyExamVerifiedForAcquire(Guid acquireServerId);

        [OperationContract]
        MonitoringExamsInfo GetMonitoringExams();

        [OperationContract]
        void AddToMonitoringLog(MonitoringLog monitoringLog);

        [OperationContract]
        MonitoringLogResult[] GetMonitoringLogs(Guid exam);

        [OperationContract]
        bool IsGroupNameExistInDomain(string domainName, string userName, string password, string groupName);

        [OperationContract]
        Site[] GetSites();

        [OperationContract]
        void UpdateSite(Site site);

        [OperationContract]
        ralvaTra.Patient.Data.LdapSyncItemResult[] SynchronizeLdapUsers(Guid siteId, string userName, string password);
        
        [OperationContract]
        void StartLoretaAnalysis(Guid examId);

        [OperationContract]
        DateTime GetServerDateTime();

        [OperationContract]
        MonitoringType[] GetMonitoringTypes();

        [OperationContract]
        PerspectiveSyncInfo[] GetChangedPerspectives(Guid bedId);

        [OperationContract]
        ExamAcquireFlags GetExamAcquireFlags(Guid examId);

        [OperationContract]
        void SetExamAcquireFlags(Guid examId, ExamAcquireFlags flags);

        [OperationContract]
        bool IsActivated();

        [OperationContract]
        TimeSpan GetEvaluationTimeLeft();

        [OperationContract]
        bool IsAllowed(string feature);

        [OperationContract]
        bool IsAllowed2(string feature, Guid serverId);

        [OperationContract]
        LicenseUsageView[] GetLicenseUsage(DateTime dateFrom);

        [OperationContract]
        LicenseUsageView2[] GetLicenseUsage2(DateTime dateFrom, DateTime dateTo);
        [OperationContract]
        LicenseUsageView[] GetArchiveUsage(DateTime dateFrom);

        [OperationContract]
        LicenseUsageView2[] GetArchiveUsage2(DateTime dateFrom, DateTime dateTo);

        [OperationContract]
        byte[] FindLicenseUsage(Guid? siteId, DateTime dateFrom, DateTime dateTo, bool getArchive);

        [OperationContract]
        int GetCurrentLicenseCapacity();

        [OperationContract]
        int GetNextMonthLicenseCapacity();

        [OperationContract]
        int GetCurrentTotalLicenseUsage();

        [OperationContract]
        TariffItem[] GetTariff();

        [OperationContract]
        SystemVariant GetSystemVariant();

        [OperationContract]
        bool HasEnoughUnits(Guid operationId, TimeSpan duration, int channels);

        [OperationContract]
        int GetOperationCost(Guid operationId, TimeSpan duration, int channelCount);

        [OperationContract]
        LicensedFeature[] GetAvailableFeatures();

        [OperationContract]
        UnitsPackage[] GetAvailableUnitsPackages();

        [OperationContract]
        void UpdateLicensedFeatures(string[] newFeatures);

        [OperationContract]
        void UpdateMonthlyUnitsPlan(string newPlan, int quantity);

        [OperationContract]
        ProductOrder[] GetMyOrders();

        [OperationContract]
        ProductForOrder[] GetProductsForOrder(int orderNo);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.FeatureCalculator[] GetMachineLearningFeatureCalculators();

        [OperationContract]
        void AddMachineLearningFeatureCalculator(ralvaTra.Signum.MachineLearning.Data.FeatureCalculator calculator, byte[] assemblyDll, string md5hash);

        [OperationContract]
        void UpdateMachineLearningFeatureCalculator(ralvaTra.Signum.MachineLearning.Data.FeatureCalculator calculator);

        [OperationContract]
        bool DeleteMachineLearningFeatureCalculator(Guid featureCalculatorId);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.Problem[] GetMachineLearningProblems();

        [OperationContract]
        void AddMachineLearningProblem(ralvaTra.Signum.MachineLearning.Data.Problem problem, ralvaTra.Signum.MachineLearning.Data.Classification[] classes);

        [OperationContract]
        void UpdateMachineLearningProblem(ralvaTra.Signum.MachineLearning.Data.Problem problem, ralvaTra.Signum.MachineLearning.Data.Classification[] classes);

        [OperationContract]
        bool DeleteMachineLearningProblem(Guid problemId);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.Classification[] GetMachineLearningClassifications(Guid problemId);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.Model[] GetMachineLearningModels(bool onlyReady);

        [OperationContract]
        void TrainMachineLearningModel(ralvaTra.Signum.MachineLearning.Data.Model model, byte[] extraData);

        [OperationContract]
        Guid EstimateMachineLearningModel(ralvaTra.Signum.MachineLearning.Data.Model model, byte[] extraData);

        [OperationContract]
        void DeleteMachineLearningModel(Guid modelId);

        [OperationContract]
        byte[] GetMachineLearningModelExtraData(Guid modelId);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.ModelType[] GetMachineLearningModelTypes();

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.SourceType[] GetMachineLearningSourceTypes();

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.Estimation GetMachineLearningModelEstimation(Guid modelId);

        [OperationContract]
        string ExportMachineLearningModel(Guid modelId);

        [OperationContract]
        bool ImportMachineLearningModel(string modelXml);

        [OperationContract]
        void InsertTrainingSample(ralvaTra.Signum.MachineLearning.Data.TrainingSample sample);

        [OperationContract]
        void UpdateTrainingSample(ralvaTra.Signum.MachineLearning.Data.TrainingSample sample);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.TrainingSample[] FindTrainingSamples(ralvaTra.Signum.MachineLearning.Data.TrainingSample criteria);

        [OperationContract]
        void DeleteTrainingSample(Guid trainingSampleId);

        [OperationContract]
        ralvaTra.Signum.MachineLearning.Data.ClassificationType[] GetClassificationTypes();
    }

}
