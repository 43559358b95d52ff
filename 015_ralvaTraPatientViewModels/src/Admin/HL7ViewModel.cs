/*
 * Composes the HL7 admin screen from a connection view model and a message view model, both built
 * with the same data source and state. Both static-data refresh notifications are ignored here.
 */
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Admin {
  public class HL7ViewModel: HL7ViewModelBase {
    public HL7MessageViewModel HL7MessageViewModel { get; private set; }
    public HL7ConnectionViewModel HL7ConnectionViewModel { get; private set; }

    public HL7ViewModel(IPatientData source, PatientStateManager state): base(source, state) {
      this.HL7ConnectionViewModel = new HL7ConnectionViewModel(source, state);
      this.HL7MessageViewModel = new HL7MessageViewModel(source, state);
    }

    protected override void _StaticDataRefreshed(RefreshHint hint) {
    }

    protected override void _StaticHL7DataRefreshed(HL7State.HL7RefreshHint hint) {
    }
  }
}
