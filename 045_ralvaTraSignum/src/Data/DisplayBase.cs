/*
 * Declares UI-side service contracts for an exam viewer. They cover a container that opens exams
 * with a close callback and routes keyboard and mouse-wheel input, a packet sink, and a video
 * window with its factory. They also cover a photic controller with connection state, program
 * loading and playback events, and a hash provider over an IDataAccess2 source.
 */
namespace ralvaTra.Signum.Data;

using ralvaTra.Patient.Extensions;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

using ralvaTra.Signum.Data.Packets;
using Signum.Data;
using Toolbox.Utils;


public interface IExamContainerService
{
    /// <summary>
    /// The close callback is passed as an ExamContainerService.CloseExamDelegate, so the container
    /// can call back into the opener.
    /// </summary>
    void OpenExam(object dataContext, object headerDataContext, ExamContainerService.CloseExamDelegate closeMethod);

    /// <summary>
    /// Returns a bool, so with canCancel set the caller can learn whether the close went through.
    /// </summary>
    bool CloseAllExams(bool canCancel);

    void CloseExam(Guid instanceId);

    int GetNumberOfOpenExams();

    bool GetAnyOpenExamHasPendingChanges();

    bool OnKeyDown(Key key);

    void OnMouseWheel(MouseWheelEventArgs e);

    event EventHandler<ContainerItemSelectionChangedEventArgs>? ContainerItemSelectionChanged;

    Guid SelectedInstanceId { get; }

    /// <summary>
    /// Returns the created Window, so the caller can size, track or close it.
    /// </summary>
    Window PopoutChild(System.Windows.Controls.UserControl childContent, double width, double height);
}

public interface ISetPacketService
{
    void SetPacket(IPacket packet);
}

public interface IVideoWindow
{
    void ShowVideo();

    void CloseVideo();

    void DestroyVideo();

    bool IsOpen { get; }

    event EventHandler? Destroyed;

    event EventHandler? VisibilityChanged;
}

public interface IVideoWindowService
{
    IVideoWindow CreateWindow(object dataContext, Guid instanceId);
}

public interface IPhotic : IDisposable
{
    bool IsFlashing { get; }

    bool IsConnected { get; }
    bool IsPlayingPhoticProgram { get; }
    int CurrentPlayingPhoticProgramItem { get; }

    void FlashOnce();

    void StopNow();

    void LoadPhoticProgram(PhoticProgram program);

    void DisconnectPhotic();

    /// <summary>
    /// currentPlayingPhoticProgramItem defaults to 0 when omitted.
    /// </summary>
    void StartPauseLoadedPhoticProgram(bool isPlayingPhoticProgram, int currentPlayingPhoticProgramItem = 0);

    void ResetLoadedPhoticProgram();

    void StartFlashingAtFrequency(int frequency);

    void StartFlashingAtFrequency(int frequency, int intensity);

    void FlashOnce(int intensity);


    /// <summary>
    /// Events have no handlers until one subscribes, so raise them with a null check even where, as
    /// with the two Action&lt;PhoticProgramItem&gt; events, they are not annotated nullable.
    /// </summary>
    event Action? PhoticProgramPlayStarted;

    event Action? PhoticProgramPlayFinished;

    event Action? ConnectionStatusChanged;
    event Action<PhoticProgramItem> StartProcessingPhoticProgramItem;
    event Action<PhoticProgramItem> FinishProcessingPhoticProgramItem;
}

/// <summary>
/// Hashes of the FENVEZA and video data of Source; the chunk size sets how data is split for hashing.
/// </summary>
public interface IExamDataHashProvider
{
    IDataAccess2 Source { get; set; }

    string FENVEZAHash { get; }

    string VideoHash { get; }

    void SetDifferentChunkSizeSec(double chunkSize);
}
