namespace ralvaTra.Patient.Data.HL7
{
    public partial class HL7Server
    {
        /// <summary>
        /// A detached copy of the server's values, for editing without changing this entry.
        /// </summary>
        public HL7Server Copy()
        {
            return new HL7Server
            {
                ServerId = ServerId,
                IpAddress = IpAddress,
                Port = Port,
                ServerName = ServerName,
                AcknowledgementMSH15 = AcknowledgementMSH15,
                TimeOut = TimeOut,
                LastChanged = LastChanged
            };
        }
    }
}
