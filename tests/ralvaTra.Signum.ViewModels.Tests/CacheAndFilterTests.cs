/*
 * Checks three view-model behaviours. A modifiable cache reflects a removal made in its editable
 * collection. A filter list follows its cleared source down to its "All" entry. A patient status
 * made of flags keeps an earlier flag when another one is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using Xunit;

namespace ralvaTra.Signum.ViewModels.Tests
{
    public class CacheAndFilterTests
    {
        [Fact]
        public void ModifiableCacheObjectNoLongerListsAnItemDeletedInTheEditor()
        {
            var montage = new Montage("M", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage);
            var cache = new ModifiableCacheObject<Montage>(InfoTypes.MontageInfo);
            cache.Initialize(new ISettingsInfo[] { montage });

            // Single also asserts that the cache held exactly the one montage it was initialized
            // with.
            cache.EditableCollection.Remove(cache.EditableCollection.Single());

            Assert.Empty(cache);
        }

        [Fact]
        public void ClearingTheFilterSourceLeavesOnlyTheAllEntry()
        {
            var source = new ObservableCollection<Montage>
            {
                new Montage("A", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage),
                new Montage("B", Guid.NewGuid(), ContextTypes.MontageTypeId.ReviewMontage),
            };
            var filters = new FilterListViewModel<Montage>(source);

            source.Clear();

            // With both montages gone, only the entry named "All" remains.
            Assert.Equal(new[] { "All" }, filters.AvailableFilters.Select(f => f.Item.Name));
        }

        [Fact]
        public void CheckingNonStandardKeepsTheArtifactFlag()
        {
            var comment = new MonitoringInspectionCommentViewModel();
            comment.PatientStatus = PatientStatusInspection.Artifact;

            // Setting NonStandard after Artifact must leave Artifact set, as HasFlag checks below.
            comment.PatientStatus = PatientStatusInspection.NonStandard;

            Assert.True(comment.PatientStatus.HasFlag(PatientStatusInspection.Artifact));
        }
    }
}
