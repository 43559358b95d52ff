/*
 * Event arguments carrying either a new player position or the Guid of a player that subscribed.
 * Both values are set only in the constructor.
 */
using System;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(DateTime newPosition)
        {
            NewPosition = newPosition;
        }

        public DateTime NewPosition { get; private set; }
    }

    public class PlayerSubscribedEventArgs : EventArgs
    {
        public PlayerSubscribedEventArgs(Guid playerId)
        {
            PlayerId = playerId;
        }

        public Guid PlayerId { get; private set; }
    }
}
