/*
 * Declares the WCF service contract through which this process drives an out-of-process proxy that
 * opens and reads an exam recording. The proxy serves these operations over a per-session named
 * pipe. Open must succeed before the other data calls. Ping only checks that the channel answers.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using System;
using System.ServiceModel;

namespace ralvaTra.Signum.FileFormats.NicOne32
{
    [ServiceContract]
    public interface IDataAccessPipe
    {
        [OperationContract]
        bool Open(Guid examId, string path, bool readOnly);

        [OperationContract]
        bool GetIsReadOnly();

        [OperationContract]
        void Close();

        /// <summary>
        /// The packet comes back as raw serialized bytes in an out parameter, so the caller must
        /// wrap them in its own packet type.
        /// </summary>
        [OperationContract]
        void Read(DateTime dateTime, double duration, Label[] labels, out byte[] storagePacket);

        [OperationContract]
        PatientInfo GetPatient();

        [OperationContract]
        ExamInfo GetExam();

        [OperationContract]
        void WriteInfo(DateTime createDateTime, Guid infoType, byte[] info);

        [OperationContract]
        VisitInfo GetVisit();

        /// <summary>
        /// Settings cross the pipe as serialized bytes keyed by info type; the caller chooses the
        /// type to deserialize them into.
        /// </summary>
        [OperationContract]
        byte[] ReadInfo(Guid infoType, Guid uniqueId);

        [OperationContract]
        AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId);
        
        [OperationContract]
        int GetChannelCount();

        [OperationContract]
        void DeleteInfo(Guid infoType, byte[] info);

        [OperationContract]
        Segments ReadSegments();

        [OperationContract]
        LabelCollection ReadLabels();

        [OperationContract]
        string GetFilePath();

        [OperationContract]
        bool GetHasVideo();

        [OperationContract]
        string[] GetFileList();

        [OperationContract]
        void Ping();
    }
}
