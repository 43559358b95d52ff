using System.Linq;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Signum.ViewModels.Video
{
    /// <summary>
    /// The video players of the video view (at most two streams shown side by side); ActiveVideo
    /// is the index of the one the user picked.
    /// </summary>
    public class DualVideoPlayViewModel : MultiVideoPlayViewModel
    {
        private int _activeVideo;

        public DualVideoPlayViewModel(ReaderStateManager state, PatientStateManager proxy) : base(state, proxy)
        {
        }

        public bool HasVideo
        {
            get { return VideoPlayers.Any(); }
        }

        public bool IsPlaying
        {
            get { return ActivePlayer != null; }
        }

        public new bool IsVisible
        {
            get { return IsVideoPanelVisible; }
            set { IsVideoPanelVisible = value; }
        }

        public int ActiveVideo
        {
            get { return _activeVideo; }
            set
            {
                _activeVideo = value;
                _SendPropertyChanged();
            }
        }

        /// <summary>
        /// Builds the players again from the exam's video sync info.
        /// </summary>
        public void RefreshVideo()
        {
            _RefreshVideoSync();
            _SendPropertyChanged(nameof(HasVideo));
        }
    }
}
