/*
 * Restricts desktop patient data created by the login to the three acquisition product codes,
 * passing session and credentials unchanged to the base class.
 */
using ralvaTra.Patient.Desktop.Logics;
using System;


namespace ralvaTra.Acquire.ViewModels.PatientClientLogics
{
    class AcquireDesktopPatientData : DesktopPatientData
    {
        public AcquireDesktopPatientData(Guid sessionId, string username, string password)
            : base(sessionId, username, password)
        {
        }

        protected override string[] _GetValidProductCodes()
        {
            return new[] { "VideoAcquisition", "ERAcquisition", "ClinicalAcquisition" };
        }
    }
}
