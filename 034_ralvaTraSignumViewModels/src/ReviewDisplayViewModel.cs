/*
 * Acts as the pager and the player of a review display. Opening an exam creates a review traces
 * supplier, registers it and hooks its DataReady. Seeks from the pager manager or PageSeek go to
 * _Read, which remembers the requested page and starts an asynchronous read. When the supplier
 * reports data, _SupplierDataReady stores the packets, updates the position and page duration, and
 * raises PageRendered. Perspective changes push montage and channel-control info to every supplier
 * and then reload the pager. Play hands paging to the supplier's AutoPage until StopPlay calls
 * Stop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The review display of an open exam. It is the pager and player of the traces: a seek is
    /// sent through the player manager, the page is read asynchronously from the review traces
    /// supplier, and PageRendered goes out once its packets are in.
    /// </summary>
    public class ReviewDisplayViewModel : DisplayViewModelBase, IReviewDisplay, IPlayer, IPager
    {
        /// <summary>
        /// Every supplier here receives each SetInfo, but only SelectedSupplier is read from. Each
        /// exam open adds one more.
        /// </summary>
        private readonly List<IReviewDataSupplier> _suppliers = new List<IReviewDataSupplier>();
        private ReviewMode _reviewMode;
        private bool _eventLayerEnabled;
        /// <summary>
        /// The page most recently requested through _Read, reported by _SupplierDataReady. It is
        /// null until the first read.
        /// </summary>
        private PagerEventArgs _readingPage;
        private TimeSpan _durationOnPage;
        private DateTime _position;
        /// <summary>
        /// Undefined means not playing; IsPlaying compares against it.
        /// </summary>
        private PlayStatus _playStatus = PlayStatus.Undefined;

        public ReviewDisplayViewModel(SignumStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
            // RealPlaySpeed is 1 until Play sets another speed.
            PlaySpeed = 1;
            state.ExamOpened += _ExamOpened;
            state.PerspectiveChanged += _PerspectiveChanged;
            state.PagerManager.SeekToPosition += _PagerManagerSeekToPosition;
            // Registers this display as a player. Dispose unsubscribes it.
            state.PlayerManager.Subscribe(this);
        }

        #region Properties

        public IEnumerable<IReviewDataSupplier> Suppliers
        {
            get { return _suppliers; }
        }

        public IReviewDataSupplier SelectedSupplier { get; private set; }

        /// <summary>
        /// Packets of the page shown.
        /// </summary>
        public IPacket[] Packets { get; private set; }

        public ReviewMode ReviewMode
        {
            get { return _reviewMode; }
            set
            {
                _reviewMode = value;
                _SendPropertyChanged();
            }
        }

        public bool EventLayerEnabled
        {
            get { return _eventLayerEnabled; }
            set
            {
                _eventLayerEnabled = value;
                _SendPropertyChanged();
            }
        }

        /// <summary>
        /// Duration of the page last rendered; zero until the first page is in.
        /// </summary>
        public TimeSpan DurationOnPage
        {
            get { return _durationOnPage; }
        }

        public string PagerName
        {
            get { return "ReviewDisplay"; }
        }

        public Guid PlayerId
        {
            get { return PlayerTypes.ReviewFENVEZAPlayerId; }
        }

        public double PlaySpeed { get; set; }

        public double RealPlaySpeed
        {
            get { return PlaySpeed; }
        }

        public PlayStatus PlayStatus
        {
            get { return _playStatus; }
        }

        public bool IsPlaying
        {
            // Any status other than Undefined counts as playing, whatever direction Play was
            // given.
            get { return _playStatus != PlayStatus.Undefined; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public DateTime Position
        {
            get { return _position; }
        }

        #endregion

        public event EventHandler<PagerEventArgs> PagerSeek;
        public event EventHandler<PagerEventArgs> PageRendered;
        public event EventHandler<PagerEventArgs> PlayerStarted;
        public event EventHandler<PagerEventArgs> PlayerStopped;

        #region Exam and perspective

        /// <summary>
        /// Opens the review traces supplier of the exam and applies the default perspective to it.
        /// </summary>
        protected virtual void _ExamOpened()
        {
            _CreateInfoManager();
            var supplier = State.Reader.NewDataSupplier(DataSupplierTypes.ReviewTracesSupplier, ContextTypes.MontageTypeId.ReviewMontage);
            // Registered and hooked to DataReady before any read is started, so no data event is
            // missed.
            State.RegisterDataSupplier(supplier);
            supplier.DataReady += _SupplierDataReady;
            // Added to the list so that later _SetInfo calls reach this supplier too.
            _suppliers.Add(supplier);
            // Once this is set, _Read, Play and _PerspectiveChanged stop returning early.
            SelectedSupplier = supplier;
            supplier.InfoManager.SetInfo(DisplayInfo);
            // The exam's as-recorded amplifier setups, which the supplier fetched when it was made.
            InfoManager.AmplifierSetupCollection = supplier.InfoManager.AmplifierSetupCollection;
            // Applied only after the supplier is in place, because _PerspectiveChanged ignores
            // changes while SelectedSupplier is null.
            _ApplyDefaultPerspective();
        }

        protected virtual void _ApplyDefaultPerspective()
        {
            State.ApplyPerspective();
        }

        private void _PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            var perspective = e.UpdatedPerspective;
            // Perspective changes that arrive before an exam is open are ignored.
            if (perspective == null || SelectedSupplier == null)
                return;
            if (perspective.Montage != null)
                _SetInfo(perspective.Montage);
            if (perspective.AllChannelControl != null)
                _SetInfo(perspective.AllChannelControl);
            // The current page is read again with the new montage and channel control.
            State.PagerManager.Reload();
        }

        /// <summary>
        /// The info goes to the display's own manager and to every supplier.
        /// </summary>
        protected override void _SetInfo(IInfoBase info)
        {
            base._SetInfo(info);
            foreach (var supplier in _suppliers)
                supplier.InfoManager.SetInfo(info);
        }

        #endregion

        #region Paging

        /// <summary>
        /// Takes the prune events inserted last (with Ctrl held) into the prune preview: while the
        /// preview is shown it is built again from the current events.
        /// </summary>
        public void AddLastPruneEvent()
        {
            var reader = State as ReaderStateManager;
            if (reader == null || !reader.IsInPrunePreviewMode)
                return;
            // Toggling off and then on rebuilds the preview from the current events. A single
            // toggle would only switch the preview off.
            reader.TogglePrunePreview();
            reader.TogglePrunePreview();
        }

        public void SeekToPosition(TimeSpan recordedSeconds)
        {
            SeekToPosition(State.Segments.RecordedSeconds2DateTime(recordedSeconds));
        }

        public void SeekToPosition(DateTime dateTime)
        {
            // The seek is only announced here. _Read runs when PageSeek or the pager manager's
            // seek event leads back to this display.
            PagerSeek?.Invoke(this, new PagerEventArgs(dateTime, DisplayInfo.Duration));
        }

        public void SeekToCenterPosition(DateTime dateTime)
        {
            // With a 10 s page, 12:00:30 becomes a seek to 12:00:25, so the time sits at mid-page.
            SeekToPosition(dateTime - TimeSpan.FromTicks(DisplayInfo.Duration.Ticks / 2));
        }

        public void PageSeek(PagerEventArgs args)
        {
            _Read(args);
        }

        private void _PagerManagerSeekToPosition(object sender, PagerEventArgs e)
        {
            _Read(e);
        }

        /// <summary>
        /// An unset page start or duration (MinValue) keeps the current one; without an open exam
        /// or with an empty page nothing is read.
        /// </summary>
        private void _Read(PagerEventArgs e)
        {
            if (SelectedSupplier == null)
                return;
            // A start of MinValue keeps _PageStart. A duration of MinValue or zero falls back to
            // DisplayInfo.Duration. If no start is known yet, or the duration is not positive,
            // nothing is read.
            var start = e.PageStart == DateTime.MinValue ? _PageStart : e.PageStart;
            var duration = e.PageDuration == TimeSpan.MinValue || e.PageDuration == TimeSpan.Zero ? DisplayInfo.Duration : e.PageDuration;
            if (start == DateTime.MinValue || duration <= TimeSpan.Zero)
                return;
            // The Reload flag of the request is kept with the page.
            _readingPage = new PagerEventArgs(start, duration, e.Reload);
            SelectedSupplier.ASyncRead(start, duration);
        }

        private void _SupplierDataReady()
        {
            // Copied before _AddPackets, so a property-changed handler that starts a new read
            // cannot change which page is reported.
            var page = _readingPage;
            // Packets are taken on every DataReady. Position, duration and PageRendered follow
            // only once a page has been requested through _Read.
            _AddPackets(SelectedSupplier.Current);
            if (page == null)
                return;
            _durationOnPage = page.PageDuration;
            _position = page.PageStart;
            PageRendered?.Invoke(this, page);
        }

        protected virtual void _AddPackets(IPacket[] packets)
        {
            Packets = packets;
            _SendPropertyChanged(nameof(Packets));
        }

        #endregion

        #region Player

        public void Play(PlayStatus direction, double speed)
        {
            if (SelectedSupplier == null)
                return;
            // The direction becomes the play status, and its integer value is handed to AutoPage
            // below.
            _playStatus = direction;
            PlaySpeed = speed;
            // PlayerStarted reports the current page start with the display's page duration.
            PlayerStarted?.Invoke(this, new PagerEventArgs(_PageStart, DisplayInfo.Duration));
            SelectedSupplier.AutoPage(_PageStart, DisplayInfo.Duration, (int)direction);
        }

        public void Pause()
        {
            StopPlay();
        }

        public void StopPlay()
        {
            // Without a running play, Stop is not called and PlayerStopped is not raised.
            if (!IsPlaying)
                return;
            SelectedSupplier?.Stop();
            _playStatus = PlayStatus.Undefined;
            // This reports the duration of the last rendered page, which is zero if none has
            // rendered yet.
            PlayerStopped?.Invoke(this, new PagerEventArgs(_PageStart, _durationOnPage));
        }

        /// <summary>
        /// Moves by whole pages.
        /// </summary>
        public void Step(int units)
        {
            // With a 10 s page and units of -1, this seeks to the page start minus 10 s. The seek
            // goes through SeekToPosition, so it is only announced.
            SeekToPosition(_PageStart + TimeSpan.FromTicks(DisplayInfo.Duration.Ticks * units));
        }

        public void SetPosition(DateTime position)
        {
            // Only the field changes; nothing is read and no event is raised.
            _position = position;
        }

        /// <summary>
        /// Page down/right pages forward, page up/left back; key releases are not handled.
        /// </summary>
        public override bool OnKeyDown(Key key, Key modifier, bool keyDown = true)
        {
            if (!keyDown)
                return false;
            switch (key)
            {
                case Key.PageDown:
                case Key.Right:
                    Step(1);
                    return true;
                case Key.PageUp:
                case Key.Left:
                    Step(-1);
                    return true;
            }
            return false;
        }

        public override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // A positive wheel Delta steps back one page and any other value steps forward.
            // Handled stops other controls from scrolling too.
            Step(e.Delta > 0 ? -1 : 1);
            e.Handled = true;
        }

        #endregion

        public override void Dispose()
        {
            // State may already be null, so the unsubscriptions are skipped in that case.
            var state = State;
            if (state != null)
            {
                state.ExamOpened -= _ExamOpened;
                state.PerspectiveChanged -= _PerspectiveChanged;
                if (state.PlayerManager != null)
                {
                    state.PlayerManager.SeekToPosition -= _PagerManagerSeekToPosition;
                    state.PlayerManager.Unsubscribe(this);
                }
            }
            // DataReady is detached from every supplier before the list is cleared, so no supplier
            // calls back into the disposed display.
            foreach (var supplier in _suppliers)
                supplier.DataReady -= _SupplierDataReady;
            _suppliers.Clear();
            SelectedSupplier = null;
            base.Dispose();
        }
    }
}
