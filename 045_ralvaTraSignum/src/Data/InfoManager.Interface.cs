/*
 * Declares an info store tied to a DisplayId. Infos are set and looked up by type and time,
 * changes are raised through InfoChanged, and as-recorded montage and amplifier setup collections
 * are exposed.
 */
using System;

using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data;
public enum InfoChangeType
{
    Add,
    Update,
    Delete
}

public interface IInfoManager
{
    event EventHandler<InfoChangedEventArgs>? InfoChanged;

    AsRecordedMontageCollection? AsRecordedMontage { get; set; }

    Guid DisplayId { get; }

    void SetInfo(IInfoBase info);

    IInfoBase GetInfo(Guid type, DateTime time);

    bool IsAsRecordedModified { get; }

    bool InAsRecorded { get; }

    AsRecordedAmplifierSetupCollection AmplifierSetupCollection { get; set; }
}
