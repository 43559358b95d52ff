/*
 * Exposes fixed Guid keys as static properties. Each get parses a constant string into a new Guid,
 * and equal values compare equal, so callers can match them with ==.
 */
using ralvaTra.Patient.Data;

using ralvaTra.Signum.Data.Properties;

using System;

namespace ralvaTra.Signum.Data
{
    public static class MeasurementTools
    {
        public static Guid HalfWaveDecomposition 
        {
            get
            {
                return new Guid("2A7E1BDA-B9B3-4559-8BE0-B03EB16F3A87");
            }
        }
        
        

        public static Guid ClassifactionExport
        {
            get
            {
                // The Guid parser accepts the braced form and yields the same value as the bare
                // form.
                return new Guid("{9327E8CC-810D-40D7-A825-D046476FDEFF}");
            }
        }

        public static Guid FrequencyMeasurement
        {
            get
            {
                return new Guid("5EE63342-559C-4A1D-88EC-0DD5E8CA634C");
            }
        }

        public static Guid TimeMeasurement
        {
            get
            {
                return new Guid("AE2E15BC-58DF-43B1-BA9F-5870138A7740");
            }
        }
        
    }

}
