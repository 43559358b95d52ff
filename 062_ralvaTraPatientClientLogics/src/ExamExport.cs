/*
 * Exports an exam by publishing a download task to the client's task manager, waiting for the task
 * manager to report the server task with the given id as finished, then fetching the archive with
 * WebClient and optionally extracting one file from it. The constructor publishes the task and
 * subscribes to NewInfoReady. The handler starts the asynchronous download, progress callbacks
 * update the task, and the completion callback settles the outcome and raises Finished. The single
 * _task object carries the state through all stages and is sent to UpdateTask after each change.
 */
using System;
using System.Net;
using System.IO;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.FileFormats.ZippedSignum;


namespace ralvaTra.Patient.Client.Logics
{
    #region description
    /// <summary>
    /// <para> 
    ///     Handles exam export for downloading only. Task is created in task manager. After the task has finished
    ///     the downloading is performed.
    /// </para>
    /// </summary>
    #endregion
    public class ExamExport
    {
        #region Members
        private readonly ClientLogics _clientLogics;
        /// <summary>
        /// Created only when the download starts and disposed in the completion callback.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// Id of the server task whose Finished notice triggers the download; it is separate from
        /// the id given to _task.
        /// </summary>
        protected Guid _taskId;
        protected Guid _examId;
        protected String _source;
        protected String _dest;
        protected Boolean _unzip;
        /// <summary>
        /// Local download task, updated in place by the progress and completion callbacks.
        /// </summary>
        protected TaskItem _task;
        protected log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExamExport));
        #endregion //Members

        #region events
        public event Action Finished;
        #endregion //events

        #region constructors
        public ExamExport(ClientLogics clientLogics, Guid examId, Guid taskId, String source, String destination, Boolean unzip = false)
        {
            _clientLogics = clientLogics;
            _examId = examId;
            _taskId = taskId;
            _source = source;
            _dest = destination;
            _unzip = unzip;
            // Removes any earlier output, so a leftover file at _dest cannot be mistaken for a new
            // result.
            if (File.Exists(_dest))
                File.Delete(_dest);
            _CreateDownloadTask();
            // The task is published before subscribing, so it is listed even if the finish notice
            // never arrives.
            _clientLogics.TaskManager.NewInfoReady += _NewInfoReady;
        }
        #endregion

        #region public properties
        public ClientLogics ClientLogics
        {
            get
            {
                return _clientLogics;
            }
        }
        #endregion // public properties

        #region private and protected methods
        protected virtual void _CreateDownloadTask()
        {
            // Starts as Queued with zero progress; IsDownload marks it as a client-side download
            // in the task manager.
            _task = new TaskItem(Guid.NewGuid(), _examId, TaskStatus.Queued, 0.0, 0.0, "Downloading exam to " + _dest, null, TaskType.Normal, Guid.Empty, "Export",
                        _dest, DateTime.Now, DateTime.MaxValue, ralvaTra.Patient.Extensions.AccessLevel.ImportAccess, true)
            {
                IsDownload = true
            };
            _clientLogics.TaskManager.UpdateTask(_task);
        }

        private  void _NewInfoReady(object sender, NewInfoEventArgs e)
        {
            if (e.TaskStatus == TaskStatus.Finished && e.TaskId == _taskId)
            {
                // Unsubscribing before the work runs means a repeated Finished notice for the same
                // id cannot start a second download.
                _clientLogics.TaskManager.NewInfoReady -= _NewInfoReady;
                try
                {
                    _OnTaskCompleted();
                }
                catch (Exception ex)
                {
                    // A failure while starting the download is only logged, so Finished is not
                    // raised.
                    _logger.Error(ex);
                }

            }
        }

        /// <summary>
        /// Virtual hook so derived exports can change what happens once the server task ends.
        /// </summary>
        protected virtual void _OnTaskCompleted()
        {
            _DowloadExportedFile(); 
        }

        protected virtual void _DowloadExportedFile()
        {
            _webClient = new WebClient();
            _webClient.DownloadProgressChanged += _DownloadProgressChanged;
            _webClient.DownloadFileCompleted += _DownloadFileCompleted;
            var uri = new Uri(_source);
            // The archive goes next to _dest with the .ieegz extension, so "C:\out\exam.edf" is
            // saved as "C:\out\exam.ieegz".
            _webClient.DownloadFileAsync(uri, Path.ChangeExtension(_dest, ".ieegz"));
        }

        /// <summary>
        /// Runs once the archive download ends, successfully or not. The task counts as finished
        /// only if no error occurred and at least one progress report arrived (Progress is nonzero). A
        /// download that reports no progress is marked failed even without an error.
        /// </summary>
        void _DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                _task.DateCompleted = DateTime.Now;
                if (e.Error == null && _task.Progress != 0.0)
                {
                    try
                    {
                        // When unzip is requested, the file named in StaticInfo.xml is extracted to
                        // _dest before the task is reported finished, and then the archive is removed.
                        if (_unzip)
                        {
                            var zip = Path.ChangeExtension(_dest, ".ieegz");
                            // StaticInfo.xml in the archive names the inner file to extract.
                            var staticinfo = Tools.DataContractDeserialize<ZippedSignumStaticInfo>(Zipper.Unzip(zip, null, "StaticInfo.xml"));
                            using (var fs = File.Create(_dest))
                            {
                                Zipper.Unzip(zip, null, staticinfo.FENVEZAFileName, fs);
                            }
                            // Deleted only after a successful extraction, so a failed unzip leaves
                            // the archive on disk.
                            File.Delete(zip);
                        }
                        _task.Progress = 1.0;
                        _task.TaskStatus = TaskStatus.Finished;
                        _task.TaskMessage = string.Format("Downloading exam to {0} completed successfully on {1:d} at {1:t}", _dest, _task.DateCompleted);
                    }
                    catch (Exception unzipExc)
                    {
                        _logger.Error(unzipExc);
                        _task.TaskStatus = TaskStatus.Failed;
                        _task.TaskMessage = string.Format("Downloading exam to {0} failed on {1:d} at {1:t}", _dest, _task.DateCompleted);
                        _task.TaskInfoString = unzipExc.Message;
                    }
                }
                else
                {
                    _task.TaskStatus = TaskStatus.Failed;
                    _task.TaskMessage = string.Format("Downloading exam to {0} failed on {1:d} at {1:t}", _dest, _task.DateCompleted);
                    if (e.Error != null)
                        _task.TaskInfoString = e.Error.Message;
                    else
                        _task.TaskInfoString = "Unknown error... Please try again.";
                }
                // Publishes the final state before disposal and before Finished, so listeners see
                // the settled task.
                _clientLogics.TaskManager.UpdateTask(_task);
                _webClient.Dispose();

                // If any earlier step in this method throws, the exception is only logged and
                // Finished is not raised.
                Finished?.Invoke();
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }


        void _DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Fraction of bytes received, so 500 of 1000 bytes gives 0.5. A nonzero value here is
            // what lets completion count as a success.
            _task.Progress = (double)e.BytesReceived / e.TotalBytesToReceive;
            // Average bytes per second since the task's DateStarted, so 2,000,000 bytes after 4
            // seconds gives 500,000.
            _task.TaskBitrate = e.BytesReceived / (DateTime.Now - _task.DateStarted).TotalSeconds;
            _task.TaskStatus = TaskStatus.Running;
            _clientLogics.TaskManager.UpdateTask(_task);
        }
        #endregion //private nad protected methods
    }
}
