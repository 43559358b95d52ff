/*
 * Keeps per-machine UI preferences in a data-contract file under the local application data
 * folder. These cover collapsed panels, hidden gridlines, event-list dates, a spike confidence
 * threshold and an import behaviour value. Current loads once under a lock: it opens or creates
 * the file and deserializes it, and if that throws or yields null, it creates defaults and saves
 * them. Setters raise property-changed notifications but never write the file. Changes persist
 * only through Save or through the finalizer of the instance held by Current.
 */
namespace ralvaTra.Patient.Data
{
	using Toolbox.Utils;
	using System;
	using System.IO;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[DataContract]
	public class LocalUIConfiguration : NotifyPropertyChanged
	{
		private const string _currentUserUIConfigFileName = "Patient.User.UI.Config.xml";
		private static object _currentConfigLock = new object();
		private static LocalUIConfiguration _current;

		private static string _currentUserUIConfigFilePath
		{ 
			get
			{
				string machineDataPath = CommonPaths.LocalAppData;
				return Path.Combine(machineDataPath, _currentUserUIConfigFileName);
			}
		}

		public static LocalUIConfiguration Current
		{
			get
			{
				// The lock spans the whole load, so concurrent first callers cannot each build
				// defaults and save them.
				lock (_currentConfigLock)
				{
					if (_current != null)
					{
						return _current;
					}
					try
					{
						// OpenOrCreate leaves an empty file when none exists, so the FileMode.Open
						// used in Save has a file to open.
						using (var fs = new FileStream(_currentUserUIConfigFilePath, System.IO.FileMode.OpenOrCreate))
						{
							_current = _LoadConfig(fs);
						}
					}
					catch
					{
						// Any read or parse failure is discarded and treated as if no
						// configuration existed.
						_current = null;
					}
					if (_current == null)
					{
						_current = new LocalUIConfiguration();
						// Writes the defaults over whatever unreadable content the file held.
						_current.Save();
					}

					return _current;
				}
			}
		}

		bool _isLabelBarCollapsed;
		[DataMember]
		public bool IsLabelBarCollapsed
		{
			get { return _isLabelBarCollapsed; }
			set
			{
				_isLabelBarCollapsed = value;
				this._SendPropertyChanged("IsLabelBarCollapsed");
			}
		}

		bool _isEventPaletteCollapsed;
		[DataMember]
		public bool IsEventPaletteCollapsed
		{
			get { return _isEventPaletteCollapsed; }
			set
			{
				_isEventPaletteCollapsed = value;
				this._SendPropertyChanged("IsEventPaletteCollapsed");
			}
		}

		bool _isPanelCollapsed;
		[DataMember]
		public bool IsPanelCollapsed
		{
			get { return _isPanelCollapsed; }
			set
			{
				_isPanelCollapsed = value;
				this._SendPropertyChanged("IsPanelCollapsed");
			}
		}

		bool _isMinorGridlinesHidden;
		[DataMember]
		public bool IsMinorGridlinesHidden
		{
			get { return _isMinorGridlinesHidden; }
			set
			{
				_isMinorGridlinesHidden = value;
				this._SendPropertyChanged("IsMinorGridlinesHidden");
			}
		}

		bool _isMajorGridlinesHidden;
		[DataMember]
		public bool IsMajorGridlinesHidden
		{
			get { return _isMajorGridlinesHidden; }
			set
			{
				_isMajorGridlinesHidden = value;
				this._SendPropertyChanged("IsMajorGridlinesHidden");
			}
		}

        /// <summary>
        /// A nullable backing field: null, whether unset or absent from the loaded data, reads as
        /// false, and only an explicit true shows the date.
        /// </summary>
        [DataMember]
        private bool? _showDateOnEventList;
        public bool ShowDateOnEventList
        {
            get { return _showDateOnEventList == true; }
            set
            {
                _showDateOnEventList = value;
                this._SendPropertyChanged("ShowDateOnEventList");
            }
        }

		[DataMember]
		private Single? _spikeConfidenceThreshold;
		public Single SpikeConfidenceThreshold
		{
			// Falls back to 0.95 while the stored value is null.
			get { return _spikeConfidenceThreshold ?? 0.95f; }
			set
			{
				_spikeConfidenceThreshold = value;
				this._SendPropertyChanged("SpikeConfidenceThreshold");
			}
		}

		[DataMember]
		private Int32? _acquireImportBehavior;
		public Int32 AcquireImportBehavior
		{
			// Falls back to 0 while the stored value is null; what each number means is not
			// defined in this class.
			get { return _acquireImportBehavior ?? 0; }
			set
			{
				_acquireImportBehavior = value;
				this._SendPropertyChanged("AcquireImportBehavior");
			}
		}

		public LocalUIConfiguration()
		{
			// Each assignment raises PropertyChanged; IsMajorGridlinesHidden keeps its field
			// default of false.
			this.IsEventPaletteCollapsed = false;
			this.IsPanelCollapsed = false;
			this.IsLabelBarCollapsed = false;
			this.IsMinorGridlinesHidden = false;
		}

		/// <summary>
		/// Saves again when the current instance is finalized.
		/// </summary>
		~LocalUIConfiguration()
		{
			// Only the instance held by Current saves on finalization; other instances are dropped
			// without writing.
			if (ReferenceEquals(this, _current))
			{
				this.Save();
			}
		}

		public void Save()
		{
			try
			{
				var data = _DataContractSerialize(this);
				// FileMode.Open needs the file to already exist; any exception, including one from
				// serializing, is swallowed and nothing is written.
				using (var fs = new System.IO.FileStream(_currentUserUIConfigFilePath, System.IO.FileMode.Open))
				{
					// Truncating first means a shorter serialization leaves no trailing bytes from
					// the previous content.
					fs.SetLength(0);
					fs.Write(data, 0, data.Length);
				}
			}
			catch { }
		}

		private static byte[] _DataContractSerialize(LocalUIConfiguration uiconfig)
		{
			return Toolbox.Utils.Tools.DataContractSerialize<LocalUIConfiguration>(uiconfig);
		}

		private static LocalUIConfiguration _LoadConfig(System.IO.FileStream file)
		{
			// Reads the whole stream into one buffer before deserializing.
			byte[] cbytes = new byte[file.Length];
			file.Read(cbytes, 0, cbytes.Length);
			return Toolbox.Utils.Tools.DataContractDeserialize<LocalUIConfiguration>(cbytes);
		}
	}
}
