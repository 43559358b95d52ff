/*
 * Declares settings contracts and small enums. ISettingsInfo combines a name with change
 * notification and cloning, and adds subscribe and pre-apply hooks.
 */
using System;
using System.ComponentModel;

namespace ralvaTra.Signum.Data;

public interface ISettingsInfo : INamedInfo, INotifyPropertyChanged, ICloneable
{
    void SubscribeToChange();
    void PreApply();
}

public enum LabelFlags
{
    None = 0x00,
    AAR = 0x01,
}

public enum NumericalTypes
{
    NotNumerical,
    Integer,
    Decimal,
    Enumeration
}

public interface INamedInfo : ralvaTra.Patient.Extensions.IInfoBase
{
    string Name { get; }
}
