/*
 * Wraps a patient client source and per-exam reader state managers behind ICentrum, and copies the
 * library's Patient, Exam, User, report, bed and workflow types into the flat data classes the
 * interface returns. CreateInstance logs in once and keeps the client source, the connection and
 * the server version. Every later call on that instance goes through the same client source.
 * GetAnnotations also builds a short-lived reader state manager from the stored connection and
 * version, connects and opens it with an access code, and closes it after reading events and
 * segments. ExportExam wires two event handlers whose callbacks, progress and task status are kept
 * in instance fields.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Toolbox.Utils;

namespace CentrumAPI
{
    /// <summary>
    /// The constructor is private, so instances come only from CreateInstance. Any exception while
    /// logging in or setting up makes CreateInstance return null instead of a Centrum.
    /// </summary>
    public class Centrum : ICentrum
    {
        #region Internal API classes

        /// <summary>
        /// Minimal login view model that always reports itself as logged in and always returns the
        /// connection given to its constructor. Both setters discard what is assigned, so
        /// base-class code cannot replace either value.
        /// </summary>
        class _LoginViewModelAPI : LoginViewModel
        {
            /// <summary>
            /// Kept as ConnectionV1 and handed out through the IConnection-typed
            /// SelectedConnection.
            /// </summary>
            private ConnectionV1 _selectedConnection;
            public _LoginViewModelAPI(ConnectionV1 connection)
            {
                _selectedConnection = connection;
            }


            public override IConnection SelectedConnection { get => _selectedConnection; set { } }
            public override bool IsLoggedIn { get => true; set { } }

        }
        /// <summary>
        /// Private subclass whose only job is to call the base constructor with an empty settings
        /// argument.
        /// </summary>
        class _PatientClientSourceAPI : ralvaTra.Patient.Client.Logics.PatientClientSource
        {
            public _PatientClientSourceAPI() : base("") // No settings for client connection
            {
            }
        }

        /// <summary>
        /// Error handler given to the client source. Reading Error builds a new, empty Exception on
        /// every read, assignments are discarded, and nothing in this class raises ExceptionCaught.
        /// </summary>
        class _ErrorHandlerAPI : Toolbox.Utils.Interfaces.IErrorHandler
        {
            public Exception Error { get => new Exception(); set { } }

            public event EventHandler<Toolbox.Utils.Interfaces.ErrorHandlerEventArgs> ExceptionCaught;
        }

        /// <summary>
        /// Patient state manager proxy that reports the server version captured at login. It
        /// carries a _LoginViewModelAPI for the stored connection, so the reader side sees a
        /// session that is already logged in.
        /// </summary>
        class _PatientStateManagerProxyAPI : PatientStateManagerProxy
        {
            private System.Version _serverVersion;
            public _PatientStateManagerProxyAPI(ConnectionV1 connection, System.Version serverVersion)
            {
                _serverVersion = serverVersion;
                this.LoginViewModel = new _LoginViewModelAPI(connection);
            }

            public override System.Version ServerVersion => _serverVersion;
        }

        /// <summary>
        /// Reader state manager for a single exam read. GetAnnotations creates one per call, then
        /// connects, opens, reads events and segments, and closes it.
        /// </summary>
        class _ReaderStateManagerAPI : ReaderStateManager
        {
            ConnectionV1 _connection;
            /// <summary>
            /// Static, so the event type list loaded by the first reader that populates events is
            /// cached and shared by every later reader in the process, including readers created by
            /// other Centrum instances.
            /// </summary>
            static EventType[] _eventTypes;
            System.Version _serverVersion;
            public _ReaderStateManagerAPI(System.Version serverVersion, ConnectionV1 connection)
            {
                _connection = connection;
                _serverVersion = serverVersion;

                // The proxy carries the connection and the server version into the base class; it
                // is installed in the constructor so it exists before any reader call.
                this._SetPatientStateManagerProxy(new _PatientStateManagerProxyAPI(connection, _serverVersion));
                // Prepare empty events
                this.Events = new EventCollection();
            }

            /// <summary>
            /// Requests only the Segments info type from the inner reader and takes the first
            /// returned item. It decompresses that item's data and deserializes the result as a
            /// data contract. It is called after Open, which runs _SetCompression.
            /// </summary>
            public Segments GetSegments()
            {
                return Toolbox.Utils.Tools.DataContractDeserialize<Segments>(_Decompress(_Reader.GetExamData2(new[] { InfoTypes.Segments })[0].Data));
            }

            /// <summary>
            /// Gives each marker the EventType whose EventTypeId matches its own, using the cached
            /// list. A marker with an unknown id gets the Annotation type instead. For example, ids
            /// A and X, with only A in the list, end up with type A and the Annotation type.
            /// SingleOrDefault throws if an id appears twice in the list, and Single throws unless
            /// exactly one Annotation type exists.
            /// </summary>
            protected override void _PopulateEventTypes(IEnumerable<EventMarker> markers)
            {
                // Reader is cast to IConfigCache, and the list is loaded only while the static
                // field is still null.
                if (_eventTypes == null)
                    _eventTypes = ((IConfigCache)this.Reader).GetConfigInfo(InfoTypes.EventTypeInfo).Cast<EventType>().ToArray();

                foreach (var marker in markers)
                {
                    var type = _eventTypes.SingleOrDefault(e => e.EventTypeId == marker.EventTypeId);

                    if (type == null)
                        type = _eventTypes.Single(x => x.EventTypeId == EventTypes.Annotation);

                    marker.EventType = type;
                }
            }

            /// <summary>
            /// Opens the inner reader with the access code and returns false at once if that fails.
            /// On success it sets compression and then replaces Reader with a new read-service
            /// proxy; _PopulateEventTypes later casts that Reader to IConfigCache.
            /// </summary>
            public override bool Open(Guid accessCode)
            {
                if (!_Reader.Open(accessCode))
                    return false;

                _SetCompression();

                Reader = _CreateReadServiceProxy();
                return true;
            }

            /// <summary>
            /// Blocks until the base class's event refresh task finishes, then copies Events into
            /// an array. Because the constructor starts from an empty collection, a refresh that
            /// adds nothing gives an empty array.
            /// </summary>
            public EventMarker[] GetEvents()
            {
                _RefreshEvents().Wait();
                return this.Events.ToArray();
            }

            /// <summary>
            /// Same captured version as the proxy's, so both report one value.
            /// </summary>
            public override Version ServerVersion => _serverVersion;
        }

        #endregion

        /// <summary>
        /// Logged-in client source behind every public method of this instance.
        /// </summary>
        _PatientClientSourceAPI _clientSource;

        /// <summary>
        /// Static, so it holds the user name passed to the most recent CreateInstance call, shared
        /// by all instances. ScheduleNewExam looks up a user by this name.
        /// </summary>
        static string _username;
        System.Version _serverVersion;
        /// <summary>
        /// Connection built at login and reused for each reader state manager in GetAnnotations.
        /// </summary>
        ConnectionV1 _connection;
        /// <summary>
        /// Replaced on every ExportExam call and invoked when the task manager reports Complete.
        /// </summary>
        private Action _exportCompleteCallback;
        /// <summary>
        /// Receives each progress value forwarded by _myServiceCallback_TaskUpdated.
        /// </summary>
        private Action<double> _taskUpdatedCallback;
        /// <summary>
        /// Created on the first export and reused afterwards. A non-null value tells ExportExam
        /// that the subscription has already been made.
        /// </summary>
        private ServiceCallback _myServiceCallback;

        private Centrum(_PatientClientSourceAPI clientSource)
        {
            _clientSource = clientSource;
        }

        public static ICentrum CreateInstance(string host, string username, string password)
        {
            try
            {
                // Stored in the static field before the login, so it changes even if this login
                // then fails.
                _username = username;
                var clientSource = new _PatientClientSourceAPI();
                var connection = new ConnectionV1 { Host = host, ConnectionScheme = Scheme.net_tcp, Identity = "localhost" };
                clientSource.ErrorHandler = new _ErrorHandlerAPI();
                clientSource.Login(connection, username, password, true);

                // Force login by setting DataSource
                clientSource.DataSource = clientSource.ClientLogics.LoginState.PatientData;

                // Get version number of signum server (only supported from V1.4.1.1 and newer servers)
                var serverVersion = new Version(1, 0, 0, 0);
                try
                {
                    // The Version(string) constructor throws on null or malformed text, and the
                    // empty catch then keeps 1.0.0.0.
                    serverVersion = new Version(clientSource.GetServerVersion());

                }
                catch { }

                // Version and connection are kept so GetAnnotations can build reader state
                // managers later.
                return new Centrum(clientSource) { _serverVersion = serverVersion, _connection = connection };
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Copies every filter field into a library Patient, asks the client source for matches,
        /// and copies each match back into a PatientData field by field.
        /// </summary>
        public PatientData[] FindPatient(PatientData filter)
        {
            var patientFilter = new ralvaTra.Patient.Data.Patient
            {
                PatientId = filter.PatientId,
                Id = filter.Id,
                SocialSecurityNumber = filter.SocialSecurityNumber,
                FirstName = filter.FirstName,
                LastName = filter.LastName,
                MiddleNames = filter.MiddleNames,
                Salutation = filter.Salutation,
                DateOfBirth = filter.DateOfBirth,
                ServerId = filter.ServerId,
                LastUpdated = filter.LastUpdated,
                GenderMale = filter.GenderMale,
                StreetAddress = filter.StreetAddress,
                City = filter.City,
                PostalCode = filter.PostalCode,
                Country = filter.Country,
                Telephone = filter.Telephone,
                GSM = filter.GSM,
                Email = filter.Email,
                Notes = filter.Notes,
                PatientHistory = filter.PatientHistory,
                MothersMaidenName = filter.MothersMaidenName
            };

            var patients = _clientSource.GetPatients(patientFilter);

            var centrumResult = new List<PatientData>();

            // All matches are fetched and copied before the sort and the 25-item cut. For example,
            // 40 matches give the 25 with the lowest Id under the default string comparer.
            foreach (var p in patients)
            {
                centrumResult.Add(new PatientData
                {
                    PatientId = p.PatientId,
                    Id = p.Id,
                    SocialSecurityNumber = p.SocialSecurityNumber,
                    FirstName = p.FirstName,
                    LastName = p.LastName,
                    MiddleNames = p.MiddleNames,
                    Salutation = p.Salutation,
                    DateOfBirth = p.DateOfBirth,
                    ServerId = p.ServerId,
                    LastUpdated = p.LastUpdated,
                    GenderMale = p.GenderMale,
                    StreetAddress = p.StreetAddress,
                    City = p.City,
                    PostalCode = p.PostalCode,
                    Country = p.Country,
                    Telephone = p.Telephone,
                    GSM = p.GSM,
                    Email = p.Email,
                    Notes = p.Notes,
                    PatientHistory = p.PatientHistory,
                    MothersMaidenName = p.MothersMaidenName
                });
            }

            //sort by ID for consistency and limit the result to 25 search hits
            return centrumResult.OrderBy(o => o.Id).Take(25).ToArray();
        }

        /// <summary>
        /// Return all patients found through the visit views, sorted by last name
        /// </summary>
        /// <returns></returns>
        public PatientData[] GetAllPatients()
        {
            // The filter is as wide as these fields allow. It covers recording dates from 1900 to
            // 9900, includes the archive, and sets no workflow state, exam type or free text.
            var examFilter = new VisitViewFilter
            {
                AssignedToMe = false,
                RecordedFrom = new DateTime(1900, 1, 1),
                RecordedTo = new DateTime(9900, 1, 1),
                FreeText = "",
                IncludeArchive = true,
                WorkflowStateId = null,
                ExamTypeId = null
            };

            // Each result is a visit view, not a patient. Nothing removes duplicates, so a patient
            // who appears in several views produces several entries.
            var patients = _clientSource.GetVisitViews(examFilter);


            var centrumResult = new List<PatientData>();

            // A missing server id becomes Guid.Empty so ServerId can be filled for every entry.
            var serverId = _clientSource.GetServerId();
            if (!serverId.HasValue)
                serverId = Guid.Empty;

            foreach (var p in patients)
            {
                // One extra GetPatient call per view fills the fields the view lacks, so the cost
                // grows with the number of views.
                var patient = _clientSource.GetPatient(p.PatientId);

                var pResultItem = new PatientData
                {
                    PatientId = p.PatientId,
                    FirstName = p.FirstName,
                    LastName = p.LastName,
                    MiddleNames = p.MiddleNames,
                    SocialSecurityNumber = patient.SocialSecurityNumber, // Not in visitView
                    Salutation = patient.Salutation, // Not in visitView
                    DateOfBirth = p.DateOfBirth.GetValueOrDefault(DateTime.MinValue),
                    Id = p.Id,
                    ServerId = serverId.Value, // Not in visitView
                    LastUpdated = patient.LastUpdated, // Not in visitView
                    GenderMale = patient.GenderMale, // Not in visitView
                    StreetAddress = p.StreetAddress,
                    City = p.City,
                    PostalCode = patient.PostalCode, // Not in visitView
                    Country = patient.Country, // Not in visitView
                    Telephone = patient.Telephone, // Not in visitView
                    GSM = patient.GSM, // Not in visitView
                    Email = patient.Email, // Not in visitView
                    Notes = patient.Notes, // Not in visitView
                    PatientHistory = patient.PatientHistory, // Not in visitView
                    MothersMaidenName = patient.MothersMaidenName // Not in visitView
                };
                centrumResult.Add(pResultItem);
            }

            // Sorted by LastName with the default string comparer, which puts null names first.
            return centrumResult.OrderBy(o => o.LastName).ToArray();
        }

        /// <summary>
        /// Get patients changed or added after the input DateTime.
        /// </summary>
        /// <param name="changedAfter"></param>
        /// <returns></returns>
        public PatientData[] GetAllPatients(DateTime changedAfter)
        {
            // Dates before the year 1800 are raised to 1 January 1800; for example,
            // DateTime.MinValue becomes 1800-01-01.
            if (changedAfter.Year < 1800)
                changedAfter = new DateTime(1800, 1, 1);

            List<PatientData> changedPatientData = new List<PatientData>();
            var changedPatientIds = _clientSource.GetChangedPatientsIds(changedAfter);
            // Fetches full patients in parallel, one GetPatient call per changed id. List<T> is
            // not thread-safe, so each add happens under a lock on the list itself.
            Parallel.For(0, changedPatientIds.Length, index =>
            {
                var patient = _clientSource.GetPatient(changedPatientIds[index]);
                lock (changedPatientData)
                {
                    changedPatientData.Add(new PatientData()
                    {
                        PatientId = patient.PatientId,
                        Id = patient.Id,
                        SocialSecurityNumber = patient.SocialSecurityNumber,
                        FirstName = patient.FirstName,
                        LastName = patient.LastName,
                        MiddleNames = patient.MiddleNames,
                        Salutation = patient.Salutation,
                        DateOfBirth = patient.DateOfBirth,
                        ServerId = patient.ServerId,
                        LastUpdated = patient.LastUpdated,
                        GenderMale = patient.GenderMale,
                        StreetAddress = patient.StreetAddress,
                        City = patient.City,
                        PostalCode = patient.PostalCode,
                        Country = patient.Country,
                        Telephone = patient.Telephone,
                        GSM = patient.GSM,
                        Email = patient.Email,
                        Notes = patient.Notes,
                        PatientHistory = patient.PatientHistory,
                        MothersMaidenName = patient.MothersMaidenName
                    });
                }
            });

            // Parallel completion order is arbitrary, so the final sort by Id gives a repeatable
            // order.
            return changedPatientData.OrderBy(o => o.Id).ToArray();
        }

        /// <summary>
        /// The client source supplies the reader server URL and an access code for the Annotation
        /// info type. A fresh reader state manager connects with that code and then opens with it.
        /// If the open fails, an empty array is returned and no events are read.
        /// </summary>
        public AnnotationData[] GetAnnotations(Guid examId)
        {
            var readerServerUrl = _clientSource.GetReaderServerUrl(examId);
            var accessCode = _clientSource.RequestAccess(examId, InfoTypes.Annotation);
            var readerStateManager = new _ReaderStateManagerAPI(_serverVersion, _connection);
            readerStateManager.ConnectToReaderService(readerServerUrl, accessCode);
            if (!readerStateManager.Open(accessCode))
                return new AnnotationData[0];

            // Both reads happen before Close, and the segments are kept to convert each event's
            // start time in the loop below.
            var events = readerStateManager.GetEvents();
            var segments = readerStateManager.GetSegments();
            readerStateManager.Close(false);

            var annotations = new List<AnnotationData>();
            foreach (var e in events)
            {
                // Description takes the event's Annotation text and falls back to its Description
                // when Annotation is null or empty. TimestampFromStart turns the absolute start
                // time into seconds of recording by way of the segments.
                var newAnnotation = new AnnotationData
                {
                    AnnotationId = e.EventId,
                    Duration = e.Duration,
                    Timestamp = e.StartTime,
                    Name = e.Name,
                    Description = string.IsNullOrEmpty(e.Annotation) ? e.Description : e.Annotation,
                    TimestampFromStart = segments.DateTime2RecordedSeconds(e.StartTime)
                };
                annotations.Add(newAnnotation);
            }

            return annotations.ToArray();
        }

        /// <summary>
        /// Get UserData by the specified userId
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public UserData GetUserByUserId(Guid userId)
        {
            // Returns null when the client source finds no user. GetExamData calls this with
            // Guid.Empty for absent optional ids, and the client source decides what comes back.
            var user = _clientSource.GetUserByUserId(userId);
            if (user == null)
                return null;

            return new UserData
            {
                Name = user.UserName,
                UserId = user.UserId,
                Admin = user.Admin,
                UserGroupIds = user.UserGroupIds
            };
        }

        /// <summary>
        /// Get UserData by the specified username
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public UserData GetUserByUsername(string userName)
        {
            // Same mapping as GetUserByUserId. ScheduleNewExam calls this with the stored login
            // name.
            var user = _clientSource.GetUserByUsername(userName);
            if (user == null)
                return null;

            return new UserData
            {
                Name = user.UserName,
                UserId = user.UserId,
                Admin = user.Admin,
                UserGroupIds = user.UserGroupIds
            };
        }


        /// <summary>
        /// Collects exams from all of the patient's visits. It skips exams outside the requested
        /// workflow state, exams with no path, and exams that are deleted or archived.
        /// </summary>
        public ExamData[] GetExamData(Guid patientId, Guid? workflowStateId)
        {
            var visits = _clientSource.GetVisitFromPatientId(patientId, true, true);

            var serverId = _clientSource.GetServerId();
            if (!serverId.HasValue)
                serverId = Guid.Empty;

            // A null or Guid.Empty workflowStateId turns the state filter off, so every exam goes
            // on to the path and deletion test.
            bool workflowStateCheck = workflowStateId.HasValue && workflowStateId.Value != Guid.Empty;
            List<ExamData> visitExamsInfo = new List<ExamData>();
            foreach (var v in visits)
            {
                foreach (var e in v.Exams)
                {
                    if (workflowStateCheck)
                    {
                        var examWfId = e.WorkflowStateId;
                        if (examWfId != workflowStateId)
                            continue;
                    }

                    // Archived exams are skipped here, so Archived is false in every ExamData
                    // returned.
                    if (e.Path != null && !e.Deleted && !e.Archived)
                    {
                        // Each kept exam triggers five GetUserByUserId calls, for the creator,
                        // assignee, secretary, recorder and physician. Absent optional ids become
                        // Guid.Empty. A duration given in seconds becomes a TimeSpan (90 becomes 1
                        // min 30 s), and a missing duration becomes zero.
                        var visitExamInfo = new ExamData
                        {
                            ExamId = e.ExamId,
                            Id = e.Id,
                            Duration = e.Duration.HasValue ? TimeSpan.FromSeconds(e.Duration.Value) : TimeSpan.Zero,
                            Archived = e.Archived,
                            CreatedBy = GetUserByUserId(e.CreatedById),
                            CreatedDate = e.CreatedDate,
                            Diagnosis = e.Diagnosis,
                            ExamBedId = e.BedId,
                            ExamTypeId = e.ExamTypeId,
                            hasVideo = e.HasVideo,
                            isDataGeneratedFromFile = e.IsDataGenertedFromFile,
                            LastUpdated = e.LastUpdated,
                            Neurophysiologist = e.Neurophysiologist,
                            Notes = e.Notes,
                            OriginalDuration = e.OriginalDuration.GetValueOrDefault(),
                            Path = e.Path,
                            PatientState = e.PatientState,
                            Medication = e.Medication,
                            ClinicalReason = e.ClinicalReason,
                            RecordedDateTime = e.RecordedDate.GetValueOrDefault(DateTime.MinValue),
                            RecordedPath = e.RecordedPath,
                            RequestedBy = e.RequestedBy,
                            ScheduledDate = e.ScheduledDate.GetValueOrDefault(DateTime.MinValue),
                            Anesthesiologist = e.Anesthesiologist,
                            AssignedTo = GetUserByUserId(e.AssignedToId.GetValueOrDefault()),
                            Surgeon = e.Surgeon,
                            Secretary = GetUserByUserId(e.SecretaryId.GetValueOrDefault()),
                            ServerId = serverId.Value,
                            VisitId = e.VisitId,
                            WorkareaId = e.WorkareaId,
                            RecordedBy = GetUserByUserId(e.RecordedById.GetValueOrDefault()),
                            Physician = GetUserByUserId(e.PhysicianId.GetValueOrDefault()),
                            ImportedDate = e.ImportedDate,
                            WorkflowStateId = e.WorkflowStateId,
                            NoFENVEZAData = e.NoFENVEZAData,
                            OnlineTransfer = e.OnlineTransfer,
                            RecordingMode = e.RecordingMode
                        };
                        visitExamsInfo.Add(visitExamInfo);
                    }
                }
            }
            return visitExamsInfo.ToArray();
        }

        /// <summary>
        /// Register new patient in database
        /// </summary>
        /// <param name="newPatient"></param>
        /// <returns></returns>
        public int RegisterPatient(PatientData newPatient)
        {
            // Returns 0 after a successful insert, 1 if the lookup by Id and PatientId finds a
            // patient, 2 if Id is null or empty or PatientId is Guid.Empty, and -1 if the insert
            // reports failure or anything throws. ScheduleNewExamForNewPatient turns these codes
            // into exceptions.
            try
            {
                var patient = new Patient
                {
                    Id = newPatient.Id,
                    PatientId = newPatient.PatientId
                };

                if (string.IsNullOrEmpty(patient.Id) || patient.PatientId == Guid.Empty)
                    return 2;

                // At this point the lookup filter holds only Id and PatientId. The other fields
                // are copied only after the duplicate check.
                var existingPatient = _clientSource.GetPatients(patient);

                if (existingPatient.Length != 0)
                {
                    return 1;
                }

                patient.SocialSecurityNumber = newPatient.SocialSecurityNumber;
                patient.FirstName = newPatient.FirstName;
                patient.LastName = newPatient.LastName;
                patient.MiddleNames = newPatient.MiddleNames;
                patient.Salutation = newPatient.Salutation;
                patient.DateOfBirth = newPatient.DateOfBirth;
                patient.ServerId = newPatient.ServerId;
                // LastUpdated is the local time of registration and is not taken from the input.
                patient.LastUpdated = DateTime.Now;
                patient.GenderMale = newPatient.GenderMale;
                patient.StreetAddress = newPatient.StreetAddress;
                patient.City = newPatient.City;
                patient.PostalCode = newPatient.PostalCode;
                patient.Country = newPatient.Country;
                patient.Telephone = newPatient.Telephone;
                patient.GSM = newPatient.GSM;
                patient.Email = newPatient.Email;
                patient.Notes = newPatient.Notes;
                patient.PatientHistory = newPatient.PatientHistory;
                patient.MothersMaidenName = newPatient.MothersMaidenName;

                if (_clientSource.InsertPatient(patient))
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Passes straight through; the client source decides which state comes next.
        /// </summary>
        public void MoveToNextWorkflowState(Guid examId)
        {
            _clientSource.MoveToNextWorkflowState(examId);
        }

        /// <summary>
        /// FileExtension comes from each report's external path and includes the dot, so
        /// "report.pdf" gives ".pdf". A path with no extension gives an empty string.
        /// </summary>
        public ReportData[] GetAllReports(Guid examId)
        {
            var reportResults = _clientSource.GetReportResults(examId);
            List<ReportData> allReports = new List<ReportData>();
            foreach (var r in reportResults)
            {
                allReports.Add(new ReportData
                {
                    ReportId = r.ReportResultId,
                    Name = r.Name,
                    ExamId = examId,
                    FileExtension = Path.GetExtension(r.ExternalPath)
                });
            }
            return allReports.ToArray();
        }

        /// <summary>
        /// Returns the raw document bytes for a ReportId produced by GetAllReports.
        /// </summary>
        public byte[] GetReportData(Guid reportId)
        {
            return _clientSource.DownloadDocument(reportId);
        }

        /// <summary>
        /// Keeps only the populated workflow states for the exam's type and orders them by
        /// WorkflowOrder, which is also returned as Index.
        /// </summary>
        public WorkflowStateData[] GetAllWorkflowStates(Guid examId)
        {
            var exam = _clientSource.GetExam(examId);
            var typeSpecificStates =
                    _clientSource.GetPopulatedWorkflowStates().Where(w => w.ExamTypeId == exam.ExamTypeId).OrderBy(o => o.WorkflowOrder).ToArray();

            List<WorkflowStateData> allWorkflowStates = new List<WorkflowStateData>();
            foreach (var w in typeSpecificStates)
            {
                allWorkflowStates.Add(new WorkflowStateData
                {
                    WorkflowStateId = w.WorkflowStateId,
                    Name = w.WorkflowStateName,
                    Index = w.WorkflowOrder
                });
            }
            return allWorkflowStates.ToArray();
        }

        /// <summary>
        /// One BedData per bed, in the order the client source returns them.
        /// </summary>
        public BedData[] GetAllExamBeds()
        {
            var exambeds = _clientSource.GetBeds();
            List<BedData> allBeds = new List<BedData>();
            foreach (var b in exambeds)
            {
                allBeds.Add(new BedData
                {
                    BedId = b.BedId,
                    BedName = b.BedName,
                    DefaultExamTypeId = b.DefaultExamTypeId
                });
            }
            return allBeds.ToArray();
        }

        public void ScheduleNewExam(Guid existingPatientId, ExamData newExam)
        {
            // The new exam is added to the patient's first visit and gets the scheduled workflow state.
            var visits = _clientSource.GetVisitFromPatientId(existingPatientId, true, false);

            // This check runs after the visits are fetched. An empty Id, ExamBedId or ExamTypeId
            // throws NotSupportedException before anything is inserted.
            if (string.IsNullOrEmpty(newExam.Id) || newExam.ExamBedId == Guid.Empty || newExam.ExamTypeId == Guid.Empty)
            {
                throw new NotSupportedException("Id, ExamBedId and ExamTypeId cannot be null or empty");
            }

            var serverId = _clientSource.GetServerId();
            if (!serverId.HasValue)
                serverId = Guid.Empty;


            // The exam gets a new random ExamId, and both LastUpdated and ScheduledDate are the
            // current local time, so no date from newExam is used.
            var exam = new Exam
            {
                ExamId = Guid.NewGuid(),
                Id = newExam.Id,
                BedId = newExam.ExamBedId,
                ExamTypeId = newExam.ExamTypeId,
                LastUpdated = DateTime.Now,
                ScheduledDate = DateTime.Now,
                ServerId = serverId.Value,
                VisitId = visits.FirstOrDefault().VisitId
            };

            // The permissions of that same first visit decide which of the requested users are
            // attached.
            var perm = visits.FirstOrDefault().VisitPermissions;

            var currentUser = GetUserByUsername(_username);

            // A user is attached only when one of their group ids equals a group in the visit's
            // permissions, compared as strings. For example, a Physician in groups G1 and G2 with
            // a permission for G2 sets exam.Physician. With no matching group, Physician is not
            // assigned here.
            foreach (var p in perm)
            {
                if (newExam.Physician != null)
                {
                    foreach (var userGroupId in newExam.Physician.UserGroupIds)
                    {
                        if (userGroupId.ToString() == p.UserGroupId.ToString())
                        {
                            exam.Physician = new User
                            {
                                Admin = newExam.Physician.Admin,
                                UserName = newExam.Physician.Name,
                                UserId = newExam.Physician.UserId,
                            };
                            break;
                        }
                    }
                }

                if (newExam.AssignedTo != null)
                {
                    foreach (var userGroupId in newExam.AssignedTo?.UserGroupIds)
                    {
                        if (userGroupId.ToString() == p.UserGroupId.ToString())
                        {
                            exam.AssignedTo = new User
                            {
                                Admin = newExam.AssignedTo.Admin,
                                UserName = newExam.AssignedTo.Name,
                                UserId = newExam.AssignedTo.UserId,
                            };
                            break;
                        }
                    }
                }

                if (newExam.Secretary != null)
                {
                    foreach (var userGroupId in newExam.Secretary?.UserGroupIds)
                    {
                        if (userGroupId.ToString() == p.UserGroupId.ToString())
                        {
                            exam.Secretary = new User
                            {
                                Admin = newExam.Secretary.Admin,
                                UserName = newExam.Secretary.Name,
                                UserId = newExam.Secretary.UserId,
                            };
                            break;
                        }
                    }
                }
            }

            exam.RequestedBy = newExam.RequestedBy;
            exam.Anesthesiologist = newExam.Anesthesiologist;
            exam.Surgeon = newExam.Surgeon;
            exam.Neurophysiologist = newExam.Neurophysiologist;
            exam.PatientState = newExam.PatientState;
            exam.Medication = newExam.Medication;
            exam.Notes = newExam.Notes;
            exam.ClinicalReason = newExam.ClinicalReason;
            exam.Diagnosis = newExam.Diagnosis;

            // Both the WorkflowState object and WorkflowStateId are set to the fixed Scheduled
            // state before the insert.
            exam.WorkflowState = new WorkflowState();
            exam.WorkflowState.WorkflowStateId = FixedWorkflowStates.Scheduled;
            exam.WorkflowStateId = FixedWorkflowStates.Scheduled;

            _clientSource.InsertExam(exam);
        }

        public void ScheduleNewExamForNewPatient(PatientData newPatient, ExamData newExam)
        {
            // Scheduling runs only on code 0, so no exam is inserted for a patient whose
            // registration failed. Codes 1 and 2 and every other code become exceptions with
            // matching messages.
            int registeredOk = this.RegisterPatient(newPatient);
            if (registeredOk == 0)
            {
                this.ScheduleNewExam(newPatient.PatientId, newExam);
            }
            else if (registeredOk == 1)
            {
                throw new Exception("Registering patient unsuccessful: patient with this Id already exists");
            }
            else if (registeredOk == 2)
            {
                throw new Exception("Registering patient unsuccessful: Id and PatientId cannot be null or empty");
            }
            else
            {
                throw new Exception("Registering patient unsuccessful");
            }
        }

        /// <summary>
        /// Starts exporting the exam. Progress is reported through taskUpdatedCallback and
        /// exportCompleteCallback is invoked when the task manager reports the task as complete.
        /// </summary>
        /// <param name="examId"></param>
        /// <param name="destLocation"></param>
        /// <param name="password"></param>
        /// <param name="includeVideo"></param>
        /// <param name="includeAttachments"></param>
        /// <param name="anonimize"></param>
        /// <param name="fileformatId"></param>
        /// <param name="exportCompleteCallback"></param>
        /// <param name="taskUpdatedCallback"></param>
        public void ExportExam(Guid examId, string destLocation, string password,
            bool includeVideo, bool includeAttachments, bool anonimize, Guid fileformatId, Action exportCompleteCallback, Action<double> taskUpdatedCallback)
        {
            // The handler is removed and then added, so repeated exports leave exactly one
            // NewInfoReady subscription. The completion callback is replaced on every call.
            _exportCompleteCallback = exportCompleteCallback;
            _clientSource.ClientLogics.TaskManager.NewInfoReady -= _TaskManagerNewInfoReady;
            _clientSource.ClientLogics.TaskManager.NewInfoReady += _TaskManagerNewInfoReady;

            // The service callback is created, subscribed to the client and hooked to TaskUpdated
            // once per instance, then reused.
            if (_myServiceCallback == null)
            {
                _taskUpdatedCallback = taskUpdatedCallback;
                _myServiceCallback = new ServiceCallback();
                _clientSource.ClientLogics.SubscribeClient(_myServiceCallback);
                _myServiceCallback.TaskUpdated += _myServiceCallback_TaskUpdated;
            }

            // Adds this exam to the exams the service callback monitors before the export is
            // started.
            _myServiceCallback.MonitorExam(examId);

            // Failures from starting the export are passed on to the caller, since no completion
            // callback follows a failed start.
            _clientSource.Export(examId, destLocation, password, includeVideo, includeAttachments, anonimize, fileformatId);
        }


        /// <summary>
        /// Last progress value from the service callback. It is updated before the caller's
        /// progress callback runs.
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Stores the task's progress and passes it to the progress callback. Any exception from
        /// that callback is caught here, so it does not leave this event handler.
        /// </summary>
        private void _myServiceCallback_TaskUpdated(object sender, ServiceCallback.TaskUpdateEventArgs e)
        {
            Progress = e.TaskInfo.Progress;

            try
            {
                _taskUpdatedCallback.Invoke(Progress);
            }
            catch (Exception ex)
            {
                string x = ex.ToString();
            }
        }

        /// <summary>
        /// Latest status from the task manager. It is set on every NewInfoReady event, not only for
        /// exports.
        /// </summary>
        public Toolbox.Utils.Interfaces.TaskStatus CurrentTaskStatus { get; private set; }
        /// <summary>
        /// Records each reported status and invokes the completion callback every time Complete
        /// arrives. Any exception from the callback is caught inside this handler.
        /// </summary>
        private void _TaskManagerNewInfoReady(object sender, NewInfoEventArgs e)
        {
            CurrentTaskStatus = e.TaskStatus;

            if (CurrentTaskStatus == Toolbox.Utils.Interfaces.TaskStatus.Complete)
            {
                try
                {
                    _exportCompleteCallback.Invoke();
                }
                catch (Exception ex)
                {
                    string x = ex.ToString();
                }
            }
        }
    }
}
