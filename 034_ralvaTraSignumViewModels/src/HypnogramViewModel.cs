/*
 * Lists an exam's analysis sessions as hypnograms that can be toggled, starts automatic sleep
 * staging in the background, and scores a shown hypnogram against the training session.
 * HypnogramSelectorViewModel rebuilds its HypnogramViewModel array whenever the state reports a
 * SleepAnalysis change, keeping each session's checkbox state by id, and detaches its handlers
 * when the exam closes. Each HypnogramViewModel loads its stages from the ReaderStateManager when
 * it is shown. Its accuracy command compares those stages epoch by epoch with the training stages
 * and fills a ConfusionMatrix for the message text.
 */
using AnalysisSession = ralvaTra.Signum.Data.AnalysisSession;
using ralvaTra.Signum.Data;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Show the available hypnograms in an exam and provide a button to call automatic sleep staging.  This object also provides a list containing the checkbox state of each hypnogram.
    /// </summary>
    public class HypnogramSelectorViewModel : SignumViewModelBase
    {
        private bool _isHypnogramSelectorVisible;
        private HypnogramViewModel[] _hypnograms;

        /// <summary>
        /// Get/set the visibility of hypnogram selector 
        /// </summary>
        public bool IsHypnogramSelectorVisible
        {
            get { return _isHypnogramSelectorVisible; }
            set
            {
                _isHypnogramSelectorVisible = value;
                _SendPropertyChanged(nameof(IsHypnogramSelectorVisible));
            }
        }

        public HypnogramViewModel[] Hypnograms
        {
            get { return _hypnograms; }
            set
            {
                _hypnograms = value;
                _SendPropertyChanged(nameof(Hypnograms));
            }
        }

        /// <summary>
        /// Command to call automatic sleep staging
        /// </summary>
        public Command AutomaticSleepStagingCommand
        {
            get
            {
                // A new Command is built on each read; its can-execute check reads _isDetecting,
                // which the staging thread sets and clears.
                return new Command(_CanAutomaticSleepStaging, _ExecuteAutomaticSleepStaging);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="state"></param>
        /// <param name="patientData"></param>
        /// <param name="patientState"></param>
        public HypnogramSelectorViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientState) :
            base(state, patientData, patientState)
        {
            IsHypnogramSelectorVisible = true;
            // Starts as an empty array, not null, because _StatePropertyChanged queries Hypnograms
            // to carry over the checked sessions.
            Hypnograms = new HypnogramViewModel[0];

            // Handlers are attached to the passed state here and removed in _ExamClosing; without
            // that removal the state would keep calling this object after the exam closes.
            state.PropertyChanged += _StatePropertyChanged;
            state.ExamClosing += _ExamClosing;
        }

        private void _ExamClosing()
        {
            _ReaderState.ExamClosing -= _ExamClosing;
            State.PropertyChanged -= _StatePropertyChanged;
        }

        private void _StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a SleepAnalysis change triggers a rebuild; other state properties are ignored.
            if (e.PropertyName == nameof(SignumStateManager.SleepAnalysis))
            {
                // The query is deferred: it runs against the current array during the ToArray
                // below, before the assignment replaces that array, so a session that was checked
                // stays checked in the new list.
                var selected = from h in Hypnograms where h.ShowHypnogram select h.AnalysisSessionId;

                // With no sessions the old list is kept as it is.
                if (State.AnalysisSessions == null)
                {
                    return;
                }

                // Sessions are listed oldest first; each new view model created with show set to
                // true loads its stages at once through its ShowHypnogram setter.
                Hypnograms = (from s in State.AnalysisSessions orderby s.CreatedDate select new HypnogramViewModel(s, selected.Contains(s.AnalysisSessionId), State)).ToArray();
            }
        }

        /// <summary>
        /// Set and cleared by the staging thread; while it is true the staging command cannot
        /// execute.
        /// </summary>
        bool _isDetecting;

        private bool _CanAutomaticSleepStaging()
        {
            return !_isDetecting;
        }

        private void _ExecuteAutomaticSleepStaging()
        {
            // Runs on a separate thread so that polling does not block the UI; _isDetecting is set
            // inside the thread, so it becomes true only once the thread has started.
            new Thread(() =>
            {
                _isDetecting = true;

                try
                {
                    var taskId = _ReaderState.Reader.AutomaticSleepStaging();

                    TaskView task = _PatientData.GetTask(taskId);

                    // Polls the task once a second until its status reaches 4 or more; there is no
                    // timeout, so the thread keeps waiting as long as the status stays below that.
                    while (task.TaskStatus < 4)
                    {
                        Thread.Sleep(1000);
                        task = _PatientData.GetTask(taskId);
                    }

                    // Must run in main thread...
                    Application.Current.Dispatcher.Invoke(new Action<ReaderRefreshHint>(_ReaderState.RefreshExamData), ReaderRefreshHint.Analyses);
                }

                catch (Exception ex)
                {
                    // Any failure while starting the task, polling or refreshing is handed to the
                    // shared state instead of being rethrown, since an exception left on this
                    // thread would go unhandled.
                    State.Error = ex;
                }

                finally
                {
                    // Cleared on both success and failure so that the command can run again.
                    _isDetecting = false;
                }

            }).Start();

        }

        protected ReaderStateManager _ReaderState
        {
            get
            {
                // Null if the state passed in is not a ReaderStateManager.
                return State as ReaderStateManager;
            }
        }
    }

    /// <summary>
    /// Hypnogram view model
    /// </summary>
    public class HypnogramViewModel : SignumViewModelBase
    {
        private string _name;
        private bool _showHypnogram;
        private SleepStages _sleepStages;
        private AnalysisSession _analysisSession;

        /// <summary>
        /// Hypnogram name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                _SendPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// True to show hypnogram, false to not show
        /// </summary>
        public bool ShowHypnogram
        {
            get { return _showHypnogram; }
            set
            {
                // Unchecking keeps the loaded SleepStages; only checking loads them, and it does
                // so again from the state each time.
                _showHypnogram = value;
                if (value)
                {
                    // Create a new sleep stages object
                    SleepStages = (State as ReaderStateManager).GetSleepAnalysis(_analysisSession.AnalysisSessionId);
                }
                _SendPropertyChanged(nameof(ShowHypnogram));
            }
        }

        /// <summary>
        /// Sleep stages object to display on hypnogram
        /// </summary>
        public SleepStages SleepStages{ get
            {
                return _sleepStages;
            }
            set
            {
                _sleepStages = value;
                _SendPropertyChanged(nameof(SleepStages));
            }
        }

        /// <summary>
        /// Associated analysis session id
        /// </summary>
        public Guid AnalysisSessionId
        {
            get
            {
                return _analysisSession.AnalysisSessionId;
            }
        }

        public Command ComputeAccuracyCommand
        {
            get
            {
                // Always executable; the checks for missing data happen inside the execute method
                // and end with a warning.
                return new Command(_CanComputeAccuracy, _ExecuteComputeAccuracy);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="analysisSession">Analysis session</param>
        public HypnogramViewModel(AnalysisSession analysisSession, bool show, SignumStateManager state) : base(state)
        {
            _analysisSession = analysisSession;
            Name = _analysisSession.Name;
            // Must follow the assignment of _analysisSession, because showing a hypnogram reads
            // that session's id.
            ShowHypnogram = show;
        }

        private bool _CanComputeAccuracy()
        {
            return true;
        }

        /// <summary>
        /// Command to compute and show automatic sleep staging accuracy using the training dataset as basis for comparison.
        /// </summary>
        private void _ExecuteComputeAccuracy()
        {
            var state = State as ReaderStateManager;
            IMessageBoxService messages = _GetService<IMessageBoxService>();

            SleepStages trainingSleepStages;

            // The training session's stages, looked up by a fixed id, are the reference that the
            // shown hypnogram is compared against.
            trainingSleepStages = state.GetSleepAnalysis(AnalysisSession.TrainingAnalysisSessionId);

            if (trainingSleepStages == null)
            {
                messages.ShowWarningMessage("Warning", "Unable to compute accuracy because training data is not available", null);
                return;
            }

            double correct = 0;
            double nepochs = 0;
            ConfusionMatrix cm = new ConfusionMatrix(5);

            // SleepStages is loaded only once the hypnogram has been shown, so a hypnogram that
            // was never checked has none.
            if (SleepStages == null)
            {
                messages.ShowWarningMessage("Warning", "Unable to compute accuracy because the hypnogram is not shown", null);
                return;
            }

            // Epochs beyond the end of the training stages are not scored. Example: training
            // [Awake, Artefact, Rem] against this hypnogram [Awake, Rem, Undefined]: the first
            // epoch counts and is correct, the second is skipped, and the third counts but neither
            // enters the matrix nor matches, giving 1 of 2, or 50%.
            for (int k = 0; k < SleepStages.Count; k++)
            {
                SleepStage actual = SleepStages[k];

                if (k < trainingSleepStages.Count)
                {
                    SleepStage expected = trainingSleepStages[k];

                    // Epochs that the training marks as Artefact or Undefined are left out of both
                    // the count and the matrix.
                    if (!(expected == SleepStage.Artefact || expected == SleepStage.Undefined))
                    {
                        nepochs++;
                        
                        // The matrix is 5 by 5, so every remaining training stage and every
                        // automatic stage added to it must cast to 0 through 4.
                        if (!(actual == SleepStage.Artefact || actual == SleepStage.Undefined))
                        {
                            cm.Add((int) expected, (int) actual);
                        }

                        if (actual == expected)
                        {
                            correct++;
                        }
                    }
                }
            }

            // If no epoch qualified, 0 divided by 0 gives NaN for the percentage; the matrix text
            // comes from ConfusionMatrix.ToString.
            messages.ShowInfoMessage("Automatic sleep staging accuracy", $"Accuracy = {correct / nepochs:p}\n{cm}", null);
        }
    }

    /// <summary>
    /// Creates a confusion matrix
    /// </summary>
    class ConfusionMatrix
    {
        /// <summary>
        /// Rows hold the expected stages, and columns hold the stages produced by the hypnogram
        /// under test.
        /// </summary>
        int[,] _matrix;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="n">Dimension of matrix</param>
        public ConfusionMatrix(int n)
        {
            _matrix = new int[n, n];
        }

        /// <summary>
        /// Add a confused classification
        /// </summary>
        /// <param name="expected"></param>
        /// <param name="actual"></param>
        public void Add (int expected, int actual)
        {
            // Indices outside 0 to n-1 throw IndexOutOfRangeException.
            _matrix[expected, actual]++;
        }

        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // The header names five stages, matching the 5 by 5 matrix built by the accuracy
            // command.
            builder.AppendFormat("\t{0}\t{1}\t{2}\t{3}\t{4}", SleepStage.Awake, SleepStage.NonRem1, SleepStage.NonRem2, SleepStage.NonRem3, SleepStage.Rem);
            builder.AppendLine("");

            for (int line = 0; line < _matrix.GetLength(0); line++)
            {
                // Each row label is the stage whose value equals the row index.
                builder.AppendFormat("{0}\t", (SleepStage) (byte) line);

                for (int column = 0; column < _matrix.GetLength(1); column++)
                {
                    builder.AppendFormat("{0}\t", _matrix[line, column]);
                }

                builder.AppendLine("");
            }

            return builder.ToString();
        }
    }
}
