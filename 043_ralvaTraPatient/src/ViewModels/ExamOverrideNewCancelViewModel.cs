/*
 * Records which of three choices the user made, override, new exam or cancel. Each command, when
 * executed, stores its matching enum value in Result. Each command property builds a new Command
 * on every read.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class ExamOverrideNewCancelViewModel : NotifyPropertyChanged
    {

        public ExamOverrideNewCancelViewModel()
        {
            
        }
        /// <summary>
        /// Raises no change notification and keeps the enum's default value until a command runs.
        /// </summary>
        public OverrideNewCancelEnum Result { get; set; }
        public Command OverrideButtonCommand
        {
            get
            {
                return new Command(_CanButton, _ExecuteOverrideButton);
            }
        }

        private void _ExecuteOverrideButton()
        {
            this.Result = OverrideNewCancelEnum.Override;
        }
        public Command NewExamButtonCommand
        {
            get
            {
                return new Command(_CanButton, _ExecuteNewExamButton);
            }
        }

        private void _ExecuteNewExamButton()
        {
            this.Result = OverrideNewCancelEnum.NewExam;
        }
        public Command CancelButtonCommand
        {
            get
            {
                return new Command(_CanButton, _ExecuteCancel);
            }
        }
        private void _ExecuteCancel()
        {
            this.Result = OverrideNewCancelEnum.Cancel;
        }
        /// <summary>
        /// Shared by all three commands, so none of them is ever disabled.
        /// </summary>
        private bool _CanButton()
        {
            return true;
        }

    }
}
