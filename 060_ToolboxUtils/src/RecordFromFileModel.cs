/*
 * Holds an exam path and a flag saying whether recording should read from a file; the setters
 * store values without validation or change notification.
 */
namespace Toolbox.Utils
{
    public class RecordFromFileModel
    {
        private string _ExamPath;
        private bool _UseFileToRecordFrom;
        public string ExamPath
        {
            get
            {
                return _ExamPath;
            }
            set 
            {
                _ExamPath = value;
            }
        }
        public bool UseFileToRecordFrom
        {
            get
            {
                return _UseFileToRecordFrom;
            }
            set
            {
                _UseFileToRecordFrom = value;
            }
        }
        public void SaveExamPathToRecorderServer()
        {

        }
        public void OpenFileDialog()
        {

        }
    }
}
