/*
 * Holds the inspection data attached to an event marker: a free-text annotation plus four flag
 * sets for amplifier, camera, patient and signal quality status, along with an offline warning
 * flag and a border thickness for display. The parameterless constructor starts an empty comment
 * that can be modified; the other copies the flags and annotation from an event marker and is
 * read-only unless told otherwise. The status setters never replace the stored value outright: a
 * positive value adds its flags and a negative value clears them, so a view can toggle one flag at
 * a time through a single property.
 */
using ralvaTra.Signum.Data;
using System;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public class MonitoringInspectionCommentViewModel : NotifyPropertyChanged
    {
        #region Private variables.............................................
        private string _annotation;
        private AmplifierStatusInspection _amplifierStatus;
        private CameraStatusInspection _cameraStatus;
        private PatientStatusInspection _patientStatus;
        private FENVEZAQualityStatusInspection _FENVEZAQualityStatus;
        private bool _showOfflineWarning;
        private int _borderThickness;
        #endregion Private variables..........................................

        #region Constructor...................................................
        public MonitoringInspectionCommentViewModel()
        {
            CanModify = true;
            BorderThickness = 0;
        }

        /// <summary>
        /// The eventMarker must not be null. Fields are assigned directly, so no change
        /// notifications are raised during construction.
        /// </summary>
        public MonitoringInspectionCommentViewModel(EventMarker eventMarker, bool canModify = false)
        {
            _amplifierStatus = eventMarker.AmplifierStatus;
            _cameraStatus = eventMarker.CameraStatus;
            _patientStatus = eventMarker.PatientStatus;
            _FENVEZAQualityStatus = eventMarker.FENVEZAQualityStatus;
            _annotation = eventMarker.Annotation;
            CanModify = canModify;
        }
        #endregion

        #region Public Properties............................................

        public bool CanModify { get; set; }

        public string Annotation
        {
            get { return _annotation; }
            set
            {
                _annotation = value;
                _SendPropertyChanged("Annotation");
            }
        }

        public AmplifierStatusInspection AmplifierStatus
        {
            get { return _amplifierStatus; }
            set
            {
                // negative value means that the value is to be removed
                // ONLY out of bounds value is sent to remove!
                if (value < 0)
                {
                    // Example: with flags 1 and 4 set, assigning (AmplifierStatusInspection)(-4)
                    // turns into 4 and clears that bit, leaving 1. Assigning 4 sets the bit again.
                    // Assigning 0 changes nothing but still raises the notification.
                    var newValue = (AmplifierStatusInspection)Math.Abs((int)value);
                    _amplifierStatus &= ~newValue;
                }
                else
                    _amplifierStatus |= value;

                _SendPropertyChanged("AmplifierStatus");
            }
        }

        /// <summary>
        /// Same add-or-clear rule as AmplifierStatus: a positive value is ORed in and a negative
        /// value has its absolute bits removed.
        /// </summary>
        public CameraStatusInspection CameraStatus
        {
            get { return _cameraStatus; }
            set
            {
                // negative value means that the value is to be removed
                // ONLY out of bounds value is sent to remove!
                if (value < 0)
                {
                    var newValue = (CameraStatusInspection)Math.Abs((int)value);
                    _cameraStatus &= ~newValue;
                }
                else
                    _cameraStatus |= value;

                _SendPropertyChanged("CameraStatus");
            }
        }

        public PatientStatusInspection PatientStatus
        {
            get { return _patientStatus; }
            set
            {
                // Negative value means that the value is to be removed.
                var absValue = (PatientStatusInspection)(Math.Abs((int)value));
                // absValue is computed before the branch because the rules below depend on which
                // flag was toggled, whatever its direction.
                if (value < 0)
                    _patientStatus &= ~absValue;
                else
                    _patientStatus |= value;

                // Confusing GUI checking for non-standard and artifact states.
                // Deselect non-standard.
                if (!absValue.HasFlag(PatientStatusInspection.NonStandard))
                {
                    // When the toggled flag is anything other than NonStandard and the result now
                    // holds NormalSleep or DrowsyAlert, NonStandard is dropped. For example,
                    // adding NormalSleep while NonStandard is set leaves only NormalSleep. Adding
                    // NonStandard itself skips both rules.
                    if (_patientStatus.HasFlag(PatientStatusInspection.NormalSleep) ||
                        _patientStatus.HasFlag(PatientStatusInspection.DrowsyAlert))
                        _patientStatus &= (PatientStatusInspection)~(int)PatientStatusInspection.NonStandard;
                }
                else if (value < 0 && absValue.HasFlag(PatientStatusInspection.NonStandard))
                    // Also if unchecking non-standard then also artifact should be removed.
                    _patientStatus &= (PatientStatusInspection)~(int)PatientStatusInspection.Artifact;

                _SendPropertyChanged("PatientStatus");
            }
        }

        /// <summary>
        /// Same add-or-clear rule as the other status flags: a negative value clears its absolute
        /// bits and a positive value sets them.
        /// </summary>
        public FENVEZAQualityStatusInspection FENVEZAQualityStatus
        {
            get { return _FENVEZAQualityStatus; }
            set
            {
                // negative value means that the value is to be removed
                // ONLY out of bounds value is sent to remove!
                if (value < 0)
                {
                    var newValue = (FENVEZAQualityStatusInspection)Math.Abs((int)value);
                    _FENVEZAQualityStatus &= ~newValue;
                }
                else
                    _FENVEZAQualityStatus |= value;

                _SendPropertyChanged("FENVEZAQualityStatus");
            }
        }

        public bool ShowOfflineWarning
        {
            get { return _showOfflineWarning; }
            set
            {
                _showOfflineWarning = value;
                _SendPropertyChanged("ShowOfflineWarning");
            }
        }

        public int BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                _borderThickness = value;
                _SendPropertyChanged("BorderThickness");
            }
        }
        #endregion
    }
}
