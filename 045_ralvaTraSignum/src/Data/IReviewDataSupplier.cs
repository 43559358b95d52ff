/*
 * Declares a review data source that reads packets for a time range, either directly or through
 * ASyncRead, and pages automatically. Results are exposed through Current and MoveNext together
 * with a DataReady event. It also prepares montages from transformations, carries an IInfoManager
 * and returns raw data with its original size.
 */
using System;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;

using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    public interface IReviewDataSupplier
    {
        void Close();
        void Refresh(RefreshTypes refreshType, Version serverVersion);
        IPacket[] Read(DateTime start, TimeSpan duration);
        Montage PrepareTransformation(Guid transformationId, MontageTrace[] traces);
        bool ASyncRead(DateTime start, TimeSpan duration);
        double MilliSecondsPerRead { get; }
        void AutoPage(DateTime start, TimeSpan duration, int direction);
        void Stop();
        IPacket[] Current { get; }
        int MoveNext();
        void Clear();
        IInfoManager InfoManager { get; }
        Guid DisplayId { get; }
        Guid DataSupplierTypeId { get; }
        event Action DataReady;

        byte[] GetData(int dataType, out int originalsize);
    }
}
