/*
 * Keeps the realtime exam thumbnails and lets only one unpinned thumbnail use the common acquire
 * container at a time: when a thumbnail becomes unpinned, every other unpinned one is told to
 * release it. CalculateViewSize is raised after collection changes and unpin changes so that the
 * view can lay itself out again. The status message only reports the fetch and no-exam states.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Localization;
using Toolbox.Utils;

namespace ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays
{
    public class DisplayRealtimeViewModel : DisplayViewModel<ThumbnailRealtimeViewModel>
    {
        public bool HasUnpinned => Thumbnails.Any(x => x.IsUnpinned); 
        public bool HasOnAnotherScreen => Thumbnails.Any(x => x.OnAnotherScreen); 
        public bool HasThumbnails => Thumbnails.Any();
        
        /// <summary>
        /// True when at least one thumbnail is unpinned and none is on another screen.
        /// </summary>
        public bool IsCommonAcquireContainerUsed => HasUnpinned && !HasOnAnotherScreen;

        /// <summary>
        /// Raised with empty arguments. It fires after thumbnails are added, removed or cleared,
        /// and after any thumbnail's IsUnpinned changes.
        /// </summary>
        public event EventHandler CalculateViewSize;
        
        /// <summary>
        /// Before the first refresh this gives the fetch message, with an empty list the no-exams
        /// message, and otherwise an empty string.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                if (!_wasFirstExamsFetch)
                    return Strings.TeamMonitorFetchStatusMessageString;
                
                if (!Thumbnails.Any())
                    return Strings.TeamMonitorNoExamsStatusMessageString;

                return string.Empty;
            }
        }
        
        public DisplayRealtimeViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            MonitoringType = MonitoringDataTypeEnum.RealTime;
        }

        protected override void ThumbnailsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing thumbnails changes both the layout and these two derived
            // properties.
            base.ThumbnailsOnCollectionChanged(sender, e);
            CalculateViewSize?.Invoke(this, EventArgs.Empty);
            _SendPropertyChanged(nameof(StatusMessage));
            _SendPropertyChanged(nameof(HasThumbnails));
        }

        public override void RefreshExams(MonitoringExamsInfo monitoringExams)
        {
            base.RefreshExams(monitoringExams);
            _SendPropertyChanged(nameof(StatusMessage));
        }

        protected override ThumbnailRealtimeViewModel CreateThumbnail()
        {
            var thumbnail = new ThumbnailRealtimeViewModel(MainViewModel, this);
            thumbnail.PropertyChanged += _ThumbnailOnPropertyChanged;
            return thumbnail;
        }
        
        private void _ThumbnailOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Example: A is unpinned and B then unpins, so A.ReleaseCommonContainer runs. When
                // B pins again the loop is skipped, but HasUnpinned and the layout are still
                // refreshed.
                if (e.PropertyName == nameof(ThumbnailRealtimeViewModel.IsUnpinned))
                {
                    if (sender is ThumbnailRealtimeViewModel thumbModel && thumbModel.IsUnpinned)
                    {
                        foreach (var thumbnail in Thumbnails)
                        {
                            if (thumbnail != thumbModel && thumbnail.IsUnpinned)
                                thumbnail.ReleaseCommonContainer();
                        }
                    }
                    
                    _SendPropertyChanged(nameof(HasUnpinned));
                    CalculateViewSize?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failing release does not reach
                // the code that raised the property change.
                _Logger.Error(ex);
            }
            
        }
    }
}
