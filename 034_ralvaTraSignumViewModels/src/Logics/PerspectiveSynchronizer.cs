/*
 * Copies the configuration items that a chosen set of perspectives depends on from a source config
 * cache into a destination cache, or, in compare mode, only reports where the two differ.
 * SyncPerspectives runs in phases: series descriptions and labels, then amplifiers, then the
 * perspectives themselves. Each phase saves the destination through SaveAfterConfigSync. Every
 * private _Sync method that handles items looks them up by id in both caches. It then passes the
 * pair either to ImportSetting, OR-ing the returned flag into _configChanged, or to
 * _CompareSettings, depending on _compareOnly. From there it descends into dependent items such as
 * labels, label systems, montages and event types. ComparePerspectives reuses the same traversal
 * with _compareOnly set, so the results end up in CompareResults and CompareMsg instead of in the
 * destination.
 */
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// Holds state between calls: the mode flag, the change flag and the three public result
    /// properties. Running two operations at once on one instance would mix their results.
    /// </summary>
    public class PerspectiveSynchronizer
    {
        private static ILog _logger = LogManager.GetLogger(typeof(PerspectiveSynchronizer));
        /// <summary>
        /// Not interpreted here; it is only forwarded to every SaveAfterConfigSync call on the
        /// destination.
        /// </summary>
        private bool _destConfigServerIsLessThan2_2;

        private IConfigCacheProxy _srcConfig { get; set; }
        private IConfigCacheProxy _destConfig { get; set; }
        /// <summary>
        /// Selects compare versus import in every _Sync method. It is true only while
        /// ComparePerspectives is running.
        /// </summary>
        private Boolean _compareOnly { get; set; }

        #region Constructor

        /// <summary>
        /// Both caches are required and throw ArgumentNullException when null. A new instance
        /// starts in import mode with no pending changes.
        /// </summary>
        public PerspectiveSynchronizer(IConfigCacheProxy sourceConfig, IConfigCacheProxy destinationConfig, bool destConfigServerIsLessThan2_2)
        {
            if (sourceConfig == null)
                throw new ArgumentNullException("sourceConfig");

            if (destinationConfig == null)
                throw new ArgumentNullException("destinationConfig");

            _srcConfig = sourceConfig;
            _destConfig = destinationConfig;
            _compareOnly = false;
            _configChanged = false;
            _destConfigServerIsLessThan2_2 = destConfigServerIsLessThan2_2;
        }
        #endregion

        #region Methods - public

        /// <summary>
        /// Ids that are not found in the source PerspectivesEditable are skipped without error. A
        /// null array throws ArgumentNullException before any state changes.
        /// </summary>
        public void SyncPerspectives(Guid[] perspectiveIds)
        {
            if (perspectiveIds == null)
                throw new ArgumentNullException("perspectiveIds");

            // The InfoTypes flag stays true for the whole sync, and the finally block clears it
            // even when a phase throws.
            InfoTypes.DoNotSetLastUpdatedOnChange = true;
            try
            {
                var sw = Stopwatch.StartNew();

                //Sync series descriptions
                _configChanged = false;
                // Cleared so that the description-change report covers only this run.
                LabelSeriesDescriptionChanges = "";
                var seriesDescriptionIdsInUse = new List<Guid>();
                var labelNamesInUse = new List<string>();
                foreach (var perspectiveId in perspectiveIds)
                {
                    var perspective = _srcConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == perspectiveId);
                    // The null-conditional check skips both unknown ids and perspectives that have
                    // no amplifier setup.
                    if (perspective?.AmplifierSetup != null)
                    {
                        var labelsFromSetup = perspective.AmplifierSetup.Channels.Select(c => c.LabelName).ToList();
                        // Matches label names exactly, against the non-editable Labels list. This
                        // differs from _SyncLabels, which compares case-insensitively against
                        // LabelsEditable.
                        var seriesDescriptionIds = _srcConfig.Labels.Where(l => labelsFromSetup.Any(ls => ls == l.Name)).Select(l => l.SeriesDescriptionId).ToList();

                        seriesDescriptionIdsInUse.AddRange(seriesDescriptionIds);
                        labelNamesInUse.AddRange(labelsFromSetup);
                    }
                }

                // Series descriptions are imported before the labels that refer to them by
                // SeriesDescriptionId. Distinct ensures a description shared by several
                // perspectives is visited once.
                _SyncSeriesDescriptions(seriesDescriptionIdsInUse.Distinct());
                _logger.Info("SyncPerspectives (seriesDescriptions), time = " + sw.Elapsed.TotalSeconds);

                // Saves only if an import reported a change. _configChanged is not reset before
                // the label phase, so if this phase changed something, the save after labels runs
                // as well.
                if (_configChanged)
                    _destConfig.SaveAfterConfigSync(_destConfigServerIsLessThan2_2);

                // _SyncLabels also records label description differences and syncs each label's
                // series description again.
                _SyncLabels(labelNamesInUse.Distinct());
                _logger.Info("SyncPerspectives (labels), time = " + sw.Elapsed.TotalSeconds);

                if (_configChanged)
                    _destConfig.SaveAfterConfigSync(_destConfigServerIsLessThan2_2);

                //Sync amplifiers
                _configChanged = false;
                // Passes the amplifier's AmplifierDescriptionId, which is the key _SyncAmplifier
                // matches on in both caches.
                foreach (var perspectiveId in perspectiveIds)
                {
                    var perspective = _srcConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == perspectiveId);
                    if (perspective?.AmplifierSetup != null && perspective.AmplifierSetup.Amplifier != null)
                    {
                        _logger.Info("Sync '" + perspective.AmplifierSetup.Amplifier.Name + "' amplifier");
                        _SyncAmplifier(perspective.AmplifierSetup.Amplifier.AmplifierDescriptionId);
                    }
                }
                _logger.Info("SyncPerspectives (amps), time = " + sw.Elapsed.TotalSeconds);

                if (_configChanged)
                    _destConfig.SaveAfterConfigSync(_destConfigServerIsLessThan2_2);

                //Sync perspectives
                sw = Stopwatch.StartNew();

                // Reset for the perspective phase, but the final save below does not depend on it.
                _configChanged = false;
                foreach (var perspectiveId in perspectiveIds)
                {
                    var perspective = _srcConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == perspectiveId);
                    if (perspective != null)
                    {
                        _logger.Info("Sync '" + perspective.Name + "' Perspective");
                        _SyncPerspective(perspective);
                    }
                }

                _logger.Info("SyncPerspectives, time = " + sw.Elapsed.TotalSeconds);

                // Runs on every successful call, even when no ImportSetting reported a change.
                _destConfig.SaveAfterConfigSync(_destConfigServerIsLessThan2_2);
            }
            catch (Exception e)
            {
                _logger.Error("PerspectiveSynchronizer failed", e);
                // The new exception carries only the original message text. Full details are
                // available only in the log entry written above.
                throw new Exception("PerspectiveSynchronizer failed - " + e.Message);

            }
            finally
            {
                InfoTypes.DoNotSetLastUpdatedOnChange = false;
            }

        }

        /// <summary>
        /// Traverses only the perspectives and their dependencies. It skips the separate series
        /// description, label and amplifier phases of SyncPerspectives. Nothing is imported or
        /// saved. CompareResults starts true and turns false on the first difference.
        /// </summary>
        public void ComparePerspectives(Guid[] perspectiveIds)
        {
            _compareOnly = true;
            CompareResults = true;
            CompareMsg = "";
            LabelSeriesDescriptionChanges = "";
            foreach (var perspectiveId in perspectiveIds)
            {
                var perspective = _srcConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == perspectiveId);
                if (perspective != null)
                {
                    _SyncPerspective(perspective);
                }
            }

            _compareOnly = false;
        }
        #endregion

        #region Methods - private
        /// <summary>
        /// The perspective itself is handled first, then every item it references. Each referenced
        /// item goes through its own _Sync method, using the current mode.
        /// </summary>
        private void _SyncPerspective(Perspective sourcePerspective)
        {
            var destPerspective = _destConfig.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == sourcePerspective.PerspectiveId);

            if (_compareOnly)
                _CompareSettings(sourcePerspective, destPerspective);
            else
                _configChanged |= _destConfig.ImportSetting(sourcePerspective, destPerspective);

            // Amplifier, amplifier setup and photic program are synced only for acquisition
            // perspectives that have an amplifier setup.
            if (sourcePerspective.IsAcquirePerspectiveType)
            {
                if (sourcePerspective.AmplifierSetup != null)
                {
                    _SyncAmplifier(sourcePerspective.AmplifierSetup.AmplifierId);
                    _SyncAmplifierSetup(sourcePerspective.AmplifierSetupId);
                    _SyncPhoticProgram(sourcePerspective.PhoticProgramId);
                }
            }

            // Guid.Empty marks an unset reference, so no lookup is attempted for it.
            if (sourcePerspective.LabelSystemId != Guid.Empty) 
                _SyncLabelSystem(sourcePerspective.LabelSystemId);

            if (sourcePerspective.OverviewSetupId != Guid.Empty)
                _SyncOverviewSetup(sourcePerspective.OverviewSetupId);

            if (sourcePerspective.LayoutId != Guid.Empty)
                _SyncLayout(sourcePerspective.LayoutId);

            // The second layout uses the same layout path as the first.
            if (sourcePerspective.SecondLayoutId != Guid.Empty)
                _SyncLayout(sourcePerspective.SecondLayoutId);

            if (sourcePerspective.PanelItems != null)
            {
                var panelItemIds = new List<Guid>();
                panelItemIds.AddRange(sourcePerspective.PanelItems.Select(pi => pi.PanelItemId));
                _SyncPanelItems(panelItemIds);
            }

            // The main, operator view and patient view palettes can share an id. Distinct below
            // makes each palette sync once, for example three references to P1 give one call.
            var eventPalettes = new List<Guid>();
            if (sourcePerspective.EventPalette != null)
                eventPalettes.Add(sourcePerspective.EventPalette.EventPaletteId);
            if (sourcePerspective.OperatorViewEventPalette != null)
                eventPalettes.Add(sourcePerspective.OperatorViewEventPalette.EventPaletteId);
            if (sourcePerspective.PatientViewEventPalette != null)
                eventPalettes.Add(sourcePerspective.PatientViewEventPalette.EventPaletteId);

            _SyncEventPalettes(eventPalettes.Distinct());

            var montageIds = new List<Guid>();
            if (sourcePerspective.Montage != null)
                montageIds.Add(sourcePerspective.Montage.MontageId);
            // Montage ids come from the single Montage, MontageIds, Montages and the overview
            // setup's montages. If Montage is M1 and MontageIds also holds M1, Distinct leaves one
            // M1.
            montageIds.AddRange(sourcePerspective.MontageIds);

            if (sourcePerspective.Montages != null)
                montageIds.AddRange(sourcePerspective.Montages.Select(m => m.MontageId));

            if (sourcePerspective.OverviewSetup != null)
            {
                // Keeps only overview montage ids that exist in the source Montages list.
                // _SyncMontages dereferences the source montage without a null check.
                foreach (var ovmontageId in sourcePerspective.OverviewSetup.Overviews.Where(x => x.Montage != null).Select(x => x.Montage.MontageId).Distinct().ToList())
                {
                    var ovmontage = _srcConfig.Montages.FirstOrDefault(x => x.MontageId == ovmontageId);
                    if (ovmontage != null)
                        montageIds.Add(ovmontageId);
                }
            }

            _SyncMontages(montageIds.Distinct());

        }

        /// <summary>
        /// Both lookups use AmplifierDescriptionId. When the id is missing, null is passed on, and
        /// _CompareSettings ignores a null source.
        /// </summary>
        private void _SyncAmplifier(Guid amplifierId)
        {
            var srcAmplifier = _srcConfig.AmplifiersEditable.FirstOrDefault(a => a.AmplifierDescriptionId == amplifierId);
            var destAmplifier = _destConfig.AmplifiersEditable.FirstOrDefault(a => a.AmplifierDescriptionId == amplifierId);

            if (_compareOnly)
                _CompareSettings(srcAmplifier, destAmplifier);
            else
                _configChanged |= _destConfig.ImportSetting(srcAmplifier, destAmplifier);
        }

        /// <summary>
        /// The source setup must exist, because its Channels are read directly. After the setup,
        /// the channel label names are synced, each once.
        /// </summary>
        private void _SyncAmplifierSetup(Guid amplifierSetupId)
        {
            var neededLabels = new List<string>();
            var srcAmplifierSetup = _srcConfig.AmplifierSetupsEditable.FirstOrDefault(s => s.AmplifierSetupId == amplifierSetupId);
            neededLabels.AddRange(srcAmplifierSetup.Channels.Select(c => c.LabelName));

            var destAmplifierSetup = _destConfig.AmplifierSetupsEditable.FirstOrDefault(s => s.AmplifierSetupId == amplifierSetupId);

            if (_compareOnly)
                _CompareSettings(srcAmplifierSetup, destAmplifierSetup);
            else
                _configChanged |= _destConfig.ImportSetting(srcAmplifierSetup, destAmplifierSetup);
                
            _SyncLabels(neededLabels.Distinct());
        }

        /// <summary>
        /// A null id means the perspective has no photic program, and nothing is done.
        /// </summary>
        private void _SyncPhoticProgram(Guid? photicProgramId)
        {
            if (photicProgramId != null)
            {
                var srcPhoticProgram = _srcConfig.PhoticProgramsEditable.FirstOrDefault(p => p.PhoticProgramId == photicProgramId);
                var destPhoticProgram = _destConfig.PhoticProgramsEditable.FirstOrDefault(p => p.PhoticProgramId == photicProgramId);

                if (_compareOnly)
                    _CompareSettings(srcPhoticProgram, destPhoticProgram);
                else
                    _configChanged |= _destConfig.ImportSetting(srcPhoticProgram, destPhoticProgram);
            }
        }

        /// <summary>
        /// Imports the label system, then the labels it names. This is also reached from
        /// _SyncMontages, so one label system can be processed several times in a run.
        /// </summary>
        private void _SyncLabelSystem(Guid labelSystemId)
        {
            var neededLabels = new List<string>();
            var srcLabelSystem = _srcConfig.LabelSystemsEditable.FirstOrDefault(l => l.LabelSystemId == labelSystemId);
            // The source label system must exist; SystemLabelNames is read without a null check.
            neededLabels.AddRange(srcLabelSystem.SystemLabelNames);

            var destLabelSystem = _destConfig.LabelSystemsEditable.FirstOrDefault(l => l.LabelSystemId == labelSystemId);

            if (_compareOnly)
                _CompareSettings(srcLabelSystem, destLabelSystem);
            else
                _configChanged |= _destConfig.ImportSetting(srcLabelSystem, destLabelSystem);
            
            _SyncLabels(neededLabels.Distinct());
        }

        private void _SyncOverviewSetup(Guid overviewSetupId)
        {
            var overviewIds = new List<Guid>();
            var transformationIds = new List<Guid>();
            var srcOverviewSetup = _srcConfig.OverViewSetupsEditable.FirstOrDefault(o => o.OverviewSetupId == overviewSetupId);
            // A missing source setup leaves both id lists empty, but null is still passed to
            // import or compare below.
            if (srcOverviewSetup != null)
            {
                if (srcOverviewSetup.Overviews != null)
                {
                    overviewIds.AddRange(srcOverviewSetup.Overviews.Select(o => o.OverviewId));

                    foreach (var srcOverview in srcOverviewSetup.Overviews)
                    {
                        if (srcOverview.Transformation != null)
                            transformationIds.Add(srcOverview.Transformation.TransformationId);
                    }
                }
            }

            var destOverviewSetup = _destConfig.OverViewSetupsEditable.FirstOrDefault(o => o.OverviewSetupId == overviewSetupId);

            if (_compareOnly)
                _CompareSettings(srcOverviewSetup, destOverviewSetup);
            else
                _configChanged |= _destConfig.ImportSetting(srcOverviewSetup, destOverviewSetup);

            _SyncOverviews(overviewIds);
            // Transformation ids are not deduplicated. A transformation used by two overviews is
            // processed twice.
            _SyncTransformations(transformationIds);
        }

        private void _SyncLayout(Guid layoutId)
        {
            var srcLayout = _srcConfig.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);
            var destLayout = _destConfig.LayoutsEditable.FirstOrDefault(l => l.LayoutId == layoutId);

            if (_compareOnly)
                _CompareSettings(srcLayout, destLayout);
            else
                _configChanged |= _destConfig.ImportSetting(srcLayout, destLayout);
        }

        private void _SyncOverviews(List<Guid> overviewIds)
        {
        }

        /// <summary>
        /// Each id is looked up independently in both caches, and a missing source item reaches
        /// ImportSetting or _CompareSettings as null.
        /// </summary>
        private void _SyncTransformations(List<Guid> transformationIds)
        {
            foreach (var transformationId in transformationIds)
            {
                var srcTrans = _srcConfig.TransformationsEditable.FirstOrDefault(t => t.TransformationId == transformationId);
                var destTrans = _destConfig.TransformationsEditable.FirstOrDefault(t => t.TransformationId == transformationId);

                if (_compareOnly)
                    _CompareSettings(srcTrans, destTrans);
                else
                    _configChanged |= _destConfig.ImportSetting(srcTrans, destTrans);

            }
        }

        private void _SyncPanelItems(List<Guid> panelItemIds)
        {
            foreach (var panelItemId in panelItemIds)
            {
                var srcPI = _srcConfig.PanelItemsEditable.FirstOrDefault(pi => pi.PanelItemId == panelItemId);
                var destPI = _destConfig.PanelItemsEditable.FirstOrDefault(pi => pi.PanelItemId == panelItemId);

                if (_compareOnly)
                    _CompareSettings(srcPI, destPI);
                else
                    _configChanged |= _destConfig.ImportSetting(srcPI, destPI);
            }
        }

        /// <summary>
        /// Event type ids from all palettes are gathered first, then synced once each after every
        /// palette has been handled.
        /// </summary>
        private void _SyncEventPalettes(IEnumerable<Guid> eventPalettesIds)
        {
            var eventTypeIds = new List<Guid>();
            foreach (var eventPaletteId in eventPalettesIds)
            {
                var srcEventPalette = _srcConfig.EventPalettesEditable.FirstOrDefault(ev => ev.EventPaletteId == eventPaletteId);
                // A palette missing from the source, or one without EventTypes, contributes no
                // event types but is still passed on.
                if (srcEventPalette?.EventTypes != null)
                    eventTypeIds.AddRange(srcEventPalette.EventTypes.Select(et => et.EventTypeId));

                var destEventPalette = _destConfig.EventPalettesEditable.FirstOrDefault(ev => ev.EventPaletteId == eventPaletteId);

                if (_compareOnly)
                    _CompareSettings(srcEventPalette, destEventPalette);
                else
                    _configChanged |= _destConfig.ImportSetting(srcEventPalette, destEventPalette);
            }

            _SyncEventTypes(eventTypeIds.Distinct());

        }

        private void _SyncEventTypes(IEnumerable<Guid> eventTypeIds)
        {
            foreach (var eventTypeId in eventTypeIds)
            {
                var srcEventType = _srcConfig.EventTypesEditable.FirstOrDefault(et => et.EventTypeId == eventTypeId);
                var destEventType = _destConfig.EventTypesEditable.FirstOrDefault(et => et.EventTypeId == eventTypeId);

                if (_compareOnly)
                    _CompareSettings(srcEventType, destEventType);
                else
                    _configChanged |= _destConfig.ImportSetting(srcEventType, destEventType);
            }
        }

        /// <summary>
        /// Every id must exist in the source MontagesEditable, since AllLabels and LabelSystemId
        /// are read directly.
        /// </summary>
        private void _SyncMontages(IEnumerable<Guid> montageIds)
        {
            var labelNames = new List<string>();
            foreach (var montageId in montageIds)
            {
                var srcMontage = _srcConfig.MontagesEditable.FirstOrDefault(m => m.MontageId == montageId);
                labelNames.AddRange(srcMontage.AllLabels);
                var destMontage = _destConfig.MontagesEditable.FirstOrDefault(m => m.MontageId == montageId);

                if (_compareOnly)
                    _CompareSettings(srcMontage, destMontage);
                else
                    _configChanged |= _destConfig.ImportSetting(srcMontage, destMontage);

                // A null LabelSystemId means the montage uses no label system.
                if (srcMontage.LabelSystemId != null)
                {
                    _SyncLabelSystem(srcMontage.LabelSystemId.Value);
                }
            }

            // Labels from all montages are merged, so a label used by several montages is synced
            // once per call.
            _SyncLabels(labelNames.Distinct());
        }

        /// <summary>
        /// Set to false by _CompareSettings on any difference. Only ComparePerspectives resets it
        /// to true.
        /// </summary>
        public Boolean CompareResults { get; set; }
        /// <summary>
        /// Entries take the form "TypeName 'Name' not equal" and are joined by a comma and newline.
        /// </summary>
        public String CompareMsg { get; set; }
        /// <summary>
        /// Filled in both import and compare mode, one line per differing label, separated by "\n".
        /// </summary>
        public String LabelSeriesDescriptionChanges { get; set; }
        /// <summary>
        /// Accumulates ImportSetting results with OR, so one true within a phase keeps it true
        /// until the next reset.
        /// </summary>
        private Boolean _configChanged { get; set; }
        /// <summary>
        /// Names are matched with OrdinalIgnoreCase in both caches. A name missing from the source
        /// throws and aborts the whole operation.
        /// </summary>
        private void _SyncLabels(IEnumerable<string> labelNames)
        {
            var seriesDescriptionIds = new List<Guid>();
            foreach (var labelName in labelNames)
            {
                var srcLabel = _srcConfig.LabelsEditable.FirstOrDefault(l => l.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase));
                if (srcLabel == null)
                    throw new Exception("Label with name: " + labelName + "is not found, please check case sensitivity");

                seriesDescriptionIds.Add(srcLabel.SeriesDescriptionId);

                var destLabel = _destConfig.LabelsEditable.FirstOrDefault(l => l.Name.Equals(labelName, StringComparison.OrdinalIgnoreCase));

                // Reported only when the label already exists at the destination. This check runs
                // before the import, so the destination description shown is the one before the
                // sync.
                if (destLabel != null && !destLabel.CompareForSync(srcLabel))
                {
                    if (LabelSeriesDescriptionChanges.Length > 0)
                        LabelSeriesDescriptionChanges += "\n";

                    // The format arguments are the label name, source description name and
                    // destination description name. A missing description gives a null argument,
                    // which string.Format writes as empty.
                    LabelSeriesDescriptionChanges += string.Format(Strings.SyncLabelSeriesDescriptionChangeString, srcLabel.Name, srcLabel.Description?.Name, destLabel.Description?.Name);
                }

                if (_compareOnly)
                    _CompareSettings(srcLabel, destLabel);
                else
                    _configChanged |= _destConfig.ImportSetting(srcLabel, destLabel);

            }

            // The series descriptions of all visited labels follow the labels, each id once.
            _SyncSeriesDescriptions(seriesDescriptionIds.Distinct());

        }

        private void _SyncSeriesDescriptions(IEnumerable<Guid> seriesDescriptionIds)
        {
            foreach (var seriesDescriptionId in seriesDescriptionIds)
            {
                var srcSeriesDescription = _srcConfig.SeriesDescriptionsEditable.FirstOrDefault(sd => sd.SeriesDescriptionId == seriesDescriptionId);
                var destSeriesDescription = _destConfig.SeriesDescriptionsEditable.FirstOrDefault(sd => sd.SeriesDescriptionId == seriesDescriptionId);

                if (_compareOnly)
                    _CompareSettings(srcSeriesDescription, destSeriesDescription);
                else
                    _configChanged |= _destConfig.ImportSetting(srcSeriesDescription, destSeriesDescription);
            }
        }
        /// <summary>
        /// A null source is ignored, and a null destination is never reported, so items missing at
        /// the destination do not fail the comparison. Equality uses the item's Equals. For
        /// example, an instance of a class Layout named "A" that differs gives "Layout 'A' not
        /// equal".
        /// </summary>
        private void _CompareSettings(ISettingsInfo srcItem, ISettingsInfo destItem)
        {
            if (srcItem == null)
                return;

            if (destItem != null && !srcItem.Equals(destItem))
            {
                CompareResults = false;
                if (CompareMsg.Length > 0) CompareMsg += ", \n";
                CompareMsg += srcItem.GetType().Name + " '" + srcItem.Name + "' not equal";
            }
        }
        #endregion

    }

}
