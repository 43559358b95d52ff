using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("ralvaTra.Patient.ViewModels.Tests.ViewModelsFirst", "ralvaTra.Patient.ViewModels.Tests")]

namespace ralvaTra.Patient.ViewModels.Tests
{
    /// <summary>
    /// Runs the collection named ViewModelsFirst.Collection before the others, which keep their
    /// order. Tests that open WCF channels over IPatientData (the server stand-in, Centrum) make Mono
    /// load 025's entities that hold WPF colours (Bed, ...); once that has failed, no class holding
    /// them loads in the same run, PatientStateManager and so every patient view model among them.
    /// </summary>
    public class ViewModelsFirst : ITestCollectionOrderer
    {
        public const string Collection = "Patient view models";

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == Collection ? 0 : 1);
        }
    }
}
