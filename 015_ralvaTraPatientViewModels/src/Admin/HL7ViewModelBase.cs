/*
 * Base class for the HL7 admin view models. Its constructor subscribes each instance to the shared
 * HL7 state's static-data refresh event and forwards the event's hint to the abstract hook. A
 * helper filters the cached message types by direction.
 */
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;
using static ralvaTra.Patient.ViewModels.HL7State;

namespace ralvaTra.Patient.ViewModels.Admin {
  public abstract class HL7ViewModelBase: PatientViewModelBase {
    protected abstract void _StaticHL7DataRefreshed(HL7RefreshHint hint);

    public HL7ViewModelBase(IPatientData source, PatientStateManager state): base(source, state, true) {
      state.HL7State.StaticHL7DataRefreshed += this.HL7State_StaticHL7DataRefreshed;
    }

    private void HL7State_StaticHL7DataRefreshed(object sender, HL7StateManagerRefreshEventArgs e) {
      this._StaticHL7DataRefreshed(e.HL7RefreshHint);
    }

    protected MessageType[] _GetMessageTypes(bool bIncoming) {
      return State.HL7State.MessageTypes.Where(u => u.Incoming == bIncoming).ToArray();
    }
  }
}
