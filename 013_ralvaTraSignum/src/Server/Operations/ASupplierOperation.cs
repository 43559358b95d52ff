namespace ralvaTra.Signum.Server.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using ralvaTra.Signum.Data;
    using log4net;
    using Toolbox.Utils;

    /// <summary>
    /// This class should to be used as the base class for plugins, which process whole exams.
    /// Use this base class if plugin implementer does not need full control over processing.
    /// </summary>
    public abstract partial class ASupplierOperation : IJob
    {

        private static ILog _logger = LogManager.GetLogger(typeof(ASupplierOperation));

        /// <summary>
        /// Do the work.
        /// </summary>
        protected abstract void _Work();

        /// <summary>
        /// Enumerate xml content.  Method should return EmptyEnulerable if there are no parameters in xml.
        /// </summary>
        /// <returns>Parameter name, xml element name, type of parameter</returns>
        protected virtual XmlHelper.XmlParameter[] _XmlParameters
        {
            get
            {
                return new XmlHelper.XmlParameter[0];
            }
        }

        /// <summary>
        /// Represents an event fired upon job status change.
        /// </summary>
        public event JobStatusChangedEventHandler JobStatusChanged;

        /// <summary>
        /// Id of our operation
        /// </summary>
        private Guid _operationId;

        /// <summary>
        /// The dispatcher to fire events on GUI thread
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher;

        /// <summary>
        /// source block of data.
        /// </summary>
        internal TransformationJobDataSupplier _supplier;

        /// <summary>
        /// Optional parameters
        /// </summary>
        protected virtual Dictionary<string, object> Parameters
        {
            get
            {
                // A fresh dictionary is built on every read; only the instance captured in
                // _parameters at construction is filled from xml.
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Accessor for patient record operations is set before Start within Job manager.
        /// </summary>
        protected FENVEZAExam _dataAccess;

        /// <summary>
        /// Optional parameters.
        /// </summary>
        protected XmlReader _xml;

        /// <summary>
        /// Optional parameters.
        /// </summary>
        protected Dictionary<string, object> _parameters;

        /// <summary>
        /// Creates the processor.
        /// </summary>
        protected ASupplierOperation()
        {
            // Runs before any xml constructor body, so _parameters holds the subclass defaults
            // that xml values then overwrite.
            _parameters = Parameters;
        }

        /// <summary>
        /// Creates the processor, with parameters fron xml content.
        /// </summary>
        protected ASupplierOperation(string xmlParameters) : this()
        {
            try
            {
                XmlHelper reader = new XmlHelper();
                reader.StartReading("OperationParameters", xmlParameters);
                foreach (XmlHelper.XmlParameter par in _XmlParameters)
                {
                    // Each declared parameter overwrites any default of the same name; keys absent
                    // from _XmlParameters are never read.
                    _parameters[par.Name] = reader.ReadElement(par);
                }
            }
            catch (Exception e)
            {
                // A parse failure is only logged, so construction goes on with whatever parameters
                // were read before the failure, possibly none.
                _logger.Error("Error parsing xml", e);
            }
        }

        /// <summary>
        /// Starts working. Work begins with the specified operation id, events start being fired. 
        /// After having started, job must be able to be resumed until it is finished or aborted.
        /// No-op if called while Status is not Stopped.
        /// </summary>
        /// <param name="operationId">Operation ID to use.</param>
        /// <param name="examID">Patient record ID. Most commonly, exam ID on which the operation works.</param>
        /// <param name="parameters">Parameters for this instance in xml format.</param>
        public void Start(Guid operationId, Guid examId, string parameters)
        {
            // The id must be stored before starting, because every status event of this run
            // reports it.
            _operationId = operationId;
            Start(examId);
        }

        private void _Process()
        {
            try
            {
                // do the work
                _Work();
            }
            catch (Exception e)
            {
                // notify that the job has thrown something
                if (JobStatusChanged != null)
                {
                    // A failed _Work reports Error with the full exception text, then still falls
                    // through to the Finished notification below, so listeners see two events.
                    OperationStatusChangedEventArgs ea = new OperationStatusChangedEventArgs();
                    ea.OperationId = _operationId;
                    ea.Status = OperationStatus.Error;
                    ea.Message = e.ToString();
                    // Listeners are invoked through _dispatcher, so they run on that dispatcher's
                    // thread; _dispatcher must be set whenever a handler is attached.
                    _dispatcher.Invoke(JobStatusChanged, this, ea);
                }
            }


            // finished, notify
            if (JobStatusChanged != null)
            {
                OperationStatusChangedEventArgs ea = new OperationStatusChangedEventArgs();
                ea.OperationId = _operationId;
                ea.Status = OperationStatus.Completed;
                _dispatcher.Invoke(JobStatusChanged, this, ea);
            }
        }
    }
}
