using System;

namespace VitalSignsCommon
{
    /// <summary>
    /// Exception thrown if serial port is closed/lost (e.g. USB-serial adapter is removed)
    /// </summary>
    public class VitalSigns_COMMS_Lost : Exception
    {
        /// <summary>
        /// Time when communications were lost
        /// </summary>
        public DateTime TimeOfEvent { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public VitalSigns_COMMS_Lost() : base() { TimeOfEvent = DateTime.UtcNow; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Comms loss error message</param>
        public VitalSigns_COMMS_Lost(string message) : base(message) { TimeOfEvent = DateTime.UtcNow; }
    }
}
