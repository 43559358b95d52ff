/*
 * Shows amplitude values of common-reference FENVEZA traces at a single moment and moves its own
 * play position in sample steps. When a page is rendered in as-recorded mode, it reads a
 * compressed block from the display's supplier, deserializes FloatDataPacket items, and caches
 * them if they start at the page start. _SetPosition then picks a packet for the current position,
 * turns the time offset into a sample index, and copies one sample per included channel into
 * Amplitudes, using the slot table that _MontageReset built together with Azimuth and Longitude.
 * Listeners learn of new coordinates and amplitudes through events. Work happens only while
 * IsVisible is true, and nothing is computed while the review FENVEZA player is playing.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Signum.ViewModels.Logics;
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Windows.Threading;
using Toolbox.Utils;
using Toolbox.Utils.Compression;


namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Shows amplitudes of a common-reference FENVEZA montage at one position and acts as its own
    /// player, stepping one sample per 20 ms tick.
    /// </summary>
    public class AmplitudeMapViewModel : SignumViewModelBase, IPlayer, INotifyPropertyChanged
    {
        #region Fields

        private ReviewDisplayViewModel _displayVM; //we keep our own DisplayVM since we are not referring to it in a "binding"
        /// <summary>
        /// Packets cached for the current page. Null or empty means they must be read again before
        /// amplitudes can be computed.
        /// </summary>
        private FloatDataPacket[] _amplitudeMapData;
        private CompressionLogics _comprssionlogics = new CompressionLogics(10);
        private DateTime _pageStart; // start of the page displayed
        private ValuesWithUnit _scaleItems;
        private LabelCollection _labels;
        /// <summary>
        /// One entry per visible trace: its slot in Azimuth, Longitude and Amplitudes, or -1 when
        /// the trace is left out.
        /// </summary>
        private int[] _fenvezaChannelIndexes;
        private List<string> _activelabels;
        private DateTime _playPosition; // the position that we are "jumping" to
        private Montage _selectedMontage;

        private ValuesWithUnit _contourvalues;
        private ValueWithUnit _selectedScale;
        private ValueWithUnit _selectedCountourInterval;
        private bool _isVisible;
        private int _samplingRate;
        private bool _isPlaying;

        #endregion
        /// <summary>
        /// Azimuth and Longitude are parallel arrays with one entry per included channel.
        /// Amplitudes has the same length once it has been computed.
        /// </summary>
        public double[] Azimuth { get; set; }
        public double[] Longitude { get; set; }
        public float[] Amplitudes { get; set; }

        #region Constructors
        /// <summary>
        /// PageRendered is subscribed only when an exam opens, in State_ExamOpened. The other state
        /// and player events are subscribed here.
        /// </summary>
        public AmplitudeMapViewModel(SignumStateManager state, IDisplayBase display) : base(state)
        {
            _displayVM = display as ReviewDisplayViewModel;
            State.PerspectiveChanged += State_PerspectiveChanged;
            state.ExamOpened += State_ExamOpened;
            State.PlayerManager.Subscribe(this);
            State.PlayerManager.PlayerStopped += PlayerManager_PlayerStopped;
            // The leading NaN becomes the default selection and is labelled with the automatic
            // string.
            double[] values = { double.NaN, 20, 30, 50, 70, 100, 150, 200, 300, 500 };

            _scaleItems = new ValuesWithUnit(values, "µV", nameof(ScaleItems), nameof(SelectedScale));

            _selectedScale = _scaleItems.Items.First();
            _selectedScale.SetName(Localization.Strings.AutomaticString);

            double[] values2 = { double.NaN, 1, 2, 5, 10, 20, 30, 50, 70, 100, 150, 200 };

            _contourvalues = new ValuesWithUnit(values2, "µV", nameof(ContourScaleValues), nameof(SelectedContourInterval));
            // Index 3 of values2 makes 5 µV the default contour interval.
            _selectedCountourInterval = _contourvalues.Items[3];
        }



        #endregion
        #region Properties
        public ValueWithUnit[] ScaleItems { get { return _scaleItems.Items; } }
        public ValueWithUnit[] ContourScaleValues { get { return _contourvalues.Items; } }
        public ValueWithUnit SelectedScale
        {
            get { return _selectedScale; }
            set
            {
                try
                {
                    // Re-selecting the same scale raises neither a property notification nor
                    // ScaleChanged. Any exception from the handlers is logged instead of being
                    // thrown.
                    if (_selectedScale.Equals(value))
                        return;
                    _selectedScale = value;
                    _SendPropertyChanged(nameof(SelectedScale));
                    ScaleChanged(this, new EventArgs());
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex);
                }


            }

        }
        public ValueWithUnit SelectedContourInterval
        {
            get { return _selectedCountourInterval; }
            set
            {
                _selectedCountourInterval = value;
                _SendPropertyChanged(nameof(SelectedContourInterval));
                ContourScaleChanged?.Invoke(this, new EventArgs());

            }
        }

        /// <summary>
        /// After another player stops, a visible map with no cached data recomputes at its last
        /// position, which leads to a page read.
        /// </summary>
        private void PlayerManager_PlayerStopped(object sender, PagerEventArgs e)
        {
            try
            {
                if (!_isVisible || _amplitudeMapData != null)
                    return;

                _SetPosition(_playPosition);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

        }

        public Command StepForwardCommand
        {
            get
            {
                // A new Command is built on every read of this property.
                return new Command(_CanStepForward, _ExecuteStepForward);
            }
        }

        public Command StepBackwardsCommand
        {
            get
            {
                return new Command(_CanStepBackward, _ExecuteStepBackward);
            }
        }

        private void _ExecuteStepBackward()
        {
            try
            {
                _Step(-1);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        private bool _CanStepBackward()
        {
            return true;
        }

        private void _ExecuteStepForward()
        {
            try
            {
                _Step(1);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        private bool _CanStepForward()
        {
            return true;
        }


        #region IPlayer

        /// <summary>
        /// Position reports the last position handed to _SetPosition.
        /// </summary>
        public DateTime Position
        {
            get { return _playPosition; }
        }

        public Guid PlayerId
        {
            get { return PlayerTypes.MapPlayerId; }
        }

        /// <summary>
        /// Speed is fixed at 1, and the setter ignores its value.
        /// </summary>
        public double PlaySpeed
        {
            get { return 1; }
            set { }
        }

        public double RealPlaySpeed
        {
            get { return 1; }
        }

        public PlayStatus PlayStatus
        {
            get { return IsPlaying ? PlayStatus.playing : PlayStatus.paused; }
        }
        public bool IsVisible
        {
            get { return _isVisible; }

            // Becoming visible drops the cached data, takes a fresh duplicate of the display's
            // montage, rebuilds the coordinates and re-evaluates the current position. Becoming
            // hidden keeps all state.
            set
            {
                if (value.Equals(_isVisible))
                    return;

                _isVisible = value;
                if (_isVisible)
                {
                    _amplitudeMapData = null;
                    _selectedMontage = _displayVM.GetMontage().Duplicate() as Montage;
                    _MontageReset();
                    _SetPosition(_playPosition);
                }
                _SendPropertyChanged(nameof(IsVisible));
            }
        }

        public event EventHandler CoordinatesChanged;
        public event EventHandler AmplitudesChanged;
        public event EventHandler ScaleChanged;
        public event EventHandler ContourScaleChanged;


        public event EventHandler<PagerEventArgs> PlayerStarted;
        public event EventHandler<PagerEventArgs> PlayerStopped;
        public bool IsPlaying
        {
            get => _isPlaying;
            // Setting true starts the timer through Play. Setting false goes through StopPlay,
            // which also clears the field and raises the notification.
            set
            {
                _isPlaying = value;
                if (value)
                    Play(PlayStatus.playing, 1);
                else
                    StopPlay();
            }
        }

        #endregion

        #endregion
        #region Logic
        private void State_PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            try
            {
                // Clearing the montage makes the next page render or visibility change rebuild it
                // from the display.
                if (e.Changed.HasFlag(PerspectiveChangedProperties.Montage))
                {
                    _selectedMontage = null;
                }
            }

            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

        }


        /// <summary>
        /// Maps each visible trace to a slot in the coordinate arrays, or -1 when it is not an FENVEZA
        /// channel on the common reference; e.g. traces F3-A1, ECG-A1, C3-A1 give indexes 0, -1, 1.
        /// </summary>
        private void _MontageReset()
        {
            // this function gets called when we get a new montage
            _labels = new LabelCollection(State.ConfigCache.Labels.ToList());
            // _IsValidMontage reads _labels and _activelabels, so both are set before it is
            // called.
            var tracces = _selectedMontage.VisibleTraces.ToList();
            _activelabels = tracces.Select(x => x.ActiveName).ToList();
            var reflabels = tracces.Select(x => x.ReferenceName).ToList();
            List<double> thetas = new List<double>();
            List<double> alphas = new List<double>();
            _fenvezaChannelIndexes = new int[tracces.Count];
            string commonreference = string.Empty;
            if (_activelabels.Count > 0)
            {
                if (_IsValidMontage(out commonreference))
                {
                    for (int i = 0; i < _activelabels.Count; i++)
                    {
                        _fenvezaChannelIndexes[i] = -1;
                        var label = _labels.FindLabel(_activelabels[i]);
                        var montRef = tracces[i].ReferenceName;
                        if (label != null && montRef.Equals(commonreference) && SeriesDescriptions.IsFENVEZA(label.SeriesDescriptionId))
                        {
                            // A slot is the count of coordinates added so far, so slots stay dense
                            // and follow trace order.
                            int index = thetas.Count;
                            _fenvezaChannelIndexes[i] = index;
                            thetas.Add(label.Azimuth);
                            alphas.Add(label.Longitude);
                        }
                    }
                }
            }

            Azimuth = thetas.ToArray();
            Longitude = alphas.ToArray();

           
            _SendCoordinatesChanged();


        }

        private void State_ExamOpened()
        {
            try
            {
                State.PagerManager.PageRendered += PagerManager_PageRendered;

            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Forwards a new player position to SetPosition, which ignores an unchanged position and
        /// DateTime.MinValue.
        /// </summary>
        private void PlayerManager_PlayPositionChanged(object sender, PositionChangedEventArgs e)
        {
            SetPosition(e.NewPosition);
        }

        private void PagerManager_PageRendered(object sender, PagerEventArgs e)
        {
            try
            {
                // Outside as-recorded review mode, the cached data is dropped and the map is not
                // updated.
                if (_displayVM.ReviewMode != ReviewMode.AsRecorded)
                {
                    _amplitudeMapData = null;
                    return;
                }
                // Rebuilds the montage here after a perspective change has cleared it.
                if (_selectedMontage == null)
                {
                    _selectedMontage = _displayVM.GetMontage().Duplicate() as Montage;
                    _MontageReset();
                }
                _SetPagePosition(e.PageStart);

            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }
        /// <summary>
        /// this function will get called when a page is rendered or a scaling change (gain change)
        /// is rendered, we notify the element to "move" to the new position at the new gain
        /// </summary>
        /// <param name="pagePos"></param>
        private void _SetPagePosition(DateTime pagePos)
        {
            // The page start is stored even while hidden, so that becoming visible later can
            // request this page.
            _pageStart = pagePos;

            if (!_isVisible)
                return;

            // if there is a player running
            if (State.PlayerManager.CurrentPlayer != null && State.PlayerManager.CurrentPlayer.PlayerId == PlayerTypes.ReviewFENVEZAPlayerId
                && State.PlayerManager.IsPlaying)
            {
                _amplitudeMapData = null;
                return;
            }
            // With an invalid montage, both coordinates and amplitudes become empty, and listeners
            // are told about both.
            if (!_IsValidMontage(out string commonreference))
            {
                Azimuth = new double[0];
                Longitude = new double[0];
                _amplitudeMapData = null;
                Amplitudes = new float[Azimuth.Length];
                _SendCoordinatesChanged();
                _SendAmplitudesChanged();
                return;
            }

            int size = 0;
            // The supplier returns a compressed buffer together with its size, and it is
            // decompressed before it is deserialized.
            byte[] amplitudes = _displayVM.SelectedSupplier.GetData(1, out size);

            IPacket[] packets = PacketSerializer.Deserialize(_comprssionlogics.Decompress(amplitudes, size), PacketCompression.Decompressed);


            if (packets == null || packets.Length == 0)
            {
                _Logger.Info("Not getting Amplitidue Map data");
                return;
            }

            var fps = packets.Select(x => x as FloatDataPacket).ToArray();
            // A block that does not start at this page start is ignored, and the existing cache is
            // kept.
            if (fps[0].Timestamp != pagePos)
            {
                _Logger.Info("Amplitude ViewModel data not with correct timestamp");
                return;
            }
            _amplitudeMapData = fps;
            // Stores the sampling rate here so _Step can advance even before a position has been
            // evaluated.
            _samplingRate = (int)_amplitudeMapData[0].BaseSamplingRate;
            _SetPosition(_playPosition);

        }

        void _SendCoordinatesChanged()
        {
            if (CoordinatesChanged != null)
                CoordinatesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The montage argument is not used; the field is read instead. More than four FENVEZA traces
        /// on one shared reference are required, so five is the minimum.
        /// </summary>
        private bool _IsCommonReferenceMontage(Montage selectedMontage, out string commonreferenceName)
        {
            commonreferenceName = string.Empty;
            var montageTraces = _selectedMontage.VisibleTraces.ToList();
            if (montageTraces.Count == 0 || _activelabels == null || _activelabels == null)
                return false;
            // if any of the channels have a ref other than the common reference
            // eg. actives do not have the same reference then we return false
            // The refs must all be in the same reference as the actives since we are using the refs as the base of amolitude map

            int count = 0;
            for (int i = 0; i < montageTraces.Count; i++)
            {
                string activeName = montageTraces[i].ActiveName;
                var label = _labels.FindLabel(activeName);
                // Traces whose label is not FENVEZA, or that have no label, are skipped and may
                // use any reference.
                if (label != null && SeriesDescriptions.IsFENVEZA(label.SeriesDescriptionId))
                {
                    var refName = montageTraces[i].ReferenceName;
                    // The first FENVEZA trace's reference becomes the common one, and any later
                    // differing reference fails the check.
                    if (string.IsNullOrEmpty(commonreferenceName))
                        commonreferenceName = refName;

                    if (refName != commonreferenceName)
                        return false;

                    count++;
                }
            }
            return count > 4;
        }

        protected bool _IsValidMontage(out string commonreference)
        {
            commonreference = string.Empty;
            // Returns false when the info manager reports as-recorded mode with no modification,
            // which leaves the map empty in that state.
            if (_displayVM.InfoManager.InAsRecorded && !_displayVM.InfoManager.IsAsRecordedModified)
                return false;

            if (!_IsCommonReferenceMontage(_selectedMontage, out commonreference))
            {
                return false;
            }
            return true;
        }



        #endregion
        /// <summary>
        /// Stops the timer before detaching its handler. State subscriptions are removed only if
        /// State and its PagerManager are present, and this object's own event handlers are
        /// cleared.
        /// </summary>
        public override void Dispose()
        {
            StopPlay();
            if(_playTimer!=null)
            {
                _playTimer.Tick-= _playTimer_Tick;
                _playTimer = null;
            }

            if(State?.PagerManager!=null)
            {
                State.ExamOpened -= State_ExamOpened;
                State.PagerManager.PageRendered -= PagerManager_PageRendered;
                State.PlayerManager.PlayerStopped -= PlayerManager_PlayerStopped;
                State.PlayerManager.Unsubscribe(this);
                State.PerspectiveChanged -= State_PerspectiveChanged;
            }

            ScaleChanged = null;
            AmplitudesChanged = null;
            CoordinatesChanged = null;

            base.Dispose();
        }
        #region IPlayer Members

        DispatcherTimer _playTimer;
        /// <summary>
        /// The direction and speed arguments are not read. The timer is created once and restarted
        /// on later calls, and each tick advances one sample through _Step.
        /// </summary>
        public void Play(PlayStatus direction, double speed)
        {
            try
            {
                PlayerStarted(this, new PagerEventArgs(_playPosition, TimeSpan.Zero));

                if (_playTimer == null)
                {
                    _playTimer = new DispatcherTimer(DispatcherPriority.Normal);
                    // With data at 250 Hz, each 20 ms tick advances the position by 4 ms, so
                    // playback runs nominally at a fifth of real time.
                    _playTimer.Interval = TimeSpan.FromMilliseconds(20);
                    _playTimer.Tick += _playTimer_Tick;
                    _playTimer.Start();
                }
                else
                    _playTimer.Start();
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

        }

       
        private void _playTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                _Step(1);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
        }

        /// <summary>
        /// Moves the play position by the given number of samples.
        /// </summary>
        /// <param name="samples"></param>
        private void _Step(double samples)
        {
            // Before any packet has supplied a sampling rate, steps are ignored, which avoids
            // dividing by zero.
            if (_samplingRate == 0)
                return;
            // Example: one sample at 250 Hz gives (1 / 250) * 1000 = 4 ms. A negative count moves
            // the position backwards.
            _playPosition = _playPosition + TimeSpan.FromMilliseconds((samples / _samplingRate) * 1000);
            // Reports the new position to the player manager with this map as the source, then
            // computes the map itself.
            State.PlayerManager.SetPosition(_playPosition, this, true);
            _SetPosition(_playPosition);

        }
        /// <summary>
        /// Called by the "Caller" of the play process. AmpMap will ignore it, we are
        /// playing "on our own" with the timer (20ms), we send our own playing steps to the caller
        /// (pager) instead.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

        }

        public void Pause()
        {

        }

        public void StopPlay()
        {
            try
            {
                // If playback was never started, StopPlay does nothing and raises no
                // PlayerStopped.
                if (_playTimer == null)
                    return;

                _playTimer.Stop();
                PlayerStopped(this, new PagerEventArgs());

                _isPlaying = false;
                _SendPropertyChanged(nameof(IsPlaying));
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
            

        }

        public void Step(int units)
        {

        }

        public void SetPosition(DateTime position)
        {
            try
            {
                // Repeated positions and DateTime.MinValue are ignored.
                if (position.Equals(_playPosition) || position.Equals(DateTime.MinValue))
                    return;

                _SetPosition(position);

            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }
            

        }

        private void _SetPosition(DateTime position)
        {
            _playPosition = position;
            // Amplitudes is emptied before any early return, so an exit that skips computation
            // leaves no stale values.
            Amplitudes = new float[0];
            if (!_isVisible)
                return;
            // if there is a player running
            if (State.PlayerManager.CurrentPlayer != null && State.PlayerManager.CurrentPlayer.PlayerId == PlayerTypes.ReviewFENVEZAPlayerId
                && State.PlayerManager.IsPlaying)
            {
                _amplitudeMapData = null;
                return;
            }

            if (_amplitudeMapData == null || _amplitudeMapData.Length == 0)
            {
                // With no cached data, an asynchronous read of the current page is requested once
                // the page is known and the montage is valid. Otherwise listeners get the empty
                // amplitudes.
                if (!DateTime.MinValue.Equals(_pageStart) && _IsValidMontage(out _))
                {
                    _displayVM.SelectedSupplier.ASyncRead(_pageStart, _displayVM.DurationOnPage);


                }
                else
                    _SendAmplitudesChanged();
                return;

            }

            var pk = _amplitudeMapData[0];
            // The packet's item count must match both the visible traces and the slot table. On a
            // mismatch the method returns without notifying, and Amplitudes stays empty.
            if (pk.Count != _selectedMontage.Traces.Count(t => t.Visible))
            {
                _Logger.WarnFormat("The number of traces = {0}, in packet is not the same as the number of traces in the Montage {1}", pk.Items.Count, _selectedMontage.Traces.Count(t => t.Visible));
                return;
            }

            if (pk.Count != _fenvezaChannelIndexes.Length)
            {
                _Logger.ErrorFormat("The number of traces = {0}, in packet is not the same as the number of channel indexes {1}", pk.Items.Count, _fenvezaChannelIndexes.Length);
                return;
            }
            // This mismatch is only logged, and the computation continues.
            if (_fenvezaChannelIndexes.Count(x => x >= 0) != Azimuth.Length)
            {
                _Logger.Error("The size of the channe array to include in amplutude map does not equal the size of the Coordinates array");
            }
            var pkAmplitudesCount = Azimuth.Length;
            Amplitudes = new float[pkAmplitudesCount];
            // Takes the last packet in array order whose timestamp is at or before the position.
            var the_pk = _amplitudeMapData.LastOrDefault(x => x.Timestamp <= position);
            if (the_pk == null)
                return;
            _samplingRate = (int)the_pk.BaseSamplingRate;
            // Example: at 256 Hz, 0.5 s past the packet gives 128.0 + 0.5, cast to 128. 0.51 s
            // gives 130.56 + 0.5, cast to 131.
            int sampleIndex = (int)(((position - the_pk.Timestamp).TotalSeconds * _samplingRate) + 0.5); // round up
            if (sampleIndex < 0)
                return;

            var firstFENVEZAPacketItem = the_pk.FirstOrDefault(x => SeriesDescriptions.IsFENVEZA(x.SeriesDescriptionId) && x.Samples.Length > 0);
            // The first non-empty FENVEZA item bounds the sample index; positions past the data's end
            // leave all amplitudes at zero.
            if (pkAmplitudesCount > 0 && sampleIndex < firstFENVEZAPacketItem.Count)
            {
                for (int i = 0; i < the_pk.Count; i++)
                {
                    var serie = the_pk[i];
                    // Empty series have no sample to read.
                    if (serie.Count == 0)
                        continue;
                    int montageIndex = _fenvezaChannelIndexes[i];
                    if (montageIndex < 0)
                        continue;
                    // The sample is stored in the channel's dense slot, which lines it up with
                    // Azimuth and Longitude.
                    Amplitudes[montageIndex] = serie[sampleIndex];
                }
            }
            _SendAmplitudesChanged();
        }


        void _SendAmplitudesChanged()
        {
            if (AmplitudesChanged != null)
                AmplitudesChanged(this, EventArgs.Empty);
        }
        #endregion
        public bool IsAmplitudeMapSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Adds an amplitude map event with zero duration at the current play position. Its context
        /// is the exam context plus the selected scale value, and failures go to State.Error.
        /// </summary>
        public void InsertAmplitudeMapEvent()
        {
            try
            {
                var ev = new EventMarker(_playPosition, TimeSpan.Zero, EventTypes.AmplitudeMap, "", null, false);

                ev.Context = _displayVM.GetExamContext();
                ev.Context.AmplitudeMapContext = new AmplitudeMapContext(_selectedScale.Value);
                State.Events.Add(ev);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }



        internal void SetAmplitudeMapContext(AmplitudeMapContext amplitudeMapContext)
        {
            // Goes through the SelectedScale setter, so ScaleChanged fires unless the restored
            // scale equals the current one.
            SelectedScale = new ValueWithUnit(amplitudeMapContext.MinMaxScaleValue, "µV");
        }
    }
}
