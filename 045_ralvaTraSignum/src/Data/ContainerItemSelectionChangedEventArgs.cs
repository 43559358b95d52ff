/*
 * Event data that carries the id of a container item whose selection changed; only the class
 * itself can set it.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class ContainerItemSelectionChangedEventArgs : EventArgs
    {
        public Guid ItemId { get; private set; }

        public ContainerItemSelectionChangedEventArgs(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
