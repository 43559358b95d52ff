/*
 * Holds server-side contracts: a state enum for cached items, a classifier that either scores a
 * data serie or scans a time span and then exposes detected events, progress and errors, a data
 * supplier that takes settings and opens a data access, and a trend constant.
 */
using System;

using ralvaTra.Patient.Data;



using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;


using Toolbox.Utils;

namespace ralvaTra.Signum.Server
{
    public enum CacheItemState
    {
        Original = 0,
        Modified = 1,
        Added = 2,
        Deleted = 3
    }
    public interface IDataBlockClassifier
    {
        double Classify(DataSerie serie, bool useblocksize = true);
        void Classify(DateTime start, TimeSpan recSecs);
        System.Collections.Generic.List<EventMarker> DetectedEvents { get; }
        int Progress { get; set; }
        string Error { get; }
        IDataAccess2 Source { set; }
        Guid LicensedOperationId { get; }
        string ClassifierName { get; }
    }

    public interface IServerDataSupplier : IReviewDataSupplier
    {
        void SetInfo(ISettingsInfo info);
        void Open(IDataAccess2 dataAccess);
        IDataAccess DataAccess { get; }
    }

    static class TrendConstants
    {
        internal const Int32 TrendDenominator = 30;
    }
}
