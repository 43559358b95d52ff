using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// The items a perspective refers to by id, resolved from a config cache by Populate, and the
    /// acquisition settings that belong to an acquire perspective.
    /// </summary>
    public partial class Perspective
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as Perspective; the populated items are not copied.</summary>
        public new Perspective Clone() { return (Perspective)base.Clone(); }

        [DataMember] public AllChannelControl AcquireAllChannelControl { get; set; }
        [DataMember] public Timebase AcquireTimebase { get; set; }

        public Montage AcquireMontage { get; set; }
        public Montage Montage { get; set; }
        public ObservableCollection<Montage> Montages { get; set; }
        public ObservableCollection<EventPalette> EventPalettes { get; set; }
        public EventPalette EventPalette { get; set; }
        public EventPalette OperatorViewEventPalette { get; set; }
        public EventPalette PatientViewEventPalette { get; set; }
        public OverviewSetup OverviewSetup { get; set; }
        public Layout Layout { get; set; }
        public Layout SecondLayout { get; set; }
        public AmplifierSetup AmplifierSetup { get; set; }
        public LabelSystem LabelSystem { get; set; }
        public IEnumerable<PanelItem> PanelItems { get; set; }

        public bool IsAcquirePerspectiveType
        {
            get { return PerspectiveTypeId == PerspectiveTypes.Acquire; }
        }

        /// <summary>
        /// Resolves the ids from the cache; an id the cache does not hold leaves its item null.
        /// The palette list is every palette of the cache, the panel items those of this perspective.
        /// </summary>
        public void Populate(IConfigCacheProxy cache)
        {
            var montages = cache.Montages ?? cache.MontagesEditable;
            Montages = new ObservableCollection<Montage>(montages?.Where(m => MontageIds != null && MontageIds.Contains(m.MontageId)) ?? Enumerable.Empty<Montage>());
            Montage = montages?.FirstOrDefault(m => m.MontageId == MontageId);
            var palettes = cache.EventPalettes ?? cache.EventPalettesEditable;
            EventPalettes = new ObservableCollection<EventPalette>(palettes ?? Enumerable.Empty<EventPalette>());
            EventPalette = EventPalettes.FirstOrDefault(p => p.EventPaletteId == EventPaletteId);
            OperatorViewEventPalette = EventPalettes.FirstOrDefault(p => p.EventPaletteId == OperatorViewEventPaletteId);
            PatientViewEventPalette = EventPalettes.FirstOrDefault(p => p.EventPaletteId == PatientViewEventPaletteId);
            OverviewSetup = cache.OverViewSetupsEditable?.FirstOrDefault(o => o.OverviewSetupId == OverviewSetupId);
            Layout = cache.LayoutsEditable?.FirstOrDefault(l => l.LayoutId == LayoutId);
            SecondLayout = cache.LayoutsEditable?.FirstOrDefault(l => l.LayoutId == SecondLayoutId);
            AmplifierSetup = (cache.AmplifierSetups ?? cache.AmplifierSetupsEditable)?.FirstOrDefault(a => a.AmplifierSetupId == AmplifierSetupId);
            LabelSystem = (cache.LabelSystems ?? cache.LabelSystemsEditable)?.FirstOrDefault(l => l.LabelSystemId == LabelSystemId);
            PanelItems = (cache.PanelItems ?? cache.PanelItemsEditable)?.Where(p => p.PerspectiveId == PerspectiveId).OrderBy(p => p.Index).ToList();
        }

        /// <summary>
        /// Whether the perspective refers to the item (by its id, or for a panel item by owner).
        /// </summary>
        public bool HasItem(ISettingsInfo info)
        {
            switch (info)
            {
                case Montage montage:
                    return montage.MontageId == MontageId || (MontageIds != null && MontageIds.Contains(montage.MontageId));
                case EventPalette palette:
                    return palette.EventPaletteId == EventPaletteId || palette.EventPaletteId == OperatorViewEventPaletteId || palette.EventPaletteId == PatientViewEventPaletteId;
                case OverviewSetup overview:
                    return overview.OverviewSetupId == OverviewSetupId;
                case Layout layout:
                    return layout.LayoutId == LayoutId || layout.LayoutId == SecondLayoutId;
                case AmplifierSetup setup:
                    return setup.AmplifierSetupId == AmplifierSetupId;
                case LabelSystem labelSystem:
                    return labelSystem.LabelSystemId == LabelSystemId;
                case PhoticProgram photic:
                    return photic.PhoticProgramId == PhoticProgramId;
                case PanelItem panelItem:
                    return panelItem.PerspectiveId == PerspectiveId;
            }
            return false;
        }
    }
}
