namespace WiBNAccess
{
    /// <summary>
    /// The WiFENVEZA electrodes (C3..T6), their bipolar pairs, the hemisphere summaries (LH, RH) and the reference;
    /// EDF_Annotations and WIBN_Impedances are the two non-signal records. Channels works with the names only.
    /// </summary>
    public enum Channel
    {
        None,
        F7, F8, T3, T4, T5, T6, C3, C4,
        F7_C3, F7_T3, T3_C3, T3_T5, T5_C3,
        F8_C4, F8_T4, T4_C4, T4_T6, T6_C4,
        LH, RH, REF,
        EDF_Annotations,
        WIBN_Impedances
    }

    public enum Hemisphere
    {
        None,
        Left,
        Right
    }
}
