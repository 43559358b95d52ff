/*
 * Creates and owns the child view models of one open exam in the reader. The constructor builds
 * twelve of them in a fixed order from the same state, patient data and patient state. Six are
 * built through protected virtual factories and six directly with new. Dispose releases each one
 * with a null-conditional call. The factories run from this base constructor, so an override
 * executes before the subclass constructor body. It therefore must not depend on anything that
 * body sets.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels.Settings;
using ralvaTra.Signum.ViewModels.Video;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// The child view models of one open exam in the reader. Each is made by a virtual factory, so
    /// the home recorder and the standalone reader can swap or leave out single parts.
    /// </summary>
    public class ReaderViewModels : NotifyPropertyChanged, IDisposable
    {
        private bool _isScaleIndicatorVisible;

        public ReaderViewModels(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            // Only the first six parts can be replaced by a subclass, through the factories below.
            VideoPlayViewModel = _CreateVideoPlayViewModel(state, patientState);
            FileMenuViewModel = _CreateFileMenuViewModel(state, data, patientState);
            // ExamInfoViewModel subscribes to state.ExamOpened as it is constructed. It must exist
            // before an exam opens, or it will not pick up that exam's amplifier setup.
            ExamInfoViewModel = _CreateExamInfoViewModel(state, data, patientState);
            SettingsViewModel = _CreateSettingsViewModel(state, data, patientState);
            ExamToolbarViewModel = _CreateExamToolbarViewModel(state, patientState);
            ExamToolbarScalableViewModel = _CreateExamToolbarScalableViewModel(state, patientState);
            // The rest are built directly, so subclasses always get these exact types.
            MeasurementToolsViewModel = new MeasurementToolsViewModel(state);
            ArtifactViewModel = new ArtifactViewModel(state, patientState);
            VideoFileViewModel = new VideoFileViewModel(state, data, patientState);
            TransformationsViewModel = new TransformationsViewModel(state, patientState);
            PanelViewModel = new PanelViewModel(state);
            ClassificationExportViewModel = new ClassificationExportViewModel(state, data, patientState);
        }

        public MultiVideoPlayViewModel VideoPlayViewModel { get; private set; }

        public FileMenuViewModel FileMenuViewModel { get; private set; }

        public ExamInfoViewModel ExamInfoViewModel { get; private set; }

        public SettingsViewModel SettingsViewModel { get; private set; }

        public ExamToolbarViewModel ExamToolbarViewModel { get; private set; }

        public ExamToolbarScalableViewModel ExamToolbarScalableViewModel { get; private set; }

        public MeasurementToolsViewModel MeasurementToolsViewModel { get; private set; }

        public ArtifactViewModel ArtifactViewModel { get; private set; }

        public VideoFileViewModel VideoFileViewModel { get; private set; }

        public TransformationsViewModel TransformationsViewModel { get; private set; }

        public PanelViewModel PanelViewModel { get; private set; }

        public ClassificationExportViewModel ClassificationExportViewModel { get; private set; }

        /// <summary>
        /// Each set raises a change notification, even when the value is unchanged.
        /// </summary>
        public bool IsScaleIndicatorVisible
        {
            get { return _isScaleIndicatorVisible; }
            set
            {
                _isScaleIndicatorVisible = value;
                _SendPropertyChanged();
            }
        }

        protected virtual MultiVideoPlayViewModel _CreateVideoPlayViewModel(ReaderStateManager state, PatientStateManager patientState)
        {
            return new MultiVideoPlayViewModel(state, patientState);
        }

        protected virtual FileMenuViewModel _CreateFileMenuViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            // The default file menu is the FileMenuViewModel5 subtype, exposed through its base
            // type.
            return new FileMenuViewModel5(state, data, patientState);
        }

        protected virtual ExamInfoViewModel _CreateExamInfoViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            // The three-argument constructor leaves ExamViewModel and PatientViewModel unset. Only
            // the four-argument constructor creates and fills them, so an override must use that
            // one if they are needed.
            return new ExamInfoViewModel(state, data, patientState);
        }

        protected virtual SettingsViewModel _CreateSettingsViewModel(ReaderStateManager state, IPatientData data, PatientStateManager patientState)
        {
            return new SettingsViewModel(state, data, patientState);
        }

        protected virtual ExamToolbarViewModel _CreateExamToolbarViewModel(ReaderStateManager state, PatientStateManager patientState)
        {
            return new ExamToolbarViewModel(state, patientState);
        }

        protected virtual ExamToolbarScalableViewModel _CreateExamToolbarScalableViewModel(ReaderStateManager state, PatientStateManager patientState)
        {
            return new ExamToolbarScalableViewModel(state, patientState);
        }

        /// <summary>
        /// The factories may return null (the home recorder has no video and no file menu).
        /// </summary>
        public override void Dispose()
        {
            // Each part is disposed in the order it was created.
            VideoPlayViewModel?.Dispose();
            FileMenuViewModel?.Dispose();
            ExamInfoViewModel?.Dispose();
            SettingsViewModel?.Dispose();
            ExamToolbarViewModel?.Dispose();
            ExamToolbarScalableViewModel?.Dispose();
            MeasurementToolsViewModel?.Dispose();
            ArtifactViewModel?.Dispose();
            VideoFileViewModel?.Dispose();
            TransformationsViewModel?.Dispose();
            PanelViewModel?.Dispose();
            ClassificationExportViewModel?.Dispose();
        }
    }
}
