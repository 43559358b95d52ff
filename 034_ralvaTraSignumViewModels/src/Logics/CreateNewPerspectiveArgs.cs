/*
 * Carries the inputs for creating a perspective: a name, the allowed user groups, a perspective
 * type id, the amplifier description and setup, and a source perspective.
 */
using System;
using System.Collections.Generic;


using ralvaTra.Signum.Data;

using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class CreateNewPerspectiveArgs
    {
        public string Name { get;  set; }
        public IEnumerable<UserGroup> AllowedGroups { get;  set; }
        public Guid PerspectiveTypeId { get;  set; }
        public AmplifierDescription Amplifier { get;  set; }
        public AmplifierSetup AmplifierSetup { get;  set; }
        public Perspective SourcePerspective { get;  set; }
    }
}
