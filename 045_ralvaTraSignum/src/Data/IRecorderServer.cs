using System;
using System.Collections.Generic;
using System.ServiceModel;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data;

/// <summary>
/// Needs a WCF session, so each client keeps its own exam state across calls.
/// </summary>
[ServiceContract(SessionMode = SessionMode.Required)]
public interface IRecorderServer : IDisposable
{
    [OperationContract]
    void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam);

    /// <summary>
    /// access may be null.
    /// </summary>
    [OperationContract]
    void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string? access = null);

    /// <summary>
    /// The flag says whether an ambulatory recording keeps going after the stop.
    /// </summary>
    [OperationContract]
    void StopAll(bool continueAmbulatoryRecording);

    [OperationContract]
    bool IsExam();

    [OperationContract]
    byte[]? GetInfo(Guid infoType);

    [OperationContract]
    bool IsAmplifier();


    /// <summary>
    /// Sets the packet.
    /// </summary>
    /// <param name="info">The info.</param>
    [OperationContract]
    void SetPacket(byte[] info);

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    byte[]? GetData();

    /// <summary>
    /// Pings this instance, so the line stays open
    /// </summary>
    /// <returns>False if acq lost exam, otherwise true</returns>
    [OperationContract]
    bool Ping();

    /// <summary>
    /// Pushes packets to the remote server
    /// and pulls packets from the remote server
    /// </summary>
    /// <param name="packets"></param>
    /// <returns></returns>
    [OperationContract]
    byte[] PushAndPull(byte[] packets);

    /// <summary>
    /// Sets the type of the remote client (allows erp from acquire to know if it must
    /// continue recording after introducing a patient).
    /// </summary>
    /// <param name="remoteClientType">Type of the remote client.</param>
    [OperationContract]
    void SetRemoteClientType(RemoteClientType remoteClientType);

    /// <summary>
    /// Packet type ids the server needs from the client.
    /// </summary>
    [OperationContract]
    IEnumerable<Guid> GetRequiredPacketIds();

    [OperationContract]
    ralvaTra.Patient.Extensions.RemoteClientType GetRemoteClientTypes();
}
