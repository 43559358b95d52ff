/*
 * Bridges a reaction-time test between the UI and the recorder. Stimulate and Reset commands send
 * reaction-time command info through the recorder proxy, and the displayed count and average are
 * updated. The view model registers itself as a post-processor, so Process sees every recorded
 * packet and takes the reaction time from finished response-time markers. The _isrunning flag ties
 * these together: a stimulation sets it, and a completed response, a reset or the exam closing
 * clears it.
 */
using System;
using System.Configuration;
using System.Windows;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class ReactionTimeStimulatorViewModel : RecorderViewModelBase, IProcessor, IDisposable
    {
        #region members

        #region commands

        public Command ResetCommand { get; private set; }
        public Command StimulateCommand { get; private set; }
        public Command ConfigureCommand { get; private set; }

		#endregion

		#region private fields

	    private TimeSpan _averageReactionTime;
	    private int _countStimulations;

        /// <summary>
        /// Set by a counted stimulation and cleared by a finished response marker, a reset or the
        /// exam closing. While it is set, further stimulations still send packets but do not raise
        /// the count.
        /// </summary>
        protected volatile bool _isrunning;

        private bool _showConfig;
        private bool _isVisible;
        private Window _popOut;

		#endregion

        #endregion

        #region properties

        public TimeSpan AverageReactionTime
        {
            get => _averageReactionTime;
            set
            {
                _averageReactionTime = value;
                // Only the formatted property is announced, because that is the one the UI reads.
                _SendPropertyChanged(nameof(AverageReactionTimeFormatted));
            }
        }

        /// <summary>
        /// Uses the Seconds component. For example, 350 ms gives Seconds 0 and shows "350 ms",
        /// while 1.2 s gives Seconds 1 and shows "1.200 s".
        /// </summary>
        public string AverageReactionTimeFormatted =>
            AverageReactionTime.Seconds <= 0 ? $"{AverageReactionTime:fff} ms" : $"{AverageReactionTime:s\\.fff} s";

        public int CountStimulations { 
            get { return _countStimulations; } 
            set { _countStimulations = value;
                _SendPropertyChanged(nameof(StimulationCountFormatted));
            }
        }

        public string StimulationCountFormatted => $"{CountStimulations}";

        public IInfoManager InfoManager { set {} }
        public string PreProcessDefault { get; }
        public TimeSpan Delay { get; set; }
        public TimeSpan LeftMargin { get; set; }
        public bool UpdatePacketSize { get; set; }
        public IProcessor PreProcessor { get; set; }

        public bool ShowConfigure
        {
            get => _showConfig;
            set
            {
                _showConfig = value;
                _SendPropertyChanged(nameof(ShowConfigure));
            }
		}

        #endregion

        #region ctor

        public ReactionTimeStimulatorViewModel(MainViewModel main, Logics.RecorderProxy recorder) : base(main, recorder)
        {
            CountStimulations = 0;

            ResetCommand = new Command(_CanReset, _ExecuteReset);
            StimulateCommand = new Command(_CanStimulate, _ExecuteStimulate);
            // Configure shares the reset predicate, so it is enabled whenever the control is
            // visible.
            ConfigureCommand = new Command(_CanReset, _ExecuteConfigure);

            // Registering here routes recorder packets into Process, which is where reaction times
            // arrive.
            RecorderProxy.AddPostProcessor(this, false);

			MainViewModel.State.ExamClosing += State_ExamClosing;

            // Writes the field directly, so no change notification is raised. A missing or
            // unparsable setting leaves the flag false.
            bool.TryParse(ConfigurationManager.AppSettings["ShowRTSConfig"], out _showConfig);
		}
        
        #endregion

        #region impl

        public bool IsVisible
        {
	        get => _isVisible;
	        set
	        {
		        _isVisible = value;
		        _SendPropertyChanged(nameof(IsVisible));
	        }
        }

        public Window PopOut
        {
	        get => _popOut;
			set
	        {
		        if (_popOut != value)
		        {
			        _popOut = value;
					_SendPropertyChanged(nameof(PopOut));
		        }
	        }
        }

        private void State_ExamClosing()
        {
            CountStimulations = 0;
            AverageReactionTime = TimeSpan.Zero;
            _isrunning = false;
        }

        public bool IsControlVisible { get; set; }

        private bool _CanStimulate()
        {
            // Stimulating needs both a proper recording and a visible control.
            if (!RecorderProxy.IsProperlyRecording)
	            return false;

            return IsControlVisible;
        }

        private void _ExecuteStimulate()
        {
            try
            {
                // Clears the last result so the UI shows zero until this stimulation's response
                // arrives.
                AverageReactionTime = TimeSpan.Zero;
                var info = new ReactionTimeCommandInfo(TimeTools.Now) { Action = ReactionTimeAction.StimulationDisplayed };
                RecorderProxy.SetPacket(new InfoPacket(info));
                // A repeated press before a response sends another packet but counts only once.
                if (!_isrunning)
                {
                    _isrunning = true;
                    ++CountStimulations;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the command never throws back into the
                // UI.
                _Logger.Error(ex);
            }
        }

        private bool _CanReset()
        {
            return IsControlVisible;
        }

        private void _ExecuteReset()
        {
            CountStimulations = 0;
            AverageReactionTime = TimeSpan.Zero;
            var info = new ReactionTimeCommandInfo { Action = ReactionTimeAction.Reset };
            // Unlike the stimulation, which is sent as an InfoPacket with a timestamp, reset and
            // configure go through SetInfo without a time.
            RecorderProxy.SetInfo(info);
            _isrunning = false;
        }

        private void _ExecuteConfigure()
        {
            var info = new ReactionTimeCommandInfo { Action = ReactionTimeAction.Configure };
            RecorderProxy.SetInfo(info);
        }

        public bool Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            // Every packet passes through unchanged, and the method always returns true.
            packetsOut = new IPacket[] { packetIn };

            if (packetIn.PacketType == InfoTypes.EventInfo)
            {
                // Only finished (IsLive false) ResponseTime markers count. The marker's duration
                // replaces the displayed value and is not averaged here.
                if ((((packetIn as InfoPacket)?.Info as EventMarker))?.EventTypeId == EventTypes.ResponseTime
                    && ((((packetIn as InfoPacket)?.Info as EventMarker))?.IsLive) == false)
                {
                    var marker = (packetIn as InfoPacket).Info as EventMarker;
                    AverageReactionTime = marker.Duration;
                    _isrunning = false;
                }
            }
            return true;
        }

        public IPacket[] Pull(DateTime start, TimeSpan duration, TimeSpan leftMargin, TimeSpan delay)
        {
            throw new NotSupportedException();
        }

		#endregion

		/// <inheritdoc />
		public void Push( IPacket packet )
        {
            // Pushed packets take the same path as processed ones, and the output is dropped.
            Process( packet, out var _ );
        }

        /// <inheritdoc />
        public void Reset()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public void AddMargin(DateTime timeIn, TimeSpan durIn, out DateTime timeOut, out TimeSpan durOut)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public byte[] GetData(int dataType, out int originalsize)
        {
            throw new NotSupportedException();
        }

        #region IDisposable

        /// <inheritdoc />
        public override void Dispose()
		{
			// Unsubscribing stops the exam state from keeping this disposed view model alive and
			// calling into it.
			MainViewModel.State.ExamClosing -= State_ExamClosing;
			base.Dispose();
		}

		#endregion
    }
}
