/*
 * Runs an exam refresh as three steps in a fixed order: remove obsolete thumbnails, update the
 * existing ones, then create new ones. The generic layer keeps an observable thumbnail collection
 * matched to incoming exams by ExamId, and adds and removes items through the application
 * dispatcher. An InspectionAdded event from any thumbnail is raised again with the display as
 * sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using log4net;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays
{
    public abstract class DisplayViewModel : TeamMonitorViewModelBase
    {
        /// <summary>
        /// The logger is named after the runtime type, so subclasses log under their own names.
        /// </summary>
        protected ILog _logger;

        /// <summary>
        /// Stays false until the first RefreshExams call. Subclass status messages read it.
        /// </summary>
        protected bool _wasFirstExamsFetch;

        public MonitoringDataTypeEnum MonitoringType;

        public event EventHandler InspectionAdded;

        protected DisplayViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            _logger = LogManager.GetLogger(GetType());
        }

        protected abstract void _RemoveObsolete(MonitoringExamsInfo monitoringExams);

        protected abstract void _UpdateExisting(MonitoringExamsInfo monitoringExams);

        protected abstract void _CreateNew(MonitoringExamsInfo monitoringExamsInfo);

        public virtual void RefreshExams(MonitoringExamsInfo monitoringExams)
        {
            // The flag is set before the steps, so even an empty exam list counts as fetched.
            _wasFirstExamsFetch = true;
            // Removing first means the update and create steps see only surviving thumbnails.
            // Creating last means new thumbnails get InitExamData but not a second UpdateExamData.
            _RemoveObsolete(monitoringExams);
            _UpdateExisting(monitoringExams);
            _CreateNew(monitoringExams);
        }

        protected void RaiseInspectionAdded(object sender, EventArgs args)
        {
            InspectionAdded?.Invoke(sender, args);
        }
    }

    public abstract class DisplayViewModel<T> : DisplayViewModel where T : ThumbnailViewModel
    {
        public ObservableCollection<T> Thumbnails { get; set; }

        protected DisplayViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            Thumbnails = new ObservableCollection<T>();
            Thumbnails.CollectionChanged += ThumbnailsOnCollectionChanged;
        }

        protected abstract T CreateThumbnail();

        protected virtual void ThumbnailsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        protected override void _RemoveObsolete(MonitoringExamsInfo monitoringExams)
        {
            // The loop runs backwards so that removing index i does not shift entries not yet
            // visited. The Invoke call is synchronous, so the lambda sees the current i, and the
            // thumbnail is disposed before it is removed.
            for (var i = Thumbnails.Count - 1; i >= 0; i--)
            {
                if (!monitoringExams.MonitoringExams.Any(x => x.ExamId == Thumbnails[i].ExamId))
                {
                    Thumbnails[i].Dispose();
                    Application.Current.Dispatcher?.Invoke(() => { Thumbnails.Remove(Thumbnails[i]); });
                }
            }
        }

        protected override void _UpdateExisting(MonitoringExamsInfo monitoringExams)
        {
            foreach (var thumbnail in Thumbnails)
            {
                // SingleOrDefault throws if two incoming exams share an ExamId, so ids must be
                // unique in the list.
                var exam = monitoringExams.MonitoringExams.SingleOrDefault(x => x.ExamId == thumbnail.ExamId);
                if (exam != null)
                    thumbnail.UpdateExamData(exam, monitoringExams.MaxInspectionInterval);
            }
        }

        protected override void _CreateNew(MonitoringExamsInfo monitoringExamsInfo)
        {
            foreach (var monitoringExam in monitoringExamsInfo.MonitoringExams)
            {
                var existing = Thumbnails.FirstOrDefault(x => x.ExamId == monitoringExam.ExamId);
                if (existing != null)
                {
                    existing.HighlightThumbnail = existing.HighlightThumbnail;
                }
                else
                {
                    var thumbnail = CreateThumbnail();
                    // Listeners receive the display as sender and empty arguments, whichever
                    // thumbnail raised the event.
                    thumbnail.InspectionAdded += (sender, args) => RaiseInspectionAdded(this, EventArgs.Empty);
                    // The thumbnail is initialised before it enters the collection, so bindings
                    // see its full data when it is added.
                    thumbnail.InitExamData(monitoringExam, monitoringExamsInfo.MaxInspectionInterval);
                    Application.Current.Dispatcher?.Invoke(() => { Thumbnails.Add(thumbnail); });
                }
            }
        }

        /// <summary>
        /// Clear raises CollectionChanged, so subclass collection handlers run during disposal.
        /// </summary>
        public override void Dispose()
        {
            foreach (var thumbnail in Thumbnails)
                thumbnail.Dispose();

            Thumbnails.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Passes the container size change on to every thumbnail, with the original sender and
        /// arguments.
        /// </summary>
        public void _OnAcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (var thumbnail in Thumbnails)
                thumbnail.OnAcquireContainerSizeChanged(sender, e);
        }
    }
}
