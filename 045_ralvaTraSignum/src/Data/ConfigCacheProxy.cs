/*
 * Declares a disposable cache of configuration collections. It is initialized from an IConfigCache
 * host, then changed, applied, and either saved or reverted. Many setting kinds appear twice, as a
 * plain collection and an Editable one. Some appear only once, such as EventCategories plainly or
 * LayoutsEditable editably, and GlobalParameters has only an editable form. Three flags report
 * whether changes exist, were applied but not saved, or were saved. Settings move in and out as
 * ISettingsInfo items through Update, ImportSetting, ImportSettings and ExportSettings.
 */
namespace ralvaTra.Signum.Data;

using System;
using System.Collections.Generic;

using ralvaTra.Signum.Data.Parameters;

public interface IConfigCacheProxy : IDisposable
{
    void Revert();

    /// <summary>
    /// doNotSetLastUpdated defaults to false, so a plain Save() call passes false.
    /// </summary>
    void Save(bool doNotSetLastUpdated = false);

    void Save(Guid? userId);

    void SaveAfterConfigSync(bool applyToHostOneByOne);

    void SaveConfigInfoes(List<Guid> infoTypes);

    void Apply();

    void Apply(Guid? userId);

    /// <summary>
    /// all defaults to false when omitted, so callers get the false behaviour unless they ask for
    /// all.
    /// </summary>
    void Initialize(IConfigCache host, bool all = false);

    bool IsAppliedButNotSaved { get; }

    bool IsChanged { get; }

    bool IsSaved { get; }

    bool SuppressConfigChangeNotify { get; set; }

    /// <summary>
    /// The event is nullable and stays null until a handler subscribes, so raise it with ?.Invoke
    /// or a null check.
    /// </summary>
    event EventHandler<ConfigCacheEventArgs>? ConfigCacheStatusChanged;

    CacheItemsCollection<EventCategory>? EventCategories { get; }

    CacheItemsCollection<EventPalette>? EventPalettes { get; }

    CacheItemsCollection<EventPalette>? EventPalettesEditable { get; }

    CacheItemsCollection<EventPriority>? EventPriorities { get; }

    CacheItemsCollection<EventType>? EventTypes { get; }

    CacheItemsCollection<EventType>? EventTypesEditable { get; }

    CacheItemsCollection<Label>? Labels { get; }

    CacheItemsCollection<Label>? LabelsEditable { get; }

    CacheItemsCollection<LabelSystem>? LabelSystems { get; }

    CacheItemsCollection<LabelSystem>? LabelSystemsEditable { get; }

    CacheItemsCollection<MeasurementTool>? MeasurementTools { get; }

    CacheItemsCollection<Montage>? Montages { get; }
    CacheItemsCollection<Montage>? MontagesEditable { get; }
    CacheItemsCollection<ConfigMontageCollection>? ConfigMontages { get; }

    CacheItemsCollection<Perspective>? Perspectives { get; }
    CacheItemsCollection<Perspective>? PerspectivesEditable { get; }

    CacheItemsCollection<SeriesDescription>? SeriesDescriptions { get; }

    CacheItemsCollection<SeriesDescription>? SeriesDescriptionsEditable { get; }

    CacheItemsCollection<Transformation>? Transformations { get; }
    CacheItemsCollection<Transformation>? TransformationsEditable { get; }

    CacheItemsCollection<AmplifierDescription>? Amplifiers { get; }
    CacheItemsCollection<AmplifierDescription>? AmplifiersEditable { get; }

    CacheItemsCollection<AmplifierSetup>? AmplifierSetups { get; }
    CacheItemsCollection<AmplifierSetup>? AmplifierSetupsEditable { get; }

    CacheItemsCollection<OverviewSetup>? OverViewSetupsEditable { get; }
    CacheItemsCollection<Layout>? LayoutsEditable { get; }

    CacheItemsCollection<PanelItem>? PanelItems { get; }
    CacheItemsCollection<PanelItem>? PanelItemsEditable { get; }

    CacheItemsCollection<PhoticProgram>? PhoticPrograms { get; }
    CacheItemsCollection<PhoticProgram>? PhoticProgramsEditable { get; }
    CacheItemsCollection<AmplifierUnitInfo>? AmplifierUnitsEditable { get; }
    CacheItemsCollection<AmplifierUnitInfo>? AmplifierUnits { get; }

    GlobalParameters? GlobalParametersEditable { get; }

    /// <summary>
    /// setmodified defaults to true, so a caller must pass false explicitly to opt out of that
    /// behaviour.
    /// </summary>
    void Update(ISettingsInfo setupFromServer, bool setmodified = true);

    bool ImportSetting(ISettingsInfo srcItem, ISettingsInfo destItem);
    /// <summary>Items of the given settings areas (info type, optional item id).</summary>
    ISettingsInfo[] ExportSettings(Tuple<Guid, Guid?>[] settings);
    /// <summary>
    /// Takes the same ISettingsInfo array type that ExportSettings returns, so an exported array
    /// can be passed straight back in.
    /// </summary>
    void ImportSettings(ISettingsInfo[] settings);

    PerspectiveLastUpdated[] GetPerspectivesLastUpdated();

    bool PreserveState_AddOrUpdateThenSave(ISettingsInfo item, bool isAdd);
}

/// <summary>
/// NotNew is the zero value, so an unset field of this type reads as NotNew.
/// </summary>
public enum PerspectiveLastUpdatedStatus
{
    NotNew,
    Newer,
    New,
    NotAvailable
}

/// <summary>
/// Unknown is the zero value, so a default or unset PerspectiveType reads as Unknown.
/// </summary>
public enum PerspectiveType
{
    Unknown,
    Review,
    Acquire
}
