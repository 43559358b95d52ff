/*
 * Holds the bed name and exam text shown in a thumbnail's status bar. Each setter stores the value
 * and raises a change notification for binding.
 */
using ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor;

namespace ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor
{
    public class PatientInfoViewModel : CentralMonitorViewModelBase
    {
        private string _thumbnailStatusBarBedName;
        private string _thumbnailStatusBarExamName;

        
        public string ThumbnailStatusBarBedName
        {
            get { return _thumbnailStatusBarBedName; }
            // The notification is raised on every set, even when the value is unchanged.
            set
            {
                _thumbnailStatusBarBedName = value;
                _SendPropertyChanged("ThumbnailStatusBarBedName");
            }
        }

        public string ThumbnailStatusBarExamName
        {
            get { return _thumbnailStatusBarExamName; }
            set
            {
                _thumbnailStatusBarExamName = value;
                _SendPropertyChanged("ThumbnailStatusBarExamName");
            }
        }
    }
}
