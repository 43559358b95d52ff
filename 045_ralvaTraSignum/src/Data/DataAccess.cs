/*
 * Declares the exam storage contracts. IDataAccess creates or opens an exam store by exam id and
 * path, records and writes packets, reads packets and matrices back, stores and reads info
 * objects, and exposes segments, labels and configuration. IDataAccess2 extends it with
 * amplifier-setup recording, finalizing, copying between stores, FileOptions overloads and
 * data-verification queries. CreateFrom, CopyData and CopyFrom take another IDataAccess as source
 * along with a TaskProgress, so data flows from one store into another. Both are disposable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data;

public interface IDataAccess : IDisposable
{
    void Initialize(Guid instanceId);
    string Create(Guid examId, string createByUser, string path);
    bool Open(Guid examId, string path, bool readOnly);
    bool IsReadOnly { get; }
    void Close();
    /// <summary>
    /// verificationInfo and events default to null and skipPrune to false. The shortest call
    /// therefore passes source, patient, visit and exam info, path and progress only.
    /// </summary>
    string CreateFrom(IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, TaskProgress progressKeeper, ExamDataVerificationInfo? verificationInfo = null, List<EventMarker>? events = null, bool skipPrune = false);

    Guid ExamId { get; }
    Segments Segments { get; }
    LabelCollection Labels { get; }
    TimeSpan DataRecordDuration { get; }
    int ChannelCount { get; }
    void StartRecording(DateTime startTime, AmplifierDescription amplifierDescription, StoragePacket initialStoragePacket);
    void StopRecording();
    bool IsRecording { get; }
    void Write(IPacket packet);
    void Write(IPacket[] packets);
    void WriteSynchronusly(IPacket packet);
    void Append(IPacket packet);
    /// <summary>
    /// The packet comes back through the out parameter rather than as a return value, and labels
    /// may be null per the nullable annotation.
    /// </summary>
    void Read(DateTime dateTime, double duration, Label[]? labels, out IPacket packet);
    IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId);
    void WriteInfo(DateTime createDateTime, ralvaTra.Patient.Extensions.IInfoBase settings);
    void DeleteInfo(ralvaTra.Patient.Extensions.IInfoBase settings);
    ralvaTra.Patient.Extensions.IInfoBase ReadInfo(Guid infoType, Guid uniqueId);
    AsRecordedMontageCollection? GetAsRecordedMontageCollection(Guid displayId);
    void Refresh(RefreshTypes refreshType);
    bool SupportsPacket(Guid packetTypeId, out bool canAppend);
    IConfigCache? Config { get; set; }
    string FilePath { get; }
    string VideoDirectory { get; }
    string GetExamThumbprint();
    Segments VirtualPrune(VirtualPruneInfo virtualPruneInfo);
    bool IsVirtuallyPruned { get; }
    bool CanVirtualPrune { get; }
}

public interface IDataAccess2 : IDataAccess
{
    /// <summary>
    /// Unlike StartRecording, this takes an AmplifierSetup with no start time, and it allows a null
    /// initial packet.
    /// </summary>
    void StartRecording2(AmplifierSetup amplifierSetup, StoragePacket? initialStoragePacket);
    AsRecordedAmplifierSetupCollection GetAsRecordedAmplifierSetupCollection();
    void FinalizeRecording();
    bool IsRecordingFinalized { get; }
    void CopyData(IDataAccess source, TaskProgress progressKeeper);
    /// <summary>
    /// System.IO.FileOptions is a flags enum, so values such as WriteThrough and Asynchronous can
    /// be combined in one argument.
    /// </summary>
    string Create(Guid examId, string createByUser, string path, FileOptions fileOptions);
    bool Open(Guid examId, string path, bool readOnly, FileOptions fileOptions);
    int SampleSize { get; }
    /// <summary>
    /// Differs from the inherited CreateFrom only by the bool overwrite placed between path and
    /// progressKeeper, and shares the same trailing optional parameters.
    /// </summary>
    string CreateFrom(IDataAccess source, PatientInfo patientInfo, ExamInfo examInfo, VisitInfo visitInfo, string path, bool overwrite, TaskProgress progressKeeper, ExamDataVerificationInfo? verificationInfo = null, List<EventMarker>? events = null, bool skipPrune = false);
    void CopyFrom(IDataAccess source, int streams, TaskProgress progressKeeper);
    VideoSyncInfo? ReadVideoSyncInfo(int streamType);
    void ForceNewDataBlock(AmplifierSetup amplifierSetup, StoragePacket? packet);
    /// <summary>
    /// The bool result comes with a second value: the remaining unverified seconds are returned
    /// through the out double. The packet may be null.
    /// </summary>
    bool VerifyExamDataIntegrity(StoragePacket? packet, out double remainingUnverifiedSeconds);
    TimeSpan GetDesiredRangeFromVerification(DateTime segmentStartTime, DateTime currentTime, TimeSpan desiredStep);
    bool HasExamDataVerificationInfo(DateTime segmentStartTime);
}
