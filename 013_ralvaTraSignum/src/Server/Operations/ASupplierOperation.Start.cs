namespace ralvaTra.Signum.Server.Operations
{
    using System;
    using System.Threading;
    using ralvaTra.Signum.Data;

    /// <summary>
    /// Start/Resume of a supplier operation: opens the exam through a transformation supplier and
    /// runs _Work on a background thread; status events go through the starting thread's dispatcher.
    /// </summary>
    public abstract partial class ASupplierOperation
    {
        public IConfigCache ConfigCache { get; set; }

        public void Resume(Guid guid, Guid examId, string parameters)
        {
            Start(guid, examId, parameters);
        }

        private void Start(Guid examId)
        {
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _dataAccess = new FENVEZAExam(examId, null, null, ConfigCache);
            _supplier = new TransformationJobDataSupplier();
            _supplier.Open(_dataAccess);
            new Thread(_Process) { IsBackground = true }.Start();
        }
    }

    /// <summary>The data supplier a transformation job reads its exam through.</summary>
    internal class TransformationJobDataSupplier : DataSupplier
    {
    }
}
