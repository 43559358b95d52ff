using System;

namespace Toolbox.Utils.Interfaces
{
    /// <summary>
    /// Reason why a record launch can or cannot go ahead, returned by the out overload of
    /// CanLaunchRecord.
    /// </summary>
    public enum LaunchServiceStatus 
    {
        OK,
        ApplicationPathNotSet,
        ApplicationAlreadyRunning,
        Unknown,
        /// <summary>
        /// Other names: the launcher reports a missing executable as FileNotFound and a recording
        /// program already running as FileLocked; the callers test NotSet and IsRunning.
        /// </summary>
        FileNotFound = ApplicationPathNotSet,
        NotSet = ApplicationPathNotSet,
        FileLocked = ApplicationAlreadyRunning,
        IsRunning = ApplicationAlreadyRunning,
    }
    public interface ILaunchService
    {
        /// <summary>
        /// Every launch method takes optional state objects through params, so all of them can be
        /// called with no states at all.
        /// </summary>
        bool CanLaunchRecord(params object[] states);
        bool CanLaunchRecord(out LaunchServiceStatus status,params object[] states);
        bool LaunchRecord(params object[] states);
        bool LaunchRecordWithExitAction(EventHandler exitAction, params object[] states);
        bool LaunchRecordWithExitAction(EventHandler exitAction, out int processId,   params object[] states);
        void LaunchReview(params object[] states);
        void LaunchApplication(params object[] states);
        string GetApplicationName(string hint);

        /**
         * @brief Launch remote control application and load state with 'states' if possible.
         */
        bool LaunchRemoteControl(params object[] states);
    }
}
