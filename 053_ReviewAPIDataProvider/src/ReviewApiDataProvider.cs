/*
 * Wraps a gRPC ReviewRPC client for a single exam access. The constructor reads the service URL
 * and the web-handler flag from the patient database. Each public method then builds or fills a
 * request carrying the access code, sends it with shared headers and, where there is a reply,
 * converts or returns it. Every call goes through Execute, which opens a fresh channel, logs any
 * exception and rethrows it as a FaultException with a fixed message. The OriginalFenveza analysis
 * session id is fetched once, on first use by the event, delete or prune calls, through Execute as
 * well.
 */
using Grpc.Core;
using Grpc.Net.Client;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Signum.Data;
using log4net;
using ReviewAPI.Helpers;
using ReviewAPI.Helpers.Convertes;
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;

namespace ReviewAPI.DataProvider
{
    public class ReviewApiDataProvider : IReviewApiDataProvider
    {
        /// <summary>
        /// Held as a string because every request's AccessId field is assigned this text form of
        /// the Guid.
        /// </summary>
        private readonly string _accessCode;
        private readonly string _reviewApiUrl;
        private readonly bool _useGrpcWebHandler;
        /// <summary>
        /// Random per provider instance and sent as the x-sessionid header, so all calls from one
        /// instance carry the same value.
        /// </summary>
        private readonly string _sessionId;
        /// <summary>
        /// Header cache, filled on the first read of the Metadata property.
        /// </summary>
        private Metadata _metadata;
		private readonly Lazy<string> _reviewAnalysisSessionId;
        private readonly ILog _logger = LogManager.GetLogger(typeof(ReviewApiDataProvider));
        /// <summary>
        /// Both settings are read within one short-lived PatientEntities context. An unknown access
        /// code only logs and yields an empty URL, but a site without a URL, or with a malformed
        /// one, makes _GetReviewApiUrl throw InvalidOperationException out of the constructor.
        /// </summary>
        public ReviewApiDataProvider(Guid accessCode)
        {
            _accessCode = accessCode.ToString();
            _sessionId = Guid.NewGuid().ToString();
            using (var context = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                _useGrpcWebHandler = _GetGrpcWebHandlerOption(context);
                _reviewApiUrl = _GetReviewApiUrl(context, accessCode);
            }
			// An empty URL means no ExamAccesses row matched the access code; the constructor then
			// stops here, before the analysis-session lookup is created.
			if (string.IsNullOrEmpty(_reviewApiUrl))
            {
                this._logger.Warn("ReviewApiUrl is not initialized.");
                return;
            }
            // Lazy defers the analysis-session lookup until the first call that needs it, so no
            // round trip happens in the constructor. The value is cached, including a null result
            // when there is no OriginalFenveza session.
            this._reviewAnalysisSessionId = new Lazy<string>(_GetReviewAnalysisSessionId);
        }

        public EventCollection GetEvents()
        {
            var result = new EventCollection();
            Execute(client =>
            {
                var grpcRequest = new GetEventsRequest
                {
                    AccessId = _accessCode
                };
                // Restricts the result to events of the OriginalFenveza analysis session.
                var analysisSessionId = _reviewAnalysisSessionId.Value;
                // With no OriginalFenveza session the request is never sent, and the caller gets
                // an empty collection rather than an error.
                if (analysisSessionId == null)
                {
                    return;
                }
                grpcRequest.AnalysisSessionIds.Add(analysisSessionId);
                var eventList = client.GetEvents(grpcRequest, Metadata);
                foreach (var item in eventList.Events)
                {
                    // Each gRPC event is turned into the Signum model by the GrpcToSignumModel
                    // extension.
                    result.Add(item.GrpcToSignumModel());
                }
            }, "An error occurred while retrieving events.");
            return result;
        }

        public Segments GetSegments()
        {
            var result = new Segments();
            Execute(client =>
            {
                var grpcRequest = new GetSegmentsRequest
                {
                    AccessId = _accessCode
                };
                var segmentsResponse = client.GetSegments(grpcRequest, Metadata);
                foreach (var item in segmentsResponse.Segments)
                {
                    // The start comes from raw ticks and the end adds Duration as seconds; for
                    // example StartTimeTicks 0 with Duration 30 gives 0001-01-01 00:00:00 to
                    // 00:00:30.
                    var startTime = new DateTime(item.StartTimeTicks);
                    var endTime = startTime.AddSeconds(item.Duration);
                    result.Add(new ralvaTra.Signum.Data.Segment(startTime, endTime));
                }
            }, "An error occurred while retrieving segments.");
            return result;
        }

        public void InsertEvents(EventMarker eventMarker, VideoSyncInfo videoSyncInfo)
        {
            // Wrapping the marker in a one-element list keeps a single request path for single and
            // batch inserts.
            InsertEvents(new System.Collections.Generic.List<EventMarker> { eventMarker }, videoSyncInfo);
        }
        public void InsertEvents(System.Collections.Generic.List<EventMarker> eventMarkers, VideoSyncInfo videoSyncInfo)
        {
            Execute(client =>
            {
                var grpcRequest = new InsertOrUpdateEventsRequest
                {
                    AccessId = _accessCode,
                };
                // All markers go into one InsertOrUpdateEvents request; an empty list still sends
                // a request, just with no events.
                foreach (var eventMarker in eventMarkers)
                {
                    // The same videoSyncInfo is applied to the conversion of every marker.
                    var @event = eventMarker.SignumModelToShortGrpc(videoSyncInfo);
                    // Every inserted event is tagged with the OriginalFenveza session. The lazy lookup
                    // runs inside this action, so if it fails, the outer insert error message is
                    // the one reported.
                    @event.AnalysisSessionId = _reviewAnalysisSessionId.Value;
                    grpcRequest.Events.Add(@event);
                }
                client.InsertOrUpdateEvents(grpcRequest, headers: Metadata);
            }, "An error occurred while inserting events.");
        }

        public void DeleteEvents(Guid eventId)
        {
            // Delegates to the list overload so that one DeleteEvents request is sent.
            DeleteEvents(new System.Collections.Generic.List<Guid> { eventId });
        }

        public void DeleteEvents(System.Collections.Generic.List<Guid> eventMarkerIds)
        {
            Execute(client =>
            {

                // Reading the lazy value here scopes the deletion to the OriginalFenveza session
                // and, on first use, triggers the session lookup.
                var grpcRequest = new DeleteEventsRequest
                {
                    AccessId = _accessCode,
                    AnalysisSessionId = _reviewAnalysisSessionId.Value,
                };
                // Each Guid is sent in its default hyphenated string form.
                grpcRequest.EventIds.AddRange(eventMarkerIds.Select(x => x.ToString()));
                client.DeleteEvents(grpcRequest, headers: Metadata);
            }, "An error occurred while deleting events.");
        }

        public void CleanExamCache()
        {
            // The request is built outside Execute, so only the RPC itself runs inside the try;
            // the error message includes the access code.
            var masterClient = new CleanExamCacheRequest
            {
                AccessId = _accessCode
            };
            Execute(client => client.CleanExamCache(masterClient, headers: Metadata),
                "An error occurred while releasing exam access, accessid = " + _accessCode);
        }

        public void Prune(bool prune)
        {
            Execute(client =>
            {
                // The prune flag is passed through unchanged, while the prune option is fixed to
                // Copy and the session is the OriginalFenveza one.
                var grpcRequest = new PruneOperationRequest
                {
                    AccessId = _accessCode,
                    Prune = prune,
                    AnalysisSessionId = _reviewAnalysisSessionId.Value,
                    PruneSettings = new ExamPruneSettings
                    {
                        PruneOption = ExamPruneOption.Copy, 
                    }
                };
                client.PruneOperation(grpcRequest, headers: Metadata);
            }, "An error occurred while pruning the exam.");
        }

        public void MergeAnalysisSessionsTask(Guid[] mergeFromExamIds)
        {
            Execute(client =>
            {
                var grpcRequest = new MergeAnalysisSessionsTaskRequest
                {
                    AccessId = _accessCode,
                };
                // The source exam ids are sent as strings; no analysis session id is set on this
                // request.
                grpcRequest.MergeFromExamIds.AddRange(mergeFromExamIds.Select(x => x.ToString()));
                client.MergeAnalysisSessionsTask(grpcRequest, headers: Metadata);
            }, "An error occurred while merging analysis sessions.");
        }

        public GetPruneInfoResponse GetPruneInfos()
        {
            // The raw gRPC response is returned without conversion.
            return Execute(client =>
            {
                var grpcRequest = new GetPruneInfoRequest
                {
                    AccessId = _accessCode,
                };
                return client.GetPruneInfos(grpcRequest, headers: Metadata);

            }, "An error occurred while getting prune info.");
        }

        public void CreatePersystSession(CreatePersystSessionRequest request)
        {
            Execute
            (
                action: client =>
                {
                    // The caller's request object is modified: any AccessId it carried is
                    // overwritten with this provider's code before sending.
                    request.AccessId = _accessCode;
                    client.CreatePersystSession(request, headers: Metadata);
                },
                errorMessage: "An error occurred while creating persyst session."
            );
        }

        public GetEventsResponse GetEvents(GetEventsRequest request)
        {
            return Execute
            (
                action: client =>
                {
                    // As with the session-creation calls, the caller's AccessId is replaced; the
                    // OriginalFenveza filter of the parameterless GetEvents is not applied here.
                    request.AccessId = _accessCode;
                    return client.GetEvents(request, headers: Metadata);
                },
                errorMessage: "An error occurred while getting events."
            );
        }
        public void CreateEncevisSession(CreateEncevisSessionRequest request)
        {
            Execute
            (
                action: client =>
                {
                    // Overwrites the caller's AccessId before sending.
                    request.AccessId = _accessCode;
                    client.CreateEncevisSession(request, headers: Metadata);
                },
                errorMessage: "An error occurred while creating encevis session."
            );
        }
        public void ImportAnalysisSessions(AnalysisSessionsImportRequest request)
        {
            Execute
            (
                action: client =>
                {
                    // Overwrites the caller's AccessId before sending.
                    request.AccessId = _accessCode;
                    client.ImportAnalysisSessions(request, headers: Metadata);
                },
                errorMessage: "An error occurred while importing analysis sessions."
            );
        }

        /// <summary>
        /// Opens a new channel for each call and disposes it afterwards. Only the action runs
        /// inside the try, so errors from creating the channel or client propagate unchanged. Any
        /// exception thrown by the action, whether from the RPC, a converter or the lazy session
        /// lookup, is logged in full and then replaced by a FaultException that carries only
        /// errorMessage, without the original exception.
        /// </summary>
        private T Execute<T>(Func<ReviewRPC.ReviewRPCClient, T> action, string errorMessage)
        {
            using (GrpcChannel channel = GrpcHelper.GetGrpcChannel(_reviewApiUrl, _useGrpcWebHandler))
            {
                var client = new ReviewRPC.ReviewRPCClient(channel);
                try
                {
                    return action.Invoke(client);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    throw new FaultException(errorMessage);
                }
            }
                
        }

        /// <summary>
        /// Counterpart of Execute&lt;T&gt; for actions without a result, with the same channel
        /// lifetime and error handling.
        /// </summary>
        private void Execute(Action<ReviewRPC.ReviewRPCClient> action, string errorMessage)
        {
            using (GrpcChannel channel = GrpcHelper.GetGrpcChannel(_reviewApiUrl, _useGrpcWebHandler))
            {
                var client = new ReviewRPC.ReviewRPCClient(channel);
                try
                {
                    action.Invoke(client);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    throw new FaultException(errorMessage);
                }
            }
        }
        /// <summary>
        /// Builds the header set once and reuses it for every call; x-applicationName is a fixed
        /// value.
        /// </summary>
        private Metadata Metadata
        {
            get
            {
                var metadata = _metadata;
                if (metadata != null) return metadata;
                _metadata = metadata = new Metadata
                {
                    { "x-sessionid", _sessionId },
                    { "x-applicationName", "FenvezaService" }
                };
                return _metadata;
            }
        }


        private string _GetReviewAnalysisSessionId()
        {
            // Returns null when there is no OriginalFenveza session. That null is then sent as the
            // session id in later requests.
            return _GetExamAnalysisSessions().AnalysisSessions.FirstOrDefault(x => x.Type == AnalysisSessionType.OriginalFenveza)?.AnalysisSessionId;
        }
        /// <summary>
        /// Runs through Execute on its own, so a failure is logged here and then again by the
        /// enclosing Execute of the calling method.
        /// </summary>
        private AnalysisSessionResponse _GetExamAnalysisSessions()
        {
            return Execute(client =>
            {
                var grpcRequest = new AnalysisSessionRequest
                {
                    AccessId = _accessCode
                };
                return client.GetExamAnalysisSessions(grpcRequest, headers: Metadata);
            }, "An error occurred while retrieving analysis sessions.");
        }

        /// <summary>
        /// A missing or unparsable parameter makes TryParse leave the result false, so the flag
        /// defaults to false.
        /// </summary>
        private bool _GetGrpcWebHandlerOption(PatientEntities context)
        {
            bool.TryParse(Parameters.GetParameter(context, Parameters.UseGrpcWebHandler), out bool result);
            return result;
        }
        /// <summary>
        /// Returns an empty string when the access code is unknown; otherwise the URL of the exam's
        /// site must be present and absolute, so a value such as "reviewapi/host" fails the
        /// well-formed check and throws.
        /// </summary>
        private string _GetReviewApiUrl(PatientEntities patientEntities, Guid accessCode)
        {
            var accesses = patientEntities.ExamAccesses.FirstOrDefault(x => x.ExamAccessId == accessCode);

            if (accesses is null)
            {
                this._logger.Warn($"Exam Access is null. AccessCode: {accessCode}");
                return string.Empty;
            }

            // The site is resolved through the exam the access record points to.
            var site = patientEntities.GetSiteOfExam(accesses.ExamId);

            if (string.IsNullOrEmpty(site.ReviewApiUrl))
            {
                throw new InvalidOperationException("The ReviewApi URL is not set.");
            }

            if (!Uri.IsWellFormedUriString(site.ReviewApiUrl, UriKind.Absolute))
            {
                throw new InvalidOperationException("The ReviewApi URL is not well-formed. Check the format of the provided URL.");
            }

            return site.ReviewApiUrl;
        }
    }
}
