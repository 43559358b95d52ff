/*
 * Two pieces of the client's plumbing for server notifications: an event-argument class that
 * carries what a balloon notification shows, and a receiver for the local service's callbacks.
 * BalloonMessageEventArgs cannot be changed from outside. Its two constructors choose between a
 * full message (title, text and kind) and a text-only update, which is marked by
 * UpdateMessageOnly. CallbackClient answers the callback contract with bodies that do nothing for
 * logins, property changes, pings and remote login faults.
 */
using System;
using System.Threading.Tasks;
using ralvaTra.Patient.ViewModels;
using log4net;

namespace ralvaTra.Patient.Client.Logics {
    public class BalloonMessageEventArgs : EventArgs {

        /// <summary>
        /// Info title
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Info message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// MessageType
        /// </summary>
        public ClientLogicsMessageType MessageType { get; private set; }

        /// <summary>
        /// It tells balloon messenger to update message only - title is preserved
        /// </summary>
        public bool UpdateMessageOnly { get; private set; }


        #region constructors and destructors

        /// <summary>
        /// Constructor to show title and message
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Message</param>
        /// <param name="messageType">messageType</param>
        public BalloonMessageEventArgs(string title, string message, ClientLogicsMessageType messageType) {
            Title = title;
            Message = message;
            MessageType = messageType;
            // Set explicitly although false is already the default, so this constructor always
            // yields a full message.
            UpdateMessageOnly = false;
        }

        /// <summary>
        /// Constructor to set/update message only
        /// </summary>
        /// <param name="message">Message to be updated</param>
        public BalloonMessageEventArgs(string message) {
            // Title stays null and MessageType stays at the enum's zero value here, so a receiver
            // has to check UpdateMessageOnly before using either.
            Message = message;
            UpdateMessageOnly = true;
        }

        #endregion
    }

    /// <summary>
    /// Ping and the notification methods have empty bodies, so they return at once without touching
    /// any client state.
    /// </summary>
    public class CallbackClient : Extensions.ILocalServiceCallback {
        public void LoginPropertyChanged(string name) {
        }

        public void LocalPropertyChanged(Extensions.LocalServiceHint hint, Guid uniqueId) {
        }

        public void Ping() {
        }

        public void TaskProgressChanged(Guid id, double progress, double bitrate, string text, Toolbox.Utils.Interfaces.TaskStatus status, Toolbox.Utils.Interfaces.TaskType type, Guid serverTaskTypeId, Guid targetId) {
            throw new NotImplementedException();
        }

        public void UpdateDisplayedTasks(Guid[] ids) {
            throw new NotImplementedException();
        }

        public void UpdateTasks(Extensions.TaskInfo[] tasks) {
            throw new NotImplementedException();
        }

        public void HideTasks(Guid[] taskIds) {
            throw new NotImplementedException();
        }

        public Task ShowBalloonMessageAsync(Extensions.BalloonMessage info) {
            throw new NotImplementedException();
        }

        public void RemoteLoginFault(int faultType, string message) {
        }

        /// <summary>
        /// Returns false for every fault type; nothing about the fault is recorded.
        /// </summary>
        public bool ReportServiceFault(Extensions.ServiceFaultType faultType) {
            return false;
        }
    }
}
