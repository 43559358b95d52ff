using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The prune ranges the reader saved for an exam data file, kept next to it as
    /// "&lt;data file&gt;.pruneinfo". Disposing deletes the file when DeleteFile is set.
    /// </summary>
    [DataContract]
    public class PruneInfoFile : IDisposable
    {
        private const string _Extension = ".pruneinfo";

        private string _filePath;

        [DataMember]
        public string LocalDataFilePath { get; set; }

        [DataMember]
        public PruneInfo2[] PruneInfos { get; set; }

        public bool DeleteFile { get; set; }

        public static void SaveFile(string localDataFilePath, IEnumerable<PruneInfo2> pruneInfos)
        {
            var file = new PruneInfoFile { LocalDataFilePath = localDataFilePath, PruneInfos = pruneInfos.ToArray() };
            using (var stream = File.Create(localDataFilePath + _Extension))
            {
                new DataContractSerializer(typeof(PruneInfoFile)).WriteObject(stream, file);
            }
        }

        /// <summary>
        /// Null when the data file has no prune info file.
        /// </summary>
        public static PruneInfoFile LoadFile(string localDataFilePath)
        {
            string path = localDataFilePath + _Extension;
            if (!File.Exists(path))
            {
                return null;
            }
            using (var stream = File.OpenRead(path))
            {
                var file = (PruneInfoFile)new DataContractSerializer(typeof(PruneInfoFile)).ReadObject(stream);
                file._filePath = path;
                return file;
            }
        }

        public void Dispose()
        {
            if (DeleteFile && _filePath != null && File.Exists(_filePath))
            {
                File.Delete(_filePath);
            }
        }
    }
}
