/*
 * Holds one transfer record for an exam data file: its import info, target server, place in the
 * queue, status, progress and per-video resume point. The manager serializes every DataMember with
 * the whole list. ServerVersion, JobStatus and ImportInfo are computed on read and are not
 * serialized themselves, though reading JobStatus or ImportInfo can fill serialized fields that
 * are saved on the next write.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    [DataContract]
    public class FENVEZATransferInfo
    {
        [DataMember]
        public ExamDataImportInfo Info { get; set; }
        /// <summary>
        /// Position in the send queue. The manager keeps these contiguous from 0 and requeues
        /// records in this order after a reload.
        /// </summary>
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public string FENVEZAFilePath { get; set; }
        [DataMember]
        public Guid AccessCode { get; set; }
        [DataMember]
        public string ServerAddress { get; set; }
        [DataMember]
        public string ServerIdentity { get; set; }
        [DataMember]
        public TransferMethod TransferMethod { get; set; }
        [DataMember]
        public bool Initiated { get; set; }
        [DataMember]
        public DateTime LastSuccessfulPacketTimestamp { get; set; }
        [DataMember]
        public TimeSpan LastSuccessfulPacketDuration { get; set; }
        /// <summary>
        /// JobStatus divides this by 100.0, so a stored 45 is reported as 0.45.
        /// </summary>
        [DataMember]
        public int Progress { get; set; }
        /// <summary>
        /// Kept as the int value of a TaskStatus so the manager can test it against bit masks.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string[] CompletedVideos { get; set; }
        [DataMember]
        public string CurrentVideoPath { get; set; }
        [DataMember]
        public Guid CurrentVideoFileId { get; set; }
        /// <summary>
        /// Set to -1 when a new current video starts; after that it holds the last chunk number
        /// reported for that video.
        /// </summary>
        [DataMember]
        public int LastSuccessfulChunkNo { get; set; }
        [DataMember]
        public string ShortDescriptionResourceKey { get; set; }
        [DataMember]
        public string[] ShortDescriptionParams { get; set; }
        [DataMember]
        public string DetailedDescription { get; set; }
        [DataMember]
        public DateTime LastUpdated { get; set; }

        public Version ServerVersion
        {
            get
            {
                // When Info or its ServerVersion is null, the result is new Version(), which is
                // 0.0.
                if (Info != null && Info.ServerVersion != null)
                {
                    return Info.ServerVersion;
                }
                return new Version();
            }
        }

        public ExamDataStreamerJobStatus JobStatus
        {
            get
            {
                // A Pending record with no message gets a default resource key and the file name
                // as its parameter. This changes serialized fields, so the next file write stores
                // them.
                if (String.IsNullOrEmpty(ShortDescriptionResourceKey) && Status == (int)Toolbox.Utils.Interfaces.TaskStatus.Pending)
                {
                    ShortDescriptionResourceKey = "TransferPending3MessageString";
                    ShortDescriptionParams = new[] { Path.GetFileName(FENVEZAFilePath) };
                }
                // Uses ImportInfo rather than Info, so a record loaded without Info still yields
                // an ExamId.
                return new ExamDataStreamerJobStatus(AccessCode, ImportInfo.ExamId, 0, Progress / 100.0, (Toolbox.Utils.Interfaces.TaskStatus)Status, ShortDescriptionResourceKey, ShortDescriptionParams, DetailedDescription);
            }
        }

        public ExamDataImportInfo ImportInfo
        {
            get
            {
                // Builds and caches a minimal import info from FENVEZAFilePath and AccessCode when
                // Info was not stored. The one file's extension is the only extension listed.
                return Info ?? (Info = new ExamDataImportInfo(null, Guid.Empty,
                                                               new[] { new ImportFileInfo(FENVEZAFilePath, (IEnumerable<string>)new[] { Path.GetExtension(FENVEZAFilePath) }) },
                                                               true) { AccessCode = AccessCode, Compress = true });
            }
        }

        public FENVEZATransferInfo()
        {
        }

        /// <summary>
        /// info must be non-null. The access code and local file path are copied from it, and the
        /// record starts as Pending.
        /// </summary>
        public FENVEZATransferInfo(ExamDataImportInfo info, string serverAddress, string serverIdentity, TransferMethod transferMethod, int order)
        {
            AccessCode = info.AccessCode;
            Info = info;
            ServerAddress = serverAddress;
            ServerIdentity = serverIdentity;
            FENVEZAFilePath = info.ExamDataFileLocalPath;
            TransferMethod = transferMethod;
            Order = order;
            Status = (int)Toolbox.Utils.Interfaces.TaskStatus.Pending;
        }
    }
}
