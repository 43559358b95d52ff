/*
 * Keeps seven scale indicator settings and persists them as JSON in the local application data
 * folder. Each setter raises PropertyChanged only when the value changes, and the object listens
 * to its own event. As a result, a change made outside Load starts a background task that waits
 * one second and then writes the whole object. Load reads the file, or writes defaults when it is
 * missing, with _isLoading set so its own assignments start no save. Update copies values through
 * the setters, and read, write and serialization errors are swallowed.
 */
using Task = System.Threading.Tasks.Task;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Toolbox.Utils;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels 
{
    public class ScaleIndicatorProperties : NotifyPropertyChanged
    {
        private double _voltageFromTop;

        private double _secondsFromLeft;

        private double _voltageTickFrequency;

        private double _secondsTickFrequency;

        private double _heightInVoltage;

        private double _lengthInSeconds;

        private int _mode;

        /// <summary>
        /// True only while Load runs; during that time _PropertyChanged ignores changes, so
        /// restoring values does not schedule a save.
        /// </summary>
        private bool _isLoading = false;

        /// <summary>
        /// Holds the pending or last delayed save; a new one is started only when there is none or
        /// the last has run to completion.
        /// </summary>
        private Task _saveTask = null;

        [JsonProperty]
        public double VoltageFromTop
        {
            get
            {
                return _voltageFromTop;
            }
            set
            {
                // The comparison is exact: assigning the current value raises nothing and so
                // schedules no save.
                if (value != _voltageFromTop)
                {
                    _voltageFromTop = value;
                    _SendPropertyChanged("VoltageFromTop");
                }
            }
        }

        [JsonProperty]
        public double SecondsFromLeft
        {
            get
            {
                return _secondsFromLeft;
            }
            set
            {
                if (value != _secondsFromLeft)
                {
                    _secondsFromLeft = value;
                    _SendPropertyChanged("SecondsFromLeft");
                }
            }
        }

        [JsonProperty]
        public double VoltageTickFrequency
        {
            get
            {
                return _voltageTickFrequency;
            }
            set
            {
                if (value != _voltageTickFrequency)
                {
                    _voltageTickFrequency = value;
                    _SendPropertyChanged("VoltageTickFrequency");
                }
            }
        }

        [JsonProperty]
        public double SecondsTickFrequency
        {
            get
            {
                return _secondsTickFrequency;
            }
            set
            {
                if (value != _secondsTickFrequency)
                {
                    _secondsTickFrequency = value;
                    _SendPropertyChanged("SecondsTickFrequency");
                }
            }
        }

        [JsonProperty]
        public double HeightInVoltage
        {
            get
            {
                return _heightInVoltage;
            }
            set
            {
                if (value != _heightInVoltage)
                {
                    _heightInVoltage = value;
                    _SendPropertyChanged("HeightInVoltage");
                }
            }
        }

        [JsonProperty]
        public double LengthInSeconds
        {
            get
            {
                return _lengthInSeconds;
            }
            set
            {
                if (value != _lengthInSeconds)
                {
                    _lengthInSeconds = value;
                    _SendPropertyChanged("LengthInSeconds");
                }
            }
        }

        [JsonProperty]
        public int Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (value != _mode)
                {
                    _mode = value;
                    _SendPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// Copies through the setters, so each differing value raises its own notification and,
        /// outside Load, may schedule the delayed save. A null argument throws.
        /// </summary>
        public void Update(ScaleIndicatorProperties properties)
        {
            VoltageFromTop = properties.VoltageFromTop;
            SecondsFromLeft = properties.SecondsFromLeft;
            VoltageTickFrequency = properties.VoltageTickFrequency;
            SecondsTickFrequency = properties.SecondsTickFrequency;
            HeightInVoltage = properties.HeightInVoltage;
            LengthInSeconds = properties.LengthInSeconds;
            Mode = properties.Mode;
        }

        private string _GetFileName()
        {
            return Path.Combine(CommonPaths.LocalAppData, "ScaleIndicatorProperties.json");
        }

        public void Load()
        {
            _isLoading = true;
            try
            {
                var fileName = _GetFileName();
                // On first run this sets the defaults (1.0 length, 150 height, 0.2 and 20.0 tick
                // steps, zero offsets and mode) and writes them at once with Save, since
                // _isLoading blocks the delayed save.
                if (!File.Exists(fileName))
                {
                    VoltageFromTop = 0.0;
                    SecondsFromLeft = 0.0;
                    Mode = 0;
                    LengthInSeconds = 1.0;
                    HeightInVoltage = 150;
                    SecondsTickFrequency = 0.2;
                    VoltageTickFrequency = 20.0;
                    Save();
                    return;
                }

                var content = File.ReadAllText(fileName);
                // A null result, as Json.NET gives for empty text, leaves the current values
                // unchanged. Malformed JSON throws into the catch below before Update and likewise
                // changes nothing.
                var properties = _FromJson(content);
                if (properties != null)
                {
                    Update(properties);
                }
            }
            catch
            {
                return;
            }
            finally
            {
                // Runs on the early return and after any exception, so later edits autosave again.
                _isLoading = false;
            }
        }

        /// <summary>
        /// Writes synchronously on the calling thread and ignores write errors. If serialization
        /// failed, the file is overwritten with the empty text _ToJson returns.
        /// </summary>
        public void Save()
        {
            var content = _ToJson();
            var fileName = _GetFileName();
            try
            {
                File.WriteAllText(fileName, content);
            }
            catch
            {

            }
        }

        public ScaleIndicatorProperties()
        {
            // Subscribing to its own event is what connects every setter to the autosave path.
            PropertyChanged += new PropertyChangedEventHandler(_PropertyChanged);
        }

        private void _PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isLoading == true)
            {
                return;
            }
            _ChangeDetected();
        }

        private void _ChangeDetected()
        {
            try
            {
                // Coalesces bursts of changes: while a save is sleeping or writing, further
                // changes start nothing, and the pending save serializes whatever state it finds
                // after its delay. For example, changes at 0 s and 0.5 s are both written by one
                // save at about 1 s.
                if(_saveTask == null || _saveTask.Status == TaskStatus.RanToCompletion)
                {
                    _saveTask = new Task(_SaveWithDelay);
                    _saveTask.Start();
                }
            }
            catch
            {

            }
        }

        private void _SaveWithDelay()
        {
            try
            {
                // The one-second wait lets further changes join this save before the state is
                // serialized.
                Thread.Sleep(1000);
                Save();
            }
            catch
            {

            }
        }

        private string _ToJson()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch 
            {
                
            }
            return string.Empty;
        }

        private ScaleIndicatorProperties _FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleIndicatorProperties>(json);
        }
    }
}
