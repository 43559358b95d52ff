using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ralvaTra.Signum.FileFormats.FENVEZA.ControlBlock;
using ralvaTra.Signum.FileFormats.FENVEZA.DataBlock;
using NkDeviceBlock = ralvaTra.Signum.FileFormats.FENVEZA.DeviceBlock.DeviceBlock;

namespace ralvaTra.Signum.FileFormats.FENVEZA.Files
{
    /// <summary>
    /// One file of the linked chain: every file starts with a device block, then its control block
    /// at 80H. The stream belongs to the caller.
    /// </summary>
    public abstract class FenvezaFileBase
    {
        protected readonly FileStream _stream;

        protected FenvezaFileBase() { }

        protected FenvezaFileBase(FileStream stream)
        {
            _stream = stream;
        }

        public NkDeviceBlock DeviceBlock { get; private set; } = new NkDeviceBlock(null);

        public void ReadDeviceBlock()
        {
            DeviceBlock = new NkDeviceBlock(_stream);
            DeviceBlock.ReadBlockData();
        }
    }

    /// <summary>
    /// ".EEG" file: the first control block lists the second-level control blocks, each of which
    /// lists its data blocks.
    /// </summary>
    public class FenvezaFile : FenvezaFileBase
    {
        public FenvezaFile() { }
        public FenvezaFile(FileStream stream) : base(stream) { }

        public Fenveza1ControlBlock Fenveza1ControlBlock { get; private set; } = new Fenveza1ControlBlock();
        public List<Fenveza2mControlBlock> Fenveza2mControlBlocks { get; } = new List<Fenveza2mControlBlock>();

        public void ReadFenveza1ControlBlock()
        {
            Fenveza1ControlBlock = new Fenveza1ControlBlock(_stream);
            Fenveza1ControlBlock.ReadBlockData();
        }

        public void ReadFenveza2mControlBlocks()
        {
            Fenveza2mControlBlocks.Clear();
            foreach (var blockInfo in Fenveza1ControlBlock.Fenveza2mBlockInfos)
            {
                var controlBlock = new Fenveza2mControlBlock(_stream) { BlockInfoHeader = blockInfo };
                controlBlock.ReadBlockData();
                Fenveza2mControlBlocks.Add(controlBlock);
            }
        }
    }

    /// <summary>
    /// ".PNT" file; PatientDataBlock stays null until a patient block is listed and read.
    /// </summary>
    public class PatientFile : FenvezaFileBase
    {
        public PatientFile() { }
        public PatientFile(FileStream stream) : base(stream) { }

        public PatientControlBlock PatientControlBlock { get; private set; } = new PatientControlBlock();
        public PatientDataBlock PatientDataBlock { get; private set; }

        public void ReadControlBlock()
        {
            PatientControlBlock = new PatientControlBlock(_stream);
            PatientControlBlock.ReadBlockData();
        }

        public void ReadPatientInfoBlock()
        {
            var blockInfo = PatientControlBlock.PatientInfoBlocks.FirstOrDefault();
            if (blockInfo != null)
            {
                PatientDataBlock = new PatientDataBlock(_stream) { BlockInfoHeader = blockInfo };
                PatientDataBlock.ReadBlockData();
            }
        }
    }

    /// <summary>
    /// ".LOG" file: one event table per listed log block.
    /// </summary>
    public class LogFile : FenvezaFileBase
    {
        public LogFile() { }
        public LogFile(FileStream stream) : base(stream) { }

        public LogControlBlock LogControlBlock { get; private set; } = new LogControlBlock();
        public List<LogDataBlock> EventsDataBlocks { get; } = new List<LogDataBlock>();

        public void ReadControlBlock()
        {
            LogControlBlock = new LogControlBlock(_stream);
            LogControlBlock.ReadBlockData();
        }

        public void ReadEventsBlock()
        {
            EventsDataBlocks.Clear();
            foreach (var blockInfo in LogControlBlock.LogBlockInfos)
            {
                var dataBlock = new LogDataBlock(_stream) { BlockInfoHeader = blockInfo };
                dataBlock.ReadBlockData();
                EventsDataBlocks.Add(dataBlock);
            }
        }
    }

    /// <summary>
    /// ".CND" file: first-level control block, then the second-level blocks it lists.
    /// </summary>
    public class CndFile : FenvezaFileBase
    {
        public CndFile() { }
        public CndFile(FileStream stream) : base(stream) { }

        public Cnd1ControlBlock Cnd1ControlBlock { get; private set; } = new Cnd1ControlBlock();
        public List<Cnd2ControlBlock> Cnd2ControlBlocks { get; } = new List<Cnd2ControlBlock>();

        public void ReadCnd1ControlBlock()
        {
            Cnd1ControlBlock = new Cnd1ControlBlock(_stream);
            Cnd1ControlBlock.ReadBlockData();
        }

        public void ReadCnd2ControlBlocks()
        {
            Cnd2ControlBlocks.Clear();
            foreach (var blockInfo in Cnd1ControlBlock.Cnd2BlockInfos)
            {
                var controlBlock = new Cnd2ControlBlock(_stream) { BlockInfoHeader = blockInfo };
                controlBlock.ReadBlockData();
                Cnd2ControlBlocks.Add(controlBlock);
            }
        }
    }

    /// <summary>
    /// ".CMT" file: comments that replace the text of "P_COMMENT" log events.
    /// </summary>
    public class CmtFile : FenvezaFileBase
    {
        public CmtFile() { }
        public CmtFile(FileStream stream) : base(stream) { }

        public CmtControlBlock CmtControlBlock { get; private set; } = new CmtControlBlock();
        public CmtDataBlock CmtDataBlock { get; private set; } = new CmtDataBlock();

        public void ReadControlBlock()
        {
            CmtControlBlock = new CmtControlBlock(_stream);
            CmtControlBlock.ReadBlockData();
        }

        /// <summary>
        /// Reads from where the control block left the stream.
        /// </summary>
        public void ReadDataBlock()
        {
            CmtDataBlock = new CmtDataBlock(_stream);
            CmtDataBlock.ReadBlockData();
        }
    }

    /// <summary>
    /// ".21E" electrode name file of the chain; nothing is read from it.
    /// </summary>
    public class e21File : FenvezaFileBase
    {
    }

    /// <summary>
    /// One recorded video: FilePath is where the list says it lies, FullPath is that path only
    /// when the file exists.
    /// </summary>
    public class NihonVideoFile
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FullPath { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// The video list "&lt;exam name&gt;.vid" next to the exam files: one line per video,
    /// "file name;start;end" with times as "yyyyMMddHHmmss". No list, no video.
    /// </summary>
    public class VideoInfoFile
    {
        public const string VideoListExtension = ".vid";
        private readonly string _directory = "";

        public VideoInfoFile() { }

        public VideoInfoFile(string directory)
        {
            _directory = directory ?? "";
        }

        public List<NihonVideoFile> VideoFiles { get; } = new List<NihonVideoFile>();
        public string ConfigFile { get; private set; }
        public bool HasVideo => VideoFiles.Any(item => !string.IsNullOrEmpty(item.FullPath));

        /// <summary>
        /// Videos are taken as they are; no conversion is done here.
        /// </summary>
        public void ReadVideoFile(bool convertVideo, string examName)
        {
            VideoFiles.Clear();
            var configFile = Path.Combine(_directory, examName + VideoListExtension);
            if (!File.Exists(configFile))
            {
                return;
            }

            ConfigFile = configFile;
            foreach (var line in File.ReadAllLines(configFile).Where(l => l.Trim().Length > 0))
            {
                var parts = line.Split(';');
                var filePath = Path.Combine(_directory, parts[0].Trim());
                VideoFiles.Add(new NihonVideoFile
                {
                    FileName = Path.GetFileName(filePath),
                    FilePath = filePath,
                    FullPath = File.Exists(filePath) ? filePath : "",
                    StartTime = parts.Length > 1 ? FenvezaHelper.GetDateTimeValue(parts[1], DateTimePatterns.yyyyMMddHHmmss) : NihonFenvezaFile.MinDateTime,
                    EndTime = parts.Length > 2 ? FenvezaHelper.GetDateTimeValue(parts[2], DateTimePatterns.yyyyMMddHHmmss) : NihonFenvezaFile.MinDateTime
                });
            }
        }
    }
}
