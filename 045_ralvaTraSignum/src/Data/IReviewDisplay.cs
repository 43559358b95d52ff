/*
 * Extends the display base with a review mode and seeking by recorded offset or by date and time,
 * including a centered seek. It also exposes read-only page duration, play speed and play state.
 */
using System;
using System.ServiceModel;
using System.Timers;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;

using Timer = System.Timers.Timer;

namespace ralvaTra.Signum.Data;

public interface IReviewDisplay : IDisplayBase, IDisposable
{
    ReviewMode ReviewMode { get; set; }
    void SeekToPosition(TimeSpan recordedSeconds);
    void SeekToPosition(DateTime dateTime);
    void SeekToCenterPosition(DateTime dateTime);
    TimeSpan DurationOnPage { get; }
    double PlaySpeed { get; }
    bool IsPlaying { get; }
}
