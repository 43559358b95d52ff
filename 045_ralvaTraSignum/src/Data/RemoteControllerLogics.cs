/*
 * Defines event data identifying a remote client's type, instance and display. It also defines a
 * disposable controller contract that removes entries by access code and raises
 * ControllerDisconnected with that data.
 */
using System;
using System.Collections.Concurrent;
using ralvaTra.Patient.Extensions;
using log4net;
using Timer = System.Timers.Timer;

namespace ralvaTra.Signum.Data;

public partial class ExamEventArgs : EventArgs
{
    public ExamEventArgs(RemoteClientType type, Guid instanceId, Guid displayId)
    {
        this.RemoteClientType = type;
        this.InstanceId = instanceId;
        this.DisplayId = displayId;
    }

    public Guid DisplayId { get; private set; }


    public Guid InstanceId { get; private set; }


    public RemoteClientType RemoteClientType { get; private set; }

    /// <summary>
    /// The three identifiers have private setters, and Disconnected alone is publicly settable, so
    /// handlers can change it after the event is raised.
    /// </summary>
    public bool Disconnected { get; set; }
}

public interface IRemoteControllerLogics : IDisposable
{
    event EventHandler<ExamEventArgs>? ControllerDisconnected;
    void Remove(Guid accessCode);
}
