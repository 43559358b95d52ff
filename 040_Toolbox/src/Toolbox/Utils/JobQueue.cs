/*
 * Transfer queue that raises its ItemAdded event with job-specific event data whenever an item is
 * added.
 */
using System;
using Toolbox.Utils.FileTransferManagement;
using Toolbox.Utils.FileTransferManagement.Interfaces;

namespace Toolbox.Utils
{
    class JobQueue : TransferQueue
    {
        public JobQueue() : base()
        {
        }

        /// <summary>
        /// Occurs when a job was added.
        /// </summary>
        public override event EventHandler<ItemAddedEventArgs> ItemAdded;
        /// <summary>
        /// The null check skips raising when nobody subscribes; the as cast passes null as the job
        /// if the item is not an ITransferJob.
        /// </summary>
        protected override void OnItemAdded(ITransferItem job)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new JobAddedEventArgs(job as ITransferJob));
            }
        }
    }
}
