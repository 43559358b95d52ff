/*
 * Defines IReader, a WCF service contract. Its operations open a data source with an access code
 * and create data-supplier instances. They also read signal pages as byte arrays, exchange
 * configuration and exam data, and set up and tear down video endpoints. Many read and info
 * operations take a dataSupplierInstanceId Guid, and NewDataSupplier returns a Guid.
 * PacketCompression names compression schemes as byte values for SetPacketCompression and
 * GetPacketCompression, which exchange a raw byte.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ralvaTra.Signum.Data
{
    [ServiceContract]
    public interface IReader
    {
        /// <summary>
        /// Open and Open2 are the only operations here that declare a fault contract. A client can
        /// therefore catch a ReaderConnectionLostFaultFormat fault from them as
        /// FaultException&lt;ReaderConnectionLostFaultFormat&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ReaderConnectionLostFaultFormat))]
        Boolean Open(Guid accessCode);

        [OperationContract]
        [FaultContract(typeof(ReaderConnectionLostFaultFormat))]
        Boolean Open2(Guid accessCode);

        [OperationContract]
        void Close(Guid dataSupplierInstanceId);

        [OperationContract]
        void EmailPasswordForSingleAccess(Guid accessCode);

        [OperationContract]
        bool VerifyPassword(Guid accessCode, string password);

        [OperationContract]
        void ResetPasswordVerification(Guid accessCode);

        [OperationContract]
        Guid NewDataSupplier(Guid dataSupplierTypeId, Guid displayId);

        [OperationContract]
        void Refresh(RefreshTypes refreshType);

        /// <summary>
        /// The byte matches PacketCompression's underlying type, so (byte)PacketCompression.Gzip,
        /// which is 4, is a valid argument by type.
        /// </summary>
        [OperationContract]
        void SetPacketCompression(byte compression);

        [OperationContract]
        byte GetPacketCompression();

        [OperationContract]
        byte[] Read(DateTime start, TimeSpan duration, Guid dataSupplierInstanceId);

        [OperationContract]
        byte[][] ReadPages(DateTime[] start, TimeSpan[] duration, Guid dataSupplierInstanceId);

        /// <summary>
        /// Unlike ReadPages, this returns an extra size through an out parameter, which WCF carries
        /// back in the reply message.
        /// </summary>
        [OperationContract]
        byte[][] ReadPages2(DateTime[] start, TimeSpan[] duration, Guid dataSupplierInstanceId, out int originalsize);

        /// <summary>
        /// Like ReadPages2, this returns bytes together with an out originalsize, and selects the
        /// data kind by an int type code.
        /// </summary>
        [OperationContract]
        byte[] GetAdditionalData(int type, Guid dataSupplierInstanceId, out int originalsize);

        [OperationContract]
        void SetInfo(byte[] info, Guid infoType, Guid dataSupplierInstanceId);

        [OperationContract]
        byte[] PrepareTransformation(Guid transformationId, byte[] traces, Guid dataSupplierInstanceId);

        [OperationContract]
        byte[] GetAsRecordedMontageInfo(Guid dataSupplierInstanceId);

        [OperationContract]
        byte[] GetConfigInfo(Guid infoType);

        [OperationContract]
        byte[] GetInfo(Guid infoType, Guid dataSupplierInstanceId, DateTime date);

        [OperationContract]
        ConfigInfo[] GetConfigInfos(Guid[] infoTypes);

        [OperationContract]
        ConfigInfo GetCachedConfigInfo(Guid infoType, string cachedHash);

        [OperationContract]
        ConfigInfo GetCachedConfigInfoMD5(Guid infoType, string cachedHash);

        /// <summary>
        /// Batched form of GetCachedConfigInfoMD5. Dictionary keys are unique, so each info type
        /// Guid can carry only one cached hash per call, and a list of ConfigInfo comes back.
        /// </summary>
        [OperationContract]
        List<ConfigInfo> GetCachedConfigInfoMD5_2(Dictionary<Guid, string> infoTypeHash);

        [OperationContract]
        void Apply(byte[] info, Guid infoType);

        [OperationContract]
        void ApplyConfigInfoBytes(ConfigBytes[] infos);

        /// <summary>
        /// The default false is a C# compile-time default for callers built against this interface,
        /// and the value is still sent in every call.
        /// </summary>
        [OperationContract]
        void Save(bool doNotSetLastUpdated = false);

        [OperationContract]
        void SaveConfigInfoes(List<Guid> infoTypes);

        [OperationContract]
        void Delete(byte[] info, Guid infoType);

        [OperationContract]
        byte[] GetExamData(Guid examDataType);

        [OperationContract]
        ExamData[] GetExamData2(Guid[] examDataTypes);

        [OperationContract]
        byte[] GetExamData3(Guid examDataType, DateTime fromDate);

        [OperationContract]
        byte[] GetEventsChunk();

        [OperationContract]
        bool CanModify();

        [OperationContract]
        void SetExamData(byte[] examData, Guid examDataType);

        [OperationContract]
        void DeleteExamData(byte[] examData, Guid examDataType);

        [OperationContract]
        bool PendingChanges();

        [OperationContract]
        void SaveInfoChanges();

        [OperationContract]
        void GenerateSources();

        [OperationContract]
        void Classify(Guid modelId, DateTime start, TimeSpan duration);

        [OperationContract]
        Guid AutomaticSleepStaging();

        [OperationContract]
        void Ping();

        [OperationContract]
        void CloseExam();

        [OperationContract]
        bool SetVideoEndpointCount(int streamCount, int endpointCount);

        [OperationContract]
        ExtendedUri[] GetVideoStreamEndpoints(int sourceIndex);

        [OperationContract]
        void OpenVideoEndpoints();

        [OperationContract]
        void CloseAndCleanupVideo();

        [OperationContract]
        void RefreshAll();
    }

    /// <summary>
    /// The three names after Snappy alias earlier values: BZip2 equals BZip (5), and None and
    /// Decompressed equal NoCompression (0). Enum.ToString on such a value may return any of the
    /// aliased names.
    /// </summary>
    public enum PacketCompression : byte
    {
        NoCompression,
        DeflateStream,
        Huffman,
        LZ77,
        Gzip,
        BZip,
        Snappy,
        BZip2 = BZip,
        None = NoCompression,
        Decompressed = NoCompression
    }
}
