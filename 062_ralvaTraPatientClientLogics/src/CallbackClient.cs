/*
 * Acts as an ILocalServiceCallback that takes login, local-change and ping notifications by doing
 * nothing, while its task and localization calls throw NotSupportedException.
 */
using System;

namespace ralvaTra.Patient.Client.Logics
{
    /// <summary>
    /// Class that implements ILocalServiceCallback (service callback functions).
    /// </summary>
    public class CallbackClient : ralvaTra.Patient.Extensions.ILocalServiceCallback
    {
        #region ILocalServiceCallback Members

        public void LoginPropertyChanged(string name)
        {
        }

        public void LocalPropertyChanged(ralvaTra.Patient.Extensions.LocalServiceHint hint, Guid uniqueId)
        {
        }

        /// <summary>
        /// Ping returns normally, so a ping-based liveness check such as
        /// ClientLogics.CleanupClients keeps this callback in its list.
        /// </summary>
        public void Ping()
        {
        }

        public void TaskProgressChanged(Guid id, double progress, double bitrate, string text, Toolbox.Utils.Interfaces.TaskStatus status, Toolbox.Utils.Interfaces.TaskType type, Guid serverTaskTypeId, Guid targetId)
        {
            throw new NotSupportedException();
        }

        public void UpdateDisplayedTasks(Guid[] ids)
        {
            throw new NotSupportedException();
        }

        public void UpdateTasks(ralvaTra.Patient.Extensions.TaskInfo[] tasks)
        {
            // ClientLogics.NotifyTasksProgressChanged and NotifyTasksHidden catch this per client
            // and log it, so the other subscribed clients are still updated.
            throw new NotSupportedException();
        }

        public void HideTasks(Guid[] taskIds)
        {
            throw new NotSupportedException();
        }

        public string GetLocalizedString(string resourceKey)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
