/*
 * The top-level video view model; it owns a DualVideoPlayViewModel and decides which video panels
 * to show from the reader state's video sync info. It refreshes once on the first ExamOpened,
 * which it then unsubscribes from, and again whenever the state raises PropertyChanged with the
 * name "Refresh". Visibility, the active video, HasVideo and IsPlaying are forwarded to or read
 * from the dual model.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.ViewModels;


namespace ralvaTra.Signum.ViewModels.Video
{
    /// <summary>
    /// ViewModel for the video view
    /// </summary>
    public class VideoViewModel : SignumViewModelBase, IDisposable
    {
        
        private DualVideoPlayViewModel _dualVideoPlayViewModel;
        public DualVideoPlayViewModel DualVideoPlayViewModel
        {
            get
            {
                return _dualVideoPlayViewModel;
            }
            set
            {
                _dualVideoPlayViewModel = value;
                _SendPropertyChanged("DualVideoPlayViewModel");
            }
        }

        public bool HasVideo
        {
            // No null check is needed in normal use, because the constructor always creates the
            // dual model.
            get { return DualVideoPlayViewModel.HasVideo; }
        }

        public bool IsPlaying
        {
            get { return DualVideoPlayViewModel.IsPlaying; }
        }

        /// <summary>
        /// The label is the localized video text followed by the panel number, 1 or 2.
        /// </summary>
        public string Video1StringValue { get { return _LoadString("VideoString") + string.Format(" {0}", 1); } }
        public string Video2StringValue { get { return _LoadString("VideoString") + string.Format(" {0}", 2); } }

        private bool _isVisible;

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                // Visibility is also pushed into the dual model, so both views stay in step.
                DualVideoPlayViewModel.IsVisible = value;
                _SendPropertyChanged("IsVisible");
            }
        }

        private bool _isVideo1Visible;
        public bool IsVideo1Visible
        {
            get
            {
                return _isVideo1Visible;
            }
            set
            {
                _isVideo1Visible = value;
                _SendPropertyChanged("IsVideo1Visible");
            }
        }

        private bool _isVideo2Visible;
        public bool IsVideo2Visible
        {
            get
            {
                return _isVideo2Visible;
            }
            set
            {
                _isVideo2Visible = value;
                _SendPropertyChanged("IsVideo2Visible");
            }
        }

        public int ActiveVideo
        {
            get
            {
                return DualVideoPlayViewModel.ActiveVideo;
            }
            set
            {
                DualVideoPlayViewModel.ActiveVideo = value;
                _SendPropertyChanged("ActiveVideo");
            }
        }

        public VideoViewModel(ReaderStateManager state, PatientStateManager proxy)
            : base(state, proxy)
        {
            // The dual model is created before the handlers are subscribed, because both handlers
            // use it.
            DualVideoPlayViewModel = new DualVideoPlayViewModel(state, proxy);
            state.ExamOpened += _ExamOpened;
            state.PropertyChanged += _StatePropertyChanged;
            // Starts with the first video active; the setter passes this to the dual model.
            ActiveVideo = 0;
        }

        private void _StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property name from the state is ignored.
            if (e.PropertyName == "Refresh")
                RefreshVideoSync();
        }

        private void _ExamOpened()
        {
            // The handler unsubscribes first, so only the first exam opening triggers this full
            // refresh; later refreshes come only from the "Refresh" notification.
            State.ExamOpened -= _ExamOpened;
            RefreshVideoSync();
            // The sync info is applied before the dual model reloads its videos.
            DualVideoPlayViewModel.RefreshVideo();
        }

        public void RefreshVideoSync()
        {
            
            var videoSync = ((ReaderStateManager) State).VideoSyncInfo;

            // A null sync info or an empty file list hides the whole view, and the panel flags
            // below then keep their previous values.
            IsVisible = videoSync != null && videoSync.VideoFiles.Any();
            if (videoSync != null)
            {
                // For example, files on streams 0, 0 and 1 give {0, 1}, which shows both panels;
                // files only on stream 3 give one entry, which shows only the first panel.
                var ss = videoSync.VideoFiles.Select(s => s.StreamNo).Distinct().OrderBy(o => o).ToArray();
                IsVideo1Visible = ss.Count() > 0;
                IsVideo2Visible = ss.Count() > 1;
            }
        }

        public void Dispose()
        {
            try
            {
                // Any exception during cleanup is swallowed so that disposal never throws. The
                // steps after a failing one are then skipped.
                State.ExamOpened -= _ExamOpened;
                ((ReaderStateManager) State).PropertyChanged -= _StatePropertyChanged;
                if (DualVideoPlayViewModel != null)
                    DualVideoPlayViewModel.Dispose();
            }
            catch
            {
            }
        }
    }
}
