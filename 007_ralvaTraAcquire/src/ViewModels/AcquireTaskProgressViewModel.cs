/*
 * Watches the online transfer of the exam that is being recorded. When the recorder's exam changes
 * while online transfer is on, its id becomes the exam to track. Every 5 seconds a dispatcher
 * timer asks the exam data streamer, off the UI thread, for that exam's job status, and applies
 * the result on the UI thread. The view can then show the job's progress, or flag that no job
 * exists or that no status has come for more than 10 seconds.
 */
using Task = System.Threading.Tasks.Task;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

using log4net;

namespace ralvaTra.Acquire.ViewModels
{
    public class AcquireTaskProgressViewModel : RecorderViewModelBase
    {
        private readonly DispatcherTimer _checkTimeSinceStatusLastUpdatedTimer;
        /// <summary>
        /// Twice the 5-second polling period, so one missed poll alone does not raise the flag.
        /// </summary>
        readonly TimeSpan                _maxTimeSinceLastUpdated = TimeSpan.FromSeconds(10);

        private static ILog _logger = LogManager.GetLogger(typeof(AcquireTaskProgressViewModel));

        /// <summary>
        /// Starts at DateTime.MinValue, so before the first status arrives the gap is always over
        /// the threshold.
        /// </summary>
        private DateTime _statusLastUpdated;

        private StreamerProxy _streamerProxy;

        private ExamDataStreamerJobStatus _currentExamTransferTask;
        private Guid _currentTransferringExamId;
        private bool _tooLongSinceStatusLastUpdated;

        public ExamDataStreamerJobStatus CurrentExamTransferTask
        {
            get => _currentExamTransferTask;
            set
            {
                _currentExamTransferTask = value;
                _SendPropertyChanged(nameof(CurrentExamTransferTask));
                _SendPropertyChanged(nameof(NotTransferringButShouldBe));
            }
        }

        public Guid CurrentTransferringExamId
        {
            get => _currentTransferringExamId;
            set
            {
                // Setting the same id again changes nothing.
                if (value.Equals(_currentTransferringExamId))
                    return;

                _currentTransferringExamId  = value;
                // The job is cleared without a CurrentExamTransferTask notification, so
                // NotTransferringButShouldBe stays true until a tick finds a job for the new exam.
                _currentExamTransferTask    = null;

                _SendPropertyChanged(nameof(CurrentTransferringExamId));
                _SendPropertyChanged(nameof(NotTransferringButShouldBe));
            }
        }

        public bool NotTransferringButShouldBe => CurrentTransferringExamId != Guid.Empty && CurrentExamTransferTask == null;

        public bool TooLongSinceStatusLastUpdated
        {
            get => _tooLongSinceStatusLastUpdated;
            set
            {
                _tooLongSinceStatusLastUpdated = value;
                _SendPropertyChanged(nameof(TooLongSinceStatusLastUpdated));
            }
        }

        public AcquireTaskProgressViewModel(MainViewModel main, RecorderProxy recorder) : base(main, recorder)
        {
            _streamerProxy                  = new StreamerProxy();
            // This DispatcherTimer constructor starts the timer at once, so polling begins with
            // construction.
            _checkTimeSinceStatusLastUpdatedTimer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Background, _CheckTimeSinceStatusLastUpdated, Application.Current.Dispatcher);
        }

        /// <summary>
        /// async void timer handler. Every exception is caught and logged, so a failed poll doesn't
        /// take down the dispatcher.
        /// </summary>
        private async void _CheckTimeSinceStatusLastUpdated(object sender, EventArgs e)
        {
            try
            {
                var newStatus = await _GetExamStatusAsync(CurrentTransferringExamId);

                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CurrentExamTransferTask = newStatus;

                    if (CurrentExamTransferTask != null)
                    {
                        _statusLastUpdated = DateTime.Now;
                        _logger.DebugFormat("Updated online transfer task (Progress = {0:P1}, Status = {1}, Details = {2})", CurrentExamTransferTask.Progress,
                            CurrentExamTransferTask.Status, CurrentExamTransferTask.ShortDescriptionLocalized);
                    }

                    // If a status arrived at T and the next polls return none, the flag is false
                    // at T+5 (5 s is not over 10 s) and true at T+15. With no status ever, the
                    // flag turns true on the first empty poll.
                    TooLongSinceStatusLastUpdated = CurrentTransferringExamId != Guid.Empty &&
                                                    DateTime.Now - _statusLastUpdated > _maxTimeSinceLastUpdated;
                }), Array.Empty<object>());
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Tracking starts only when the Exam property changes to a non-null exam and online
            // transfer is not None.
            if (e.PropertyName == nameof(RecorderProxy.Exam) && RecorderProxy.Exam != null && RecorderProxy.OnlineTransferBehavior != ImportBehavior.None)
            {
                CurrentTransferringExamId = RecorderProxy.Exam.ExamId;
            }

            base._OnRecorderProxyPropertyChanged(sender, e);
        }

        private async Task<ExamDataStreamerJobStatus> _GetExamStatusAsync(Guid examId)
        {
            try
            {
                // An empty id returns null without contacting the streamer.
                if (examId == Guid.Empty)
                    return null;

                return await Task.Run(() =>
                {
                    if (_streamerProxy.PingExamDataStreamer() == false)
                    {
                        _logger.Error("Can't connect to ExamDataStreamer");
                        return null;
                    }

                    var statuses = _streamerProxy.GetJobStatuses();

                    // A null status list or no job with a matching exam id both give null, which
                    // the UI reads as not transferring.
                    return statuses?.FirstOrDefault(x => x.ExamId == examId);
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                return null;
            }
        }

        public override void Dispose()
        {
            // The timer is stopped first so that no new tick starts against the closed streamer
            // proxy.
            _checkTimeSinceStatusLastUpdatedTimer.Stop();

            _streamerProxy.Close();

            base.Dispose();
        }
    }
}
