/*
 * Holds one amplifier input row for the setup grid, and each editable setting raises a change
 * notification when it is set. LabelNameWithSamplingRate is derived from the label and the
 * sampling rate, so the setters of both also announce it. AmplifierInput is a plain property that
 * raises no notification.
 */
using System;
using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class AmplifierSetupInputDataGridItem : NotifyPropertyChanged
    {
        private Guid _id;
        private String _name;
        private Int32 _inputNumber;
        private Int32 _hardwareChannel;
        private String _labelName;
        private String _referenceName;
        private SamplingRateViewModel _samplingRate;
        private Boolean _on;
        private Boolean _dc;

        public Guid ID
        {
            get { return _id; }
            set
            {
                _id = value;
                _SendPropertyChanged("ID");
            }
        }

        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                _SendPropertyChanged("Name");
            }
        }

        public Int32 InputNumber
        {
            get { return _inputNumber; }
            set
            {
                _inputNumber = value;
                _SendPropertyChanged("InputNumber");
            }
        }

        /// <summary>
        /// Indicates a hardware channel number which hardware amplifier needs
        /// to operate the input signal.
        /// </summary>
        public Int32 HardwareChannel
        {
            get { return _hardwareChannel; }
            set
            {
                _hardwareChannel = value;
                _SendPropertyChanged("HardwareChannel");
            }
        }

        public String LabelName
        {
            get { return _labelName; }
            set
            {
                _labelName = value;
                _SendPropertyChanged("LabelName");
                // The combined label text depends on this field, so bound views must also be told
                // that it changed.
                _SendPropertyChanged("LabelNameWithSamplingRate");
            }
        }

        /// <summary>
        /// Returns empty text when no label is set. For a rate named "Common" (any case) it returns
        /// the label alone; otherwise it returns the label plus the rate, so label "C3" with a rate
        /// whose value formats as 256 gives "C3 (256 Hz)". Whenever a label is present, a sampling
        /// rate with a non-null Name is required, because its Name is read without a check.
        /// </summary>
        public String LabelNameWithSamplingRate
        {
            get
            {
                if (String.IsNullOrEmpty(_labelName))
                    return String.Empty;

                return _samplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase)
                    ? _labelName
                    : String.Format("{0} ({1} Hz)", _labelName, _samplingRate.Value);
            }
        }

        public String ReferenceName
        {
            get { return _referenceName; }
            set
            {
                _referenceName = value;
                _SendPropertyChanged("ReferenceName");
            }
        }

        public SamplingRateViewModel SamplingRate
        {
            get { return _samplingRate; }
            set
            {
                _samplingRate = value;
                _SendPropertyChanged("SamplingRate");
                // Also refreshes the combined label text, which depends on the rate's name and
                // value.
                _SendPropertyChanged("LabelNameWithSamplingRate");
            }
        }

        public Boolean On
        {
            get { return _on; }
            set
            {
                _on = value;
                _SendPropertyChanged("On");
            }
        }

        public Boolean DC
        {
            get { return _dc; }
            set
            {
                _dc = value;
                _SendPropertyChanged("DC");
            }
        }

        /// <summary>
        /// Source of the input type details that _GetInputType copies; setting it raises no
        /// notification.
        /// </summary>
        public AmplifierInput AmplifierInput { get; set; }
    }
}
