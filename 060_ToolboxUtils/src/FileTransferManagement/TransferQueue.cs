/*
 * Holds transfer items in arrival order for any number of threads, since every access to the inner
 * queue locks on it. Enqueue raises ItemAdded only after releasing that lock, so handlers do not
 * block other callers. The event args carry the item, and JobAddedEventArgs also exposes it typed
 * as a job.
 */
using System;
using System.Collections.Generic;
using Toolbox.Utils.FileTransferManagement.Interfaces;

namespace Toolbox.Utils.FileTransferManagement
{
    public class ItemAddedEventArgs : EventArgs
    {
        public ITransferItem Item { get; private set; }

        public ItemAddedEventArgs(ITransferItem item)
        {
            Item = item;
        }
    }

    public class JobAddedEventArgs : ItemAddedEventArgs
    {
        public ITransferJob Job { get; private set; }

        public JobAddedEventArgs(ITransferJob job) : base(job)
        {
            // Job and the inherited Item refer to the same object.
            Job = job;
        }
    }

    /// <summary>
    /// Thread-safe first-in first-out queue of transfer items; Enqueue announces each new item
    /// through the overridable OnItemAdded.
    /// </summary>
    public class TransferQueue
    {
        private readonly Queue<ITransferItem> _items = new Queue<ITransferItem>();

        public virtual event EventHandler<ItemAddedEventArgs> ItemAdded;

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }

        public void Enqueue(ITransferItem item)
        {
            lock (_items)
            {
                _items.Enqueue(item);
            }
            // Runs outside the lock, so by the time handlers see the item, another thread may
            // already have dequeued it.
            OnItemAdded(item);
        }

        /// <summary>
        /// Next item, or null when the queue is empty.
        /// </summary>
        public ITransferItem Dequeue()
        {
            lock (_items)
            {
                // An empty queue gives null instead of the exception that Queue.Dequeue throws.
                return _items.Count > 0 ? _items.Dequeue() : null;
            }
        }

        protected virtual void OnItemAdded(ITransferItem item)
        {
            ItemAdded?.Invoke(this, new ItemAddedEventArgs(item));
        }
    }
}
