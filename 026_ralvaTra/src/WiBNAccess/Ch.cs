namespace WiBNAccess
{
    /// <summary>
    /// Channel ids of the WiFENVEZA headset, as WiBNReader hands them to OnSetDataPoint. The electrode ids stay in
    /// 1..15, the range ImpedanceWord has bits for; F7 and F8 keep the ids Channels.ChannelIdToChannel knows, the
    /// others take ids it maps to None. Each impedance id is its electrode's id plus 100.
    /// </summary>
    public static class Ch
    {
        public const int LeftMastoid = 1;
        public const int LeftEarlobe = 2;
        public const int F7 = 3;
        public const int F8 = 4;
        public const int Fz = 9;
        public const int RightEarlobe = 10;
        public const int MiddleLines = 13;
        public const int RightMastoid = 14;

        public const int Impedance_LeftMastoid = 101;
        public const int Impedance_LeftEarlobe = 102;
        public const int Impedance_F7 = 103;
        public const int Impedance_F8 = 104;
        public const int Impedance_Fz = 109;
        public const int Impedance_RightEarlobe = 110;
        public const int Impedance_Middlelines = 113;
        public const int Impedance_RightMastoid = 114;

        public const int Sao2 = 200;
        public const int Battery = 201;
    }
}
