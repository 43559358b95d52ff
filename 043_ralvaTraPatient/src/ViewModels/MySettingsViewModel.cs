using System.IO;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// The logged-in user's own settings: ExecuteSave stores the user setting on the server; the
    /// video player version is a per-computer choice kept in the local configuration folder.
    /// </summary>
    public class MySettingsViewModel : PatientViewModelBase
    {
        private const string _videoPlayerVersionFileName = "VideoPlayerVersion";

        public MySettingsViewModel(IPatientData source, PatientStateManager state)
            : base(source, state)
        {
        }

        /// <summary>
        /// Typed in the bedside settings (a password box cannot be bound).
        /// </summary>
        public string BedsidePassword { get; set; }

        public void ExecuteSave()
        {
            var user = State.LoginViewModel.LoggedInUser;
            if (user != null && user.UserSetting != null)
                _PatientDataSource.UpdateUserSettings(user.UserSetting);
        }

        /// <summary>
        /// The version written in the file (1 when there is none); an unreadable content throws.
        /// </summary>
        public static int LoadVideoPlayerVersionFromFile()
        {
            var path = Path.Combine(CommonPaths.LocalAppData, _videoPlayerVersionFileName);
            return File.Exists(path) ? int.Parse(File.ReadAllText(path).Trim()) : 1;
        }
    }
}
