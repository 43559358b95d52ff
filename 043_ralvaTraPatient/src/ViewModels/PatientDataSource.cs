/*
 * Forwards the IPatientData operations, and the local patient client's own operations, to the
 * object held in DataSource, wrapping each call in _Call. _Call runs the delegate and, when it
 * throws, asks _HandleError what to do. The base handler rethrows when ErrorHandler is null.
 * Otherwise it stores the exception in ErrorHandler.Error, and the operation returns its type's
 * default: false, 0 or null. Every member is virtual, and _HandleError's retry flag is the hook
 * that lets a derived source make _Call try again. Operations with out parameters pass them
 * through locals, because a lambda cannot capture an out parameter.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
    using Patient = ralvaTra.Patient.Data.Patient;

    /// <summary>
    /// The client side IPatientData: forwards every operation to DataSource (the channel to the
    /// patient server). A failed call goes to _HandleError, which may ask for one more try (after a
    /// reconnect) or report the error; a reported error leaves the default value as the result.
    /// </summary>
    public class PatientDataSource : IPatientData, ILocalPatientAppInfo, IPatientDataProxy
    {
        /// <summary>
        /// Every forwarder reads it again at call time, so replacing it redirects later calls. When
        /// it is null, the lambda throws a NullReferenceException inside _Call, which then goes
        /// through _HandleError like any other failure.
        /// </summary>
        public virtual IPatientData DataSource { get; set; }

        /// <summary>
        /// Decides how failures surface. When it is null, each exception leaves the calling
        /// operation. When it is set, the exception is stored in its Error and the operation
        /// returns a default value instead.
        /// </summary>
        public IErrorHandler ErrorHandler { get; set; }

        /// <summary>
        /// Returns false in this class. It is virtual so that a derived source can answer
        /// differently.
        /// </summary>
        protected virtual bool _IsPatientClient
        {
            get { return false; }
        }

        /// <summary>
        /// Without an error handler the exception is thrown on; with one it is reported there.
        /// </summary>
        protected virtual void _HandleError(Exception exp, ref bool retry)
        {
            // Cleared first, so the base handler never asks for another attempt. Only an override
            // that sets it to true makes _Call repeat the call.
            retry = false;
            // With no handler, the exception leaves _HandleError. Because _Call calls it from its
            // catch block, the exception also leaves _Call and the public operation, so the caller
            // sees the failure directly.
            if (ErrorHandler == null)
                throw exp;
            // Reported instead of thrown. _HandleError returns normally and _Call hands back
            // default(T); for example, DeleteExam gives false and GetPatients gives null.
            ErrorHandler.Error = exp;
        }

        /// <summary>
        /// For code that catches an exception itself and cannot repeat the call. The retry answer
        /// is discarded, so only the report-or-throw behaviour applies.
        /// </summary>
        protected void _HandleError(Exception exp)
        {
            bool retry = false;
            _HandleError(exp, ref retry);
        }

        /// <summary>
        /// PatientDataSource keeps no cache of its own; derived sources that do clear it here
        /// (called on login and logout).
        /// </summary>
        protected virtual void _ClearCache()
        {
        }

        /// <summary>
        /// Binds the argument into a parameterless delegate so the call gets _Call's error
        /// handling. For example, _ExecuteServerMethod(DataSource.GetExam, id) behaves like
        /// _Call(() =&gt; DataSource.GetExam(id)).
        /// </summary>
        protected TResult _ExecuteServerMethod<T1, TResult>(Func<T1, TResult> method, T1 arg1)
        {
            return _Call(() => method(arg1));
        }

        /// <summary>
        /// Same as the one-argument form, but with two arguments captured by the lambda.
        /// </summary>
        protected TResult _ExecuteServerMethod<T1, T2, TResult>(Func<T1, T2, TResult> method, T1 arg1, T2 arg2)
        {
            return _Call(() => method(arg1, arg2));
        }

        /// <summary>
        /// The action form goes through the void _Call, so it shares the same retry and reporting
        /// path but has no result.
        /// </summary>
        protected void _ExecuteServerMethod<T1>(Action<T1> method, T1 arg1)
        {
            _Call(() => method(arg1));
        }

        /// <summary>
        /// Func and Action cannot declare out parameters, so server methods with five inputs and
        /// two outputs are described by this delegate type.
        /// </summary>
        protected delegate TResult ServerMethod<T1, T2, T3, T4, T5, TOut1, TOut2, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, out TOut1 out1, out TOut2 out2);

        protected TResult _ExecuteServerMethod<T1, T2, T3, T4, T5, TOut1, TOut2, TResult>(ServerMethod<T1, T2, T3, T4, T5, TOut1, TOut2, TResult> method,
            T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, out TOut1 out1, out TOut2 out2)
        {
            // A lambda cannot capture out parameters, so the outputs go into locals that the
            // lambda writes. Starting them at their defaults gives them a value even when every
            // attempt fails and the error is reported.
            TOut1 o1 = default(TOut1);
            TOut2 o2 = default(TOut2);
            var result = _Call(() => method(arg1, arg2, arg3, arg4, arg5, out o1, out o2));
            // Copied out only after _Call returns. On a retry, a later attempt overwrites anything
            // an earlier attempt wrote.
            out1 = o1;
            out2 = o2;
            return result;
        }

        /// <summary>
        /// Static data a derived source keeps after reading it once (cleared with its cache).
        /// </summary>
        protected ExamType[] ExamTypes { get; set; }

        protected Modality[] Modalities { get; set; }

        /// <summary>
        /// The connected server's version.
        /// </summary>
        protected Version _ServerVersion
        {
            // Calls the server on every read and parses the returned string. For example, "3.2.1"
            // gives Major 3, Minor 2 and Build 1. A string that is not a version, including null
            // from a reported failure, makes the Version constructor throw.
            get { return new Version(GetServerVersion()); }
        }

        /// <summary>
        /// Runs call until it returns a value or the handler declines a retry. Trace: the first
        /// attempt throws, an overriding _HandleError reconnects and sets retry, and the loop runs
        /// call again and returns its result. If the handler leaves retry false, the result is
        /// default(T). A handler that always sets retry while the failure lasts keeps this loop
        /// running.
        /// </summary>
        protected T _Call<T>(Func<T> call)
        {
            while (true)
            {
                try
                {
                    return call();
                }
                catch (Exception exp)
                {
                    // A fresh flag for each failed attempt, so only the handler's answer for this
                    // particular exception decides whether to loop.
                    bool retry = false;
                    _HandleError(exp, ref retry);
                    if (!retry)
                        return default(T);
                }
            }
        }

        /// <summary>
        /// Adapts a void call to the generic loop by returning a dummy 0, which is dropped. Void
        /// operations therefore get the same retry and reporting.
        /// </summary>
        protected void _Call(Action call)
        {
            _Call(() => { call(); return 0; });
        }

        #region ILocalPatientAppInfo and the patient client's own operations (DataSource is then the local patient client)

        /// <summary>
        /// The casts select the interface each operation belongs to. If DataSource does not
        /// implement it, the InvalidCastException is raised inside _Call and handled like any other
        /// failure.
        /// </summary>
        public virtual void UpdateExamInfo(ExamInfo info) { _Call(() => ((ILocalPatientAppInfo)DataSource).UpdateExamInfo(info)); }
        public virtual void MoveExamToNextWorkflowState(Guid examId) { _Call(() => ((ILocalPatientAppInfo)DataSource).MoveExamToNextWorkflowState(examId)); }
        /// <summary>
        /// A reported failure returns null, so the caller gets no AccessInfo instead of an
        /// exception. The requested level is passed as an int.
        /// </summary>
        public virtual AccessInfo RequestAccessInfo(Guid examId, int requestedAccessLevel, AccessApplicationTypes type) { return _Call(() => ((ILocalPatientAppInfo)DataSource).RequestAccessInfo(examId, requestedAccessLevel, type)); }
        /// <summary>
        /// _Call only sees exceptions thrown before the task is returned. A failure that the task
        /// itself carries surfaces when the caller awaits it, and does not pass through
        /// _HandleError.
        /// </summary>
        public virtual System.Threading.Tasks.Task LoginAsync(Connection connection, string username, string password) { return _Call(() => ((IPatientClient)DataSource).LoginAsync(connection, username, password)); }
        /// <summary>
        /// The connection is given by id here, whereas LoginAsync takes the Connection object. The
        /// exam id is forwarded as given.
        /// </summary>
        public virtual void LoginCheckPrivileges(Guid connectionId, string username, string password, Guid examID) { _Call(() => ((IPatientClient)DataSource).LoginCheckPrivileges(connectionId, username, password, examID)); }
        public virtual void DeleteOfflineExam(Exam exam) { _Call(() => ((IPatientClient)DataSource).DeleteOfflineExam(exam)); }
        /// <summary>
        /// The out value goes through the local identity_. After a reported failure, identity is
        /// null unless the callee had written it before throwing.
        /// </summary>
        public virtual string GetRemoteServerUrl(out string identity) { string identity_ = null; var result = _Call(() => ((IPatientClient)DataSource).GetRemoteServerUrl(out identity_)); identity = identity_; return result; }
        public virtual Guid RequestRemoteConfigCacheAccess() { return _Call(() => ((IPatientClient)DataSource).RequestRemoteConfigCacheAccess()); }
        /// <summary>
        /// Void, so a failed sync that was reported shows only in ErrorHandler.Error and never in a
        /// result.
        /// </summary>
        public virtual void SyncExamDataToServer(Guid examId) { _Call(() => ((IPatientClient)DataSource).SyncExamDataToServer(examId)); }

        #endregion

        /// <summary>
        /// From here on, each operation makes one call on DataSource through _Call. A reported
        /// failure turns bool results into false, numeric results into 0, and object or array
        /// results into null, so a caller cannot tell a reported failure from a genuine false.
        /// </summary>
        public virtual bool IsCompatible(string version) { return _Call(() => DataSource.IsCompatible(version)); }
        /// <summary>
        /// _ServerVersion also reads this method and parses the returned string.
        /// </summary>
        public virtual string GetServerVersion() { return _Call(() => DataSource.GetServerVersion()); }
        public virtual bool DeleteBed(Guid bedId) { return _Call(() => DataSource.DeleteBed(bedId)); }
        /// <summary>
        /// The server's bool passes through unchanged; false also results when a failure was
        /// reported.
        /// </summary>
        public virtual bool DeleteExams(Exam[] exams) { return _Call(() => DataSource.DeleteExams(exams)); }
        public virtual bool DeleteExam(Guid examId) { return _Call(() => DataSource.DeleteExam(examId)); }
        public virtual bool DeleteExamForcible(Guid examId, bool force) { return _Call(() => DataSource.DeleteExamForcible(examId, force)); }
        /// <summary>
        /// Returns a DeleteExamResult instead of a bool. A reported failure gives that type's
        /// default.
        /// </summary>
        public virtual DeleteExamResult DeleteExamForcible2(Guid examId, bool force) { return _Call(() => DataSource.DeleteExamForcible2(examId, force)); }
        public virtual bool DeleteExamData(Guid examId) { return _Call(() => DataSource.DeleteExamData(examId)); }
        public virtual bool DeleteExamType(Guid examTypeId) { return _Call(() => DataSource.DeleteExamType(examTypeId)); }
        public virtual bool DeletePatientApplication(Guid patientApplicationId) { return _Call(() => DataSource.DeletePatientApplication(patientApplicationId)); }
        public virtual bool DeleteReportField(string ReportFieldId) { return _Call(() => DataSource.DeleteReportField(ReportFieldId)); }
        public virtual bool DeleteReportType(Guid reportTypeId) { return _Call(() => DataSource.DeleteReportType(reportTypeId)); }
        public virtual bool DeleteRole(Guid roleId) { return _Call(() => DataSource.DeleteRole(roleId)); }
        /// <summary>
        /// Void, so with ErrorHandler set, a failed delete leaves no trace in any return value;
        /// only ErrorHandler.Error shows it.
        /// </summary>
        public virtual void DeleteUser(Guid userId) { _Call(() => DataSource.DeleteUser(userId)); }
        public virtual bool DeleteUserGroup(Guid userGroupId) { return _Call(() => DataSource.DeleteUserGroup(userGroupId)); }
        /// <summary>
        /// Reads come in pairs. The plain method returns typed objects, and the method ending in 2
        /// returns a byte array. Both are forwarded the same way, and both give null after a
        /// reported failure.
        /// </summary>
        public virtual Bed[] GetBeds() { return _Call(() => DataSource.GetBeds()); }
        public virtual byte[] GetBeds2() { return _Call(() => DataSource.GetBeds2()); }
        public virtual ExamType[] GetExamTypes() { return _Call(() => DataSource.GetExamTypes()); }
        public virtual byte[] GetExamTypes2() { return _Call(() => DataSource.GetExamTypes2()); }
        public virtual ExamType.ExamTypePerspective[] GetPerspectives() { return _Call(() => DataSource.GetPerspectives()); }
        public virtual byte[] GetPerspectives2() { return _Call(() => DataSource.GetPerspectives2()); }
        public virtual PatientApplication[] GetPatientApplications() { return _Call(() => DataSource.GetPatientApplications()); }
        public virtual byte[] GetPatientApplications2() { return _Call(() => DataSource.GetPatientApplications2()); }
        /// <summary>
        /// The filter is a Patient used as a search form; EditPatientViewModel passes its Patient
        /// property here. The GetPatients2 variant takes the filter and returns the result as byte
        /// arrays.
        /// </summary>
        public virtual Patient[] GetPatients(Patient filter) { return _Call(() => DataSource.GetPatients(filter)); }
        public virtual byte[] GetPatients2(byte[] filter) { return _Call(() => DataSource.GetPatients2(filter)); }
        public virtual ReportCalculator[] GetReportCalculators() { return _Call(() => DataSource.GetReportCalculators()); }
        public virtual byte[] GetReportCalculators2() { return _Call(() => DataSource.GetReportCalculators2()); }
        public virtual ReportSection[] GetReportSections() { return _Call(() => DataSource.GetReportSections()); }
        public virtual byte[] GetReportSections2() { return _Call(() => DataSource.GetReportSections2()); }
        public virtual ReportType[] GetReportTypes() { return _Call(() => DataSource.GetReportTypes()); }
        public virtual byte[] GetReportTypes2() { return _Call(() => DataSource.GetReportTypes2()); }
        /// <summary>
        /// Returns the template as bytes. GetReportTypeTemplate2 is forwarded the same way.
        /// </summary>
        public virtual byte[] GetReportTypeTemplate(Guid ReportTypeId) { return _Call(() => DataSource.GetReportTypeTemplate(ReportTypeId)); }
        public virtual byte[] GetReportTypeTemplate2(Guid reportTypeId) { return _Call(() => DataSource.GetReportTypeTemplate2(reportTypeId)); }
        public virtual ReportTypeImage[] GetReportTypeImages(Guid ReportTypeId) { return _Call(() => DataSource.GetReportTypeImages(ReportTypeId)); }
        public virtual byte[] GetReportTypeImages2(Guid reportTypeId) { return _Call(() => DataSource.GetReportTypeImages2(reportTypeId)); }
        /// <summary>
        /// Looked up by image name rather than id. IsImageInDb below answers whether that name is
        /// stored.
        /// </summary>
        public virtual ReportTypeImage GetReportTypeFullImage(string imageName) { return _Call(() => DataSource.GetReportTypeFullImage(imageName)); }
        public virtual byte[] GetReportTypeFullImage2(string imageName) { return _Call(() => DataSource.GetReportTypeFullImage2(imageName)); }
        public virtual bool IsReportFieldInUse(string reportFieldId) { return _Call(() => DataSource.IsReportFieldInUse(reportFieldId)); }
        public virtual bool IsImageInDb(string imageName) { return _Call(() => DataSource.IsImageInDb(imageName)); }
        public virtual ReportValueType[] GetReportValueTypes() { return _Call(() => DataSource.GetReportValueTypes()); }
        public virtual byte[] GetReportValueTypes2() { return _Call(() => DataSource.GetReportValueTypes2()); }
        public virtual Role[] GetRoles() { return _Call(() => DataSource.GetRoles()); }
        public virtual byte[] GetRoles2() { return _Call(() => DataSource.GetRoles2()); }
        public virtual WorkflowState[] GetWorkflowStates() { return _Call(() => DataSource.GetWorkflowStates()); }
        public virtual byte[] GetWorkflowStates2() { return _Call(() => DataSource.GetWorkflowStates2()); }
        public virtual UserGroup[] GetUserGroups() { return _Call(() => DataSource.GetUserGroups()); }
        public virtual byte[] GetUserGroups2() { return _Call(() => DataSource.GetUserGroups2()); }
        public virtual User[] GetUsers() { return _Call(() => DataSource.GetUsers()); }
        public virtual byte[] GetUsers2() { return _Call(() => DataSource.GetUsers2()); }
        /// <summary>
        /// The filter object is forwarded as is, and GetVisitViews2 takes it as bytes. The result
        /// is null after a reported failure, never an empty array made here.
        /// </summary>
        public virtual VisitView[] GetVisitViews(VisitViewFilter filter) { return _Call(() => DataSource.GetVisitViews(filter)); }
        public virtual byte[] GetVisitViews2(byte[] filter) { return _Call(() => DataSource.GetVisitViews2(filter)); }
        /// <summary>
        /// Paged query: resultCount items per page, pageNumber selects the page, and
        /// sortedColumnName with sortAscending set the order. The two totals come back through
        /// locals, start at 0, and are copied out after _Call returns.
        /// </summary>
        public virtual VisitView[] GetVisitViewsPagedAndOrdered(VisitViewFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems) { int totalPages_ = default(int); int totalItems_ = default(int); var result = _Call(() => DataSource.GetVisitViewsPagedAndOrdered(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages_, out totalItems_)); totalPages = totalPages_; totalItems = totalItems_; return result; }
        /// <summary>
        /// Byte-array form of the paged query, with the same handling of totalPages and totalItems
        /// through locals.
        /// </summary>
        public virtual byte[] GetVisitViewsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems) { int totalPages_ = default(int); int totalItems_ = default(int); var result = _Call(() => DataSource.GetVisitViewsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages_, out totalItems_)); totalPages = totalPages_; totalItems = totalItems_; return result; }
        /// <summary>
        /// The filter may be null, as EditExamViewModel.Initialize passes it.
        /// </summary>
        public virtual Visit GetVisit(Guid visitId, VisitViewFilter filter) { return _Call(() => DataSource.GetVisit(visitId, filter)); }
        public virtual byte[] GetVisit2(Guid visitId, byte[] filter) { return _Call(() => DataSource.GetVisit2(visitId, filter)); }
        public virtual ExamWorkflowMovement[] GetMovements(Guid examId) { return _Call(() => DataSource.GetMovements(examId)); }
        public virtual byte[] GetMovements2(Guid examId) { return _Call(() => DataSource.GetMovements2(examId)); }
        /// <summary>
        /// EditExamViewModel.ExecuteCancel reloads the exam through GetExam to drop edits. A null
        /// result here after a reported failure leaves that view model with no exam.
        /// </summary>
        public virtual Exam GetExam(Guid examId) { return _Call(() => DataSource.GetExam(examId)); }
        public virtual byte[] GetExam2(Guid examId) { return _Call(() => DataSource.GetExam2(examId)); }
        /// <summary>
        /// Takes the patient by id. GetVisitFromPatient below takes the Patient object, and both
        /// forward newVisit and includeExams unchanged.
        /// </summary>
        public virtual Visit[] GetVisitFromPatientId(Guid patientId, bool newVisit, bool includeExams) { return _Call(() => DataSource.GetVisitFromPatientId(patientId, newVisit, includeExams)); }
        public virtual byte[] GetVisitFromPatientId2(Guid patientId, bool newVisit, bool includeExams) { return _Call(() => DataSource.GetVisitFromPatientId2(patientId, newVisit, includeExams)); }
        /// <summary>
        /// EditPatientViewModel.SelectedPatient calls this with both flags false and keeps only the
        /// first visit returned.
        /// </summary>
        public virtual Visit[] GetVisitFromPatient(Patient patient, bool newVisit, bool includeExams) { return _Call(() => DataSource.GetVisitFromPatient(patient, newVisit, includeExams)); }
        public virtual byte[] GetVisitFromPatient2(Patient patient, bool newVisit, bool includeExams) { return _Call(() => DataSource.GetVisitFromPatient2(patient, newVisit, includeExams)); }
        public virtual void InsertBed(Bed bed) { _Call(() => DataSource.InsertBed(bed)); }
        public virtual string GetActiveBedNameForComputer(string computerName) { return _Call(() => DataSource.GetActiveBedNameForComputer(computerName)); }
        /// <summary>
        /// The bool comes from DataSource; false also after a reported failure.
        /// </summary>
        public virtual bool InsertExam(Exam exam) { return _Call(() => DataSource.InsertExam(exam)); }
        public virtual bool InsertVisit(Visit visit) { return _Call(() => DataSource.InsertVisit(visit)); }
        /// <summary>
        /// Sends the patient, visit and exam together in one call, instead of separate
        /// InsertPatient, InsertVisit and InsertExam calls.
        /// </summary>
        public virtual bool InsertExam2(Patient patient, Visit visit, Exam exam) { return _Call(() => DataSource.InsertExam2(patient, visit, exam)); }
        public virtual void InsertExamType(ExamType examType) { _Call(() => DataSource.InsertExamType(examType)); }
        public virtual bool InsertPatient(Patient patient) { return _Call(() => DataSource.InsertPatient(patient)); }
        public virtual void DeletePatient(Guid patientId) { _Call(() => DataSource.DeletePatient(patientId)); }
        public virtual void InsertPatientApplication(PatientApplication patientApplication) { _Call(() => DataSource.InsertPatientApplication(patientApplication)); }
        public virtual void InsertReportField(ReportField ReportField) { _Call(() => DataSource.InsertReportField(ReportField)); }
        public virtual void InsertReportResult(ReportResult reportResult) { _Call(() => DataSource.InsertReportResult(reportResult)); }
        public virtual void InsertReportType(ReportType reportType) { _Call(() => DataSource.InsertReportType(reportType)); }
        public virtual void InsertReportTypeImage(ReportTypeImage reportTypeImage) { _Call(() => DataSource.InsertReportTypeImage(reportTypeImage)); }
        /// <summary>
        /// The whole array goes to DataSource in one call; nothing is split or checked here.
        /// </summary>
        public virtual void InsertResultToFieldValues(ResultToFieldValue[] resultToFieldValues) { _Call(() => DataSource.InsertResultToFieldValues(resultToFieldValues)); }
        public virtual void InsertRole(Role role) { _Call(() => DataSource.InsertRole(role)); }
        public virtual void InsertWorkflowState(WorkflowState newState) { _Call(() => DataSource.InsertWorkflowState(newState)); }
        public virtual void UpdateWorkflowState(WorkflowState currentState) { _Call(() => DataSource.UpdateWorkflowState(currentState)); }
        public virtual bool DeleteWorkflowState(Guid workflowStateId) { return _Call(() => DataSource.DeleteWorkflowState(workflowStateId)); }
        public virtual void InsertUser(User user) { _Call(() => DataSource.InsertUser(user)); }
        public virtual void InsertUserGroup(UserGroup userGroup) { _Call(() => DataSource.InsertUserGroup(userGroup)); }
        public virtual void UpdateBed(Bed currentBed) { _Call(() => DataSource.UpdateBed(currentBed)); }
        /// <summary>
        /// The bool comes from DataSource unchanged. With ErrorHandler set, a failure gives false
        /// here and no exception for the caller to catch.
        /// </summary>
        public virtual bool UpdateExam(Exam currentExam) { return _Call(() => DataSource.UpdateExam(currentExam)); }
        /// <summary>
        /// The names in v are forwarded as given with the exam; this class does not interpret them.
        /// </summary>
        public virtual bool UpdateExamProperties(Exam examToSave, string[] v) { return _Call(() => DataSource.UpdateExamProperties(examToSave, v)); }
        public virtual void UpdateExamType(ExamType currentExamType) { _Call(() => DataSource.UpdateExamType(currentExamType)); }
        public virtual bool UpdatePatient(Patient currentPatient) { return _Call(() => DataSource.UpdatePatient(currentPatient)); }
        /// <summary>
        /// Like UpdateExamProperties, but for a patient. The string array is forwarded unchanged.
        /// </summary>
        public virtual bool UpdatePatientProperties(Patient patient, string[] v) { return _Call(() => DataSource.UpdatePatientProperties(patient, v)); }
        public virtual void UpdatePatientAndIdAndExam(Patient updatedPatient, Exam updatedExam) { _Call(() => DataSource.UpdatePatientAndIdAndExam(updatedPatient, updatedExam)); }
        public virtual void UpdatePatientApplication(PatientApplication currentPatientApplication) { _Call(() => DataSource.UpdatePatientApplication(currentPatientApplication)); }
        public virtual void UpdateReportField(ReportField currentReportField) { _Call(() => DataSource.UpdateReportField(currentReportField)); }
        public virtual void UpdateReportType(ReportType currentReportType) { _Call(() => DataSource.UpdateReportType(currentReportType)); }
        public virtual void UpdateRole(Role currentRole) { _Call(() => DataSource.UpdateRole(currentRole)); }
        public virtual void UpdateUser(User currentUser) { _Call(() => DataSource.UpdateUser(currentUser)); }
        public virtual void UpdateUserSettings(UserSetting setting) { _Call(() => DataSource.UpdateUserSettings(setting)); }
        public virtual void UpdateSearchFilter(SearchFilter currentApplicationFilter) { _Call(() => DataSource.UpdateSearchFilter(currentApplicationFilter)); }
        /// <summary>
        /// The application is given as an int and forwarded unchanged; the result is null after a
        /// reported failure.
        /// </summary>
        public virtual SearchFilter GetSearchFilter(int Application) { return _Call(() => DataSource.GetSearchFilter(Application)); }
        public virtual byte[] GetSearchFilter2(int Application) { return _Call(() => DataSource.GetSearchFilter2(Application)); }
        public virtual void UpdateUserGroup(UserGroup currentUserGroup) { _Call(() => DataSource.UpdateUserGroup(currentUserGroup)); }
        /// <summary>
        /// Returns the ids of users permitted on a visit. GetPermittedUsersByAccessLevel narrows
        /// these to one level given as an int, as EditExamViewModel does with (int)AccessLevel.Read
        /// or ModifyAccess.
        /// </summary>
        public virtual Guid[] GetPermittedUsers(Guid visitId) { return _Call(() => DataSource.GetPermittedUsers(visitId)); }
        public virtual byte[] GetPermittedUsers2(Guid visitId) { return _Call(() => DataSource.GetPermittedUsers2(visitId)); }
        public virtual Guid[] GetPermittedUsersByAccessLevel(Guid visitId, int accessLevel) { return _Call(() => DataSource.GetPermittedUsersByAccessLevel(visitId, accessLevel)); }
        public virtual byte[] GetPermittedUsersByAccessLevel2(Guid visitId, int accessLevel) { return _Call(() => DataSource.GetPermittedUsersByAccessLevel2(visitId, accessLevel)); }
        /// <summary>
        /// The server's answer passes through; false also when the call failed and was reported.
        /// </summary>
        public virtual bool ChangePassword(string oldPassword, string newPassword) { return _Call(() => DataSource.ChangePassword(oldPassword, newPassword)); }
        public virtual void ResetPassword(Guid userId, string newPassword) { _Call(() => DataSource.ResetPassword(userId, newPassword)); }
        public virtual PatientApplicationType[] GetApplicationTypes() { return _Call(() => DataSource.GetApplicationTypes()); }
        public virtual byte[] GetApplicationTypes2() { return _Call(() => DataSource.GetApplicationTypes2()); }
        /// <summary>
        /// Each RequestAccess variant returns a Guid code, and ReleaseAccess takes such a code
        /// back. The level travels as an int, and the variants forward their extra argument
        /// unchanged.
        /// </summary>
        public virtual Guid RequestAccess(Guid examId, int requestedAccessLevel) { return _Call(() => DataSource.RequestAccess(examId, requestedAccessLevel)); }
        /// <summary>
        /// Unlike the request methods, the level is passed as the AccessLevel enum. False after a
        /// reported failure reads as no access.
        /// </summary>
        public virtual bool DoesUserHaveAccess(Guid examId, AccessLevel access) { return _Call(() => DataSource.DoesUserHaveAccess(examId, access)); }
        public virtual Guid RequestAccessWithGivenExpirationDate(Guid examId, int requestedAccessLevel, DateTime experationDate) { return _Call(() => DataSource.RequestAccessWithGivenExpirationDate(examId, requestedAccessLevel, experationDate)); }
        public virtual Guid RequestAccessManualRelease(Guid examId, int requestedAccessLevel) { return _Call(() => DataSource.RequestAccessManualRelease(examId, requestedAccessLevel)); }
        public virtual void ReleaseAccess(Guid accessCode) { _Call(() => DataSource.ReleaseAccess(accessCode)); }
        /// <summary>
        /// A failed check that was reported also gives false, so it reads the same as not
        /// connected.
        /// </summary>
        public virtual bool Connected() { return _Call(() => DataSource.Connected()); }
        /// <summary>
        /// A reported failure returns null, which a caller such as LoginViewModel._Login would
        /// store as LoggedInUser.
        /// </summary>
        public virtual User GetLoggedInUser() { return _Call(() => DataSource.GetLoggedInUser()); }
        public virtual byte[] GetLoggedInUser2() { return _Call(() => DataSource.GetLoggedInUser2()); }
        public virtual Guid[] MoveExamToAnotherPatient(Guid examId, Guid newPatientId, Guid desiredVisitId) { return _Call(() => DataSource.MoveExamToAnotherPatient(examId, newPatientId, desiredVisitId)); }
        public virtual Guid[] MoveExamToAnotherPatient2(Guid examId, Patient patient, Visit desiredVist) { return _Call(() => DataSource.MoveExamToAnotherPatient2(examId, patient, desiredVist)); }
        public virtual void UpdateVisitPermissions(Guid visitId, VisitPermission[] permissions) { _Call(() => DataSource.UpdateVisitPermissions(visitId, permissions)); }
        /// <summary>
        /// Through _Call, a failed logout is reported, or thrown when there is no ErrorHandler.
        /// LoginViewModel.ExecuteLogout clears its logged-in state in a finally block either way.
        /// </summary>
        public virtual void Logout() { _Call(() => DataSource.Logout()); }
        /// <summary>
        /// Results for one exam. GetReportResultsVisit below returns those for a whole visit.
        /// </summary>
        public virtual ReportResultView[] GetReportResults(Guid examId) { return _Call(() => DataSource.GetReportResults(examId)); }
        public virtual ReportResultView[] GetReportResultsVisit(Guid visitId) { return _Call(() => DataSource.GetReportResultsVisit(visitId)); }
        public virtual byte[] GetReportResults2(Guid examId) { return _Call(() => DataSource.GetReportResults2(examId)); }
        public virtual byte[] GetReportResultsVisit2(Guid visitId) { return _Call(() => DataSource.GetReportResultsVisit2(visitId)); }
        public virtual ReportField[] GetReportFields() { return _Call(() => DataSource.GetReportFields()); }
        public virtual byte[] GetReportFields2() { return _Call(() => DataSource.GetReportFields2()); }
        /// <summary>
        /// The new id is copied from the local reportResultId_ after _Call returns. If the failure
        /// was reported, the id keeps its default value.
        /// </summary>
        public virtual void StartNewReportGeneration(Guid reportTypeId, Guid examId, string reportName, int version, out Guid reportResultId) { Guid reportResultId_ = default(Guid); _Call(() => DataSource.StartNewReportGeneration(reportTypeId, examId, reportName, version, out reportResultId_)); reportResultId = reportResultId_; }
        /// <summary>
        /// Returns the field contracts DataSource sends back for the report.
        /// AddValueToReportFields2 adds an lcid argument.
        /// </summary>
        public virtual InlineFieldContract[] AddValueToReportFields(Guid reportResultId, InlineFieldContract[] fields, bool newReport) { return _Call(() => DataSource.AddValueToReportFields(reportResultId, fields, newReport)); }
        public virtual ReportResult GetReportInfo(Guid ReportResultId) { return _Call(() => DataSource.GetReportInfo(ReportResultId)); }
        public virtual byte[] GetReportInfo2(Guid reportResultId) { return _Call(() => DataSource.GetReportInfo2(reportResultId)); }
        public virtual ReportResult GetReportResult(Guid ReportResultId) { return _Call(() => DataSource.GetReportResult(ReportResultId)); }
        public virtual byte[] GetReportResult2(Guid reportResultId) { return _Call(() => DataSource.GetReportResult2(reportResultId)); }
        /// <summary>
        /// Progress as a double; a reported failure gives 0.
        /// </summary>
        public virtual double GetReportProgress(Guid ReportResultId) { return _Call(() => DataSource.GetReportProgress(ReportResultId)); }
        public virtual bool DeleteReportResult(Guid reportResultId) { return _Call(() => DataSource.DeleteReportResult(reportResultId)); }
        /// <summary>
        /// Unpaged search. The paged forms below take resultCount and pageNumber and return
        /// totalPages and totalItems through locals.
        /// </summary>
        public virtual ExamPatientView[] FindExams(ExamFilter filter) { return _Call(() => DataSource.FindExams(filter)); }
        public virtual byte[] FindExamsPagedAndOrdered2(byte[] filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems) { int totalPages_ = default(int); int totalItems_ = default(int); var result = _Call(() => DataSource.FindExamsPagedAndOrdered2(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages_, out totalItems_)); totalPages = totalPages_; totalItems = totalItems_; return result; }
        public virtual ExamPatientView[] FindExamsPagedAndOrdered(ExamFilter filter, int resultCount, int pageNumber, string sortedColumnName, bool sortAscending, out int totalPages, out int totalItems) { int totalPages_ = default(int); int totalItems_ = default(int); var result = _Call(() => DataSource.FindExamsPagedAndOrdered(filter, resultCount, pageNumber, sortedColumnName, sortAscending, out totalPages_, out totalItems_)); totalPages = totalPages_; totalItems = totalItems_; return result; }
        public virtual byte[] FindExams2(byte[] filter) { return _Call(() => DataSource.FindExams2(filter)); }
        public virtual AtlasExamPatientView[] AtlasFindExams(ExamFilter filter) { return _Call(() => DataSource.AtlasFindExams(filter)); }
        /// <summary>
        /// Takes a parameters object instead of an ExamFilter, and the 2 variant returns bytes for
        /// the same parameters.
        /// </summary>
        public virtual FindExamsForBulkOperation_Result[] FindExamsForBulkOperation(FindExamsForBulkOperationParams parameters) { return _Call(() => DataSource.FindExamsForBulkOperation(parameters)); }
        public virtual byte[] FindExamsForBulkOperation2(FindExamsForBulkOperationParams parameters) { return _Call(() => DataSource.FindExamsForBulkOperation2(parameters)); }
        /// <summary>
        /// Parameters are addressed by Guid, and their values are strings in both directions.
        /// </summary>
        public virtual string GetParameterValue(Guid parameterId) { return _Call(() => DataSource.GetParameterValue(parameterId)); }
        public virtual void SetParameterValue(Guid parameterId, string value) { _Call(() => DataSource.SetParameterValue(parameterId, value)); }
        public virtual Patient GetPatient(Guid patientId) { return _Call(() => DataSource.GetPatient(patientId)); }
        public virtual byte[] GetPatient2(Guid patientId) { return _Call(() => DataSource.GetPatient2(patientId)); }
        public virtual AuditTrailType[] GetAuditTrailTypes() { return _Call(() => DataSource.GetAuditTrailTypes()); }
        public virtual byte[] GetAuditTrailTypes2() { return _Call(() => DataSource.GetAuditTrailTypes2()); }
        public virtual AuditAction[] GetAuditActions() { return _Call(() => DataSource.GetAuditActions()); }
        public virtual byte[] GetAuditActions2() { return _Call(() => DataSource.GetAuditActions2()); }
        /// <summary>
        /// The typed filter variant. FindAuditTrails2 and FindAuditTrailsEx take the filter as
        /// bytes.
        /// </summary>
        public virtual AuditActionView[] FindAuditTrails(AuditTrailFilter filter) { return _Call(() => DataSource.FindAuditTrails(filter)); }
        public virtual byte[] FindAuditTrails2(byte[] filter) { return _Call(() => DataSource.FindAuditTrails2(filter)); }
        public virtual byte[] FindAuditTrailsEx(byte[] filter) { return _Call(() => DataSource.FindAuditTrailsEx(filter)); }
        public virtual string GetWorkArea(Guid examId) { return _Call(() => DataSource.GetWorkArea(examId)); }
        /// <summary>
        /// Returns object, so the caller decides what the result is; null after a reported failure.
        /// </summary>
        public virtual object SetLocalExamPath(Guid examId, string examName) { return _Call(() => DataSource.SetLocalExamPath(examId, examName)); }
        public virtual void SetWorkAreaExamPath(Guid examId, string examName) { _Call(() => DataSource.SetWorkAreaExamPath(examId, examName)); }
        public virtual void UpdateVisit(Visit visit) { _Call(() => DataSource.UpdateVisit(visit)); }
        public virtual WorkflowState[] GetPopulatedWorkflowStates() { return _Call(() => DataSource.GetPopulatedWorkflowStates()); }
        public virtual byte[] GetPopulatedWorkflowStates2() { return _Call(() => DataSource.GetPopulatedWorkflowStates2()); }
        /// <summary>
        /// workflowOrder is forwarded as an int position with the exam type and state ids.
        /// </summary>
        public virtual void AddWorkflowStateToExamType(Guid examTypeId, Guid workflowStateId, int workflowOrder) { _Call(() => DataSource.AddWorkflowStateToExamType(examTypeId, workflowStateId, workflowOrder)); }
        public virtual void MoveWorkflowState(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement) { _Call(() => DataSource.MoveWorkflowState(examTypeId, workflowStateId, movement)); }
        public virtual bool MoveWorkflowState2(Guid examTypeId, Guid workflowStateId, WorkflowStateMovement movement) { return _Call(() => DataSource.MoveWorkflowState2(examTypeId, workflowStateId, movement)); }
        public virtual bool RemoveWorkflowStateFromExamType(Guid examTypeId, Guid workflowStateId) { return _Call(() => DataSource.RemoveWorkflowStateFromExamType(examTypeId, workflowStateId)); }
        public virtual void UpdateWorkflowStateProperties(Guid examTypeId, Guid workflowStateId, Guid reportTypeId, Guid applicationId) { _Call(() => DataSource.UpdateWorkflowStateProperties(examTypeId, workflowStateId, reportTypeId, applicationId)); }
        /// <summary>
        /// Moves the exam one workflow step forward. MoveToPreviousWorkflowState moves it back, and
        /// SetWorkflowState sets a given state.
        /// </summary>
        public virtual void MoveToNextWorkflowState(Guid examId) { _Call(() => DataSource.MoveToNextWorkflowState(examId)); }
        public virtual void MoveToPreviousWorkflowState(Guid examId) { _Call(() => DataSource.MoveToPreviousWorkflowState(examId)); }
        public virtual void PrepareInstantRecord(Guid examId) { _Call(() => DataSource.PrepareInstantRecord(examId)); }
        public virtual void SetWorkflowState(Guid examId, Guid state) { _Call(() => DataSource.SetWorkflowState(examId, state)); }
        public virtual void InstantArchive(Guid examId) { _Call(() => DataSource.InstantArchive(examId)); }
        /// <summary>
        /// Archives all given exams in one call; the array is not split here.
        /// </summary>
        public virtual void BulkArchive(Guid[] examIds) { _Call(() => DataSource.BulkArchive(examIds)); }
        /// <summary>
        /// Uploads the document bytes with their extension for a report result. The result is false
        /// after a reported failure.
        /// </summary>
        public virtual bool UploadDocument(Guid reportResultId, byte[] document, string extension) { return _Call(() => DataSource.UploadDocument(reportResultId, document, extension)); }
        public virtual bool UploadDocument2(Guid reportResultId, byte[] document, string extension) { return _Call(() => DataSource.UploadDocument2(reportResultId, document, extension)); }
        public virtual void UploadReportType(Guid reportTypeId, byte[] template) { _Call(() => DataSource.UploadReportType(reportTypeId, template)); }
        public virtual byte[] DownloadDocument(Guid documentId) { return _Call(() => DataSource.DownloadDocument(documentId)); }
        public virtual byte[] DownloadDocument2(Guid documentId) { return _Call(() => DataSource.DownloadDocument2(documentId)); }
        public virtual TaskView GetTask(Guid taskId) { return _Call(() => DataSource.GetTask(taskId)); }
        public virtual bool IsTaskUpdatePending() { return _Call(() => DataSource.IsTaskUpdatePending()); }
        /// <summary>
        /// With onlyPendingUpdate set, only the tasks with pending updates are requested.
        /// </summary>
        public virtual TaskProgressView[] GetVisibleTasksForCurrentUser(bool onlyPendingUpdate) { return _Call(() => DataSource.GetVisibleTasksForCurrentUser(onlyPendingUpdate)); }
        public virtual byte[] GetVisibleTasksForCurrentUser2(bool onlyPendingUpdate) { return _Call(() => DataSource.GetVisibleTasksForCurrentUser2(onlyPendingUpdate)); }
        public virtual void HideTaskForUser(Guid taskId, Guid userId) { _Call(() => DataSource.HideTaskForUser(taskId, userId)); }
        public virtual void HideAllCompletedTasksForUser(Guid userId) { _Call(() => DataSource.HideAllCompletedTasksForUser(userId)); }
        /// <summary>
        /// Takes no user id, unlike HideAllCompletedTasksForUser above.
        /// </summary>
        public virtual void HideAllCompletedTasksForUser2() { _Call(() => DataSource.HideAllCompletedTasksForUser2()); }
        public virtual void MergeExams(string examName, Guid[] examIds) { _Call(() => DataSource.MergeExams(examName, examIds)); }
        public virtual Guid StartNewExamTask(Guid ExamId, Guid TaskTypeId) { return _Call(() => DataSource.StartNewExamTask(ExamId, TaskTypeId)); }
        /// <summary>
        /// The same as StartNewExamTask, plus a parameters string forwarded as is.
        /// </summary>
        public virtual Guid StartNewExamTask2(Guid ExamId, Guid TaskTypeId, string parameters) { return _Call(() => DataSource.StartNewExamTask2(ExamId, TaskTypeId, parameters)); }
        public virtual void CancelTask(Guid taskId) { _Call(() => DataSource.CancelTask(taskId)); }
        /// <summary>
        /// A failed ping that was reported gives false, the same as a negative answer.
        /// </summary>
        public virtual bool Ping() { return _Call(() => DataSource.Ping()); }
        /// <summary>
        /// Four ports come back through four locals and are copied out only after _Call returns.
        /// All four stay 0 after a reported failure unless the call wrote them first.
        /// </summary>
        public virtual void GetSignumPorts(out int intranetReaderPort, out int internetReaderPort, out int intranetRecorderPort, out int internetRecorderPort) { int intranetReaderPort_ = default(int); int internetReaderPort_ = default(int); int intranetRecorderPort_ = default(int); int internetRecorderPort_ = default(int); _Call(() => DataSource.GetSignumPorts(out intranetReaderPort_, out internetReaderPort_, out intranetRecorderPort_, out internetRecorderPort_)); intranetReaderPort = intranetReaderPort_; internetReaderPort = internetReaderPort_; intranetRecorderPort = intranetRecorderPort_; internetRecorderPort = internetRecorderPort_; }
        public virtual ExamsToScheduleView[] GetScheduleExams(DateTime from, DateTime to, int start, int count) { return _Call(() => DataSource.GetScheduleExams(from, to, start, count)); }
        /// <summary>
        /// Like GetScheduleExams, but the server returns the starting index through start, via the
        /// local start_.
        /// </summary>
        public virtual ExamsToScheduleView[] GetScheduleExamsFromExamId(Guid examId, DateTime from, DateTime to, int count, out int start) { int start_ = default(int); var result = _Call(() => DataSource.GetScheduleExamsFromExamId(examId, from, to, count, out start_)); start = start_; return result; }
        public virtual int GetUnScheduledExamsNumberOfPages(int examsPerPage) { return _Call(() => DataSource.GetUnScheduledExamsNumberOfPages(examsPerPage)); }
        public virtual void ScheduleExam(Guid examId, Guid bedId, DateTime scheduledDate) { _Call(() => DataSource.ScheduleExam(examId, bedId, scheduledDate)); }
        /// <summary>
        /// The published report's id comes back through a local and is copied out after _Call
        /// returns.
        /// </summary>
        public virtual void PublishReport(Guid reportResultId, byte[] flowDocument, Guid publishedById, out Guid publishedReportResultId) { Guid publishedReportResultId_ = default(Guid); _Call(() => DataSource.PublishReport(reportResultId, flowDocument, publishedById, out publishedReportResultId_)); publishedReportResultId = publishedReportResultId_; }
        public virtual Guid PublishWordReport(Guid reportResultIdToPublish) { return _Call(() => DataSource.PublishWordReport(reportResultIdToPublish)); }
        public virtual Modality[] GetModalities() { return _Call(() => DataSource.GetModalities()); }
        public virtual byte[] GetModalities2() { return _Call(() => DataSource.GetModalities2()); }
        public virtual FileFormat[] GetFileFormats() { return _Call(() => DataSource.GetFileFormats()); }
        public virtual byte[] GetFileFormats2() { return _Call(() => DataSource.GetFileFormats2()); }
        /// <summary>
        /// Each prune variant returns a Guid, and deleteOriginal is forwarded unchanged. The
        /// variants differ only in the prune info they pass.
        /// </summary>
        public virtual Guid PruneExam(Guid examId, bool deleteOriginal) { return _Call(() => DataSource.PruneExam(examId, deleteOriginal)); }
        public virtual Guid PruneExamByEventTypes(Guid examId, PruneInfo[] pruneInfo, bool deleteOriginal) { return _Call(() => DataSource.PruneExamByEventTypes(examId, pruneInfo, deleteOriginal)); }
        public virtual Guid PruneExamByPruneInfos(Guid examId, PruneInfo2[] pruneInfos, bool deleteOriginal) { return _Call(() => DataSource.PruneExamByPruneInfos(examId, pruneInfos, deleteOriginal)); }
        public virtual Guid PruneExamByPruneInfos2(Guid examId, PruneInfo3[] pruneInfos, bool deleteOriginal) { return _Call(() => DataSource.PruneExamByPruneInfos2(examId, pruneInfos, deleteOriginal)); }
        public virtual Guid SaveExamAs(Guid examId, SaveAsInfo saveAsInfo) { return _Call(() => DataSource.SaveExamAs(examId, saveAsInfo)); }
        public virtual void SendExamAccessEmail(string emailAddress, AccessLevel accessLevel, System.Guid examId, DateTime timeStamp, DateTime expiryDate, string message) { _Call(() => DataSource.SendExamAccessEmail(emailAddress, accessLevel, examId, timeStamp, expiryDate, message)); }
        /// <summary>
        /// Sizes are ulong and forwarded unchanged; the result is false after a reported failure.
        /// </summary>
        public virtual bool CanImportFile(ulong dataFileSize, ulong extraFilesTotalSize, bool includeConversion) { return _Call(() => DataSource.CanImportFile(dataFileSize, extraFilesTotalSize, includeConversion)); }
        public virtual Guid InitiateExamDataImport(ExamDataImportInfo importInfo) { return _Call(() => DataSource.InitiateExamDataImport(importInfo)); }
        /// <summary>
        /// A byte result, so a reported failure gives 0.
        /// </summary>
        public virtual byte GetReportResultType(System.Guid reportResultId) { return _Call(() => DataSource.GetReportResultType(reportResultId)); }
        public virtual void RetryTask(Guid taskId) { _Call(() => DataSource.RetryTask(taskId)); }
        public virtual void ResetWorkflowStates(WorkflowState[] serverWorkflowStates) { _Call(() => DataSource.ResetWorkflowStates(serverWorkflowStates)); }
        public virtual ExamAccessesView[] GetExamAccesses() { return _Call(() => DataSource.GetExamAccesses()); }
        public virtual void RetrieveArchivedExam(Guid ExamId) { _Call(() => DataSource.RetrieveArchivedExam(ExamId)); }
        public virtual void DeleteRetrievedExamData(Guid ExamId) { _Call(() => DataSource.DeleteRetrievedExamData(ExamId)); }
        public virtual bool CanRetrieveArchivedExam(Guid examId) { return _Call(() => DataSource.CanRetrieveArchivedExam(examId)); }
        public virtual User[] GetAccessingUsers(Guid examId) { return _Call(() => DataSource.GetAccessingUsers(examId)); }
        public virtual byte[] GetAccessingUsers2(Guid examId) { return _Call(() => DataSource.GetAccessingUsers2(examId)); }
        /// <summary>
        /// Sizes are long; both give 0 after a reported failure.
        /// </summary>
        public virtual long GetExamSize(Guid examId) { return _Call(() => DataSource.GetExamSize(examId)); }
        public virtual long GetExportExamSize(Guid examId, bool includeVideo) { return _Call(() => DataSource.GetExportExamSize(examId, includeVideo)); }
        /// <summary>
        /// The task id and access code come back through locals. The string result and both outputs
        /// are defaults when the failure was reported.
        /// </summary>
        public virtual string ExportExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode) { Guid taskId_ = default(Guid); Guid accessCode_ = default(Guid); var result = _Call(() => DataSource.ExportExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId_, out accessCode_)); taskId = taskId_; accessCode = accessCode_; return result; }
        /// <summary>
        /// Adds a destination path before the password; otherwise forwarded like ExportExam.
        /// </summary>
        public virtual string ExportExam2(Guid examId, string destpath, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode) { Guid taskId_ = default(Guid); Guid accessCode_ = default(Guid); var result = _Call(() => DataSource.ExportExam2(examId, destpath, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId_, out accessCode_)); taskId = taskId_; accessCode = accessCode_; return result; }
        public virtual string ExportSelfContainedExam(Guid examId, string password, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode) { Guid taskId_ = default(Guid); Guid accessCode_ = default(Guid); var result = _Call(() => DataSource.ExportSelfContainedExam(examId, password, includeVideo, includeAttachments, anonimize, fileformatId, out taskId_, out accessCode_)); taskId = taskId_; accessCode = accessCode_; return result; }
        /// <summary>
        /// The same as ExportExam without a password argument.
        /// </summary>
        public virtual string ExportExamUnprotected(Guid examId, bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, out Guid taskId, out Guid accessCode) { Guid taskId_ = default(Guid); Guid accessCode_ = default(Guid); var result = _Call(() => DataSource.ExportExamUnprotected(examId, includeVideo, includeAttachments, anonimize, fileformatId, out taskId_, out accessCode_)); taskId = taskId_; accessCode = accessCode_; return result; }
        public virtual ExamPatientView GetExamPatientView(Guid examId) { return _Call(() => DataSource.GetExamPatientView(examId)); }
        public virtual byte[] GetExamPatientView2(Guid examId) { return _Call(() => DataSource.GetExamPatientView2(examId)); }
        /// <summary>
        /// Like AddValueToReportFields, plus an lcid passed through unchanged.
        /// </summary>
        public virtual InlineFieldContract[] AddValueToReportFields2(Guid reportResultId, InlineFieldContract[] fields, bool newReport, int lcid) { return _Call(() => DataSource.AddValueToReportFields2(reportResultId, fields, newReport, lcid)); }
        /// <summary>
        /// The three version numbers are forwarded as ints. The result bytes are null after a
        /// reported failure.
        /// </summary>
        public virtual byte[] GetConfigCacheBackup(int majorClientDbVersion, int minorClientDbVersion, int hotfixDbVersion) { return _Call(() => DataSource.GetConfigCacheBackup(majorClientDbVersion, minorClientDbVersion, hotfixDbVersion)); }
        /// <summary>
        /// Takes the last sync point as ticks in a long. GetSynchronizedData2 also limits the
        /// request to the given exam ids.
        /// </summary>
        public virtual SynchronizedData GetSynchronizedData(long lastServerSyncTicks) { return _Call(() => DataSource.GetSynchronizedData(lastServerSyncTicks)); }
        public virtual void SetSynchronizedData(SynchronizedData syncronizedData) { _Call(() => DataSource.SetSynchronizedData(syncronizedData)); }
        public virtual Guid[] GetExamIdsForSync() { return _Call(() => DataSource.GetExamIdsForSync()); }
        public virtual SynchronizedData GetSynchronizedData2(long lastServerSyncTicks, Guid[] examIds) { return _Call(() => DataSource.GetSynchronizedData2(lastServerSyncTicks, examIds)); }
        /// <summary>
        /// Returns the server's lock answer, or false after a reported failure. UnlockExam is void.
        /// </summary>
        public virtual bool LockExam(Guid examId) { return _Call(() => DataSource.LockExam(examId)); }
        public virtual void UnlockExam(Guid examId) { _Call(() => DataSource.UnlockExam(examId)); }
        /// <summary>
        /// The nullable video flag is forwarded as given, null included.
        /// </summary>
        public virtual void RegisterExam(Guid examId, string path, DateTime recordedDateTime, bool noFENVEZAData, bool? video) { _Call(() => DataSource.RegisterExam(examId, path, recordedDateTime, noFENVEZAData, video)); }
        public virtual void RegisterExam2(Exam examToRegister) { _Call(() => DataSource.RegisterExam2(examToRegister)); }
        public virtual bool IsLocalOnly() { return _Call(() => DataSource.IsLocalOnly()); }
        public virtual bool IsLocal(Guid examId) { return _Call(() => DataSource.IsLocal(examId)); }
        public virtual ServerInfo GetServerInfo() { return _Call(() => DataSource.GetServerInfo()); }
        public virtual string GetSerialNumber() { return _Call(() => DataSource.GetSerialNumber()); }
        public virtual bool SetOrValidateMainServerId(Guid mainServerId) { return _Call(() => DataSource.SetOrValidateMainServerId(mainServerId)); }
        public virtual void PrepareSyncExamDataToRemoteServer(Guid examId) { _Call(() => DataSource.PrepareSyncExamDataToRemoteServer(examId)); }
        public virtual PatientDataContainer[] GetPatientData(Guid[] dataTypes) { return _Call(() => DataSource.GetPatientData(dataTypes)); }
        /// <summary>
        /// Asks for one data type together with a hash the caller already holds, and forwards both
        /// unchanged.
        /// </summary>
        public virtual PatientDataContainer GetCachedPatientData(Guid dataType, string cachedHash) { return _Call(() => DataSource.GetCachedPatientData(dataType, cachedHash)); }
        /// <summary>
        /// Each filter is nullable and forwarded as given; the result is 0 after a reported
        /// failure.
        /// </summary>
        public virtual int GetTasksCount(Guid? taskTypeId, Guid? examId, int? taskStatus) { return _Call(() => DataSource.GetTasksCount(taskTypeId, examId, taskStatus)); }
        public virtual string GetExamRecordingPath(Guid examId) { return _Call(() => DataSource.GetExamRecordingPath(examId)); }
        public virtual void CheckUpdateRecordingExams() { _Call(() => DataSource.CheckUpdateRecordingExams()); }
        public virtual void UpdateExamTypeHelpPage(Guid examTypeId, ExamTypeHelpPage page) { _Call(() => DataSource.UpdateExamTypeHelpPage(examTypeId, page)); }
        public virtual ExamFolderProperties GetExamFolderInfo(Guid examId) { return _Call(() => DataSource.GetExamFolderInfo(examId)); }
        public virtual ExamAccess[] GetExamAccesInfo(Guid examId) { return _Call(() => DataSource.GetExamAccesInfo(examId)); }
        public virtual ExamAccess[] GetExamAccessInfo2(Guid examId) { return _Call(() => DataSource.GetExamAccessInfo2(examId)); }
        /// <summary>
        /// Omitting userId when calling through this class gives null, because a default argument
        /// comes from the type the call is made through.
        /// </summary>
        public virtual void ReleaseExamAccess(Guid examId, Guid? userId = null) { _Call(() => DataSource.ReleaseExamAccess(examId, userId)); }
        public virtual byte[] GetRunningAndRecentTasks() { return _Call(() => DataSource.GetRunningAndRecentTasks()); }
        public virtual bool IsPasswordExpired() { return _Call(() => DataSource.IsPasswordExpired()); }
        public virtual Guid[] GetChangedPatientsIds(DateTime changedAfter) { return _Call(() => DataSource.GetChangedPatientsIds(changedAfter)); }
        public virtual User GetUserByUserId(Guid userId) { return _Call(() => DataSource.GetUserByUserId(userId)); }
        public virtual User GetUserByUsername(string username) { return _Call(() => DataSource.GetUserByUsername(username)); }
        /// <summary>
        /// The user object, action id, exam id and description are forwarded unchanged.
        /// </summary>
        public virtual void AddAuditTrail(User user, Guid auditAction, System.Guid examId, string description) { _Call(() => DataSource.AddAuditTrail(user, auditAction, examId, description)); }
        public virtual bool IsServerIdKnown(System.Guid serverId) { return _Call(() => DataSource.IsServerIdKnown(serverId)); }
        public virtual Guid[] GetUserGroupIds(System.Guid userId) { return _Call(() => DataSource.GetUserGroupIds(userId)); }
        public virtual void AddAuditTrailAccessPatient(User user, System.Guid patientId, string description) { _Call(() => DataSource.AddAuditTrailAccessPatient(user, patientId, description)); }
        /// <summary>
        /// HL7 setup and message operations. They are forwarded like the rest, with arrays null
        /// after a reported failure.
        /// </summary>
        public virtual Data.HL7.ConnectionStatus GetHL7ConnectionStatus() { return _Call(() => DataSource.GetHL7ConnectionStatus()); }
        public virtual Data.HL7.HL7Server[] GetHL7Servers() { return _Call(() => DataSource.GetHL7Servers()); }
        public virtual void UpdateHL7Server(Data.HL7.HL7Server server) { _Call(() => DataSource.UpdateHL7Server(server)); }
        public virtual void DeleteHL7Server(Data.HL7.HL7Server server) { _Call(() => DataSource.DeleteHL7Server(server)); }
        public virtual Data.HL7.ComponentType[] GetComponentTypes() { return _Call(() => DataSource.GetComponentTypes()); }
        public virtual Data.HL7.ActiveComponent[] GetActiveComponents() { return _Call(() => DataSource.GetActiveComponents()); }
        public virtual void AddActiveComponent(Data.HL7.ActiveComponent activeComponent) { _Call(() => DataSource.AddActiveComponent(activeComponent)); }
        public virtual Data.HL7.ActiveToSimpleView[] GetActiveToSimpleViews() { return _Call(() => DataSource.GetActiveToSimpleViews()); }
        public virtual Data.HL7.MessageType[] GetMessageTypes() { return _Call(() => DataSource.GetMessageTypes()); }
        public virtual Data.HL7.Composite[] GetComposites() { return _Call(() => DataSource.GetComposites()); }
        public virtual Data.HL7.CompositeToComposite[] GetCompositeToComposites() { return _Call(() => DataSource.GetCompositeToComposites()); }
        public virtual Data.HL7.MessageToSegment[] GetMessageToSegments() { return _Call(() => DataSource.GetMessageToSegments()); }
        public virtual Data.HL7.SegmentType[] GetSegmentTypes() { return _Call(() => DataSource.GetSegmentTypes()); }
        public virtual Data.HL7.SimpleField[] GetSimpleFields() { return _Call(() => DataSource.GetSimpleFields()); }
        /// <summary>
        /// Messages are addressed by type id and index, and incoming selects the direction; a
        /// string is returned.
        /// </summary>
        public virtual string GetMessage(int messageTypeId, int messageIndex, bool incoming) { return _Call(() => DataSource.GetMessage(messageTypeId, messageIndex, incoming)); }
        public virtual Data.HL7.MessageLog ParseMessage(string message, bool incoming) { return _Call(() => DataSource.ParseMessage(message, incoming)); }
        public virtual void UpdateSetupComponent(Data.HL7.SetupComponent setupComponent, int messageTypeId, Guid activeComponentId) { _Call(() => DataSource.UpdateSetupComponent(setupComponent, messageTypeId, activeComponentId)); }
        public virtual Data.HL7.LogToSimpleView[] MatchedReportFields(Data.HL7.MessageLog messageLog) { return _Call(() => DataSource.MatchedReportFields(messageLog)); }
        public virtual Data.HL7.SubComponentLog[] UnSupportedValues(Data.HL7.MessageLog messageLog) { return _Call(() => DataSource.UnSupportedValues(messageLog)); }
        /// <summary>
        /// infoType selects which information is returned, as bytes.
        /// </summary>
        public virtual byte[] GetFileInfo(Guid examId, Guid infoType) { return _Call(() => DataSource.GetFileInfo(examId, infoType)); }
        public virtual bool CanDeleteExamVideo(Guid examId, bool isReviewApp) { return _Call(() => DataSource.CanDeleteExamVideo(examId, isReviewApp)); }
        public virtual void SetNicOneRecordingPreventingLogout(bool preventingLogout) { _Call(() => DataSource.SetNicOneRecordingPreventingLogout(preventingLogout)); }
        public virtual bool IsNicOneRecordingPreventingLogout() { return _Call(() => DataSource.IsNicOneRecordingPreventingLogout()); }
        public virtual bool IsAnyExamVerifiedForAcquire(Guid acquireServerId) { return _Call(() => DataSource.IsAnyExamVerifiedForAcquire(acquireServerId)); }
        public virtual MonitoringExamsInfo GetMonitoringExams() { return _Call(() => DataSource.GetMonitoringExams()); }
        public virtual void AddToMonitoringLog(MonitoringLog monitoringLog) { _Call(() => DataSource.AddToMonitoringLog(monitoringLog)); }
        public virtual MonitoringLogResult[] GetMonitoringLogs(Guid exam) { return _Call(() => DataSource.GetMonitoringLogs(exam)); }
        /// <summary>
        /// The credentials and group name are forwarded as plain arguments to DataSource.
        /// </summary>
        public virtual bool IsGroupNameExistInDomain(string domainName, string userName, string password, string groupName) { return _Call(() => DataSource.IsGroupNameExistInDomain(domainName, userName, password, groupName)); }
        public virtual Site[] GetSites() { return _Call(() => DataSource.GetSites()); }
        public virtual void UpdateSite(Site site) { _Call(() => DataSource.UpdateSite(site)); }
        /// <summary>
        /// Returns one result per item synchronised for the site, or null after a reported failure.
        /// </summary>
        public virtual ralvaTra.Patient.Data.LdapSyncItemResult[] SynchronizeLdapUsers(Guid siteId, string userName, string password) { return _Call(() => DataSource.SynchronizeLdapUsers(siteId, userName, password)); }
        public virtual void StartLoretaAnalysis(Guid examId) { _Call(() => DataSource.StartLoretaAnalysis(examId)); }
        /// <summary>
        /// After a reported failure, this returns default(DateTime) rather than the server's time.
        /// </summary>
        public virtual DateTime GetServerDateTime() { return _Call(() => DataSource.GetServerDateTime()); }
        public virtual MonitoringType[] GetMonitoringTypes() { return _Call(() => DataSource.GetMonitoringTypes()); }
        public virtual PerspectiveSyncInfo[] GetChangedPerspectives(Guid bedId) { return _Call(() => DataSource.GetChangedPerspectives(bedId)); }
        public virtual ExamAcquireFlags GetExamAcquireFlags(Guid examId) { return _Call(() => DataSource.GetExamAcquireFlags(examId)); }
        public virtual void SetExamAcquireFlags(Guid examId, ExamAcquireFlags flags) { _Call(() => DataSource.SetExamAcquireFlags(examId, flags)); }
        /// <summary>
        /// A reported failure gives false. Where LoginViewModel.Login reads this, false makes it
        /// load the evaluation string.
        /// </summary>
        public virtual bool IsActivated() { return _Call(() => DataSource.IsActivated()); }
        /// <summary>
        /// Gives TimeSpan.Zero after a reported failure.
        /// </summary>
        public virtual TimeSpan GetEvaluationTimeLeft() { return _Call(() => DataSource.GetEvaluationTimeLeft()); }
        public virtual bool IsAllowed(string feature) { return _Call(() => DataSource.IsAllowed(feature)); }
        /// <summary>
        /// Like IsAllowed, but for a given server id.
        /// </summary>
        public virtual bool IsAllowed2(string feature, Guid serverId) { return _Call(() => DataSource.IsAllowed2(feature, serverId)); }
        public virtual LicenseUsageView[] GetLicenseUsage(DateTime dateFrom) { return _Call(() => DataSource.GetLicenseUsage(dateFrom)); }
        public virtual LicenseUsageView2[] GetLicenseUsage2(DateTime dateFrom, DateTime dateTo) { return _Call(() => DataSource.GetLicenseUsage2(dateFrom, dateTo)); }
        public virtual LicenseUsageView[] GetArchiveUsage(DateTime dateFrom) { return _Call(() => DataSource.GetArchiveUsage(dateFrom)); }
        public virtual LicenseUsageView2[] GetArchiveUsage2(DateTime dateFrom, DateTime dateTo) { return _Call(() => DataSource.GetArchiveUsage2(dateFrom, dateTo)); }
        /// <summary>
        /// The site id may be null, and getArchive is forwarded unchanged.
        /// </summary>
        public virtual byte[] FindLicenseUsage(Guid? siteId, DateTime dateFrom, DateTime dateTo, bool getArchive) { return _Call(() => DataSource.FindLicenseUsage(siteId, dateFrom, dateTo, getArchive)); }
        /// <summary>
        /// These capacity and usage counts are ints and give 0 after a reported failure.
        /// </summary>
        public virtual int GetCurrentLicenseCapacity() { return _Call(() => DataSource.GetCurrentLicenseCapacity()); }
        public virtual int GetNextMonthLicenseCapacity() { return _Call(() => DataSource.GetNextMonthLicenseCapacity()); }
        public virtual int GetCurrentTotalLicenseUsage() { return _Call(() => DataSource.GetCurrentTotalLicenseUsage()); }
        public virtual TariffItem[] GetTariff() { return _Call(() => DataSource.GetTariff()); }
        public virtual SystemVariant GetSystemVariant() { return _Call(() => DataSource.GetSystemVariant()); }
        /// <summary>
        /// False after a reported failure. GetOperationCost below gives 0 in the same case.
        /// </summary>
        public virtual bool HasEnoughUnits(Guid operationId, TimeSpan duration, int channels) { return _Call(() => DataSource.HasEnoughUnits(operationId, duration, channels)); }
        public virtual int GetOperationCost(Guid operationId, TimeSpan duration, int channelCount) { return _Call(() => DataSource.GetOperationCost(operationId, duration, channelCount)); }
        public virtual LicensedFeature[] GetAvailableFeatures() { return _Call(() => DataSource.GetAvailableFeatures()); }
        public virtual UnitsPackage[] GetAvailableUnitsPackages() { return _Call(() => DataSource.GetAvailableUnitsPackages()); }
        /// <summary>
        /// The new feature list is sent whole in one call.
        /// </summary>
        public virtual void UpdateLicensedFeatures(string[] newFeatures) { _Call(() => DataSource.UpdateLicensedFeatures(newFeatures)); }
        public virtual void UpdateMonthlyUnitsPlan(string newPlan, int quantity) { _Call(() => DataSource.UpdateMonthlyUnitsPlan(newPlan, quantity)); }
        public virtual ProductOrder[] GetMyOrders() { return _Call(() => DataSource.GetMyOrders()); }
        public virtual ProductForOrder[] GetProductsForOrder(int orderNo) { return _Call(() => DataSource.GetProductsForOrder(orderNo)); }
        /// <summary>
        /// Machine learning calculators, problems, models and samples, forwarded through _Call like
        /// the rest.
        /// </summary>
        public virtual ralvaTra.Signum.MachineLearning.Data.FeatureCalculator[] GetMachineLearningFeatureCalculators() { return _Call(() => DataSource.GetMachineLearningFeatureCalculators()); }
        /// <summary>
        /// The assembly bytes and their hash string are forwarded with the calculator, and nothing
        /// is checked here.
        /// </summary>
        public virtual void AddMachineLearningFeatureCalculator(ralvaTra.Signum.MachineLearning.Data.FeatureCalculator calculator, byte[] assemblyDll, string md5hash) { _Call(() => DataSource.AddMachineLearningFeatureCalculator(calculator, assemblyDll, md5hash)); }
        public virtual void UpdateMachineLearningFeatureCalculator(ralvaTra.Signum.MachineLearning.Data.FeatureCalculator calculator) { _Call(() => DataSource.UpdateMachineLearningFeatureCalculator(calculator)); }
        public virtual bool DeleteMachineLearningFeatureCalculator(Guid featureCalculatorId) { return _Call(() => DataSource.DeleteMachineLearningFeatureCalculator(featureCalculatorId)); }
        public virtual ralvaTra.Signum.MachineLearning.Data.Problem[] GetMachineLearningProblems() { return _Call(() => DataSource.GetMachineLearningProblems()); }
        public virtual void AddMachineLearningProblem(ralvaTra.Signum.MachineLearning.Data.Problem problem, ralvaTra.Signum.MachineLearning.Data.Classification[] classes) { _Call(() => DataSource.AddMachineLearningProblem(problem, classes)); }
        public virtual void UpdateMachineLearningProblem(ralvaTra.Signum.MachineLearning.Data.Problem problem, ralvaTra.Signum.MachineLearning.Data.Classification[] classes) { _Call(() => DataSource.UpdateMachineLearningProblem(problem, classes)); }
        public virtual bool DeleteMachineLearningProblem(Guid problemId) { return _Call(() => DataSource.DeleteMachineLearningProblem(problemId)); }
        public virtual ralvaTra.Signum.MachineLearning.Data.Classification[] GetMachineLearningClassifications(Guid problemId) { return _Call(() => DataSource.GetMachineLearningClassifications(problemId)); }
        public virtual ralvaTra.Signum.MachineLearning.Data.Model[] GetMachineLearningModels(bool onlyReady) { return _Call(() => DataSource.GetMachineLearningModels(onlyReady)); }
        public virtual void TrainMachineLearningModel(ralvaTra.Signum.MachineLearning.Data.Model model, byte[] extraData) { _Call(() => DataSource.TrainMachineLearningModel(model, extraData)); }
        /// <summary>
        /// Returns a Guid from the server for the estimation.
        /// </summary>
        public virtual Guid EstimateMachineLearningModel(ralvaTra.Signum.MachineLearning.Data.Model model, byte[] extraData) { return _Call(() => DataSource.EstimateMachineLearningModel(model, extraData)); }
        public virtual void DeleteMachineLearningModel(Guid modelId) { _Call(() => DataSource.DeleteMachineLearningModel(modelId)); }
        public virtual byte[] GetMachineLearningModelExtraData(Guid modelId) { return _Call(() => DataSource.GetMachineLearningModelExtraData(modelId)); }
        public virtual ralvaTra.Signum.MachineLearning.Data.ModelType[] GetMachineLearningModelTypes() { return _Call(() => DataSource.GetMachineLearningModelTypes()); }
        public virtual ralvaTra.Signum.MachineLearning.Data.SourceType[] GetMachineLearningSourceTypes() { return _Call(() => DataSource.GetMachineLearningSourceTypes()); }
        public virtual ralvaTra.Signum.MachineLearning.Data.Estimation GetMachineLearningModelEstimation(Guid modelId) { return _Call(() => DataSource.GetMachineLearningModelEstimation(modelId)); }
        /// <summary>
        /// A model is exported as a string. ImportMachineLearningModel takes such a string back and
        /// returns false after a reported failure.
        /// </summary>
        public virtual string ExportMachineLearningModel(Guid modelId) { return _Call(() => DataSource.ExportMachineLearningModel(modelId)); }
        public virtual bool ImportMachineLearningModel(string modelXml) { return _Call(() => DataSource.ImportMachineLearningModel(modelXml)); }
        public virtual void InsertTrainingSample(ralvaTra.Signum.MachineLearning.Data.TrainingSample sample) { _Call(() => DataSource.InsertTrainingSample(sample)); }
        public virtual void UpdateTrainingSample(ralvaTra.Signum.MachineLearning.Data.TrainingSample sample) { _Call(() => DataSource.UpdateTrainingSample(sample)); }
        /// <summary>
        /// The criteria are given as a TrainingSample and forwarded unchanged; the result is null
        /// after a reported failure.
        /// </summary>
        public virtual ralvaTra.Signum.MachineLearning.Data.TrainingSample[] FindTrainingSamples(ralvaTra.Signum.MachineLearning.Data.TrainingSample criteria) { return _Call(() => DataSource.FindTrainingSamples(criteria)); }
        public virtual void DeleteTrainingSample(Guid trainingSampleId) { _Call(() => DataSource.DeleteTrainingSample(trainingSampleId)); }
        /// <summary>
        /// The last forwarder. Like every one above, it reads DataSource at call time and returns
        /// null after a reported failure.
        /// </summary>
        public virtual ralvaTra.Signum.MachineLearning.Data.ClassificationType[] GetClassificationTypes() { return _Call(() => DataSource.GetClassificationTypes()); }
    }
}
