/*
 * Holds a message for display and records which of two choices was made. ContinueCommand sets
 * RecordFromFileAction to ContinueRecording and Cancel sets it to Cancel. Both commands can always
 * execute, and a new instance is built on each read.
 */
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    public class StartRecordingFromFileViewModel : ViewModelBase
    {
        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                _SendPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Stays at the enum's default value until one of the two commands runs. Nothing is raised
        /// when it changes, so it must be read after a command has executed.
        /// </summary>
        public RecordFromFileAction RecordFromFileAction { get; private set; }

        public Command ContinueCommand
        {
            get
            {
                return new Command(() => true, _ExecuteContinueRecording);
            }
        }

        private void _ExecuteContinueRecording()
        {
            RecordFromFileAction = RecordFromFileAction.ContinueRecording;
        }

        public Command Cancel
        {
            get
            {
                return new Command(() => true, _ExecuteCancel);
            }
        }

        private void _ExecuteCancel()
        {
            RecordFromFileAction = RecordFromFileAction.Cancel;
        }
    }
}
