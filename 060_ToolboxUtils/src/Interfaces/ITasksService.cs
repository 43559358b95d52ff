/*
 * Contract for a task list: add tasks, update one task by ID, and refresh, replace or hide tasks
 * in bulk.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public interface ITasksService
    {
        #region public methods
        void AddTask(ITaskItem item);
        /// <summary>
        /// Each update carries the task's type, server task type and target IDs along with
        /// progress, bitrate, text and status.
        /// </summary>
        void UpdateTaskProgress(Guid id, double progress, double bitrate, string text, TaskStatus status, TaskType type, Guid serverTaskTypeId, Guid targetId);
        void UpdateDisplayedTasks(Guid[] ids);
        void UpdateTasks(ITaskItem[] tasks);
        void HideTasks(Guid[] taskIds); 
        #endregion
    }
}
