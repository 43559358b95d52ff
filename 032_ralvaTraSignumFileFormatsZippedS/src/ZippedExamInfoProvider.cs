/*
 * Reads only the StaticInfo.xml entry of a password-protected zipped exam archive and exposes its
 * patient, visit, exam, channel and video details without extracting the recorded data. Open pulls
 * that one entry through Zipper.Unzip and deserializes it into Info. The patient, exam and other
 * info properties read from Info, so they are usable only between a successful Open and Close.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Signum.FileFormats.ZippedSignum
{
    public class ZippedExamInfoProvider : IZippedSignumExamInfoProvider
    {
        private string _filePath;

        /// <summary>
        /// Default archive password, which ZippedSignumDataAccess falls back to when no explicit
        /// password has been set.
        /// </summary>
        public static string Password
        {
            get { return "<zip-password>"; }
        }

        public ZippedSignumStaticInfo Info { get; protected set; }

        public PatientInfo Patient
        {
            get
            {
                return this.Info.Patient;
            }
        }
        public VisitInfo Visit
        {
            get
            {
                return this.Info.Visit;
            }
        }
        public ExamInfo Exam
        {
            get
            {
                return this.Info.Exam;
            }
        }

        public string[] FileList
        {
            get
            {
                // Holds only the archive path given to Open; the files inside the archive are not
                // listed.
                return new string[] { _filePath };
            }
        }
        public string FileName
        {
            get { return this.Info.FENVEZAFileName; }
        }

        public int ChannelCount
        {
            get
            {
                return this.Exam.ChannelCount;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return Tools.FromSeconds(this.Exam.Duration);
            }
        }

        public bool HasVideo
        {
            get
            {
                return this.Info.VideoFiles.Any();
            }
        }

        public bool Open(string path)
        {
            _filePath = path;
            // Extracts just the static-info entry into memory; an archive without that entry
            // yields an empty byte array from Zipper.Unzip.
            var bytes = Zipper.Unzip(path, Password, ZippedSignumStaticInfo.StaticInfoEntryName);
            this.Info = Tools.DataContractDeserialize<ZippedSignumStaticInfo>(bytes);
            return Info != null;
        }

        public void Close()
        {
            // After Close, the Patient, Visit, Exam and other Info-based properties cannot be read
            // until Open is called again.
            this.Info = null;
        }

        public bool IsOnlineImportExam
        {
            get { return Info.IsOnlineImportFile; }
        }
    }
}
