/*
 * Keeps the collection of trend overviews shown for the open exam in step with the current
 * perspective's overview setup. Perspective changes that touch the overview setup, and exam
 * opening, run a reconciliation: overviews with new ids are added, and overviews the setup no
 * longer lists are removed. Exam closing and disposal remove every overview. Each overview that
 * gets added is given a TransformationItem as its DataContext, and the removal path disposes that
 * item. AddTransformation works the other way round, appending a new overview to the perspective's
 * setup and passing the setup to the perspective selector.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Serialization;

using ralvaTra.Signum.ViewModels.Logics;
using Toolbox.VideoControl;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper.DataEntity;
using log4net;
using System.Windows;
using Toolbox.Utils.ExtensionMethods;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels
{
    public class TransformationsViewModel : SignumViewModelBase
    {
        /// <summary>
        /// Overviews currently displayed. Those added by _AddOverviews carry a TransformationItem
        /// in DataContext, which is what lets the delete methods dispose and remove them.
        /// </summary>
        ObservableCollection<Overview> _overviews;

        public TransformationsViewModel(SignumStateManager state, PatientStateManager patientState)
            : base(state, patientState)
        {
            _overviews = new ObservableCollection<Overview>();
            // Each subscription here is undone in Dispose; otherwise the state manager's events
            // would keep this view model reachable and keep calling it.
            State.PerspectiveChanged += _readerState_PerspectiveChanged;
            State.ExamOpened += _ExamOpened;
            State.ExamClosing += _ExamClosing;
        }
        public override void Dispose()
        {

            State.PerspectiveChanged -= _readerState_PerspectiveChanged;
            State.ExamOpened -= _ExamOpened;
            State.ExamClosing -= _ExamClosing;
            // A copy is passed because the delete loop removes from _overviews; Clear then drops
            // any entry that had no TransformationItem and was skipped.
            _DeleteOverviews(_overviews.ToArray());
            _overviews.Clear();
            base.Dispose();
        }

        public ObservableCollection<Overview> Overviews
        {
            get { return _overviews; }
        }

        /// <summary>
        /// The numerical values of the overviews are shown while there are overviews.
        /// </summary>
        public bool IsNumericalVisible
        {
            get { return _overviews.Any(); }
        }

        async void _readerState_PerspectiveChanged(object sender, PerspectiveUpdatedEventArgs e)
        {
            // Other perspective changes are ignored, so only edits to the overview setup trigger
            // reconciliation.
            if (e.Changed.HasFlag(PerspectiveChangedProperties.OverviewSetup))
            {
                try
                {
                    // The update changes the observable collection, so it runs through the
                    // dispatcher. A failure is reported through State.Error rather than escaping
                    // this async void handler.
                    await _DispatcherInvokeAsync(() =>
                    {
                        _UpdateFromPerspective(e.UpdatedPerspective);
                    });
                }
                catch(Exception ex)
                {
                    State.Error = new Exception("Failed to set overviews", ex);
                }
            }
        }

        private void _UpdateFromPerspective(Perspective perspective)
        {
            if (perspective == null)
                return;
            // A perspective without an overview setup is treated as a setup built from null, and
            // every current overview not listed in it is removed below.
            var overviewSetup = perspective.OverviewSetup ?? new OverviewSetup(null);
            var newOverviews = new List<Overview>();
            foreach (var overview in overviewSetup.Overviews)
            {
                // Only ids not already displayed are added, so repeated perspective events do not
                // duplicate an overview.
                if (_overviews.FirstOrDefault(x => x.OverviewId == overview.OverviewId) == null)
                {
                    newOverviews.Add(overview);
                }
            }
            // Without the AdvancedSignalAnalysis license nothing is added, but removal still runs.
            if (State.LicenseClient.IsAllowed(Features.AdvancedSignalAnalysis))
            {
                _AddOverviews(newOverviews);
            }
            _SendPropertyChanged(nameof(IsNumericalVisible));
            _DeleteOverviews(overviewSetup);
            _SendPropertyChanged(nameof(AnyTrends));
        }

        private void _DeleteOverviews(OverviewSetup overviewSetup)
        {
            var deleteOverviews = new List<Overview>();
            foreach (var overview in _overviews)
            {
                // An overview is kept only if some overview in the setup has the same OverviewId.
                if (overviewSetup.Overviews.FirstOrDefault(x => x.OverviewId == overview.OverviewId) == null)
                {
                    deleteOverviews.Add(overview); 
                }
            }
            _DeleteOverviews(deleteOverviews);
        }

        private void _DeleteOverviews(IEnumerable<Overview> deleteOverviews)
        {
            foreach (var overview in deleteOverviews)
            {
                // Entries whose DataContext is not a TransformationItem are neither disposed nor
                // removed here.
                var transformation = overview.DataContext as TransformationItem;
                if (transformation != null)
                {
                    transformation.Dispose();
                    _overviews.Remove(overview);
                }
            }
        }


        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TransformationsViewModel));
        private void _AddOverviews(IEnumerable<Overview> newOverviews)
        {
            // Items are created and appended in ascending DisplayOrder, so each batch enters the
            // collection in that order.
            foreach (var overview in newOverviews.OrderBy(x => x.DisplayOrder).ToList())
            {
                // Overviews without a transformation are skipped and never displayed.
                var Transformation = overview.Transformation;
                if (Transformation != null)
                {
                    try
                    {
                        var item = TransformationItem.CreateViewModel(State, _PatientState, Transformation, overview.Montage);


                        MontageTrace firstTrace = overview.Montage.Traces.FirstOrDefault();

                        // Labels are matched against the first trace's ActiveName, ordinally and
                        // ignoring case. With no traces the name is null. The first match supplies
                        // the signal unit.
                        List<Label> aoiLabels = State.ConfigCache.Labels.Where(x => x.Name.EqualsOrdinalIgnoreCase(firstTrace?.ActiveName)).ToList();
                        item.LabelCollection = new LabelCollection(aoiLabels);
                        item.SignalUnit = aoiLabels.FirstOrDefault()?.Description?.Unit;
                        item.Overview = overview;
                        // Linking the item here is what lets _DeleteOverviews find and dispose it
                        // later.
                        overview.DataContext = item;
                        var montageTrace = new MontageTrace(overview.OverviewId.ToString(), "Ref");
                        var montage = new Montage(Transformation.TransformationName, Guid.NewGuid(), ContextTypes.MontageTypeId.OverviewMontage, new MontageTrace[] { montageTrace }, 0, null);
                        montage.AllChannelControl = new AllChannelControl();

                        _overviews.Add(overview);
                        item.CreateDataSupplier();

                    }
                    catch (Exception ex)
                    {
                        // A failing overview is logged and skipped, so the rest of the batch still
                        // loads.
                        _logger.Error("Could not load Overview", ex);
                    }
                }
            }
        }

        public IReviewDataSupplier AddTransformation(Guid transformationId, Montage montage, out Overview overview)
        {
            // If the perspective has no setup, a new one is created and named after the
            // perspective.
            var overviewSetup = State.Perspective.OverviewSetup;
            if (overviewSetup == null)
            {
                overviewSetup = new OverviewSetup(null);
                overviewSetup.Name = "OverViewSetup for: " + State.Perspective.Name ;
            }

            // The lookup compares the configured UniqueId string with the Guid's string form. With
            // no match, transformation is null.
            var transformation = State.ConfigCache.Transformations.Where(
                                                item => item.UniqueId == transformationId.ToString()).FirstOrDefault();

            var allchannelcontrol = montage.AllChannelControl;
            var displayOrder = 0;
            if (overviewSetup.Overviews.Count > 0)
            {
                // The new order is placed past both the count and the highest existing order:
                // orders 0, 5, 2 give max(3, 6) = 6; orders 0, 0, 0 give max(3, 1) = 3.
                displayOrder = Math.Max(overviewSetup.Overviews.Count, overviewSetup.Overviews.Max(x => x.DisplayOrder + 1));
            }

            var label = State.ConfigCache.Labels.FirstOrDefault(x => x.Name.EqualsOrdinalIgnoreCase(montage.Traces.FirstOrDefault()?.ActiveName));

            // For an AC label the filter values are NaN; otherwise the montage's LowPass and
            // HighPass are used. A null label takes the second branch.
            if (label != null && label.Description.TypeACDC == SeriesDescription.ACDCType.AC)
            {
                overview = TransformationItem.CreateDefaultOverView(State, transformation, overviewSetup.OverviewSetupId, montage, double.NaN, double.NaN, displayOrder);
            }
            else {
                overview = TransformationItem.CreateDefaultOverView(State, transformation, overviewSetup.OverviewSetupId, montage, allchannelcontrol.LowPass, allchannelcontrol.HighPass, displayOrder);
            }

            overviewSetup.Overviews.Add(overview);
            State.PerspectiveSelector.SetOverviewSetup(overviewSetup, true);
            _SendPropertyChanged(nameof(AnyTrends));
            State.ConfigCache.ApplyWithoutNotify();

            // Null is returned on every path; the caller gets the result through the out overview.
            return null;
        }

        private void _ExamClosing()
        {
            try
            {
                // Failures are reported through State.Error instead of being thrown back to the
                // state manager.
                _DeleteOverviews(_overviews.ToArray());
                _overviews.Clear();
            }
            catch(Exception ex)
            {
                State.Error = ex;
            }
        }

        void _ExamOpened()
        {
            try
            {
                // Reconciling against the current perspective on open refills the collection that
                // closing emptied.
                _UpdateFromPerspective(State.Perspective);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public bool AnyTrends
        {
            get
            {
                // AnyTrends reads the perspective's setup, not the displayed collection. It can
                // therefore differ from IsNumericalVisible, for example when overviews were
                // skipped for lacking a transformation.
                if (State == null || State.Perspective == null || State.Perspective.OverviewSetup == null) return false;
                if (State.Perspective.OverviewSetup.Overviews.Count == 0) return false;
                if (!State.LicenseClient.IsAllowed(Features.AdvancedSignalAnalysis)) return false;
                return true;
            }
        }


    }
}
