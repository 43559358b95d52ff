/*
 * Dialog view model that takes its exam folder path and table from the shared patient state the
 * first time that state reports an ExamFolderProperties change. The constructor publishes an
 * InfoPacket wrapping a fresh ExamFolderInfo through the ISetPacketService taken from the global
 * service container. It then listens for the state change. The handler copies the values and
 * detaches itself, and Dispose detaches it too in case no change ever arrived.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class AcquireExamFolderDialogViewModel:ExamFolderDialogViewModelBase
    {
        #region [Constructors]
        public AcquireExamFolderDialogViewModel(ralvaTra.Patient.Data.IPatientData source, PatientStateManager state, Exam exam)
            : base(source, state, exam)
        {
            // Resolved from the process-wide container rather than injected, so that service must
            // be registered before this dialog is created.
            ISetPacketService pcr = Toolbox.Utils.ServiceContainer.Current.GetService<ISetPacketService>();

            ExamFolderInfo info = new ExamFolderInfo();

            pcr.SetPacket(new InfoPacket(info));

            state.PropertyChanged += State_PropertyChanged;
        }
        #endregion//[Constructors]

        #region [Methods]

        private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name matters; every other change notification on the state is
            // ignored.
            if (e.PropertyName == "ExamFolderProperties")
            {
                ExamFolderProperties param = State.ExamFolderProperties;

                Folder = param.ExamFullPath;

                Grid = param.ExamFolderInfoTable;

                // Detaching here makes the copy happen once, so later changes to
                // ExamFolderProperties no longer overwrite Folder and Grid.
                State.PropertyChanged -= State_PropertyChanged;

            } 
        }
        #endregion//[Methods]


        #region [IDisposable]
        public override void Dispose()
        {
            // Covers the case where the dialog closes before the state ever changed, so the state
            // no longer holds a reference to this view model.
            State.PropertyChanged -= State_PropertyChanged;
            base.Dispose();
        }
        #endregion//[IDisposable]

    }
}
