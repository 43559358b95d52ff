using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Asks the users of an exam's data access to reload what the refresh type names.
    /// </summary>
    public class RefreshExamEventArgs : EventArgs
    {
        public RefreshExamEventArgs(RefreshTypes refreshType)
        {
            RefreshType = refreshType;
        }

        public RefreshTypes RefreshType { get; private set; }
    }
}
