using System;

namespace ralvaTra.Signum.Config.Data
{
    /// <summary>
    /// Dummy class to hold all parameter Ids.
    /// </summary>
    public static class ParameterIds
    {
        /// <summary>
        /// Major version of database.
        /// </summary>
        public static readonly Guid MajorVersion = new Guid("63724B4C-BA2F-4CD5-B2D6-FB4C2F7DA530");

        /// <summary>
        /// Minor version of database.
        /// </summary>
        public static readonly Guid MinorVersion = new Guid("2C16E3DD-C0D5-4746-92CB-DC7908373C16");

        /// <summary>
        /// Revision version of database.
        /// </summary>
        public static readonly Guid RevisionVersion = new Guid("30402eb2-a8c2-4cae-8b4a-876a9078f137");

        /// <summary>
        /// OnlineImportBehaviour.
        /// </summary>
        public static readonly Guid OnlineImportBehaviour = new Guid("F38067CE-2B9C-4F20-87C2-12E840D4AE59");

        /// <summary>
        /// OnlineImportVerification.
        /// </summary>
        public static readonly Guid OnlineImportVerification = new Guid("F38067CE-2B9C-4F20-87C2-12E840D4AE60");

        /// <summary>
        /// Notch filter frequency in Signum.
        /// </summary>
        public static readonly Guid NotchFrequency = new Guid("64193560-113b-4de7-888b-43aebdf66be0");

        /// <summary>
        /// VitalSigns serial port.
        /// </summary>
        public static readonly Guid VitalSignsSerialPort = new Guid("38CCEC12-5AC6-4179-9961-FEABE01BE670");

        /// <summary>
        /// Second VitalSigns serial port.
        /// </summary>
        public static readonly Guid VitalSigns_2_SerialPort = new Guid("C59937C0-634E-4693-998E-55429495C6A3");

        /// <summary>
        /// NIRS serial port.
        /// </summary>
        public static readonly Guid NIRSSerialPort = new Guid("4D34242E-EA68-44EB-9995-78E03FEB8CF3");

        /// <summary>
        /// LockedModeVisibility.
        /// </summary>
        public static readonly Guid LockedModeVisibility = new Guid("4AB91C88-E0F0-4035-8E3B-5F0F850BAA67");

        /// <summary>
        /// DefaultCameraPassword.
        /// </summary>
        public static readonly Guid DefaultCameraPassword = new Guid("2112ac73-3a94-4ea2-8713-d6d2d424bdd1");

        /// <summary>
        /// Video extension.
        /// </summary>
        public static readonly Guid VideoExtension = new Guid("b0683e7a-8d16-4ede-8cbf-4f7a3d07c9fa");

        /// <summary>
        /// SharedCamerasEnabled.
        /// </summary>
        public static readonly Guid SharedCamerasEnabled = new Guid("729D927A-97BD-49BD-BEFB-057F2343C886");

        /// <summary>
        /// Discrepancy limit for signum saats fields.
        /// </summary>
        public static readonly Guid NumberOfStandardDeviations = new Guid("94A92019-F756-4E33-9D31-C98D518B0DFE");

        /// <summary>
        /// IsEncevisActive.
        /// </summary>
        public static readonly Guid IsEncevisActive = new Guid("925F923A-E7D0-4683-9F92-CA07E94DE600");

        /// <summary>
        /// Encevis IP Address
        /// </summary>
        public static readonly Guid EncevisIPAddress = new Guid("71C2D2FF-B197-473D-9CC6-1956E1947068");

        /// <summary>
        /// Amplifier special settings
        /// </summary>
        public static readonly Guid AmplifierSpecialSettings = new Guid("4FA4D28F-3253-4EBD-B2F5-21CEBE4AA94F");
    }
}
