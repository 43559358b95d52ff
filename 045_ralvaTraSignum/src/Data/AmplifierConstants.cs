using System;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Provides information that is shared by a wide range of Host and device applications.
    /// </summary>
    public class AmplifierConstants
    {
        /// <summary>
        /// Contains the assembly name the amplifiers will be rendered to.
        /// </summary>
        public static string AmplifiersAssemblyName = "ralvaTra.Signum.Amplifiers";



        /* DC/Aux stuff are not amplifier dependent */
        /// <summary>
        /// The known amplifiers
        /// </summary>
        public static Guid T4_32AmplifierId = new Guid("8A785322-3645-4D42-B5B4-C9226F0358DB");        //type:32
        /// <summary>
        /// The known amplifiers
        /// </summary>
        public static Guid T4_68AmplifierId = new Guid("C656A9E5-0E4D-4EA2-BC86-D359EF081A88");        // type:68
        /// <summary>
        /// The known amplifiers
        /// </summary>
        public static Guid T4_ICUAmplifierId = new Guid("7EC8E199-9C62-49CA-AE24-625DC798D466");      //type:68i
        /// <summary>
        /// The known amplifiers
        /// </summary>
        public static Guid T4A_AmplifierId = new Guid("65141E14-6083-47CC-B01D-621FCC49B4CD");         //type:68i
        /// <summary>
        /// The known amplifiers
        /// </summary>
        public static Guid R40AmplifierId = new Guid("4CCA39FC-85F5-4EF8-90D0-C93CCFA85115");
        /// <summary>
        /// The known amplifiers
        /// </summary> 
        public static Guid TrackitT24_8 = new Guid("2F1285C8-E9D1-4F53-A088-1B98CC1872DF");
        /// <summary>
        /// The known amplifiers
        /// </summary> 
        public static Guid TrackitT18_8 = new Guid("C7772732-90B7-4B52-B0C1-5AB8E06EBA59");
        /// <summary>
        /// The known amplifiers
        /// </summary> 
        public static Guid TrackitT32_0 = new Guid("B9972CDD-621B-4409-92BC-6B8E3C054501");
        /// <summary>
        /// The known amplifiers
        /// </summary> 
        public static Guid TrackitT24_0 = new Guid("30DAC3A2-EE72-4308-AA5C-A1345E797593");
        /// <summary>
        /// The known amplifiers
        /// </summary>        
        public static Guid SOLTEZA_WiFENVEZA_100 = new Guid("9142A303-23A2-4F95-9953-C759ADDA5435");
        /// <summary>
        /// The known amplifiers
        /// </summary> 
        public static Guid Generation = new Guid("5A6238FD-FF71-4374-A561-8E1D2ECC9DBA");
        /// <summary> 
        /// The known amplifiers
        /// </summary>
        public static Guid TrackitT20_4 = new Guid("17CE9D98-E506-40F7-B3E3-32B9DA618719");
        /// <summary>
        /// The known Stratus amplifiers
        /// </summary>
        public static Guid M48 = new Guid("57A24210-8CC7-4AAF-B922-ABA311724805"); // M48
        /// <summary>
        /// The known Stratus amplifiers
        /// </summary>
        public static Guid M10 = new Guid("C7DBD97A-69AB-424D-861A-5E36D57B8374"); // M10

        /// <summary>
        /// The known BeMobile amplifiers.
        /// </summary>
        public static Guid BEMicro = new Guid("ec08deca-4903-42c8-8230-91b994816bc3");

        /// <summary>
        /// The known BeMobile amplifiers.
        /// </summary>
        public static Guid BEProLight = new Guid("f537a4e8-38f4-4e07-9db6-aea9921e360b");

        /// <summary>
        /// The known StatX24 amplifier
        /// </summary>
        public static Guid StatX24 = new Guid("c9c4d29a-ebf2-4b2a-be0f-7af6d3105e20");

        /// <summary>
        /// The known SD Plus amplifier
        /// </summary>
        public static Guid SDPlus = new Guid("235da91f-8f29-4d91-aac2-99cf5ed06578");

        /// <summary>
        /// The Morpheus amplifier
        /// </summary>
        public static Guid Morpheus = new Guid("7EC47802-192A-48CB-8F17-0F0BB14A1FF1");

        /// <summary>
        /// The EE 225 amplifier.
        /// </summary>
        public static Guid EE225 = new Guid("DB962D93-0914-4FBD-A561-2B3AD8741E40");
        /// <summary>
        /// The EE 411 amplifier.
        /// </summary>
        public static Guid EE411 = new Guid("0D993CA2-5744-4895-8E03-DA19D5EA4505");
        /// <summary>
        /// The EE 511 amplifier.
        /// </summary>
        public static Guid EE511 = new Guid("3F99BEDE-5628-4A16-943D-F2B123BF1917");

        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTra32 = new Guid("AF5A99DC-6DB1-4567-89F1-FBCE5FB100E3");
        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTra64 = new Guid("1A23FD38-CC37-4E33-90CD-2C82B168A698");
        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTra128 = new Guid("1888928B-4934-4F8B-820F-4647F3229781");
        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTraSleep = new Guid("116E556B-F204-483C-97CC-6E205076BD0B");
        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTraSleep_32 = new Guid("A4EEA534-EDBA-49B5-8706-38C6899BAB44");
        /// <summary>
        /// TELLERA amplifier types.
        /// </summary>
        public static Guid TelviTraFENVEZA = new Guid("F3C14F91-720E-48AB-B8C0-78D9742BE8FC");

        /// <summary>
        /// Pcu TYpe
        /// </summary>
        public enum PCUTypes
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            /// The pcu24 4
            /// </summary>
            PCU24_4 = 1,
            /// <summary>
            /// The pcu64 4
            /// </summary>
            PCU64_4 = 2,
            /// <summary>
            /// The pcu32 3
            /// </summary>
            PCU32_3 = 3,
        };

        /// <summary>
        /// Gets the type of the pcu.
        /// </summary>
        /// <param name="pcuType">Type of the pcu.</param>
        /// <returns></returns>
        public static String GetPCUTypeName(PCUTypes pcuType)
        {
            // Only three enum members get a display name; None and any value outside the enum fall
            // to ToString, so None yields "None" and an undefined value such as 7 yields "7".
            switch (pcuType)
            {
                case PCUTypes.PCU24_4:
                    return "PCU24+8";
                case PCUTypes.PCU32_3:
                    return "PCU32+3";
                case PCUTypes.PCU64_4:
                    return "PCU64+4";
                default:
                    return pcuType.ToString();
            }
        }


        /// <summary>
        /// Determines whether is trackit amplifier the specified amplifier id.
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static Boolean IsTrackitAmplifier(Guid? amplifierId)
        {
            // A null id belongs to no family. Each Is... check below begins this way, so callers
            // may pass an unset Guid? without testing it first.
            if (amplifierId == null)
                return false;

            // Trackit membership is exactly these five ids. A new Trackit model must be added here
            // too, or it will not get the Trackit setup view model and will not count as
            // Trackit-or-newer.
            if (amplifierId == TrackitT24_8 || amplifierId == TrackitT18_8
                || amplifierId == TrackitT32_0 || amplifierId == TrackitT24_0
                || amplifierId == TrackitT20_4)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether [is t4 amplifier] [the specified amplifier id].
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static Boolean IsT4_Amplifier(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // T4A_AmplifierId is deliberately absent: this check covers only the three T4 ids.
            // Callers that also want T4A test for it separately, as IsLifelines_R40orNewer and
            // GetAmplifierResolution do.
            if (amplifierId == T4_32AmplifierId || amplifierId == T4_68AmplifierId
                || amplifierId == T4_ICUAmplifierId)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether [is lifelines amplifier r40 or newer] [the specified amplifier id].
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static Boolean IsLifelinesAmplifier_R40orNewer(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // This group is R40 plus every T4 variant, T4A included. It is a superset of
            // IsT4_Amplifier.
            if (amplifierId == R40AmplifierId || IsT4_Amplifier(amplifierId)
                || amplifierId == T4A_AmplifierId)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether [is lifelines amplifier trackit or newer] [the specified amplifier id].
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static Boolean IsLifelinesAmplifier_TrackitOrNewer(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // Trackit-or-newer is the union of the Trackit group and the R40-or-newer group. It
            // covers R40, the T4 family, T4A and the five Trackit ids, and nothing else.
            if (IsTrackitAmplifier(amplifierId) || IsLifelinesAmplifier_R40orNewer(amplifierId))
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified amplifier identifier is stratus amplifier.
        /// </summary>
        /// <param name="amplifierId">The amplifier identifier.</param>
        /// <returns></returns>
        public static Boolean IsStratusAmplifier(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // Only M48 and M10 count as Stratus. GetStratusCM1amplifiers returns the same two ids.
            if (amplifierId == M48 || amplifierId == M10)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified amplifier identifier is TELLERA amplifier.
        /// </summary>
        /// <param name="amplifierId">The amplifier identifier.</param>
        /// <returns></returns>
        public static Boolean IsTELLERAAmplifier(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // Six Sienna ids make up the TELLERA group, the two sleep ids included.
            // IsTELLERASleepAmplifier is therefore a subset of this.
            if (amplifierId == TelviTra32
                || amplifierId == TelviTra64
                || amplifierId == TelviTra128
                || amplifierId == TelviTraSleep
                || amplifierId == TelviTraSleep_32
                || amplifierId == TelviTraFENVEZA)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the specified amplifier identifier is TELLERA sleep amplifier.
        /// </summary>
        /// <param name="amplifierId">The amplifier identifier.</param>
        /// <returns></returns>
        public static Boolean IsTELLERASleepAmplifier(Guid? amplifierId)
        {
            if (amplifierId == null)
                return false;

            // Both sleep variants count. The 32 variant is not treated differently here.
            if (amplifierId == TelviTraSleep
                || amplifierId == TelviTraSleep_32)
                return true;

            return false;
        }

        /// <summary>
        /// Gets the stratus cm1amplifiers.
        /// </summary>
        /// <returns></returns>
        public static List<Guid> GetStratusCM1amplifiers()
        {
            // A new list is built on each call, so callers may modify it without affecting other
            // callers.
            return new List<Guid>() { M10, M48 };
        }

        /// <summary>
        /// Determines whether the amplifier supports the 3 byte sample size.
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static Boolean Supports3ByteSampleSize(Guid? amplifierId)
        {
            // Equals on a Guid? with a value compares the underlying Guid. The null check above is
            // still needed so that a null id returns false rather than relying on Nullable
            // semantics.
            if (amplifierId == null)
                return false;
            // Amplifiers not listed here, the Trackit, BeMobile, Morpheus and TELLERA ids among them,
            // report no 3-byte support.
            if (amplifierId.Equals(R40AmplifierId))
                return true;
            if (IsT4_Amplifier(amplifierId))
                return true;
            if (amplifierId.Equals(T4A_AmplifierId))
                return true;
            if (IsStratusAmplifier(amplifierId))
                return true;
            if (amplifierId.Equals(SDPlus))
                return true;

            // EE amplifiers
            if (amplifierId.Equals(EE225))
                return true;
            if (amplifierId.Equals(EE411))
                return true;
            if (amplifierId.Equals(EE511))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the amplifier resolution.
        /// </summary>
        /// <param name="hwChannel">The hw channel.</param>
        /// <param name="dcValue">The dc value.</param>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static double GetAmplifierResolution(int hwChannel, Double dcValue, Guid amplifierId)
        {
            // These three hardware channel ranges are treated as FENVEZA: 8–15, 24–55 and 80–111.
            // Channels 56–59, 63, 64, 0–7, 16–23, 66–79 and 112 and up fall through to the DC/aux
            // branch at the end.
            if ((hwChannel >= 24 && hwChannel <= 55)        //FENVEZA
                || (hwChannel >= 8 && hwChannel <= 15)    //FENVEZA
                || (hwChannel >= 80 && hwChannel <= 111)) //FENVEZA
            {
                // The dcValue test comes before the amplifier test. Any positive dcValue on an FENVEZA
                // channel therefore returns the R40 16-bit FENVEZA resolution, whatever amplifier id
                // is passed.
                if (dcValue > 0) //Attention: 16Bit DC is only for T4A and R40
                    return R40Resolution_16BitFENVEZA; //R40 FENVEZA

                //Anything with 68 FENVEZA channel is T4A!!
                if (amplifierId == T4A_AmplifierId || IsT4_Amplifier(amplifierId))
                    return T4_Resolution_FENVEZA;

                // Any amplifier that is neither T4 nor T4A gets the R40 FENVEZA factor, unknown or
                // Trackit ids included.
                return R40Resolution_FENVEZA; //R40 FENVEZA
            }
            else if ((hwChannel >= 60 && hwChannel <= 62)   //SPO2 stuff
                     || hwChannel == 65)                       //Trigger/Photic
            {
                // SpO2-related channels 60–62 and the trigger/photic channel 65 are passed through
                // unscaled, with a factor of 1. This holds for every amplifier and every dcValue.
                return 1;
            }
            else
            {
                // Zero or negative dcValue selects the 24-bit DC factor; only a strictly positive
                // value selects the 16-bit one.
                if (dcValue > 0) //Attention: 16Bit DC is only for T4A and R40
                    return _Get_16BitDC_Resolution(amplifierId);
                else
                    return _Get_DC_Resolution(amplifierId);
            }
        }

        /// <summary>
        /// Gets the dc resolution.
        /// </summary>
        /// <param name="ampId">The amplifier id.</param>
        /// <returns></returns>
        static Double _Get_DC_Resolution(Guid ampId)
        {
            // Only T4A has its own DC factor. Every other id, T4 included, uses the R40 value.
            if (ampId == T4A_AmplifierId)
                return T4A_Resolution_DC;
            else
                return R40Resolution_DC; //should work conform
        }

        /// <summary>
        /// Gets the 16 bit dc resolution.
        /// </summary>
        /// <param name="ampId">The amplifier id.</param>
        /// <returns></returns>
        static Double _Get_16BitDC_Resolution(Guid ampId)
        {
            // Same split as the 24-bit case: T4A gets its own 16-bit DC factor and every other id
            // uses R40's.
            if (ampId == T4A_AmplifierId)
                return T4A_Resolution_16BitDC;
            else
                return R40Resolution_16BitDC; //should work conform
        }

        /// <summary>
        /// Gets the trackit resolution.
        /// </summary>
        /// <param name="hwChannel">The hw channel.</param>
        /// <returns></returns>
        public static Double GetTrackitResolution(int hwChannel)
        {
            // The ranges do not overlap, so the order of the tests does not matter. Channels 16–23
            // are DC, 4–7 are AUX, and every other channel, negative ones included, uses the base
            // factor.
            if (hwChannel >= 16 && hwChannel <= 23)
            {
                // The DC factor is 50 times the base one: 0.16784924 × 50 = 8.39246. The AUX
                // factor is 10 times DC, that is 500 times the base.
                return TrackitResolution_DC;
            }
            else if (hwChannel >= 4 && hwChannel <= 7)
            {
                return TrackitResolution_AUX;
            }
            else
            {
                return TrackitResolution;
            }
        }

        #region Resolution

        /// <summary>
        /// The trackit resolution
        /// </summary>
        public readonly static double TrackitResolution = 0.16784924086366043;

        /// <summary>
        /// The trackit resolution_ DC
        /// </summary>
        public readonly static double TrackitResolution_DC = 8.392462043183032;

        /// <summary>
        /// The trackit resolution_ aux
        /// </summary>
        public readonly static double TrackitResolution_AUX = 83.9246204318303;

        /// <summary>
        /// The r40 resolution_ dc
        /// </summary>
        public const double R40Resolution_DC = 0.13411045873;

        /// <summary>
        /// The R40 resolution of 16BitDC_FENVEZA based on vendor documentation (NOT confirmed by Fraunhofer). Is the RESOLUTION for Fraunhofer SDK method "lc_etn_e x40_dc_sample_16().
        /// </summary>
        /// <remarks>
        /// Obviously they also say that the sample needs to be divided by 64 BUT THIS SEEMS TO BE ALREADY MULTIPLIED BY THE SDK itself? Seems to be 2^17 - 2.
        /// They also say it takes absolut value but then the value -1 seems te be right.
        /// </remarks>
        public const double R40Resolution_16BitDC = 34.3327992676;

        /// <summary>
        /// The t4 resolution_ fenveza
        /// </summary>
        public const double T4_Resolution_FENVEZA = 0.04470348624607839;

        /// <summary>
        /// The T4A resolution of DC based on vendor documentation (NOT confirmed by Fraunhofer). Is the RESOLUTION for Fraunhofer SDK method "lc_et4a_dc_sample_16().
        /// </summary>
        /// <remarks>
        /// Obviously they also say that the sample needs to be divided by 64 BUT THIS SEEMS TO BE ALREADY MULTIPLIED BY THE SDK itself? Seems to be 2^17 - 2.
        /// They also say it takes absolut value but then the value -1 seems te be right.
        /// </remarks>
        public const double T4A_Resolution_DC = 0.178813934326172;

        /// <summary>
        /// T4 A resolution ; this one is for Fraunhofer SDK 
        /// </summary>
        /// <remarks>
        /// As documented: Resolution of T4-A is 0.178813, and the number should be divided by 64, because only 17 of the 24 bits of the sample data carry information.
        /// The Signum code seems to reuse the fact, that the original DC resolution IS SCALED by 64, for the CORRECT DC RESOLUTION
        /// </remarks>
        public const double T4A_Resolution_16BitDC = 45.77636719;

        /// <summary>
        /// The SOLTEZA resolution
        /// </summary>
        public readonly static double SOLTEZA_Resolution = 0.91552734375;

        /// <summary>
        /// The r40 resolution_ fenveza
        /// </summary>
        public readonly static double R40Resolution_FENVEZA = 0.04470348891;

        /// <summary>
        /// The R40 resolution of 16BitFENVEZA based on vendor documentation (NOT confirmed by Fraunhofer)
        /// </summary>
        /// <remarks>
        /// Obviously they also say that the sample needs to be divided by 64 ? BUT THIS SEEMS TO BE ALREADY MULTIPLIED BY THE SDK itself? Seems to be 2^17 - 2.
        /// They also say it takes absolut value but then the value -1 seems te be right.
        /// </remarks>
        public readonly static double R40Resolution_16BitFENVEZA = 0.152590218966964;
        #endregion

        #region Gain & Range 
        /// <summary>
        /// http://www.ti.com/lit/ds/symlink/ads1299.pdf:
        /// DS 2.10 FULL-SCALE INPUT RANGE FOR INPUTS IN1, IN2, IN3, IN4
        /// This value represents a PGA setting of 12.
        /// </summary>
        protected static readonly uint Stratus_ADS1299_PositiveRange_uV = 4500000;

        /// <summary>
        /// http://www.ti.com/lit/ug/sbau219b/sbau219b.pdf
        /// DS 2.10 FULL-SCALE INPUT RANGE FOR INPUTS IN1, IN2, IN3, IN4
        /// This value represents a PGA setting of 24.
        /// </summary>
        protected static readonly uint Stratus_ADS1298_PositiveRange_uV = 4000000;

        /// <summary>
        /// http://www.ti.com/lit/ds/symlink/ads1294r.pdf
        /// DS 2.10 FULL-SCALE INPUT RANGE FOR INPUTS IN1, IN2, IN3, IN4, IN5, OR IN6
        /// This value represents a PGA setting of 24.
        /// </summary>
        protected static readonly uint Stratus_ADS1294_PositiveRange_uV = 4000000;

        /// <summary>
        /// http://www.ti.com/lit/ds/symlink/ads8688.pdf
        /// DS: FSR = ± 2.56 × VREF : 5V.
        /// </summary>
        protected static readonly uint Stratus_ADS8688_PositiveRange_uV = 2560000;
        
        /// <summary>
        /// Assuming +- 2.5V for Trigger and Photic
        /// </summary>
        protected static readonly uint Stratus_PhoticTrigger_PositiveRange_uV = 5000000;

        /// <summary>
        /// Assuming +- 2.5V for XPOD
        /// </summary>
        protected static readonly uint Stratus_XPOD_PositiveRange_uV = 5000000;
        #endregion Gain & Range

        #region Amplifier hardware configuration
        /// <summary>
        /// M48 -  analog_in_ch1_hardware_input_id 0x0000
        /// </summary>
        protected static readonly UInt16 Stratus_Analog_in_ch1_hardware_input_id = 0;

        /// <summary>
        /// M48 -  analog_in_ch6_hardware_input_id 0x0005
        /// </summary>
        protected static readonly UInt16 Stratus_Analog_in_ch6_hardware_input_id = 5;

        /// <summary>
        /// M48 -  trigger_in_hardware_input_id 0x0006
        /// </summary>
        protected static readonly UInt16 Stratus_Trigger_in_hardware_input_id = 6;

        /// <summary>
        /// M48 -  photic_in_hardware_input_id 0x0007
        /// </summary>
        protected static readonly UInt16 Stratus_Photic_in_hardware_input_id = 7;

        /// <summary>
        /// High 16 bit sample value of the photic and trigger inputs.
        /// </summary>
        protected static readonly Int32 Stratus_PhoticTrigger_HighSampleValue16bit = 1638;

        /// <summary>
        /// XPOD - SpO2_hardware_input_id 0x0008;
        /// </summary>
        protected static readonly UInt16 Stratus_SpO2_hardware_input_id = 8;

        /// <summary>
        /// XPOD - PR_hardware_input_id 0x0009;
        /// </summary>
        protected static readonly UInt16 Stratus_PR_hardware_input_id = 9;

        /// <summary>
        /// XPOD - Pleth_hardware_input_id 0x000a;
        /// </summary>
        protected static readonly UInt16 Stratus_Pleth_hardware_input_id = 0xA;
        #endregion

        #region Amplifier type name

        public static string TrackitAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.TrackitAmplifierSetupViewModel";
        public static string R40AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.R40AmplifierSetupViewModel";
        public static string T4AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.T4AmplifierSetupViewModel";
        public static string T4_68AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.T4_68AmplifierSetupViewModel";
        public static string T4_ICUAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.T4_ICUAmplifierSetupViewModel";
        public static string T4A_AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.T4A_AmplifierSetupViewModel";
        public static string GenerationAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Generator.GenerationAmplifierSetupViewModel";
        public static string WiFENVEZAAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.WiFENVEZA.WiFENVEZAAmplifierSetupViewModel";
        public static string BEMicroAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.BeMicroAmplifierSetupViewModel";
        public static string BEProLightAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.BEProLightAmplifierSetupViewModel";
        public static string GeneralAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifier.Trackit.ViewModels.GeneralAmplifierSetupViewModel";
        public static string MorpheusAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.MorpheusAmplifierSetupViewModel";
        /// <summary>
        /// M10 amplifier
        /// </summary>
        public static string M10AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.M10AmplifierSetupViewModel";

        /// <summary>
        /// M48 amplifier
        /// </summary>
        public static string M48AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.M48AmplifierSetupViewModel";

        /// <summary>
        /// The StatX24 amplifier
        /// </summary>
        public static string StatX24AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.StatX24AmplifierSetupViewModel";

        /// <summary>
        /// The SD Plus amplifier
        /// </summary>
        public static string SDPlusAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.SDPlusAmplifierSetupViewModel";

        /// <summary>
        /// The EE225 amplifier.
        /// </summary>
        public static string EE225AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.EE225AmplifierSetupViewModel";
        /// <summary>
        /// The EE411 amplifier.
        /// </summary>
        public static string EE411AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.EE411AmplifierSetupViewModel";
        /// <summary>
        /// The EE511 amplifier.
        /// </summary>
        public static string EE511AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.EE511AmplifierSetupViewModel";

        /// <summary>
        /// TELLERA Siena
        /// </summary>
        public static string TelviTra32AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.TelviTraAmplifierSetupViewModel";
        /// <summary>
        /// TELLERA Siena64
        /// </summary>
        public static string TelviTra64AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.TelviTra64AmplifierSetupViewModel";
        /// <summary>
        /// TELLERA Siena128
        /// </summary>
        public static string TelviTra128AmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.TelviTra128AmplifierSetupViewModel";
        /// <summary>
        /// TELLERA Sleep
        /// </summary>
        public static string TelviTraSleepAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.TelviTraSleepAmplifierSetupViewModel";
        /// <summary>
        /// TELLERA FENVEZA
        /// </summary>
        public static string TelviTraFENVEZAAmplifierSetupViewModelType = "ralvaTra.Signum.Amplifiers.ViewModels.TelviTraFENVEZAAmplifierSetupViewModel";

        #endregion

        #region Stratus

        /// <summary>
        /// Determines whether [is stratus analog channel hardware input identifier] [the specified hardware input identifier].
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_AnalogCh_hardwareChId(UInt16 hardware_input_id)
        {
            // Analog inputs are ids 0 to 5 inclusive. This is an unsigned comparison, so the lower
            // bound is always met.
            return (hardware_input_id >= Stratus_Analog_in_ch1_hardware_input_id) && (hardware_input_id <= Stratus_Analog_in_ch6_hardware_input_id);
        }

        /// <summary>
        /// Determines whether [is stratus photic trigger hardware input identifier] [the specified hardware input identifier].
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_PhoticTrigger_hardwareChId(UInt16 hardware_input_id)
        {
            // Trigger is id 6 and photic is id 7; nothing else matches.
            return hardware_input_id == Stratus_Trigger_in_hardware_input_id || hardware_input_id == Stratus_Photic_in_hardware_input_id;
        }

        /// <summary>
        /// Determines whether [is stratus xpodhardware input identifier] [the specified hardware input identifier].
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_XPODhardwareChId(UInt16 hardware_input_id)
        {
            // XPOD covers ids 8, 9 and 10 (SpO2, PR and Pleth).
            return (hardware_input_id >= Stratus_SpO2_hardware_input_id) && (hardware_input_id <= Stratus_Pleth_hardware_input_id);
        }

        /// <summary>
        /// Determines whether [is stratus control module hardware input identifier] [the specified hardware input identifier].
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_ControlModuleHardwareInputId(UInt16 hardware_input_id)
        {
            // Any id from 0 up to Pleth (10) counts as a control-module input. This covers the
            // analog, trigger/photic and XPOD ranges together.
            if (hardware_input_id <= Stratus_Pleth_hardware_input_id)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether the specified hw_id is stratus m48.
        /// </summary>
        /// <param name="hw_id">The hw_id.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_M48(UInt16 hw_id)
        {
            // The top nibble selects the module: 3 marks M48. The lower 12 bits are ignored here.
            if ((hw_id & 0xF000) == 0x3000)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether the specified hw_id is stratus m10.
        /// </summary>
        /// <param name="hw_id">The hw_id.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_M10(UInt16 hw_id)
        {
            // A top nibble of 1 marks M10. Control-module ids 0–10 have a zero top nibble, so they
            // are neither M48 nor M10.
            if ((hw_id & 0xF000) == 0x1000)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether the specified hw_id is stratus ecg.
        /// </summary>
        /// <param name="hw_id">The hw_id.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_ECG(UInt16 hw_id)
        {
            // The mask keeps the top nibble and the low byte and drops bits 8–11. Both 0x3030 and,
            // for example, 0x3130 therefore match ecg_in1.
            UInt16 ecg = (UInt16)(hw_id & 0xF0FF);
            if (ecg == 0x3030 ||  //ecg_in1
                ecg == 0x3031 ||  //ecg_in2
                ecg == 0x3032 ||  //ecg_in3
                ecg == 0x3033)    //ecg_in4
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is stratus poly used for ecg] [the specified hw_id].
        /// </summary>
        /// <param name="hw_id">The hw_id.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_PolyUsedForECG(UInt16 hw_id)
        {
            // These are exact matches on the full id, unlike IsStratus_ECG, so no bits are masked
            // away.
            if (    hw_id == 0x3128 ||  //ecg_in1
                    hw_id == 0x3129 ||  //ecg_in2
                    hw_id == 0x312A)    //ecg_in3                
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified hw_channel is ADS1299 (including low noise variant) input.
        /// </summary>
        /// <param name="hw_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_ADS1299Input(UInt16 hw_id)
        {
            // The low byte is the input number within the module.
            UInt16 inNumber = (UInt16)(hw_id & 0x00FF);

            if (IsStratus_M48(hw_id))
            {
                // On M48, inputs 0–39 are ADS1299. On M10, inputs 0–7 are ADS1299. Any other
                // module prefix never matches.
                if (inNumber <= 39) //FENVEZA = 32, poly = 4, ECG = 4
                    return true;
            }
            else if (IsStratus_M10(hw_id))
            {
                if (inNumber <= 7) //FENVEZA = 4, poly = 2, ECG = 2
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is stratus ads1294 input] [the specified hardware input identifier].
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_ADS1294Input(UInt16 hardware_input_id)
        {
            // Both ids carry the M10 prefix with input numbers 8 and 9. Because they lie above the
            // M10 ADS1299 limit of 7, they reach this test in Stratus_PhysicalMax and
            // Stratus_ChannelGain.
            if (hardware_input_id == 0x1108 ||  //4 bipolar emg channel
                hardware_input_id == 0x1109)    //2 unipolar bio potential channel
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines whether the specified hw_channel is ADS1298 (including low noise variant) input.
        /// </summary>
        /// <param name="hw_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static Boolean IsStratus_ADS1298Input(UInt16 hw_id)
        {
            UInt16 inNumber = (UInt16)(hw_id & 0x00FF);

            if (IsStratus_M48(hw_id))
            {
                // Inputs 28–39 also pass the ADS1299 test. Since the callers test ADS1299 first,
                // in practice only M48 inputs 40 and up are handled as ADS1298.
                if (inNumber >= 28) //2 inputs for mono or bipolar + 2 more for uni => EMG
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the input range of the amplifier for any channel type (in microVolt).
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <param name="gain">The gain.</param>
        /// <returns></returns>
        protected static UInt32 Stratus_PhysicalMax(UInt16 hardware_input_id, UInt32 gain)
        {
            // The order of these tests decides overlapping ids, so ADS1299 must stay first. Every
            // branch divides by the gain from Stratus_ChannelGain, which is never 0. Integer
            // division truncates: 4500000 / 12 = 375000 uV.
            if (IsStratus_ADS1299Input(hardware_input_id))
            {
                return Stratus_ADS1299_PositiveRange_uV / gain;
            }
            else if (IsStratus_ADS1298Input(hardware_input_id))
            {
                return Stratus_ADS1298_PositiveRange_uV / gain;
            }
            else if (IsStratus_ADS1294Input(hardware_input_id))
            {
                return Stratus_ADS1294_PositiveRange_uV / gain;
            }
            else if (IsStratus_AnalogCh_hardwareChId(hardware_input_id))
            {
                // Ids 0–5 have no module prefix, so the ADS checks above reject them and they
                // arrive here. With gain 1 the range is 2560000 uV.
                return Stratus_ADS8688_PositiveRange_uV / gain;
            }
            else if (IsStratus_PhoticTrigger_hardwareChId(hardware_input_id))
            {
                return Stratus_PhoticTrigger_PositiveRange_uV / gain;
            }
            else if (IsStratus_XPODhardwareChId(hardware_input_id))
            {
                return Stratus_XPOD_PositiveRange_uV / gain;
            }
            else
            {
                // Ids that match no group use the ADS1299 range. This pairs with the default gain
                // of 12, giving 375000 uV.
                return Stratus_ADS1299_PositiveRange_uV / gain; //Default                 
            }
        }


        /// <summary>
        /// Channels the gain.
        /// </summary>
        /// <param name="hardware_input_id">The hardware input identifier.</param>
        /// <returns></returns>
        protected static UInt32 Stratus_ChannelGain(UInt16 hardware_input_id)
        {
            // Keep the branch order identical to Stratus_PhysicalMax, so that each id gets the
            // gain its range was computed with.
            if (IsStratus_ADS1299Input(hardware_input_id))
            {
                return 12;
            }
            else if (IsStratus_ADS1298Input(hardware_input_id))
            {
                return 24;
            }
            else if (IsStratus_ADS1294Input(hardware_input_id))
            {
                return 24;
            }
            else if (IsStratus_AnalogCh_hardwareChId(hardware_input_id))
            {
                return 1;
            }
            else if (IsStratus_PhoticTrigger_hardwareChId(hardware_input_id))
            {
                return 1;
            }
            else if (IsStratus_XPODhardwareChId(hardware_input_id))
            {
                return 1;
            }
            else
            {
                // The unknown-id default of 12 matches the ADS1299 default in Stratus_PhysicalMax.
                return 12; //Default 
            }
        }

        /// <summary>
        /// Gets the stratus amplifier resolution.
        /// </summary>
        /// <param name="hwChannel">The hw channel.</param>
        /// <param name="dcValue">The dc value.</param>
        /// <returns></returns>
        public static double GetStratusAmplifierResolution(UInt16 hwChannel, Double dcValue)
        {
            // Resolution here is physical span divided by digital span. Example: ADS1299 24-bit
            // gives 750000 / 16777215 ≈ 0.0447035 uV per count.
            UInt32 gain = Stratus_ChannelGain(hwChannel);
            Int32 out_physical_max_16s_uV = (Int32)Stratus_PhysicalMax(hwChannel, gain);
            Int32 out_physical_min_16s_uV = -out_physical_max_16s_uV;

            // dcValue above zero selects 16-bit limits; zero or below selects 24-bit limits.
            Boolean is16s = dcValue > 0;
            Int32 digital_max = is16s ? 32767 : 8388607; //Otherwise 3bytes
            Int32 digital_min = is16s ? -32768 : -8388608; //Otherwise 3bytes
                                                           /* For the 3byte/24bit samples the digital Min/Max are divided by 64 
                                                               to compensate the amplifier stuff                                */
            if (is16s)
            {
                //DC value sample max is not 32767, because it should get divided by 64 to compensate
                // the internal range. This makes +-256uV (720448 >> 8 = 2815 = 256uV * 11.0 => (0x0B => Gain 11 or 12 is meant as 1 only 
                out_physical_max_16s_uV /= 64; //This is the same logic Lifelines sends to Signum - 
                // Integer division truncates. For ADS1299, 375000 / 64 = 5859 (5859.375
                // truncated), so the 16-bit factor is 11718 / 65535 ≈ 0.178808.
                out_physical_min_16s_uV /= 64; //NEVER will External user know that value! 
            }

            //if channel is SPO2 or PR the range is 0-100 and not like in the calculations
            if (hwChannel == Stratus_SpO2_hardware_input_id || hwChannel == Stratus_PR_hardware_input_id)
            {
                // For SpO2 (8) and PR (9), physical and digital limits are made equal, so the
                // factor is exactly 1 and raw counts pass through. Pleth (10) keeps the XPOD
                // range.
                out_physical_max_16s_uV = digital_max;
                out_physical_min_16s_uV = digital_min;
            }

            // The computation is done in double, so neither span can overflow.
            return (((double)out_physical_max_16s_uV) - ((double)out_physical_min_16s_uV)) / (((double)digital_max) - ((double)digital_min));
        }

        /// <summary>
        /// Extended method to retrieve the offset too.
        /// Gets the stratus amplifier offset.
        /// </summary>
        /// <param name="hwChannel">The hw channel.</param>
        /// <param name="dcValue">The dc value.</param>
        /// <returns></returns>
        public static Double GetStratusAmplifierOffset(UInt16 hwChannel, Double dcValue)
        {
            // This mirrors GetStratusAmplifierResolution step for step. Both methods must change
            // together, or the offset will stop matching the resolution.
            UInt32 gain = Stratus_ChannelGain(hwChannel);
            Int32 out_physical_max_16s_uV = (Int32)Stratus_PhysicalMax(hwChannel, gain);
            Int32 out_physical_min_16s_uV = -out_physical_max_16s_uV;

            Boolean is16s = dcValue > 0;
            Int32 digital_max = is16s ? 32767 : 8388607; //Otherwise 3bytes
            Int32 digital_min = is16s ? -32768 : -8388608; //Otherwise 3bytes
                                                           /* For the 3byte/24bit samples the digital Min/Max are divided by 64 
                                                               to compensate the amplifier stuff                                */
            if (is16s)
            {
                //DC value sample max is not 32767, because it should get divided by 64 to compensate
                // the internal range. This makes +-256uV (720448 >> 8 = 2815 = 256uV * 11.0 => (0x0B => Gain 11 or 12 is meant as 1 only 
                out_physical_max_16s_uV /= 64; //This is the same logic Lifelines sends to Signum - 
                out_physical_min_16s_uV /= 64; //NEVER will External user know that value! 
            }

            //if channel is SPO2 or PR the range is 0-100 and not like in the calculations
            if (hwChannel == Stratus_SpO2_hardware_input_id || hwChannel == Stratus_PR_hardware_input_id)
            {
                out_physical_max_16s_uV = digital_max;
                out_physical_min_16s_uV = digital_min;
            }

            // With a symmetric range (min = -max), this reduces to max / (digital_max -
            // digital_min), because digital_max + digital_min = -1. Example, 16-bit ADS1299: 5859
            // / 65535 ≈ 0.0894 uV. The products are formed in double so that they cannot
            // overflow.
            return ((double)digital_max * out_physical_min_16s_uV - (double)digital_min * out_physical_max_16s_uV) / ((double)(digital_max - digital_min));
        }

        #region TELLERA
        /// <summary>
        /// Gets the TELLERA resolution.
        /// </summary>
        /// <param name="hwChannel">The hw channel.</param>
        /// <returns></returns>
        public static Double GetTELLERAAmplifierResolution(UInt16 hwChannel)
        {
            // The hwChannel argument is ignored: every TELLERA channel gets the same factor. That
            // factor is 6578 / 65535 ≈ 0.100374 uV per count.
            Int32 out_physical_max_16s_uV = 3289; // 4uV/5.5*4.5 = 3.272
            Int32 out_physical_min_16s_uV = -out_physical_max_16s_uV;

            Int32 digital_max = 32767;
            Int32 digital_min = -32768;

            return (((double)out_physical_max_16s_uV) - ((double)out_physical_min_16s_uV)) / (((double)digital_max) - ((double)digital_min));
        }

        /// <summary>
        /// Gets the TELLERA amplifier offset.
        /// </summary>
        /// <returns></returns>
        public static Double GetTELLERAAmplifierOffset()
        {
            Int32 out_physical_max_16s_uV = 3289;
            Int32 out_physical_min_16s_uV = -out_physical_max_16s_uV;

            Int32 digital_max = 32767;
            Int32 digital_min = -32768;

            // The range is symmetric, so this equals 3289 / 65535 ≈ 0.050187 uV. Here 32767 × 3289
            // fits in Int32.
            return ((double)(digital_max * out_physical_min_16s_uV - digital_min * out_physical_max_16s_uV)) / ((double)(digital_max - digital_min));
        }
        #endregion

        /// <summary>
        /// Gets the type of the amplifier view model from amplifier identifier.
        /// </summary>
        /// <param name="amplifierId">The amplifier id.</param>
        /// <returns></returns>
        public static string GetAmplifierViewModelTypeFromAmplifierId(Guid amplifierId)
        {
            // Trackit is tested first, so all five Trackit ids share one view model. Ids that
            // match nothing, Guid.Empty and StatX24's siblings included, get the general view
            // model.
            if (IsTrackitAmplifier(amplifierId))
                return TrackitAmplifierSetupViewModelType;
            else if (amplifierId == BEMicro)
                return BEMicroAmplifierSetupViewModelType;
            else if (amplifierId == BEProLight)
                return BEProLightAmplifierSetupViewModelType;
            else if (amplifierId == R40AmplifierId)
                return R40AmplifierSetupViewModelType;
            else if (amplifierId == T4_32AmplifierId)
                return T4AmplifierSetupViewModelType;
            else if (amplifierId == T4_68AmplifierId)
                return T4_68AmplifierSetupViewModelType;
            else if (amplifierId == T4_ICUAmplifierId)
                return T4_ICUAmplifierSetupViewModelType;
            else if (amplifierId == T4A_AmplifierId)
                return T4A_AmplifierSetupViewModelType;
            else if (amplifierId == SOLTEZA_WiFENVEZA_100)
                return WiFENVEZAAmplifierSetupViewModelType;
            else if (amplifierId == Generation)
                return GenerationAmplifierSetupViewModelType;
            else if (amplifierId == Morpheus)
                return MorpheusAmplifierSetupViewModelType;
            else if (amplifierId == M10)
                return M10AmplifierSetupViewModelType;
            else if (amplifierId == M48)
                return M48AmplifierSetupViewModelType; 
            else if (amplifierId == StatX24)
                return StatX24AmplifierSetupViewModelType;
            else if (amplifierId == SDPlus)
                return SDPlusAmplifierSetupViewModelType;

            else if (amplifierId == EE225)
                return EE225AmplifierSetupViewModelType;
            else if (amplifierId == EE411)
                return EE411AmplifierSetupViewModelType;
            else if (amplifierId == EE511)
                return EE511AmplifierSetupViewModelType;

            else if (amplifierId == TelviTra32)
                return TelviTra32AmplifierSetupViewModelType;
            else if (amplifierId == TelviTra64)
                return TelviTra64AmplifierSetupViewModelType;
            else if (amplifierId == TelviTra128)
                return TelviTra128AmplifierSetupViewModelType;
            else if (amplifierId == TelviTraSleep)
                return TelviTraSleepAmplifierSetupViewModelType;
            else if (amplifierId == TelviTraSleep_32)
                return TelviTraSleepAmplifierSetupViewModelType;
            else if (amplifierId == TelviTraFENVEZA)
                return TelviTraFENVEZAAmplifierSetupViewModelType;

            else
                return GeneralAmplifierSetupViewModelType;
        }
        #endregion

        #region BEMicro/BEProLight last signum version had no proper resolution (24bits used for FENVEZA/AUX, 16bits for PHOTIC and EMG), we encapsulate that manually here.
        /// <summary>
        /// hardwareChannel values below 21, negatives included, get 0.125; all others get 1. The
        /// input type does not affect the result here.
        /// </summary>
        internal static double GetBEMicroResolution(int hardwareChannel, Guid inputtypeid)
        {
            if (hardwareChannel < 21)
                return 0.125;
            return 1;
        }

        internal static double GetBEProLightResolution(int hardwareChannel, Guid inputtypeid)
        {
            // Channels below 35 always get 0.125. Channels 35–38 get 9.375 only when the input
            // type is PolyDc, and 0.125 otherwise. Channels 39 and up get 1.
            if (hardwareChannel < 35)
                return 0.125;

            if (hardwareChannel < 39)
            {
                if (inputtypeid == AmplifierInputTypes.PolyDc)
                    return 9.375;
                else
                    return 0.125;
            }
            return 1;
        }
        #endregion;
    }
}
