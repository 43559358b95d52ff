/*
 * Publishes two status values for binding. HasInternet is refreshed by polling a connectivity
 * check every five seconds on a timer. RecordingText copies a string property from whatever
 * object's PropertyChanged event is routed to OnPropertyChanged, where the property is chosen by
 * RecordingTextPropertyName. The timer starts in the constructor and runs until Dispose stops and
 * releases it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Timers;
using System.Windows;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
  public class StatusIndicatorsViewModel : RecorderViewModelBase, IDisposable
    {
        private Timer _checkInternetTimer;
        private bool _hasInternet;

        public bool HasInternet
        {
            get
            {
                return _hasInternet;
            }
            set
            {
                _hasInternet = value;
                _SendPropertyChanged("HasInternet");
            }
        }

        private string _recodringText;
        /// <summary>
        /// While this is empty, OnPropertyChanged ignores every event, so RecordingText keeps its
        /// last value.
        /// </summary>
        public string RecordingTextPropertyName = string.Empty;

        public StatusIndicatorsViewModel(MainViewModel main, RecorderProxy recorder)
            : base(main, recorder)
        {
            _StartCheckInternetTimer();
        }

        private void _StartCheckInternetTimer()
        {
            // The interval is 5000 ms and the first check runs only after the first interval, so
            // HasInternet reads false for about five seconds after construction.
            _checkInternetTimer = new Timer(5000);
            _checkInternetTimer.AutoReset = true;
            // Elapsed is raised on a thread-pool thread, so the HasInternet change notification is
            // raised off the UI thread.
            _checkInternetTimer.Elapsed += (sender, e) => { _UpdateHasInternet(); };
            _checkInternetTimer.Enabled = true;
            _checkInternetTimer.Start();
        }

        private void _UpdateHasInternet()
        {
            int dwFlags;
            // Only the boolean result is used. The flags returned through dwFlags are discarded.
            HasInternet = Tools.InternetGetConnectedState(out dwFlags, 0);
        }

        public string RecordingText
        {
            get
            {
                return _recodringText;
            }
            set
            {
                _recodringText = value;
                _SendPropertyChanged("RecordingText");
            }
        }

        /// <summary>
        /// Has the PropertyChangedEventHandler signature, so it can be attached to another object's
        /// PropertyChanged event. It acts only when the event names exactly the configured
        /// property, and then reads that property's current value by reflection.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(RecordingTextPropertyName) && e.PropertyName == RecordingTextPropertyName)
            {
                PropertyInfo pc = sender.GetType().GetProperty(e.PropertyName);
                if (pc != null)
                {
                    // A value that is not a string becomes null through the 'as' cast. A property
                    // that cannot be found on the sender leaves RecordingText unchanged.
                    RecordingText = pc.GetValue(sender, null) as string;
                }
            }
        }

        private void _StopTimers()
        {
            _checkInternetTimer.Stop();
            _checkInternetTimer.Dispose();
            _checkInternetTimer = null;
        }

        /// <summary>
        /// The polling timer is stopped before the base class is disposed, so no later tick sets
        /// HasInternet on a disposed object.
        /// </summary>
        public override void Dispose()
        {
            _StopTimers();
            base.Dispose();
        }
    }
}
