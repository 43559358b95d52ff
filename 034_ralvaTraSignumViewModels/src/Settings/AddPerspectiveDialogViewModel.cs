/*
 * Gathers the settings for one new perspective and hands them out as a CreateNewPerspectiveArgs.
 * The constructor seeds every field either from the source perspective or from defaults, and
 * GetResults copies whatever the dialog holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels.Settings
{
    /// <summary>
    /// The new-perspective dialog: name, kind, user groups, and for an acquire perspective the
    /// amplifier. A copy starts from the source perspective's kind and groups under a "copy of"
    /// name.
    /// </summary>
    public class AddPerspectiveDialogViewModel : SignumViewModelBase
    {
        public AddPerspectiveDialogViewModel(SignumStateManager state, PatientStateManager patientState, Perspective sourcePerspective)
            : base(state, patientState)
        {
            SourcePerspective = sourcePerspective;
            Name = sourcePerspective == null ? string.Empty : NamingHelper.CreateCopyOfName(sourcePerspective.Name);
            PerspectiveTypeId = sourcePerspective?.PerspectiveTypeId ?? PerspectiveTypes.Review;
            // The groups come from the source perspective if there is one, else from the patient
            // state's groups, else an empty list; ToList builds a new list, so editing the
            // dialog's groups leaves the source's collection as it is.
            AllowedGroups = (sourcePerspective?.UserGroups ?? patientState.GetUserGroups() ?? Enumerable.Empty<UserGroup>()).ToList();
            AmplifierSetup = sourcePerspective?.AmplifierSetup;
        }

        public Perspective SourcePerspective { get; private set; }

        public string Name { get; set; }

        public Guid PerspectiveTypeId { get; set; }

        public List<UserGroup> AllowedGroups { get; set; }

        /// <summary>
        /// The constructor never sets this, so it stays null until the dialog sets it.
        /// </summary>
        public AmplifierDescription Amplifier { get; set; }

        public AmplifierSetup AmplifierSetup { get; set; }

        public CreateNewPerspectiveArgs GetResults()
        {
            // AllowedGroups is passed as the same list, not a copy, so later edits to it show in
            // the returned args.
            return new CreateNewPerspectiveArgs
            {
                Name = Name,
                AllowedGroups = AllowedGroups,
                PerspectiveTypeId = PerspectiveTypeId,
                Amplifier = Amplifier,
                AmplifierSetup = AmplifierSetup,
                SourcePerspective = SourcePerspective,
            };
        }
    }
}
