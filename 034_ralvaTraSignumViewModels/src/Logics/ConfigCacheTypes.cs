namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// Collection kinds of the config cache; ConfigCacheTypesHelper maps a type name to one.
    /// </summary>
    public enum ConfigCacheTypes
    {
        Unknown_Type,
        Perspective_Type,
        Montage_Type,
        EventPalette_Type,
        PhoticProgram_Type,
        AmplifierDescription_Type,
        AmplifierSetup_Type,
        EventType_Type,
        EventCategory_Type,
        EventPriority_Type,
        Label_Type,
        Transformation_Type,
        LabelSystem_Type,
        SeriesDescription_Type,
        MeasurementTool_Type,
        OverviewSetup_Type,
        PanelItem_Type,
        GlobalParameters_Type,
        Layout_Type
    }
}
