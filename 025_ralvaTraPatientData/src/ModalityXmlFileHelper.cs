/*
 * Reads and writes a per-system XML file that holds four application nodes (review, record, import
 * and remote control), stored as a serialized ModalityNode array. Open resolves a relative name
 * under the system root. If the file is missing, Open first copies a template of the same name
 * from the common client folder or, failing that, writes a fresh file with default prefixes, then
 * deserializes it and picks out each node by its name. The four node properties are the shared
 * state: callers edit them after Open, and Save writes them back to the path Open resolved. Open
 * logs any failure and rethrows it as an XmlException.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    public class ModalityXmlFileHelper
    {
        /// <summary>
        /// Full path resolved by Open and reused by Save, so Save needs a prior Open.
        /// </summary>
        private string _path;
        /// <summary>
        /// Decides which root relative names resolve against; see _Root.
        /// </summary>
        protected bool _isAcquireSystem;
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ModalityXmlFileHelper));
        public static string ModalityFileNameExtension = ".modality";

        public ModalityXmlFileHelper(bool isAcquire)
        {
            _isAcquireSystem = isAcquire;
        }

        public static string NicOneExamtype { get { return "NicOne"; } }
        public static string NicOneRecorderName { get { return "Recorder"; } }
        /// <summary>
        /// These four names tag the nodes that CreateEmptyFile writes, and Open matches on them
        /// with Single, so each must stay unique and unchanged for existing files to load.
        /// </summary>
        public static string ReviewNodeName { get { return "ReviewApplicationNode"; } }
        public static string RecordNodeName { get { return "RecordApplicationNode"; } }
        public static string ImportNodeName { get { return "ImportApplicationNode"; } }
        public static string RemoteControlNodeName { get { return "RemoteControlApplicationNode"; } }


        /// <summary>
        /// Templates always live in the common client folder, whatever the system type.
        /// </summary>
        static private string _TemplateRoot { get { return CommonPaths.CommonAppDataClient; } }

        /// <summary>
        /// On an acquire system this is the same folder as the template root; otherwise files live
        /// per user under local app data.
        /// </summary>
        private string _Root
        {
            get
            {
                if (_isAcquireSystem)
                {
                    return CommonPaths.CommonAppDataClient;
                }
                return CommonPaths.LocalAppData;
            }
        }

        public void CopyTemplate(string pathOrFileName)
        {
            // Only the file name is used to find the template, so "sub\x.modality" looks up
            // "x.modality" in the template root.
            String fileName = Path.GetFileName(pathOrFileName);
            if (!TemplateExists(fileName))
                throw new InvalidOperationException(String.Format("The specified template ({0}) does not exist", fileName));
            // The copy target is the given path, a name resolving in the system's own root, so on
            // an acquire system source and target are the same file and File.Copy fails.
            File.Copy(Path.Combine(_TemplateRoot, fileName), Path.Combine(_Root, pathOrFileName));
        }

        /// <summary>
        /// Builds the four nodes with shared prefixes, serializes them as one ModalityNode array,
        /// overwrites any existing file and returns the path written. With template true, the file
        /// goes to the template root instead of the system root.
        /// </summary>
        public string CreateEmptyFile(string modalityFileName, Modality selectedModality, bool template = false)
        {
            ModalityNode reviewNode = new ModalityNode();
            reviewNode.NodeName = ReviewNodeName;
            ModalityNode recordNode = new ModalityNode();
            recordNode.NodeName = RecordNodeName;
            ModalityNode importNode = new ModalityNode();
            importNode.NodeName = ImportNodeName;
            ModalityNode remoteControlNode = new ModalityNode();
            remoteControlNode.NodeName = RemoteControlNodeName;

            ModalityNode[] nodes = new ModalityNode[] { reviewNode, recordNode, importNode, remoteControlNode };
            foreach (ModalityNode n in nodes)
            {
                // Null prefixes on the modality fall back to "/R" for exams and to empty strings
                // for patient and visit, replacing the node constructor's defaults.
                n.ExamPre = selectedModality.ExamPre??"/R";
                n.PatientPre = selectedModality.PatientPre??"";
                n.VisitPre = selectedModality.VisitPre ?? "";
            }

            XmlSerializer s = new XmlSerializer(typeof(ModalityNode[]));
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
            s.Serialize(w, nodes);
            ms = (MemoryStream)w.BaseStream;
            UTF8Encoding enc = new UTF8Encoding();
            // A rooted modalityFileName comes through Path.Combine unchanged, which is how Open
            // passes in its already resolved path.
            string path = Path.Combine(_Root, modalityFileName);
            if (template)
                path = Path.Combine(_TemplateRoot, modalityFileName);
            using (FileStream f = File.Open(path, FileMode.Create))
            {
                // GetBuffer can be longer than the data written, so only the first Length bytes go
                // to the file.
                var buffer = ms.GetBuffer();
                f.Write(buffer, 0, (int)ms.Length);
            }
            return path;
        }

        /// <summary>
        /// Relative paths are checked under _Root; rooted paths are checked as given.
        /// </summary>
        public bool Exists(string path)
        {
            string p = "";
            if (!Path.IsPathRooted(path))
                p = _Root;
            return File.Exists(Path.Combine(p, path));
        }

        /// <summary>
        /// Drops any directory part, so only the file name decides whether a template matches.
        /// </summary>
        public static bool TemplateExists(string pathOrFileName)
        {
            return File.Exists(Path.Combine(_TemplateRoot, Path.GetFileName(pathOrFileName)));
        }

        public void Open(string pathOrName)
        {
            try
            {
                if (Path.IsPathRooted(pathOrName))
                    _path = pathOrName;
                else
                    _path = Path.Combine(_Root, pathOrName);
                if (!Exists(_path))//file not exist in _root directory
                {
                    _logger.Info("File does not exist:" + _path);
                    // TemplateExists and CopyTemplate look only at the file name of _path, while
                    // the copy target stays _path itself.
                    if (TemplateExists(_path))
                        CopyTemplate(_path);
                    else
                    {
                        _logger.Info("Template file does nto exist");
                        // The new Modality supplies the prefixes; where they are null,
                        // CreateEmptyFile's fallbacks apply.
                        Modality modality = new Modality();
                        CreateEmptyFile(_path, modality);
                    }
                }

                using (FileStream f = File.Open(_path, FileMode.Open, FileAccess.Read))
                {
                    UTF8Encoding enc = new UTF8Encoding();
                    XmlSerializer s = new XmlSerializer(typeof(ModalityNode[]));
                    var nodes = s.Deserialize(f) as ModalityNode[];
                    // Single throws when a node name is missing or appears twice, for example a
                    // file with two ReviewApplicationNode entries; the catch below turns that into
                    // an XmlException.
                    ReviewNode = nodes.Single(n => n.NodeName == ReviewNodeName);
                    RecordNode = nodes.Single(n => n.NodeName == RecordNodeName);
                    ImportNode = nodes.Single(n => n.NodeName == ImportNodeName);
                    RemoteControlNode = nodes.Single(n => n.NodeName == RemoteControlNodeName);
                }
                // A NicOne recorder node gets OfflineOrOnlineImport added in memory only; the file
                // changes only if Save is called afterwards.
                if (RecordNode.IsNicOneRecorder)
                {
                    // The cast through byte keeps only the low eight flag bits for this check.
                    ModalityFlags flag = (ModalityFlags)(byte)RecordNode.Flags;
                    if (!flag.HasFlag(ModalityFlags.OfflineOrOnlineImport))
                    {
                        // This assignment goes through the Flags setter, so the NicOne/Trackit
                        // exclusivity rule is checked again.
                        RecordNode.Flags |= (int)ModalityFlags.OfflineOrOnlineImport;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Only the message carries over; the original exception and its type are logged
                // here.
                throw new XmlException(ex.Message);
            }
        }

        /// <summary>
        /// Writes the four current nodes back to _path in the fixed order Review, Record, Import,
        /// RemoteControl, replacing the file.
        /// </summary>
        public void Save()
        {
            XmlSerializer s = new XmlSerializer(typeof(ModalityNode[]));
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);

            s.Serialize(w, _AllNodes);

            UTF8Encoding enc = new UTF8Encoding();
            using (FileStream f = File.Open(_path, FileMode.Create))
            {
                var buffer = ms.GetBuffer();
                f.Write(buffer, 0, (int)ms.Length);
                ms.Close();
                w.Close();
            }
        }

        /// <summary>
        /// Built fresh on each read from the four properties, so Save always serializes the current
        /// node objects.
        /// </summary>
        ModalityNode[] _AllNodes { get { return new ModalityNode[] { ReviewNode, RecordNode, ImportNode, RemoteControlNode }; } }

        public ModalityNode ReviewNode { get; private set; }
        public ModalityNode RecordNode { get; private set; }
        public ModalityNode ImportNode { get; private set; }
        public ModalityNode RemoteControlNode { get; private set; }

        [Serializable]
        public class ModalityNode
        {
            /// <summary>
            /// Backing field, so that the Flags setter can reject invalid combinations.
            /// </summary>
            int _flags;
            /// <summary>
            /// XmlSerializer creates nodes through this constructor, so elements missing from a
            /// file keep these defaults; the registry, recorder and extension strings get no
            /// default and stay null.
            /// </summary>
            public ModalityNode()
            {
                NodeName = "";
                ApplicationPath = "";
                Parameters = "";
                Flags = 0;
                Path = "";
                ExamPre = @"/EXAMID=";
                PatientPre = @"/PATIENTID=";
                VisitPre = @"/VISITID=";
            }

            public string NodeName { get; set; }
            public string ApplicationPath { get; set; }
            public string Parameters { get; set; }
            /// <summary>
            /// See ModalityFlags
            /// </summary>
            public int Flags
            {
                get { return _flags; }
                set
                {
                    // Bit 0x01 marks a NicOne recorder and 0x02 a Trackit recorder: the values 1,
                    // 2 and 5 are accepted, but 3 throws. The rule also applies while a file is
                    // deserialized.
                    if ((value & 0x01) == 1 && (value & 0x02) == 0x02)
                    {
                        throw new NotSupportedException("can't have both IsNicOneRecorder and IsTrackitRecorder flags set!");
                    }
                    _flags = value;
                }
            }

            /// <summary>
            /// Used to select modality in open existing dialog
            /// </summary>
            public string Path { get; set; }

            public string ExamPre { get; set; }
            public string PatientPre { get; set; }
            public string VisitPre { get; set; }

            public string RecAreaRegistryKey { get; set; }
            public string RecAreaRegistryValue { get; set; }
            public string IRecorderCommunicatorAssemblyName { get; set; }
            public string IRecorderCommunicatorClassName { get; set; }
            public string ExamDataFileExtension { get; set; }

            [XmlIgnore]
            public bool IsNicOneRecorder { get { return (Flags & 0x01) == 1; } }
            [XmlIgnore]
            public bool IsTrackitRecorder { get { return (Flags & 0x02) == 0x02; } }
            /// <summary>
            /// Derived from ApplicationPath through the static check below and never written to the
            /// XML.
            /// </summary>
            [XmlIgnore]
            public bool IsAcquireRecorder { get { return ModalityXmlFileHelper.IsAcquireRecorder(ApplicationPath); } }
        }

        /// <summary>
        /// Case-insensitive suffix match against three acquire executable names; null or blank
        /// paths return false. For example, a path ending in "FENMERIO.ACQUIRE.ROUTINE.EXE" returns
        /// true.
        /// </summary>
        public static bool IsAcquireRecorder(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && (path.ToLower().EndsWith("fenmerio.acquire.exe")
                || path.ToLower().EndsWith("fenmerio.acquire.pro.exe")
                || path.ToLower().EndsWith("fenmerio.acquire.routine.exe"));
        }
    }
}
