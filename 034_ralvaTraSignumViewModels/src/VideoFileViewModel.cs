using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The video files of the open exam, by stream and start.
    /// </summary>
    public class VideoFileViewModel : SignumViewModelBase
    {
        public VideoFileViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
            : base(state, data, patientState)
        {
        }

        public List<VideoFile> VideoFiles { get; private set; } = new List<VideoFile>();

        /// <summary>
        /// Reads the files again from the exam's video sync info.
        /// </summary>
        public void Refresh()
        {
            var videoSync = (State as ReaderStateManager)?.VideoSyncInfo;
            VideoFiles = videoSync == null
                ? new List<VideoFile>()
                : videoSync.VideoFiles.OrderBy(v => v.StreamNo).ThenBy(v => v.FENVEZAStart).ToList();
            _SendPropertyChanged(nameof(VideoFiles));
        }
    }
}
