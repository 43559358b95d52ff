/*
 * Loads and writes a modality's client settings through ModalityXmlFileHelper. LoadFile copies the
 * application paths of the record, review and import nodes, plus three bits of the record node's
 * flags, into properties. Save opens the file again, writes those values back and merges the three
 * bits into the stored flags. Save needs no prior LoadFile, because it opens fileName itself.
 */
using System;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// Edits a modality's client settings file (.modality): the programs that record, review and
    /// import exams of that modality.
    /// </summary>
    public class ModalityFileViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by LoadFile and Save; each call opens the given file in it before touching the
        /// nodes.
        /// </summary>
        private readonly ModalityXmlFileHelper _helper;
        private string _recordApplication;
        private string _reviewApplication;
        private string _importApplication;
        private bool _isImportSettingsAvailable;
        private bool _isStandaloneAcquisition;

        public ModalityFileViewModel(bool isAcquire)
        {
            _helper = new ModalityXmlFileHelper(isAcquire);
        }

        public string RecordApplication
        {
            get { return _recordApplication; }
            set { _recordApplication = value; _SendPropertyChanged("RecordApplication"); }
        }

        public string ReviewApplication
        {
            get { return _reviewApplication; }
            set { _reviewApplication = value; _SendPropertyChanged("ReviewApplication"); }
        }

        public string ImportApplication
        {
            get { return _importApplication; }
            set { _importApplication = value; _SendPropertyChanged("ImportApplication"); }
        }

        public bool IsImportSettingsAvailable
        {
            get { return _isImportSettingsAvailable; }
            set { _isImportSettingsAvailable = value; _SendPropertyChanged("IsImportSettingsAvailable"); }
        }

        public bool IsStandaloneAcquisition
        {
            get { return _isStandaloneAcquisition; }
            set { _isStandaloneAcquisition = value; _SendPropertyChanged("IsStandaloneAcquisition"); }
        }

        /// <summary>
        /// The modality the file belongs to.
        /// </summary>
        public Modality Modality { get; set; }

        /// <summary>
        /// The record program's import flags: import the exam when recorded, import it while it records (online),
        /// FENVEZA data only (no video).
        /// </summary>
        public bool ImportOnRecord { get; set; }
        /// <summary>
        /// Unlike the application paths, the three flag properties are plain auto-properties and
        /// raise no change notification when LoadFile sets them.
        /// </summary>
        public bool OnlineImport { get; set; }
        public bool FENVEZAOnly { get; set; }

        /// <summary>
        /// False when there is no such file yet.
        /// </summary>
        public bool LoadFile(string fileName)
        {
            // Returns before Open, so all properties keep whatever values they had.
            if (!_helper.Exists(fileName))
                return false;
            _helper.Open(fileName);
            RecordApplication = _helper.RecordNode.ApplicationPath;
            ReviewApplication = _helper.ReviewNode.ApplicationPath;
            ImportApplication = _helper.ImportNode.ApplicationPath;
            // Flags is an int. Only the three bits below are read; any others stay in the file and
            // are preserved by Save.
            var flags = (ModalityFlags)_helper.RecordNode.Flags;
            ImportOnRecord = flags.HasFlag(ModalityFlags.ImportOnRecord);
            OnlineImport = flags.HasFlag(ModalityFlags.OfflineOrOnlineImport);
            FENVEZAOnly = flags.HasFlag(ModalityFlags.FENVEZAOnly);
            return true;
        }

        public void Save(string fileName)
        {
            _helper.Open(fileName);
            _helper.RecordNode.ApplicationPath = RecordApplication;
            _helper.ReviewNode.ApplicationPath = ReviewApplication;
            _helper.ImportNode.ApplicationPath = ImportApplication;
            // Clears just the three editable bits and keeps the rest. Example: the file stores
            // ImportOnRecord plus some other flag X, and the user unticks ImportOnRecord and ticks
            // FENVEZAOnly. This line leaves X, the next line adds FENVEZAOnly, and X | FENVEZAOnly
            // is written.
            var flags = (ModalityFlags)_helper.RecordNode.Flags & ~(ModalityFlags.ImportOnRecord | ModalityFlags.OfflineOrOnlineImport | ModalityFlags.FENVEZAOnly);
            _helper.RecordNode.Flags = (int)(flags | (ImportOnRecord ? ModalityFlags.ImportOnRecord : 0) | (OnlineImport ? ModalityFlags.OfflineOrOnlineImport : 0) | (FENVEZAOnly ? ModalityFlags.FENVEZAOnly : 0));
            _helper.Save();
        }
    }
}
