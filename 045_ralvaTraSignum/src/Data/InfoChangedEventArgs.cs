/*
 * Event data pairing an info object with its info type id; both stay settable after construction.
 */
using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Signum.Data
{
    public class InfoChangedEventArgs : EventArgs
    {
        public Guid InfoType { get; set; }

        public IInfoBase Info { get; set; }

        public InfoChangedEventArgs(Guid infoType, IInfoBase info)
        {
            InfoType = infoType;
            Info = info;
        }
    }
}
