namespace ralvaTra.Signum.Amplifiers.Tools
{
    /// <summary>
    /// The Nonin status bits a front panel heartbeat carries.
    /// </summary>
    public class NoninStatus
    {
        public NoninStatus(NoninStatuses status)
        {
            Status = status;
        }

        public NoninStatuses Status { get; private set; }

        public override string ToString()
        {
            return "Nonin:\t" + Status;
        }
    }
}
