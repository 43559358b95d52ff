/*
 * Receives service callbacks and turns task updates for one chosen exam into a TaskUpdated event.
 * MonitorExam sets the exam id that UpdateTasks later matches against, so it should be called
 * before updates arrive. The other callbacks do nothing, return fixed values, or throw.
 */
using ralvaTra.Patient.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CentrumAPI
{
    public class ServiceCallback : ILocalServiceCallback
    {
        public class TaskUpdateEventArgs : EventArgs
        {
            public TaskInfo TaskInfo { get; set; }

            public TaskUpdateEventArgs(TaskInfo taskinfo)
            {
                TaskInfo = taskinfo;
            }
        }
        /// <summary>
        /// Exam id set by MonitorExam and read by UpdateTasks to pick the task to forward.
        /// </summary>
        private Guid _examId;

        /// <summary>
        /// A task of the monitored exam has been updated
        /// </summary>
        public event EventHandler<TaskUpdateEventArgs> TaskUpdated;

        public void MonitorExam(Guid examId)
        {
            _examId = examId;
        }

        public string GetLocalizedString(string resourceKey)
        {
            return "";
        }

        public void HideTasks(Guid[] taskIds)
        {

        }


        public void LocalPropertyChanged(LocalServiceHint hint, Guid uniqueId)
        {
        }

        public void RemoteLoginFault(int faultType, string message)
        {
        }

        public void LoginPropertyChanged(string name)
        {
        }

        public void Ping()
        {
        }

        /// <summary>
        /// Only the first task whose ExamId matches is considered. It is forwarded only while
        /// Progress is below 100, so a task at 100 raises nothing. No event fires when there are no
        /// subscribers.
        /// </summary>
        public void UpdateTasks(TaskInfo[] tasks)
        {
            if (tasks != null)
            {
                var task = tasks.FirstOrDefault(x => x.ExamId == _examId);
                if (task != null && TaskUpdated != null)
                {
                    if (task.Progress < 100)
                    {
                        TaskUpdated(this, new TaskUpdateEventArgs(task));
                    }
                }
            }
        }

        public Task ShowBalloonMessageAsync(BalloonMessage info)
        {
            throw new NotSupportedException();
        }

        public bool ReportServiceFault(ServiceFaultType faultType) 
        {
            return false;
        }
    }
}
