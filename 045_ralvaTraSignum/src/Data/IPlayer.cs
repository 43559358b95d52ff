/*
 * Declares a playback controller with property-change notification. It plays in a PlayStatus
 * direction at a speed, pauses, stops, steps and seeks. It also exposes position, speed, status
 * and start and stop events.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ralvaTra.Signum.Data
{
    public interface IPlayer : INotifyPropertyChanged
    {
        void Play(PlayStatus direction, double speed);

        void Pause();

        void StopPlay();

        void Step(int units);

        void SetPosition(DateTime position);

        DateTime Position { get; }

        Guid PlayerId { get; }

        double PlaySpeed { get; set; }

        double RealPlaySpeed { get; }

        PlayStatus PlayStatus { get; }

        event EventHandler<PagerEventArgs>? PlayerStarted;

        event EventHandler<PagerEventArgs>? PlayerStopped;

        bool IsVisible { get; }

    }
}
