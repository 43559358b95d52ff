/*
 * Declares the operations a review data source offers for one exam: reading, inserting and
 * deleting event markers, reading segments, pruning, merging and importing analysis sessions,
 * creating Persyst and Encevis sessions, and clearing the exam cache.
 */
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;

namespace ReviewAPI.DataProvider
{
    public interface IReviewApiDataProvider
    {
        /// <summary>
        /// Insert and delete each come as a single-item overload and a list overload, so callers
        /// can pass one item or a batch.
        /// </summary>
        void DeleteEvents(Guid eventId);
        void DeleteEvents(List<Guid> eventMarkerIds);
        EventCollection GetEvents();
        void InsertEvents(EventMarker eventMarker, VideoSyncInfo videoSyncInfo);
        void InsertEvents(List<EventMarker> eventMarkers, VideoSyncInfo videoSyncInfo);
        void CleanExamCache();
        Segments GetSegments();
        void Prune(bool prune);
        void MergeAnalysisSessionsTask(Guid[] mergeFromExamIds);
        GetPruneInfoResponse GetPruneInfos();
        void CreatePersystSession(CreatePersystSessionRequest request);
        GetEventsResponse GetEvents(GetEventsRequest request);
        void CreateEncevisSession(CreateEncevisSessionRequest request);
        void ImportAnalysisSessions(AnalysisSessionsImportRequest request);
    }
}
