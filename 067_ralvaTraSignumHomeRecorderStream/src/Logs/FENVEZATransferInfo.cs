using System;
using System.Runtime.Serialization;
using Toolbox.Utils;
using System.IO;
using Toolbox.Utils.Interfaces;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using System.Linq;

namespace ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs
{
    /// <summary>
    /// One queued upload job, stored through DataContract serialization in the queue file. Status
    /// holds FENVEZATransferStatus flag values as an int so the file keeps plain numbers.
    /// </summary>
    [DataContract]
    public class FENVEZATransferInfo
    {
        #region Serialized parameters
        [DataMember]
        public ExamDataImportInfo Info
        {
            get;
            set;
        }

        /// <summary>
        /// Position in the queue. The manager assigns the collection count on enqueue and renumbers
        /// from 0 after a removal, so values stay dense.
        /// </summary>
        [DataMember]
        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Local file path of the exam data file being transferred
        /// </summary>
        [DataMember]
        public string FENVEZAFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Identifier of this transfer, used in all communication between transfer client and transfer server.
        /// </summary>
        [DataMember]
        public Guid AccessCode
        {
            get;
            set;
        }

        /// <summary>
        /// Streaming server address
        /// </summary>
        [DataMember]
        public string ServerAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Streaming server identity
        /// </summary>
        [DataMember]
        public string ServerIdentity
        {
            get;
            set;
        }

        /// <summary>
        /// Transfer method, "DataStream" or "Files".
        /// </summary>
        [DataMember]
        public TransferMethod TransferMethod
        {
            get;
            set;
        }

        /// <summary>
        /// True if a transfer has been initiated (Activate has been called). Used to reset activation
        /// mechanism on startup, so that only stale transfers from previous session are in a non-activated state.
        /// </summary>
        [DataMember]
        public bool Initiated
        {
            get;
            set;
        }

        /// <summary>
        /// When the last successful packet transfer took place. Used for throttling calculations.
        /// </summary>
        [DataMember]
        public DateTime LastSuccessfulPacketTimestamp
        {
            get;
            set;
        }

        /// <summary>
        /// How long the last successful packet transfer took. Used for throttling calculations.
        /// </summary>
        [DataMember]
        public TimeSpan LastSuccessfulPacketDuration
        {
            get;
            set;
        }

        /// <summary>
        /// % transferred, between 0 and 100
        /// </summary>
        [DataMember]
        public int Progress
        {
            get;
            set;
        }

        /// <summary>
        /// FENVEZATransferStatus
        /// </summary>
        [DataMember]
        public int Status
        {
            get;
            set;
        }

        /// <summary>
        /// For transferring multiple files (UserDefined transfer type only):
        /// The already completed video files (XML) 
        /// </summary>
        [DataMember]
        public string[] CompletedVideos
        {
            get;
            set;

        }
        /// <summary>
        /// For transferring multiple files (UserDefined transfer type only):
        /// The currently being uploaded video file
        /// </summary>
        [DataMember]
        public string CurrentVideoPath
        {
            get;
            set;

        }

        /// <summary>
        /// For transferring multiple files (UserDefined transfer type only):
        /// FileId of the currently being uploaded video file
        /// </summary>
        [DataMember]
        public Guid CurrentVideoFileId
        {
            get;
            set;

        }

        /// <summary>
        /// For restarting transfer of partially transferred video file (UserDefined transfer type only):
        /// The last successfully transferred chunk of the currently being uploaded video file
        /// </summary>
        [DataMember]
        public int LastSuccessfulChunkNo { get; set; }

        /// <summary>
        /// A string that can be used to display status, together with ShortDescriptionParams, eg "ProgressPercent"
        /// (looked up in ProgressControl resources). Used in various GUIs on the client side.
        /// </summary>
        [DataMember]
        public string ShortDescriptionResourceKey { get; set; }

        /// <summary>
        /// Params for ShortDescriptionResourceKey
        /// </summary>
        [DataMember]
        public string[] ShortDescriptionParams { get; set; }

        /// <summary>
        /// A detailed description of the task being executed. Typically used when Status == TaskStatus.Failed,
        /// you can then put a detailed description of what the problem is here.
        /// </summary>
        [DataMember]
        public string DetailedDescription { get; set; }

        /// <summary>
        /// The last time this entry has been updated (changed)
        /// </summary>
        [DataMember]
        public DateTime LastUpdated { get; set; }

        #endregion

        #region Dynamic properties
        /// <summary>
        /// Reading this property can write to the object. A job still ReadyForTransfer with no
        /// message gets the pending resource key and its file name as the only parameter. Progress
        /// 0..100 is scaled to 0..1, so 45 becomes 0.45.
        /// </summary>
        public ExamDataStreamerJobStatus JobStatus
        {
            get
            {
                if (string.IsNullOrEmpty(ShortDescriptionResourceKey) && Status == FENVEZATransferStatus.ReadyForTransfer)
                {
                    ShortDescriptionResourceKey = "TransferPending3MessageString";
                    ShortDescriptionParams = new[] { Path.GetFileName(FENVEZAFilePath) };
                }

                // ImportInfo is used here rather than Info, so the exam id resolves even when Info
                // was never set or deserialized.
                return new ExamDataStreamerJobStatus(AccessCode, ImportInfo.ExamId, 0, (double)Progress / 100d, (TaskStatus)Status,
                    ShortDescriptionResourceKey, ShortDescriptionParams, DetailedDescription);
            }
        }

        /// <summary>
        /// Lazily builds Info when it is null, from FENVEZAFilePath and AccessCode with compression on
        /// and an empty exam id, then stores it so later reads return the same object.
        /// </summary>
        public ExamDataImportInfo ImportInfo
        {
            get
            {
                return Info ?? (Info = new ExamDataImportInfo(null, Guid.Empty, new[] { new ImportFileInfo(FENVEZAFilePath, new[] { Path.GetExtension(FENVEZAFilePath) }) })
                    {
                        AccessCode = AccessCode,
                        Compress = true,
                    });
            }
        }

        #endregion

        /// <summary>
        /// Parameterless constructor for the serializer and for callers that fill the properties
        /// themselves.
        /// </summary>
        public FENVEZATransferInfo()
        {
        }

        /// <summary>
        /// A new job copies its access code and file path from info and always starts as
        /// ReadyForTransfer.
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

            Status = FENVEZATransferStatus.ReadyForTransfer;
        }
    }
}
