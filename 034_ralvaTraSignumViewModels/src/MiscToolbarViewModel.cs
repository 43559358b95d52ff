/*
 * Holds the toolbar's show/hide flags for five overview panes, plus pinned, can-pop-up and
 * popped-up flags for three side panels, and raises a change notification for each flag it alters
 * so bound views update. The four popped-up flags work as a group: setting any one of them to true
 * through its property clears the other three, so at most one pop-up is opened that way. Pinning a
 * panel sets that panel's popped-up and can-pop-up flags to the opposite of the pinned value. The
 * constructor writes its defaults straight into the fields and then runs the load step, which goes
 * through the public setters.
 */
using System;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Signum.ViewModels
{

    public class MiscToolbarViewModel : NotifyPropertyChanged
    {

        /// <summary>
        /// Shared state manager. The load step reports exceptions into its Error property, and
        /// Dispose drops the reference.
        /// </summary>
        private SignumStateManager _state;

        /// <summary>
        /// Visibility flags for the five overview panes. Each property notifies and then passes the
        /// new value, with a name built from the Overviews enum, to _SaveControlVisibility.
        /// </summary>
        private bool _isZoomOverviewVisible;
        private bool _isTimeScaleOverviewVisible;
        private bool _isEventsOverviewVisible;
        private bool _isPVCEventsOverviewVisible;
        private bool _isVideoOverviewVisible;
        /// <summary>
        /// True while the overviews are shown as a pop-up. This is one of the four popped-up flags,
        /// and setting any one of them true through its property clears the other three.
        /// </summary>
        private bool _isOverviewsPoppedUp;

        /// <summary>
        /// Each side panel has three flags: pinned, whether a pop-up is allowed, and whether it is
        /// popped up now. The pinned setter sets the other two to the negation of the pinned value.
        /// </summary>
        private bool _isEventPalettePinned;
        private bool _canEventPalettePopup;
        private bool _isEventPalettePoppedUp;

        private bool _isEventListPinned;
        private bool _canEventListPopup;
        private bool _isEventListPoppedUp;

        private bool _isMeasurementToolsPinned;
        private bool _canMeasurementToolsPopup;
        private bool _isMeasurementToolsPoppedUp;

        public MiscToolbarViewModel(SignumStateManager state)
        {
            // Stored first, because the load step at the end of the constructor writes caught
            // exceptions to _state.Error.
            this._state = state;

            // Defaults go into the fields directly, so construction raises no notifications and
            // passes nothing to _SaveControlVisibility.
            _isZoomOverviewVisible = true;
            _isTimeScaleOverviewVisible = true;
            _isEventsOverviewVisible = true;
            this._isPVCEventsOverviewVisible = true;
            _isVideoOverviewVisible = true;
            _isOverviewsPoppedUp = false;

            this._isEventPalettePinned = false;
            this._canEventPalettePopup = true;
            this._isEventPalettePoppedUp = false;

            this._isEventListPinned = true;
            this._canEventListPopup = true;
            this._isEventListPoppedUp = false;

            this._isMeasurementToolsPinned = true;
            this._canMeasurementToolsPopup = true;
            this._isMeasurementToolsPoppedUp = false;

            // Runs last, so its setter calls start from the defaults above. Each setter it uses
            // raises notifications for its own flag.
            this._LoadControlVisibilitiesFromConfig();

        }


        public override void Dispose()
        {
            // Releases the reference to the shared state manager before the base class disposes.
            this._state = null;
            base.Dispose();
        }


        #region OVERVIEWS ...

        public bool IsZoomOverviewVisible
        {
            get { return _isZoomOverviewVisible; }
            set
            {
                _isZoomOverviewVisible = value;

                this._SendPropertyChanged("IsZoomOverviewVisible");

                // Format "D" turns the enum member into its underlying integer as text, so the
                // name passed on is a digit string, not the member's identifier.
                string name = Overviews.ZoomOverview.ToString("D").ToLower();
                this._SaveControlVisibility(value, name);
            }
        }


        public bool IsTimeScaleOverviewVisible
        {
            get { return _isTimeScaleOverviewVisible; }
            set
            {
                _isTimeScaleOverviewVisible = value;

                this._SendPropertyChanged("IsTimeScaleOverviewVisible");

                string name = Overviews.TimeScaleOverview.ToString("D").ToLower();
                this._SaveControlVisibility(value, name);
            }
        }


        public bool IsEventsOverviewVisible
        {
            get { return _isEventsOverviewVisible; }
            set
            {
                _isEventsOverviewVisible = value;

                this._SendPropertyChanged("IsEventsOverviewVisible");

                string name = Overviews.EventsOverview.ToString("D").ToLower();
                this._SaveControlVisibility(value, name);
            }
        }


        public bool IsPVCEventsOverviewVisible
        {
            get { return _isPVCEventsOverviewVisible; }
            set
            {
                // Unlike the other overview setters, this one logs any exception through the class
                // logger and rethrows it unchanged, so callers still see the failure.
                try
                {
                    _isPVCEventsOverviewVisible = value;

                    this._SendPropertyChanged("IsPVCEventsOverviewVisible");

                    string name = Overviews.PVCEventsOverview.ToString("D").ToLower();
                    this._SaveControlVisibility(value, name);
                }
                catch (Exception exc)
                {
                    _logger.Error(exc.ToString());
                    throw;
                }
            }
        }


        public bool IsVideoOverviewVisible
        {
            get { return _isVideoOverviewVisible; }
            set
            {
                _isVideoOverviewVisible = value;

                this._SendPropertyChanged("IsVideoOverviewVisible");

                string name = Overviews.VideoOverview.ToString("D").ToLower();
                this._SaveControlVisibility(value, name);
            }
        }


        public bool IsOverviewsPoppedUp
        {
            get { return _isOverviewsPoppedUp; }
            set
            {
                _isOverviewsPoppedUp = value;

                // Only a true value affects the other panels: it closes the event list, event
                // palette and measurement tools pop-ups. Setting false changes only this flag.
                if (value)
                {
                    this._isEventListPoppedUp = false;
                    this._SendPropertyChanged("IsEventListPoppedUp");

                    this._isEventPalettePoppedUp = false;
                    this._SendPropertyChanged("IsEventPalettePoppedUp");

                    this._isMeasurementToolsPoppedUp = false;
                    this._SendPropertyChanged("IsMeasurementToolsPoppedUp");
                }

                // Notified last, after the other flags have been cleared and reported.
                this._SendPropertyChanged("IsOverviewsPoppedUp");
            }
        }

        #endregion



        public bool IsEventPalettePinned
        {
            get { return this._isEventPalettePinned; }
            set
            {
                // Example: pinning (true) sets popped-up and can-pop-up to false, so a pinned
                // palette cannot float. Unpinning (false) sets both to true, which opens the
                // palette as a pop-up at once.
                this._isEventPalettePinned = value;

                // These fields are written directly rather than through the IsEventPalettePoppedUp
                // setter, so unpinning leaves the other panels' popped-up flags as they are.
                this._isEventPalettePoppedUp = !value;
                this._canEventPalettePopup = !value;

                this._SendPropertyChanged("IsEventPalettePinned");
                this._SendPropertyChanged("CanEventPalettePopup");
                this._SendPropertyChanged("IsEventPalettePoppedUp");

                // Here the name is the enum's integer text with no ToLower call.
                this._SaveControlVisibility(value, PinnableControls.EventPalette.ToString("D"));
            }
        }


        /// <summary>
        /// A plain notifying flag that no other member reads; it only feeds bindings.
        /// </summary>
        public bool CanEventPalettePopup
        {
            get { return this._canEventPalettePopup; }
            set
            {
                this._canEventPalettePopup = value;
                this._SendPropertyChanged("CanEventPalettePopup");
            }
        }


        public bool IsEventPalettePoppedUp
        {
            get { return this._isEventPalettePoppedUp; }
            set
            {
                this._isEventPalettePoppedUp = value;

                // Same grouping as IsOverviewsPoppedUp: a true value closes the other three
                // pop-ups, and false changes only this flag.
                if (value)
                {
                    this._isOverviewsPoppedUp = false;
                    this._SendPropertyChanged("IsOverviewsPoppedUp");

                    this._isEventListPoppedUp = false;
                    this._SendPropertyChanged("IsEventListPoppedUp");

                    this._isMeasurementToolsPoppedUp = false;
                    this._SendPropertyChanged("IsMeasurementToolsPoppedUp");
                }

                this._SendPropertyChanged("IsEventPalettePoppedUp");
            }
        }







        public bool IsEventListPinned
        {
            get { return this._isEventListPinned; }
            set
            {
                // Same pin rule as the event palette: popped-up and can-pop-up both take the
                // negation of the pinned value, written straight to the fields.
                this._isEventListPinned = value;

                this._isEventListPoppedUp = !value;
                this._canEventListPopup = !value;

                this._SendPropertyChanged("IsEventListPinned");
                this._SendPropertyChanged("IsEventListPoppedUp");
                this._SendPropertyChanged("CanEventListPopup");

                this._SaveControlVisibility(value, PinnableControls.EventList.ToString("D"));
            }
        }


        public bool CanEventListPopup
        {
            get { return this._canEventListPopup; }
            set
            {
                this._canEventListPopup = value;
                this._SendPropertyChanged("CanEventListPopup");
            }
        }


        public bool IsEventListPoppedUp
        {
            get { return this._isEventListPoppedUp; }
            set
            {
                _isEventListPoppedUp = value;

                // Opening the event list as a pop-up closes the overviews, event palette and
                // measurement tools pop-ups.
                if (value)
                {
                    this._isOverviewsPoppedUp = false;
                    this._SendPropertyChanged("IsOverviewsPoppedUp");

                    this._isEventPalettePoppedUp = false;
                    this._SendPropertyChanged("IsEventPalettePoppedUp");

                    this._isMeasurementToolsPoppedUp = false;
                    this._SendPropertyChanged("IsMeasurementToolsPoppedUp");
                }

                this._SendPropertyChanged("IsEventListPoppedUp");
            }
        }



        public bool IsMeasurementToolsPinned
        {
            get { return this._isMeasurementToolsPinned; }
            set
            {
                // Pinning closes the measurement tools pop-up and disables it. Unpinning opens it
                // directly without closing the others.
                this._isMeasurementToolsPinned = value;

                this._isMeasurementToolsPoppedUp = !value;
                this._canMeasurementToolsPopup = !value;

                this._SendPropertyChanged("IsMeasurementToolsPinned");
                this._SendPropertyChanged("IsMeasurementToolsPoppedUp");
                this._SendPropertyChanged("CanMeasurementToolsPopup");

                this._SaveControlVisibility(value, PinnableControls.MeasurementTools.ToString("D"));
            }
        }


        public bool CanMeasurementToolsPopup
        {
            get { return this._canMeasurementToolsPopup; }
            set
            {
                this._canMeasurementToolsPopup = value;
                this._SendPropertyChanged("CanMeasurementToolsPopup");
            }
        }


        public bool IsMeasurementToolsPoppedUp
        {
            get { return this._isMeasurementToolsPoppedUp; }
            set
            {
                _isMeasurementToolsPoppedUp = value;

                // A true value closes the overviews, event palette and event list pop-ups, leaving
                // only the measurement tools floating.
                if (value)
                {
                    this._isOverviewsPoppedUp = false;
                    this._SendPropertyChanged("IsOverviewsPoppedUp");

                    this._isEventPalettePoppedUp = false;
                    this._SendPropertyChanged("IsEventPalettePoppedUp");

                    this._isEventListPoppedUp = false;
                    this._SendPropertyChanged("IsEventListPoppedUp");
                }

                this._SendPropertyChanged("IsMeasurementToolsPoppedUp");
            }
        }





        private void _SaveControlVisibility(bool value, string name)
        {
        }


        /// <summary>
        /// Sets three of the four popped-up flags to false through their setters. Each flag ends up
        /// false and raises its notification; because false never touches the other flags, nothing
        /// else changes.
        /// </summary>
        private void _LoadControlVisibilitiesFromConfig()
        {
            try
            {
                IsOverviewsPoppedUp = false;

                IsEventListPoppedUp = false;

                IsEventPalettePoppedUp = false;
            }
            catch (Exception exc)
            {
                // Failures are handed to the shared state manager instead of escaping the
                // constructor.
                this._state.Error = exc;
            }
        }

        /// <summary>
        /// One logger for the whole class, used by the PVC events overview setter.
        /// </summary>
        static ILog _logger = LogManager.GetLogger(typeof(MiscToolbarViewModel));
    }
}
