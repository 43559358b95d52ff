/*
 * Describes one file of an import: a new random FileId per instance, its path, and a FileType
 * chosen from the file extension at construction. Equality compares the id, the path and the type,
 * which ExamDataImportInfo relies on to tell whether its file list still matches the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class ImportFileInfo
    {
        public ImportFileInfo(string path, IEnumerable<String> supportedExamDataFileExtensions) {
            FileId = Guid.NewGuid();
            FilePath = path;

            var ext = Path.GetExtension(path);
            // The caller's exam data extensions are checked first, so an extension in that list
            // wins over every later test. The comparison ignores case, and GetExtension includes
            // the leading dot.
            if (supportedExamDataFileExtensions.Count(e => ext.Equals(e, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                FileType = ExamDataFileType.ExamData;
                // A repeated .erd part such as exam_001.erd is treated as an attachment rather
                // than exam data.
                if( _IsParsableERD(path) ) {
                    FileType = ExamDataFileType.Attachment;
                }
                // Only checked in this branch, so a .ovsetup file whose extension is not in the
                // supported list ends up as Attachment.
                if( ext.Equals( ".ovsetup", StringComparison.OrdinalIgnoreCase ) ) {
                    FileType = ExamDataFileType.OvSetup;
                    return;
                }
            }
            else if (ext.Equals(".tev", StringComparison.OrdinalIgnoreCase) ||
                     ext.Equals(".tvx", StringComparison.OrdinalIgnoreCase)) {
                FileType = ExamDataFileType.EventInfo;
                return;
            }
            else if (ext.Equals(".tvs", StringComparison.OrdinalIgnoreCase) ||
                        ext.Equals(".nicsync", StringComparison.OrdinalIgnoreCase))
            {
                FileType = ExamDataFileType.SyncInfo;
                return;
            }
            else if (ext.Equals(".avi", StringComparison.OrdinalIgnoreCase) ||
                     ext.Equals(".wmv", StringComparison.OrdinalIgnoreCase) ||
                     ext.Equals(".mkv", StringComparison.OrdinalIgnoreCase) ||
                     ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase)) {
                FileType = ExamDataFileType.Video;
                return;
            }
            else if (ext.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                FileType = ExamDataFileType.ZipArchive;
                return;
            }
            else if( FixedFileformats.FenmerioFENVEZAZipFormats.Contains( ext, StringComparer.OrdinalIgnoreCase) )
            {
                FileType = ExamDataFileType.ZipArchive;
                return;
            }
            else
            {
                FileType = ExamDataFileType.Attachment;
            }
        }

        /// <summary>
        /// Returns true for a name with a case-sensitive .erd extension whose last four characters
        /// are an underscore followed by three characters that parse as an int. exam_001.erd
        /// passes, while exam.erd and exam_ab1.erd fail. Any exception also gives false.
        /// </summary>
        private bool _IsParsableERD(string path) {
            bool isRepeated = false;
            try {
                var fileName = Path.GetFileNameWithoutExtension( path );

                if( !Path.GetExtension( path ).Equals( ".erd" ) )
                    return false;

                if( fileName.Length < 4 || !fileName.Contains( '_' ) )
                    return false;

                var partTwo = fileName.Substring( fileName.Length - 4, 4 );
                if( !partTwo.StartsWith( "_" ) )
                    return false;

                int repeatNum;
                isRepeated = int.TryParse( partTwo.Substring( 1, partTwo.Length - 1 ), out repeatNum );
            }
            catch {
            }

            return isRepeated;
        }

        [DataMember]
        public Guid FileId { get; set; }

        [DataMember]
        public String FilePath { get; set; }

        [DataMember]
        public ExamDataFileType FileType { get; set; }

        public override bool Equals(object obj) {
            var other = obj as ImportFileInfo;
            if (other == null)
                return false;
            // FilePath is compared case-sensitively here, unlike the extension checks in the
            // constructor.
            if (FileId.Equals(other.FileId) &&
                FilePath.Equals(other.FilePath))
                return FileType.Equals(other.FileType);
            return false;
        }

        public override int GetHashCode() {
            // XOR of the three compared fields, which keeps the hash consistent with Equals.
            return FileId.GetHashCode() ^ FilePath.GetHashCode() ^ FileType.GetHashCode();
        }
    }

}
