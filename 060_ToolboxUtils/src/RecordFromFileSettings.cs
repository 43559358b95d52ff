using System;
using System.IO;
using System.Xml.Serialization;

namespace Toolbox.Utils
{
    /// <summary>
    /// Keeps the "record from file" choice (the exam to replay instead of an amplifier, and whether
    /// to use it) in an XML file shared by the recorder service and the amplifiers.
    /// </summary>
    public class RecordFromFileSettings
    {
        private static readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenmerio", "Config", "RecordFromFile.xml");

        /// <summary>
        /// The stored choice; an empty model (not in use) when none was stored.
        /// </summary>
        public RecordFromFileModel ReadExamInfo()
        {
            if (!File.Exists(_path))
                return new RecordFromFileModel();
            using (FileStream stream = File.OpenRead(_path))
                return (RecordFromFileModel)new XmlSerializer(typeof(RecordFromFileModel)).Deserialize(stream);
        }

        public void WriteExamInfo(RecordFromFileModel examInfo)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            using (FileStream stream = File.Create(_path))
                new XmlSerializer(typeof(RecordFromFileModel)).Serialize(stream, examInfo);
        }

        /// <summary>
        /// Answers the service's liveness check.
        /// </summary>
        public bool isAlive()
        {
            return true;
        }
    }
}
