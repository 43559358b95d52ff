/*
 * Plain UserControl subclass that adds no members.
 */
namespace ralvaTra.Patient.Controls.PatientViewControls {
    using System.Windows.Controls;

    public class PatientListViewBase: UserControl {
        public PatientListViewBase () { }
    }
}
