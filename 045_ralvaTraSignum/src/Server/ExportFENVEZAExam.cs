/*
 * Exam variant for export that carries options for video, attachments, verification files and
 * overview setup files, and changes two reads. When IncludeVideo is false, a video sync request
 * returns an empty VideoSyncInfo without reading storage. A missing notch frequency info is
 * replaced by one holding the default NotchFrequency, so callers never get null for it.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Server
{
    public class ExportFENVEZAExam : FENVEZAExam
    {
        public bool IncludeVideo { get; set; }
        /// <summary>
        /// Item 1 File Name Path
        /// Item 2 File Name
        /// </summary>
        public Tuple<string, string>[] Attachments { get; set; }
        public string VerificationFilesDirectory { get; set; }
        public List<string> OverviewSetupFiles { get; set; } = new List<string>();
        public ExportFENVEZAExam(Guid instanceId, string assemblyName, string dataAccessClassName,IConfigCache config) 
            : base(instanceId, assemblyName, dataAccessClassName, config)
        {
        }
        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            if (infoType == InfoTypes.VideoSyncInfo && !IncludeVideo)
            {
                return new VideoSyncInfo();
            }
            else
            {
                //base first
                IInfoBase _info = base.ReadInfo(infoType, uniqueId);
                if (infoType == ralvaTra.Patient.Extensions.ExtensionInfoTypes.NotchFrequencyInfo && _info == null)
                {
                    _info = new NotchFrequencyInfo() { NotchFrequency = default(NotchFrequency) };
                }

                return _info;
            }
        }
    }
}
